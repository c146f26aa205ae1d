/*
 * Gives XAML non-generic converter types by closing GenericBooleanToValueConverter over Brush,
 * string, double, Thickness and Style, and adds two converters that invert a bool: one returns a
 * bool, the other a Visibility. The closed types add no members, so their TrueValue and FalseValue
 * come from the generic base.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Tortenex.CrmDesktop.Views.Converters;

public class BooleanToBrushConverter : GenericBooleanToValueConverter<Brush>
{

}

public class BooleanToStringConverter : GenericBooleanToValueConverter<string>
{

}
public class BooleanToDoubleConverter : GenericBooleanToValueConverter<double>
{

}

public class BoolToThicknessConverter : GenericBooleanToValueConverter<Thickness>
{

}

public class BoolToStyleConverter : GenericBooleanToValueConverter<Style>
{

}

public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        => (value as bool?) == false;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        => (value as bool?) == false;
    }


public class InvertedBooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Visible only for a boxed false; true, null and non-bool values give Collapsed.
        return value is bool && !((bool)value) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns the incoming value unchanged rather than mapping a Visibility back to a bool.
        return value;
    }
}
