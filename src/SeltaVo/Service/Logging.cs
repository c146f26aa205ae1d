/*
 * Writes diagnostic messages through NLog and appends activity records to a delimited text file
 * that is uploaded from time to time. Logger is a single lazily created instance; setting Enabled,
 * LogFolder or Level rebuilds its NLog rule, pointing it at a new timestamped file and limiting it
 * to levels at or above the chosen minimum. ActivityLogWorker.updateActionLog cleans its inputs,
 * builds one line per event with user and tenant details, and hands it to ProcessQueue.
 * ProcessQueue buffers lines, appends them under a file lock and, outside a sync, triggers an
 * upload by age or size. Two static AsyncLocks are shared: one guards file access, the other lets
 * one drain run at a time.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Windows.Foundation.Diagnostics;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace SeltaVo.Service
{
  /// <summary>
  /// Nothing is written until initLogger has found a folder and created the NLog logger; calls made
  /// before that are dropped by canLog.
  /// </summary>
  public class Logger:IDisposable
  {
    private ICommonFolderPathProvider _commonFolderPathProvider;
    /// <summary>
    /// Resolved from the service locator on first use and cached, so the provider must be
    /// registered before logging is enabled without an explicit folder.
    /// </summary>
    private ICommonFolderPathProvider CommonFolderPathProvider { get { return _commonFolderPathProvider ?? (_commonFolderPathProvider = ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>()); } }
    private bool _enabled;
    private string _logFolder;
    private static Logger _logger;
    private global::NLog.Logger _nLogLogger;
    private LoggingRule _loggingRule;
    /// <summary>
    /// Critical maps to NLog Fatal, so by default only Fatal messages pass once logging is enabled.
    /// </summary>
    private LoggingLevel _level = LoggingLevel.Critical;
    private LoggingConfiguration _loggingConfiguration;

    /// <summary>
    /// Each set reinitializes; setting false leaves the NLog configuration in place, but canLog
    /// then blocks every call.
    /// </summary>
    public bool Enabled
    {
      get => _enabled;
      set
      {
        _enabled = value;
        initLogger();
      }
    }

    /// <summary>
    /// Setting a folder also turns logging on, so assigning LogFolder alone is enough to start
    /// writing.
    /// </summary>
    public string LogFolder
    {
      get => _logFolder;
      set
      {
        _logFolder = value;
        _enabled = true;
        initLogger();
      }
    }

    public LoggingLevel Level
    {
      get => _level;
      set
      {
        _level = value;
        initLogger();
      }
    }

    /// <summary>
    /// Created on first access and then reused by the static wrapper methods below.
    /// </summary>
    public static Logger Instance => _logger ?? (_logger = new Logger());

    private Logger()
    {
    }

    public void Debug(string message)
    {
      if (canLog())
        _nLogLogger.Debug(message);
    }

    public void Info(string message)
    {
      if (canLog())
        _nLogLogger.Info(message);
    }

    public void Warn(string message)
    {
      if (canLog())
        _nLogLogger.Warn(message);
    }

    public void Error(string message)
    {
      if (canLog())
        _nLogLogger.Error(message);
    }

    public void Critical(string message)
    {
      if (canLog())
        _nLogLogger.Fatal(message);
    }

    /// <summary>
    /// Both checks are needed because _nLogLogger stays null until initLogger has run with a usable
    /// folder.
    /// </summary>
    private bool canLog()
    {
      return _enabled && _nLogLogger != null;
    }

    public void WriteException(Exception ex)
    {
      Error(ex.Message + "\n" + ex.StackTrace);
    }

    /// <summary>
    /// Runs on every change to Enabled, LogFolder or Level; each run creates a fresh FileTarget
    /// with a new timestamped name, so a level change starts a new log file.
    /// </summary>
    private void initLogger()
    {
      if (_enabled)
      {
        // An empty folder falls back to the user data folder; if that is empty too, logging is
        // switched off and nothing else is configured.
        if (string.IsNullOrEmpty(_logFolder))
        {
          _logFolder = CommonFolderPathProvider.UserDataFolder;
          if (string.IsNullOrEmpty(_logFolder))
          {
            _enabled = false;
            return;
          }
        }
        if (_loggingConfiguration == null)
        {
          // An existing NLog configuration is extended rather than replaced, so rules defined
          // elsewhere stay active.
          _loggingConfiguration = LogManager.Configuration ?? new LoggingConfiguration();
        }
        var logFile = Path.Combine(_logFolder, GetNewLogFileName());
        var logFileTarget = new FileTarget("TortenexLog") { FileName = logFile, Encoding = Encoding.UTF8 };
        // The rule is created and added once; later runs only swap its target, so repeated runs do
        // not stack duplicate rules that would write each message twice.
        if (_loggingRule == null)
        {
          _loggingRule = new LoggingRule("*", logFileTarget);
          _loggingConfiguration.AddRule(_loggingRule);
        }

        _loggingRule.Targets.Clear();
        _loggingRule.Targets.Add(logFileTarget);
        var minLevel = NLog.LogLevel.Fatal;
        switch (_level)
        {
          case LoggingLevel.Verbose:
            minLevel = NLog.LogLevel.Trace;
            break;
          case LoggingLevel.Information:
            minLevel = NLog.LogLevel.Info;
            break;
          case LoggingLevel.Warning:
            minLevel = NLog.LogLevel.Warn;
            break;
          case LoggingLevel.Error:
            minLevel = NLog.LogLevel.Error;
            break;
          case LoggingLevel.Critical:
            minLevel = NLog.LogLevel.Fatal;
            break;
          default:
            minLevel = NLog.LogLevel.Fatal;
            break;
        }

        // The rule keeps levels enabled by earlier runs, so lower ordinals are disabled
        // explicitly. Example: Information maps to Info, ordinal 2, so Trace (0) and Debug (1) are
        // disabled and Info through Fatal are enabled. Debug messages therefore reach the file
        // only at Verbose.
        for (var ordinal = 0; ordinal < minLevel.Ordinal; ordinal++)
          _loggingRule.DisableLoggingForLevel(NLog.LogLevel.FromOrdinal(ordinal));
        _loggingRule.EnableLoggingForLevels(minLevel, NLog.LogLevel.Fatal);
        // Reassigning Configuration makes NLog apply the changed rule; the logger is fetched
        // afterwards so that it uses the new setup.
        LogManager.Configuration = _loggingConfiguration;
        LogManager.Flush();
        _nLogLogger = LogManager.GetCurrentClassLogger();
      }
    }

    /// <summary>
    /// Writes the message and stack trace at Fatal level through Critical, so it is written at
    /// every configured level.
    /// </summary>
    public void WriteExceptionAndCloseLogger(Exception ex)
    {
      Critical(ex.Message + "\n" + ex.StackTrace);
    }

    private string GetNewLogFileName()
    {
      return $"log-{GetTimeStamp()}.log";
    }

    private bool isDisposed;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The isDisposed flag makes repeated calls harmless; NLog is shut down only on an explicit
    /// Dispose, not from the finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!isDisposed)
      {
        isDisposed = true;
        if (disposing)
        {
          LogManager.Shutdown();
        }
      }
    }

    ~Logger()
    {
      Dispose(false);
    }

    private static Dictionary<string, LoggingLevel> _voptionToLogging;

    /// <summary>
    /// The static overloads ignore tag and forward only the message to the shared instance.
    /// </summary>
    public static void Debug(string tag, string message)
    {
      Instance.Debug(message);
    }

    public static void Info(string tag, string message)
    {
      Instance.Info(message);
    }

    public static void Warn(string tag, string message)
    {
      Instance.Warn(message);
    }

    public static void Error(string tag, string message)
    {
      Instance.Error(message);
    }

    public static void Critical(string tag, string message)
    {
      Instance.Critical(message);
    }

    public static void WriteException(string tag, Exception ex)
    {
      Instance.WriteException(ex);
    }

    static Logger()
    {
      // Maps option strings to levels; LoggingLevelToVoption reverses the mapping by scanning the
      // same table.
      _voptionToLogging = new Dictionary<string, LoggingLevel>
      {
      { "0", LoggingLevel.Critical },
      { "1", LoggingLevel.Error },
      { "2", LoggingLevel.Warning },
      { "3", LoggingLevel.Information },
      { "4", LoggingLevel.Verbose }
      };
    }

    /// <summary>
    /// Null, empty or unknown strings yield Critical. Example: "3" gives Information, and "7" gives
    /// Critical.
    /// </summary>
    public static LoggingLevel VoptionToLoggingLevel(string voption)
    {
      if (string.IsNullOrEmpty(voption))
      {
        return LoggingLevel.Critical;
      }
      if (!_voptionToLogging.TryGetValue(voption, out var level))
      {
        level = LoggingLevel.Critical;    // default to the lowest value now
      }
      return level;
    }

    /// <summary>
    /// Levels absent from the table return "0", which VoptionToLoggingLevel maps back to Critical.
    /// </summary>
    public static string LoggingLevelToVoption(LoggingLevel level)
    {
      foreach (var item in _voptionToLogging)
      {
        if (level == item.Value)
        {
          return item.Key;
        }
      }
      return "0";              // default is the lowest value
    }

    /// <summary>
    /// Builds a local-time stamp of year minus 2000, month, day, a dash, then hour, minute and
    /// second as two digits each and milliseconds as three, giving file names of the form
    /// log-YYMMDD-HHMMSSmmm.log.
    /// </summary>
    private static string GetTimeStamp()
    {
      var dt = DateTime.Now;
      return string.Format(CultureInfo.InvariantCulture, "{0:D2}{1:D2}{2:D2}-{3:D2}{4:D2}{5:D2}{6:D3}",
        dt.Year - 2000, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
    }
  }

  /// <summary>
  /// ActivityLogWorker handles updating the activity log table and manages the upload to the server.
  /// </summary>
  public class ActivityLogWorker
  {
    /// <summary>
    /// FileLock guards every append and the full-file read; UploadLock lets only one ProcessQueue
    /// drain run at a time.
    /// </summary>
    public static AsyncLock ActivityLog_FileLock { get; } = new AsyncLock();
    public static AsyncLock ActivityLog_UploadLock { get; } = new AsyncLock();

    /// <summary>
    /// These properties resolve their service anew on every access rather than caching it.
    /// </summary>
    private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

    private static Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider AuthProvider => ServiceLocator.Current
      .GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider>();

    private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

    private static IDbConnectionProvider DbConnectionProvider => ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

    private static Auth.ICommFuncCaller CommFuncCaller => ServiceLocator.Current.GetInstance<Auth.ICommFuncCaller>();

    /// <summary>
    /// Null passes through unchanged; each CR and LF becomes one space, so "\r\n" becomes two
    /// spaces and a record never spans lines.
    /// </summary>
    private static string removeCRLF(string stringToClean)
    {
      if (stringToClean == null)
      {
        return stringToClean;
      }

      stringToClean = stringToClean.Replace("\n", " "); // replace new lines with 1 space
      stringToClean = stringToClean.Replace("\r", " "); // replace carriage returns with 1 space

      return stringToClean;
    }

    /// <summary>
    /// Builds one delimited record and queues it; as an async void method its callers do not wait
    /// for the write.
    /// </summary>
    private static async void updateActionLogTxtFile(string process, string objectName, string description, string param1, string param2,
        string param3, string param4, string param5, ActivityLog.logid logId)
    {
      string userName = String.Empty;
      string userId = String.Empty;
      string vaultId = String.Empty;
      string tenantId = String.Empty;

      description = removeCRLF(description);
      param1 = removeCRLF(param1);
      param2 = removeCRLF(param2);
      param3 = removeCRLF(param3);
      param4 = removeCRLF(param4);
      param5 = removeCRLF(param5);

      // Milliseconds since the Unix epoch in UTC: the constant is the tick count at the epoch, and
      // 10000 ticks make one millisecond.
      long timestamp = (DateTime.Now.ToUniversalTime().Ticks - 621355968000000000L) / 10000L;

      Metadata.GetUserInfoResult userInfo = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetUserInfo();
      // Without user info, only the auth provider's user name is filled in; vault, tenant and user
      // ids stay empty.
      if (userInfo != null)
      {
        userName = userInfo.userName;
        userId = userInfo.userId;
        vaultId = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.IAppSettingsService>()
          ?.AppSettingsProvider?.VaultId ?? string.Empty;
        tenantId = userInfo.tenantId;
      }
      else
      {
        var userNameFromAuthProvider = AuthProvider.UserName;
        if (userNameFromAuthProvider != null)
        {
          userName = userNameFromAuthProvider;
        }
      }

      if (!string.IsNullOrEmpty(GetActivityFile()))
      {
        try
        {
          var data = new StringBuilder("");
          // The leading newline puts each record on its own line; fields follow in a fixed order,
          // each ended by the delimiter, and readers of the file depend on that order.
          data.Append("\n");
          data.Append(timestamp).Append(ActivityLog.Delimiter);
          data.Append(vaultId).Append(ActivityLog.Delimiter);
          data.Append(tenantId).Append(ActivityLog.Delimiter);
          data.Append(userId).Append(ActivityLog.Delimiter);
          data.Append(userName).Append(ActivityLog.Delimiter);
          data.Append("Desktop Transactions Win ").Append(AppConst.VERSION_NUMBER).Append(ActivityLog.Delimiter);
          data.Append(process).Append(ActivityLog.Delimiter);
          data.Append(objectName).Append(ActivityLog.Delimiter);
          data.Append(description).Append(ActivityLog.Delimiter);
          data.Append(param1).Append(ActivityLog.Delimiter);
          data.Append(param2).Append(ActivityLog.Delimiter);
          data.Append(param3).Append(ActivityLog.Delimiter);
          data.Append(param4).Append(ActivityLog.Delimiter);
          data.Append(param5).Append(ActivityLog.Delimiter);
          // Positive ids are appended zero-padded to six digits; for example, 42 becomes
          // LOGID000042.
          if (logId > 0)
          {
            data.Append("LOGID").Append(((int) logId).ToString("000000"));
          }

          ProcessQueue(data.ToString());
        }
        catch (Exception ex)
        {
          Logger.WriteException("updateActionLogTxtFile", ex);
        }
      }
    }

    /// <summary>
    /// Holds lines between their enqueue and the drain in ProcessQueue.
    /// </summary>
    static BufferBlock<string> _activityLogQueue = new BufferBlock<string>();

    public static bool EnableAutoUpload { get; set; } = true;

    static async Task ProcessQueue(string logLine = null)
    {
      if (logLine != null)
      {
        _activityLogQueue.SendAsync(logLine);
      }

      // When the upload lock reports a nonzero QueueDepth, this call returns at once and leaves
      // its line in the buffer for a drain already under way or pending.
      if (ActivityLog_UploadLock.QueueDepth > 0)
      {
        return;
      }

      using (var uploadRelease = await ActivityLog_UploadLock.LockAsync())
      {
        string activityFile = GetActivityFile();
        while (_activityLogQueue.Count > 0)
        {
          string logline;
          if (_activityLogQueue.TryReceive(out logline))
          {
            // Each line takes the file lock separately, so GetActivityLogsFromTxtFile can read
            // between appends; the file is reopened, written and flushed for each line.
            using (var fileReleaser = await ActivityLog_FileLock.LockAsync())
            using (StreamWriter writer = File.AppendText(activityFile))
            {
              await writer.WriteAsync(logline);
              await writer.FlushAsync();
            }
          }
          else
          {
            // Count was positive but TryReceive got nothing, so the loop pauses 250 ms before
            // checking again.
            await Task.Delay(250);
          }
        }

        // No upload check runs while a sync is running or starting.
        if (!CommFuncCaller.IsSyncing && !CommFuncCaller.EnteringAutoSync)
        {
          // The first check only starts the clock, so the age rule counts one hour from the first
          // drain after start or after ClearActivity.
          if (!_lastLogUploadTime.HasValue)
          {
            _lastLogUploadTime = DateTime.Now;
          }

          // Example: a 1.5 MB file gives 1572864 / 1048576 = 1.5, which is above 1, so it uploads
          // regardless of age.
          var fileInfo = new FileInfo(activityFile);
          // automatically upload files older than 1 hour OR a file size > 1MB
          if (DateTime.Now.Subtract(_lastLogUploadTime.Value).TotalHours > 1 || (fileInfo.Length / 1048576f) > 1f)
          {
            // ignore the array return from IsInternet calls since we are not showing any UI
            if (CommFuncCaller.IsInternet() && EnableAutoUpload)
            {
              // Started without awaiting, so the drain finishes and releases the upload lock while
              // the upload runs.
              TriggerLogUpload();
            }
          }
        }
      }
    }

    /// <summary>
    /// The time is recorded only after SendActivityLogAsync completes, so a send that throws leaves
    /// the old time and the next drain tries again.
    /// </summary>
    private static async Task TriggerLogUpload()
    {
      await CommFuncCaller.SendActivityLogAsync(true);
      _lastLogUploadTime = DateTime.Now;
    }

    private static DateTime? _lastLogUploadTime = null;

    /// <summary>
    /// Ids longer than 18 characters go into param4 and shorter ones into param3; for example, an
    /// 18-character id lands in param3 and a 19-character one in param4. A null id is passed on as
    /// the object name.
    /// </summary>
    public static void updateActionLog(String process, String objectId, String message, ActivityLog.logid logId)
    {
      if (!string.IsNullOrEmpty(message))
      {
        message = message.Replace("\n", " ");
        message = message.Replace("\r", " ");
      }

      if (objectId != null)
      {
        if (objectId.Length > 18)
        {
          updateActionLog(process, "", message, "", "", "", objectId, "", logId);
        }
        else
        {
          updateActionLog(process, "", message, "", "", objectId, "", "", logId);
        }
      }
      else
      {
        updateActionLog(process, objectId, message, "", "", "", "", "", logId);
      }
    }

    /// <summary>
    /// Every field except objectName is passed through the metadata provider's control-character
    /// filter before the record is built.
    /// </summary>
    public static void updateActionLog(String process, String objectName, String description, String param1, String param2, String param3,
        String param4, String param5, ActivityLog.logid logId)
    {
      IMetadataProvider metadataProvider = MetadataProvider;
      process = metadataProvider.FilterControlChar(process);
      description = metadataProvider.FilterControlChar(description);
      param1 = metadataProvider.FilterControlChar(param1);
      param2 = metadataProvider.FilterControlChar(param2);
      param3 = metadataProvider.FilterControlChar(param3);
      param4 = metadataProvider.FilterControlChar(param4);
      param5 = metadataProvider.FilterControlChar(param5);

      updateActionLogTxtFile(process, objectName, description, param1, param2, param3, param4, param5, logId);
    }

    /// <summary>
    /// Reads under the file lock so it never sees a half-written line; NUL characters are removed,
    /// control characters are filtered, and any read error yields an empty string.
    /// </summary>
    public static async Task<String> GetActivityLogsFromTxtFile()
    {
      using (var fileReleaser = await ActivityLog_FileLock.LockAsync())
      {
        var filePath = GetActivityFile();
        var contents = "";
        if (!string.IsNullOrEmpty(filePath))
        {
          try
          {
            contents = File.ReadAllText(filePath);
            contents = contents.Replace("\0", "");
            contents = MetadataProvider.FilterControlChar(contents);
          }
          catch
          {
            // ignore any exceptions here because they can't be logged anyway
          }
        }

        return contents;
      }
    }

    /// <summary>
    /// Resolves the path anew on each call, so it follows changes to the user data folder.
    /// </summary>
    public static string GetActivityFile()
    {
      ICommonFolderPathProvider pathProvider = CommonFolderPathProvider;
      return Path.Combine(pathProvider.UserDataFolder, pathProvider.ActivityLogFile);
    }

    /// <summary>
    /// Resetting the upload time makes the next drain restart the one-hour clock.
    /// </summary>
    public static void ClearActivity()
    {
      _lastLogUploadTime = null;
    }
  }
}
