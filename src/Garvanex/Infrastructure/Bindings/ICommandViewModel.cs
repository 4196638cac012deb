/*
 * View-model contract combining property change, initialization and update suspension, with
 * StateChanged and Updating events.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;
using System.ComponentModel;

public interface ICommandViewModel : IViewModel, INotifyPropertyChanged, ISupportInitialize, ISupportUpdate
{
    event EventHandler StateChanged;

    event EventHandler Updating;
}
