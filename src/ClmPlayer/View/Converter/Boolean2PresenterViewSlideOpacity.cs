using Microsoft.UI.Xaml.Data;
using System;

namespace ClmPlayer.View.Converter;

/// <summary>
/// Opacity of a slide in the presenter view: fully shown for true, hidden for false or a value that
/// is not a bool.
/// </summary>
public sealed class Boolean2PresenterViewSlideOpacity : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return value is bool shown && shown ? 1.0 : 0.0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return value is double opacity && opacity > 0;
    }
}
