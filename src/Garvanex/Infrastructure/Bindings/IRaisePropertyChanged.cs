/*
 * Lets outside code raise a property-change notification by property name.
 */
namespace Garvanex.Infrastructure.Bindings;

public interface IRaisePropertyChanged
{
    void RaisePropertyChanged(string propertyName);
}
