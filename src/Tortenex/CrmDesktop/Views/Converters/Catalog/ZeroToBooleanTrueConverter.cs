using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class ZeroToBooleanTrueConverter : IValueConverter
    {
        /// <summary>
        /// A value that is zero (or null) gives true; any other value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NumericZeroGuard.IsZero(value) ? true : false;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
