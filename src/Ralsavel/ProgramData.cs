/*
 * Finds the machine-wide configuration folder. It tries a registry value under the server key
 * first, then, in a 32-bit process only, the same value read through the 64-bit registry view. If
 * neither gives a non-empty string, it falls back to the common application data folder.
 */
using System;
using Microsoft.Win32;

namespace Ralsavel
{
    public static class ProgramData
    {
        public static string GetDirectory()
        {
            try
            {
                // Registry.GetValue returns null when the key is absent, so a machine without the
                // key falls through to the next lookup.
                string dir = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\CYTETIX\RalsaVel\Server",
                    "Configuration Directory", null);
                if (!String.IsNullOrEmpty(dir))
                    return dir;

                // A 32-bit process is redirected to the 32-bit registry view, so a value written
                // to the 64-bit view can only be seen by opening Registry64 explicitly.
                if (!Environment.Is64BitProcess)
                {
                    using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                        RegistryView.Registry64))
                    {
                        using (RegistryKey sk = rk.OpenSubKey(@"Software\CYTETIX\RalsaVel\Server"))
                        {
                            if (sk != null)
                            {
                                dir = (String)sk.GetValue("Configuration Directory", null);
                                if (!String.IsNullOrEmpty(dir))
                                    return dir;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Any registry failure, such as denied access, is swallowed and also lands here.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }
    }
}
