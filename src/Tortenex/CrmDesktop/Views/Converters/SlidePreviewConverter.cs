/*
 * Loads a slide thumbnail image from a file path through IFileSystemService.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

[System.Windows.Data.ValueConversion(typeof(string), typeof(BitmapImage))]
public class SlidePreviewConverter : IValueConverter
{
    public static IFileSystemService FileSystemService { get; set; }

    public SlidePreviewConverter() { }
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        BitmapImage thumbnail = null;

        try
        {
            string thumbnailPath = value as string;

            // A null or empty path skips loading and returns null.
            if (!string.IsNullOrEmpty(thumbnailPath))
            {
                // Resolves IFileSystemService from ServiceLocator on every call.
                thumbnail = ServiceLocator.Current.GetInstance<IFileSystemService>().GetBitmapImageFromFile(thumbnailPath, 110, true);
            }
        }
        catch
        {
            // ignored
        }

        // Any exception while resolving the service or loading the file leaves the result null, so
        // that slide shows no thumbnail.
        return thumbnail;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }

}
