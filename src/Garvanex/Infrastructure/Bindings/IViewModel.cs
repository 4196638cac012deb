/*
 * Marker contract of a view model: an object whose property changes a view follows.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.ComponentModel;

public interface IViewModel : INotifyPropertyChanged
{
}
