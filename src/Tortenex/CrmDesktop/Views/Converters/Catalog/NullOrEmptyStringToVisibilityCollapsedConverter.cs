using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class NullOrEmptyStringToVisibilityCollapsedConverter : IValueConverter
    {
        /// <summary>
        /// A value that is null, empty or white-space gives collapsed; any other value gives visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NullOrEmptyStringGuard.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
