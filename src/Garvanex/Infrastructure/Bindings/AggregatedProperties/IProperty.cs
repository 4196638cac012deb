/*
 * Editable display property that tracks changes, reports whether it holds a value and saves into a
 * target object.
 */
namespace Garvanex.Infrastructure.Bindings.AggregatedProperties;

using System.ComponentModel;

public partial interface IProperty : INotifyPropertyChanged
{
    string DisplayName { get; }

    bool IsChanged { get; }

    bool IsValue { get; }

    bool Save(object @object);
}
