/*
 * Holds one command-line switch: its enum member, the text written for it and an optional value.
 * ToArguments yields the switch, then the value only when the value is not blank.
 */
using System;
using System.Collections.Generic;

namespace Garvanex.Infrastructure.CommandLine
{
	public class Argument<T> : ICloneable
	{
		/// <summary>
		/// The parameter is the lower-cased name from the member's first CommandArgumentAttribute,
		/// or null when there is none.
		/// </summary>
		public Argument(T type)
			: this(type, ArgumentParser<T>.GetCommandArgumentAttribute(type)?.ArgumentName)
		{
		}

		public Argument(T type, string parameter)
		{
			Type = type;
			Parameter = parameter;
		}

		private Argument(Argument<T> other)
		{
			Type = other.Type;
			Parameter = other.Parameter;
			Value = other.Value;
		}

		public T Type { get; private set; }

		public string Parameter { get; private set; }

		public string Value { get; set; }

		object ICloneable.Clone()
		{
			return Clone();
		}

		public Argument<T> Clone()
		{
			return new Argument<T>(this);
		}

		public IEnumerable<string> ToArguments()
		{
			yield return Parameter;

			if (!string.IsNullOrWhiteSpace(Value))
				yield return Value;
		}
	}
}
