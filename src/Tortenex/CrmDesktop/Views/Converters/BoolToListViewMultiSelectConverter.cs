/*
 * Maps a bool binding to a ListView selection mode and back: a boxed true gives Multiple, and
 * anything else gives Single, including null or a non-bool.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class BoolToListViewMultiSelectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool isMultiSelect && isMultiSelect)
            {
                return ListViewSelectionMode.Multiple;
            }
            return ListViewSelectionMode.Single;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only Multiple converts back to true; Single, None, Extended or a non-enum value all
            // give false.
            if (value is ListViewSelectionMode selectionMode)
            {
                if (selectionMode == ListViewSelectionMode.Multiple)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
