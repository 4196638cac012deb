/*
 * Flags describing how a symbol is used implicitly.
 */
namespace Garvanex.Infrastructure.Annotations;

using System;

[Flags]
public enum ImplicitUseKindFlags : int
{
    /// <summary>
    /// Default combines 0x1, 0x2 and 0x4 into 0x7; C# allows it to reference members declared
    /// later.
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

    Access = 0x1,

    Assign = 0x2,

    InstantiatedWithFixedConstructorSignature = 0x4,

    InstantiatedNoFixedConstructorSignature = 0x8,
}
