/*
 * Checks Ralsavel's two folder lookups. ProgramData.GetDirectory returns a directory configured
 * under a machine registry key and otherwise falls back to the common application data folder.
 * ApplicationData.GetDirectory adds company and product folders to the local application data
 * folder. The class is its own per-test fixture: Dispose removes the vendor key tree and the
 * temporary folder, so one case's registry value never reaches the next.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using Microsoft.Win32;
using Ralsavel;
using Xunit;

public class RalsavelTests : IDisposable
{
	private const string Vendor = @"Software\CYTETIX";
	/// <summary>
	/// Each test instance gets a fresh folder to hold its compiled program.
	/// </summary>
	private readonly string _temp = Path.Combine(Path.GetTempPath(), "RalsavelTests" + Guid.NewGuid().ToString("N"));

	// Writing HKEY_LOCAL_MACHINE needs root on Mono, which keeps it under /etc/mono/registry.
	public void Dispose()
	{
		Registry.LocalMachine.DeleteSubKeyTree(Vendor, false);
		if (Directory.Exists(_temp))
			Directory.Delete(_temp, true);
	}

	[Theory]
	[InlineData("/srv/config")]
	[InlineData("")]
	[InlineData(null)]
	public void ProgramDataPrefersTheConfiguredDirectory(string configured)
	{
		// Null leaves the key unwritten, while the empty string is written. Both must fall back to
		// the common application data folder.
		if (configured != null)
			using (var key = Registry.LocalMachine.CreateSubKey(Vendor + @"\RalsaVel\Server"))
				key.SetValue("Configuration Directory", configured, RegistryValueKind.String);

		var expected = string.IsNullOrEmpty(configured) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) : configured;
		Assert.Equal(expected, ProgramData.GetDirectory());
	}

	// ApplicationData reads the entry assembly's version info, which a test host lacks, so a
	// small program built here calls it as an application would.
	[Theory]
	[InlineData("My Co", "My_Co", @"Viewer\")]
	[InlineData("", null, null)]
	public void ApplicationDataAddsCompanyAndProductFolders(string company, string folder, string product)
	{
		var ralsavel = typeof(ApplicationData).Assembly.Location;
		var exe = Path.Combine(_temp, "Entry.exe");
		Directory.CreateDirectory(_temp);
		// The company comes from the test data and the product is fixed at Viewer. Main stores its
		// result in its domain's data, where the test reads it after the run.
		var source = "[assembly: System.Reflection.AssemblyCompany(\"" + company + "\")] [assembly: System.Reflection.AssemblyProduct(\"Viewer\")]" +
			"static class P { static void Main() { System.AppDomain.CurrentDomain.SetData(\"dir\", Ralsavel.ApplicationData.GetDirectory()); } }";
		var built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new[] { ralsavel }, exe) { GenerateExecutable = true }, source);
		Assert.False(built.Errors.HasErrors);

		// ApplicationBase points at Ralsavel's folder so the new domain can load the referenced
		// assembly from there, while the program itself runs from the temporary folder.
		var domain = AppDomain.CreateDomain("Entry", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(ralsavel) });
		try
		{
			domain.ExecuteAssembly(exe);
			var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// A space in the company becomes an underscore (My Co gives My_Co), and the product
			// folder ends with a separator. An empty company leaves just the local folder.
			Assert.Equal(folder == null ? local : Path.Combine(local, folder, product), domain.GetData("dir"));
		}
		finally
		{
			// Unloading in finally releases the domain even when an assertion fails.
			AppDomain.Unload(domain);
		}
	}
}
