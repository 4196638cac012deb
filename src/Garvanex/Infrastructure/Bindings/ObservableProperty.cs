using System.Windows.Forms;
using Garvanex.Infrastructure.Annotations;

namespace Garvanex.Infrastructure.Bindings
{
    /// <inheritdoc />
    /// <summary>
    /// A simple class allowing any value to be bound to a <see cref="Control"/>.
    /// </summary>
    /// <typeparam name="T">Type of value.</typeparam>
    public class ObservableProperty<T> : PropertyChangedNotifier
    {
        private T _value;

        [UsedImplicitly]
        public ObservableProperty()
        {
        }

        [UsedImplicitly]
        public ObservableProperty([UsedImplicitly] T value)
        {
            _value = value;
        }

        [UsedImplicitly]
        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value, "Value");
        }
    }
}
