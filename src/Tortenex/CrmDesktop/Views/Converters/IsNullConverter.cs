using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters;

public class IsNullConverter : IValueConverter
{
    /// <summary>
    /// Plain field with no change notification, so it is read at conversion time only.
    /// </summary>
    private bool _inverted;

    /// <summary>Whether to invert the value of this converter.</summary>
    public bool Inverted
    {
        get { return _inverted; }
        set { _inverted = value; }
    }

    /// <summary>XAML converter plumbing.</summary>
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // The default answers "is null". Setting Inverted makes it answer "is not null".
        return Inverted ? value != null : value == null;
    }

    /// <summary>Unused for this converter.</summary>
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new InvalidOperationException("IsNullConverter can only be used OneWay.");

    }
}
