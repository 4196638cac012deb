/*
 * Paired events that signal the start and end of an update.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;

public interface IUpdateNotifier
{
    event EventHandler UpdateStarted;

    event EventHandler UpdateEnded;
}
