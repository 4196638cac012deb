/*
 * Hooks a caller-supplied handler to the source's PropertyChanged event when built, and unhooks
 * that same delegate instance when the binding is disposed.
 */
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings
{
	public class ActionBinding : BindingBase
	{
		private readonly PropertyChangedEventHandler _propertyChangedEventHandler;
		private readonly INotifyPropertyChanged _source;

		public ActionBinding(INotifyPropertyChanged source, object control, PropertyChangedEventHandler handler)
			: base(control)
		{
			_source = source;
			_propertyChangedEventHandler = handler;

			source.PropertyChanged += _propertyChangedEventHandler;
		}

		protected override void OnDisposing()
		{
			// BindingBase.Dispose calls this only on the first Dispose, so the handler is removed
			// exactly once.
			_source.PropertyChanged -= _propertyChangedEventHandler;

			base.OnDisposing();
		}
	}
}
