/*
 * Wraps file and folder operations behind IFileSystemService, sending most paths through
 * EnsureLongPath so Windows calls receive the \\?\ extended-length form with ".." segments already
 * collapsed by NormalizePath. RemoveLongPath reverses that form where an ordinary path is needed,
 * as for Uri creation, containment checks and length tests. Folder locations come from the
 * injected ICommonFolderPathProvider and from the session's user name and vault id. Zip extraction
 * passes each entry through ExtractToFile, which checks that the target stays inside the
 * destination before writing. Most operations catch exceptions, log them and return false, null or
 * an empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.UI.Xaml.Media.Imaging;
using NLog;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Writers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Models.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Wrappers;
using LogManager = NLog.LogManager;

namespace MelneDor.Common.Applications.Services
{
    public class FileSystemService : IFileSystemService
    {
        /// <summary>
        /// Cache for AppRootFolder; it is filled on first read and recomputed only while it is
        /// still null or empty.
        /// </summary>
        private string _appRootFolder;
        private SessionContextProvider _sessionContextProvider;
        private ILogWrapper _logger;
        private ICommonFolderPathProvider _commonFolderPathProvider;

        /// <summary>
        /// IsLongPath compares against this after stripping the prefix, so a 260-character path
        /// counts as long and a 259-character one does not.
        /// </summary>
        private readonly int MAX_PATH = 259;

        public FileSystemService(SessionContextProvider sessionContextProvider, ILogWrapper logger, ICommonFolderPathProvider commonFolderPathProvider)
        {
            _sessionContextProvider = sessionContextProvider;
            _logger = logger;
            _commonFolderPathProvider = commonFolderPathProvider;
        }

        public string AppRootFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_appRootFolder))
                {
                    // The folder that holds the executing assembly serves as the application root,
                    // and GetFeatureFlagsFolderPath builds on it.
                    var location = System.Reflection.Assembly.GetExecutingAssembly().Location ?? string.Empty;
                    _appRootFolder = Path.GetDirectoryName(location);
                }

                return _appRootFolder;
            }
        }

        public static string MediaFolderName => @"Media";
        public string MediaFolder => _commonFolderPathProvider.MediaFolder;

        public static string MultiProductKMFolderName => @"MP";
        /// <summary>
        /// Resolves to MediaFolder\MP in long-path form because it goes through BuildPath, and it
        /// is recomputed on each read.
        /// </summary>
        public string MultiProductKMFolder => BuildPath(MediaFolder, MultiProductKMFolderName);
        
        public string GetSessionRootFolderName()
        {
            // A missing session provider yields null for both parts, which
            // ComposeSessionRootFolderName turns into an empty string.
            return ComposeSessionRootFolderName(_sessionContextProvider?.Username, _sessionContextProvider?.VaultId);
        }

        public string ComposeSessionRootFolderName(string userName, string vaultId)
        {
            // Both parts are required; if either is null, empty or whitespace the caller gets an
            // empty name rather than a half-built one such as "user_".
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(vaultId))
            {
                return string.Empty;
            }

            // For example user "user" and vault "42" give "user_42".
            return $"{userName}_{vaultId}";
        }

        public string GetUserRootFolderPath(string userName = "", string vaultId = "")
        {
            if (!string.IsNullOrWhiteSpace(userName) && !string.IsNullOrWhiteSpace(vaultId))
            {
                var composedSessionRootFolder = ComposeSessionRootFolderName(userName, vaultId);
                return Path.Combine(_commonFolderPathProvider.VodFolder, composedSessionRootFolder);
            }

            return _commonFolderPathProvider.UserDataFolder;
        }

        private string GetLogFolderPath()
        {
            return BuildPath(_commonFolderPathProvider.BaseFolder, "Logs");
        }

        public bool InitFolderStructure(string dbFolderPath)
        {
            bool status = true;
            // Normalising first means the existence check and the creation both act on the same
            // \\?\ form.
            dbFolderPath = EnsureLongPath(dbFolderPath);

            if (!FolderExists(dbFolderPath))
            {
                // The result is true when the folder already existed or was created; CreateFolder
                // returns null on any failure, which becomes false here.
                status = CreateFolder(dbFolderPath) != null;
            }
            return status;
        }

        public string BuildPath(string[] pathItems)
        {
            try
            {
                // A null or empty array yields an empty string without reaching Path.Combine.
                if (pathItems == null || pathItems.Count() < 1)
                {
                    return string.Empty;
                }

                // Path.Combine throws on a null item, which lands in the catch below; a rooted
                // later item also replaces every item before it.
                return LongPathCombine(pathItems);

            }
            catch (Exception e)
            {
                _logger.Error($"BuildPath Exception: {e.Message}");
                // Each item is logged so the bad one can be identified, with null shown as "NULL".
                foreach (var pathItem in pathItems)
                {
                    string msg = pathItem ?? "NULL";
                    _logger.Error($"Item={msg}");
                }
                return string.Empty;
            }
        }

        static string LongPathCombine(string[] pathItems)
        {
            var combinedPath = Path.Combine(pathItems);
            // Prefixing after combining means only the complete path gets the prefix, not each
            // piece.
            return EnsureLongPath(combinedPath);
        }

        static string LongPathPrefix
        {
            get
            {
                return @"\\?\";
            }
        }

        public static string EnsureLongPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            path = path.Trim();
            // The prefix is searched for anywhere in the string, so a path already in long form is
            // left as is and never prefixed twice.
            if (path.IndexOf(LongPathPrefix) == -1)
            {
                // UNC shares need the \\?\UNC\ form: "\\server\share\f" becomes
                // "\\?\UNC\server\share\f", while "C:\f" becomes "\\?\C:\f".
                path = path.StartsWith(@"\\") ? LongPathPrefix + @"UNC\" + path.Substring(2) : LongPathPrefix + path;
            }
            // Windows does not resolve ".." in \\?\ paths, so the segments are collapsed here
            // before the path is used.
            return NormalizePath(path);
        }

        /// <summary>
        /// Resolve any instances of "..".  E.g. "a/dir/../file.txt" yields "a/file.txt"
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string NormalizePath(string path)
        {
            var sep = Path.DirectorySeparatorChar;

            // Paths without ".." pass through unchanged; splitting uses only the platform
            // separator, so forward slashes are not treated as separators here.
            if (path.Contains(@".."))
            {
                var newPath = new Stack<string>();
                var pathComponents = path.Split(sep);
                foreach (string comp in pathComponents)
                {
                    // Example: "\\?\C:\a\b\..\c" splits into "", "", "?", "C:", "a", "b", "..",
                    // "c"; the ".." pops "b", and the rebuilt path is "\\?\C:\a\c". A ".." with
                    // nothing left to pop is dropped.
                    if (comp.Equals(@"..", StringComparison.OrdinalIgnoreCase))
                    {
                        // pop the last component
                        if (newPath.Count > 0)
                        {
                            newPath.Pop();
                        }
                    }
                    else
                        newPath.Push(comp);
                }

                // Enumerating a Stack yields items top first, so the list is reversed to restore
                // the original left-to-right order.
                var popped = newPath.ToList();
                popped.Reverse();

                path = string.Join(sep.ToString(), popped.ToArray());
            }

            return path;
        }

        public string BuildPath(string pathItem, params string[] pathItems)
        {
            // The first item is kept separate so the call always has at least one part; the joined
            // array then goes through the array overload with its empty-input handling and error
            // logging.
            return BuildPath(new[] { pathItem }.Concat(pathItems).ToArray());
        }

        public bool FileExists(string path)
        {
            // Blank input returns false before prefixing, because EnsureLongPath would hand it
            // back unchanged.
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            path = EnsureLongPath(path);
            return File.Exists(path);
        }

        public bool FolderExists(string path)
        {
            path = EnsureLongPath(path);
            return Directory.Exists(path);
        }

        public IDirectoryInfo CreateFolder(string path)
        {
            try
            {
                path = EnsureLongPath(path);
                // Directory.CreateDirectory also succeeds when the folder already exists and
                // creates missing parents, so callers get a wrapper in both cases.
                var directoryInfo = Directory.CreateDirectory(path);
                return directoryInfo == null ? null : new DirectoryInfoWrapper(directoryInfo);
            }
            catch (Exception e)
            {
                _logger.Error($"CreateFolder {path} Error {e.Message} ");
                return null;
            }
        }

        public bool WriteToFile(string path, string fileContents)
        {
            try
            {
                path = EnsureLongPath(path);
                // File.Create overwrites any existing file, so the contents replace the old file
                // rather than being appended.
                using (var fs = File.Create(path))
                using (var sw = new StreamWriter(fs))
                    sw.Write(fileContents);
            }
            catch (Exception e)
            {
                _logger.Error($"WriteToFile {path} Error {e.Message} ");
                return false;
            }
            return true;
        }

        public string ReadFileContents(string path)
        {
            try
            {
                path = EnsureLongPath(path);
                // Returning null on failure lets callers tell a read error apart from an empty
                // file, which gives an empty string.
                return File.ReadAllText(path);
            }
            catch (Exception e)
            {
                _logger.Error($"ReadFileContents {path} Error {e.Message} ");
                return null;
            }
        }

        public bool DeleteFile(string path)
        {
            try
            {
                path = EnsureLongPath(path);
                // File.Delete does not throw for a missing file, so this also returns true when
                // there was nothing to delete.
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"DeleteFile {path} Error {e.Message} ");
                return false;
            }
        }

        public FileInfo[] GetFolderContents(string path)
        {
            try
            {
                path = EnsureLongPath(path);
                var di = new DirectoryInfo(path);
                // Only files directly in the folder are returned, not those in subfolders; null
                // signals an error rather than an empty folder.
                return di.GetFiles();
            }
            catch (Exception e)
            {
                _logger.Error($"GetFolderContents {path} Error {e.Message} ");
                return null;
            }
        }

        public IDirectoryInfo[] GetSubFolders(string path)
        {
            // Starting with an empty list means a missing folder or an error yields an empty
            // array, never null.
            var dirInfos = new List<DirectoryInfoWrapper>();
            try
            {
                path = EnsureLongPath(path);
                var dInfo = new DirectoryInfo(path);
                if (dInfo.Exists)
                {
                    dirInfos = dInfo.GetDirectories().Select(di => new DirectoryInfoWrapper(di)).ToList();
                }
            }
            catch (Exception e)
            {
                _logger.Error($"GetSubFolders {path} Error {e.Message} ");
            }
            return dirInfos.ToArray();
        }

        public bool ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName, ZipOverwrite overwriteMode = ZipOverwrite.Always)
        {
            try
            {
                sourceArchiveFileName = EnsureLongPath(sourceArchiveFileName);
                destinationDirectoryName = EnsureLongPath(destinationDirectoryName);

                // One failed entry does not stop the loop; the remaining entries are still
                // extracted and the overall result becomes false.
                bool status = true;
                using (var archive = (ZipArchive)ZipArchive.OpenArchive(sourceArchiveFileName, null))
                {
                    foreach (var zEntry in archive.Entries)
                    {
                        bool result = ExtractToFile(zEntry, destinationDirectoryName, overwriteMode);
                        if (!result)
                        {
                            status = false;
                        }
                    }
                }
                return status;
            }
            catch (Exception e)
            {
                _logger.Error($"ExtractToDirectory {sourceArchiveFileName} Error {e.Message} ");
                return false;
            }
        }

        public bool ExtractToFile(ZipArchiveEntry file, string destinationPath, ZipOverwrite overwriteMode)
        {
            if (destinationPath == null || file == null)
            {
                return false;
            }
            destinationPath = EnsureLongPath(destinationPath);
            // Both parts use backslashes because archive keys use forward slashes, e.g. key
            // "docs/a.txt" under "\\?\C:\out" gives "\\?\C:\out\docs\a.txt".
            var destinationFileName = Path.Combine(destinationPath.Replace('/', '\\'), file.Key.Replace('/', '\\'));
            // A key containing ".." or a rooted path would resolve outside the destination; such
            // entries are refused and count as failures.
            if (!IsInsideFolder(destinationPath.Replace('/', '\\'), destinationFileName))
            {
                _logger.Error($"ExtractToFile {destinationPath} Error entry '{file.Key}' resolves outside the destination folder ");
                return false;
            }
            var destinationFileDirectory = Path.GetDirectoryName(destinationFileName);
            // A target without a directory part has nowhere to be written and is treated as done.
            if (string.IsNullOrWhiteSpace(destinationFileDirectory))
            {
                return true;
            }
            if (!Directory.Exists(destinationFileDirectory))
            {
                Directory.CreateDirectory(destinationFileDirectory);
            }
            // Directory entries end with a separator: key "docs/" gives "...\out\docs\", whose
            // directory is "...\out\docs"; once trimmed the two match, so creating the folder
            // above was the whole job.
            if (destinationFileName.TrimEnd('\\') == destinationFileDirectory.TrimEnd('\\'))
            {
                return true;
            }
            try
            {
                // A mode value outside the three cases falls through the switch and is reported as
                // success without writing.
                switch (overwriteMode)
                {
                    case ZipOverwrite.Always:
                        {
                            return extractFile(file, destinationFileName);
                        }
                    case ZipOverwrite.IfNewer:
                        {
                            // With IfNewer, the existing file is kept unless it is strictly
                            // older than the entry, so equal timestamps do not trigger a write.
                            if (File.Exists(destinationFileName) && !(File.GetLastWriteTime(destinationFileName) < file.LastModifiedTime))
                            {
                                return true;
                            }
                            return extractFile(file, destinationFileName);
                        }
                    case ZipOverwrite.Never:
                        {
                            // Never leaves an existing file untouched and still reports success.
                            if (!File.Exists(destinationFileName))
                            {
                                return extractFile(file, destinationFileName);
                            }
                            return true;
                        }
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"ExtractToFile {destinationPath} Error {e.Message} ");
                return false;
            }
        }

        private bool IsInsideFolder(string folder, string path)
        {
            // The prefix is removed so GetFullPath resolves ".." segments; the added trailing
            // backslash stops a sibling such as "C:\out2\x" from matching folder "C:\out". Case is
            // ignored, as in Windows file names.
            var fullFolder = Path.GetFullPath(RemoveLongPath(folder)).TrimEnd('\\') + '\\';
            var fullPath = Path.GetFullPath(RemoveLongPath(path));
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private bool extractFile(ZipArchiveEntry file, string destinationFileName)
        {
            try
            {
                using (var sourceStream = file.OpenEntryStream())
                using (var destinationStream = new FileStream(destinationFileName, FileMode.Create))
                {
                    sourceStream.CopyTo(destinationStream);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"extractFile {destinationFileName} Error {e.Message} ");
                return false;
            }
            return true;
        }

        public byte[] GetCompressedLogs(bool includeArchive = true)
        {
            var path = GetLogFolderPath();
            // A missing log folder yields an empty array rather than null.
            if (!Directory.Exists(path))
                return new byte[] { };
            using (var ms = new MemoryStream())
            using (var archive = (ZipArchive)ZipArchive.CreateArchive())
            {
                // With includeArchive false only .txt files are taken; otherwise every file at the
                // top level of the log folder is added, never files in subfolders.
                var pattern = includeArchive ? "*.*" : "*.txt";

                // NLog output is suspended while the log files are read and zipped and resumes
                // when this scope ends, so nothing is written to them mid-read.
                using (LogManager.SuspendLogging())
                {
                    archive.AddAllFromDirectory(path, pattern, searchOption: SearchOption.TopDirectoryOnly);
                    // LeaveStreamOpen keeps the memory stream usable after saving so its bytes can
                    // be copied out below.
                    archive.SaveTo(ms, new SharpCompress.Writers.Zip.ZipWriterOptions(CompressionType.Deflate) { LeaveStreamOpen = true });
                }

                ms.Position = 0;
                return ms.ToArray();
            }
        }

        public bool DeleteDirectory(string directoryPath, bool recursive)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                return false;
            }

            try
            {
                directoryPath = EnsureLongPath(directoryPath);
                // A missing folder gives false; a non-recursive delete of a non-empty folder
                // throws, which is logged and also gives false.
                if (FolderExists(directoryPath))
                {
                    DirectoryInfo subFolder = new DirectoryInfo(directoryPath);
                    subFolder.Delete(recursive);
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }

        public bool ClearDirectory(string directoryPath)
        {
            // An empty exception name spares nothing, so every subfolder and file is deleted.
            return ClearDirectoryExcept(directoryPath, string.Empty);
        }

        public bool ClearDirectoryExcept(string directoryPath, string except)
        {
            var status = false;
            // Exceptions from deletion are not caught here, so they reach the caller and any items
            // already deleted stay deleted.
            var di = new DirectoryInfo(directoryPath);

            if (di.Exists)
            {
                foreach (DirectoryInfo subFolder in di.EnumerateDirectories())
                {
                    // The spared name is compared case-insensitively against both folder and file
                    // names, so it can protect either kind; other subfolders are deleted with all
                    // their contents.
                    if (string.IsNullOrEmpty(except) || !subFolder.Name.Equals(except, StringComparison.OrdinalIgnoreCase))
                    {
                        subFolder.Delete(true);
                    }
                }

                foreach (FileInfo file in di.EnumerateFiles())
                {
                    if (string.IsNullOrEmpty(except) || !file.Name.Equals(except, StringComparison.OrdinalIgnoreCase))
                    {
                        file.Delete();
                    }
                }

                // True means the folder existed and was cleared; a missing folder gives false.
                status = true;
            }

            return status;
        }

        public string GetFeatureFlagsFolderPath()
        {
            // The ".." is resolved by NormalizePath inside BuildPath, so "C:\App\bin" yields
            // "\\?\C:\App", the parent of the application folder.
            return BuildPath(AppRootFolder, "..");
        }

        public string[] GetFiles(string path)
        {
            // null covers both an empty path and a missing folder.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return null;
            }

            try
            {
                path = EnsureLongPath(path);
                return Directory.GetFiles(path);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        public BitmapImage GetBitmapImageFromFile(string filepath, int decodeHeight, bool isDecodeHeight)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                return null;
            }

            try
            {
                filepath = EnsureLongPath(filepath);
                // A missing file returns null, so the caller gets no image at all rather than an
                // empty one.
                if (!File.Exists(filepath))
                {
                    return null;
                }

                // The image is returned before its pixels load; the file read is queued through
                // DispatcherHelper, and any failure there is only logged, leaving the image
                // without a source.
                var bitmapImage = new BitmapImage();
                SetBitmapProperties(bitmapImage, decodeHeight, isDecodeHeight);

                DispatcherHelper.CheckBeginInvokeOnUiAsync(async () => // Fire and forget, the UI will get updated when the image is fetched.
                {
                    try
                    {
                        // The file stream is disposed once SetSourceAsync has finished reading it.
                        using (var stream = File.OpenRead(filepath).AsRandomAccessStream())
                            await bitmapImage.SetSourceAsync(stream);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                });

                return bitmapImage;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        private static void SetBitmapProperties(BitmapImage bitmapImage, int decodeHeight, bool isDecodeHeight)
        {
            // The single size value sets the decode height, or the decode width when
            // isDecodeHeight is false, so the bitmap is decoded at that size instead of its full
            // size.
            if (isDecodeHeight)
            {
                bitmapImage.DecodePixelHeight = decodeHeight;
            }
            else
            {
                bitmapImage.DecodePixelWidth = decodeHeight;
            }
        }

        private string RemoveLongPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            path = path.Trim();
            // Only a prefix at the very start is removed; "\\?\UNC\server\share" drops eight
            // characters and regains "\\", giving "\\server\share".
            if (path.IndexOf(LongPathPrefix) == 0)
            {
                path = path.StartsWith(LongPathPrefix + @"UNC\") ? @"\\" + path.Substring(LongPathPrefix.Length + 4) : path.Substring(LongPathPrefix.Length);
            }
            return path;
        }
        public Uri UriFromPath(string path)
        {
            try
            {
                // The prefix is stripped first so the Uri is built from the ordinary path; the
                // thrown exception only routes blank or unparsable input to the catch, where it is
                // logged and null is returned.
                if (string.IsNullOrWhiteSpace(path) || !Uri.TryCreate(RemoveLongPath(path), UriKind.RelativeOrAbsolute, out var uri))
                {
                    throw new Exception("path is empty/null");
                }
                return uri;
            }
            catch (Exception e)
            {
                _logger.Error($"PathToUri {path} Error {e.Message} ");
            }
            return null;
        }

        public string ToShortPath_8point3_Name(string longName)
        {
            try
            {
                longName = EnsureLongPath(longName);
                // Call the GetShortPathName API to get the short name that contains the ~
                uint bufferLength = 256;
                var shortNameBuffer = new System.Text.StringBuilder ((int)bufferLength);
                // A zero return is taken as failure; the Win32 error and HRESULT go into the
                // exception message, which is logged before an empty string is returned.
                if (Wrappers.Win32Wrapper.GetShortPathName(longName, shortNameBuffer, bufferLength) == 0)
                {
                    throw new Exception ($"GetShortPathName() failed - error '{System.Runtime.InteropServices.Marshal.GetLastWin32Error()}', HR '{System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error()}'");
                }
                // The prefix is removed so callers receive an ordinary short path.
                return RemoveLongPath(shortNameBuffer.ToString());
            }
            catch (Exception e)
            {
                _logger.Error($"ToShortPath_8point3_Name {longName} Error {e.Message} ");
            }
            return "";
        }

        public bool IsLongPath(string path)
        {
            try
            {
                // The prefix is removed before measuring so it does not count toward the length;
                // an error is logged and the path is reported as long.
                path = RemoveLongPath(path);
                return path.Length > MAX_PATH;
            }
            catch (Exception e)
            {
                _logger.Error($"IsLongPath {path} Error {e.Message} ");
            }
            return true;
        }

        public IFileInfo GetFileInfo(string localPath)
        {
            try
            {
                localPath = EnsureLongPath(localPath);
                // null is returned both for a missing file and after a logged error.
                if (FileExists(localPath))
                {
                    var fi = new FileInfo(localPath);
                    return new FileInfoWrapper(fi);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"IsLongPath {localPath} Error {e.Message} ");
            }
            return null;
        }

        public bool Move(string sourceDirName, string destDirName)
        {
            // A blank source or destination is treated as success without moving anything.
            if (string.IsNullOrWhiteSpace(sourceDirName) || string.IsNullOrWhiteSpace(destDirName)) return true;
            try
            {
                // Directory.Move also renames a folder when both paths share the same parent.
                Directory.Move(sourceDirName, destDirName);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.Error("Rename Directory exception : ["+ex.Message+"]");
                return false;
            }

        }

        public bool Copy(string sourceDirName, string destDirName)
        {
            // Blank arguments likewise count as success with nothing copied.
            if (string.IsNullOrWhiteSpace(sourceDirName) || string.IsNullOrWhiteSpace(destDirName)) return true;
            try
            {
                // The true argument overwrites an existing destination file.
                File.Copy(sourceDirName, destDirName, true);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.Error("Rename Directory exception : ["+ex.Message+"]");
                return false;
            }

        }
        
    }
}
