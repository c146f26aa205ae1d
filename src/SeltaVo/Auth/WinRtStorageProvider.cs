/*
 * Implements file storage with System.IO paths, writing through a WinRT DataWriter over a
 * FileStream. Missing inputs are answered quietly: reads of absent files return empty text, saves
 * into absent folders return false, and listings of absent folders return an empty list. Listing
 * and moving log errors through the injected logger and carry on, while reading, saving and
 * renaming let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using SeltaVo.Service;
using SeltaVo.Utils;

namespace SeltaVo.Auth
{
    public class WinRtStorageProvider : IStorageProviderEx
    {
        private readonly IAuthLogger _logger;

        public WinRtStorageProvider(IAuthLogger logger)
        {
            // A logger is required because the listing and move paths report every failure through
            // it.
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            _logger = logger;
        }

        public async Task<string> ReadFile(string fileName, string directory)
        {
            var fullPath = Path.Combine(directory, fileName);

            // An absent file and an empty file both yield an empty string.
            if (!File.Exists(fullPath))
                return string.Empty;

            await using (FileStream fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fileStream))
                {
                    return await sr.ReadToEndAsync();
                }
            }
        }

        public async Task<bool> SaveFile(string fileName, string directory, string content)
        {
            if (!Directory.Exists(directory))
                return false;

            var fullPath = Path.Combine(directory, fileName);

            // FileMode.Create truncates an existing file, so the new content replaces it entirely.
            using (FileStream fileStream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var outputStream = fileStream.AsOutputStream())
                using (DataWriter writer = new DataWriter(outputStream))
                {
                    writer.WriteString(content);
                    // StoreAsync commits the writer's buffered bytes to the stream, and only then
                    // is the stream flushed.
                    await writer.StoreAsync();
                    await outputStream.FlushAsync();
                }
            }
            return true;
        }

        public void RenameFolder(string newName, string directory) 
        {
            var dirinfo = new DirectoryInfo(directory);
            // The new folder sits beside the old one under the same parent: C:\data\old with
            // newName "new" becomes C:\data\new.
            Directory.Move(directory, System.IO.Path.Combine(dirinfo.Parent.FullName, newName));
        }

        public List<string> GetFilesInFolder(string folderPath, string options)
        {
            List<string> filesInFolder = new List<string>();
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    return filesInFolder;
                }

                var resultFolder = new DirectoryInfo(folderPath);
                // options is a search pattern applied to the top folder only, such as "*.log", and
                // full paths are returned.
                filesInFolder.AddRange(resultFolder.GetFiles(options).Select(x => x.FullName));

                return filesInFolder;
            }
            catch (Exception ex)
            {
                _logger.WriteException(nameof(GetFilesInFolder), ex);
                return (filesInFolder);
            }
        }

        public void MoveFiles(IEnumerable<string> storageFiles, string destinationMainFolder, string subFolderName)
        {
            try
            {
                // If the destination can't be created this is null, and each move then fails and
                // is logged on its own.
                var destFolder = CreateFolderIfNotExist(destinationMainFolder, subFolderName);

                foreach (var file in storageFiles)
                {
                    MoveFileToFolder(file, destFolder);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteException(nameof(MoveFiles), ex);
            }
        }

        #region Private Methods

        private DirectoryInfo CreateFolderIfNotExist(string folder, string subfolderName)
        {
            try
            {
                return DirectoryHelpers.CreateDirectory(folder, subfolderName);
            }
            catch (Exception ex)
            {
                _logger.WriteException($"{nameof(DirectoryHelpers.CreateDirectory)} {subfolderName}", ex);
                return null;
            }
        }


        private void MoveFileToFolder(string storageFile, DirectoryInfo destinationFolder)
        {
            try
            {
                // Files already gone are skipped without logging.
                if (!File.Exists(storageFile))
                    return;

                var fileInfo = new FileInfo(storageFile);
                // The file keeps its name; a same-named file at the destination makes MoveTo
                // throw, which is logged while the remaining files still move.
                fileInfo.MoveTo(System.IO.Path.Combine(destinationFolder.FullName, fileInfo.Name));
            }
            catch (Exception ex)
            {
                _logger.WriteException($"{nameof(MoveFileToFolder)} {Path.GetFileName(storageFile)}", ex);
            }
        }
        #endregion

    }
}
