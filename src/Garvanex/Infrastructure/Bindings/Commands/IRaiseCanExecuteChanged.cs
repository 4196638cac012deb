/*
 * Lets callers fire a command's CanExecuteChanged notification and ask whether raising it is
 * currently allowed.
 */
namespace Garvanex.Infrastructure.Bindings.Commands;

public interface IRaiseCanExecuteChanged
{
    void RaiseCanExecuteChanged();

    bool CanRaiseCanExecuteChanged { get; }
}
