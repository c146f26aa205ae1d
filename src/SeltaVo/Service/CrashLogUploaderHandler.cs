/*
 * Uploads each .log file found in the data folder through the crash log web client, one file at a
 * time, and records every outcome in the activity log. After all files are tried,
 * MoveFilesToArchive moves the sent files into ProcessedCrashLogs and the failed ones into
 * NotProcessedCrashLogs under the VTrans folder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Auth;
using SeltaVo.Settings;

namespace SeltaVo.Service
{
  public class CrashLogUploaderHandler : LogUploadHandlerBase, ICrashLogUploadHandler
  {
    private readonly IStorageProviderEx _storageProvider;
    private readonly ICrashLogUploaderWebApiClient _crashLogUploaderWebApiClient;
    private readonly IActivityLogWrapper _activityLogWrapper;

    private const string MinimumRestApiVersion = "173.0.0.0";
    private const string CrashLogUpload = "CrashLogUpload";
    private const string Sync = "Sync";
    private const string SyncError = nameof(SyncError);

    public CrashLogUploaderHandler(ICommFuncCallerEx commFuncCaller, IAuthLogger logger, ITortenexMessageManager messageManager, IStorageProviderEx storageProvder, IActivityLogWrapper activityLogWrapper, ICrashLogUploaderWebApiClient crashLogUploaderWebApiClient) : base(commFuncCaller, logger, messageManager)
    {
      if(storageProvder == null)
      { 
        throw new System.ArgumentNullException(nameof(storageProvder));
      }
      if (crashLogUploaderWebApiClient == null)
      {
        throw new System.ArgumentNullException(nameof(crashLogUploaderWebApiClient));
      }
      if (activityLogWrapper == null)
      {
        throw new System.ArgumentNullException(nameof(activityLogWrapper));
      }
      _storageProvider = storageProvder;
      _crashLogUploaderWebApiClient = crashLogUploaderWebApiClient;
      _activityLogWrapper = activityLogWrapper;
    }

    /// <summary>
    /// Returns NoCrashLogFilesFound when no file matches, and Success once the pass and the moves
    /// complete, even if some files failed. Returns Fail when anything throws, including listing or
    /// moving files.
    /// </summary>
    public async Task<CrashLogUploadResponse> Upload()
    {
      var syncId = _commFuncCaller.GetSyncId();
      try
      {
        var dataFolder = _commFuncCaller.GetDataFolder();
        var crashLogStorageFiles = _storageProvider.GetFilesInFolder(dataFolder, "*.log");
        if (crashLogStorageFiles.Count() == 0)
        {
          return CrashLogUploadResponse.NoCrashLogFilesFound;
        }

        var successfullySentCrashLogFiles = new List<string>();
        var failedToSendCrashLogFiles = new List<string>();
        foreach (var crashLogFile in crashLogStorageFiles)
        {
          // Each upload is awaited before the next one starts; a false result puts the file on the
          // failed list instead of stopping the pass.
          if (!await _crashLogUploaderWebApiClient.UploadStorageFile(crashLogFile).ConfigureAwait(false))
          {
            _activityLogWrapper.WriteToActivityLog(SyncError, "Crash log - " + System.IO.Path.GetFileName(crashLogFile) + " could not be sent to the server.", syncId);
            failedToSendCrashLogFiles.Add(crashLogFile);
          }
          else
          {
            _activityLogWrapper.WriteToActivityLog(Sync, "Crash log - " + System.IO.Path.GetFileName(crashLogFile) + " has been uploaded", syncId);
            successfullySentCrashLogFiles.Add(crashLogFile);
          }
        }
        // Files are moved only after every file was tried; if an upload throws, the catch below
        // returns Fail and no file is moved.
        MoveFilesToArchive(successfullySentCrashLogFiles, failedToSendCrashLogFiles);
        return CrashLogUploadResponse.Success;
      }
      catch (System.Exception ex)
      {
        _activityLogWrapper.WriteToActivityLog(SyncError, "Crash log upload failed. " + ex.Message, syncId);
        _logger.WriteException(CrashLogUpload, ex);
        return CrashLogUploadResponse.Fail;
      }
    }

    /// <summary>
    /// Each MoveFiles call is skipped when its list is empty, so a pass where every file succeeded
    /// makes no call for the failed folder.
    /// </summary>
    private void MoveFilesToArchive(IEnumerable<string> successfullySentCrashLogFiles, IEnumerable<string> failedToSendCrashLogFiles)
    {
      var vtransPath = _commFuncCaller.GetVTransFolder();
      if (successfullySentCrashLogFiles.Count() > 0)
      {
        _storageProvider.MoveFiles(successfullySentCrashLogFiles, vtransPath, "ProcessedCrashLogs");
      }
      if (failedToSendCrashLogFiles.Count() > 0)
      {
        _storageProvider.MoveFiles(failedToSendCrashLogFiles, vtransPath, "NotProcessedCrashLogs");
      }
    }
  }
}
