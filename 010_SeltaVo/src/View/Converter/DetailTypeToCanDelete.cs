using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Whether a call detail of the given type (type__v) can be deleted: only paper details can,
    /// as VMCallDetailing.RemoveDetail removes only those; e-details and other types stay.
    /// </summary>
    public sealed class DetailTypeToCanDelete : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return string.Equals(value as string, "paper_detail__v", StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
