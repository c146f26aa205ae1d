/*
 * Shows an error element only when the dictionary bound as value holds a non-empty message under
 * the key passed as parameter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    public class TortenexPageErrorLocationVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, string language )
        {
            // Every condition must hold: a string parameter that passes IsSomething, a
            // Dictionary<string, string> value, and an entry for that key; any failure collapses
            // the element.
            if (parameter is string parameterString && parameterString.IsSomething() && value is Dictionary<string, string> dictionary && dictionary.TryGetValue( parameterString, out string retVal ) )
            {
                // An entry that exists but whose text fails IsSomething still collapses the
                // element.
                return retVal.IsSomething() ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, string language )
        {
            throw new NotImplementedException();
        }
    }
}
