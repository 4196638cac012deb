/*
 * Stand-in for the VMS installer that the update server hands out (run by the updater as
 * "INSTALLER /quiet INSTALLMODE=1"): appends its command line to the file that INSTALLER_RECORD
 * names and exits with the code in INSTALLER_EXIT_CODE (0 when unset).
 */
using System;
using System.IO;

static class Installer
{
    static int Main(string[] args)
    {
        var record = Environment.GetEnvironmentVariable("INSTALLER_RECORD");
        if (!string.IsNullOrEmpty(record))
            File.AppendAllText(record, string.Join(" ", args) + Environment.NewLine);
        return int.TryParse(Environment.GetEnvironmentVariable("INSTALLER_EXIT_CODE"), out var code) ? code : 0;
    }
}
