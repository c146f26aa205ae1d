/*
 * Chooses a button style from the application's resources by a bound boolean: true picks the red
 * hyperlink style, and false, null or any non-boolean value picks the plain one.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel.HomePage;

public class BooleanToHyperlinkStyleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Both styles are looked up in the resource dictionary on every call, not cached, and the
        // as-casts give null if a key holds something other than a Style.
        return value is bool && ((bool)value) ? 
            Application.Current.Resources["RedHyperlinkButtonStyle2"] as Style :
            Application.Current.Resources["HyperlinkButtonStyle2"] as Style;
    }

    // ConvertBack should not normally be called in a one way binding mode
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return (value is Brush && ((Brush)value).Equals(ColorUtils.ColorBlack));
    }
}
