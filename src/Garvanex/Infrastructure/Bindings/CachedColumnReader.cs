/*
 * Wraps a column reader and remembers each column's searchable text after its first read, so later
 * reads of that column skip the wrapped reader. A null reader gives Count 0 and IsValid false.
 */
namespace Garvanex.Infrastructure.Bindings
{
    internal class CachedColumnReader : IColumnReader
    {
        private readonly IColumnReader _reader;
        private readonly string[] _fields;

        public bool IsValid { get; }

        public CachedColumnReader(IColumnReader reader)
        {
            _reader = reader;

            Count = reader?.Count ?? 0;
            _fields = new string[Count];

            IsValid = _reader != null && Count > 0;
        }

        public int Count { get; }

        public string ReadSearchableText(int column)
        {
            var text = _fields[column];

            if (text != null)
                return text;

            // A null result is stored as an empty string, so a column with no text is cached too
            // and not read again.
            text = _reader.ReadSearchableText(column) ?? string.Empty;

            _fields[column] = text;

            return text;
        }
    }
}
