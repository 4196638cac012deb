using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Garvanex.Infrastructure.CommandLine;
using Garvanex.Infrastructure.Security;
using Garvanex.Infrastructure.Utililities;
using Xunit;

// The credential test puts a pipe on the process's standard input for a moment, which a test
// running beside it (or a process it starts) could read: the tests of this assembly run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The library's calls into Windows system DLLs, answered here by the stand-ins in stubs/native.
public class NativeStandInTests
{
	[Fact]
	public void NaturalStringComparerOrdersDigitRunsByValueAndIgnoresCase()
	{
		var comparer = NaturalStringComparer.Default;

		Assert.Equal(new[] { "A1", "a2", "a10" }, new[] { "a10", "a2", "A1" }.OrderBy(s => s, comparer));
		Assert.Equal(0, comparer.Compare("File 7.txt", "FILE 7.TXT"));
		Assert.True(comparer.Compare(null, "a") < 0 && comparer.Compare("a", null) > 0);
	}

	[Fact]
	public void CommandLineToArgsFollowsTheWindowsQuoteAndBackslashRules()
	{
		var args = CommandLineHelpers.CommandLineToArgs(@"app ""two words"" a\\""b c"" \""q\"" back\slash ");

		Assert.Equal(new[] { "app", "two words", @"a\b c", "\"q\"", @"back\slash" }, args);
	}

	[Fact]
	public void GetWindowsVersionIsThisMachinesVersion()
	{
		var os = Environment.OSVersion.Version;

		Assert.Equal(new Version(os.Major, os.Minor, os.Build), Misc.GetWindowsVersion());
	}

	[DllImport("libc")] static extern int pipe(int[] fds);
	[DllImport("libc")] static extern int dup(int fd);
	[DllImport("libc")] static extern int dup2(int fd, int to);
	[DllImport("libc")] static extern int close(int fd);
	[DllImport("libc")] static extern IntPtr write(int fd, byte[] data, IntPtr count);

	// Runs prompt with standard input (fd 0) reading the given text up to its end.
	static T WithInput<T>(string text, Func<T> prompt)
	{
		var fds = new int[2];
		var bytes = Encoding.UTF8.GetBytes(text);
		var saved = dup(0); // -1 when fd 0 is closed: the pipe then takes it
		Assert.Equal(0, pipe(fds));
		write(fds[1], bytes, (IntPtr)bytes.Length);
		close(fds[1]);
		if (fds[0] != 0)
		{
			dup2(fds[0], 0);
			close(fds[0]);
		}
		try
		{
			return prompt();
		}
		finally
		{
			if (saved < 0)
				close(0);
			else
			{
				dup2(saved, 0);
				close(saved);
			}
		}
	}

	[Fact]
	public void PromptForCredentialsReturnsTheAnswersOrNullWhenCancelled()
	{
		var options = new CredUiHelper.PromptForCredentialsOptions("server", "Sign in", "Credentials for the server");

		using (var result = WithInput("alice\nsecret\n", () => CredUiHelper.PromptForCredentials(options, null, null)))
		{
			Assert.Equal("alice", result.UserName);
			Assert.Equal("secret", CredUiHelper.SecureStringToString(result.SecurePassword));
		}
		using (var result = WithInput("\npw\n", () => CredUiHelper.PromptForCredentials(options, "bob", null)))
			Assert.Equal("bob", result.UserName);
		Assert.Null(WithInput("carol\n", () => CredUiHelper.PromptForCredentials(options, null, null)));
	}

	[Fact]
	public void InitializeConsoleGivesAConsoleThatFreeConsoleReleases()
	{
		ConsoleHelper.InitializeConsole();

		Assert.True(ConsoleHelper.FreeConsole());
		Assert.False(ConsoleHelper.FreeConsole());
	}

	[Fact]
	public void DestroyIconReleasesTheHandleOfAnIcon()
	{
		using (var bitmap = new Bitmap(16, 16))
		{
			var handle = bitmap.GetHicon();
			using (var icon = Icon.FromHandle(handle))
				Assert.Equal(16, icon.Width);

			Assert.True(BitmapTools.DestroyIcon(handle));
			Assert.False(BitmapTools.DestroyIcon(IntPtr.Zero));
		}
	}
}
