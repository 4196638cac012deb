/*
 * Sets and reads Windows Forms check states for items identified by an integer id.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Windows.Forms;

public interface ICheckStateHandler
{
    void SetCheckState(int id, CheckState checkState);

    CheckState GetCheckState(int id);
}
