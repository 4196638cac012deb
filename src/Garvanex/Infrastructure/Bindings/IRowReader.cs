/*
 * Row access by index that returns column readers, plus metadata on the searchable columns.
 */
namespace Garvanex.Infrastructure.Bindings;

public interface IRowReader
{
    IColumnReader ReadRow(int index);

    SearchableColumnInfo[] SearchableColumnsInfo { get; }
}
