/*
 * Enables a control only when the bound value is a boxed int greater than zero.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Disables the control or enables the contriol based on the value
    /// </summary>
    public class SelectedToEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return false;
            }

            // A long, double or numeric string fails this cast and disables the control, just as
            // null does.
            int? val = value as int?;

            if (!val.HasValue)
            {
                return false;
            }

            // For example, 1 gives true and 0 gives false.
            if (val.Value > 0)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converting back returns the value unchanged.
            return value;
        }
    }
}
