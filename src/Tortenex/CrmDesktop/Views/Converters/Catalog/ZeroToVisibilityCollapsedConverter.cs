using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class ZeroToVisibilityCollapsedConverter : IValueConverter
    {
        /// <summary>
        /// A value that is zero (or null) gives collapsed; any other value gives visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NumericZeroGuard.IsZero(value) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
