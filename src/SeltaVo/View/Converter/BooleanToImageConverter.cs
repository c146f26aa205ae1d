/*
 * Maps a flag to one of three image sources set on the converter instance.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    public class BooleanToImageConverter : IValueConverter
    {
        /// <summary>
        /// These three properties are set on the converter instance in XAML. Any that is left unset
        /// returns null.
        /// </summary>
        public ImageSource TrueImageSource { get; set; }
        public ImageSource FalseImageSource { get; set; }
        public ImageSource DefaultImageSource { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-bool inputs get DefaultImageSource, not the false image.
            if (value is bool)
            {
                var realValue = (bool)value;
                if (!realValue)
                {
                    return FalseImageSource;
                }
                else
                {
                    return TrueImageSource;
                }
            }
            else
            {
                return DefaultImageSource;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // ConvertBack throws, so this converter only works in one-way bindings.
            throw new NotImplementedException();
        }
    }
}
