/*
 * Rewrites URLs that point into the current key message's shared folder so that they point at the
 * folder of a separate shared-resource key message instead. IsSharedUrl builds candidate
 * shared-folder prefixes from the current key message's folder names and reports the one found in
 * the URL. getResourcePath then replaces that prefix with the shared key message's folder. The
 * rewrite happens only when both key messages are set and the current one names a shared resource;
 * otherwise URLs come back unchanged.
 */
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using System.IO;

namespace ClmPlayer.Utils
{
    public class SharedResourcesHelper
    {
        public static readonly string SHARED_FOLDER_NAME = "shared";

        LogicalKeyMessage _keyMessage;
        LogicalKeyMessage _sharedResourceKeyMessage;

        public LogicalKeyMessage KeyMessage
        {
            get { return _keyMessage; }
        }

        private string _alternateNamingConventionPattern
        {
            get
            {
               // Each slash is preceded by a backslash; with KeyMessageId 42 the text is
               // Media\/42\/shared\/.
               return $"Media\\/{_keyMessage.KeyMessageId}\\/{SHARED_FOLDER_NAME}\\/";
            }
        }

        private string _standardNamingConventionPattern
        {
            get
            {
                return $"Media\\/{_keyMessage.KeyMessageId}\\/{_mediaFolderName}\\/{SHARED_FOLDER_NAME}\\/";
            }
        }

        private string _upLevelPattern
        {
            get
            {
                return $"Media\\/{SHARED_FOLDER_NAME}\\/";
            }
        }

        private string _mediaFolderName
        {
            get
            {
                return ClmUtils.GetKeyMsgMediaFolderName(_keyMessage);
            }
        }


        public SharedResourcesHelper(LogicalKeyMessage keyMessage, LogicalKeyMessage sharedResourceKeyMessage)
        {
            _keyMessage = keyMessage;
            _sharedResourceKeyMessage = sharedResourceKeyMessage;
        }

        public bool IsSharedResourcesEnabled()
        {
            return  _keyMessage != null &&
                    _sharedResourceKeyMessage != null &&
                    !string.IsNullOrEmpty(_keyMessage.SharedResource);
        }

        public string GetSharedResourceUrl(string url)
        {
            // The naming convention comes from the shared key message, not the current one,
            // because that message decides the folder layout of the replacement path.
            return GetSharedResourceUrl(url, ClmUtils.IsKeyMsgUsingStandardNamingConvention(_sharedResourceKeyMessage));
        }

        public string GetSharedResourceUrl(string url,
                                           bool isSharedResourceUsingStandardNamingConvention,
                                           IMultiProductFileHelper multiProductFileHelper = null)
        {
            multiProductFileHelper ??= ServiceLocator.Current.GetInstance<IMultiProductFileHelper>();
            return getResourcePath(url, isSharedResourceUsingStandardNamingConvention, multiProductFileHelper);
        }

        public bool IsSharedResourcesUrl(string url, IMultiProductFileHelper multiProductFileHelper = null)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // Unlike getResourcePath, this needs only a media folder name and does not require
            // IsSharedResourcesEnabled.
            if (string.IsNullOrEmpty(_mediaFolderName))
                return false;

            multiProductFileHelper ??= ServiceLocator.Current.GetInstance<IMultiProductFileHelper>();
            return IsSharedUrl(url, multiProductFileHelper, out string sharedPath);
        }

        string getResourcePath(string path,
                               bool isSharedKMStandardNaming,
                               IMultiProductFileHelper multiProductFileHelper = null)
        {
            if (IsSharedResourcesEnabled())
            {
                multiProductFileHelper ??= ServiceLocator.Current.GetInstance<IMultiProductFileHelper>();

                var isSharedUrl = IsSharedUrl(path, multiProductFileHelper, out string sharedPath);

                if (isSharedUrl)
                {
                    // The replacement is built from the inside out: the shared key message's
                    // folder, then its media folder under standard naming, then the multi-product
                    // folder in front when a shared path exists for it, and finally the media root
                    // folder in front.
                    string sharedResourceFolder = multiProductFileHelper.GetKMSharedOrLegacyFolderName(_sharedResourceKeyMessage.KeyMessageId,
                                                                                                       _sharedResourceKeyMessage.CdnPath,
                                                                                                       _sharedResourceKeyMessage.MediaFileCrc);

                    if (isSharedKMStandardNaming)
                    {
                        sharedResourceFolder = PathCombine(sharedResourceFolder, ClmUtils.GetKeyMsgMediaFolderName(_sharedResourceKeyMessage));
                    }

                    if (!string.IsNullOrWhiteSpace(multiProductFileHelper.GetKMSharedPath(_sharedResourceKeyMessage.KeyMessageId,
                                                                          _sharedResourceKeyMessage.CdnPath,
                                                                          _sharedResourceKeyMessage.MediaFileCrc)))
                    {
                        sharedResourceFolder = PathCombine(FileSystemService.MultiProductKMFolderName, sharedResourceFolder);
                    }
                    
                    sharedResourceFolder = PathCombine(FileSystemService.MediaFolderName, sharedResourceFolder);
                    
                    // Replaces every occurrence of the matched prefix, and the shared segment
                    // itself disappears. With current folder A, shared folder B, legacy naming and
                    // no multi-product path, a URL ending in MediaFolderName/A/shared/img.png ends
                    // in MediaFolderName/B/img.png.
                    path = path.Replace(sharedPath, sharedResourceFolder);
                }
            }
            return path;
        }

        bool IsSharedUrl(string url, IMultiProductFileHelper multiProductFileHelper, out string sharedPath)
        {
            // Standard naming is tried first, and legacy naming only if that fails; sharedPath
            // holds the prefix from whichever attempt ran last, matched or not.
            bool isSharedUrl = IsSharedUrl(url, true, multiProductFileHelper, out sharedPath);
            if (!isSharedUrl)
            {
                isSharedUrl = IsSharedUrl(url, false, multiProductFileHelper, out sharedPath);
            }

            return isSharedUrl;
        }

        bool IsSharedUrl(string path, bool isKMStandardNaming, IMultiProductFileHelper multiProductFileHelper, out string sharedPath)
        {
            string kmMediaNamingFolder = string.Empty;
            if (isKMStandardNaming)
            {
                kmMediaNamingFolder = multiProductFileHelper.GetKMSharedOrLegacyFolderName(KeyMessage.KeyMessageId, KeyMessage.CdnPath, KeyMessage.MediaFileCrc);
            }

            var tempFolder = FileSystemService.MediaFolderName;
            if (!string.IsNullOrWhiteSpace(multiProductFileHelper.GetKMSharedPath(KeyMessage.KeyMessageId,
                                                          KeyMessage.CdnPath,
                                                          KeyMessage.MediaFileCrc)))
            {
                tempFolder = PathCombine(tempFolder, FileSystemService.MultiProductKMFolderName);
            }

            // Path.Combine skips empty parts. Under legacy naming the first candidate is therefore
            // MediaFolderName/shared, and under standard naming it is MediaFolderName/F/shared,
            // where F is the key message folder. A multi-product key message gets
            // MultiProductKMFolderName after the media root.
            sharedPath = PathCombine(tempFolder, kmMediaNamingFolder, SHARED_FOLDER_NAME);
           
            if(path.IndexOf(sharedPath) < 0)
            {
                // try to reverse the media naming convention and search for shared path
                string kmStandardNamingFolder = isKMStandardNaming ? _mediaFolderName : string.Empty;
                // The fallback always includes F. Under standard naming it adds the media folder
                // M, giving MediaFolderName/F/M/shared; under legacy naming it gives
                // MediaFolderName/F/shared.
                sharedPath = PathCombine(tempFolder, multiProductFileHelper.GetKMSharedOrLegacyFolderName(KeyMessage.KeyMessageId, KeyMessage.CdnPath, KeyMessage.MediaFileCrc), kmStandardNamingFolder, SHARED_FOLDER_NAME);
            }

            // A match anywhere in the path counts, not only at its start.
            return path.IndexOf(sharedPath) >= 0;
        }

        /// <summary>
        /// Concat folder names using forward slash as separator.
        /// </summary>
        /// <param name="folders">Folder names to concat.</param>
        /// <returns></returns>
        public static string PathCombine(params string[] folders)
        {
            // Path.Combine joins the parts with backslashes on Windows, and then every backslash,
            // including any already in the inputs, becomes a forward slash; for example, a, b and
            // shared give a/b/shared.
            return Path.Combine(folders).Replace("\\", "/");
        }
    }
}
