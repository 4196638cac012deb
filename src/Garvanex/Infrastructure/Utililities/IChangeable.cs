/*
 * Change-tracking contract with an IsChanged flag, reset and revert operations, and a
 * DetectingChanges event.
 */
namespace Garvanex.Infrastructure.Utililities;

using System;

public interface IChangeable
{
    bool IsChanged { get; }

    void ResetChanges();

    void RevertChanges();

    event EventHandler DetectingChanges;
}
