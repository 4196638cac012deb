/*
 * Processor architecture of the target, with Unknown as the zero default value.
 */
namespace Garvanex.Infrastructure.Setup;

public enum Platform
{
    Unknown,
    x86,
    x64,
}
