/*
 * Puts file and folder operations behind one interface: path building, existence checks, folder
 * creation, zip extraction, text read and write, deletion, copying and moving. It also covers user
 * and session folder naming, log compression and bitmap loading. Most mutating methods return a
 * bool, which callers should check.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System.Diagnostics.CodeAnalysis;
using System.IO;
using Microsoft.UI.Xaml.Media.Imaging;
using SharpCompress.Archives.Zip;
using Tortenex.CrmDesktop.Common.Models.Services;

[SuppressMessage("Major Code Smell", "S1133:Deprecated code should be removed", Justification = "Remaining deprecated code needs to be cleaned")]
[SuppressMessage("ReSharper", "IdentifierTypo", Justification = "Remaining references to VTrans need to be cleaned")]
public interface IFileSystemService
{
    string AppRootFolder { get; }
    string MediaFolder { get; }
    string MultiProductKMFolder { get; }

    string BuildPath(string[] pathItems);

    /// <summary>
    /// The second BuildPath overload takes one required item plus params items, so at least one
    /// segment is always passed; the first overload takes a plain array.
    /// </summary>
    string BuildPath(string pathItem, params string[] pathItems);

    bool FileExists(string path);

    bool FolderExists(string path);

    IDirectoryInfo CreateFolder(string path);

    /// <summary>
    /// overwriteMode defaults to ZipOverwrite.Always for whole-archive extraction, while
    /// ExtractToFile requires it explicitly.
    /// </summary>
    bool ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, ZipOverwrite overwriteMode = ZipOverwrite.Always);

    bool ExtractToFile(ZipArchiveEntry file, string destinationPath, ZipOverwrite overwriteMode);

    bool WriteToFile(string path, string fileContents);

    string ReadFileContents(string path);

    bool DeleteFile(string path);

    /// <summary>
    /// Returns System.IO.FileInfo, not the IFileInfo abstraction that GetFileInfo returns.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
    FileInfo[] GetFolderContents(string path);

    IDirectoryInfo[] GetSubFolders(string path);

    bool InitFolderStructure(string dbFolderPath);

    IFileInfo GetFileInfo(string localPath);

    /// <summary>
    /// userName and vaultId default to empty strings.
    /// </summary>
    string GetUserRootFolderPath(string userName = "", string vaultId = "");

    /// <summary>
    /// Takes no arguments, while ComposeSessionRootFolderName takes the user name and vault ID
    /// explicitly.
    /// </summary>
    string GetSessionRootFolderName();

    string ComposeSessionRootFolderName(string userName, string vaultId);

    string GetFeatureFlagsFolderPath();

    /// <summary>
    /// includeArchive defaults to true, and the result comes back as a byte array.
    /// </summary>
    byte[] GetCompressedLogs(bool includeArchive = true);

    bool DeleteDirectory(string directoryPath, bool recursive);

    bool ClearDirectory(string directoryPath);

    bool ClearDirectoryExcept(string directoryPath, string except);

    string[] GetFiles(string path);

    BitmapImage GetBitmapImageFromFile(string filepath, int decodeHeight, bool isDecodeHeight);

    Uri UriFromPath(string path);

    [SuppressMessage("Major Code Smell", "SYSLIB1054", Justification = "Cannot use LibraryImport until .NET7")]
    [SuppressMessage("Design", "CA1060: Move pinvoke to native methods class", Justification = "Not suitable in this case")]
    string ToShortPath_8point3_Name(string longName);

    bool IsLongPath(string path);

    /// <summary>
    /// Move and Copy take the source directory name first, then the destination.
    /// </summary>
    bool Move(string sourceDirName, string destDirName);

    bool Copy(string sourceDirName, string destDirName);
}
