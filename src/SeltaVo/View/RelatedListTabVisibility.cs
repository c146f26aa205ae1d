/*
 * Converter that shows an element only when the bound value and the converter parameter are equal
 * strings and collapses it otherwise; it converts one way only.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View
{
    class RelatedListTabVisibility : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Non-string inputs become null, so two non-strings compare equal and give Visible.
            return (value as string == parameter as string) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new System.NotSupportedException();
        }
    }
}
