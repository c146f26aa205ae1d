/*
 * Replaces a null or empty string with MessageManager.StringNone for display, and on the way back
 * turns that placeholder into an empty string so the source never receives it.
 */
using Microsoft.UI.Xaml.Data;
using SeltaVo.Settings;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Convert method used to translate empty value in to
    /// <see cref="MessageManager.StringNone"/>. ConvertBack method translate
    /// <see cref="MessageManager.StringNone"/> into string.Empty.
    /// </summary>
    public class EmptyToStringNone : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return MessageManager.StringNone;
            }

            // A non-string value becomes null through the as cast, so it comes back as null rather
            // than as the placeholder.
            string text = value as string;
            if (text == string.Empty)
            {
                return MessageManager.StringNone;
            }
            else
            {
                return text;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Any value other than the placeholder is returned unchanged.
            if (MessageManager.StringNone.Equals(value))
            {
                return string.Empty;
            }
            return value;
        }
    }
}
