/*
 * Owns one disposable value: assigning a new value disposes the old one, Dispose disposes the
 * current one, and Detach returns it without disposing it.
 */
using System;

namespace Garvanex.Infrastructure.Utililities
{
    public class DisposableWrapper<T> : IDisposable where T : IDisposable
    {
        private T _value;

        public DisposableWrapper(T value = default)
        {
            _value = value;
        }

        public T Value
        {
            get => _value;
            set
            {
                _value?.Dispose();
                _value = value;
            }
        }

        public void Dispose() => _value?.Dispose();

        public T Detach()
        {
            var value = Value;
            // Clearing the field stops a later Dispose or assignment from disposing the
            // returned value, so the caller now owns it.
            _value = default;
            return value;
        }

        /// <summary>
        /// The new wrapper takes ownership of the converted value.
        /// </summary>
        public static implicit operator DisposableWrapper<T>(T value) => new DisposableWrapper<T>(value);

        public static explicit operator T(DisposableWrapper<T> wrapper) => wrapper.Value;
    }
}
