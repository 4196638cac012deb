/*
 * Setter delegate over two untyped arguments, paired with IAccessor in IPropertyWrapper.
 */
namespace Garvanex.Infrastructure.Utililities;

using System;

public interface IMutator
{
    Action<object, object> Set { get; }
}
