/*
 * Shares one disposable among several owners through a common DisposableRef that holds the
 * instance and a count. The constructor and each GetNew add one to the count, and each Dispose
 * subtracts one. The instance is disposed only when the count reaches zero, and the Disposed flag,
 * set under the lock, keeps that to one time.
 */
using System;

namespace Garvanex.Infrastructure.Utililities
{
	public class Ref<T> : IDisposable where T : IDisposable
	{
		private class DisposableRef
		{
			private int _count;
			public   bool  Disposed;
			public   readonly T     Instance;

			public DisposableRef(T instance)
			{
				Instance = instance;
			}

			public int Increment()	=> ++_count;

			public int Decrement()	=> --_count;
		}

		private readonly DisposableRef  _ref;

		public Ref(T instance)
		{
			_ref = new DisposableRef(instance);
			_ref.Increment();
		}

		public bool IsDisposed => _ref.Disposed;
		public T Instance => _ref.Instance;

		private Ref(Ref<T> @ref)
		{
			_ref = @ref._ref;
			_ref.Increment();
		}

		public Ref<T> GetNew()
		{
			lock (_ref)
			{
				return new Ref<T>(this);
			}
		}

		public void Dispose()
		{
			lock(_ref)
			{
				if (_ref.Decrement() != 0)
				{
					return;
				}
				if (_ref.Disposed)
				{
					return;
				}
				_ref.Disposed = true;
			}

			_ref.Instance?.Dispose();
		}

		public static implicit operator T(Ref<T> x) => x._ref.Instance;
	}
}
