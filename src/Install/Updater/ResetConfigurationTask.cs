/*
 * Resets the server configuration by running a wizard executable that sits beside the entry
 * assembly. It works in two phases. Phase 0, the default, relaunches the same executable with
 * Phase set to 1 and returns 0 at once. Phase 1 runs the wizard quietly with the VmsPort value,
 * waits, and returns the wizard's exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Garvanex.Infrastructure.Extensions;
using Garvanex.Infrastructure.Utililities;

namespace Install.Updater
{
    internal class ResetConfigurationTask
    {
        private readonly string _path = Assembly.GetEntryAssembly().Location;
        private IDictionary<ArgumentType, string> _arguments;
        private int _phase;

        internal ResetConfigurationTask(IDictionary<ArgumentType, string> arguments)
        {
            Helpers.Log("UpdateTask parameters");
            foreach (var item in arguments)
            {
                Helpers.Log($"{item.Key} = {item.Value}");
            }
            Helpers.Log("");
            _arguments = arguments;
            // A missing Phase gives 0 through the null-conditional chain; a present value goes
            // through int.Parse.
            _phase = _arguments.GetValueOrDefault(ArgumentType.Phase)?.Get(int.Parse) ?? 0;
        }

        internal int Process()
        {
            // VmsPort and the wizard file are checked before the phase dispatch. A missing key, a
            // non-numeric port or an absent wizard throws in either phase.
            var port = int.Parse(_arguments[ArgumentType.VmsPort]);
            var wizardPath = GetWizardPath();
            if (!File.Exists(wizardPath))
            {
                throw new FileNotFoundException("Unable to find file", wizardPath);
            }
            if (_phase == 0)
            {
                // Null-valued arguments are dropped and Phase is set to "1". The default removal
                // never fires, because "1" is not null. For example, Task=ResetConfiguration and
                // VmsPort=8080 relaunch with those two plus Phase=1.
                var args = _arguments.Where(x => x.Value != null).ToDictionary(x => x.Key, x => x.Value);
                args.Update(ArgumentType.Phase, 1.ToString(), true, null);
                Helpers.SpawnNewInstance(_path, args);
                return 0;
            }
            if (_phase == 1)
            {
                return ExecuteConfigurationWizard(wizardPath, port);
            }
            // Any phase other than 0 or 1 throws.
            throw new Exception("Wrong phase");
        }

        private int ExecuteConfigurationWizard(string path, int port)
        {
            var startInfo = new ProcessStartInfo(path, $"/configureserver /quiet /port {port} /reset");
            Helpers.Log($"Start process {startInfo.FileName} {startInfo.Arguments}");
            using var process = System.Diagnostics.Process.Start(startInfo);
            if (process == null)
            {
                throw new InvalidOperationException();
            }
            Helpers.Log($"process started {process.Id}");
            // Waits up to 10 minutes (600000 ms). A wizard still running after that is killed, and
            // TimeoutException is thrown instead of returning a code.
            process.WaitForExit(10 * 60 * 1000);
            if (!process.HasExited)
            {
                process.Kill();
                throw new TimeoutException();
            }
            Helpers.Log($"Process exited with {process.ExitCode}");
            return process.ExitCode;
        }

        private string GetWizardPath()
        {
            return Path.Combine(Path.GetDirectoryName(_path), "VMSWizards.exe");
        }
    }
}
