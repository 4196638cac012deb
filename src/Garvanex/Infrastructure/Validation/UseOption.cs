/*
 * Whether a value is unused, optional or required; None is the zero default.
 */
namespace Garvanex.Infrastructure.Validation;

public enum UseOption
{
    None,

    Optional,

    Required,
}
