/*
 * Keeps a tree of view models in step. Each state change runs an update pass that raises Updating
 * and Updating2, refreshes CanExecute on command properties, re-notifies properties down through
 * the registered child models, and finally raises StateChanged for the children and then for
 * itself. Child models are registered by name, and a child's StateChanged triggers the parent's
 * UpdateState, so a change anywhere below spreads upward. UpdateState folds re-entrant calls into
 * at most one extra pass. SuspendUpdates and ResumeUpdates, which BeginInit and EndInit also
 * reach, hold passes back until the outermost resume.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Garvanex.Infrastructure.Annotations;

namespace Garvanex.Infrastructure.Bindings
{
    public abstract class CommandViewModel : ViewModel, ICommandViewModel, IViewModel, INotifyPropertyChanged, ISupportInitialize, ISupportUpdate
    {
        /// <summary>
        /// When true, a pass with no nested request pending calls the argument-less
        /// RaisePropertyChanged; the constructor turns it on.
        /// </summary>
        public bool RaiseEmptyPropertyChanged { get; set; }
        /// <summary>
        /// Cap on UpdateState calls counted within one outermost call. The outermost call counts as
        /// the first, so only one nested request is accepted and later ones are dropped until the
        /// outermost call returns.
        /// </summary>
        private const int MAX_REENTRY = 2;
        /// <summary>
        /// Nesting depth of SuspendUpdates; any positive value makes UpdateState return at once.
        /// </summary>
        private int _suspendUpdates;
        /// <summary>
        /// Outstanding passes: 1 while a pass runs, 2 once a nested request arrives during it.
        /// </summary>
        private int _updateCount;
        private int _updateRequestCount;
        /// <summary>
        /// Child models keyed by name, usually the parent's property name; the same key must be
        /// used to unregister.
        /// </summary>
        protected readonly IDictionary<string, CommandViewModel> Children = new Dictionary<string, CommandViewModel>();

        protected CommandViewModel()
        {
            RaiseEmptyPropertyChanged = true;
        }

        public bool IsUpdating
        {
            // True from the start of the first pass until the last pass ends, including while
            // nested UpdateState calls are being absorbed.
            get { return _updateCount > 0; }
        }

        public void UpdateState()
        {
            // Calls made while suspended are dropped, not queued; ResumeUpdates issues its own
            // Update once the count returns to zero.
            if (_suspendUpdates > 0)
                return;
            ++_updateRequestCount;
            if (_updateRequestCount > MAX_REENTRY)
                return;

            // A nested call only raises the count so that the running loop makes another pass; it
            // does no work itself.
            if (++_updateCount > 1)
                return;

            try
            {
                // Example: the outer call sets the count to 1. A handler run during the pass calls
                // back in, the count becomes 2 and that nested call returns. The finally step
                // brings the count back to 1, so the loop makes a second pass; if nothing calls
                // back, the count drops to 0 and the loop ends. A third request within the same
                // outer call hits MAX_REENTRY and is ignored.
                while (_updateCount > 0)
                {
                    try
                    {
                        // Order within a pass: Updating, Updating2, command refresh, property
                        // refresh, then the state events.
                        OnUpdating();
                        OnUpdating2();
                        NotifyCommands();
                        NotifyProperties();
                        // Skipped in a pass during which a nested request has already arrived,
                        // because another pass will follow and raise it then.
                        if (_updateCount == 1 && RaiseEmptyPropertyChanged)
                            RaisePropertyChanged();
                        OnStateChanged();
                    }
                    finally
                    {
                        // Decrement, then clamp: however many nested requests were recorded, at
                        // most one more pass follows.
                        if (--_updateCount > 1)
                            _updateCount = 1;
                    }
                }
            }
            finally
            {
                // Reset only by the outermost call, so the MAX_REENTRY count spans all of its
                // passes.
                _updateRequestCount = 0;
            }
        }

        /// <summary>
        /// Raised after a child is registered or unregistered.
        /// </summary>
        protected event EventHandler ChildrenChanged;

        protected void NotifyCommands()
        {
            // Reflects over the public properties of the runtime type. A property gets
            // RaiseCanExecuteChanged only when its type is assignable to Commands.ICommand, it
            // takes no index, and it holds a non-null IRaiseCanExecuteChanged that reports
            // CanRaiseCanExecuteChanged. Children's commands are not visited here.
            foreach (var property in GetType().GetProperties())
            {
                if (typeof(Commands.ICommand).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0
                    && property.GetValue(this) is Commands.IRaiseCanExecuteChanged command && command.CanRaiseCanExecuteChanged)
                {
                    command.RaiseCanExecuteChanged();
                }
            }
        }

        protected override void NotifyProperties(bool force = false)
        {
            // Base properties first, then each child; each child's override recurses into its own
            // children, so the whole tree is covered depth-first.
            base.NotifyProperties(force);
            foreach (var child in Children)
            {
                child.Value.NotifyProperties(force);
            }
        }

        private void OnUpdating2()
        {
            Updating2?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Registry a submodel model.
        /// This registration means this instance model notify it's update by submodel's state and do SubModel's
        /// Update at this instance's update
        /// </summary>
        /// <param name="selectorExpression">Service to return the model</param>
        protected void RegisterSubModel(Expression<Func<object>> selectorExpression)
        {
            // Only a plain member access is accepted; for example, () => Details gives the key
            // "Details". A value-type member is wrapped in a conversion to object, so it is
            // rejected here.
            var body = selectorExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The body must be a member expression");
            var name = body.Member.Name;
            // Compiles and runs the selector to read the member's current value; a value that is
            // not a CommandViewModel becomes null, and the overload below ignores it.
            var subModel = selectorExpression.Compile().Invoke() as CommandViewModel;
            RegisterSubModel(name, subModel);
        }

        /// <summary>
        /// Registry a submodel model.
        /// This registration means this instance model notify it's update by submodel's state and do SubModel's
        /// Update at this instance's update
        /// </summary>
        /// <param name="name"></param>
        /// <param name="model"></param>
        protected void RegisterSubModel(string name, CommandViewModel model)
        {
            // A null model is skipped, so nothing is registered under the name.
            if (model == null)
                return;
            // Dictionary.Add throws if the name is already registered; SetSubmodel unregisters
            // first to avoid this.
            Children.Add(name, model);
            // From now on, the child's state changes run this model's UpdateState through
            // model_StateChanged.
            model.StateChanged += model_StateChanged;
            ChildrenChanged?.Invoke(this, EventArgs.Empty);
        }

        [NotifyPropertyChangedInvocator]
        protected bool SetField2<T>(ref T field, T value)
        {
            // Update runs only when SetField reports a change, so assigning an equal value starts
            // no pass.
            if (!PropertyChangedNotifier.SetField(ref field, value))
                return false;
            Update();
            return true;
        }

        /// <summary>
        ///     Sets the <see cref="property" /> property value to <see cref="value" /> if <see cref="value" /> is different from
        ///     <see cref="field" />, and notifies listeners that a property
        ///     value has changed.
        /// </summary>
        // ReSharper disable once CSharpWarnings::CS1591
        [NotifyPropertyChangedInvocator]
        protected bool SetProperty2<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            // UpdateState runs only when SetProperty returns true, so an unchanged value causes no
            // pass.
            if (!SetProperty(ref field, value, property))
                return false;
            UpdateState();
            return true;
        }

        protected bool SetProperty2<T>(Func<T> getter, Action<T> setter, T value, [CallerMemberName] string property = null)
        {
            // Variant for values kept behind a getter and setter instead of a field; the same
            // condition applies to the update.
            if (!SetProperty(getter, setter, value, property))
                return false;
            UpdateState();
            return true;
        }

        protected virtual bool SetSubmodel<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            // Uses the static object.Equals, which also treats two nulls as equal.
            if (Equals(value, field))
                return false;
            // The old child is removed under the property name before the field changes, so the
            // registration key keeps matching the property. The new value is then registered under
            // that name only if it is a CommandViewModel.
            UnregisterSubModel(property);

            field = value;
            RegisterSubModel(property, value as CommandViewModel);
            // Raises only the property notification; this method starts no UpdateState pass.
            OnPropertyChanged(property);
            return true;
        }

        /// <summary>
        /// Unregisty a submodel
        /// </summary>
        /// <param name="selectorExpression">Expression which returns the model</param>
        protected void UnregisterSubModel(Expression<Func<object>> selectorExpression)
        {
            var body = selectorExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The body must be a member expression");
            var name = body.Member.Name;
            UnregisterSubModel(name);
        }

        /// <summary>
        /// Unregisty a submodel
        /// </summary>
        /// <param name="name">name of the registered submodel</param>
        protected void UnregisterSubModel(string name)
        {
            CommandViewModel model;
            // An unknown name is ignored, so a second unregister has no effect.
            if (!Children.TryGetValue(name, out model))
                return;
            // ReSharper disable once DelegateSubtraction
            model.StateChanged -= model_StateChanged;
            Children.Remove(name);
            ChildrenChanged?.Invoke(this, EventArgs.Empty);
        }

        protected event EventHandler Updating2;

        /// <summary>
        /// Turns a child's StateChanged into this model's UpdateState, subject to suspension and
        /// the re-entry cap.
        /// </summary>
        private void model_StateChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void OnStateChanged()
        {
            // Detaches from every child before the cascade, so that the StateChanged events the
            // children raise below do not call back into this model's UpdateState; the handlers
            // are re-attached afterwards.
            foreach (var child in Children)
            {
                // ReSharper disable once DelegateSubtraction
                child.Value.StateChanged -= model_StateChanged;
            }

            foreach (var child in Children)
            {
                // Calls each child's OnStateChanged directly, which repeats this sequence for its
                // own children. StateChanged therefore fires for descendants before their parents,
                // without the children running their own update passes.
                child.Value.OnStateChanged();
            }

            foreach (var child in Children)
            {
                child.Value.StateChanged += model_StateChanged;
            }

            // Raised last, after all children; a parent that registered this model hears it
            // outside its own cascade and runs UpdateState.
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnUpdating()
        {
            Updating?.Invoke(this, EventArgs.Empty);
        }
        
        public event EventHandler StateChanged;
        public void SuspendUpdates()
        {
            ++_suspendUpdates;
        }

        public void ResumeUpdates(bool update = true)
        {
            --_suspendUpdates;
            // Calls must pair with SuspendUpdates. For example, after two suspends the first
            // resume leaves 1 and does nothing; the second reaches 0 and updates if update is
            // true.
            if (_suspendUpdates == 0 & update)
                Update();
        }

        public void Update()
        {
            UpdateState();
        }

        public void BeginInit()
        {
            // ISupportInitialize maps onto suspension; EndInit resumes with update true, so
            // leaving initialization runs one pass.
            SuspendUpdates();
        }

        public void EndInit()
        {
            ResumeUpdates();
        }

        public event EventHandler Updating;
    }
}
