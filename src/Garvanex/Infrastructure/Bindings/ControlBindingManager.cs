/*
 * Hands out one ControlBindings per control from a registry kept per thread. The ControlBindings
 * is created on the first request for a control and disposed when that control's handle is
 * destroyed. Because the registry is thread-local, a control must be looked up on the thread that
 * owns it to find its bindings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Garvanex.Infrastructure.Bindings
{
    public partial class ControlBindingManager
    {
        /// <summary>
        /// Gets an instance of ControlBindingManager for the current thread
        /// </summary>
        public static ControlBindingManager Default
        {
            // Each thread gets its own manager, created lazily on first access.
            get { return BindingManagerThreadLocal.Value; }
        }

        private static readonly ThreadLocal<ControlBindingManager> BindingManagerThreadLocal = new ThreadLocal<ControlBindingManager>(() =>
        {
            return new ControlBindingManager();
        });
    }

    public partial class ControlBindingManager
    {
        #region Fields

        /// <summary>
        /// Bindings per owner control, known only to this thread.
        /// </summary>
        private readonly Dictionary<Control, ControlBindings> _bindingManagers = new Dictionary<Control, ControlBindings>(); 

        #endregion

        #region Public

        /// <summary>
        /// Gets an ControlBindings instance for the owner
        /// </summary>
        /// <param name="owner">Owner control</param>
        /// <returns>ControlBindings</returns>
        public ControlBindings this[Control owner]
        {
            get
            {
                ControlBindings controlBindings;
                // The first lookup for a control creates and stores the instance and subscribes to
                // HandleDestroyed once; later lookups return the same instance until the handle is
                // destroyed.
                if (!_bindingManagers.TryGetValue(owner, out controlBindings))
                {
                    // Don't add this to dictionary when this is disposing
                    if (owner.Disposing)
                        return new ControlBindings(owner);

                    // Create a new instance
                    controlBindings = new ControlBindings(owner);
                    _bindingManagers.Add(owner, controlBindings);

                    // Bind for destructing
                    controlBindings.Control.HandleDestroyed += OwnerHandleDestroyed;
                }
                return controlBindings;
            }
        }

        #endregion

        #region Private

        private void OwnerHandleDestroyed(object sender, EventArgs e)
        {
            var owner = (Control) sender;
            // After removal, a later lookup for the same control, for example once its handle is
            // recreated, creates a fresh ControlBindings.
            var controlBindings = _bindingManagers[owner];
            _bindingManagers.Remove(owner);
            owner.HandleDestroyed -= OwnerHandleDestroyed;
            controlBindings.Dispose();
        }

        #endregion
    }
}
