/*
 * Converts values for assignment to properties through reflection. TryParse converts text with the
 * invariant culture and reports failure instead of throwing. SetPropertyValue chooses a conversion
 * from the property type and the value's runtime type. If anything throws, the property keeps its
 * previous value.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace SeltaVo.Utils
{
    public static partial class ConvertHelper
    {
        /// <summary>
        /// On failure value stays default(T); for example, "abc" as int gives false and 0.
        /// </summary>
        static bool TryParse<T>(string text, out T value)
        {
            bool res = false;
            value = default(T);
            try
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                res = true;
            }
            catch
            {
                res = false;
            }

            return res;
        }


        public static void SetPropertyValue(Object target, PropertyInfo property, Object value)
        {
            try
            {
                // Null is assigned only to reference-type or Nullable<T> properties. Null for a
                // plain value type matches neither branch, so it is ignored.
                if (value == null && (property.PropertyType.IsValueType == false || Nullable.GetUnderlyingType(property.PropertyType) != null))
                {
                    property.SetValue(target, value);
                }
                else if (value != null)
                {
                    Type convertTo2 = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // Strings go through Convert.ChangeType to the underlying type with the
                    // current culture, since no provider is passed; "5" for an int? property sets
                    // 5.
                    if (value.GetType() == typeof(string))
                    {
                        property.SetValue(target, Convert.ChangeType(value, convertTo2));
                    }
                    else if (property.PropertyType.IsAssignableFrom(value.GetType()))
                    {
                        property.SetValue(target, value);
                    }
                    else if (convertTo2 == typeof(int))
                    {
                        property.SetValue(target, GetValueFromObject<int>(value));
                    }
                    else if (convertTo2 == typeof(decimal))
                    {
                        property.SetValue(target, GetValueFromObject<decimal>(value));
                    }
                    else if (convertTo2 == typeof(double))
                    {
                        property.SetValue(target, GetValueFromObject<double>(value));
                    }
                    else if (convertTo2 == typeof(bool))
                    {
                        property.SetValue(target, GetValueFromObject<bool>(value));
                    }
                    else if (convertTo2 == typeof(long))
                    {
                        property.SetValue(target, GetValueFromObject<long>(value));
                    }
                    else if (convertTo2 == typeof(string))
                    {
                        property.SetValue(target, value.ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
