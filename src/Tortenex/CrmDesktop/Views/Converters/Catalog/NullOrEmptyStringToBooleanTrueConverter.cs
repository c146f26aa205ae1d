using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class NullOrEmptyStringToBooleanTrueConverter : IValueConverter
    {
        /// <summary>
        /// A value that is null, empty or white-space gives true; any other value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => NullOrEmptyStringGuard.IsNullOrEmpty(value) ? true : false;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
