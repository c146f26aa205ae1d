using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class ZeroToBooleanFalseConverter : IValueConverter
    {
        /// <summary>
        /// A value that is zero (or null) gives false; any other value gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NumericZeroGuard.IsZero(value) ? false : true;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
