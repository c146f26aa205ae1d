#region ReSharper Settings
// ReSharper disable RedundantUsingDirective
// ReSharper disable UnusedMember.Global
// ReSharper disable ArrangeRedundantParentheses
#endregion ReSharper Settings

using CommonServiceLocator;
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.HostApp.Utils;
using SeltaVo.Settings;
using MelneDor.HostApp.Applications.ViewModels.Sync;

namespace MelneDor.HostApp.Applications.Services
{
    /// <summary>
    /// Class KeyMessageDownloadStatusManager:
    ///     IKeyMessageDownloadStatusManager
    /// </summary>
    public class KeyMessageDownloadStatusManager : IKeyMessageDownloadStatusManager
    {
        private IFileSystemService _fileSystemService;
        private IMultiProductFileHelper _multiProductFileHelper;
        /// <summary>
        /// Caches, per key message id, that a media file structure was found valid; only true is
        /// ever stored, so a missing or invalid structure is checked again on every call until it
        /// passes or the entry is removed.
        /// </summary>
        private Dictionary<string, bool> _keyMsgsFileStructureStatus = new();
        /// <summary>
        /// Guards the cache; IsKeyMessageFilestructureValid holds it for the whole file-system
        /// check, so concurrent checks run one after another.
        /// </summary>
        private object _cacheLock = new();


        private enum downloadStatus
        {
            notDownloaded,
            downloaded
        }
        public KeyMessageDownloadStatusManager(IFileSystemService fileSystemService, IMultiProductFileHelper multiProductFileHelper) 
        {
            _fileSystemService = fileSystemService;
            _multiProductFileHelper = multiProductFileHelper;
        }

        /// <summary>
        /// Determines whether the keymessage available
        /// </summary>
        /// <param name="keyMsg">The keymessage</param>
        /// <returns>true if downloaded</returns>
        public bool IsKeyMessageDownloaded(LogicalKeyMessage keyMsg, string keyMsgCrcPath)
        {
            if (keyMsg == null)
                return false;

            // A true flag on the key message is sticky, so that object is never checked on disk
            // again; a false flag leads to a fresh FileExists on each call.
            if (keyMsg.IsKeyMessageDownloaded)
                return true;

            // Only the presence of the file at keyMsgCrcPath decides the result, and the outcome
            // is written back onto the key message.
            keyMsg.IsKeyMessageDownloaded = _fileSystemService.FileExists(keyMsgCrcPath);

            return keyMsg.IsKeyMessageDownloaded;
        }

        /// <summary>
        /// Checks if key message file structure is valid
        /// </summary>  
        /// <param name="keyMsg">Key message to check</param>
        /// <returns>true if key message media file structure is valid</returns>
        public bool IsKeyMessageFilestructureValid(LogicalKeyMessage keyMsg)
        {
            if (keyMsg == null)
                return false;
            var mediaTypeUtils = ServiceLocator.Current.GetInstance<IMediaTypeUtils>();
            // Resolved outside the lock; it is used only to build the media subfolder path for the
            // second stage.
            string currentMediaFolderName = mediaTypeUtils.GetKeyMessageMediaFolderName(keyMsg);
            lock (_cacheLock)
            {
                // A cache miss runs two stages: first the key message folder itself is matched
                // against a fixed list of four names, then, if nothing matches, the media-named
                // subfolder is matched against names built from that folder name.
                if (!_keyMsgsFileStructureStatus.ContainsKey(keyMsg.KeyMessageId))
                {
                    string kmFolderPath = GetKeyMessageFolderPath(keyMsg);
                    string kmMediaPath = _fileSystemService.BuildPath(kmFolderPath, currentMediaFolderName);
                    // A missing key message folder returns false without caching; the media
                    // subfolder sits under it, so the second stage could not pass either.
                    if (!_fileSystemService.FolderExists(kmFolderPath)) { return false;}
                    var filesInFolder = _fileSystemService.GetFolderContents(kmFolderPath);
                    var validMediaFileNamesStandardFileStructure = getValidMediaFileNames(keyMsg, true);
                    // Listed names are lower-cased before matching, so a file named "Index.HTML"
                    // matches "index.html".
                    if (filesInFolder == null || filesInFolder.Count() == 0 ||
                        !filesInFolder.Any(x => validMediaFileNamesStandardFileStructure.Contains(x.Name.ToLower())))
                    {
                        if (!_fileSystemService.FolderExists(kmMediaPath))
                        {
                            return false;
                        }
                        // Second stage: the listing is replaced by the contents of the media
                        // subfolder and matched against the extension-based names.
                        filesInFolder = _fileSystemService.GetFolderContents(kmMediaPath);
                        var validMediaFileNamesAlternativeFileStructure = getValidMediaFileNames(keyMsg, false);
                        if (filesInFolder == null || filesInFolder.Count() == 0 ||
                        !filesInFolder.Any(x => validMediaFileNamesAlternativeFileStructure.Contains(x.Name.ToLower())))
                            return false;
                    }
                    // Reached only when one of the stages matched; Add cannot collide because the
                    // key was checked under the same lock.
                    _keyMsgsFileStructureStatus.Add(keyMsg.KeyMessageId, true);
                }
                // Only true entries are ever stored, so this returns true.
                return _keyMsgsFileStructureStatus[keyMsg.KeyMessageId];
            }
        }

        /// <summary>
        /// Gets the valid media file names for the given key message.
        /// </summary>
        /// <param name="keymsg">The key message</param>
        /// <returns>The valid file names</returns>
        private List<string> getValidMediaFileNames(LogicalKeyMessage keymsg, bool useAlternativeFileStructure)
        {
            if (useAlternativeFileStructure)
            {
                // True yields the fixed names, already lower-case, used for the first-stage check
                // of the key message folder itself.
                return new List<string>(4) { "pdf.pdf", "index.html", "video.mp4", "image.png" };
            }

            List<string> validMediaFileNames = new();

            // Without a MediaFileName, or when the media folder name is empty, the list stays
            // empty and the second stage cannot match.
            if (keymsg != null && !string.IsNullOrEmpty(keymsg.MediaFileName))
            {
                var mediaTypeUtils = ServiceLocator.Current.GetInstance<IMediaTypeUtils>();
                string mediaFolderName = mediaTypeUtils.GetKeyMessageMediaFolderName(keymsg);

                // Add supported extensions
                if (!string.IsNullOrEmpty(mediaFolderName))
                {
                    var extensions = MelneDor.Common.Applications.Metadata.ConstantsClm.SupportedHTMLFileExtensions
                        .Concat(MelneDor.Common.Applications.Metadata.ConstantsClm.SupportedVideoFileExtensions)
                        .Concat(MelneDor.Common.Applications.Metadata.ConstantsClm.SupportedPictureFileExtensions)
                        .Concat(MelneDor.Common.Applications.Metadata.ConstantsClm.SupportedPDFFileExtensions);

                    // For example, a media folder name "Intro" and an extension "mp4" give
                    // "intro.mp4"; lower-casing keeps this in step with the lower-cased folder
                    // listing.
                    validMediaFileNames.AddRange(
                    extensions
                    .Select(extension => $"{mediaFolderName}.{extension}".ToLower()));
                }
            }

            return validMediaFileNames;
        }
        
        /// <summary>
        /// Removes key msg given the key message ID
        /// </summary>
        /// <param name="keyMsgId">The key message ID</param>
        public void RemoveKeyMsgFromCache(string keyMsgId)
        {
            // Null or empty ids are ignored rather than passed to the dictionary.
            if (string.IsNullOrEmpty(keyMsgId))
            {
                return;
            }

            lock (_cacheLock)
            {
                _keyMsgsFileStructureStatus?.Remove(keyMsgId);
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public void ClearCache()
        {
            lock (_cacheLock)
            {
                _keyMsgsFileStructureStatus?.Clear();
            }

        }

        /// <summary>
        /// Core logic for finding key message folder on the local file system
        /// </summary>
        /// <param name="keyMsg">The key message</param>
        /// <returns>The string</returns>
        public string GetKeyMessageFolderPath(LogicalKeyMessage keyMsg)
        {
            if (keyMsg == null)
            {
                // A null key message yields an empty string rather than null.
                return "";
            }

            // The shared path is tried first; if it is blank or whitespace, the path falls back to
            // MediaFolder joined with the folder name the helper picks from the same three values.
            var path = _multiProductFileHelper.GetKMSharedPath(keyMsg.KeyMessageId, keyMsg.CdnPath, keyMsg.MediaFileCrc);
            if (string.IsNullOrWhiteSpace(path))
            {
                path = _fileSystemService.BuildPath(_fileSystemService.MediaFolder, _multiProductFileHelper.GetKMSharedOrLegacyFolderName(keyMsg.KeyMessageId, keyMsg.CdnPath, keyMsg.MediaFileCrc));
            }

            return path;
        }
    }
}
