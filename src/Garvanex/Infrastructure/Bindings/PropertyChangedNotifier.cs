/*
 * Base class for objects that raise PropertyChanged: the setters return whether the value changed
 * and notify only then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Garvanex.Infrastructure.Annotations;

namespace Garvanex.Infrastructure.Bindings
{
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// propertyName defaults to the calling member's name, so a setter passes nothing; the
        /// event is raised on the calling thread.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells listeners that every property may have changed, through the empty name.
        /// </summary>
        protected void RaisePropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Uses EqualityComparer&lt;T&gt;.Default, so an equal value (by Equals, or both null)
        /// leaves the field untouched and returns false.
        /// </summary>
        public static bool SetField<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            return true;
        }

        [NotifyPropertyChangedInvocator]
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Notification comes after the assignment, so handlers that read the property see the
            // new value.
            if (!SetField(ref field, value))
                return false;
            OnPropertyChanged(propertyName);
            return true;
        }

        [NotifyPropertyChangedInvocator]
        protected bool SetProperty<T>(Func<T> getter, Action<T> setter, T value, [CallerMemberName] string propertyName = null)
        {
            // For values held elsewhere: the getter is read once for the comparison, and the
            // setter runs only on a real change, after which the name is raised.
            if (EqualityComparer<T>.Default.Equals(getter(), value))
                return false;
            setter(value);
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
