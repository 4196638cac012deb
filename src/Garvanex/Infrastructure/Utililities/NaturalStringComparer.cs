/*
 * Orders strings with the Windows shell's logical comparison, where digit runs compare by numeric
 * value so "file2" precedes "file10". Null sorts before any string.
 */
using System.Collections.Generic;

namespace Garvanex.Infrastructure.Utililities
{
	public sealed class NaturalStringComparer : IComparer<string>
	{
		public static readonly NaturalStringComparer	Default = new NaturalStringComparer();

		#region IComparer<string> Members

		public int Compare(string a, string b)
		{
			if(a == b)
			{
				return 0;
			}
			if(a == null)
			{
				return -1;
			}
			if(b == null)
			{
				return 1;
			}
			return SafeNativeMethods.StrCmpLogicalW(a, b);
		}

		#endregion
	}
}
