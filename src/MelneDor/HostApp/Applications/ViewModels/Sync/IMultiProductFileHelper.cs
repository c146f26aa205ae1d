using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace MelneDor.HostApp.Applications.ViewModels.Sync
{
    /// <summary>
    /// Represents DatabaseService Key Message data
    /// </summary>
    public struct KeyMessageFolderInfo
    {
        /// <summary>
        /// id of Logical Key Message
        /// </summary>
        public string _id;

        /// <summary>
        /// GroupHash. This values is matched with FileHelper._groupHashToFolder
        /// </summary>
        public string _groupHash;

        /// <summary>
        /// Path of media on CDN
        /// </summary>
        public string _cdnPath;

        /// <summary>
        /// CRC of media
        /// </summary>
        public string _crc;

        /// <summary>
        /// Corresponding MD5/Folder on local disk
        /// </summary>
        public string _folder;
    }

    /// <summary>
    /// Maps key messages to local media folders, identified by the id, CDN path and CRC triple.
    /// </summary>
    public interface IMultiProductFileHelper
    {
        /// <summary>
        /// Creates a new KM folder on the device.
        /// </summary>
        /// <returns>The directory info of the newly created folder.</returns>
        IDirectoryInfo CreateKMFolder(string kmId, string kmCDNPath, string kmCRC);

        /// <summary>
        /// Returns the folder path for shared resources between different products.
        /// </summary>
        string GetKMSharedPath(string kmId, string kmCDNPath, string kmCRC);

        /// <summary>
        /// Gets the FolderName for a KM BEING NEW SHARED DIR
        /// </summary>
        string GetKMSharedOrLegacyFolderName(string kmId, string kmCDNPath, string kmCRC);

        /// <summary>
        /// Returns a dictionary containing all km folders quickly without matching existing folders to database.
        /// </summary>
        /// <returns>A dictionary with key-value pairs representing all km folders.</returns>
        Dictionary<string, string> GetAllKMFoldersQuick();

        /// <summary>
        /// Takes the same id, CDN path and CRC triple that was used to create the folder.
        /// </summary>
        void RemoveMediaFolder(string kmId, string kmCDNPath, string kmCRC);
        /// <summary>
        /// Will Convert/Migrate all km md5-based folders to new km folders flow.
        /// </summary>
        void ConvertDbBasedFolders(List<KeyMessageFolderInfo> listMediaFolderInfo
            , System.Action<bool, string> UpdateStatus);

        /// <summary>
        /// Clears cached folder lookups so a later login does not reuse them.
        /// </summary>
        void ClearCacheOnLogout();
    }
}
