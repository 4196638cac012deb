/*
 * Severity of a validation finding; None is the zero default.
 */
namespace Garvanex.Infrastructure.Validation;

public enum ValidationSeverity
{
    None,

    Critical,

    SecurityWarning,

    Warning,
}
