/*
 * Extension helpers over dictionaries. The GetValueOrDefault overloads return default(TValue) for
 * a missing key. Other helpers add entries without replacing existing ones, create values on first
 * use, copy a dictionary, and read, write or remove entries in a dictionary that maps keys to
 * inner dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanex.Infrastructure.Utililities
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Entries already in the target win, because only keys it lacks are copied. Merging {a:1,
		/// b:2} into {a:9} leaves {a:9, b:2}.
		/// </summary>
		public static void AddFrom<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> dictionary2)
		{
			foreach(var item in dictionary2.Where(item => !dictionary.ContainsKey(item.Key)))
			{
				dictionary.Add(item.Key, item.Value);
			}
		}

		/// <summary>
		/// Dictionary implements both IDictionary and IReadOnlyDictionary, so a call on it would be
		/// ambiguous between those two overloads. The exact Dictionary and SortedDictionary
		/// overloads give the compiler a most specific match.
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			return !dictionary.TryGetValue(key, out var value) ? default(TValue) : value;
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
		{
			return !dictionary.TryGetValue(key, out var value) ? default(TValue) : value;
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this SortedDictionary<TKey, TValue> dictionary, TKey key)
		{
			return !dictionary.TryGetValue(key, out var value) ? default(TValue) : value;
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			return !dictionary.TryGetValue(key, out var value) ? default(TValue) : value;
		}

		/// <summary>
		/// A present key returns false and keeps its stored value; it never throws on a duplicate.
		/// </summary>
		public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary.ContainsKey(key))
			{
				return false;
			}

			dictionary.Add(key, value);
			return true;
		}

		/// <summary>
		/// create runs only on a miss, and its result is stored before it is returned. Later calls
		/// for the same key get that same instance without calling create again.
		/// </summary>
		public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
		{
			if (dictionary.TryGetValue(key, out var value))
			{
				return value;
			}

			value = create();

			dictionary[key] = value;

			return value;
		}

		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this Dictionary<TKey, TValue> source)
		{
			return new Dictionary<TKey, TValue>(source);
		}

		/// <summary>
		/// This returns true only when both levels hold their key. A missing outer or inner key
		/// leaves value at default(TValue).
		/// </summary>
		public static bool TryGetValue<TKey1, TKey2, TValue>(this IDictionary<TKey1, IDictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2, out TValue value)
		{
			if (dictionary.TryGetValue(key1, out var d) && d.TryGetValue(key2, out value))
			{
				return true;
			}

			value = default(TValue);
			return false;
		}

		/// <summary>
		/// factory2 runs only when key1 is new. The value then overwrites any existing entry for
		/// key2.
		/// </summary>
		public static void AddOrUpdate<TKey1, TKey2, TValue>(this IDictionary<TKey1, IDictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2, TValue value, Func<IDictionary<TKey2, TValue>> factory2)
		{
			if(!dictionary.TryGetValue(key1, out var d))
			{
				d = factory2();
				dictionary.Add(key1, d);
			}

			d[key2] = value;
		}

		/// <summary>
		/// Removing the last inner entry leaves the empty inner dictionary under key1.
		/// </summary>
		public static bool Remove<TKey1, TKey2, TValue>(this IDictionary<TKey1, IDictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2)
		{
			return dictionary.TryGetValue(key1, out var d) && d.Remove(key2);
		}
	}
}
