/*
 * Locates a key message's downloaded media on disk and classifies it. The key message folder comes
 * from the multi-product helper, or from the media folder plus a helper-supplied folder name when
 * the helper gives no path. The media root is a subfolder named after the media file without its
 * extension when that subfolder exists, otherwise the key message folder itself. GetMediaType
 * builds candidate file names per type and probes them in a fixed priority under that root, and
 * thumbnail and path lookups reuse the same root choice.
 */
using System.IO;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Metadata;

namespace Tortenex.CrmDesktop.ViewModels.Features;

public class MediaUtils : IMediaUtils
{
    /// <summary>
    /// Resolved from the service locator on every call, with no caching.
    /// </summary>
    private string GetMediaFolderPath()
    {
        return ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().MediaFolder;
    }

    /// <summary>
    /// For mediaFileName "intro.zip" the list is "index.html" followed by "intro.&lt;ext&gt;" for
    /// each supported HTML extension; the fixed name comes first, so it wins when both exist.
    /// </summary>
    public List<string> GetValidHtmlIndexFilenames(string mediaFileName)
    {
        List<string> validHtmlIndexes = ["index.html"];

        var htmlFindings = ConstantsClm.SupportedHTMLFileExtensions;
        foreach (var htmlFile in htmlFindings)
        {
            validHtmlIndexes.Add($"{GetKeyMsgMediaFolderName(mediaFileName)}.{htmlFile}");
        }

        return validHtmlIndexes;
    }

    /// <summary>
    /// Produces the same list as GetValidImgFilenames; GetMediaType uses the other one.
    /// </summary>
    public List<string> GetValidImageFilenames(string mediaFileName)
    {
        List<string> validImageImages = ["image.png"];

        var jpegFindings = ConstantsClm.SupportedPictureFileExtensions;
        foreach (var jpegFile in jpegFindings)
        {
            validImageImages.Add($"{GetKeyMsgMediaFolderName(mediaFileName)}.{jpegFile}");
        }

        return validImageImages;
    }

    public List<string> GetValidPdfFilenames(string mediaFileName)
    {
        List<string> validPdfFiles = ["pdf.pdf"];

        var pdfFindings = ConstantsClm.SupportedPDFFileExtensions;
        foreach (var pdfFile in pdfFindings)
        {
            validPdfFiles.Add($"{GetKeyMsgMediaFolderName(mediaFileName)}.{pdfFile}");
        }

        return validPdfFiles;
    }

    public List<string> GetValidImgFilenames(string mediaFileName)
    {
        List<string> validImgImages = ["image.png"];

        var imgFindings = ConstantsClm.SupportedPictureFileExtensions;
        foreach (var imgFile in imgFindings)
        {
            validImgImages.Add($"{GetKeyMsgMediaFolderName(mediaFileName)}.{imgFile}");
        }

        return validImgImages;
    }

    /// <summary>
    /// For "clip.zip" the list is "video.mp4" followed by "clip.&lt;ext&gt;" for each supported
    /// video extension.
    /// </summary>
    public List<string> GetValidVideoFilenames(string mediaFileName)
    {
        List<string> validVideoVideos = ["video.mp4"];

        var videoFindings = ConstantsClm.SupportedVideoFileExtensions;
        foreach (var videoFile in videoFindings)
        {
            validVideoVideos.Add($"{GetKeyMsgMediaFolderName(mediaFileName)}.{videoFile}");
        }

        return validVideoVideos;
    }

    /// <summary>
    /// Returns false for a null or empty listing; otherwise it returns true as soon as any
    /// non-empty file name ends with a supported PowerPoint extension, using a case-sensitive
    /// EndsWith.
    /// </summary>
    public bool isPptxKeyMsg(string keyMsgRoot, IFileSystemService fileSystemService)
    {
        var files = fileSystemService.GetFiles(keyMsgRoot);

        if (files == null || files.Length == 0)
        {
            return false;
        }

        foreach (var file in files.Where(x => !String.IsNullOrEmpty(x)))
        {
            if (ConstantsClm.SupportedPowerPointFileExtensions.Any(x => file.EndsWith(x)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The out name stays empty unless a named file is found, so it is empty for Pptx, Web and
    /// UnSupported results.
    /// </summary>
    public MediaType GetMediaType(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName, bool websitePresentationSupported, IFileSystemService fileSystemService, out string mediaFileNameWithoutZip)
    {
        mediaFileNameWithoutZip = string.Empty;
        List<string> validHtmlIndexes = GetValidHtmlIndexFilenames(mediaFileName);
        List<string> validPdfFiles = GetValidPdfFilenames(mediaFileName);
        List<string> validImgImages = GetValidImgFilenames(mediaFileName);
        List<string> validVideoVideos = GetValidVideoFilenames(mediaFileName);

        // Computed once and captured by the local function below, so every probe uses the same
        // root.
        var keyMsgRoot = GetKeyMsgMediaRootFolderPath(keyMsgId, cdnPath, mediaFileCrc, mediaFileName);

        bool FilenameInListExists(List<string> fileNames, out string existingFileName)
        {
            existingFileName = string.Empty;

            // FindIndex returns the first list entry that exists on disk, so list order decides
            // which name is reported.
            int foundIndex = fileNames.FindIndex(x => fileSystemService.FileExists(Path.Combine(keyMsgRoot, x)));
            if (foundIndex >= 0)
            {
                existingFileName = fileNames[foundIndex];
                return true;
            }

            return false;
        }

        // The order of checks sets priority: a root holding both index.html and pdf.pdf is
        // classified as PackageZip.
        if (FilenameInListExists(validHtmlIndexes, out mediaFileNameWithoutZip))
        {
            return MediaType.PackageZip;
        }

        if (FilenameInListExists(validPdfFiles, out mediaFileNameWithoutZip))
        {
            return MediaType.PdfFile;
        }

        if (FilenameInListExists(validImgImages, out mediaFileNameWithoutZip))
        {
            return MediaType.ImageFile;
        }

        if (FilenameInListExists(validVideoVideos, out mediaFileNameWithoutZip))
        {
            return MediaType.VideoFile;
        }

        if (isPptxKeyMsg(keyMsgRoot, fileSystemService))
        {
            return MediaType.Pptx;
        }


        // The website flag matters only when no HTML, PDF, image, video or PowerPoint file was
        // found.
        return websitePresentationSupported ? MediaType.Web : MediaType.UnSupported;
    }

    /// <summary>
    /// The standard convention means the key message folder holds a subfolder named after the media
    /// file without its extension.
    /// </summary>
    public bool IsKeyMsgUsingStandardNamingConvention(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName)
    {
        // Uses the located file system service rather than the one GetMediaType receives, so
        // folder and file probes can go through different instances.
        var service = ServiceLocator.Current.GetInstance<IFileSystemService>();
        return service.FolderExists(Path.Combine(GetKeyMsgFolderPath(keyMsgId, cdnPath, mediaFileCrc), GetKeyMsgMediaFolderName(mediaFileName)));
    }

    public string GetKeyMsgMediaFolderName(string mediaFileName)
    {
        return GetKeyMessageMediaFileNameWithoutExtension(mediaFileName);
    }

    public string GetKeyMessageMediaFileNameWithoutExtension(string mediaFileName)
    {
        // Strips the directory and only the last extension, so "deck.v2.zip" becomes "deck.v2".
        return Path.GetFileNameWithoutExtension(mediaFileName);
    }

    public string GetStandardNamingConventionRootFolder(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName)
    {
        return Path.Combine(GetKeyMsgFolderPath(keyMsgId, cdnPath, mediaFileCrc), GetKeyMsgMediaFolderName(mediaFileName));
    }

    public string GetKeyMsgFolderPath(string keyMsgId, string cdnPath, string mediaFileCrc)
    {
        var multiProdutFileHelper =  ServiceLocator.Current.GetInstance<MelneDor.HostApp.Applications.ViewModels.Sync.IMultiProductFileHelper>();
        var sharedFolder = multiProdutFileHelper.GetKMSharedPath(keyMsgId, cdnPath, mediaFileCrc);

        //in case unable to obtain multi or legacy path we resort to single product path directly
        if (string.IsNullOrWhiteSpace(sharedFolder))
        {
            // The fallback is the media folder joined with the folder name the same helper
            // returns.
            sharedFolder = Path.Combine(GetMediaFolderPath(), multiProdutFileHelper.GetKMSharedOrLegacyFolderName(keyMsgId, cdnPath, mediaFileCrc));
        }

        return sharedFolder;
    }

    public string GetAlternateNamingConventionRootFolder(string keyMsgId, string cdnPath, string mediaFileCrc)
    {
        return GetKeyMsgFolderPath(keyMsgId, cdnPath, mediaFileCrc);
    }

    /// <summary>
    /// With key message folder K and media file "intro.zip", the root is K\intro when that folder
    /// exists, else K.
    /// </summary>
    public string GetKeyMsgMediaRootFolderPath(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName)
    {
        if (IsKeyMsgUsingStandardNamingConvention(keyMsgId, cdnPath, mediaFileCrc, mediaFileName))
        {
            return GetStandardNamingConventionRootFolder(keyMsgId, cdnPath, mediaFileCrc, mediaFileName);
        }

        return GetAlternateNamingConventionRootFolder(keyMsgId, cdnPath, mediaFileCrc);
    }

    /// <summary>
    /// Returns the full path of the first candidate that exists under the media root, or an empty
    /// string when none do; it checks with File.Exists directly.
    /// </summary>
    public string GetFirstValidPath(string keyMsgId,string cdnPath,string mediaFileCrc,string mediaFileName, List<string> potentialPathes)
    {
        string foundPath = string.Empty;

        var rootPath = GetKeyMsgMediaRootFolderPath(keyMsgId, cdnPath,mediaFileCrc, mediaFileName);
        foreach (string potentialPath in potentialPathes)
        {
            if (File.Exists(Path.Combine(rootPath, potentialPath)))
            {
                foundPath = Path.Combine(rootPath, potentialPath);
                break;
            }
        }
        return foundPath;
    }

    /// <summary>
    /// Returns null when no thumbnail is found.
    /// </summary>
    public string GetThumbnailPath(string keyMessageId, string cdnPath, string mediaFileCrc, string mediaFileName)
    {
        string? thumbNailPath = null;

        var keyMsgFolder = GetKeyMsgMediaRootFolderPath(keyMessageId, cdnPath, mediaFileCrc, mediaFileName);
        // Repeats the convention check already made inside GetKeyMsgMediaRootFolderPath, so the
        // folder is probed twice; the alternate layout looks only for thumb.png.
        if (!IsKeyMsgUsingStandardNamingConvention(keyMessageId, cdnPath, mediaFileCrc, mediaFileName))
        {
            if (File.Exists(Path.Combine(keyMsgFolder, "thumb.png")))
            {
                thumbNailPath = Path.Combine(keyMsgFolder, "thumb.png");
            }
        }
        else
        {
            var keyMsgMediaFolderName = GetKeyMsgMediaFolderName(mediaFileName);
            if (Directory.Exists(keyMsgFolder))
            {
                // Look for a thumbnail
                foreach (var image in ConstantsClm.SupportedPictureFileExtensions)
                {
                    // The loop does not break, so when several "<name>-thumb.<ext>" files exist,
                    // the one with the last matching extension in the list is returned.
                    if (File.Exists(Path.Combine(keyMsgFolder, $"{keyMsgMediaFolderName}-thumb.{image}")))
                    {
                        thumbNailPath = Path.Combine(keyMsgFolder, $"{keyMsgMediaFolderName}-thumb.{image}");
                    }
                }
            }
        }

        return thumbNailPath;
    }
}
