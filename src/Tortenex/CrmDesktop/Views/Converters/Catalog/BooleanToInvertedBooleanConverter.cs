/*
 * Negates a Boolean in both directions for bindings.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToInvertedBooleanConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-Boolean source gives true, as if it were false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => value is bool booleanValue ? !booleanValue : true;

        /// <summary>
        /// A non-Boolean target value gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => value is bool booleanValue ? !booleanValue : false;
    }
}
