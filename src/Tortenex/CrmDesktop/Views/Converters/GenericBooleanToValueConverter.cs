/*
 * Maps a bool to one of two values of type T held in dependency properties, so XAML can set or
 * bind TrueValue and FalseValue. Deriving from DependencyObject is what makes those properties
 * available; non-generic subclasses elsewhere fix T.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters;

public class GenericBooleanToValueConverter<T> : DependencyObject, IValueConverter
{
    public static readonly DependencyProperty FalseValueProperty =
        DependencyProperty.Register("FalseValue", typeof(T),
            typeof(GenericBooleanToValueConverter<T>), null);
    public T FalseValue
    {
        get => (T)GetValue(FalseValueProperty);
        set => SetValue(FalseValueProperty, value);
    }

    public static readonly DependencyProperty TrueValueProperty =
        DependencyProperty.Register("TrueValue", typeof(T),
            typeof(GenericBooleanToValueConverter<T>), null);
    public T TrueValue
    {
        get => (T)GetValue(TrueValueProperty);
        set => SetValue(TrueValueProperty, value);
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // true gives TrueValue; false, null and non-bool input all give FalseValue.
        return value is bool b ? b ? TrueValue : FalseValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns true only when the value equals TrueValue. With TrueValue "Yes", an input of
        // "Yes" gives true, while "No" or null gives false.
        return value != null ? value.Equals(TrueValue) : false;
    }
}
