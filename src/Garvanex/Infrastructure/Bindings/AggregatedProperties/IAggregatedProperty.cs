/*
 * Property whose value is read from several objects at once, with change notifications.
 */
namespace Garvanex.Infrastructure.Bindings.AggregatedProperties;

using System.Collections.Generic;
using System.ComponentModel;

public partial interface IAggregatedProperty : IProperty, INotifyPropertyChanged
{
    void Read(IEnumerable<object> objects);
}
