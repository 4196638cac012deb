/*
 * Runs the signed updater with the ResetConfiguration task through Run. It checks the arguments
 * the wizard received, the log, the exit code, and the number printed when the task fails.
 */
using System.IO;
using Xunit;

namespace Updater.Tests
{
    [Collection("Updater")]
    public class ResetConfigurationTests
    {
        private readonly StandIns _s;

        public ResetConfigurationTests(StandIns s)
        {
            _s = s;
        }

        [Fact]
        public void Reset_RunsTheWizardBesideTheUpdater_AndExitsWithItsCode()
        {
            using (var run = new Run(_s))
            {
                // The wizard exits with this code, and the updater must return it as its own exit
                // code.
                run.Env["VMSWIZARDS_EXIT_CODE"] = "5";
                run.Start(_s.Signed, "-task ResetConfiguration -vmsport 8085 -cdir", run.Cdir);
                // The port given with -vmsport reaches the wizard as /port, and the log must show
                // phase 1.
                Assert.Equal("/configureserver /quiet /port 8085 /reset", run.Wizard);
                Assert.Contains("-phase 1", run.Log);
                Assert.EndsWith("Exiting with 5", run.Log.Trim());
            }
        }

        [Theory]
        [InlineData("-task ResetConfiguration -vmsport 8085", false, 2, "-2147024894")]
        [InlineData("-task ResetConfiguration", true, 119, "-2146232969")]
        [InlineData("-task Bogus -vmsport 8085", true, 87, "-2147024809")]
        public void Reset_Errors(string args, bool wizard, int code, string hresult)
        {
            using (var run = new Run(_s))
            {
                var updater = _s.Signed;
                // A copy of the updater alone in the run folder has no wizard beside it, which
                // gives the first case's error.
                if (!wizard)
                    File.Copy(_s.Signed, updater = Path.Combine(run.Dir, "Updater.exe"));
                // Each failure is checked by exit code and by the number printed on standard
                // output, and no case may reach the wizard.
                Assert.Equal((code, hresult), Trim(run.Start(updater, args)));
                Assert.Null(run.Wizard);
            }
        }

        private static (int, string) Trim((int Code, string Output) result) => (result.Code, result.Output.Trim());
    }
}
