/*
 * Maps command-line tokens to enum members of T by the names in their CommandArgumentAttribute,
 * matched case-insensitively by lower-casing both sides. It also turns an argument dictionary back
 * into a quoted command string. The constructor builds the name table. ParseArguments then walks
 * the tokens and takes the following token as the value when the attribute has HasValue set.
 */
using Garvanex.Infrastructure.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanex.Infrastructure.CommandLine
{
	public class ArgumentParser<T>
	{
		private readonly Dictionary<string, T> _arguments = new Dictionary<string, T>();

		public ArgumentParser()
		{
			var enumValues = EnumHelpers.GetEnumValues<T>();

			foreach (var type in enumValues)
			{
				var attributes = (type as Enum)?.GetEnumAttributes<CommandArgumentAttribute>();

				if (attributes == null)
					continue;

				var availableArgumentNames = attributes.Where(attribute => attribute != null).Select(attribute => attribute.Argument.ToLower()).ToList();

				foreach (var v in availableArgumentNames)
				{
					// Dictionary.Add throws if two members declare the same name, ignoring case.
					_arguments.Add(v, type);
				}
			}

		}

		public T GetArgument(string name)
		{
			if (!_arguments.TryGetValue(name.ToLower(), out var argument))
				throw new Exception("Unknown parameter " + name);

			return argument;
		}

		public static CommandArgumentAttribute GetCommandArgumentAttribute(T argumentType)
		{
			var attributes = (argumentType as Enum).GetEnumAttributes<CommandArgumentAttribute>();

			return attributes?.FirstOrDefault();
		}

		/// <summary>
		/// On success the index is moved onto the value token, so the caller's loop skips it. For
		/// ["-x"], 0+1&gt;=1 returns false and the value becomes null.
		/// </summary>
		public bool GetNextArgument(string[] args, ref int index, out string value)
		{
			if (index + 1 >= args.Length)
			{
				value = "";
				return false;
			}

			value = args[++index];

			return true;
		}

		public IList<Argument<T>> ParseArguments(string[] args)
		{
			try
			{
				var arguments = new List<Argument<T>>();

				for (var index = 0; index < args.Length; index++)
				{
					var argName = args[index];
					var argType = GetArgument(argName);
					var argAttr = GetCommandArgumentAttribute(argType);


					var argument = new Argument<T>(argType, argName);

					if (argAttr.HasValue)
						argument.Value = GetNextArgument(args, ref index, out var value) ? value : null;

					arguments.Add(argument);
				}

				return arguments;
			}
			catch
			{
				throw new InvalidOperationException("Application was unable to parse command line arguments");
			}
		}

		public string CreateParamsString(Dictionary<T, object> arguments)
		{
			// Each entry is written as its attribute name and then its value, with each piece
			// quoted separately.
			return string.Join(" ", arguments
				.Select(x => new Argument<T>(x.Key) { Value = x.Value?.ToString() })
				.SelectMany(x => x.ToArguments())
				.Select(CommandLineHelpers.EncodeParameterArgument));
		}
	}
}
