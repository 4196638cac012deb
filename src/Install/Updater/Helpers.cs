/*
 * Static utilities for the updater: rebooting the machine, exchanging status with a server through
 * HTTP headers, logging to two trace outputs, conditional dictionary updates, relaunching an
 * executable with encoded arguments, and writing an embedded default config beside an assembly.
 * GetActionType reads the Action header of a response such as the one SendMessage returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Garvanex.Infrastructure.CommandLine;
using Garvanex.Infrastructure.Utililities;
using Ralsavel.Diagnostics;

namespace Install.Updater
{
    public static class Helpers
    {
        public static void RebootServer()
        {
            // Reboots the machine immediately, with a zero-second delay, and does not wait for the
            // command.
            Process.Start("shutdown.exe", "-r -t 0");
        }

        public static ACTION GetActionType(this WebResponse response)
        {
            // A missing or blank Action header means no action. A value that Enum.TryParse rejects
            // throws instead.
            if (string.IsNullOrWhiteSpace(response.Headers["Action"]))
            {
                return ACTION.ACTION_NONE;
            }

            if (!Enum.TryParse(response.Headers["Action"], out ACTION result))
            {
                throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        public static WebResponse SendMessage(Uri uri, MESSAGE_TYPE messageType, CancellationToken cancellationToken, int result = 0, int progress = 0, string messageText = null)
        {
            var request = WebRequest.CreateHttp(uri);
            request.Method = "GET";
            request.Headers.Add("Message-Type", ((int)messageType).ToString());
            // Both limits are 100000 ms, that is 100 seconds: one for getting the response and one
            // for stream reads.
            request.Timeout = 100000;
            request.ReadWriteTimeout = 100000;

            // Zero values and empty text count as absent and are left out of the headers, so a
            // result or progress of 0 is never sent explicitly.
            if (result != 0)
            {
                request.Headers.Add("Result", result.ToString());
            }
            if (progress != 0)
            {
                request.Headers.Add("Progress", progress.ToString());
            }
            if (!string.IsNullOrEmpty(messageText))
            {
                request.Headers.Add("Message-Text", messageText);
            }
            // Cancelling the token aborts the request, so GetResponse throws instead of waiting.
            // The registration ends once the response returns.
            using (cancellationToken.Register(() => request.Abort()))
            {
                return request.GetResponse();
            }
        }

        [TracingIgnoreStackFrame]
        public static void Log(string message)
        {
            // Logging swallows every exception so that a failing trace output cannot fail the
            // update.
            try
            {
                System.Diagnostics.Trace.WriteLine(message);
                Ralsavel.Diagnostics.Trace.Write(message);
            }
            catch (Exception)
            {
            }
        }

        public static bool SetLogDirectory(string directory)
        {
            // Returns false and changes nothing when the directory is already current. Otherwise
            // it creates the directory if needed and returns true, or returns false on any failure
            // and keeps the old directory.
            if (Ralsavel.Diagnostics.Trace.LogDirectory == directory)
            {
                return false;
            }
            try
            {
                var info = new DirectoryInfo(directory);
                if (!info.Exists)
                {
                    info.Create();
                }
                Ralsavel.Diagnostics.Trace.LogDirectory = directory;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void Update<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value, bool removeDefault = false, TValue @default = default(TValue))
        {
            // With removeDefault, a value equal to the given default deletes the key instead of
            // storing it. For example, Update(k, null, true, null) removes k.
            if (removeDefault && object.Equals(value, @default))
            {
                dictionary.Remove(key);
            }
            else
            {
                dictionary[key] = value;
            }
        }

        internal static void SpawnNewInstance(string path, IDictionary<ArgumentType, string> arguments)
        {
            // Each pair becomes an argument, which is expanded into its command-line tokens. Each
            // token is encoded for quoting, and the tokens are joined with spaces.
            var parameters = string.Join(" ",
                arguments
                    .Select(x => new Argument<ArgumentType>(x.Key) { Value = x.Value })
                    .SelectMany(x => x.ToArguments())
                    .Select(CommandLineHelpers.EncodeParameterArgument));

            var startInfo = new ProcessStartInfo();
            startInfo.FileName = path;
            startInfo.Arguments = parameters;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Log($"Start process {path} {parameters}");
            var process = new Process { StartInfo = startInfo };
            // The new process is started and not waited on.
            process.Start();
        }

        internal static void ExtractConfig(string path)
        {
            try
            {
                // Copies the embedded default config resource of the assembly at path to path +
                // ".config". Any exception is only logged.
                var assembly = Assembly.LoadFrom(path);
                using var s = assembly.GetManifestResourceStream("Install.Updater.default.config");
                var configData = s.CopyToArray();
                File.WriteAllBytes(path + ".config", configData);
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }
    }
}
