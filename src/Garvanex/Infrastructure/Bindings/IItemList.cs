/*
 * Exposes a non-generic list of items.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Collections;

public interface IItemList
{
    IList Items { get; }
}
