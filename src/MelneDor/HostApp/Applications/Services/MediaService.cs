#region ReSharper Settings
// ReSharper disable RedundantUsingDirective
// ReSharper disable UnusedMember.Global
// ReSharper disable ArrangeRedundantParentheses
#endregion ReSharper Settings

using CommonServiceLocator;
using System;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using MelneDor.HostApp.Utils;
using SeltaVo.Settings;
using SeltaVo.Repository;
using SeltaVo.Model;
using SeltaVo.Service;

namespace MelneDor.HostApp.Applications.Services
{
    /// <summary>
    /// Resolves where a key message's media files live, supporting both the subfolder layout and
    /// the flat layout.
    /// </summary>
    public class MediaService : IMediaService
    {
        private IFileSystemService _fileSystemService;

        public MediaService(IFileSystemService fileSystemService)
        {
            _fileSystemService = fileSystemService;
        }

        /// <summary>
        /// Gets the folder path containing the media for the selected keymessage 
        /// with standard or alternative file naming/struture used on backward compatibility.
        /// </summary>
        /// <param name="keyMsg">selected keymessage</param>
        /// <returns>folder path of the standard or alternative structure</returns>
        public string GetKeyMsgMediaRootFolderPath(LogicalKeyMessage keyMsg)
        {
            // The standard layout is chosen only if its subfolder exists on disk. Otherwise the
            // key message folder itself is used, even if that folder is also absent.
            if(IsKeyMsgUsingStandardNamingConvention(keyMsg))
            {
                return GetStandardNamingConventionRootFolder(keyMsg);
            }
            else
            {
                return GetAlternateNamingConventionRootFolder(keyMsg);
            }
        }

        public bool IsKeyMsgUsingStandardNamingConvention(LogicalKeyMessage keyMsg)
        {
            string mediaFolderName = GetKeyMsgMediaFolderName(keyMsg);
            // With no derivable folder name there is nothing to probe, so the flat layout is
            // assumed.
            if(string.IsNullOrEmpty(mediaFolderName))
            {
                return false;
            }
            else
            {
                return _fileSystemService.FolderExists(_fileSystemService.BuildPath(GetKeyMsgFolderPath(keyMsg), mediaFolderName));
            }
        }
        
        /// <summary>
        /// Builds the path without checking that it exists. Call it only after
        /// IsKeyMsgUsingStandardNamingConvention, or accept a path that may be missing.
        /// </summary>
        public string GetStandardNamingConventionRootFolder(LogicalKeyMessage keyMsg)
        {
            return  _fileSystemService.BuildPath(GetKeyMsgFolderPath(keyMsg), GetKeyMsgMediaFolderName(keyMsg));
        }

        public string GetAlternateNamingConventionRootFolder(LogicalKeyMessage keyMsg)
        {
            return GetKeyMsgFolderPath(keyMsg);
        }
        
        /// <summary>
        /// For Desktop
        /// Gets the key msg media folder name.
        /// The key message media folder name is extracted from the key message metadata by removing the file extension from the media file name.
        /// </summary>
        /// <param name="keyMsg">The key msg.</param>
        /// <returns>System.String.</returns>
        public string GetKeyMsgMediaFolderName(LogicalKeyMessage keyMsg)
        {
            // Strips a fixed 4 characters: "deck.zip" becomes "deck". A name that is 4 characters
            // or shorter yields an empty string, and a different extension length is cut
            // incorrectly.
            var keyMessage = keyMsg;
            if (keyMessage != null && !string.IsNullOrEmpty(keyMessage.MediaFileName) &&
                keyMessage.MediaFileName.Length > 4) // Assumes the file name is always xxx.zip.
            {
                return keyMessage.MediaFileName.Substring(0, keyMessage.MediaFileName.Length - 4);
            }
            return string.Empty;
        }
        
        public string GetKeyMsgFolderPath(LogicalKeyMessage keyMsg)
        {
            // Resolved on every call so the path logic stays in one place in the download status
            // manager.
            return ServiceLocator.Current.GetInstance<IKeyMessageDownloadStatusManager>().GetKeyMessageFolderPath(keyMsg);
        }


    }
}
