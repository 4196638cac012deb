/*
 * Raises Searching with searchable event arguments.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;

public interface ISearching
{
    event EventHandler<SearchableEventArgs> Searching;
}
