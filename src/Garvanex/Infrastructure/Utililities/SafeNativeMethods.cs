/*
 * Win32 interop for StrCmpLogicalW, which compares strings with digit runs ordered numerically, so
 * "a2" sorts before "a10".
 */
namespace Garvanex.Infrastructure.Utililities;

using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Skips the runtime security stack walk on each call into native code.
/// </summary>
[SuppressUnmanagedCodeSecurity]
static class SafeNativeMethods
{
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    public static extern int StrCmpLogicalW(string psz1, string psz2);
}
