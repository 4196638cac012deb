/*
 * Stand-in for VMSWizards.exe, the VMS configuration wizard that the updater finds beside itself
 * and runs as "VMSWizards.exe /configureserver /quiet /port N /reset": appends its command line
 * to the file that VMSWIZARDS_RECORD names and exits with the code in VMSWIZARDS_EXIT_CODE (0
 * when unset).
 */
using System;
using System.IO;

static class VMSWizards
{
    static int Main(string[] args)
    {
        var record = Environment.GetEnvironmentVariable("VMSWIZARDS_RECORD");
        if (!string.IsNullOrEmpty(record))
            File.AppendAllText(record, string.Join(" ", args) + Environment.NewLine);
        return int.TryParse(Environment.GetEnvironmentVariable("VMSWIZARDS_EXIT_CODE"), out var code) ? code : 0;
    }
}
