/*
 * Win32 interop for RtlGetVersion, which reports the real operating-system version whatever the
 * application manifest says.
 */
namespace Garvanex.Infrastructure.Utililities;

using System.Runtime.InteropServices;

static class WinApi
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OsVersionInfoEx
    {
        public uint OSVersionInfoSize;
        public uint MajorVersion;
        public uint MinorVersion;
        public uint BuildNumber;
        public uint PlatformId;
        /// <summary>
        /// A fixed inline buffer of 128 UTF-16 characters, matching the layout of the native
        /// structure.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CSDVersion;
        public ushort ServicePackMajor;
        public ushort ServicePackMinor;
        public ushort SuiteMask;
        public byte ProductType;
        public byte Reserved;
    }

    [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion", SetLastError = true)]
    private static extern int NativeRtlGetVersion(ref OsVersionInfoEx versionInfo);

    public static int RtlGetVersion(out OsVersionInfoEx versionInfo)
    {
        // RtlGetVersion reads the structure size from its first field, so it must be set before
        // the call; SizeOf counts the marshalled layout, including the CSDVersion buffer.
        versionInfo = new OsVersionInfoEx { OSVersionInfoSize = (uint)Marshal.SizeOf(typeof(OsVersionInfoEx)) };
        // Returns the NTSTATUS code; zero means success and the fields are filled.
        return NativeRtlGetVersion(ref versionInfo);
    }
}
