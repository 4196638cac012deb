/*
 * Splits a command line into arguments with the Windows CommandLineToArgvW rules. It also quotes a
 * single argument so that this same splitting gives it back unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Garvanex.Infrastructure.CommandLine
{
	public static class CommandLineHelpers
	{
		[DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", SetLastError = true)]
		private static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

		public static string[] CommandLineToArgs(string commandLine)
		{
			var argv = CommandLineToArgvW(commandLine, out var argc);

			if (argv == IntPtr.Zero)
				throw new Win32Exception();

			try
			{
				var args = new string[argc];

				for (var i = 0; i < args.Length; i++)
				{
					// argv is an array of argc string pointers, so entry i lies at offset i times
					// the pointer size.
					var p = System.Runtime.InteropServices.Marshal.ReadIntPtr(argv, i * IntPtr.Size);
					args[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(p);
				}

				return args;
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(argv);
			}
		}

		public static string EncodeParameterArgument(string original)
		{
			if (string.IsNullOrEmpty(original))
				return original;

			// n backslashes before a quote become 2n+1 backslashes before it, so a"b becomes a\"b.
			var value = Regex.Replace(original, @"(\\*)" + "\"", @"$1\$0");
			// Text with whitespace is wrapped in quotes, and its trailing backslashes are doubled
			// so they do not escape the closing quote: dir x\ becomes "dir x\\".
			value = Regex.Replace(value, @"^(.*\s.*?)(\\*)$", "\"$1$2$2\"");

			return value;
		}
	}
}
