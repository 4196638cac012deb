/*
 * Raises PropertyChanged only for properties whose values actually changed. At construction, each
 * property marked with NotifyPropertyChangedAttribute is registered, using getter wrappers built
 * once per type and thread. Subclasses can register more with RegisterProperty. NotifyProperties
 * walks the registered names, reads each watched property and compares it with the value seen on
 * the previous pass, raising the event on a difference. Always-notify properties have no wrapper
 * and are raised on every pass.
 */
namespace Garvanex.Infrastructure.Bindings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Utililities;

    public abstract class PropertyChangedNotifierEx : PropertyChangedNotifier
    {
        /// <summary>
        /// Per-thread cache from concrete type to its attributed wrappers and always-notify flags.
        /// Because it is ThreadStatic, each thread builds its own copy without locking, and it
        /// starts null on every thread, hence the lazy creation below.
        /// </summary>
        [ThreadStatic]
        private static IDictionary<Type, IList<Tuple<IPropertyWrapper, bool>>> _propertyWrapperCache;

        /// <summary>
        /// Registered names in registration order, which is the order in which NotifyProperties
        /// raises events.
        /// </summary>
        private readonly IList<string> _properties = new List<string>();
        /// <summary>
        /// Last value read for each watched property, filled the first time a pass reads it.
        /// </summary>
        private readonly IDictionary<string, object> _propertyValues = new Dictionary<string, object>();
        /// <summary>
        /// Getter wrappers for properties compared before notifying; a name missing here is always
        /// notified.
        /// </summary>
        private readonly IDictionary<string, IPropertyWrapper> _propertyWrappers = new Dictionary<string, IPropertyWrapper>();

        protected PropertyChangedNotifierEx()
        {
            RegisterProperties();
        }

        /// <summary>
        /// Because of short-circuiting, a forced pass skips UpdateRegisteredProperty and does not
        /// refresh stored values, so the next normal pass compares against values from the last
        /// normal pass.
        /// </summary>
        protected virtual void NotifyProperties(bool force = false)
        {
            foreach (var property in _properties)
            {
                if (force || UpdateRegisteredProperty(property))
                {
                    OnPropertyChanged(property);
                }
            }
        }

        protected void RegisterProperty<TObject, TProperty>(Expression<Func<TObject, TProperty>> selectorExpression,
            bool notifyAlways = false) where TObject : class
        {
            // Accepts only a direct member access such as x => x.Name; a method call, or a body
            // wrapped in a conversion, is rejected.
            if (!(selectorExpression.Body is MemberExpression memberExpression))
                throw new ArgumentException("The body must be a member expression");

            var propertyInfo = memberExpression.Member;
            var propertyName = propertyInfo.Name;

            if (!_properties.Contains(propertyName))
            {
                _properties.Add(propertyName);
            }

            // The first wrapper for a name is kept, so a repeat registration neither replaces it
            // nor throws; a later always-notify registration also leaves an existing wrapper in
            // place.
            if (notifyAlways || _propertyWrappers.ContainsKey(propertyName))
            {
                return;
            }

            _propertyWrappers.Add(propertyName, PropertyWrapperFactory.CreatePropertyWrapper(selectorExpression));
        }

        private void RegisterProperties()
        {
            if (_propertyWrapperCache == null)
            {
                _propertyWrapperCache = new Dictionary<Type, IList<Tuple<IPropertyWrapper, bool>>>();
            }

            var type = GetType();

            // The first construction of a type on a thread scans its public properties; later
            // instances reuse the result.
            if (!_propertyWrapperCache.TryGetValue(type, out var properties))
            {
                var list = (from property 
                                in GetType().GetProperties()
                            let attr = (NotifyPropertyChangedAttribute) property.GetCustomAttributes(typeof(NotifyPropertyChangedAttribute), false).FirstOrDefault()
                            where attr != null
                            let propertyWrapper = PropertyWrapperFactory.CreatePropertyWrapper(property)
                            select new Tuple<IPropertyWrapper, bool>(propertyWrapper, attr.AlwaysNotify)).ToList();

                if (list.Any())
                {
                    properties = list;
                }

                // A type with no attributed properties is cached as null, so later instances skip
                // the scan and return at the check below.
                _propertyWrapperCache.Add(type, properties);
            }

            if (properties == null)
            {
                return;
            }

            foreach (var info in properties)
            {
                var propertyWrapper = info.Item1;

                if (!_properties.Contains(propertyWrapper.Name))
                {
                    _properties.Add(propertyWrapper.Name);
                }

                // Item2 is the AlwaysNotify flag: such properties are listed for notification but
                // get no wrapper, so they are raised on every pass.
                if (!info.Item2 && !_propertyWrappers.ContainsKey(propertyWrapper.Name))
                {
                    _propertyWrappers.Add(propertyWrapper.Name, propertyWrapper);
                }
            }
        }

        private bool UpdateRegisteredProperty(string propertyName)
        {
            // A property without a wrapper always notifies.
            if (!_propertyWrappers.TryGetValue(propertyName, out var propertyWrapper))
            {
                return true;
            }

            var propertyValue = propertyWrapper.Get(this);

            // The first read counts as a change, so a property is raised on its first pass
            // whatever its value.
            if (!_propertyValues.ContainsKey(propertyName))
            {
                _propertyValues.Add(propertyName, propertyValue);
            }
            else
            {
                // Uses object.Equals, so boxed values compare by value and reference types by
                // their own Equals; an int that stays at 5 raises nothing.
                if (Equals(_propertyValues[propertyName], propertyValue))
                {
                    return false;
                }

                _propertyValues[propertyName] = propertyValue;
            }

            return true;
        }
    }

    /// <summary>
    /// Attribute allowed on any element, several times over, to carry a restriction; Restriction
    /// stays null unless a derived attribute assigns it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class RestrictionAttribute : Attribute
    {
        public Commands.IRestriction Restriction { get; protected set; }
    }
}
