/*
 * Collects every binding created for one owner control in a list of IDisposable and disposes them
 * together. Clear disposes them newest first when the owner's handle is destroyed; Dispose does
 * the same once and detaches from the owner when the owner is disposed. The Add methods build
 * WinForms data bindings, property-changed bindings, action callbacks and command bindings from
 * selector expressions, run any initial callback, and register the result so that its lifetime
 * follows the owner. Command properties are bound in two layers: an action binding watches the
 * property and replaces an inner control-command binding whenever the command instance changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Infrastructure.Bindings.Commands;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// Represents the set of bindings for a given owner control, used as a container to manage lifetime
    /// and facilitate command and binding creation. This class is not thread safe and should be
    /// used as the same thread that the owner control is created.
    /// </summary>
    public class ControlBindings : IDisposable
    {
        /// <summary>
        /// Keeps registration order, which Clear reverses when disposing.
        /// </summary>
        private readonly List<IDisposable> _bindings = new List<IDisposable>();

        public ControlBindings(Control owner)
        {
            Owner = owner;
            // Disposing the owner disposes this instance, while handle destruction only clears the
            // bindings, so the instance stays usable if the handle is recreated.
            owner.Disposed += owner_Disposed;
            Control.HandleDestroyed += owner_HandleDestroyed;
        }

        public int Count
        {
            get { return _bindings.Count; }
        }

        public bool IsDisposed { get; private set; }

        public Control Owner { get; }

        public Control Control
        {
            get { return Owner; }
        }

        public void Dispose()
        {
            // Repeated calls do nothing; IsDisposed is set before OnDisposing, so re-entry during
            // cleanup also returns early.
            if(IsDisposed)
                return;

            IsDisposed = true;
            OnDisposing();
        }

        public ActionBinding AddActionBinding<TControl, TViewModel>(TControl control,
            TViewModel viewModel,
            Action<TControl, TViewModel> action)
            where TControl : Control
            where TViewModel : INotifyPropertyChanged
        {
            // Fires on every PropertyChanged of the view model, whatever the property name.
            PropertyChangedEventHandler viewModelChanged = (o, e) =>
            {
                action(control, viewModel);
            };
            // Runs the action once now so the control starts in sync before any change is raised.
            action(control, viewModel);
            // The handler goes to ActionBinding, and registering it lets Clear and Dispose dispose
            // it.
            var actionBinding = new ActionBinding(viewModel, control, viewModelChanged); 
            Register(actionBinding);
            return actionBinding;
        }

        public ActionBinding AddActionBinding<TControl, TViewModel, TViewModelProperty>(TControl control,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> viewModelTriggerPropertySelector,
            Action<TControl, TViewModel> action)
            where TViewModel : INotifyPropertyChanged
        {
            var viewModelTriggerPropertyDescriptor = ReflectionHelpers.GetPropertyInfo(viewModelTriggerPropertySelector);
            var property = viewModelTriggerPropertyDescriptor.Name;
            PropertyChangedEventHandler viewModelChanged = (o, e) =>
            {
                // Matches only the selected property's name; a notification with a null or empty
                // name does not run the action.
                if (e.PropertyName == property)
                    action(control, viewModel);
            };
            action(control, viewModel);
            var actionBinding = new ActionBinding(viewModel, control, viewModelChanged);
            Register(actionBinding);
            return actionBinding;
        }

        public ActionBinding AddActionPropertyBinding<TControl, TViewModel, TViewModelProperty>(TControl control,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> viewModelPropertySelector,
            Action<TControl, TViewModelProperty> action)
            where TViewModel : INotifyPropertyChanged
        {
            var viewModelPropertyDescriptor = ReflectionHelpers.GetPropertyInfo(viewModelPropertySelector);
            var property = viewModelPropertyDescriptor.Name;
            PropertyChangedEventHandler viewModelChanged = (o, e) =>
            {
                // Reads the current value through the property descriptor at each change and casts
                // it to TViewModelProperty.
                if (e.PropertyName == property)
                    action(control, (TViewModelProperty)viewModelPropertyDescriptor.GetValue(viewModel));
            };
            action(control, (TViewModelProperty)viewModelPropertyDescriptor.GetValue(viewModel));
            var actionBinding = new ActionBinding(viewModel, control, viewModelChanged);
            Register(actionBinding);
            return actionBinding;
        }

        /// <summary>
        /// Helper method for adding a binding
        /// </summary>
        public ControlBinding AddBinding<TControl, TControlProperty, TViewModel, TViewModelProperty>(TControl control,
            Expression<Func<TControl, TControlProperty>> controlPropertySelector,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> viewModelPropertySelector,
            Func<TViewModelProperty, object> format = null,
            Func<object, TViewModelProperty> parse = null,
            DataSourceUpdateMode dataSourceUpdateMode = DataSourceUpdateMode.OnPropertyChanged,
            bool refreshAfterDataSourceUpdate = false)
            where TControl : Control
        {
            // The control side uses the property name; the view-model side uses the path from
            // GetPropertyPath as the data member.
            var controlPropertyDescriptor = ReflectionHelpers.GetPropertyInfo(controlPropertySelector);
            var dataMember = ReflectionHelpers.GetPropertyPath(viewModelPropertySelector);
            // The constructor's formattingEnabled false is overridden by the initializer, so
            // formatting ends up enabled. DataSourceNullValue is set to null, so a null or empty
            // control value is stored in the view model as null.
            var binding = new Binding(controlPropertyDescriptor.Name,
                viewModel,
                dataMember,
                false,
                dataSourceUpdateMode,
                null,
                null)
            {
                DataSourceNullValue = null,
                FormattingEnabled = true
            };
            var controlBinding = new ControlBinding(binding);
            if (format != null)
            {
                // Format receives the view-model value, which is cast to TViewModelProperty before
                // the caller's formatter turns it into the control's value.
                binding.Format += (o, e) =>
                {
                    e.Value = format((TViewModelProperty)e.Value);
                };
            }
            if (parse != null)
            {
                // Parse converts the control's value before it is written to the view model.
                binding.Parse += (o, e) =>
                {
                    e.Value = parse(e.Value);
                };
            }

            // After a write to the data source completes, the value is read back into the control,
            // so it shows what the view model actually kept, for example after a setter trims or
            // clamps the input.
            void OnBindingComplete(object o, BindingCompleteEventArgs e)
            {
                if (e.BindingCompleteContext == BindingCompleteContext.DataSourceUpdate)
                {
                    e.Binding.ReadValue();
                }
            }

            if (refreshAfterDataSourceUpdate)
            {
                binding.BindingComplete += OnBindingComplete;
            }

            control.DataBindings.Add(binding);
            Register(controlBinding);
            return controlBinding;
        }

        /// <summary>
        /// Helper method for adding a command binding
        /// </summary>
        public ActionBinding AddCommandBinding<TControl, TViewModel, TViewModelProperty>(TControl control,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> commandPropertySelector,
            BindingOptions bindingOption = BindingOptions.Visible,
            BindingOptions commandBindingOption = BindingOptions.Enabled)
            where TControl : Control
            where TViewModel : INotifyPropertyChanged
            where TViewModelProperty : ICommand
        {
            // The default action passes whether the command is non-null, together with
            // bindingOption (Visible by default), to CommandBinding.UpdateControl;
            // commandBindingOption governs the inner command binding.
            return
                AddCommandBinding(control,
                    viewModel,
                    commandPropertySelector,
                    x => CommandBinding.UpdateControl(control, x != null, bindingOption),
                    commandBindingOption);
        }

        public ActionBinding AddCommandBinding<TControl, TViewModel, TViewModelProperty>(TControl control,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> commandPropertySelector,
            Action<TViewModelProperty> action,
            BindingOptions commandBindingOption = BindingOptions.Enabled)
            where TControl : Control
            where TViewModel : INotifyPropertyChanged
            where TViewModelProperty : ICommand
        {
            // Captured by the action below; holds the inner binding for the current command
            // instance between notifications.
            BindingBase previousCommandBinding = null;
            return AddActionPropertyBinding(control,
                viewModel,
                commandPropertySelector,
                (ctrl, cmd) =>
                {
                    // When the command property changes, the old command's binding is unregistered
                    // and disposed before the new one is made, so this call keeps at most one
                    // inner binding.
                    if(previousCommandBinding != null)
                    {
                        Unregister(previousCommandBinding);
                        previousCommandBinding = null;
                    }
                    // The action also runs when the command is null.
                    action?.Invoke(cmd);
                    // A null command gets no inner binding. Otherwise the non-generic overload
                    // creates a ControlCommandBinding registered in this same set, so Clear and
                    // Dispose also reach it.
                    if(cmd != null)
                        previousCommandBinding = AddCommandBinding(control,
                            cmd,
                            commandBindingOption);
                });
        }

        /// <summary>
        /// Helper method for adding a notify property changed binding
        /// </summary>
        public NotifyPropertyChangedBinding AddNotifyPropertyChangedBinding<TTarget, TTargetProperty, TSource, TSourceProperty>(TTarget target,
            Expression<Func<TTarget, TTargetProperty>> targetPropertySelector,
            TSource source,
            Expression<Func<TSource, TSourceProperty>> sourcePropertySelector,
            Func<TSourceProperty, TTargetProperty> format = null,
            Func<TTargetProperty, TSourceProperty> parse = null,
            ControlUpdateMode targetUpdateMode = ControlUpdateMode.OnPropertyChanged,
            ControlUpdateMode sourceUpdateMode = ControlUpdateMode.OnPropertyChanged)
        {
            // Both sides are described by property paths; format maps source values to the target
            // type, and parse maps target values back.
            var targetDataMember = ReflectionHelpers.GetPropertyPath(targetPropertySelector);
            var sourceDataMember = ReflectionHelpers.GetPropertyPath(sourcePropertySelector);
            var binding = new NotifyPropertyChangedBinding(target,
                targetDataMember,
                source,
                sourceDataMember,
                targetUpdateMode,
                sourceUpdateMode,
                format == null ? (Func<object, object>)null : (x => format((TSourceProperty)x)),
                parse == null ? (Func<object, object>) null : (x => parse((TTargetProperty)x)));
            Register(binding);
            return binding;
        }

        public ControlBinding AddOneWayBinding<TControl, TControlProperty, TViewModel, TViewModelProperty>(TControl control,
            Expression<Func<TControl, TControlProperty>> controlPropertySelector,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> viewModelPropertySelector,
            Func<TViewModelProperty, object> format = null)
            where TControl : Control
        {
            // DataSourceUpdateMode.Never keeps control edits from being written back, so no parse
            // is passed.
            return AddBinding(control,
                controlPropertySelector,
                viewModel,
                viewModelPropertySelector,
                format,
                null,
                DataSourceUpdateMode.Never);
        }

        public NotifyPropertyChangedBinding AddOneWayNotifyPropertyChangedBinding<TTarget, TTargetProperty, TSource, TSourceProperty>(TTarget target,
            Expression<Func<TTarget, TTargetProperty>> targetPropertySelector,
            TSource source,
            Expression<Func<TSource, TSourceProperty>> sourcePropertySelector,
            Func<TSourceProperty, TTargetProperty> format = null)
        {
            // The target follows source changes; the source mode is Never, so target changes do
            // not flow back.
            return AddNotifyPropertyChangedBinding(target,
                targetPropertySelector,
                source,
                sourcePropertySelector,
                format,
                null,
                ControlUpdateMode.OnPropertyChanged,
                ControlUpdateMode.Never);
        }

        public void Clear()
        {
            // Works on a reversed snapshot because Unregister removes items from the list, so
            // bindings are disposed newest first.
            foreach(var binding in _bindings.ToArray().Reverse())
            {
                Unregister(binding);
            }
        }

        public void Register(IDisposable disposable)
        {
            // There is no duplicate check; an object registered twice appears twice in the list.
            _bindings.Add(disposable);
        }

        public void Unregister(IDisposable disposable)
        {
            // Items not in the list are neither removed nor disposed, so this call does not
            // dispose an already cleared binding a second time.
            if(!_bindings.Remove(disposable))
                return;

            disposable.Dispose();
        }

        private ControlBinding AddBinding(Control control, Binding binding)
        {
            control.DataBindings.Add(binding);
            var controlBinding = new ControlBinding(binding);
            Register(controlBinding);
            return controlBinding;
        }

        private void owner_Disposed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Helper method for creating a command binding between a control and a command
        /// </summary>
        public ControlCommandBinding AddCommandBinding(Control control,
            ICommand command,
            BindingOptions bindingOption = BindingOptions.Enabled,
            object commandParameter = null)
        {
            // Both the owner of this set and the target control are handed to
            // ControlCommandBinding.
            var binding = new ControlCommandBinding(Owner, control, command, bindingOption, commandParameter);
            Register(binding);
            return binding;
        }

        /// <summary>
        /// Helper method for creating a command binding between a command bindable container and a command
        /// </summary>
        public UniversalCommandBinding AddCommandBinding(ICommandBindable control,
            ICommand command,
            BindingOptions bindingOption = BindingOptions.Enabled,
            object commandParameter = null)
        {
            // Same registration for targets implementing ICommandBindable.
            var binding = new UniversalCommandBinding(Owner, control, command, bindingOption, commandParameter);
            Register(binding);
            return binding;
        }

        /// <summary>
        /// Overrides should call the base so that the bindings are disposed and both owner handlers
        /// are detached.
        /// </summary>
        protected virtual void OnDisposing()
        {
            Clear();
            Owner.Disposed -= owner_Disposed;
            Control.HandleDestroyed -= owner_HandleDestroyed;
        }

        private void owner_HandleDestroyed(object sender, EventArgs e)
        {
            // Clears without disposing this instance, so new bindings can still be added
            // afterwards.
            Clear();
        }
    }
}
