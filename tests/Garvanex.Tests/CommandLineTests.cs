/*
 * Exercises ArgumentParser over a small enum whose members carry CommandArgument switches,
 * checking parsing, lookup by switch text and rebuilding a parameter string, plus the quoting done
 * by CommandLineHelpers.EncodeParameterArgument. xUnit builds a new class instance for each test,
 * so every fact gets its own parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvanex.Infrastructure.CommandLine;
using Xunit;

public class CommandLineTests
{
	public enum Switch
	{
		[CommandArgument("/Install")] Install,
		/// <summary>
		/// The second attribute argument marks Log as a switch that takes the following argument as
		/// its value, as the parse tests show.
		/// </summary>
		[CommandArgument("/Log", true)] Log,
		/// <summary>
		/// Unmarked has no attribute, so looking it up by its name fails with "Unknown parameter
		/// Unmarked".
		/// </summary>
		Unmarked,
	}

	private readonly ArgumentParser<Switch> _parser = new ArgumentParser<Switch>();

	[Fact]
	public void ParsesArgumentsAndBuildsTheParamsStringBack()
	{
		// Switch matching ignores case, and Parameter keeps the spelling as typed; the path after
		// /log becomes its value.
		var parsed = _parser.ParseArguments(new[] { "/INSTALL", "/log", @"C:\my logs\" });

		Assert.Equal(new[] { Switch.Install, Switch.Log }, parsed.Select(a => a.Type).ToArray());
		Assert.Equal(new[] { "/INSTALL", "/log" }, parsed.Select(a => a.Parameter));
		Assert.Equal(new string[] { null, @"C:\my logs\" }, parsed.Select(a => a.Value));

		var text = _parser.CreateParamsString(new Dictionary<Switch, object> { { Switch.Install, "" }, { Switch.Log, @"C:\my logs\" } });
		// Rebuilt switches come out lower-case, and the empty value for Install writes only the
		// switch. The path contains a space, so it is quoted and its trailing backslash is doubled
		// so it cannot escape the closing quote.
		Assert.Equal(@"/install /log ""C:\my logs\\""", text);
	}

	[Fact]
	public void NullValueWritesTheBareSwitch()
	{
		var text = _parser.CreateParamsString(new Dictionary<Switch, object> { { Switch.Install, null }, { Switch.Log, "x" } });

		Assert.Equal("/install /log x", text);
		// Neither value needs quoting, so splitting the rebuilt string on spaces gives back the
		// same switches.
		Assert.Equal(new[] { Switch.Install, Switch.Log }, _parser.ParseArguments(text.Split(' ')).Select(a => a.Type).ToArray());
	}

	[Fact]
	public void LooksUpSwitchesIgnoringCaseAndRefusesUnknownOnes()
	{
		Assert.Equal(Switch.Log, _parser.GetArgument("/LOG"));
		Assert.Equal("Unknown parameter Unmarked", Assert.Throws<Exception>(() => _parser.GetArgument("Unmarked")).Message);
		Assert.Throws<InvalidOperationException>(() => _parser.ParseArguments(new[] { "/install", "/bogus" }));
	}

	[Fact]
	public void ValueSwitchTakesTheNextArgumentEvenASwitchAndNoneAtTheEnd()
	{
		// The first /log takes /install as its value, and the trailing /log has nothing after it,
		// so its value is null.
		var parsed = _parser.ParseArguments(new[] { "/log", "/install", "/log" });

		Assert.Equal(2, parsed.Count);
		Assert.Equal("/install", parsed[0].Value);
		Assert.Null(parsed[1].Value);
	}

	/// <summary>
	/// In these cases only values that contain a space are wrapped in quotes. An inner quote
	/// becomes \" and any backslashes just before it are doubled. A backslash run before the
	/// closing quote is doubled too. Null and empty pass through unchanged.
	/// </summary>
	[Theory]
	[InlineData(null, null)]
	[InlineData("", "")]
	[InlineData("plain", "plain")]
	[InlineData(@"a\b", @"a\b")]
	[InlineData("a b", "\"a b\"")]
	[InlineData(@"a b\\", @"""a b\\\\""")]
	[InlineData("say \"hi\"", "\"say \\\"hi\\\"\"")]
	[InlineData("x\\\"y", "x\\\\\\\"y")]
	public void EncodeParameterArgumentQuotesForTheWindowsCommandLine(string original, string expected)
	{
		Assert.Equal(expected, CommandLineHelpers.EncodeParameterArgument(original));
	}
}
