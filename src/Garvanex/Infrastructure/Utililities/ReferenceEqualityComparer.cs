/*
 * Equality by object identity only, ignoring Equals and GetHashCode overrides, so two equal
 * strings that are separate instances count as different keys. Both classes hash with
 * RuntimeHelpers.GetHashCode to stay consistent with that.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Garvanex.Infrastructure.Utililities
{
	public class ReferenceEqualityComparer : IEqualityComparer
	{
		#region IEqualityComparer Members
		bool IEqualityComparer.Equals(object x, object y)
		{
			return x == y;
		}

		int IEqualityComparer.GetHashCode(object obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
		#endregion
	}

	public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
	{
		#region IEqualityComparer<T> Members
		bool IEqualityComparer<T>.Equals(T x, T y)
		{
			return ReferenceEquals(x, y);
		}

		int IEqualityComparer<T>.GetHashCode(T obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
		#endregion
	}
}
