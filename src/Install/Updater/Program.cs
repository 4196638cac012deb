/*
 * Entry point of the updater. It first tries to send logging to the Directory argument, then logs
 * the command line, hooks exception logging, verifies its own signature and parses the arguments
 * again. Help prints the version and returns -1. Otherwise it holds a machine-wide mutex named
 * from the assembly GUID and runs an upgrade (the default) or a configuration reset, returning
 * that task's result. Any exception becomes the exit code through its HResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Garvanex.Infrastructure.CommandLine;
using Garvanex.Infrastructure.Utililities;

namespace Install.Updater
{
    public class Program
    {
        private static readonly ArgumentParser<ArgumentType> ArgumentParser = new ArgumentParser<ArgumentType>();

        [STAThread]
        private static int Main(string[] args)
        {
            // try early log settings
            try
            {
                // This separate parse lets the first log line go to the requested directory. Any
                // failure here, such as a duplicated argument breaking ToDictionary, is ignored,
                // and logging keeps its default location.
                var directory = ParseArguments(args).ToDictionary(x => x.Type, x => x.Value)
                    .GetValueOrDefault(ArgumentType.Directory);
                if (!string.IsNullOrEmpty(directory))
                {
                    Helpers.SetLogDirectory(directory);
                }
            }
            catch { }

            int result;
            try
            {
                Helpers.Log("Starting updater");
                Helpers.Log(Environment.CommandLine ?? "");
                // Logs every first-chance exception, including ones caught and handled later, so
                // each throw appears in the log. Both handlers are removed in the finally.
                AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                // The signature is checked before any argument is acted on. A failure throws, and
                // the process exits with that exception's HResult.
                CheckSignature();
                var arguments = ParseArguments(args).ToDictionary(x => x.Type, x => x.Value);
                if (arguments.ContainsKey(ArgumentType.Help))
                {
                    DisplayVersion();
                    return -1;
                }
                else
                {
                    var taskType = TaskType.Upgrade;
                    if (arguments.ContainsKey(ArgumentType.Task))
                    {
                        // The task name is matched case-insensitively, so "resetconfiguration"
                        // selects ResetConfiguration. A name Enum.Parse rejects throws.
                        taskType = (TaskType)Enum.Parse(typeof(TaskType), arguments[ArgumentType.Task], true);
                    }
                    var appId = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
                    // The Global prefix makes the mutex visible across sessions, so updater
                    // instances on the machine run one at a time. A GUID g gives the name
                    // Global\{g}.
                    var mutexId = $"Global\\{{{appId}}}";
                    using (var mutex = new Mutex(false, mutexId))
                    {
                        var hasHandle = false;
                        try
                        {
                            try
                            {
                                // Waits up to 5 seconds. If another instance still holds the
                                // mutex, the TimeoutException ends the run with its HResult.
                                hasHandle = mutex.WaitOne(5 * 1000);
                                if (!hasHandle)
                                {
                                    throw new TimeoutException();
                                }
                            }
                            catch (AbandonedMutexException)
                            {
                                // An abandoned mutex still gives ownership to this thread, so the
                                // task proceeds and the release below is still needed.
                                hasHandle = true;
                            }
                            switch (taskType)
                            {
                                case TaskType.Upgrade:
                                    {
                                        var task = new UpdateTask(arguments);
                                        result = task.Process();
                                        break;
                                    }
                                case TaskType.ResetConfiguration:
                                    {
                                        var task = new ResetConfigurationTask(arguments);
                                        result = task.Process();
                                        break;
                                    }
                                default:
                                    throw new Exception("Unsupported task type.");
                            }
                        }
                        finally
                        {
                            // The mutex is released only when owned, because ReleaseMutex on a
                            // mutex this thread does not own throws.
                            if (hasHandle)
                            {
                                mutex.ReleaseMutex();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The same HResult becomes the exit code. For standard exceptions its high bit is
                // set, so the code returned is negative.
                Console.WriteLine(e.HResult);
                Helpers.Log($"Exception {e.HResult:X} {e.Message}");
                Helpers.Log($"Exception {e}");
                result = e.HResult;
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException -= CurrentDomain_FirstChanceException;
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            }
            Helpers.Log($"Exiting with {result}");
            return result;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Helpers.Log($"UnhandledException {e.ExceptionObject}");
        }

        private static void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            Helpers.Log($"FirstChanceException {e.Exception}");
        }

        private static void DisplayVersion()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Console.WriteLine("{0} v{1}", versionInfo.OriginalFilename, versionInfo.FileVersion);
        }

        private static void CheckSignature()
        {
            string filePath = Assembly.GetExecutingAssembly().Location;

            // The primary check runs on a pool thread so it can be abandoned after 5 seconds. A
            // timeout or fault falls through to the fallback, while a completed non-success result
            // throws with no fallback.
            Task<WinVerifyTrustResult> checkTask = Task.Run(() =>
                WinTrust.RunSignatureCheck(filePath, true));

            bool completed = checkTask.Wait(5000);

            if (!completed || checkTask.Status != TaskStatus.RanToCompletion)
            {
                Helpers.Log("Primary signature check timed out or faulted. Trying fallback...");
                FallbackCheck(filePath);
                return;
            }

            if (checkTask.Result != WinVerifyTrustResult.Success)
            {
                Helpers.Log($"Primary signature check failed: {checkTask.Result} (0x{(uint)checkTask.Result:X8})");
                throw new InvalidOperationException($"\"{filePath}\" signature check failed: {checkTask.Result} (0x{(uint)checkTask.Result:X8})");
            }
            else
            {
                Helpers.Log("Primary signature check succeeded.");
            }
        }

        private static void FallbackCheck(string filePath)
        {
            // Passes false instead of true and, going by its log text, skips revocation. It runs
            // synchronously with no time limit.
            WinVerifyTrustResult result = WinTrust.RunSignatureCheck(filePath, false);

            if (result != WinVerifyTrustResult.Success)
            {
                Helpers.Log($"Fallback signature check failed: {result} (0x{(uint)result:X8})");
                throw new InvalidOperationException($"\"{filePath}\" signature check failed: {result} (0x{(uint)result:X8})");
            }
            else
            {
                Helpers.Log("Fallback signature check succeeded (revocation skipped).");
            }
        }

        private static IList<Argument<ArgumentType>> ParseArguments(string[] args)
        {
            var arguments = new List<Argument<ArgumentType>>();
            // Each element is classified. For the value-taking types listed, GetNextArgument gets
            // the index by reference and supplies the value, or null when it reports none. Other
            // types keep no value.
            for (int index = 0; index < args.Length; index++)
            {
                var argument = new Argument<ArgumentType>(
                    ArgumentParser.GetArgument(args[index]), args[index]);

                switch (argument.Type)
                {
                    case ArgumentType.Host:
                    case ArgumentType.Service:
                    case ArgumentType.Directory:
                    case ArgumentType.Phase:
                    case ArgumentType.Session:
                    case ArgumentType.Install:
                    case ArgumentType.Task:
                    case ArgumentType.VmsPort:
                        argument.Value = ArgumentParser.GetNextArgument(args, ref index, out string value)
                          ? value
                          : null;
                        break;
                }

                arguments.Add(argument);
            }

            return arguments;
        }
    }
}
