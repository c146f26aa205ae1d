using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Creates a converter from a boolean to the specified type
    /// </summary>
    /// <typeparam name="T">The type that the boolean will be converted into</typeparam>
    public class GenericBooleanToValueConverter<T> : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Registered as dependency properties so TrueValue and FalseValue can be set or bound in
        /// XAML resources.
        /// </summary>
        public static readonly DependencyProperty FalseValueProperty =
            DependencyProperty.Register("FalseValue", typeof(T), typeof(GenericBooleanToValueConverter<T>), null);

        public static readonly DependencyProperty TrueValueProperty =
            DependencyProperty.Register("TrueValue", typeof(T), typeof(GenericBooleanToValueConverter<T>), null);

        /// <summary>
        /// Converter method to convert from boolean to type specified in the class definition
        /// </summary>
        /// <param name="value">The boolean value to convert</param>
        /// <returns>The converted type, with the value of the boolean</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Any non-bool input, null included, gives FalseValue.
            if (!(value is bool))
            {
                return FalseValue;
            }

            return (bool)value ? TrueValue : FalseValue;
        }

        /// <summary>
        /// Converter method to convert from type specified in the class definition to boolean
        /// </summary>
        /// <param name="value">The type to convert</param>
        /// <returns>The converted boolean, with the value of the type</returns>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only a value equal to TrueValue gives true; null and every other value give false,
            // FalseValue included.
            return value != null ? value.Equals(TrueValue) : false;
        }


        //==========================================================================================
        // Properties
        //==========================================================================================

        /// <summary>
        /// The value that represents the false value of the boolean
        /// </summary>
        public T FalseValue
        {
            get { return (T)this.GetValue(FalseValueProperty); }
            set { this.SetValue(FalseValueProperty, value); }
        }

        /// <summary>
        /// The value that represents the true value of the boolean
        /// </summary>
        public T TrueValue
        {
            get { return (T)this.GetValue(TrueValueProperty); }
            set { this.SetValue(TrueValueProperty, value); }
        }
    }
}
