/*
 * Minimal control surface a command can drive: visibility, enabled state and a Click event.
 */
namespace Garvanex.Infrastructure.Bindings.Commands;

using System;

public interface ICommandBindable
{
    bool Visible { get; set; }

    bool Enabled { get; set; }

    event EventHandler Click;
}
