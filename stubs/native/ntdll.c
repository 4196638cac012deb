/*
 * Stand-in for ntdll.dll (Windows): RtlGetVersion, used by Misc.GetWindowsVersion through WinApi.
 * Reports this machine's operating-system version: the kernel release from uname(2) gives the
 * major, minor and build numbers (e.g. 6.1.0-18-amd64 gives 6, 1, 0), the kernel's version text
 * fills the UTF-16 CSDVersion field. Like the real function it accepts an OSVERSIONINFOW or
 * OSVERSIONINFOEXW, telling them apart by dwOSVersionInfoSize.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>

#define STATUS_SUCCESS 0
#define STATUS_UNSUCCESSFUL ((int32_t)0xC0000001)
#define STATUS_INVALID_PARAMETER ((int32_t)0xC000000D)
#define VER_PLATFORM_WIN32_NT 2

typedef struct {
	uint32_t dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
	uint16_t szCSDVersion[128];
	uint16_t wServicePackMajor, wServicePackMinor, wSuiteMask;
	uint8_t wProductType, wReserved;
} OSVERSIONINFOEXW;

#define OSVERSIONINFOW_SIZE offsetof(OSVERSIONINFOEXW, wServicePackMajor)

int32_t RtlGetVersion(OSVERSIONINFOEXW *info)
{
	struct utsname name;
	unsigned major = 0, minor = 0, build = 0;
	size_t i;

	if (!info || (info->dwOSVersionInfoSize != sizeof *info && info->dwOSVersionInfoSize != OSVERSIONINFOW_SIZE))
		return STATUS_INVALID_PARAMETER;
	if (uname(&name) != 0 || sscanf(name.release, "%u.%u.%u", &major, &minor, &build) < 1)
		return STATUS_UNSUCCESSFUL;
	info->dwMajorVersion = major;
	info->dwMinorVersion = minor;
	info->dwBuildNumber = build;
	info->dwPlatformId = VER_PLATFORM_WIN32_NT;
	for (i = 0; i < 127 && name.version[i]; i++)
		info->szCSDVersion[i] = (unsigned char)name.version[i];
	info->szCSDVersion[i] = 0;
	if (info->dwOSVersionInfoSize == sizeof *info) {
		info->wServicePackMajor = info->wServicePackMinor = info->wSuiteMask = 0;
		info->wProductType = info->wReserved = 0;
	}
	return STATUS_SUCCESS;
}
