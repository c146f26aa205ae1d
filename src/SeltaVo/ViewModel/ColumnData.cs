/*
 * Holds one table cell: its display text, its field type and the value used to sort it. A null
 * sort value falls back to the display text.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel
{
    public class ColumnData : TortenexObservableObject
    {
        public ColumnData(string displayString, FieldType type = default)
            : this(displayString, displayString, type)
        {
        }

        public ColumnData(string displayString, IComparable sortValue, FieldType type)
        {
            DisplayString = displayString;
            SortValue = sortValue ?? displayString;
            Type = type;
        }

        public FieldType Type { get; set; }

        public string DisplayString { get; set; }

        public IComparable SortValue { get; }
    }
}
