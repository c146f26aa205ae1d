/*
 * Builds the application's folder layout under local application data, creating each folder on
 * first request. Per-user folders are derived from UserIdentifier and cached. Changing
 * UserIdentifier clears that cache and pushes a notification, which DbConnectionProvider uses to
 * drop its open connections. Most getters swallow exceptions and return an empty string or the
 * uncreated path instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace Tortenex.CrmDesktop.Services.Core;

public class CommonFolderPathProvider : ICommonFolderPathProvider, IDisposable
{
    private string _userDataFolder = string.Empty;
    private string _vtransUserFolder = string.Empty;
    private readonly Subject<ICommonFolderPathProvider> _userDataFolderChanged = new();
    private string _userIdentifier = string.Empty;

    private string _baseFolder;
    /// <summary>
    /// Records the paths already checked or created, so repeated getter calls skip the
    /// Directory.Exists disk check.
    /// </summary>
    private HashSet<string> _knownPaths = new HashSet<string>();
    
    public string BaseFolder
    {
        get
        {
            if (_baseFolder == null)
            {
                string parentPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                _baseFolder = Path.Combine(parentPath, "VaultCRMData");
                CheckAndCreateFolder(_baseFolder);
            }

            return _baseFolder;
        }
        // Setting this does not clear the cached per-user folders, so set it before any of them
        // are first read.
        set
        {
            _baseFolder = value;
        }
    }

    private const string HTML_FLDR_NAME = "HTML Reports";

    public string VodFolder
    {
        get
        {
            var fPath = "";
            try
            {
                fPath = Path.Combine(BaseFolder, "vod");
                CheckAndCreateFolder(fPath);
            }
            catch (Exception)
            {
            }

            return fPath;
        }
    }

    public string VtransFolder
    {
        get
        {
            try
            {
                return Path.Combine(BaseFolder, "VTrans");
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
    }

    public string UserDataFolder
    {
        get
        {
            var userFolder = VodFolder;
            try
            {
                if (string.IsNullOrEmpty(_userDataFolder))
                {
                    if (!string.IsNullOrEmpty(UserIdentifier))
                    {
                        userFolder = Path.Combine(userFolder, UserIdentifier);
                    }

                    _userDataFolder = userFolder;
                    CheckAndCreateFolder(_userDataFolder);
                }
            }
            catch (Exception)
            {
            }

            return _userDataFolder;
        }
    }

    public string VTransUserFolder
    {
        get
        {
            var transUserFolder = "VTrans";
            try
            {
                if (string.IsNullOrEmpty(_vtransUserFolder))
                {
                    if (!string.IsNullOrEmpty(UserIdentifier))
                    {
                        transUserFolder = transUserFolder + "\\" + UserIdentifier;
                    }

                    _vtransUserFolder = Path.Combine(BaseFolder, transUserFolder);
                    CheckAndCreateFolder(_vtransUserFolder);
                }
            }
            catch (Exception)
            {
            }

            return _vtransUserFolder;
        }
    }

    /// <summary>
    /// These derived folders are not created here, so callers must create them before writing into
    /// them.
    /// </summary>
    public string ContentFolder => Path.Combine(UserDataFolder, "Content");

    public string MediaFolder => Path.Combine(UserDataFolder, "Media");
    
    public string HtmlReportsFolder => Path.Combine(UserDataFolder, HTML_FLDR_NAME);

    public string HtmlReportsFolderName => HTML_FLDR_NAME;
    
    public string ProcessedFolder => Path.Combine(VTransUserFolder, "Processed");

    public string SentToServerFolder => Path.Combine(VTransUserFolder, "SentToServer");

    public string ActivityLogFile => "activityLog.txt";

    /// <summary>
    /// Setting a different value clears both cached user folders so they are rebuilt on next
    /// access. The Subject then calls subscribers synchronously, before the setter returns. Setting
    /// the same value does nothing.
    /// </summary>
    public string UserIdentifier
    {
        get => _userIdentifier; set
        {
            if (_userIdentifier != value)
            {
                _userIdentifier = value;
                _userDataFolder = string.Empty;
                _vtransUserFolder = string.Empty;
                _userDataFolderChanged.OnNext(this);
            }
        }
    }

    public IObservable<ICommonFolderPathProvider> UserDataFolderChangedObservable => _userDataFolderChanged.AsObservable();

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _userDataFolderChanged.Dispose();
        }
    }
    
    /// <summary>
    /// The path is recorded only after the existence check or creation succeeds, so a path whose
    /// creation failed is retried on the next call.
    /// </summary>
    private void CheckAndCreateFolder(string folderPath)
    {
        if (_knownPaths.Contains(folderPath))
        {
            return;
        }

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        _knownPaths.Add(folderPath);
    }
}
