/*
 * Dialog view-model contract: caption, icon and result, closing through Close or RequestClose with
 * Closing and Closed events, a Shown event, and flags for automatic accept, automatic cancel and
 * keeping the cancel button's result.
 */
namespace Garvanex.Infrastructure.Bindings;

using System;
using System.ComponentModel;
using System.Drawing;

public interface IDialogViewModel : IViewModel, INotifyPropertyChanged
{
    string Caption { get; }

    Bitmap IconBitmap { get; }

    ViewDialogResult Result { get; }

    bool CanClose { get; }

    event EventHandler<ClosedEventArgs> Closed;

    /// <summary>
    /// The accept argument chooses between closing as accepted or as cancelled.
    /// </summary>
    void Close(bool accept);

    void RequestClose(ClosingEventArgs e);

    event EventHandler<ClosingEventArgs> Closing;

    event EventHandler Shown;

    void RaiseShown();

    bool AutoCancel { get; }

    bool AutoAccept { get; }

    bool KeepCancelButtonResult { get; }
}
