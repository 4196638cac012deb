/*
 * Reads one row's columns as searchable text by column index, with Count giving the number of
 * columns.
 */
namespace Garvanex.Infrastructure.Bindings;

public interface IColumnReader
{
    int Count { get; }

    string ReadSearchableText(int column);
}
