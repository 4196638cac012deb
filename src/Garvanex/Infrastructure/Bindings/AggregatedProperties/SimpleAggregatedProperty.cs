/*
 * Reads one property across several objects for bulk editing. If every object holds the same
 * value, that value becomes the baseline; otherwise the property starts with no value and Default.
 * The default variant ignores the objects and always starts from Default. Both call Reset, so
 * Value, IsValue and IsChanged reflect the new baseline.
 */
using System.Collections.Generic;
using System.Linq;

using Garvanex.Infrastructure.Utililities;

namespace Garvanex.Infrastructure.Bindings.AggregatedProperties
{
    public partial interface IAggregatedProperty : IProperty
    {
    }

    public class SimpleAggregatedProperty<T> : SimpleProperty<T>, IAggregatedProperty
    {
        public SimpleAggregatedProperty(IPropertyWrapper propertyWrapper, T @default = default(T))
            : base(propertyWrapper, @default) { }

        public void Read(IEnumerable<object> objects)
        {
            // The sequence is read into a list once because it is walked twice, by First and by
            // All.
            List<object> list = objects.ToList();
            if (list.Count > 0)
            {
                object firstValue = PropertyWrapper.Get(list.First());
                // Values are compared with object.Equals, e.g. 10, 10, 12 gives InitialIsValue
                // false and the value Default.
                InitialIsValue = list.All(x => Equals(PropertyWrapper.Get(x), firstValue));
                InitialValue = InitialIsValue ? (T) firstValue : Default;
            }
            else
            {
                // An empty set counts as agreeing on Default.
                InitialIsValue = true;
                InitialValue = Default;
            }

            Reset();
        }
    }

    public class DefaultAggregatedProperty<T> : SimpleProperty<T>, IAggregatedProperty
    {
        public DefaultAggregatedProperty(IPropertyWrapper propertyWrapper, T @default = default(T))
            : base(propertyWrapper, @default) { }

        public void Read(IEnumerable<object> objects)
        {
            InitialIsValue = true;
            InitialValue = Default;
            Reset();
        }
    }
}
