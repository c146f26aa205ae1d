/*
 * Chooses the icon for a presentation's download status by mapping each PresentationStatus to an
 * image resource key and fetching that key from the application resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

public class PresentationStatusToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Starts with the download-required key so that a null or non-status value still gets an
        // image.
        string resourceName = "DownloadRequiredImgSrc";

        if (value is PresentationStatus)
        {
            switch ((PresentationStatus)value)
            {
                case PresentationStatus.Downloaded:
                    resourceName = "DownloadCompleteImgSrc";
                    break;
                case PresentationStatus.NotDownloaded:
                // Not-downloaded and update-needed presentations share the warning icon.
                case PresentationStatus.UpdateNeeded:
                    resourceName = "DownloadWarningImgSrc";
                    break;
                // BadFileStructure and Error share the download-required image, so the image alone cannot
                // tell them apart from DownloadRequired.
                case PresentationStatus.BadFileStructure:
                case PresentationStatus.Error:
                    resourceName = "DownloadRequiredImgSrc";
                    break;
                case PresentationStatus.Pending:
                    // A download in progress gets its own icon.
                    resourceName = "DownloadIconImgSrc";
                    break;
                case PresentationStatus.DownloadRequired:
                default:
                    resourceName = "DownloadRequiredImgSrc";
                    break;
            }
        }

        // The as-cast returns null rather than throwing when the resource is not an ImageSource.
        return Application.Current.Resources[resourceName] as ImageSource;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns the image unchanged; it is not mapped back to a status.
        return value;
    }
}
