/*
 * Exception categories; Unknown is the zero default.
 */
namespace Garvanex.Infrastructure.Exceptions;

public enum GarvanexExceptionType
{
    Unknown,

    CsResult,

    DialogForNonUiApp,
}
