/*
 * Produces the localized status text shown for a presentation download. Each message is looked up
 * in the remote-meeting catalog of IMessageService, with an English fallback. Code can call the
 * static Convert helper, which uses one shared instance built by the static constructor, while
 * bindings create their own instances. Each instance resolves IMessageService from ServiceLocator
 * in its field initializer, so the locator must be set up before the type is first touched,
 * including by the static helper.
 */
using System;
using System.Text;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Features;
using Tortenex.CrmDesktop.ViewModels.Features;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.Views.Converters;

public class PresentationStatusDisplayConverter : IValueConverter
{
    private static PresentationStatusDisplayConverter Instance { get; }

    /// <summary>
    /// Resolved once per instance at construction, not on each call.
    /// </summary>
    IMessageService _MessageService = ServiceLocator.Current.GetInstance<IMessageService>();

    static PresentationStatusDisplayConverter()
    {
        Instance = new PresentationStatusDisplayConverter();
    }

    public static string Convert(PresentationStatus presentationStatus)
    {
        // Passes no parameter, so text from the helper is never upper-cased.
        return Instance.Convert(presentationStatus, typeof(string), null, null) as String;
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        string stringVal = null;

        if (value is PresentationStatus)
        {
            switch ((PresentationStatus)value)
            {
                case PresentationStatus.Downloaded:
                    stringVal = _MessageService.GetMessageText("PRESENTATION_DOWNLOADED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Downloaded");
                    break;
                case PresentationStatus.UpdateNeeded:
                    stringVal = _MessageService.GetMessageText("PRESENTATION_UPDATE_PENDING_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Update Pending");
                    break;
                case PresentationStatus.BadFileStructure:
                    stringVal = _MessageService.GetMessageText("INCORRECT_CONTENT_STRUCTURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Incorrect file structure");
                    break;
                case PresentationStatus.Pending:
                    // string.Format fills placeholders {0} and {1} with 1 each. A text without
                    // placeholders comes back unchanged, while one using a higher index throws
                    // FormatException.
                    stringVal = string.Format(_MessageService.GetMessageText("DOWNLOADING_MEDIA_PRESENTATIONS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Downloading"), 1, 1);
                    break;
                case PresentationStatus.NotDownloaded:
                    // NotDownloaded shows the same text as UpdateNeeded.
                    stringVal = _MessageService.GetMessageText("PRESENTATION_UPDATE_PENDING_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Update Pending");
                    break;
                case PresentationStatus.Error:
                    stringVal = _MessageService.GetMessageText("CONTENT_DOWNLOAD_ERROR_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Content download error");
                    break;
                case PresentationStatus.DownloadRequired:
                // DownloadRequired and any status not listed share the download-required text.
                default:
                    stringVal = _MessageService.GetMessageText("PRESENTATION_DOWNLOAD_REQUIRED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Download Required");
                    break;
            }

            // Any non-null parameter, whatever it holds, upper-cases the text using the current
            // culture.
            if (parameter != null)
            {
                stringVal = stringVal.ToUpper();
            }
        }

        // Input that is not a PresentationStatus returns null.
        return stringVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }
}
