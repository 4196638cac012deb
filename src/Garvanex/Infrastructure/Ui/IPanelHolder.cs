/*
 * Exposes a single Windows Forms Panel from its implementer.
 */
namespace Garvanex.Infrastructure.Ui;

using System.Windows.Forms;

public interface IPanelHolder
{
    Panel Panel { get; }
}
