using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Garvanex.Infrastructure.Utililities
{
  public static class CollectionHelpers
  {
    public interface IUniquenessStrategy<T>
    {
      T GetNextItem(T name, int index);
    }

    public class DefaultNameStrategy : IUniquenessStrategy<string>
    {
      public string GetNextItem(string name, int index)
      {
        return name + "_" + index.ToString();
      }
    }

    public static bool Compare<T>(IList<T> old, IList<T> @new) where T:IChangeable
    {
      IList<T> removed, added, updated;
      return Compare<T>(old, @new, out added, out removed, out updated);
    }

    public static bool Compare<T>(IList<T> old, IList<T> @new, out IList<T> added, out IList<T> removed, out IList<T> updated) where T:IChangeable
    {
      Compare<T>(old, @new, out added, out removed);

      // the intersection checks which item are still present and changed
      updated = @new.Intersect(old).Where(x => x.IsChanged).ToList();

      return ((added.Count == 0) && (removed.Count == 0) && (updated.Count == 0));
    }

    public static bool Compare<T>(IList<T> old, IList<T> @new, out IList<T> added, out IList<T> removed)
    {
      //find new items
      added = @new.Except(old).ToList(); 

      //find removed items
      removed = old.Except(@new).ToList();
      
      return ((added.Count == 0) && (removed.Count == 0));
    }

    public static bool ContainSameElements<T>(IList<T> old, IList<T> @new)
    {
      return (!@new.Except(old).Any() && !old.Except(@new).Any());
    }

    public static bool Compare<T>(IList<T> old, IList<T> @new, IEqualityComparer<T> keyEqualityComparer, out IList<T> added, out IList<T> removed)
    {
      // Find added items
      // Find items that are in 'new' but not in 'old', using the specified comparer
      added = @new.Except(old, keyEqualityComparer).ToList();

      // Find removed items
      // Find items that are in 'old' but not in 'new', using the specified comparer
      removed = old.Except(@new, keyEqualityComparer).ToList();

      return ((added.Count == 0) && (removed.Count == 0));
    }

    public static bool Compare<T>(IList<T> old, IList<T> @new, IEqualityComparer<T> keyEqualityComparer, IEqualityComparer<T> updateEqualityComparer, out IList<T> added, out IList<T> removed, out IList<T> updated, out IList<T> original)
    {      
      Compare(old, @new, keyEqualityComparer, out added, out removed);

      // the intersection checks which item are still present
      updated = @new.Intersect(old, keyEqualityComparer).Except(old, updateEqualityComparer).ToList();        //found differeneces between old and new object

      original = old.Except(updated, keyEqualityComparer).Except(removed, keyEqualityComparer).ToList();

      //if that list contains any item, either because it's been delete, it's new or because it's been modified, then that list has been modified
      return ((added.Count == 0) && (removed.Count == 0) && (updated.Count == 0));
    }

    public static void Merge<T>(IList<T> current, IList<T> old, IList<T> @new, IEqualityComparer<T> keyEqualityComparer, IEqualityComparer<T> updateEqualityComparer, out IList<T> mergedCurrent, out IList<T> mergedOld) where T:IChangeable
    {
      IList<T> added, removed, updated, original;
      CollectionHelpers.Compare(old, current, keyEqualityComparer, updateEqualityComparer, out added, out removed, out updated, out original);

      //first do local changes modifications to acknowledge user changes to the clone
      List<T> merged = new List<T>();

      merged.AddRange(@new.Except(removed, keyEqualityComparer).Except(updated, keyEqualityComparer)); 
      merged.AddRange(updated);
      merged.AddRange(added);
      mergedCurrent = merged;

      //then do local changes to original old 
      List<T> mergedOldItems = new List<T>();
      mergedOldItems.AddRange(@new.Except(original, keyEqualityComparer));
      mergedOldItems.AddRange(original);
      mergedOld = mergedOldItems;
    }

    public static bool CheckUniqueness<T>(ICollection<T> items, T name, IUniquenessStrategy<T> uniquenessStrategy, out T nextItem)
    {
      nextItem = name;
      if (items == null || !items.Contains(nextItem))
        return true;

      var index = 0;

      do
      {
        nextItem = uniquenessStrategy.GetNextItem(name, ++index);
      } while (items.Contains(nextItem));

      return false;
    }
		
    /// <summary>
		/// Return the index at which the element match a criteria
		/// </summary>
		/// <typeparam name="T">Type of the element</typeparam>
		/// <param name="enumerable">Enumerable to query</param>
		/// <param name="criteria">function used to criteria</param>
		/// <returns>The index at which the element match a criteria, or -1 if no element match the criteria</returns>
		public static int IndexOfFirst<T>(this IEnumerable<T> enumerable, Func<T, bool> criteria)
		{
			var list = enumerable as IList<T> ?? enumerable.ToList(); //check if it's a list, if not build it

			for (int index = 0; index < list.Count; index++)
			{
				if (criteria(list[index]))
					return index;
			}

			return -1;
		}

		/// <summary>
		/// Return the index at which the element match a criteria in backward order
		/// </summary>
		/// <typeparam name="T">Type of the element</typeparam>
		/// <param name="enumerable">Enumerable to query</param>
		/// <param name="criteria">function used to criteria</param>
		/// <returns>The last index at which the element match a criteria, or -1 if no element match the criteria</returns>
		public static int IndexOfLast<T>(this IEnumerable<T> enumerable, Func<T, bool> criteria)
		{
			var list = enumerable as IList<T> ?? enumerable.ToList(); //check if it's a list, if not build it

			for (int index = list.Count - 1; index >= 0; index--)
			{
				if (criteria(list[index]))
					return index;
			}

			return -1;
		}

		/// <summary>
		/// Return the index at which the element match a criteria starting from a specific index
		/// </summary>
		/// <typeparam name="T">Type of the element</typeparam>
		/// <param name="enumerable">Enumerable to query</param>
		/// <param name="startIndex">Index from which to begin</param>
		/// <param name="criteria">function used to criteria</param>
		/// <returns>The first index at which the element match a criteria starting from a specific index, or -1 if no element match the criteria</returns>
		public static int IndexOfFirst<T>(this IEnumerable<T> enumerable, int startIndex, Func<T, bool> criteria)
		{
			var list = enumerable as IList<T> ?? enumerable.ToList(); //check if it's a list, if not build it

			if (startIndex < 0)
				throw new IndexOutOfRangeException();

			if (startIndex > list.Count - 1)
				throw new IndexOutOfRangeException();

			for (int index = startIndex; index < list.Count; index++)
			{
				if (criteria(list[index]))
					return index;
			}

			return -1;
		}

		/// <summary>
		/// Return the index at which the element match a criteria in backward order starting from a specific index
		/// </summary>
		/// <typeparam name="T">Type of the element</typeparam>
		/// <param name="enumerable">Enumerable to query</param>
		/// <param name="endIndex">Index to be considered as the last index (will include this index)</param>
		/// <param name="criteria">function used to criteria</param>
		/// <returns>The last index at which the element match a criteria starting from a specific index, or -1 if no element match the criteria</returns>
		public static int IndexOfLast<T>(this IEnumerable<T> enumerable, int endIndex, Func<T, bool> criteria)
		{
			var list = enumerable as IList<T> ?? enumerable.ToList(); //check if it's a list, if not build it

			if (endIndex < 0)
				throw new IndexOutOfRangeException();

			if (endIndex > list.Count - 1)
				throw new IndexOutOfRangeException();

			for (int index = endIndex; index >= 0; index--)
			{
				if (criteria(list[index]))
					return index;
			}

			return -1;
		}

		public static Dictionary<string, string> ToDictionary(this NameValueCollection nameValueCollection)
		{
      return nameValueCollection.AllKeys.ToDictionary(x => x, x => nameValueCollection[x]);
		}

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
    {
      return source ?? Enumerable.Empty<T>();
    }

    public static IEnumerable<TSource> ExceptFrom<TSource>(this IEnumerable<TSource>first, IEnumerable<TSource>second, IEqualityComparer<TSource> comparer)
    {
      if (first == null)
        throw new ArgumentNullException("first");
        
      if (second == null)
        throw new ArgumentNullException("second");
        
      HashSet<TSource> secondSet = new HashSet<TSource>(second,
                                                 comparer ??
                                                   EqualityComparer<TSource>.Default);

      return first.Where(v => !secondSet.Contains(v)); 
    }

  }
}
