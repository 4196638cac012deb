/*
 * Event data raised before a value is written to an object; handlers set Cancel to skip the write
 * or replace Value to change what is written.
 */
using System.ComponentModel;

namespace Garvanex.Infrastructure.Bindings.AggregatedProperties
{
    public class PropertyBeforeSaveEventArgs : CancelEventArgs
    {
        public PropertyBeforeSaveEventArgs(object @object, object value)
        {
            Object = @object;
            Value = value;
        }

        public object Value { get; set; }

        /// <summary>
        /// The target object is read-only for handlers.
        /// </summary>
        public object Object { get; private set; }
    }
}
