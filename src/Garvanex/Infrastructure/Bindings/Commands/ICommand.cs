/*
 * Command contract: CanExecute gates Execute, and CanExecuteChanged tells bound controls to query
 * CanExecute again.
 */
namespace Garvanex.Infrastructure.Bindings.Commands;

using System;

public interface ICommand
{
    event EventHandler CanExecuteChanged;

    bool CanExecute(object parameter);

    void Execute(object parameter);
}
