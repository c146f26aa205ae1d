using System;
using System.Collections.Generic;

using Microsoft.UI.Xaml.Data;

using MelneDor.HostApp.Applications.Models;

namespace MelneDor.HostApp.Presentation.Views
{
    /// <summary>
    /// The text of an admin-defined column's cell: the value is a presentation's DynamicDataCache, the parameter
    /// the column's field name; gives that field's formatted value, or nothing where the cache holds no entry.
    /// </summary>
    public class DynamicFieldDataValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is IDictionary<string, DynamicFieldData> cache && parameter != null
                && cache.TryGetValue(parameter.ToString(), out var data) ? data?.FormattedValue : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The address of an admin-defined URL column's link: the field's value (as DynamicFieldDataValueConverter
    /// finds it) as an absolute Uri, or null where it is none.
    /// </summary>
    public class DynamicFieldLinkToNavigateUriConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is IDictionary<string, DynamicFieldData> cache && parameter != null
                && cache.TryGetValue(parameter.ToString(), out var data)
                && Uri.TryCreate(data?.Value?.ToString(), UriKind.Absolute, out var uri) ? uri : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
