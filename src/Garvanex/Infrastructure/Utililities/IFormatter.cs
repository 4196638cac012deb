/*
 * A named custom formatter that is also its own format provider.
 */
namespace Garvanex.Infrastructure.Utililities;

using System;

public interface IFormatter : IFormatProvider, ICustomFormatter
{
    string Name { get; }
}
