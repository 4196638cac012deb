/*
 * Logging severity levels: Default is zero, followed by Trace through Error in increasing value.
 */
namespace Garvanex.Infrastructure.Logging;

public enum EventSeverity
{
    Default,

    Trace,

    Info,

    Warning,

    Error,
}
