/*
 * Internal vendor identifiers, each with an explicit integer code that does not depend on member
 * order.
 */
namespace Garvanex.Infrastructure;


using Bindings;

internal enum Vendors
{
    CBC = 0x434243,
    LXRT = 0x4C585254,
    TDNT = 0x54444E54,
    STA = 0x535441,
    NVR = 0x4E5652,
}
