/*
 * Removes items one at a time from the end, so observers get one Remove notification per item
 * instead of a single Reset.
 */
using System.Collections.ObjectModel;

namespace Garvanex.Infrastructure.Utililities
{
	public class NonResetableObservableCollection<T> : ObservableCollection<T>
	{
		protected override void ClearItems()
		{
			CheckReentrancy();
			while (Items.Count>0)
			{
				RemoveItem(Items.Count - 1);
			}
		}
	}
}
