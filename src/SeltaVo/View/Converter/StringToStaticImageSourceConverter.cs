/*
 * Turns an absolute URI string into a BitmapImage, returning null when the string is missing or
 * cannot form an absolute URI.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using SeltaVo.ViewModel;

using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts URL to Static Image Uri
    /// </summary>
    public class StringToStaticImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not string stringValue || stringValue.IsNothing(true))
            {
                return null;
            }
            try
            {

                // Setting AutoPlay to false stops an animated image from playing as soon as it
                // loads.
                return new BitmapImage()
                {
                    AutoPlay = false,
                    UriSource = new Uri(stringValue, UriKind.Absolute)
                };
            }
            catch(Exception)
            {
                // A relative or malformed string such as "images/a.png" makes the Uri constructor
                // throw, which lands here.
                return null;
            }
        }

        // No conversion required
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
