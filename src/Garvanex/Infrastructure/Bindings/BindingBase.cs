using System;

namespace Garvanex.Infrastructure.Bindings
{
	public abstract class BindingBase : IDisposable
	{
		protected BindingBase(object target)
		{
			Target = target;
		}

		public object Target { get; }

		/// <summary>
		///     Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			if (IsDisposed)
				return;

			OnDisposing();

			IsDisposed = true;
		}

		protected virtual void OnDisposing()
		{
		}
	}
}
