/*
 * Announces deletions through the Deleted event.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;

public interface IDeleteItems
{
    event EventHandler<DeleteEventArgs> Deleted;
}
