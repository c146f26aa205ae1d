/*
 * Swaps a button's Style on a busy flag: true picks the white-ring progress style, while false,
 * null or a non-bool value picks the add-button style, both from application resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// convert a bool to display progress indicator or the add button
    /// </summary>
    public sealed class RLPageAddButtonStyleConverter: IValueConverter
{
    
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not bool b || !b)
        {
            return Application.Current.Resources["AddAccountButtonStyle"] as Style;
        }
        return Application.Current.Resources["TortenexRelatedListProgressButtonWhiteRingStyle"] as Style;
    }
    
    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns the value unchanged when converting back.
        return value;
    }
}
}
