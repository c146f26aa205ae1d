using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class NullToBooleanFalseConverter : IValueConverter
    {
        /// <summary>
        /// A value that is null gives false; any other value gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
            => value == null ? false : true;

        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => throw new NotSupportedException();
    }
}
