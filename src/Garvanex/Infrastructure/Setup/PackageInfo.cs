/*
 * Details of the package a setup host runs, as IDvrBootstrapperApplication exposes them.
 */
namespace Garvanex.Infrastructure.Setup;

public class PackageInfo
{
}
