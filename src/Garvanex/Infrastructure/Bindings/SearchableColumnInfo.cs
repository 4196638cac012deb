/*
 * Immutable pair of a column name and its caption, both set once by the constructor.
 */
namespace Garvanex.Infrastructure.Bindings
{
    public class SearchableColumnInfo
    {
        public string Name { get; }

        public string Caption { get; }

        public SearchableColumnInfo(string name, string displayName)
        {
            Name = name;
            Caption = displayName;
        }
    }
}
