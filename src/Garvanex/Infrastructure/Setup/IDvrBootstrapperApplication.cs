/*
 * Setup host data: package details, program-data path and whether existing configuration is
 * ignored, plus the install modes.
 */
namespace Garvanex.Infrastructure.Setup;


public interface IDvrBootstrapperApplication
{
    PackageInfo PackageInfo { get; }

    string ProgramData { get; }

    bool IgnoreExistingConfiguration { get; }
}

/// <summary>
/// Default is the zero value, so an unset InstallMode reads as Default.
/// </summary>
public enum InstallMode
{
    Default,
    Automated,
}
