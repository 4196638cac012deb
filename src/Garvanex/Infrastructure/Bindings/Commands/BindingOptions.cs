/*
 * Flags choosing whether a binding drives visibility, enabled state or both; VisibleEnabled is
 * 0x3, which is Visible | Enabled.
 */
namespace Garvanex.Infrastructure.Bindings.Commands;

using System;

[Flags]
public enum BindingOptions : int
{
    None = 0x0,
    Visible = 0x1,
    Enabled = 0x2,
    VisibleEnabled = 0x3,
}
