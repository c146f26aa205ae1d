/*
 * Declares an abstract base whose nested Ordering pairs a column name with a sort direction.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace SQLite
{
    public abstract class BaseTableQuery
    {
        protected class Ordering
        {
            public string ColumnName { get; set; }
            public bool Ascending { get; set; }
        }        
    }
}
