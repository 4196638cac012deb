/*
 * Sizes a view from a proposed size and a maximum size, and reports its initial size.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Drawing;

public interface IInitializeView
{
    void InitializeView(Size proposedSize, Size maximumSize);

    Size InitialSize { get; }
}
