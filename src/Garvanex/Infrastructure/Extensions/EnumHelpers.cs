/*
 * Enumeration helpers: every value of an enum type, and the attributes on one value's field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanex.Infrastructure.Extensions
{
    public static class EnumHelpers
    {
        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static IEnumerable<TAttribute> GetEnumAttributes<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null
                ? Enumerable.Empty<TAttribute>()
                : field.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>();
        }
    }
}
