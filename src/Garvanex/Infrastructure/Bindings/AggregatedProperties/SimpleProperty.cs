/*
 * Holds one editable property of a wrapped object and tracks whether it has changed. Read stores
 * the object's current value as the baseline. Assigning Value marks the property as holding a
 * value and recomputes IsChanged against that baseline; a GetIsChangedCallback handler may
 * override the result. Save writes back through the wrapper after a cancellable BeforeSave event.
 * Every change raises notifications for Value and IsChanged, then calls OnValueChanged so
 * subclasses can react.
 */
using System;
using System.ComponentModel;

using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings.AggregatedProperties
{
    public partial interface IProperty : INotifyPropertyChanged
    {
        IPropertyWrapper PropertyWrapper { get; }
        void Read(object @object);
    }

    public class SimpleProperty<T> : PropertyChangedNotifier, IProperty
    {
        /// <summary>
        /// Serves as the starting value and replaces any null or DBNull that is assigned.
        /// </summary>
        protected readonly T Default;

        private T _value;

        public SimpleProperty(IPropertyWrapper propertyWrapper, T @default = default(T))
        {
            PropertyWrapper = propertyWrapper;
            DisplayName = propertyWrapper.Name;
            Default = @default;
            // A new property has no value until Read or the Value setter runs.
            InitialIsValue = false;
            InitialValue = Default;
            _value = Default;
        }

        public T Value
        {
            get { return _value; }
            set { SetValue(value, false); }
        }

        protected T InitialValue { get; set; }

        public IPropertyWrapper PropertyWrapper { get; private set; }

        protected bool InitialIsValue { get; set; }

        public bool IsValue { get; private set; }

        public string DisplayName { get; set; }

        public bool IsChanged { get; private set; }

        /// <summary>
        /// Changed when the has-value state differs or the values differ; e.g. with a baseline of
        /// 5, setting 7 gives true and setting 5 again gives false.
        /// </summary>
        protected virtual bool GetIsChanged()
        {
            return InitialIsValue != IsValue || !Equals(InitialValue, Value);
        }

        public void Read(object @object)
        {
            InitialIsValue = true;
            // The wrapper must return a T; unboxing null into a value type throws.
            InitialValue = (T) PropertyWrapper.Get(@object);
            Reset();
        }

        protected virtual object GetSaveValue()
        {
            return Value;
        }

        public bool Save(object @object)
        {
            // A null target or a cancelled save writes nothing and returns false.
            if (@object != null)
            {
                // GetSaveValue lets subclasses transform the value, and handlers may then replace
                // it through eventArgs.Value.
                var eventArgs = new PropertyBeforeSaveEventArgs(@object, GetSaveValue());
                OnBeforeSave(eventArgs);
                if (eventArgs.Cancel)
                {
                    return false;
                }
                PropertyWrapper.Set(@object, eventArgs.Value);
                return true;
            }
            return false;
        }

        public event EventHandler<PropertyBeforeSaveEventArgs> BeforeSave;
        public event EventHandler<PropertyGetIsChangedEventArgs> GetIsChangedCallback;

        private void SetValue(T value, bool reset)
        {
            _value = Equals(value, null) || value is DBNull ? Default : value;
            // Reset passes true so the IsValue it restored is kept; an edit through Value always
            // marks the property as holding a value.
            if (!reset)
            {
                IsValue = true;
            }
            // Handlers see the computed flag first and may override it before it is stored.
            var eventArgs = new PropertyGetIsChangedEventArgs(GetIsChanged());
            OnGetIsChangedCallback(eventArgs);
            IsChanged = eventArgs.IsChanged;
            OnPropertyChanged("Value");
            OnPropertyChanged("IsChanged");
            OnValueChanged();
        }

        protected virtual void OnValueChanged() {}

        public void Reset()
        {
            // IsValue is restored before SetValue, so the comparison starts from the baseline
            // state and normally reports no change.
            IsValue = InitialIsValue;
            SetValue(InitialValue, true);
        }

        protected virtual void OnBeforeSave(PropertyBeforeSaveEventArgs e)
        {
            // Copying to a local keeps a handler that unsubscribes between the null check and the
            // call from causing a null invocation.
            EventHandler<PropertyBeforeSaveEventArgs> handler = BeforeSave;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnGetIsChangedCallback(PropertyGetIsChangedEventArgs e)
        {
            EventHandler<PropertyGetIsChangedEventArgs> handler = GetIsChangedCallback;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
