/*
 * String-keyed maps of sort values and display values for columns.
 */
namespace Garvanex.Infrastructure.Bindings;

using System.Collections.Generic;

public interface IColumnViewContext
{
    IDictionary<string, string> SortValues { get; }

    IDictionary<string, string> DisplayValues { get; }
}
