/*
 * A single boolean access check exposed by a restriction.
 */
namespace Garvanex.Infrastructure.Bindings.Commands;

public interface IRestriction
{
    bool CheckAccess();
}
