/*
 * Runs the signed updater on Mono against the stand-ins in stubs/: signs the built Updater.exe once
 * (stubs/sign.sh) into a folder with VMSWizards.exe beside it; each Run has its own folder, server
 * stand-in and records. Start returns when every process of the run has closed its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// Test classes in the Updater collection share one StandIns, so signing and environment setup
    /// happen once, and tests in the collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("Updater")]
    public class UpdaterCollection : ICollectionFixture<StandIns>
    {
    }

    public sealed class StandIns : IDisposable
    {
        /// <summary>
        /// The test assembly's folder, which holds the built Updater.exe, Installer.exe and
        /// VMSWizards.exe.
        /// </summary>
        public static readonly string Bin = Path.GetDirectoryName(typeof(StandIns).Assembly.Location);
        /// <summary>
        /// Root starts at Bin and the constructor walks it up to the solution folder. Work is a
        /// fresh temporary folder that Dispose removes.
        /// </summary>
        public readonly string Root = Bin, Work = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        public string Signed => Path.Combine(Work, "signed", "Updater.exe");

        public StandIns()
        {
            // Walks up until Garvanex.slnx appears, since the scripts under stubs are found
            // relative to that folder.
            while (!File.Exists(Path.Combine(Root, "Garvanex.slnx")))
                Root = Path.GetDirectoryName(Root);
            // Signing must run before the copy below, because the copy's target is the signed
            // folder that sign.sh writes into.
            Exec("bash", $"{Root}/stubs/sign.sh {Bin}/Updater.exe {Signed}");
            File.Copy(Path.Combine(Bin, "VMSWizards.exe"), Path.Combine(Work, "signed", "VMSWizards.exe"));
            // These variables are set on the test process itself, so every process started later
            // inherits them, as do the registry and scheduler calls made in this process.
            // MONO_PATH lets mono find the built assemblies, LD_LIBRARY_PATH and PATH put the
            // stubs folders first, and the registry and task folders go under Work.
            foreach (var (name, value) in new[]
            {
                ("MONO_PATH", Bin), ("WINTRUST_CAFILE", Path.Combine(Work, "signed", "cert.pem")),
                ("LD_LIBRARY_PATH", $"{Root}/stubs/native/out:{Environment.GetEnvironmentVariable("LD_LIBRARY_PATH")}"),
                ("PATH", $"{Root}/stubs/shutdown:{Environment.GetEnvironmentVariable("PATH")}"),
                ("MONO_REGISTRY_PATH", Path.Combine(Work, "registry")), ("TASKSCHEDULER_DIR", Path.Combine(Work, "tasks")),
            })
                Environment.SetEnvironmentVariable(name, value);
        }

        /// <summary>
        /// Starts a process with standard output redirected and the extra environment entries
        /// applied. With wait, it reads the output to the end before WaitForExit, so a full pipe
        /// cannot block the child. Without wait, the caller reads the output and handles the
        /// process.
        /// </summary>
        public static Process Exec(string file, string arguments, IDictionary<string, string> env = null, bool wait = true)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            foreach (var x in env ?? new Dictionary<string, string>())
                info.EnvironmentVariables[x.Key] = x.Value;
            var process = Process.Start(info);
            if (wait)
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            return process;
        }

        public void Dispose() => Directory.Delete(Work, true);
    }

    public sealed class Run : IDisposable
    {
        /// <summary>
        /// Dir is this run's folder under Work. Cdir, inside it, is passed as -cdir and holds
        /// Updater.log.
        /// </summary>
        public readonly string Dir, Cdir;
        /// <summary>
        /// Environment for the updater process only. The two record entries name the files that
        /// Installed and Wizard read.
        /// </summary>
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();
        private readonly Process _server;

        public Run(StandIns s, params string[] serverOptions)
        {
            Dir = Path.Combine(s.Work, Guid.NewGuid().ToString("N"));
            Cdir = Path.Combine(Dir, "cdir");
            Directory.CreateDirectory(Cdir);
            Env["INSTALLER_RECORD"] = Path.Combine(Dir, "installer.txt");
            Env["VMSWIZARDS_RECORD"] = Path.Combine(Dir, "wizard.txt");
            // Asks the server for port 0 and takes the first line it prints as its port to build
            // Host. The server keeps running until StopServer or Dispose.
            _server = StandIns.Exec("python3", $"{s.Root}/stubs/vms-server.py --port 0 --updater {s.Signed} " +
                $"--installer {StandIns.Bin}/Installer.exe --record {Dir}/server.txt {string.Join(" ", serverOptions)}", wait: false);
            Host = "http://127.0.0.1:" + _server.StandardOutput.ReadLine();
        }

        public string Host { get; }

        /// <summary>
        /// Each of these readers returns null while its file does not exist, so a test can tell
        /// that a program never ran.
        /// </summary>
        public string Log => Read(Path.Combine(Cdir, "Updater.log"));

        public string Installed => Read(Env["INSTALLER_RECORD"])?.Trim();

        public string Wizard => Read(Env["VMSWIZARDS_RECORD"])?.Trim();

        /// <summary>
        /// The server's record as non-empty lines, each one a tab-separated entry, or an empty
        /// array when nothing was recorded.
        /// </summary>
        public string[] Record => Read(Path.Combine(Dir, "server.txt"))?.Split('\n').Where(x => x != "").ToArray() ?? new string[0];

        // The kind of each message or file transfer in order, repeats collapsed.
        public string[] Kinds()
        {
            var kinds = Record.Select(x => x.Split('\t')[0]).ToArray();
            // Drops any entry equal to the one before it, so 7, file, file, 8 becomes 7, file, 8.
            return kinds.Where((x, i) => i == 0 || x != kinds[i - 1]).ToArray();
        }

        public string CopyInstaller()
        {
            var path = Path.Combine(Dir, "setup.exe");
            File.Copy(Path.Combine(StandIns.Bin, "Installer.exe"), path);
            return path;
        }

        public (int Code, string Output) Start(string updater, params string[] args)
        {
            // The arguments are joined with spaces into one command line, so an empty argument
            // adds only a space.
            var process = StandIns.Exec("mono", updater + " " + string.Join(" ", args), Env, wait: false);
            // Reading to the end finishes only when every process holding the output has closed
            // it, so children started by the updater are waited for too.
            var output = process.StandardOutput.ReadToEndAsync();
            Assert.True(output.Wait(120000), "The updater's processes did not finish in two minutes.");
            process.WaitForExit();
            return (process.ExitCode, output.Result);
        }

        /// <summary>
        /// A full server-driven run with the host, the /update service and this run's Cdir.
        /// </summary>
        public void Upgrade(StandIns s) => Start(s.Signed, "-host", Host, "-url", "/update", "-cdir", Cdir);

        public void StopServer()
        {
            _server.Kill();
            _server.WaitForExit();
        }

        /// <summary>
        /// The server is stopped only if it is still running, since a test may already have stopped
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (!_server.HasExited)
                StopServer();
        }

        private static string Read(string path) => File.Exists(path) ? File.ReadAllText(path) : null;
    }
}
