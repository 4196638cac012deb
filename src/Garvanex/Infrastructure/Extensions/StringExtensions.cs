/*
 * String helpers for counting non-overlapping matches, replacing text while leaving existing
 * copies of the replacement alone, expanding tabs to stops, and cutting a string into pieces of a
 * fixed size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanex.Infrastructure.Extensions
{
	public static class StringExtensions
	{
		public static int Count(this string source, string substring)
		{
			if (string.IsNullOrEmpty(source))
				return 0;

			if (string.IsNullOrEmpty(substring))
				return 0;

			var count = 0;
			var i = 0;

			while ((i = source.IndexOf(substring, i, StringComparison.InvariantCulture)) != -1)
			{
				// Skipping the whole match keeps counts non-overlapping, so "aaaa" with "aa" gives
				// 2.
				i += substring.Length;
				count++;
			}

			return count;
		}

		public static string Replace1(this string text, string search, string replace)
		{
			// Splitting on the replacement first keeps existing copies from matching again.
			// Replace1("ab","a","ab") gives "ab" where a plain Replace gives "abb".
			var splits = text.Split(new[] { replace }, StringSplitOptions.None);

			return string.Join(replace, splits.Select(x => x.Replace(search, replace)));
		}

		public static string ExpandTabs(this string text, int tabLength = 8)
		{
			var chunks = text.Split('\t');

			var i = 0;
			var lastIndex = chunks.Length - 1;

			foreach (var chunk in chunks)
			{
				if (i < lastIndex)
					chunks[i] = chunk + new string(' ', tabLength - chunk.Length % tabLength);

				i += 1;
			}

			return string.Join(string.Empty, chunks);
		}

		public static IEnumerable<string> Split(this string text, int maxChunkSize)
		{
			for (var i = 0; i < text.Length; i += maxChunkSize)
				yield return text.Substring(i, Math.Min(maxChunkSize, text.Length - i));
		}
	}
}
