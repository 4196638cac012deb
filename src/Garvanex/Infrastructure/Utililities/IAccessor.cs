/*
 * Getter delegate that takes a target object and returns a value.
 */
namespace Garvanex.Infrastructure.Utililities;

using System;

public interface IAccessor
{
    Func<object, object> Get { get; }
}
