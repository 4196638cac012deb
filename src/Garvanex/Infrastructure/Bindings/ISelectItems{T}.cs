/*
 * Typed selection over ISelectItems: SetSelectedItems overloads with IList<T>, and
 * GetSelectedItems hides the untyped method.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Collections.Generic;

public interface ISelectItems<T> : ISelectItems
{
    void SetSelectedItems(IList<T> items);

    IList<T> GetSelectedItems();
}
