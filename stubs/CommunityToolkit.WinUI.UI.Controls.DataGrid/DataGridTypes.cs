// Stand-in for CommunityToolkit.WinUI.UI.Controls (package CommunityToolkit.WinUI.UI.Controls.DataGrid, not
// served): the DataGrid's value types, enums and event arguments that the project uses.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.UI.Controls
{
    public enum DataGridLengthUnitType
    {
        Auto = 0,
        Pixel = 1,
        SizeToCells = 2,
        SizeToHeader = 3,
        Star = 4,
    }

    public enum DataGridSortDirection
    {
        Ascending = 0,
        Descending = 1,
    }

    public enum DataGridSelectionMode
    {
        Extended = 0,
        Single = 1,
    }

    [Flags]
    public enum DataGridHeadersVisibility
    {
        None = 0,
        Column = 1,
        Row = 2,
        All = Row | Column,
    }

    [Flags]
    public enum DataGridGridLinesVisibility
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        All = Vertical | Horizontal,
    }

    public enum DataGridClipboardCopyMode
    {
        None = 0,
        ExcludeHeader = 1,
        IncludeHeader = 2,
    }

    public enum DataGridRowDetailsVisibilityMode
    {
        Collapsed = 2,
        Visible = 1,
        VisibleWhenSelected = 0,
    }

    /// <summary>Which part of a grouped row header the style applies to.</summary>
    [Flags]
    public enum DataGridRowGroupHeaderStyles
    {
        None = 0,
        ItemCount = 1,
        PropertyName = 2,
    }

    /// <summary>A column width: a number of pixels, a share of the remaining space (Star), or sized to the header or cells.</summary>
    public struct DataGridLength : IEquatable<DataGridLength>
    {
        public DataGridLength(double value)
            : this(value, DataGridLengthUnitType.Pixel)
        {
        }

        public DataGridLength(double value, DataGridLengthUnitType type)
            : this(value, type, double.NaN, double.NaN)
        {
        }

        /// <summary>
        /// Only value is checked here. The toolkit's DataGridLength also rejects infinite or
        /// negative desiredValue and displayValue and an undefined unit type, all of which this
        /// stub accepts.
        /// </summary>
        public DataGridLength(double value, DataGridLengthUnitType type, double desiredValue, double displayValue)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }

            Value = type == DataGridLengthUnitType.Auto || type == DataGridLengthUnitType.SizeToCells || type == DataGridLengthUnitType.SizeToHeader ? 1d : value;
            UnitType = type;
            DesiredValue = desiredValue;
            DisplayValue = displayValue;
        }

        public static DataGridLength Auto => new(1d, DataGridLengthUnitType.Auto);

        public static DataGridLength SizeToCells => new(1d, DataGridLengthUnitType.SizeToCells);

        public static DataGridLength SizeToHeader => new(1d, DataGridLengthUnitType.SizeToHeader);

        public double DesiredValue { get; }

        public double DisplayValue { get; }

        public bool IsAbsolute => UnitType == DataGridLengthUnitType.Pixel;

        public bool IsAuto => UnitType == DataGridLengthUnitType.Auto;

        public bool IsSizeToCells => UnitType == DataGridLengthUnitType.SizeToCells;

        public bool IsSizeToHeader => UnitType == DataGridLengthUnitType.SizeToHeader;

        public bool IsStar => UnitType == DataGridLengthUnitType.Star;

        public DataGridLengthUnitType UnitType { get; }

        public double Value { get; }

        public static implicit operator DataGridLength(double value) => new(value);

        public static bool operator ==(DataGridLength a, DataGridLength b) => a.Equals(b);

        public static bool operator !=(DataGridLength a, DataGridLength b) => !a.Equals(b);

        /// <summary>Parses the XAML forms "Auto", "SizeToCells", "SizeToHeader", "*", "2*" and "120".</summary>
        public static DataGridLength ConvertFromString(string value)
        {
            string s = (value ?? string.Empty).Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            {
                return Auto;
            }

            if (s.Equals("SizeToCells", StringComparison.OrdinalIgnoreCase))
            {
                return SizeToCells;
            }

            if (s.Equals("SizeToHeader", StringComparison.OrdinalIgnoreCase))
            {
                return SizeToHeader;
            }

            if (s.EndsWith('*'))
            {
                string factor = s.Substring(0, s.Length - 1);
                return new DataGridLength(factor.Length == 0 ? 1d : double.Parse(factor, System.Globalization.CultureInfo.InvariantCulture), DataGridLengthUnitType.Star);
            }

            return new DataGridLength(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        }

        public bool Equals(DataGridLength other) => UnitType == other.UnitType && Value == other.Value && DesiredValue.Equals(other.DesiredValue) && DisplayValue.Equals(other.DisplayValue);

        public override bool Equals(object obj) => obj is DataGridLength other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(UnitType, Value);

        public override string ToString() => UnitType switch
        {
            DataGridLengthUnitType.Star => Value == 1 ? "*" : Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "*",
            DataGridLengthUnitType.Pixel => Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            _ => UnitType.ToString(),
        };
    }

    public class DataGridColumnEventArgs : EventArgs
    {
        public DataGridColumnEventArgs(DataGridColumn column)
        {
            Column = column ?? throw new ArgumentNullException(nameof(column));
        }

        public DataGridColumn Column { get; }
    }

    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(DataGridRow dataGridRow)
        {
            Row = dataGridRow;
        }

        public DataGridRow Row { get; }
    }

    public class DataGridBeginningEditEventArgs : EventArgs
    {
        public DataGridBeginningEditEventArgs(DataGridColumn column, DataGridRow row, RoutedEventArgs editingEventArgs)
        {
            Column = column;
            Row = row;
            EditingEventArgs = editingEventArgs;
        }

        /// <summary>Set to true to keep the cell out of editing mode.</summary>
        public bool Cancel { get; set; }

        public DataGridColumn Column { get; }

        public RoutedEventArgs EditingEventArgs { get; }

        public DataGridRow Row { get; }
    }

    public class DataGridPreparingCellForEditEventArgs : EventArgs
    {
        public DataGridPreparingCellForEditEventArgs(DataGridColumn column, DataGridRow row, RoutedEventArgs editingEventArgs, FrameworkElement editingElement)
        {
            Column = column;
            Row = row;
            EditingEventArgs = editingEventArgs;
            EditingElement = editingElement;
        }

        public DataGridColumn Column { get; }

        public FrameworkElement EditingElement { get; }

        public RoutedEventArgs EditingEventArgs { get; }

        public DataGridRow Row { get; }
    }
}
