/*
 * Non-generic selection contract: set or read the selected items and be notified when the
 * selection changes.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;
using System.Collections;

public interface ISelectItems
{
    void SetSelectedItems(IList items);

    IList GetSelectedItems();

    event EventHandler SelectedItemsChanged;
}
