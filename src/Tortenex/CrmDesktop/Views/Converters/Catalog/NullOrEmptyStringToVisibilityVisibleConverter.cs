using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class NullOrEmptyStringToVisibilityVisibleConverter : IValueConverter
    {
        /// <summary>
        /// A value that is null, empty or white-space gives visible; any other value gives collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NullOrEmptyStringGuard.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
