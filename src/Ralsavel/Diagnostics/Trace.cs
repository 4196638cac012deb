/*
 * The program's log: each line goes to "<entry assembly name>.log" in LogDirectory with its time,
 * the process id and the calling method, skipping frames of methods marked
 * [TracingIgnoreStackFrame]. Nothing is written while LogDirectory is not set. The file is opened
 * for each line, so the processes of one run can share it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace Ralsavel.Diagnostics
{
    public static class Trace
    {
        private static readonly object SyncLock = new object();

        public static string LogDirectory { get; set; }

        public static void Write(string message)
        {
            var directory = LogDirectory;
            if (string.IsNullOrEmpty(directory))
                return;

            var name = (Assembly.GetEntryAssembly()?.GetName().Name ?? "Trace") + ".log";
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now,
                Process.GetCurrentProcess().Id, GetCaller(), message, Environment.NewLine);
            var bytes = Encoding.UTF8.GetBytes(line);
            lock (SyncLock)
            {
                using (var stream = new FileStream(Path.Combine(directory, name), FileMode.Append,
                    FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        private static string GetCaller()
        {
            foreach (var frame in new StackTrace(false).GetFrames() ?? new StackFrame[0])
            {
                var method = frame.GetMethod();
                if (method == null || method.DeclaringType == typeof(Trace) ||
                    method.IsDefined(typeof(TracingIgnoreStackFrameAttribute), false))
                    continue;
                return method.DeclaringType?.Name + "." + method.Name;
            }
            return string.Empty;
        }
    }
}
