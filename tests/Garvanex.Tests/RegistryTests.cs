/*
 * Drives Misc's registry helpers through round trips under HKEY_CURRENT_USER. The tests cover
 * typed get and set by hive or by full key name, Try variants that report failure instead of
 * throwing, creating and deleting keys, and falling back to a default value. Every test works
 * below its own random key, and Dispose deletes the shared parent afterwards.
 */
using System;
using Garvanex.Infrastructure.Utililities;
using Microsoft.Win32;
using Xunit;

public class RegistryTests : IDisposable
{
	private const RegistryHive User = RegistryHive.CurrentUser;
	private const RegistryView View = RegistryView.Default;
	/// <summary>
	/// A new GUID per test instance keeps repeated or parallel runs from seeing each other's
	/// values.
	/// </summary>
	private readonly string _key = @"Software\GarvanexTests\" + Guid.NewGuid().ToString("N");

	public void Dispose() => Misc.DeleteRegistryKey(User, @"Software\GarvanexTests", View);

	[Fact]
	public void SetsReadsAndDeletesAValue()
	{
		Misc.SetRegistryValue(User, _key, "Name", View, "v", RegistryValueKind.String);

		Assert.Equal("v", Misc.GetRegistryValue<string>(@"HKEY_CURRENT_USER\" + _key, "Name"));
		// Several hives can be given, and the value set in CurrentUser is still found with Users
		// listed first.
		Assert.True(Misc.TryGetRegistryValue(new[] { RegistryHive.Users, User }, _key, "Name", View, out string found));
		Assert.Equal("v", found);

		Misc.DeleteRegistryValue(User, _key, "Name", View);
		// After the value is deleted, the overload taking a default returns that default instead
		// of throwing.
		Assert.Equal("gone", Misc.GetRegistryValue(User, _key, "Name", View, "gone"));
	}

	/// <summary>
	/// The hive prefix must match exactly as written. Lower case, no prefix, or a bare hive name
	/// all fail, and a failed lookup leaves the out value at 0.
	/// </summary>
	[Theory]
	[InlineData(@"HKEY_CURRENT_USER\{0}", true)]
	[InlineData(@"hkey_current_user\{0}", false)]
	[InlineData(@"{0}", false)]
	[InlineData(@"HKEY_CURRENT_USER", false)]
	public void NamedKeyNeedsAKnownHivePrefix(string format, bool found)
	{
		Misc.SetRegistryValue(User, _key, "N", View, 7, RegistryValueKind.DWord);

		Assert.Equal(found, Misc.TryGetRegistryValue(string.Format(format, _key), "N", View, out int value));
		Assert.Equal(found ? 7 : 0, value);
	}

	[Fact]
	public void WrongTypeOrMissingValueGivesTheDefault()
	{
		Misc.SetRegistryValue(User, _key, "S", View, "text", RegistryValueKind.String);

		// A string stored where an int is asked for gives the default, just as a missing value or
		// a missing key does.
		Assert.Equal(-1, Misc.GetRegistryValue(User, _key, "S", View, -1));
		Assert.Equal("d", Misc.GetRegistryValue(User, _key, "Missing", View, "d"));
		Assert.Equal("d", Misc.GetRegistryValue(new[] { User }, _key + @"\None", "S", View, "d"));
	}

	[Fact]
	public void CreatesAndDeletesKeys()
	{
		Assert.True(Misc.TryCreateRegistryKey(User, _key + @"\Sub", View));
		Assert.True(Misc.TryGetSubKey(User, _key + @"\Sub", View, out var sub));
		sub.Dispose();

		// Deleting the key also removes its subkey. Deleting it again, or deleting a value under a
		// key that no longer exists, still reports true.
		Assert.True(Misc.TryDeleteRegistryKey(User, _key, View));
		Assert.False(Misc.TryGetSubKey(User, _key + @"\Sub", View, out sub));
		// A failed lookup sets the out key to null, so there is no handle left to dispose.
		Assert.Null(sub);
		Assert.True(Misc.TryDeleteRegistryKey(User, _key, View));
		Assert.True(Misc.TryDeleteRegistryValue(User, _key, "Name", View));
	}

	[Fact]
	public void DefaultKindIsInferredFromTheValue()
	{
		// With no kind given, a string goes in as text and an int is read back as an int.
		Misc.SetRegistryValue(User, _key, "S", View, "text");
		Assert.True(Misc.TrySetRegistryValue(User, _key, "N", View, 42));

		Assert.Equal("text", Misc.GetRegistryValue<string>(User, _key, "S"));
		Assert.Equal(42, Misc.GetRegistryValue<int>(User, _key, "N"));
	}

	[Fact]
	public void TrySetReportsAValueTheRegistryRefuses()
	{
		// With an explicit DWord kind a string is refused, and TrySet returns false instead of
		// throwing.
		Assert.False(Misc.TrySetRegistryValue(User, _key, "D", View, "not a number", RegistryValueKind.DWord));
		Assert.True(Misc.TrySetRegistryValue(User, _key, "D", View, 5, RegistryValueKind.DWord));
		Assert.Equal(5, Misc.GetRegistryValue<int>(User, _key, "D"));
	}
}
