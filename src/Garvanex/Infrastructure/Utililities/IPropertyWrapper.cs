/*
 * Named property combining a getter delegate and a setter delegate.
 */
namespace Garvanex.Infrastructure.Utililities;


public interface IPropertyWrapper : IAccessor, IMutator
{
    string Name { get; }
}
