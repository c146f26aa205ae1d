using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The width of the app bar beside a line list from the selected line: no width while no line
    /// is selected (the bar is shut), its own (auto) width once one is. Gives a GridLength for a
    /// column width and a double (NaN is auto) for an element width.
    /// </summary>
    public sealed class SelectedLineToAppbarWidth : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool hasSelection = value != null;
            if (targetType == typeof(GridLength))
            {
                return hasSelection ? GridLength.Auto : new GridLength(0);
            }

            return hasSelection ? double.NaN : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
