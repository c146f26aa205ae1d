/*
 * Helpers that classify media by type. For a presentation view model they check whether it is a
 * PowerPoint or a website presentation and whether it is valid and meets minimum PowerPoint
 * requirements. For a key message they give its media type, media folder name and PowerPoint file
 * as a FileInfo.
 */
using System.IO;
using MelneDor.Common.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Utils
{
    public interface IMediaTypeUtils
    {
        bool IsPowerPointPresentation(IMediaLibraryClmPresentationViewModel pres);
        bool IsWebsitePresentation(IMediaLibraryClmPresentationViewModel pres);
        bool IsValidPowerPointPresentation(IMediaLibraryClmPresentationViewModel pres);
        bool HasMinPowerPointRequirements(IMediaLibraryClmPresentationViewModel pres);
        MediaTypeUtils.MediaType GetKeyMessageMediaType(LogicalKeyMessage keyMsg);
        string GetKeyMessageMediaFolderName(LogicalKeyMessage keyMsg);
        FileInfo GetPowerPointFile(LogicalKeyMessage keyMsg);
    }
}
