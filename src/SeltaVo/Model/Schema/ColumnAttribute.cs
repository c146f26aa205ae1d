using System;

namespace SeltaVo.Model.Schema
{
    /// <summary>
    /// sqlite-net's column attribute with the Vault field type of the column (a
    /// <see cref="SeltaVo.Model.ColumnType"/> name). sqlite-net takes the column name from its own
    /// attribute only, so a model that uses this one keeps column names equal to property names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : SQLite.ColumnAttribute
    {
        public ColumnAttribute(string name) : base(name)
        {
        }

        public string TypeName { get; set; }
    }

    /// <summary>
    /// sqlite-net's ignore attribute, allowed on fields as well (sqlite-net maps properties only,
    /// so on a field it just documents that the field is not stored).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }
}
