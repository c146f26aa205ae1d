using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class NullToVisibilityCollapsedConverter : IValueConverter
    {
        /// <summary>
        /// A value that is null gives collapsed; any other value gives visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => value == null ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
