using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class NullToBooleanTrueConverter : IValueConverter
    {
        /// <summary>
        /// A value that is null gives true; any other value gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => value == null ? true : false;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
