/*
 * Checks three ownership helpers against a Res that counts its Dispose calls. Ref<T> shares one
 * instance among handles made with GetNew and disposes it when the last handle goes. RefCounter<T>
 * keeps a count per object and raises ObjectRefReleased when a count reaches zero.
 * DisposableWrapper<T> disposes the value it holds when that value is replaced, unless Detach has
 * taken it out first.
 */
using System;
using System.Collections.Generic;
using Garvanex.Infrastructure.Utililities;
using Xunit;

public class OwnershipTests
{
	/// <summary>
	/// Counts Dispose calls instead of guarding against repeats, so a second disposal by a helper
	/// under test shows up as a count above one.
	/// </summary>
	private class Res : IDisposable
	{
		public int Disposed;
		public void Dispose() => Disposed++;
	}

	[Fact]
	public void RefDisposesTheInstanceOnceWhenTheLastRefGoes()
	{
		var res = new Res();
		var first = new Ref<Res>(res);
		var second = first.GetNew();

		first.Dispose();
		Assert.Equal(0, res.Disposed);
		Assert.False(second.IsDisposed);
		Assert.Same(res, (Res)second);

		second.Dispose();
		// A repeated Dispose on the same handle must not release the instance again, so the count
		// stays at one.
		second.Dispose();
		Assert.Equal(1, res.Disposed);
		Assert.True(first.IsDisposed);
	}

	[Fact]
	public void RefCounterCountsAndReportsTheLastRelease()
	{
		var counter = new RefCounter<object>();
		var o = new object();
		var released = new List<object>();
		counter.ObjectRefReleased += (s, e) => released.Add(e.Object);

		// An object never added reports -1, while one released down to zero reports 0 below, so
		// the two states can be told apart.
		Assert.Equal(-1, counter.GetRefCount(o));
		counter.AddRef(o);
		// UseRef adds a reference for the using block. With the AddRef above the count is 2, and
		// leaving the block drops it back to 1 without raising the event.
		using (counter.UseRef(o))
			Assert.Equal(2, counter.GetRefCount(o));
		Assert.Empty(released);

		counter.ReleaseRef(o);
		Assert.Equal(new[] { o }, released);
		Assert.Equal(0, counter.GetRefCount(o));
	}

	[Fact]
	public void RefCounterRefusesMisuse()
	{
		var counter = new RefCounter<object>();
		var o = new object();

		Assert.Throws<InvalidOperationException>(() => counter.ReleaseRef(o));
		counter.AddRef(o);
		counter.ReleaseRef(o);
		// Once released to zero, the object can be neither released nor added again.
		Assert.Throws<InvalidOperationException>(() => counter.ReleaseRef(o));
		Assert.Throws<InvalidOperationException>(() => counter.AddRef(o));
		Assert.Throws<NullReferenceException>(() => counter.AddRef(null));
		Assert.Throws<NullReferenceException>(() => counter.UseRef(null));
	}

	[Fact]
	public void DisposableWrapperOwnsOneValueAtATime()
	{
		Res a = new Res(), b = new Res(), c = new Res();
		DisposableWrapper<Res> wrapper = a;

		wrapper.Value = b;
		Assert.Equal(new[] { 1, 0 }, new[] { a.Disposed, b.Disposed });

		// Detach hands b back without disposing it, so assigning c afterwards leaves b alone.
		// Dispose then disposes only c, which stays readable through the conversion.
		Assert.Same(b, wrapper.Detach());
		wrapper.Value = c;
		wrapper.Dispose();
		Assert.Equal(new[] { 0, 1 }, new[] { b.Disposed, c.Disposed });
		Assert.Same(c, (Res)wrapper);
	}
}
