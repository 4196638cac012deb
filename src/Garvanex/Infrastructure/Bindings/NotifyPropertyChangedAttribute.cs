/*
 * Marks a property whose changes PropertyChangedNotifierEx reports; AlwaysNotify true raises it on
 * every pass without comparing values.
 */
using System;

namespace Garvanex.Infrastructure.Bindings
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotifyPropertyChangedAttribute : Attribute
    {
        public NotifyPropertyChangedAttribute(bool alwaysNotify = false)
        {
            AlwaysNotify = alwaysNotify;
        }

        public bool AlwaysNotify { get; }
    }
}
