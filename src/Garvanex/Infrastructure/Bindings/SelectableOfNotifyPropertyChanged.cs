using System.ComponentModel;
using Garvanex.Infrastructure.Annotations;

namespace Garvanex.Infrastructure.Bindings
{
    /// <inheritdoc />
    /// <summary>
    /// Represents a selectable object that implements <see cref="INotifyPropertyChanged" />.
    /// </summary>
    /// <typeparam name="T">Any type that implements <see cref="INotifyPropertyChanged" />.</typeparam>
    public class SelectableOfNotifyPropertyChanged<T> : Selectable<T> where T : INotifyPropertyChanged
    {
        [UsedImplicitly]
        public SelectableOfNotifyPropertyChanged(T value) : base(value) { value.PropertyChanged += (o, e) => OnPropertyChanged(""); }
    }
}
