/*
 * Builds a column header label from the Field passed as the binding parameter, adding an up or
 * down arrow only when the bound RelatedSortColumn names that field.
 */
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Builds a column header label, prefixed with an arrow when this Field is the sorted column.
    /// </summary>
    public class SortIndicatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or non-Field parameter gives an empty header instead of an error.
            if (parameter == null)
            {
                return "";
            }
            if (parameter is not global::Metadata.SeltaVo.Metadata.VaultObject.Field field)
            {
                return "";
            }


            if (value == null)
            {
                return field.Label;
            }
            else if (value is RelatedSortColumn sc && field is not null && sc is not null && field.Name.Equals(sc.SortedFieldName))
            {

                // An ascending sort gives "▲ Amount" for a column labelled Amount; descending
                // gives "▼ Amount".
                return (sc.Ascending ? "▲" : "▼") + " " + field.Label;

            }
            else
            {
                return field.Label;
            }
        }

        /// <summary>
        /// The value is returned unchanged; no sort state is rebuilt from a label.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
