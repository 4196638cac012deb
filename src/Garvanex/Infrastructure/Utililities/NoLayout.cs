/*
 * Scope guard for a using block: layout is suspended on creation and resumed once on dispose,
 * optionally running the pending layout. A null control makes both steps do nothing.
 */
using System;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Utililities
{
	public class NoLayout : IDisposable
	{
		private readonly bool		_performLayout;
		private Control				_control;

		public NoLayout(Control control, bool performLayout = true)
		{
			_control 		= control;
			_performLayout 	= performLayout;
			_control?.SuspendLayout();
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			if (_control == null)
			{
				return;
			}
			_control.ResumeLayout(_performLayout);
			_control = null;
		}

		#endregion
	}
}
