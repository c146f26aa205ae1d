using System;

namespace SQLite
{
    /// <summary>
    /// Marks a column that must hold a value: the table is created with NOT NULL on it, so an insert
    /// or update that leaves it null fails.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullColumnAttribute : NotNullAttribute
    {
    }
}
