/*
 * Manages the on-disk folders that hold key message media. Shared folders sit under the
 * multi-product folder and take their names from the folder-naming service, while legacy folders
 * are named by message id under the media folder. Path helpers ask the naming service for a name
 * and fall back to the legacy layout when it returns blank. Creating a shared folder empties any
 * existing one and then deletes the matching legacy folder. A migration routine moves folders
 * listed in KeyMessageFolderInfo records to names derived from their group hash, working in
 * parallel and reporting throttled progress through a callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;


namespace MelneDor.HostApp.Applications.ViewModels.Sync
{
    public class MultiProductFileHelper: IMultiProductFileHelper
    {
        private IFileSystemService _fileSystemHelpers;
        private IKeyMessageFolderNaming _MPDBHelper;
        private IMessageService _messageService;
        private ILogWrapper _logger;

        /// <summary>
        /// Cached shared root: it is null until the first successful creation and again after
        /// ClearCacheOnLogout, so a failed creation is retried on the next call.
        /// </summary>
        private IDirectoryInfo _sharedFolder;

        /// <summary>
        /// Progress text loaded by UpdateProgress on first use and reused afterwards.
        /// </summary>
        private string _updateProgressMessage;

        public MultiProductFileHelper(IFileSystemService fileSystemHelpers, IKeyMessageFolderNaming MPDBHelper, IMessageService messageService, ILogWrapper logger)
        {
            _fileSystemHelpers = fileSystemHelpers;
            _MPDBHelper = MPDBHelper;
            _messageService = messageService;
            _logger = logger;
        }

        private IDirectoryInfo GetSharedFolder()
        {
            if (_sharedFolder == null)
            {
                try
                {
                    // No existence check is made here, and the result is cached so later calls
                    // skip the file system.
                    _sharedFolder = _fileSystemHelpers.CreateFolder(_fileSystemHelpers.MultiProductKMFolder);
                }
                catch (Exception e)
                {
                    _logger.Fatal(e, "Can't create Shared Media Directory");
                }
            }
            return _sharedFolder;
        }

        public void ClearCacheOnLogout()
        {
            _sharedFolder = null;
        }

        public string GetKMSharedPath(string kmId, string kmCDNPath, string kmCRC)
        {
            var kmSharedPath = "";
            if (string.IsNullOrWhiteSpace(kmId))
            {
                return kmSharedPath;
            }

            // The path is built from the configured root string without calling GetSharedFolder,
            // so nothing is created on disk, and a blank name yields an empty string.
            string folder = _MPDBHelper.LookupFolder(kmId, kmCDNPath, kmCRC);
            if (!string.IsNullOrWhiteSpace(folder))
            {
                kmSharedPath = System.IO.Path.Combine(_fileSystemHelpers.MultiProductKMFolder, folder);               
            }
            return kmSharedPath;
        }

        public IDirectoryInfo CreateKMFolder(string kmId, string kmCDNPath, string kmCRC)
        {
	        IDirectoryInfo folder = null;
            // A blank name means there is no shared folder, so null is returned without touching
            // the disk.
            string name = _MPDBHelper.LookupFolder(kmId, kmCDNPath, kmCRC);
            if (!string.IsNullOrWhiteSpace(name))
            {
                try
                {
                    var path = System.IO.Path.Combine(GetSharedFolder().FullName, name);

                    // Clean out folder
                    if (_fileSystemHelpers.FolderExists(path))
                    {
                        // Existing entries are deleted one by one so the new media is not mixed
                        // with older files.
                        foreach (var file in _fileSystemHelpers.GetFolderContents(path))
                        {
                            file.Delete();
                        }
                    }

                    // Create the KM folder
                    folder = _fileSystemHelpers.CreateFolder(path);

                    //remove the legacy individual KM folder
                    RemoveLegacyIndividualKMFolder(kmId);
                }
                catch (Exception ex)
                {
                    // Failures are logged, not thrown, and if only the legacy removal fails,
                    // folder was already set and is still returned.
                    _logger.Fatal(ex, "Can't create Shared KM Directory");
                }
            }

            return folder;
        }

        /// <summary>
        /// Applies the legacy removal to every message in the list.
        /// </summary>
        private void RemoveLegacyIndividualKMFolders(List<LogicalKeyMessage> kmts)
        {
            foreach (LogicalKeyMessage kmt in kmts)
            {
                RemoveLegacyIndividualKMFolder(kmt.KeyMessageId);
            }
        }

        private void RemoveLegacyIndividualKMFolder(string kmId)
        {
            if (string.IsNullOrWhiteSpace(kmId))
            {
                return;
            }

            // In the legacy layout each message id has its own folder directly under the media
            // folder, and it is deleted recursively with all its contents.
            string individualKMFolderPath = System.IO.Path.Combine(_fileSystemHelpers.MediaFolder, kmId);
            if (_fileSystemHelpers.FolderExists(individualKMFolderPath))
            {
                _fileSystemHelpers.DeleteDirectory(individualKMFolderPath, true );
            }
        }

        private void RemoveIndividualKMFolder(string kmId, string kmCDNPath, string kmCRC)
        {
            // The shared folder is deleted recursively, so every message that maps to the same
            // folder name loses it too.
            var name = _MPDBHelper.LookupFolder(kmId, kmCDNPath, kmCRC);
            if (!string.IsNullOrEmpty(name))
            {
                var path = System.IO.Path.Combine(GetSharedFolder().FullName, name);

                if (_fileSystemHelpers.FolderExists(path))
                {
                    _logger.Info("Removing obsolete KeyMessage folder " + path);
                    _fileSystemHelpers.DeleteDirectory(path, true);
                }
            }
        }

        /// <summary>
        /// Maps folder name to full path for both layouts, combining hashed names from the shared
        /// root with message-id names from the media folder through the Merge extension.
        /// </summary>
        public Dictionary<string, string> GetAllKMFoldersQuick()
        {
            //Get New shared folders
            var result = GetAllNewKMFoldersQuick();

            // Get legacy KM Folders
            var legacyFolders = GetAllLegacyKMFoldersQuick();

            //merge in the legacy folders
            result.Merge(legacyFolders);

            return result;
        }

        private Dictionary<string, string> GetAllLegacyKMFoldersQuick()
        {
            var sharedFolderName = GetSharedFolder().Name;

            var folders = new Dictionary<string, string>();

            // Get all the individual folders
            var legacyFolders = _fileSystemHelpers.GetSubFolders(_fileSystemHelpers.MediaFolder);
            foreach (var kmFolder in legacyFolders)
            {
                //exclude the shared KM Folder
                if (!kmFolder.Name.Equals(sharedFolderName, StringComparison.OrdinalIgnoreCase))
                {
                    folders.Add(kmFolder.Name, kmFolder.FullName);
                }
            }

            return folders;
        }

        private Dictionary<string, string> GetAllNewKMFoldersQuick()
        {
            // Keys are folder names, so a name returned by GetKMSharedOrLegacyFolderName can be
            // looked up here to get its path.
            return _fileSystemHelpers.GetSubFolders(GetSharedFolder().FullName).ToDictionary(subFolder => subFolder.Name, subFolder => subFolder.FullName);
        }

        public string GetKMSharedOrLegacyFolderName(string kmId, string kmCDNPath, string kmCRC)
        {
            var folderName = _MPDBHelper.LookupFolder(kmId, kmCDNPath, kmCRC);

            // A blank name means no shared folder applies, so the message id, which is the legacy
            // folder name, is returned instead.
            if (string.IsNullOrWhiteSpace(folderName))
            {
                folderName = kmId;
            }

            return folderName;
        }

        private bool IsSharedKM(string kmId, string kmCDNPath, string kmCRC)
        {
            return  !string.IsNullOrEmpty( _MPDBHelper.LookupFolder(kmId, kmCDNPath, kmCRC));
        }

        public void RemoveMediaFolder(string kmId, string kmCDNPath, string kmCRC)
        {
            // Shared messages lose their hashed folder, and all others lose their legacy folder
            // under the media folder.
            if (IsSharedKM(kmId, kmCDNPath, kmCRC))
            {
                RemoveIndividualKMFolder(kmId, kmCDNPath, kmCRC);
            }
            else
            {
                RemoveLegacyIndividualKMFolder(kmId);
            }
        }

        /// <summary>
        /// Moves each listed folder from its stored name to the name derived from its group hash,
        /// with both folders under the multi-product folder.
        /// </summary>
        void IMultiProductFileHelper.ConvertDbBasedFolders(List<KeyMessageFolderInfo> listMediaFolderInfo, Action<bool, string> UpdateStatus)
        {
            int successConvertionCount = 0, totalFolders, failedConversionCount;

            try
            {
                if (listMediaFolderInfo != null && listMediaFolderInfo.Count > 0)
                {
                    totalFolders = listMediaFolderInfo.Count;
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    _logger.Info($"Starting DB-based Key Message folder structure migration - {totalFolders} folders to migrate...");

                    failedConversionCount = 0;
                    successConvertionCount = 0;
                    // Two folders move at a time, and both workers share the counters, so they are
                    // changed only through Interlocked.
                    Parallel.ForEach(listMediaFolderInfo, new ParallelOptions { MaxDegreeOfParallelism = 2 }, mediaFolderInfo =>
                    {
                        try
                        {
                            // Entries missing either the old folder name or the group hash are
                            // skipped and count as neither success nor failure.
                            if (!string.IsNullOrWhiteSpace(mediaFolderInfo._folder) && !string.IsNullOrWhiteSpace(mediaFolderInfo._groupHash))
                            {
                                var oldPath = _fileSystemHelpers.BuildPath(_fileSystemHelpers.MultiProductKMFolder, mediaFolderInfo._folder);
                                // In KeyMessageFolderNaming this overload hashes the group hash
                                // directly, bypassing the message-id key and the cache used by the
                                // other overload.
                                var newPath = _fileSystemHelpers.BuildPath(_fileSystemHelpers.MultiProductKMFolder, _MPDBHelper.LookupFolder(mediaFolderInfo._groupHash));

                                var success = false;

                                try
                                {
                                    // A thrown exception is handled the same as a false result: it
                                    // is logged and counted as a failure.
                                    success = _fileSystemHelpers.Move(oldPath, newPath);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex);
                                    success = false;
                                }

                                if (success)
                                {
                                    // The incremented value is passed on, so each worker reports
                                    // its own count, and only the worker that reaches exactly 200
                                    // triggers that update.
                                    var result = Interlocked.Increment(ref successConvertionCount);

                                    UpdateProgress(UpdateStatus, totalFolders, result);
                                }
                                else
                                {
                                    Interlocked.Increment(ref failedConversionCount);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An unexpected error on one entry is logged, and the loop continues
                            // with the rest.
                            _logger.Error(ex);
                            // deliberately swallow the exception
                            // and continue processing the rest of the folders
                        }
                    });

                    // Parallel.ForEach returns only after every entry finishes, so the logged
                    // success count is final.
                    stopwatch.Stop();
                    _logger.Info($"Finished DB-based Key Message folder structure migration in {stopwatch.ElapsedMilliseconds}ms, successfully converted {successConvertionCount} out of {totalFolders} folders");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // deliberately swallow the exception
            }
        }

        private void UpdateProgress(Action<bool, string> UpdateStatus, int totalFolders, int successConvertionCount)
        {
            // Updates fire only on multiples of 200; with 650 successes that means at 200, 400 and
            // 600. Zero never arrives here because the count is incremented first.
            if (successConvertionCount % 200 == 0)
            {
                // Runs on the thread pool without awaiting, so the message lookup and the status
                // callback do not slow the move workers.
                _ = Task.Run(() =>
                {
                    if (string.IsNullOrWhiteSpace(_updateProgressMessage))
                    {
                        // Fetched once from the message catalog, with built-in default text;
                        // placeholder 0 is the success count and 1 is the total.
                        _updateProgressMessage = _messageService.GetMessageText(MessageCatalogConstants.MSG_MAKING_THINGS_FASTER, MessageCatalogConstants.MSG_CAT_CLM, "Making things faster. {0} out of {1} bolts tightened.\nThis may take a few minutes. Please do not close until this is complete.");
                    }
                    // The callback may be null, and false is always passed as its first argument.
                    UpdateStatus?.Invoke(false, string.Format(_updateProgressMessage, successConvertionCount, totalFolders));
                });
            }
        }
    }
}
