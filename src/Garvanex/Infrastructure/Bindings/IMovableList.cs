/*
 * List that can move an element from one index to another.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Collections;

public partial interface IMovableList : IList
{
    void Move(int sourceIndex, int destinationIndex);
}
