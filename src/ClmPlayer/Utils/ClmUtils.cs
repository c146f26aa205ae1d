/*
 * Works out where a key message's downloaded media sits on disk and what kind of content it is.
 * Candidate file names combine fixed defaults with the media file name, minus its extension,
 * joined to each supported extension from ConstantsClm. The media root is the subfolder named
 * after the media file when that folder exists, and otherwise the key message folder itself.
 * GetMediaType probes the candidates under that root through IFileSystemService in a fixed order,
 * and IsKeyMessageNotDownloaded reads an Invalid result as missing content. GetFirstValidPath
 * turns a candidate list into the first file that exists.
 */
using System;
using CommonServiceLocator;
using System.IO;
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Metadata;
using System.Linq;
using MelneDor.Common.Applications.Interfaces;

namespace ClmPlayer.Utils
{
    public class ClmUtils
    {
        /// <summary>
        /// Returns index.html first, then one name per supported HTML extension built from the
        /// media base name. For MediaFileName "intro.zip" and an extension "htm", the added name is
        /// "intro.htm". GetMediaType probes the entries in this list order.
        /// </summary>
        public static List<string> GetValidHtmlIndexFilenames(LogicalKeyMessage keyMsg)
        {
            List < string> validHtmlIndexFilenames = new List<string>() { "index.html" };
            foreach (string supportedHTMLFileExtension in ConstantsClm.SupportedHTMLFileExtensions)
            {
                validHtmlIndexFilenames.Add(string.Format("{0}.{1}", GetKeyMsgMediaFolderName(keyMsg), supportedHTMLFileExtension));
            }
            return validHtmlIndexFilenames;
        }

        /// <summary>
        /// Built the same way as GetValidImgFilenames: image.png, then the media base name with
        /// each supported picture extension.
        /// </summary>
        public static List<string> GetValidImageFilenames(LogicalKeyMessage keyMsg)
        {
            List < string> validHtmlIndexFilenames = new List<string>() { "image.png" };
            foreach (string supportedHTMLFileExtension in ConstantsClm.SupportedPictureFileExtensions)
            {
                validHtmlIndexFilenames.Add(string.Format("{0}.{1}", GetKeyMsgMediaFolderName(keyMsg), supportedHTMLFileExtension));
            }
            return validHtmlIndexFilenames;
        }

        /// <summary>
        /// pdf.pdf comes first, then the media base name with each supported PDF extension.
        /// </summary>
        public static List<string> GetValidPdfFilenames(LogicalKeyMessage keyMsg)
        {
            List < string> validPdfFilenames = new List<string>() { "pdf.pdf" };
            foreach (string supportedPDFFileExtension in ConstantsClm.SupportedPDFFileExtensions)
            {
                validPdfFilenames.Add(string.Format("{0}.{1}", GetKeyMsgMediaFolderName(keyMsg), supportedPDFFileExtension));
            }
            return validPdfFilenames;
        }

        public static List<string> GetValidImgFilenames(LogicalKeyMessage keyMsg)
        {
            List<string> validImgFilenames = new List<string>() { "image.png" };
            foreach (string supportedPictureFileExtension in ConstantsClm.SupportedPictureFileExtensions)
            {
                validImgFilenames.Add(string.Format("{0}.{1}", GetKeyMsgMediaFolderName(keyMsg), supportedPictureFileExtension));
            }
            return validImgFilenames;
        }

        /// <summary>
        /// video.mp4 comes first, then the media base name with each supported video extension.
        /// </summary>
        public static List<string> GetValidVideoFilenames(LogicalKeyMessage keyMsg)
        {
            List<string> validVideoFilenames = new List<string>() { "video.mp4" };
            foreach (string supportedVideoFileExtension in ConstantsClm.SupportedVideoFileExtensions)
            {
                validVideoFilenames.Add(string.Format("{0}.{1}", GetKeyMsgMediaFolderName(keyMsg), supportedVideoFileExtension));
            }
            return validVideoFilenames;
        }


        /// <summary>
        /// The order of the calls sets the order of the result: full.*, poster.*,
        /// &lt;base&gt;-full.*, &lt;base&gt;-thumb.*, then thumb.*. Each group runs through every
        /// supported picture extension. A caller that takes the first existing entry, as
        /// GetFirstValidPath does, therefore prefers a full image over a poster and takes a
        /// thumbnail last.
        /// </summary>
        public static List<string> GetValidPreviewImgFilenames(LogicalKeyMessage keyMsg)
        {
            List<string> validPreviewImgFilenames = new List<string>();

            GetValidPreviewImgFileNames(validPreviewImgFilenames, "full");
            GetValidPreviewImgFileNames(validPreviewImgFilenames, "poster");
            GetValidPreviewImgFileNames(validPreviewImgFilenames, keyMsg, true);
            GetValidPreviewImgFileNames(validPreviewImgFilenames, keyMsg, false);
            GetValidPreviewImgFileNames(validPreviewImgFilenames, "thumb");

            return validPreviewImgFilenames;
        }

        /// <summary>
        /// Adds &lt;base&gt;-full.&lt;ext&gt; or &lt;base&gt;-thumb.&lt;ext&gt; for each picture
        /// extension. For MediaFileName "intro.zip" and "png", that gives "intro-full.png" or
        /// "intro-thumb.png".
        /// </summary>
        private static void GetValidPreviewImgFileNames(List<string> validPreviewImgFilenames, LogicalKeyMessage keyMsg, bool isFullImage) 
        {
            string keyMsgRoot = GetKeyMessageMediaFileNameWithoutExtension(keyMsg);
            foreach (string supportedHTMLFileExtension in ConstantsClm.SupportedPictureFileExtensions)
            {
                validPreviewImgFilenames.Add(string.Format("{0}-{1}.{2}", keyMsgRoot, isFullImage ? "full" : "thumb", supportedHTMLFileExtension));
            }
        }

        /// <summary>
        /// Adds a fixed base name with each picture extension, so "poster" gives "poster.png" when
        /// png is in the list.
        /// </summary>
        private static void GetValidPreviewImgFileNames(List<string> validPreviewImgFilenames, string imgFileName)
        {
            foreach (string supportedHTMLFileExtension in ConstantsClm.SupportedPictureFileExtensions)
            {
                validPreviewImgFilenames.Add(string.Format("{0}.{1}", imgFileName, supportedHTMLFileExtension));
            }
        }


        /// <summary>
        /// Looks only at the names GetFiles returns for the root folder and returns true at the
        /// first one ending in a supported PowerPoint extension. The match uses string.EndsWith, so
        /// it is case-sensitive.
        /// </summary>
        public static bool isPptxKeyMsg(string keyMsgRoot, IFileSystemService fileSystemService)
        {
            string[] files = fileSystemService.GetFiles(keyMsgRoot);

            // A null or empty listing means there are no files, so the folder cannot hold a PPTX.
            if (files == null || files.Length == 0)
            {
                return false;
            }
            // Null or empty entries are skipped so EndsWith is never called on them.
            foreach (var file in files.Where(x => !string.IsNullOrEmpty(x)))
            {
                if (ConstantsClm.SupportedPowerPointFileExtensions.Any(x => file.EndsWith(x)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run in a fixed priority: HTML, then PDF, image, video, PPTX. A folder holding
        /// both an index.html and a PDF is reported as Html. Web is returned only when the caller
        /// allows it and nothing else matched; otherwise the result is Invalid.
        /// </summary>
        public static MediaType GetMediaType(LogicalKeyMessage keyMsg, IFileSystemService fileSystemService, bool supportWebsitePresentation = false)
        {
            List<string> validHtmlIndexFilenames = GetValidHtmlIndexFilenames(keyMsg);
            List<string> validPdfFilenames = GetValidPdfFilenames(keyMsg);
            List<string> validImgFilenames = GetValidImgFilenames(keyMsg);
            List<string> validVideoFilenames = GetValidVideoFilenames(keyMsg);

            // The root is resolved once and shared by every probe below. Each Exists call stops at
            // the first candidate that is present.
            string keyMsgRoot = GetKeyMsgMediaRootFolderPath(keyMsg, fileSystemService);

            if (validHtmlIndexFilenames.Exists(x => fileSystemService.FileExists(Path.Combine(keyMsgRoot, x))))
            {
                return MediaType.Html;
            }
            else if (validPdfFilenames.Exists(x => fileSystemService.FileExists(Path.Combine(keyMsgRoot, x))))
            {
                return MediaType.Pdf;
            }
            else if (validImgFilenames.Exists(x => fileSystemService.FileExists(Path.Combine(keyMsgRoot, x))))
            {
                return MediaType.Img;
            }
            else if (validVideoFilenames.Exists(x => fileSystemService.FileExists(Path.Combine(keyMsgRoot, x))))
            {
                return MediaType.Video;
            }
            else if (isPptxKeyMsg(keyMsgRoot, fileSystemService))
            {
                return MediaType.Pptx;
            }
            else if (supportWebsitePresentation)
            {
                return MediaType.Web;
            }
            return MediaType.Invalid;
        }


        /// <summary>
        /// Here "not downloaded" means no recognised content file is present. The website fallback
        /// is disabled so that a missing folder cannot report Web.
        /// </summary>
        public static bool IsKeyMessageNotDownloaded(LogicalKeyMessage keyMsg, IFileSystemService fileSystemService)
        {
            MediaType messageType = GetMediaType(keyMsg, fileSystemService, false);
            return messageType == MediaType.Invalid;
        }

        public static bool IsKeyMsgUsingStandardNamingConvention(LogicalKeyMessage keyMsg)
        {
            // Resolves IFileSystemService from the global ServiceLocator, so the locator must be
            // configured before this overload is called.
            return IsKeyMsgUsingStandardNamingConvention(keyMsg, ServiceLocator.Current.GetInstance<IFileSystemService>());
        }

        /// <summary>
        /// The standard convention means a subfolder named after the media file, without extension,
        /// exists inside the key message folder. For MediaFileName "intro.zip", that is &lt;key
        /// message folder&gt;\intro.
        /// </summary>
        public static bool IsKeyMsgUsingStandardNamingConvention(LogicalKeyMessage keyMsg, IFileSystemService fileSystemService)
        {
            return fileSystemService.FolderExists(Path.Combine(FilePathHelpers.GetKeyMsgFolderPath(keyMsg), GetKeyMsgMediaFolderName(keyMsg)));
        }

        public static string GetKeyMsgMediaFolderName(LogicalKeyMessage keyMsg)
        {
            return GetKeyMessageMediaFileNameWithoutExtension(keyMsg);
        }

        /// <summary>
        /// Path.GetFileNameWithoutExtension drops any directory part and only the last extension,
        /// so "deck.v2.zip" becomes "deck.v2".
        /// </summary>
        public static string GetKeyMessageMediaFileNameWithoutExtension(LogicalKeyMessage keyMsg)
        {
            return Path.GetFileNameWithoutExtension(keyMsg.MediaFileName);
        }

        public static string GetStandardNamingConventionRootFolder(LogicalKeyMessage keyMsg)
        {
            return Path.Combine(FilePathHelpers.GetKeyMsgFolderPath(keyMsg), GetKeyMsgMediaFolderName(keyMsg));
        }

        public static string GetAlternateNamingConventionRootFolder(LogicalKeyMessage keyMsg)
        {
            return FilePathHelpers.GetKeyMsgFolderPath(keyMsg);
        }

        public static string GetKeyMsgMediaRootFolderPath(LogicalKeyMessage keyMsg)
        {
            return GetKeyMsgMediaRootFolderPath(keyMsg, ServiceLocator.Current.GetInstance<IFileSystemService>());

        }

        /// <summary>
        /// Checks the disk on every call. When the standard subfolder is missing, the key message
        /// folder itself is treated as the media root.
        /// </summary>
        public static string GetKeyMsgMediaRootFolderPath(LogicalKeyMessage keyMsg, IFileSystemService fileSystemService)
        {
            if (IsKeyMsgUsingStandardNamingConvention(keyMsg, fileSystemService))
            {
                return GetStandardNamingConventionRootFolder(keyMsg);
            }
            else
            {
                return GetAlternateNamingConventionRootFolder(keyMsg);
            }
        }

        /// <summary>
        /// Tries each relative name in list order under the media root and returns the first
        /// combined path that exists, or an empty string when none does. The existence check calls
        /// File.Exists directly, while the root is resolved through the ServiceLocator overload.
        /// </summary>
        public static string GetFirstValidPath(LogicalKeyMessage keyMessage, List<string> potentialPathes)
        {
            string validPath = string.Empty;
            var keyMessageRoot = GetKeyMsgMediaRootFolderPath(keyMessage);
            foreach (var thumbnailFilename in potentialPathes)
            {
                if (File.Exists(Path.Combine(keyMessageRoot, thumbnailFilename)))
                {
                    validPath = Path.Combine(keyMessageRoot, thumbnailFilename);
                    break;
                }
            }
            return validPath;
        }
    }
}
