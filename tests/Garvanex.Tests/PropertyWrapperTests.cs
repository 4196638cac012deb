/*
 * Exercises PropertyWrapperFactory and PropertyWrapper2 over a private Target whose members cover
 * each kind of accessor visibility: public, private setter, getter only, fully private, private
 * getter, public field and private field. Each test builds a wrapper and goes through the untyped
 * IPropertyWrapper Get and Set, at times cast back to PropertyWrapper<Target, int>. They check
 * that non-public accessors are used only when the nonPublic flag is true, and that otherwise the
 * call throws InvalidOperationException.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class PropertyWrapperTests
{
	private class Target
	{
		public int Pub { get; set; }
		public int PrivSet { get; private set; }
		public int ReadOnly => 5;
		private int Hidden { get; set; } = 4;
		public int PrivGet { private get; set; } = 6;
		public int Field;
		private int _secret = 8;
		/// <summary>
		/// The expression is built inside Target, where the private getter can be reached.
		/// PropertyWrapper2 takes it as its getter, and the wrapper's Name comes out as PrivGet.
		/// </summary>
		public static readonly Expression<Func<Target, int>> ReadPrivGet = t => t.PrivGet;
	}

	/// <summary>
	/// GetProperty and GetField need these flags to find private members at all. Whether the
	/// wrapper may then use those members is decided separately by the nonPublic argument.
	/// </summary>
	private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	[Fact]
	public void WrapperReadsAndWritesThroughTypedAndUntypedDelegates()
	{
		var target = new Target();
		// The typed overload takes the property from a lambda. The casts below show that the same
		// object serves as both the typed and the untyped wrapper.
		IPropertyWrapper wrapper = PropertyWrapperFactory.CreatePropertyWrapper<Target, int>(t => t.Pub);

		((PropertyWrapper<Target, int>)wrapper).Set(target, 3);
		Assert.Equal(3, wrapper.Get(target));
		wrapper.Set(target, 7);
		Assert.Equal(7, ((PropertyWrapper<Target, int>)wrapper).Get(target));
		Assert.Equal("Pub", wrapper.Name);
	}

	/// <summary>
	/// The refusal shows up on Set, not on creation: a wrapper is built even for ReadOnly, which
	/// has no setter, and throws only when written.
	/// </summary>
	[Theory]
	[InlineData("PrivSet", false, false)]
	[InlineData("PrivSet", true, true)]
	[InlineData("ReadOnly", true, false)]
	[InlineData("Hidden", false, false)]
	[InlineData("Hidden", true, true)]
	public void PropertyWrapperWritesNonPublicSettersOnlyWhenAllowed(string name, bool nonPublic, bool writes)
	{
		IPropertyWrapper wrapper = PropertyWrapperFactory.CreatePropertyWrapper(typeof(Target).GetProperty(name, All), nonPublic);

		if (writes)
			wrapper.Set(new Target(), 1);
		else
			Assert.Throws<InvalidOperationException>(() => wrapper.Set(new Target(), 1));
	}

	/// <summary>
	/// A null expected value means Get must throw. PrivGet with nonPublic false is refused on read
	/// even though its setter is public, so the check is made per accessor.
	/// </summary>
	[Theory]
	[InlineData("Hidden", false, null)]
	[InlineData("Hidden", true, 4)]
	[InlineData("PrivGet", false, null)]
	public void PropertyWrapperReadsNonPublicGettersOnlyWhenAllowed(string name, bool nonPublic, object value)
	{
		IPropertyWrapper wrapper = PropertyWrapperFactory.CreatePropertyWrapper(typeof(Target).GetProperty(name, All), nonPublic);

		if (value == null)
			Assert.Throws<InvalidOperationException>(() => wrapper.Get(new Target()));
		else
			Assert.Equal(value, wrapper.Get(new Target()));
	}

	[Fact]
	public void FieldWrapperReachesPrivateFieldsOnlyWhenAllowed()
	{
		var target = new Target();
		IPropertyWrapper field = PropertyWrapperFactory.CreateFieldWrapper(typeof(Target).GetField("Field"));
		IPropertyWrapper secret = PropertyWrapperFactory.CreateFieldWrapper(typeof(Target).GetField("_secret", All));

		field.Set(target, 2);
		Assert.Equal(2, target.Field);
		// The wrapper for _secret is created without complaint but refuses both reads and writes
		// until it is created with true.
		Assert.Throws<InvalidOperationException>(() => secret.Get(target));
		Assert.Throws<InvalidOperationException>(() => secret.Set(target, 1));
		Assert.Equal(8, ((IPropertyWrapper)PropertyWrapperFactory.CreateFieldWrapper(typeof(Target).GetField("_secret", All), true)).Get(target));
	}

	[Fact]
	public void PropertyWrapper2TakesItsSetterAndChecksTheGetter()
	{
		var target = new Target();
		// The setter delegate multiplies by ten, so reading 20 after writing 2 shows that Set went
		// through the delegate and Get through the expression.
		IPropertyWrapper wrapper = new PropertyWrapper2<Target, int>(Target.ReadPrivGet, (t, v) => t.PrivGet = v * 10, true);

		wrapper.Set(target, 2);
		Assert.Equal(20, wrapper.Get(target));
		Assert.Equal("PrivGet", wrapper.Name);
		// Without the true flag, building a wrapper from this expression with no setter throws
		// InvalidOperationException. An expression that reads a field instead of a property throws
		// ArgumentException.
		Assert.Throws<InvalidOperationException>(() => new PropertyWrapper2<Target, int>(Target.ReadPrivGet, null));
		Assert.Throws<ArgumentException>(() => new PropertyWrapper2<Target, int>(t => t.Field, null));
	}
}
