/*
 * Returns one of two objects set on the converter, chosen by a bound flag.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public class BooleanToObjectConverter : IValueConverter
    {
        /// <summary>
        /// TrueObject and FalseObject are set in XAML. Any that is left unset returns null.
        /// </summary>
        public object TrueObject
        {
            get;
            set;
        }
        public object FalseObject
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool)
            {
                var realValue = (bool)value;
                if (!realValue)
                {
                    return FalseObject;
                }
                else
                {
                    return TrueObject;
                }
            }
            else
            {
                // Null or non-bool input gives null rather than either object.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // ConvertBack throws, so this converter only works in one-way bindings.
            throw new NotImplementedException();
        }
    }
}
