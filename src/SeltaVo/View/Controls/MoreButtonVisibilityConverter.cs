/*
 * Makes the bound element visible only when the bound value is a List of bottom bar item view
 * models holding more than 15 entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class MoreButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is List<VmTortenexSunriseBottomBarItem> items)
            {
                // The test is strictly greater, so 15 items give Collapsed and 16 give Visible.
                if (items.Count > 15)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            // Null and any value that is not this List type, including other collections, fall
            // through to Collapsed.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Always yields Collapsed, whatever value is passed in.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return Visibility.Collapsed;
        }
    }
}
