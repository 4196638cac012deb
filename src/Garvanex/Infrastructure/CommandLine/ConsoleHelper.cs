/*
 * Gives the process a console by attaching to the parent's console, or by creating a new one when
 * attaching fails. It then sets standard output to a fixed handle value when the current one
 * differs. It also blanks the line under the cursor.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvanex.Infrastructure.CommandLine
{
	public static class ConsoleHelper
	{
		private const uint StdOutputHandle = 0xFFFFFFF5;

		[DllImport("kernel32.dll", EntryPoint = "AttachConsole")]
		private static extern bool AttachConsole(int dwProcessId);

		[DllImport("kernel32.dll", EntryPoint = "AllocConsole")]
		private static extern bool AllocConsole();

		[DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
		public static extern bool FreeConsole();

		[DllImport("kernel32.dll", EntryPoint = "SetConsoleTitle")]
		extern static bool SetConsoleTitle(string lpConsoleTitle);

		[DllImport("kernel32.dll", EntryPoint = "GetStdHandle")]
		private static extern IntPtr GetStdHandle(uint nStdHandle);

		[DllImport("kernel32.dll", EntryPoint = "SetStdHandle")]
		private static extern void SetStdHandle(uint nStdHandle, IntPtr handle);

		public static void InitializeConsole()
		{
			if (!AttachConsole(-1))
				AllocConsole();

			var consoleOutputHandle = new IntPtr(7);

			var stdHandle = GetStdHandle(StdOutputHandle);

			if (stdHandle != consoleOutputHandle)
			{
				SetStdHandle(StdOutputHandle, consoleOutputHandle);
			}
		}

		public static void ClearCurrentConsoleLine()
		{
			// The row is saved first because writing a full window width of spaces can move the
			// cursor to the next row.
			var currentLineCursor = Console.CursorTop;

			Console.SetCursorPosition(0, Console.CursorTop);
			Console.Write(new string(' ', Console.WindowWidth));
			Console.SetCursorPosition(0, currentLineCursor);
		}
	}
}
