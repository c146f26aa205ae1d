using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class ZeroToVisibilityVisibleConverter : IValueConverter
    {
        /// <summary>
        /// A value that is zero (or null) gives visible; any other value gives collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NumericZeroGuard.IsZero(value) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
