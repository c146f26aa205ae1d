using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Convert an int value to a visibility
    /// This converter expects the parameter to be a comma separated list of int
    /// values to evaluate in the visbility. If the value to evaluate is on that list
    /// then it would be Visible.
    /// </summary>
    public class IntToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The parameter lists the visible values, for example "1, 3" shows the element for 1 or 3;
        /// entries that are not integers are skipped.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (parameter == null || !(value is int))
            {
                return Visibility.Collapsed;
            }

            var values = parameter.ToString().Split(',');
            HashSet<int> additionalVisibleIntValues = new HashSet<int>();
            foreach (var item in values)
            {
                int val = -1;
                if (Int32.TryParse(item.Trim(), out val))
                {
                    additionalVisibleIntValues.Add(val);
                }
            }

            if (additionalVisibleIntValues.Contains((int)value))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
