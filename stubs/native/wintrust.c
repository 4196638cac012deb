/*
 * Stand-in for wintrust.dll (Windows): WinVerifyTrust, used by the updater's
 * WinTrust.RunSignatureCheck. For the generic Authenticode verify action on a file it runs
 * `osslsigncode verify` (Debian's osslsigncode), trusting only the certificate file that the
 * WINTRUST_CAFILE environment variable names (nothing when unset), with -ignore-crl when no
 * revocation check is asked for, and answers 0 when the signature verifies, else the trust error:
 * TRUST_E_NOSIGNATURE (no signature), TRUST_E_BAD_DIGEST (the file does not match its signature),
 * CERT_E_UNTRUSTEDROOT (the chain does not lead to the trusted certificate) or
 * TRUST_E_SUBJECT_NOT_TRUSTED (any other failure). Other actions or subjects give
 * TRUST_E_ACTION_UNKNOWN or TRUST_E_SUBJECT_FORM_UNKNOWN.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define TRUST_E_ACTION_UNKNOWN 0x800B0002
#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003
#define TRUST_E_SUBJECT_NOT_TRUSTED 0x800B0004
#define TRUST_E_NOSIGNATURE 0x800B0100
#define CERT_E_UNTRUSTEDROOT 0x800B0109
#define TRUST_E_BAD_DIGEST 0x80096010

#define WTD_REVOKE_NONE 0
#define WTD_CHOICE_FILE 1

typedef struct {
	uint32_t Data1;
	uint16_t Data2, Data3;
	uint8_t Data4[8];
} GUID;

typedef struct {
	uint32_t cbStruct;
	const uint16_t *pcwszFilePath;
	void *hFile;
	const GUID *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
	uint32_t cbStruct;
	void *pPolicyCallbackData, *pSIPClientData;
	uint32_t dwUIChoice, fdwRevocationChecks, dwUnionChoice;
	WINTRUST_FILE_INFO *pFile;
	uint32_t dwStateAction;
	void *hWVTStateData;
	const uint16_t *pwszURLReference;
	uint32_t dwProvFlags, dwUIContext;
	void *pSignatureSettings;
} WINTRUST_DATA;

/* WINTRUST_ACTION_GENERIC_VERIFY_V2 */
static const GUID generic_verify_v2 = { 0x00AAC56B, 0xCD44, 0x11D0, { 0x8C, 0xC2, 0x00, 0xC0, 0x4F, 0xC2, 0x95, 0xEE } };

/* UTF-16 to a malloc'd UTF-8 string. */
static char *to_utf8(const uint16_t *s)
{
	size_t len = 0, n = 0;
	while (s[len])
		len++;
	char *out = malloc(len * 3 + 1);
	for (size_t i = 0; i < len; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) {
			out[n++] = c;
		} else if (c < 0x800) {
			out[n++] = 0xC0 | (c >> 6);
			out[n++] = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			out[n++] = 0xE0 | (c >> 12);
			out[n++] = 0x80 | ((c >> 6) & 0x3F);
			out[n++] = 0x80 | (c & 0x3F);
		} else {
			out[n++] = 0xF0 | (c >> 18);
			out[n++] = 0x80 | ((c >> 12) & 0x3F);
			out[n++] = 0x80 | ((c >> 6) & 0x3F);
			out[n++] = 0x80 | (c & 0x3F);
		}
	}
	out[n] = 0;
	return out;
}

/* Runs osslsigncode verify on path; returns its exit status and its output (stdout and stderr) in out. */
static int verify(const char *path, int check_revocation, char *out, size_t size)
{
	out[0] = 0;
	const char *ca = getenv("WINTRUST_CAFILE");
	const char *argv[] = { "osslsigncode", "verify", "-CAfile", ca && *ca ? ca : "/dev/null",
		"-in", path, check_revocation ? NULL : "-ignore-crl", NULL };
	int fds[2];
	if (pipe(fds) != 0)
		return -1;
	pid_t pid = fork();
	if (pid == 0) {
		dup2(fds[1], 1);
		dup2(fds[1], 2);
		close(fds[0]);
		close(fds[1]);
		execvp(argv[0], (char *const *)argv);
		_exit(127);
	}
	close(fds[1]);
	size_t n = 0;
	ssize_t r;
	char block[4096];
	while ((r = read(fds[0], block, sizeof block)) > 0) {
		size_t take = (size_t)r < size - 1 - n ? (size_t)r : size - 1 - n;
		memcpy(out + n, block, take);
		n += take;
	}
	out[n] = 0;
	close(fds[0]);
	int status;
	if (pid < 0 || waitpid(pid, &status, 0) < 0)
		return -1;
	return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

int32_t WinVerifyTrust(void *hwnd, const GUID *action, WINTRUST_DATA *data)
{
	(void)hwnd;
	if (!action || memcmp(action, &generic_verify_v2, sizeof(GUID)) != 0)
		return (int32_t)TRUST_E_ACTION_UNKNOWN;
	if (!data || data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath)
		return (int32_t)TRUST_E_SUBJECT_FORM_UNKNOWN;

	char *path = to_utf8(data->pFile->pcwszFilePath);
	char *out = malloc(65536);
	int status = verify(path, data->fdwRevocationChecks != WTD_REVOKE_NONE, out, 65536);
	uint32_t result = status == 0 ? 0
		: strstr(out, "No signature found") ? TRUST_E_NOSIGNATURE
		: strstr(out, "MISMATCH") ? TRUST_E_BAD_DIGEST
		: strstr(out, "Failed signing certificate chain") ? CERT_E_UNTRUSTEDROOT
		: TRUST_E_SUBJECT_NOT_TRUSTED;
	free(out);
	free(path);
	return (int32_t)result;
}
