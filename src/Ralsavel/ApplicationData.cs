/*
 * Builds the per-user data folder path: the local application data folder, extended with a company
 * and product subfolder taken from the entry assembly's version info when a company name is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Ralsavel
{
    public static class ApplicationData
    {
        public static string GetDirectory()
        {
            string localApplicationDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            if (!String.IsNullOrEmpty(fileVersionInfo.CompanyName))
            {
                // Spaces in the company name become underscores, and the appended backslash makes
                // the path end with a separator, e.g. "My Co" and "Viewer" give ...\My_Co\Viewer\.
                localApplicationDataDir = Path.Combine(localApplicationDataDir,
                    fileVersionInfo.CompanyName.Replace(" ", "_"),
                    fileVersionInfo.ProductName + @"\");
            }
            return localApplicationDataDir;
        }
    }
}
