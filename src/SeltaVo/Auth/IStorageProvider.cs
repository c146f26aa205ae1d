/*
 * File access by file name plus directory path: save text, read text, and rename a folder; the
 * extended contract adds listing a folder's files and moving a set of files into a named
 * subfolder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.Auth
{
    public interface IStorageProvider
    {
        Task<bool> SaveFile(string fileName, string directory, string content);
        Task<string> ReadFile(string fileName, string directory);
        void RenameFolder(string newName, string directory);
    }

    public interface IStorageProviderEx : IStorageProvider
    {
        List<string> GetFilesInFolder(string folderPath, string searchOptions);
        void MoveFiles(IEnumerable<string> storageFiles, string destinationMainFolder, string subFolderName);
    }
}
