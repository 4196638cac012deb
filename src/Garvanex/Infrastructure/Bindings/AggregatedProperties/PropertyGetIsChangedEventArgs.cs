/*
 * Passes the computed changed flag to handlers, which may overwrite IsChanged to replace the
 * property's own result.
 */
namespace Garvanex.Infrastructure.Bindings.AggregatedProperties
{
    public class PropertyGetIsChangedEventArgs
    {
        public PropertyGetIsChangedEventArgs(bool isChanged)
        {
            IsChanged = isChanged;
        }

        public bool IsChanged { get; set; }
    }
}
