/*
 * Exposes the Windows Forms BindingSource that supplies items to bound controls.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Windows.Forms;

public interface IBindingSourceService
{
    BindingSource ItemsSource { get; }
}
