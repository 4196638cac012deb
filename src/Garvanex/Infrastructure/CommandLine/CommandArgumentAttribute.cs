/*
 * Marks an enum field with the command-line name it answers to and whether the next token is its
 * value.
 */
using System;

namespace Garvanex.Infrastructure.CommandLine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class CommandArgumentAttribute : Attribute
	{
		public CommandArgumentAttribute()
		{
		}

		public CommandArgumentAttribute(string argument, bool hasValue = false)
		{
			Argument = argument;
			HasValue = hasValue;
		}

		public string Argument { get; set; }

		public bool HasValue { get; set; }

		public string ArgumentName => Argument?.ToLower();
	}
}
