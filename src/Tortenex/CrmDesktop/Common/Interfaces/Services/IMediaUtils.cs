/*
 * Resolves media for key messages. It produces candidate file name lists per media type and
 * detects the media type. It builds folder paths from a key message ID, CDN path, media file CRC
 * and file name under standard or alternate naming conventions. From these it picks the first
 * valid path or a thumbnail path.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;

public interface IMediaUtils
{
    List<string> GetValidHtmlIndexFilenames(string mediaFileName);

    List<string> GetValidImageFilenames(string mediaFileName);

    List<string> GetValidPdfFilenames(string mediaFileName);

    List<string> GetValidImgFilenames(string mediaFileName);

    List<string> GetValidVideoFilenames(string mediaFileName);

    bool isPptxKeyMsg(string keyMsgRoot, IFileSystemService fileSystemService);

    /// <summary>
    /// Returns the media type and, through the out parameter, the file name without zip; it takes a
    /// file system service as an argument.
    /// </summary>
    MediaType GetMediaType(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName, bool websitePresentationSupported, IFileSystemService fileSystemService, out string mediaFileNameWithoutZip);

    bool IsKeyMsgUsingStandardNamingConvention(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName);

    string GetKeyMsgMediaFolderName(string mediaFileName);

    string GetKeyMessageMediaFileNameWithoutExtension(string mediaFileName);

    string GetStandardNamingConventionRootFolder(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName);

    string GetKeyMsgFolderPath(string keyMsgId, string cdnPath, string mediaFileCrc);

    string GetAlternateNamingConventionRootFolder(string keyMsgId, string cdnPath, string mediaFileCrc);

    string GetKeyMsgMediaRootFolderPath(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName);

    /// <summary>
    /// potentialPathes is a List&lt;string&gt;, the same type the GetValid filename methods return.
    /// </summary>
    string GetFirstValidPath(string keyMsgId, string cdnPath, string mediaFileCrc, string mediaFileName, List<string> potentialPathes);

    string GetThumbnailPath(string keyMessageId, string cdnPath, string mediaFileCrc, string mediaFileName);
}
