/*
 * Tests assorted Misc helpers and extensions: random strings over a given alphabet, call-stack
 * formatting, Version checks, and the small With, Get and CastToObject helpers.
 */
using System;
using System.Linq;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class MiscTests
{
	[Fact]
	public void RandomStringUsesOnlyTheAllowedCharacters()
	{
		var text = Misc.RandomString(200, "ab".ToList());

		Assert.Equal(200, text.Length);
		// Both characters appear; with 200 draws from two, this fails only with a chance of 2 in
		// 2^200.
		Assert.Equal("ab", new string(text.Distinct().OrderBy(c => c).ToArray()));
		Assert.Equal("", Misc.RandomString(0, new[] { 'x' }));
	}

	[Fact]
	public void RandomStringChecksItsArguments()
	{
		Assert.Throws<ArgumentOutOfRangeException>(() => Misc.RandomString(-1, new[] { 'x' }));
		Assert.Throws<ArgumentException>(() => Misc.RandomString(1, new char[0]));
	}

	[Fact]
	public void FormatCallStackListsTheCallerWithItsSourceLineUnlessSkipped()
	{
		// Mono gives source lines only when run with --debug; frames without a line are left out.
		if (new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber() == 0)
			Assert.Equal("", Misc.FormatCallStack());
		else
			Assert.Matches(@"^\t.*MiscTests\.cs\(\d+,\d+\) : .*FormatCallStackListsTheCaller", Misc.FormatCallStack());
		// Skipping one frame leaves the test method itself out of the stack.
		Assert.DoesNotContain("FormatCallStackListsTheCaller", Misc.FormatCallStack(1));
	}

	[Theory]
	[InlineData(null, true)]
	[InlineData("0.0", true)]
	[InlineData("0.0.0.0", true)]
	[InlineData("0.0.0.1", false)]
	[InlineData("1.0", false)]
	public void VersionIsEmptyWhenNullOrAllZero(string version, bool empty)
	{
		// A null Version and one whose fields are all zero both count as empty, whatever the
		// number of fields.
		Assert.Equal(empty, (version == null ? null : Version.Parse(version)).IsEmpty());
	}

	[Fact]
	public void NewVersionKeepsTheFirstFields()
	{
		// NewVersion keeps the first n fields, and asking for more fields than the version has
		// throws.
		Assert.Equal(new Version(1, 2), new Version(1, 2, 3, 4).NewVersion(2));
		Assert.Throws<ArgumentException>(() => new Version(1, 2).NewVersion(3));
	}

	[Fact]
	public void WithRunsTheActionOnTheObjectAndGetMapsIt()
	{
		// With runs the action on the object and returns that same object.
		var list = new System.Collections.Generic.List<int>().With(l => l.Add(4));

		Assert.Equal(new[] { 4 }, list);
		Assert.Equal(1, list.Get(l => l.Count));
	}

	[Fact]
	public void CastToObjectBoxesTheSelectedValue()
	{
		// The int result is boxed, so the lambda's return type is object.
		var lambda = Misc.CastToObject<string, int>(s => s.Length);

		Assert.Equal(typeof(object), lambda.ReturnType);
		Assert.Equal(3, lambda.Compile()("abc"));
	}
}
