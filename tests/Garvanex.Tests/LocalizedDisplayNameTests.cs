/*
 * Checks that LocalizedDisplayName takes a property's display name from a static property of the
 * given resource class, and how ReflectionHelpers.LookupResource answers different kinds of keys.
 */
using System.ComponentModel;
using Garvanex.Infrastructure.Annotations;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class LocalizedDisplayNameTests
{
	private class Strings
	{
		public static string Title => "Localized title";
		private static string Hidden => "Hidden text";
		public static int Number => 1;
		public string Instance => "instance";
	}

	private class Model
	{
		[LocalizedDisplayName("Title", typeof(Strings))]
		public string Name { get; set; }
	}

	[Fact]
	public void DisplayNameComesFromTheResourceClass()
	{
		Assert.Equal("Localized title", TypeDescriptor.GetProperties(typeof(Model))["Name"].DisplayName);
	}

	[Theory]
	[InlineData("Hidden", "Hidden text")]
	[InlineData("Missing", "Missing")]
	[InlineData("Number", "Number")]
	[InlineData("Instance", "Instance")]
	public void LookupResourceReadsStaticStringsOrGivesTheKey(string key, string expected)
	{
		// Static string properties are read even when private, while a missing key, a non-string
		// property or an instance property gives the key back.
		Assert.Equal(expected, ReflectionHelpers.LookupResource(typeof(Strings), key));
	}
}
