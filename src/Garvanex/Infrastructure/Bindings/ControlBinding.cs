/*
 * Ties a WinForms Binding to the lifetime of its control through BindingBase. On disposal, it runs
 * the optional callback and then removes the binding from the control's DataBindings.
 */
using System;
using System.Windows.Forms;
using Binding = System.Windows.Forms.Binding;

namespace Garvanex.Infrastructure.Bindings
{
    public class ControlBinding : BindingBase
    {
        private readonly Action _onDispose;

        public ControlBinding(Binding binding, Action onDispose = null) : base(binding.Control)
        {
            Binding = binding;
            _onDispose = onDispose;
        }

        public Binding Binding { get; }

        protected override void OnDisposing()
        {
            _onDispose?.Invoke();
            Binding.Control?.DataBindings.Remove(Binding);

            base.OnDisposing();
        }

        /// <summary>
        /// Sets the bound control property from the data source's current value.
        /// </summary>
        public void ReadValue()
        {
            Binding.ReadValue();
        }
    }
}
