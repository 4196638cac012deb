/*
 * Base for custom formatters: GetFormat hands back the instance itself only when asked for
 * ICustomFormatter, and subclasses supply Format.
 */
using System;

namespace Garvanex.Infrastructure.Utililities
{
	public abstract class Formatter : IFormatter
	{
		public string Name { get; set; }

		public virtual object GetFormat(Type formatType)
		{
			return formatType == typeof(ICustomFormatter) ? this : null;
		}

		public abstract string Format(string format, object arg, IFormatProvider formatProvider);
	}
}
