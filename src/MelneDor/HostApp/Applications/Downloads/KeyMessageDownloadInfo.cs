/*
 * Holds one key message's identity, where its content lives on disk, and the mutable download
 * state the executors carry between queues. The folder path and Hash are fixed at construction
 * from the key message id, CDN path and CRC. IsDownloaded treats the folder as complete once its
 * crc.txt marker exists.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.ViewModels.Sync;

namespace MelneDor.HostApp.Applications.Downloads
{
    public class KeyMessageDownloadInfo
    {
        public KeyMessageDownloadInfo(string presentationId, LogicalKeyMessage keyMessage)
        {
            KeyMessageId = keyMessage.KeyMessageId;
            PresentationId = presentationId;
            CDN_Path = keyMessage.CdnPath;
            Media_File_Name = keyMessage.MediaFileName;
            Media_File_CRC = keyMessage.MediaFileCrc;
            vault_guid__v = keyMessage.VaultGuid;
            HasFatalError = false;

            var multiProductFileHelper = ServiceLocator.Current.GetInstance<IMultiProductFileHelper>();
            var fileService = ServiceLocator.Current.GetInstance<IFileSystemService>();
            // The shared folder path is preferred; when it is blank, the path falls back to a
            // subfolder of the media folder whose name comes from the helper.
            string folderPath = multiProductFileHelper.GetKMSharedPath(KeyMessageId, CDN_Path, Media_File_CRC);
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                folderPath = fileService.BuildPath(new[] { fileService.MediaFolder, multiProductFileHelper.GetKMSharedOrLegacyFolderName(KeyMessageId, CDN_Path, Media_File_CRC) });
            }
            FolderPath = folderPath;
            // Items with equal Hash share content, and DownloadExecutor downloads it only once for
            // all of them.
            Hash = KeyMessageFolderNaming.GetHashKey(KeyMessageId, CDN_Path, Media_File_CRC);
        }

        public string KeyMessageId { get; }
        public string PresentationId { get; }
        public string CDN_Path { get; }
        public string Media_File_Name { get; }
        public string Media_File_CRC { get; }
        public string FolderPath { get; }
        public string Cdn_Auth_Key { get; set; }
        public string vault_guid__v { get; set; }
        public ErrorState ErrorState { get; set; }
        public bool HasFatalError { get; set; }
        public string ErrorMessage { get; set; }
        public int DownloadRetries { get; set; }
        public int HttpErrorCode { get; set; }
        public string downloadUrl { get; set; }

        public bool IsDownloaded()
        {
            var fs = ServiceLocator.Current.GetInstance<IFileSystemService>();
            // Checked against the file system on every call, so an item can become downloaded
            // while queued when another item with the same folder finishes.
            return fs.FileExists(fs.BuildPath(new[] { FolderPath, "crc.txt" }));
        }

        public string Hash { get; }
    }
}
