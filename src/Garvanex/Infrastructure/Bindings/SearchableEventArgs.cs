/*
 * Event data that carries the searchable columns together with an IRowReader, both settable.
 */
using System;

namespace Garvanex.Infrastructure.Bindings
{
    public class SearchableEventArgs : EventArgs
    {
        public SearchableColumnInfo[] SearchableColumnsInfo { get; set; }

        public IRowReader RowReader { get; set; }
    }
}
