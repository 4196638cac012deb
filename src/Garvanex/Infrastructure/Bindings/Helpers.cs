/*
 * Static extension helpers for Windows Forms code: walking control trees up and down to find
 * focused, active, bound or cursor-hit controls, checking whether a form's cancel button has
 * focus, lenient numeric parsing with fallbacks, and bulk filling of BindingList instances.
 * Searches recurse through Control.Controls or follow Parent links, and IsFormCancelButtonFocused
 * builds on FindFocusedControl. The static SynchronizationContextUiCulture is shared state read by
 * GetSynchronizationContextUiCulture and, through it, by Post.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Garvanex.Infrastructure.Annotations;

namespace Garvanex.Infrastructure.Bindings
{
    public static class Helpers
    {
        /// <summary>
        /// When left null, GetSynchronizationContextUiCulture falls back to the calling thread's
        /// current UI culture.
        /// </summary>
        public static CultureInfo SynchronizationContextUiCulture { [UsedImplicitly]
        get; [UsedImplicitly]
        set; }
        /// <summary>
        /// Selects the outermost ancestor first and this control last, because the recursion runs
        /// before Select; exceptions from Select are swallowed.
        /// </summary>
        public static void ActivateControl([NotNull] this Control control)
        {
            if (control.Parent != null) { ActivateControl(control.Parent); }
            try { control.Select(); } catch { }
        }

        /// <summary>
        /// Adds items one at a time, so each Add can raise its own ListChanged notification; Reset
        /// shows the suspended alternative.
        /// </summary>
        public static void AddRange<T>([NotNull] this BindingList<T> bindingList, [NotNull] IEnumerable<T> items)
        {
            foreach (var item in items)
                bindingList.Add(item);
        }

        [NotNull]
        public static BindingListSynchronizationManager<T1, T2> CreateSynchronizationManager<T1, T2>([NotNull] this BindingList<T1> source, [NotNull] IList<T2> target, [NotNull] Func<T1, T2> activator, [CanBeNull] Func<int, T2> updater = null)
            => new BindingListSynchronizationManager<T1, T2>(source, target, activator, updater);

        [NotNull]
        public static IEnumerable<Control> EnumerateControls([NotNull] this Control control)
            => EnumerateControls(control.Controls);

        /// <summary>
        /// Lazy depth-first pre-order walk: a Panel holding a TextBox, followed by a Button, yields
        /// Panel, TextBox, Button.
        /// </summary>
        [NotNull, ItemNotNull]
        public static IEnumerable<Control> EnumerateControls([NotNull] this Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                yield return control;
                foreach (var childControl in EnumerateControls(control.Controls))
                    yield return childControl;
            }
        }

        /// <summary>
        /// Follows ActiveControl down through nested containers until a control is not an
        /// IContainerControl or has no active control; form to UserControl to TextBox returns the
        /// TextBox.
        /// </summary>
        [CanBeNull]
        public static Control FindActiveControl([NotNull] this IContainerControl container)
        {
            Control control = container.ActiveControl;
            while (container.ActiveControl != null)
            {
                control = container.ActiveControl;
                container = control as IContainerControl;
                if (container == null) { break; }
            }
            return control;
        }

        [CanBeNull]
        public static Control FindControlAtCursor([NotNull] this Form form)
        {
            var pos = Cursor.Position;
            // The screen-coordinate cursor is tested against form.Bounds directly, then converted
            // to client coordinates for the child search; outside the form gives null.
            return form.Bounds.Contains(pos) ? form.FindControlAtPoint(form.PointToClient(pos)) : null;
        }

        /// <summary>
        /// pos is in this container's client coordinates; the first visible child in Controls order
        /// that contains it wins, and the point is shifted by the child's offset, so (50,30) inside
        /// a child at Left 40, Top 20 becomes (10,10).
        /// </summary>
        [CanBeNull]
        public static Control FindControlAtPoint([NotNull] this Control container, Point pos)
        {
            foreach (Control child in container.Controls)
            {
                if (child.Visible && child.Bounds.Contains(pos))
                    return FindControlAtPoint(child, new Point(pos.X - child.Left, pos.Y - child.Top)) ?? child;
            }

            return null;
        }

        /// <summary>
        /// Descendants are searched before each control's own bindings, so the deepest match in a
        /// subtree wins; Current is compared to dataSource by reference and the field name by exact
        /// string match.
        /// </summary>
        [CanBeNull]
        public static Control FindControlBoundToProperty([NotNull] Control.ControlCollection controls, [NotNull] object dataSource, [NotNull] string propertyName)
        {
            foreach (Control control in controls)
            {
                var childControl = FindControlBoundToProperty(control.Controls, dataSource, propertyName);
                if (childControl != null) { return childControl; }
                if (control.DataBindings.Cast<Binding>().Any(b => b.BindingManagerBase != null && b.BindingManagerBase.Current == dataSource && b.BindingMemberInfo.BindingField == propertyName))
                    return control;
            }
            return null;
        }

        /// <summary>
        /// Descends through the first child reporting ContainsFocus; returns this control when
        /// focus is inside it but no child claims it, and null when it holds no focus.
        /// </summary>
        [CanBeNull]
        public static Control FindFocusedControl([NotNull] this Control control)
        {
            foreach (Control child in control.Controls)
            {
                if (child.ContainsFocus) { return FindFocusedControl(child); }
            }

            return control.ContainsFocus ? control : null;
        }

        /// <summary>
        /// Starts from the parent, never the control itself, and returns null once the top of the
        /// tree is reached.
        /// </summary>
        [CanBeNull]
        public static T FindParent<T>([NotNull] this Control control) where T : class
        {
            while (true)
            {
                var ctlParent = control.Parent;
                if (ctlParent == null) { return null; }
                T parent = ctlParent as T;
                if (parent != null) { return parent; }
                control = control.Parent;
            }
        }

        [CanBeNull]
        public static Control FindParent([NotNull] this Control control, [NotNull] Func<Control, bool> predicate)
        {
            while (true)
            {
                var ctlParent = control.Parent;
                if (ctlParent == null) { return null; }
                if (predicate(ctlParent)) { return ctlParent; }
                control = control.Parent;
            }
        }

        [NotNull]
        public static CultureInfo GetSynchronizationContextUiCulture()
            => SynchronizationContextUiCulture ?? Thread.CurrentThread.CurrentUICulture;

        /// <summary>
        /// Without a focused control the answer is false; otherwise the form's CancelButton and,
        /// for IDialogView forms, the dialog's own CancelButton are checked.
        /// </summary>
        public static bool IsCancelButtonFocused([NotNull] this Form form)
        {
            var focusedControl = FindFocusedControl(form);
            if (focusedControl == null) { return false; }
            if (form.CancelButton == focusedControl) { return true; }
            return form is IDialogView dialog && focusedControl == dialog.CancelButton;
        }

        /// <summary>
        /// Determines if the specified control is within a <see cref="Form"/> that has the 
        /// current focus, and the <see cref="Form.CancelButton"/> of the form exists and is
        /// also focused. Can be used to determine if an ESC key should close the form.
        /// </summary>
        /// <param name="control">The <see cref="Control"/> to check.</param>
        /// <returns><c>true</c> if the <see cref="Form"/> for the specified control is focused,
        /// it has a cancel button, and the cancel button has focus.</returns>
        public static bool IsFormCancelButtonFocused([NotNull] this Control control)
        {
            // A control not placed on any form gives false.
            var form = control.FindForm();
            return form != null && IsCancelButtonFocused(form);
        }

        [CanBeNull]
        public static double? ParseDouble(object x, object defaultValue)
        {
            // Blank or whitespace strings give null rather than the default.
            if (x is string s && string.IsNullOrWhiteSpace(s)) { return null; }
            // Parses with the current culture; when that fails, defaultValue is unboxed, and a box
            // of another type, such as an int, makes the cast throw, so the result is null.
            if (double.TryParse(x.ToString(), out var result)) { return result; }
            try { return (double?)defaultValue; }
            catch { return null; }
        }

        [CanBeNull]
        public static float? ParseFloat(object x, object defaultValue)
        {
            if (x is string s && string.IsNullOrWhiteSpace(s)) { return null; }
            // Same rules as ParseDouble: blank strings give null, otherwise a failed parse falls
            // back to defaultValue unboxed as float?.
            if (float.TryParse(x.ToString(), out var result)) { return result; }
            try { return (float?)defaultValue; }
            catch { return null; }
        }

        [CanBeNull]
        public static int? ParseInt(object x, object defaultValue)
        {
            if (x is string s && string.IsNullOrWhiteSpace(s)) { return null; }
            // Same rules again: blank gives null, and a failed parse falls back to defaultValue,
            // or to null when it is not a boxed int.
            if (int.TryParse(x.ToString(), out var result)) { return result; }
            try { return (int?)defaultValue; }
            catch { return null; }
        }

        public static void Post([NotNull] this SynchronizationContext synchronizationContext, [NotNull] Action action)
        {
            var ui = Thread.CurrentThread.CurrentUICulture;
            // The UI culture is swapped only around the Post call and restored in finally, even if
            // Post throws; the action itself runs later on the context's thread.
            Thread.CurrentThread.CurrentUICulture = GetSynchronizationContextUiCulture();
            try { synchronizationContext.Post(_ => action(), null); }
            catch (InvalidAsynchronousStateException) { /* the form was closed */ }
            finally { Thread.CurrentThread.CurrentUICulture = ui; }
        }

        public static void Reset<T>([NotNull] this BindingList<T> bindingList, [NotNull] IEnumerable<T> items)
        {
            // Clear and every Add run inside the scope from SuspendListChangedEvents, which is
            // disposed when the block ends even if enumerating items throws.
            using (bindingList.SuspendListChangedEvents())
            {
                bindingList.Clear();
                foreach (var item in items)
                    bindingList.Add(item);
            }
        }

        /// <summary>
        /// A null list yields null, which a using statement accepts without error.
        /// </summary>
        [CanBeNull]
        public static IDisposable SuspendListChangedEvents<T>([CanBeNull] this BindingList<T> bindingList, bool reset = true)
            => bindingList is null ? null : new BindingListRefresher<T>(bindingList, reset);
    }
}
