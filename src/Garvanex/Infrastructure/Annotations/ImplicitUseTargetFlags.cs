/*
 * Flags for whether implicit use applies to a symbol itself, its members or both, where
 * WithMembers is 0x3.
 */
namespace Garvanex.Infrastructure.Annotations;

using System;

[Flags]
public enum ImplicitUseTargetFlags : int
{
    Default = Itself,

    Itself = 0x1,

    Members = 0x2,

    WithMembers = Itself | Members,
}
