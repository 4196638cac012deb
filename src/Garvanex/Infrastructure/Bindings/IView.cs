/*
 * A disposable view holding an untyped view model reference.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;

public interface IView : IDisposable
{
    object ViewModel { get; set; }
}
