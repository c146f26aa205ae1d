using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The SVG image at the path given as the converter parameter (ms-appx URI; the bound value itself when
    /// there is no parameter), loaded once and shared through SvgImageSourceCache; null for an empty path.
    /// </summary>
    public class CachedSVGImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var path = parameter as string ?? value as string;
            return !string.IsNullOrEmpty(path) ? SvgImageSourceCache.GetSvgImageSource(path) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
