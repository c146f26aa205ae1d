/*
 * Turns a path string into a thumbnail BitmapImage decoded at 110 pixels high. Absolute URIs whose
 * scheme is not file are loaded directly through UriSource. Local paths are loaded by the file
 * system service taken from the service locator.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class Path2ImageConverter : IValueConverter
    {
        private const int THUMB_RENDER_HEIGHT = 110;

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            try
            {
                if (value is string presentationPath)
                {
                    BitmapImage image = new();
                    // A rooted path such as C:\a.png parses as an absolute file URI and takes the
                    // service branch, as does a relative path that fails to parse.
                    if (Uri.TryCreate(presentationPath, UriKind.Absolute, out Uri uri) && uri.Scheme != "file")
                    {
                        image.UriSource = uri;
                        image.DecodePixelHeight = THUMB_RENDER_HEIGHT;
                    }
                    else
                    {
                        image = ServiceLocator.Current.GetInstance<IFileSystemService>().GetBitmapImageFromFile(presentationPath, THUMB_RENDER_HEIGHT, true);
                    }
                    return image;
                }
            }
            catch { }
            // Non-string input, or any exception while loading, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
