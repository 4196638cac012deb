using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanex.Infrastructure.Utililities
{
	public static class MergeHelper
	{
    /// <summary>
    /// Merge two lists, preserving the order as defined in the first list but giving priority to the items as defined in the second list
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="userList">List of user defined items</param>
    /// <param name="defaultList">List of default items</param>
    /// <param name="restrictToDefault">When true, the result is restricted to items present in the defaults. User defined items not present in the defaults list will be removed</param>
    /// <returns>Merged list</returns>
    public static List<T> Merge<T>(IList<T> userList, IList<T> defaultList, bool restrictToDefault) where T : IEquatable<T>
    {
      // If true remove user defined items that are not in the default list
      var defaultItems = new HashSet<T>(defaultList);
      var userItems = new HashSet<T>(userList);

      var filteredUserList = restrictToDefault
        ? userList.Where(defaultItems.Contains).ToList()
        : userList.ToList();

      // Map default items to their indexes
      var defaultIndexMap = new Dictionary<T, int>(defaultList.Count);
      for (int i = 0; i < defaultList.Count; i++)
      {
        var item = defaultList[i];
        if (!defaultIndexMap.ContainsKey(item))
          defaultIndexMap[item] = i;
      }

      // Sort filtered list by original default order, bringing user-added items to the end
      var sortedUserList = filteredUserList
        .Select(item => new { Item = item, Index = defaultIndexMap.TryGetValue(item, out var idx) ? idx : int.MaxValue })
        .OrderBy(x => x.Index)
        .Select(x => x.Item)
        .ToList();

      // Merge: iterate default list but skip items present in the user's list.
      // This preserves its defined slot while ensuring the user's version of the item
      // is injected at the exact same position (via the sorted list).
      var seen = new HashSet<T>();
      var result = new List<T>(defaultList.Count);
      int userIdx = 0;

      for (int i = 0; i < defaultList.Count; i++)
      {
        var defItem = defaultList[i];
        if (userIdx < sortedUserList.Count && defItem.Equals(sortedUserList[userIdx]))
        {
          if (seen.Add(sortedUserList[userIdx]))
            result.Add(sortedUserList[userIdx]);
          userIdx++;
          continue;
        }
        
        // Fallback add standard items
        if (!userItems.Contains(defItem) && seen.Add(defItem))
          result.Add(defItem);
      }

      // Append any remaining user-added items
      while (userIdx < sortedUserList.Count)
      {
        var item = sortedUserList[userIdx++];
        if (seen.Add(item))
          result.Add(item);
      }

      return result;
    }
  }
}
