/*
 * Holder of a current item, with an event raised when that item changes.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;

public interface ICurrent
{
    object Current { get; set; }

    event EventHandler CurrentChanged;
}
