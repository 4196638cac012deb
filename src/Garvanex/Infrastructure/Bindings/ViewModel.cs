using System.Diagnostics;
using Garvanex.Infrastructure.Annotations;

namespace Garvanex.Infrastructure.Bindings
{
    /// <summary>
    /// An abstract base class for view-models.
    /// </summary>
    /// <remarks>Do not use in WPF applications, use <see cref="WpfViewModel"/> instead.</remarks>
    /// <remarks>This class implements PropertyChanged for legacy reasons. Use <see cref="PropertyChangedNotifierEx"/> instead.</remarks>
    public abstract class ViewModel : PropertyChangedNotifierEx, IViewModel
    {
        [DebuggerStepThrough, UsedImplicitly]
        protected ViewModel() { }
    }
}
