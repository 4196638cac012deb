/*
 * Counts references to objects without keeping them alive, through a ConditionalWeakTable keyed by
 * identity, and raises ObjectRefReleased when a count drops to zero. AddRef and ReleaseRef must be
 * balanced, and UseRef pairs them in a disposable for using blocks.
 */
using System;
using System.Runtime.CompilerServices;

namespace Garvanex.Infrastructure.Utililities
{
	public class RefCounter<T> where T : class
	{
		private class Ref
		{
            public int	Count;
		}

		private readonly ConditionalWeakTable<T, Ref>	_refTable;

		public RefCounter()
		{
			_refTable			= new ConditionalWeakTable<T, Ref>();
		}

		public void AddRef(T o)
		{
			if(o == null)
			{
				throw new NullReferenceException();
			}

			lock(_refTable)
			{
				// A count of zero marks an object that was fully released. It stays in the table,
				// so adding a reference to it again throws rather than restarting at one.
				if(_refTable.TryGetValue(o, out var r))
				{
					if(r.Count == 0)
					{
						throw new InvalidOperationException();
					}
					r.Count++;
					return;
				}
				_refTable.Add(o, new Ref { Count = 1 });
			}
		}

		public int GetRefCount(T o)
		{
			if(o == null)
			{
				throw new NullReferenceException();
			}

			lock(_refTable)
			{
				// -1 means the object was never added; a fully released object reports 0.
				return !_refTable.TryGetValue(o, out var r) ? -1 : r.Count;
			}
		}

		public class RefEventArgs : EventArgs
		{
			private readonly T _o;

			public RefEventArgs(T o)
			{
				_o = o;
			}

			public T Object => _o;
		}
		public event EventHandler<RefEventArgs> ObjectRefReleased;

		public void ReleaseRef(T o)
		{
			if(o == null)
			{
				throw new NullReferenceException();
			}

            lock(_refTable)
			{
				if(!_refTable.TryGetValue(o, out var r))
				{
					throw new InvalidOperationException();
				}
				if(r.Count == 0)
				{
					throw new InvalidOperationException();
				}
				r.Count--;
				if(r.Count != 0)
				{
					return;
				}
			}
			// Raised after the lock is left, so handlers run without the table lock held.
			OnObjectRefReleased(new RefEventArgs(o));
		}

		private class RefUse : IDisposable
		{
            private readonly RefCounter<T>	_counter;
			private readonly T				_target;

			public RefUse(RefCounter<T> counter, T target)
			{
				_counter			= counter;
				_target				= target;
				_counter.AddRef(_target);
			}

			public void Dispose()
			{
				_counter.ReleaseRef(_target);
			}
		}

		public IDisposable UseRef(T o)
		{
			if(o == null)
			{
				throw new NullReferenceException();
			}

			lock(_refTable)
			{
				return new RefUse(this, o);
			}
		}

		protected virtual void OnObjectRefReleased(RefEventArgs e)
		{
			ObjectRefReleased?.Invoke(this, e);
		}
	}
}
