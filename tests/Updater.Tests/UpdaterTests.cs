/*
 * Runs the signed updater end to end on mono against the server script, installer and wizard that
 * Run sets up. Each test checks the server's record of message kinds, what the installer received,
 * the log in Cdir, and the exit code or printed number. Some tests build UpdateTask,
 * ConsoleInteraction or WebInteraction in this process instead, setting private fields or calling
 * a private method by reflection to reach one branch. The reboot test leaves registry keys and a
 * task file behind, which a second updater run must pick up and then clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Install.Updater;
using Microsoft.Win32;
using Xunit;

namespace Updater.Tests
{
    [Collection("Updater")]
    public class UpdaterTests
    {
        /// <summary>
        /// Turned into the signed decimal form that the server records. unchecked lets a value
        /// above int.MaxValue wrap to a negative number.
        /// </summary>
        private static readonly string Md5Mismatch = unchecked((int)0x81360063).ToString();
        private readonly StandIns _s;

        public UpdaterTests(StandIns s)
        {
            _s = s;
        }

        [Fact]
        public void Help_PrintsNameAndVersion_AndAnUnsignedOrTamperedBuildStopsAtTheTrustCheck()
        {
            using (var run = new Run(_s))
            {
                // The signed build prints its name and version and exits with 255. The two builds
                // below never get that far.
                Assert.Equal((255, "Updater.exe v1.0.0.0"), Trim(run.Start(_s.Signed, "-help")));
                var tampered = File.ReadAllBytes(_s.Signed);
                // Changing one letter of a text known to be in the file leaves a signature present
                // but no longer matching, which the updater reports as corrupt.
                tampered[Encoding.ASCII.GetString(tampered).IndexOf("supportedRuntime")] = (byte)'S';
                File.WriteAllBytes(Path.Combine(run.Dir, "Updater.exe"), tampered);
                // The unsigned build from Bin and the altered copy both exit with 9 and print the
                // same number. Only the reason in the log tells them apart.
                foreach (var (updater, error) in new[] { (Path.Combine(StandIns.Bin, "Updater.exe"), "FileNotSigned (0x800B0100)"),
                    (Path.Combine(run.Dir, "Updater.exe"), "SignatureOrFileCorrupt (0x80096010)") })
                {
                    Assert.Equal((9, "-2146233079"), Trim(run.Start(updater, "-help", "-cdir", run.Cdir)));
                    Assert.Contains("signature check failed: " + error, run.Log);
                }
            }
        }

        [Theory]
        [InlineData("0", "5\t\t\t")]
        [InlineData("7", "5\t7\t\t")]
        public void Upgrade_UpdatesItself_ThenDownloadsAndRunsTheInstaller(string installerCode, string completion)
        {
            using (var run = new Run(_s))
            {
                // The installer's exit code ends up in the second field of the last record: 0
                // leaves the field empty, and 7 shows as 7.
                run.Env["INSTALLER_EXIT_CODE"] = installerCode;
                run.Upgrade(_s);
                // The two file transfers are served from the signed updater and the installer. The
                // updater then restarts from its copy in Cdir, whose config file is checked below.
                Assert.Equal(new[] { "7", "file", "8", "1", "file", "2", "3", "4", "5" }, run.Kinds());
                Assert.Contains("2\t\t100\t", run.Record);
                Assert.Equal(completion, run.Record.Last());
                Assert.Equal("/quiet INSTALLMODE=1", run.Installed);
                Assert.Contains($"Start process {run.Cdir}/Updater.exe ", run.Log);
                Assert.True(File.Exists(Path.Combine(run.Cdir, "Updater.exe.config")));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Install_RunsTheGivenFile_WithOrWithoutServer(bool server)
        {
            using (var run = new Run(_s))
            {
                var setup = run.CopyInstaller();
                // With a server, the run reports to it and makes one file transfer. Without one,
                // the empty last argument adds only a space, the record stays empty, and the
                // installer still runs.
                run.Start(_s.Signed, "-install", setup, "-cdir", run.Cdir, server ? $"-host {run.Host} -url /update" : "");
                Assert.Equal("/quiet INSTALLMODE=1", run.Installed);
                Assert.Equal(server ? new[] { "7", "file", "8", "4", "5" } : new string[0], run.Kinds());
                // Each log line starts with a timestamp in milliseconds and a bracketed number
                // before the method name.
                Assert.Matches(@"(?m)^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[\d+\] Program\.Main: Starting updater", run.Log);
                Assert.EndsWith("Exiting with 0", run.Log.Trim());
            }
        }

        [Fact]
        public void RebootBranch_SavesTheSession_SchedulesTheBootTaskAndReboots_ThenResumes()
        {
            using (var run = new Run(_s))
            {
                var setup = run.CopyInstaller();
                var shutdown = Path.Combine(run.Dir, "shutdown.txt");
                // The scheduled task is expected under this fixed name, in the folder that
                // TASKSCHEDULER_DIR points to.
                var task = Path.Combine(_s.Work, "tasks", "{77162173-8D8F-4575-879C-22F79E82F572}.task");
                // UpdateTask runs inside this process, so these go into its own environment rather
                // than Run.Env. They are cleared afterwards so later tests do not inherit them.
                var env = new[] { ("INSTALLER_RECORD", run.Env["INSTALLER_RECORD"]), ("INSTALLER_EXIT_CODE", "7"), ("SHUTDOWN_RECORD", shutdown) };
                try
                {
                    foreach (var (name, value) in env)
                        Environment.SetEnvironmentVariable(name, value);
                    // The arguments a command line would give, starting at phase 2.
                    var update = new UpdateTask(new Dictionary<ArgumentType, string> { { ArgumentType.Phase, "2" },
                        { ArgumentType.Install, setup }, { ArgumentType.Host, run.Host }, { ArgumentType.Service, "/update" },
                        { ArgumentType.Directory, run.Cdir } });
                    var fields = typeof(UpdateTask).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).ToDictionary(x => x.Name);
                    // Setting _action by reflection picks the schedule, reboot and registry branch
                    // directly. The flags are parsed by name, so the enum type need not be
                    // reachable here.
                    fields["_action"].SetValue(update, Enum.Parse(fields["_action"].FieldType, "ScheduleTask, RebootServer, WriteRegistry"));
                    // _path is what the scheduled task will run, as the task file check below
                    // shows.
                    fields["_path"].SetValue(update, _s.Signed);
                    update.Process();
                }
                finally
                {
                    foreach (var (name, _) in env)
                        Environment.SetEnvironmentVariable(name, null);
                }
                string session;
                // Mono saves a changed key three seconds later or at exit: save it now for the next run.
                using (var key = Registry.LocalMachine.OpenSubKey(UpdateTask.REGISTRY_UPDATER_ROOT))
                {
                    key.Flush();
                    session = (string)key.GetValue("SessionId");
                    // TimeStamp is stored as text and must parse to a moment within the last
                    // minute of UTC.
                    Assert.InRange(DateTime.Parse((string)key.GetValue("TimeStamp")), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
                }
                using (var key = Registry.LocalMachine.OpenSubKey(UpdateTask.REGISTRY_UPDATER_ROOT + "\\" + session))
                {
                    key.Flush();
                    // The saved session resumes at phase 3 with the same installer and host.
                    foreach (var (name, value) in new[] { ("Phase", "3"), ("Install", setup), ("Session", session), ("Host", run.Host) })
                        Assert.Equal(value, key.GetValue(name));
                }
                Assert.Contains($"Action: run \"{_s.Signed}\" -session {session} -unschedule", File.ReadAllText(task));
                // The shutdown call may land after Process returns, so the test polls for up to
                // ten seconds.
                for (var i = 0; i < 100 && !File.Exists(shutdown); i++)
                    Thread.Sleep(100);
                Assert.Equal("-r -t 0", File.ReadAllText(shutdown).Trim());

                // This process keeps the keys it opened; the registry stand-in's folder shows what the next run left.
                var saved = Path.Combine(_s.Work, "registry", "LocalMachine", UpdateTask.REGISTRY_UPDATER_ROOT.ToLower().Replace('\\', '/'));
                Assert.True(Directory.Exists(saved));
                // The resumed run removes the task and the saved keys, installs again, and reports
                // a second 4 and 5 to the server.
                run.Start(_s.Signed, "-session", session, "-unschedule");
                Assert.False(File.Exists(task));
                Assert.Equal(new[] { "/quiet INSTALLMODE=1", "/quiet INSTALLMODE=1" }, run.Installed.Split('\n').Select(x => x.Trim()));
                Assert.Equal(new[] { "4", "5", "4", "5" }, run.Kinds());
                Assert.Equal("5\t\t\t", run.Record.Last());
                Assert.False(Directory.Exists(saved));
            }
        }

        [Fact]
        public void AResumeBeyondTheLastPhase_FailsAndCleansTheSession()
        {
            using (var run = new Run(_s))
            {
                // Phase 4 lies beyond the last phase. The resume must fail, still delete the
                // session's keys, and never run the installer.
                var session = "{0D2F7F4E-6C1B-4E55-9A3E-1F0B7C1D2A44}";
                using (var key = Registry.LocalMachine.CreateSubKey(UpdateTask.REGISTRY_UPDATER_ROOT + "\\" + session))
                    foreach (var (name, value) in new[] { ("Phase", "4"), ("Install", run.CopyInstaller()) })
                        key.SetValue(name, value);
                // A key written through this process shows up as a folder under
                // MONO_REGISTRY_PATH, lower-cased with slashes. The child run sees that folder and
                // removes it.
                var saved = Path.Combine(_s.Work, "registry", "LocalMachine", UpdateTask.REGISTRY_UPDATER_ROOT.ToLower().Replace('\\', '/'));
                Assert.True(Directory.Exists(saved));
                run.Start(_s.Signed, "-session", session, "-cdir", run.Cdir);
                Assert.EndsWith("Exiting with -2146233088", run.Log.Trim());
                Assert.False(Directory.Exists(saved));
                Assert.Null(run.Installed);
            }
        }

        [Fact]
        public void ConsoleInteraction_QCancelsTheRun()
        {
            using (var interaction = new ConsoleInteraction())
            {
                interaction.Initialize();
                // The field is private, so reflection reaches the object. No console input is read
                // at all.
                var progress = typeof(ConsoleInteraction).GetField("_consoleProgress", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(interaction);
                // What the console's worker does when Q is pressed.
                progress.GetType().GetMethod("OnCancelled", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(progress, null);
                Assert.True(interaction.CancellationToken.IsCancellationRequested);
            }
        }

        [Theory]
        [InlineData("7", "7")]
        [InlineData("2", "7 file 8 1 file 2")]
        [InlineData("3", "7 file 8 1 file 2 3")]
        public void ActionCancelFromTheServer_StopsBeforeInstalling(string kind, string kinds)
        {
            // --cancel makes the server answer the given message kind with a cancel, so the record
            // stops at that kind and nothing is installed.
            using (var run = new Run(_s, "--cancel", kind))
            {
                run.Upgrade(_s);
                Assert.Equal(kinds, string.Join(" ", run.Kinds()));
                Assert.Null(run.Installed);
            }
        }

        [Fact]
        public void Md5Mismatch_IsReported_AndTheUpdaterIsNotStarted()
        {
            // The server is given a hash that does not match, so the run stops after reporting
            // Md5Mismatch and never starts the downloaded updater.
            using (var run = new Run(_s, "--md5", "0123456789abcdef0123456789abcdef"))
            {
                run.Upgrade(_s);
                Assert.Equal(new[] { "7", "file", "8" }, run.Kinds());
                Assert.Equal($"8\t{Md5Mismatch}\t\t", run.Record.Last());
            }
        }

        [Fact]
        public void BrokenTransfer_ResumesWhereItStopped()
        {
            // --break cuts each transfer partway, and the run must still complete with an install.
            using (var run = new Run(_s, "--break"))
            {
                run.Upgrade(_s);
                Assert.Equal("/quiet INSTALLMODE=1", run.Installed);
                Assert.Equal("5\t\t\t", run.Record.Last());
                // For both files, the third field of their file entries must be 0 and then half
                // the file size under integer division, so a 1001-byte file gives 500.
                foreach (var file in new[] { _s.Signed, Path.Combine(StandIns.Bin, "Installer.exe") })
                    Assert.Equal(new[] { "0", (new FileInfo(file).Length / 2).ToString() },
                        run.Record.Where(x => x.StartsWith("file\t" + Path.GetFileName(file))).Select(x => x.Split('\t')[2]));
            }
        }

        /// <summary>
        /// A missing host or service shows its parameter name in the log. An unknown switch, or a
        /// cdir below a plain file, fails with its own number. In every case nothing reaches the
        /// server.
        /// </summary>
        [Theory]
        [InlineData("-url /update -cdir {cdir}", "-2147467261", "Parameter name: Host")]
        [InlineData("-host http://127.0.0.1:9 -cdir {cdir}", "-2147467261", "Parameter name: Service")]
        [InlineData("-host http://127.0.0.1:9 -url /update -bogus", "-2146233088", null)]
        [InlineData("-host http://127.0.0.1:9 -url /update -cdir {dir}/file/x", "-2147024893", null)]
        public void BadArguments_StopWithTheirError(string args, string hresult, string logged)
        {
            using (var run = new Run(_s))
            {
                // A plain file named file makes {dir}/file/x a path whose parent is not a folder.
                File.WriteAllText(Path.Combine(run.Dir, "file"), "");
                args = args.Replace("{cdir}", run.Cdir).Replace("{dir}", run.Dir);
                Assert.Equal(hresult, run.Start(_s.Signed, args).Output.Trim());
                if (logged != null)
                    Assert.Contains(logged, run.Log);
                Assert.Empty(run.Record);
            }
        }

        [Fact]
        public void InstallerProgress_IsRelayedOncePerValue_AndAFailedSendRaisesFailed()
        {
            using (var run = new Run(_s))
            {
                // WebInteraction talks to the same server the updater would, but from this
                // process.
                var interaction = new WebInteraction(new Uri(run.Host + "/update"));
                interaction.Initialize();
                var service = new ProgressNotificationService();
                service.ProgressChanged += (o, e) => interaction.ReportProgress(new ProgressMessage
                {
                    MessageType = MESSAGE_TYPE.MESSAGE_TYPE_INSTALLING,
                    ProgressPercentage = e.ProgressPercentage,
                });
                foreach (var progress in new[] { 40, 40, 60 })
                    service.NotifyProgress(progress, "");
                // Two equal values in a row send one record. ReportProgress(null) records nothing
                // but clears the last value, so the next 60 is sent again.
                interaction.ReportProgress(null);
                service.NotifyProgress(60, "");
                Assert.Equal(new[] { "4\t\t40\t", "4\t\t60\t", "4\t\t60\t" }, run.Record);

                Exception failed = null;
                interaction.Failed += (o, e) => failed = e.Exception;
                // With the server stopped, the next send fails. The failure arrives through Failed
                // as a WebException instead of being thrown from NotifyProgress.
                run.StopServer();
                service.NotifyProgress(80, "");
                Assert.IsType<WebException>(failed);
            }
        }

        private static (int, string) Trim((int Code, string Output) result) => (result.Code, result.Output.Trim());
    }
}
