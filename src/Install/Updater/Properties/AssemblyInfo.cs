/*
 * Version information of the updater (shown by -help) and the Guid its mutex is named after.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("VMS Updater")]
[assembly: AssemblyDescription("Updates the VMS server and its updater")]
[assembly: AssemblyCompany("CYTETIX")]
[assembly: AssemblyProduct("RalsaVel")]
[assembly: AssemblyCopyright("Copyright © CYTETIX")]
[assembly: ComVisible(false)]
[assembly: Guid("5b7c8f2e-3d41-4e6a-9f0b-2c8d7a1e6b34")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Updater.Tests")]
