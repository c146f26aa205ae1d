namespace SeltaVo.Model
{
    /// <summary>
    /// Vault field type of a mapped column; a model names it by <c>nameof</c> in
    /// <see cref="SeltaVo.Model.Schema.ColumnAttribute.TypeName"/>.
    /// </summary>
    public enum ColumnType
    {
        STRING,
        BOOLEAN,
        INTEGER,
        DATE,
        TIME_UTC,
        PICKLIST,
        REFERENCE,
        REFMD,
        MD,
        INTERACTION
    }
}
