/*
 * View shown as a dialog, exposing its dialog view model and its accept and cancel buttons.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Windows.Forms;

public interface IDialogView : IView
{
    IDialogViewModel DialogViewModel { get; }

    IButtonControl AcceptButton { get; }

    IButtonControl CancelButton { get; }
}
