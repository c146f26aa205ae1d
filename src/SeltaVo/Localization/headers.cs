using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.Localization
{
    /// <summary>
    /// Each property looks the text up again on every read. The third argument is the English
    /// default used when the catalog has no entry for the name and category. Changes to the catalog
    /// are therefore seen without caching.
    /// </summary>
    public static class MyAccountsMessageManager
    {
        public static string AllAccountsMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("ALL_ACCOUNTS", "MyAccounts", "All Accounts", Array.Empty<string>()); }
        }

        public static string MyAccountsMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("MY_ACCOUNTS", "MyAccounts", "My Accounts", Array.Empty<string>()); }
        }
    }
}

namespace SeltaVo.Localization
{
    public static class SamplesManagementMessageManager
    {
        public static string MySamplesMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("MY_SAMPLES", "SAMPLES_MGMT", "My Samples", Array.Empty<string>()); }
        }
    }
}

namespace SeltaVo.Localization
{
    public static class SurveysMessageManager
    {
        /// <summary>
        /// The key and category differ from the property name. Keep the "ENHNCD_COACHING_TAB_NAME"
        /// and "Surveys" pair as is, or the lookup falls back to the default text.
        /// </summary>
        public static string EnhncdCoachingTabNameMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("ENHNCD_COACHING_TAB_NAME", "Surveys", "Coaching Reports", Array.Empty<string>()); }
        }
    }
}

namespace SeltaVo.Localization
{
    /// <summary>
    /// Names and categories here use the lowercase "__v" form, unlike the uppercase keys in the
    /// other message classes. They must match the catalog exactly.
    /// </summary>
    public static class XPagesMessageManager
    {
        public static string InvalidPageUrlMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("invalid_page_url__v", "xpages__v", "The page cannot be loaded because the URL is not valid (wrong protocol, etc).", Array.Empty<string>()); }
        }

        public static string NoNetworkMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("no_network__v", "xpages__v", "The page cannot be loaded because there is no network connection.", Array.Empty<string>()); }
        }

        public static string PageLoadErrorTitleMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("page_load_error_title__v", "xpages__v", "Could Not Load Page", Array.Empty<string>()); }
        }

        public static string PageMisconfiguredMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("page_misconfigured__v", "xpages__v", "This page cannot be displayed because it is not configured properly. Please contact your administrator.", Array.Empty<string>()); }
        }

        public static string ServerCouldNotBeReachedMessage
        {
            get { return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("server_could_not_be_reached__v", "xpages__v", "The server could not be reached.", Array.Empty<string>()); }
        }
    }
}

namespace SeltaVo.Database
{
    public class DatabaseNewNameHelpers
    {
        private static long _counter = -1L;
        private static readonly object _counterLock = new object();

        /// <summary>
        /// Resolved from the service locator on every access, so it always reflects the current
        /// registration rather than a value captured at startup.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider DbConnectionProvider
        {
            get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider>(); }
        }

        /// <summary>
        /// Pads the counter with leading zeros to nine digits after the prefix. For example, prefix
        /// "AC" and counter "42" give "AC000000042". A counter of nine or more digits gets no
        /// padding and is never cut short.
        /// </summary>
        public static string getNewName(string prefix)
        {
            string name = prefix;
            string counter = getNextCounterValue();
            for (int i = counter.Length; i < 9; i++)
            {
                name += "0";
            }
            name += counter;
            return name;
        }

        /// <summary>
        /// Same as the one-argument overload, but it always takes the next value from the given
        /// connection and then moves the in-memory counter up to that value. The calling code's own
        /// connection or lock stays in charge.
        /// </summary>
        public static string getNewName(string prefix, SQLite.SQLiteConnection conn)
        {
            string name = prefix;
            string counter = getNextCounterValue(conn);
            long taken;
            if (long.TryParse(counter, out taken))
            {
                lock (_counterLock)
                {
                    if (_counter >= 0L && taken > _counter)
                    {
                        _counter = taken;
                    }
                }
            }
            for (int i = counter.Length; i < 9; i++)
            {
                name += "0";
            }
            name += counter;
            return name;
        }

        /// <summary>
        /// Pads to the given width instead of nine. With length 0 or less, or a counter already
        /// that long, no zeros are added.
        /// </summary>
        public static string getNewName(string prefix, int length)
        {
            string name = prefix;
            string counter = getNextCounterValue();
            for (int i = counter.Length; i < length; i++)
            {
                name += "0";
            }
            name += counter;
            return name;
        }

        /// <summary>
        /// Only the first call in the process reads the value from the database. After that, each
        /// call adds one in memory and returns at once. A background task then inserts a row, so
        /// the table's rowid keeps pace for later sessions and for the connection overload.
        /// </summary>
        public static string getNextCounterValue()
        {
            // A failed database call throws before _counter is set, so it stays below zero and
            // the next call reads the table again.
            lock (_counterLock)
            {
                if (_counter < 0L)
                {
                    long.TryParse(getNextCounterValue(DbConnectionProvider.SqliteConn), out _counter);
                }
                else
                {
                    _counter++;
                    // The insert runs on a separate task, so the caller does not wait on the database.
                    // The returned value comes only from the in-memory counter, not from this insert.
                    Task task = new Task(() =>
                    {
                        SQLite.SQLiteConnectionWithLock connection = DbConnectionProvider.SqliteConn;
                        // Takes the connection's lock so this insert and the rowid read that follows
                        // are not interleaved with other work on the shared connection.
                        using (connection.Lock(true))
                        {
                            getNextCounterValue(connection);
                        }
                    });
                    task.Start();
                }
                return _counter.ToString();
            }
        }

        /// <summary>
        /// Gets a fresh unique number by inserting an empty row and reading its rowid. The inserted
        /// rows are never removed here, so the table grows by one row per call.
        /// </summary>
        public static string getNextCounterValue(SQLite.SQLiteConnection conn)
        {
            SQLite.SQLiteCommand command = new SQLite.SQLiteCommand(conn);
            command.CommandText = "insert into IdCounter (data) values ('')";
            string value = "";
            try
            {
                command.ExecuteNonQuery();
                // last_insert_rowid() is scoped to the connection, so it must run on the same
                // connection as the insert just before it.
                command.CommandText = "select last_insert_rowid()";
                using (SQLite.SQLiteDataReader reader = command.ExecuteReader(false))
                {
                    if (reader.Read())
                    {
                        value = reader.ValString(0);
                    }
                }
            }
            catch (Exception ex)
            {
                SeltaVo.Service.Logger.WriteException("getNextCounterValue", ex);
                throw;
            }
            return value;
        }
    }
}

namespace SeltaVo.Auth
{
    public class SessionRequestInfo
    {
        public string LogonUrl { get; set; }
        public System.Collections.Generic.Dictionary<string, string> RequestParameters { get; set; }
    }
}

namespace SeltaVo.Auth
{
    /// <summary>
    /// Holds only a constant, used as a shared tag value for authentication log entries.
    /// </summary>
    public struct AuthLoggerConts
    {
        public const string Authentication = "Authentication";
    }
}

namespace SeltaVo.Auth
{
    public interface IAuthLogger
    {
        void Critical(string tag, string message);
        void Debug(string tag, string message);
        void Error(string tag, string message);
        void Info(string tag, string message);
        void Warn(string tag, string message);
        void WriteException(string tag, System.Exception ex);
    }
}

namespace SeltaVo.Auth
{
    public interface ICommFuncCaller
    {
        bool EnteringAutoSync { get; }
        bool IsInternet();
        bool IsOverAccountLimit { get; set; }
        bool IsSyncing { get; }
        HashSet<string> IdSyncObjects { get; }
        int DownloadCount { get; set; }
        string IsOverAccountErrorMessage { get; set; }
        List<string> ShapeChangedObjects { get; }
        List<string> SyncWarnings { get; }
        string SyncId { get; }
        Task SendActivityLogAsync(bool cleanupTextFileOnly);
        SeltaVo.Sync.SyncStats SyncStats { get; }
        /// <summary>
        /// Returns a success flag paired with a string, for the given record id and object type.
        /// </summary>
        Task<(bool isSuccess, string error)> UploadObjectTransaction(string id, string objectType);
        void ResetSessionId();
        /// <summary>
        /// The optional flag separates third-party authentication errors from the default case.
        /// </summary>
        void SetAuthError(bool isThirdPartyAuthError = false);
        void SetSesssionRequestExceptionLog(Exception exception);
        void UpdateDownloadCount();
    }
}

namespace SeltaVo.Cache
{
    public interface IAccountViewCountCache
    {
        /// <summary>
        /// Counts are keyed by the pair of territory key and view id. GetViewCount returns null
        /// where SetViewCount has not stored a count for that pair.
        /// </summary>
        bool ContainsKey(string territoryKey, string viewId);
        bool IsEmpty { get; }
        int? GetViewCount(string territoryKey, string viewId);
        void Clear();
        void SetViewCount(string territoryKey, string viewId, int viewCount);
    }
}

namespace SeltaVo.Localization
{
    public enum MessageCategory
    {
        Unknown = 0,
        Sample_Opt_In = 1,
        Sync = 2
    }
}

namespace SeltaVo.Localization
{
    public enum SampleOptInMessageName
    {
        Unknown = 0,
        SAMPLE_OPT_IN = 1,
        SAMPLE_OPT_IN_CONSENT = 2,
        SAMPLE_OPT_IN_CONSENT_REQUIRED = 3,
        SAMPLE_OPT_IN_DISCLAIMER = 4,
        SAMPLE_OPT_IN_EXPIRATION = 5,
        SAMPLE_OPT_IN_REQUIRED = 6,
        SAMPLE_OPT_IN_SIGNATURE_REQUIRED = 7,
        SAMPLE_OPT_IN_VALID = 8
    }
}

namespace SeltaVo.Localization
{
    public enum SyncMessageName
    {
        Unknown = 0,
        VIEW_ERRORS = 1
    }
}

namespace SeltaVo.Metadata
{
    public enum eObjectState
    {
        VIEW = 0,
        EDIT = 1,
        NEW = 2,
        CLONE = 3,
        VIEW_LIST = 4,

        // The names VMBase, its view models and TortenexPage use for the five states above:
        // Details and ViewAll show a record or its full view, Insert and Clone start a new one.
        Details = VIEW,
        View = VIEW,
        Edit = EDIT,
        Insert = NEW,
        New = NEW,
        Add = NEW,
        Clone = CLONE,
        ViewAll = VIEW_LIST,

        // States of their own: a record created from research, edited or viewed from My Data or
        // data search (TortenexPage tells these apart from the five above).
        CreateFromResearch = 6,
        EditFromMyData = 7,
        ViewFromMyData = 8,
        ViewFromDataSearch = 9,
        // A record shown in a modal page (the media library hides its tabs for it).
        ViewModal = 10,
        // NavigationService: the state of a related list (its page is built from a fresh view model).
        Unknown = 11,
        // NavigationHistory: a call, call key message or matrix call step (only a detail step
        // with a record is stacked on it), and a CLM slide detail (its title names the slide).
        Call2 = 12,
        CallKeyMessage = 13,
        MatrixCall2 = 14,
        CLMSlideDetail = 15,
        // OverlayNavigationService: a new child record, rebuilt when the overlay goes back to it.
        NewForChild = 16,
        // VMCallReport.10: a planned call, and the discussions and follow-ups made for it.
        Planned = 17,
        // VMOrder.5: a new order made when an order's record type is switched (master edit).
        MasterEdit = 18,

        // Names other view models and pages read for the five states above (aliases).
        // Record shown for viewing: NavigationService, VMCalendarItem, call/order/contract pages
        // and sections, the NAW, EM, sample, medical inquiry and insight view models.
        Read = VIEW,
        READ = VIEW,
        Detail = VIEW,
        Normal = VIEW,
        NORMAL = VIEW,
        Display = VIEW,
        e_Display = VIEW,
        eView = VIEW,
        eDetailView = VIEW,
        eViewMode = VIEW,
        ViewMode = VIEW,
        ViewOnly = VIEW,
        Viewing = VIEW,
        MODE_VIEW = VIEW,
        MVIEW = VIEW,
        eSTATE_DETAIL = VIEW,
        OS_DETAIL = VIEW,
        vsPresent = VIEW,
        ReadOnly = VIEW,
        Readonly = VIEW,
        READONLY = VIEW,
        READ_ONLY = VIEW,
        OBJECT_STATE_READONLY = VIEW,
        eObjectState_READONLY = VIEW,
        Existing = VIEW,
        EXISTING = VIEW,
        UNCHANGED = VIEW,
        Unchanged = VIEW,
        Persisted = VIEW,
        Persist = VIEW,
        LoadedFromDB = VIEW,
        Review = VIEW,
        READ_WITH_FULL_FIELDS = VIEW,
        Default = VIEW,
        MasterDetail = VIEW,
        NeedsLoad = VIEW,
        OBJECT_IMMUTABLE = VIEW,
        Passive = VIEW,
        PageFlow = VIEW,
        Static = VIEW,
        Locked = VIEW,
        TortenexObjectView = VIEW,
        TortenexObjectViewHistory = VIEW,
        ViewPageCheckOutBeforeEdit = VIEW,
        // VMAccountPlanList: EX views an account plan in its popup, EC edits it.
        EX = VIEW,
        ostNormal = VIEW,
        EC = EDIT,
        // ChildAccountTSFSection: the read-only state of a record in a modal page.
        eObjectState_READONLY_MODAL = ViewModal,
        // Record being edited: VMErrors, VMCallReport, VMKeyStakeholder, VMDocumentedInterest,
        // VMEMManageSheet, NAWDetailControl, sample, contract and order view models.
        Edit_Mode = EDIT,
        EditMode = EDIT,
        eEdit = EDIT,
        editState = EDIT,
        Editing = EDIT,
        EDITING = EDIT,
        Editable = EDIT,
        EDITABLE = EDIT,
        Edited = EDIT,
        EditDraft = EDIT,
        EDIT_DRAFT = EDIT,
        MODIFY = EDIT,
        MODIFIED = EDIT,
        OBJECTSTATE_EDIT = EDIT,
        Updated = EDIT,
        UPDATED = EDIT,
        Update = EDIT,
        // New record: VMAccounts, call, order, sample, survey, NAS and child account code; Create
        // is what the account page, SOI, approved email, medical inquiry and KOL pages ask for.
        Create = NEW,
        ADD = NEW,
        ADDING = NEW,
        Adding = NEW,
        Added = NEW,
        AddNew = NEW,
        AddMode = NEW,
        INSERT = NEW,
        eNew = NEW,
        newState = NEW,
        vsNew = NEW,
        eSTATE_NEW = NEW,
        eObjectState_NEW = NEW,
        eObjectState_New = NEW,
        CreateNew = NEW,
        Create_New = NEW,
        Created = NEW,
        Creating = NEW,
        ToBeCreated = NEW,
        // MCallPlanning builds a new call only to read its record defaults; MCCPTargetsRelatedList
        // asks for the create layout.
        recordDefaults = NEW,
        AllCreate = NEW,
        // VMMedicalInqFFResponse: a brand-new reply in setup (new replies are made in NEW).
        ostSetup = NEW,
        // Copied record: NavigationService, VMOrder, VMSampleInventory, TortenexPageBuilder.
        Copy = CLONE,
        Duplicate = CLONE,
        Duplicating = CLONE,
        eCloned = CLONE,
        CreateNewFromCopy = CLONE,

        // States of their own read by the view (nothing sets the distinct ones yet):
        // AccountTerritoryFieldsControlSection: a record still loading (read-only like viewing).
        Loading = 19,
        // CallDateOrDateTimePageField: a call in call mode (date prompts apply as for a new call).
        CALLMODE = 20,
        // EnhancedCallObjectiveFilters / CallTerritoryPageField: the VIMAC and MASTER call states.
        VIMAC = 21,
        MASTER = 22,
        // MISignaturePage: a new inquiry not saved yet, which is NEW.
        NEW_UNSAVED = NEW,
        // OrderRecordTypePageField / OrderSection: an order of a multi-call objective that was
        // submitted or suspended.
        MultiCallObjSUBMITTED = 24,
        MultiCallObjSUSPENDED = 25,
        // SurveyTargetExecutionPage: a survey target view model made with no state.
        eObjStateNone = 26,
        // NAWDetailPage, MyProfilePage, VChildAccountPage, VMNAWAccountsSoundex: a loaded, active
        // record shown for viewing.
        Loaded = VIEW,
        Active = VIEW,
        // MISignaturePage: a new inquiry saved by its signature page, then edited again.
        MODIFIED_SAVED = EDIT,

        // States of their own read by the view models (nothing sets them yet): VMCallReport.2 a
        // call being signed, VMCallReport.7 a call in error, CallObjectiveLaunchAction an objective
        // marked for delete, VMAccountRecordType a layout read only for its actions (describe),
        // RepoPricingRules a reset order, OverlayNavigationService a step to continue.
        Signing = 27,
        Error = 28,
        DELETE = 29,
        DESCRIBE = 30,
        Reset = 31,
        Continue = 32,
        // No state: the scheduler asks for call objectives and layouts with it, call objectives
        // are made with it (the same as eObjStateNone).
        None = eObjStateNone,
        NONE = eObjStateNone,
        // A saved record opened for review (locked orders, saved calls before they are made
        // editable), a call after its save (Refresh) and a record loaded to open (LOAD): shown
        // for viewing.
        Saved = VIEW,
        Refresh = VIEW,
        LOAD = VIEW,
        // A call being submitted (VMCallReport.11 reads it with Edit) and a consent source view
        // model prepared for its field to be edited and saved (VMConsentSource).
        Submit = EDIT,
        _PREPARE = EDIT
    }
}

namespace SeltaVo.Metadata
{
    public interface IMetadataFuncManager
    {
        global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult describeSObject(string objectName);
        bool doesFieldExist(string sObjectType, string fieldName);
        global::Metadata.SeltaVo.Metadata.VaultObject.Field getFieldDefn(string sObjectType, string fieldName, bool caseSensitive = true);
    }
}

namespace SeltaVo.Service
{
    public interface IActivityLogAgent
    {
        bool EnableAutoUpload { get; set; }
        Tortenex.CrmDesktop.Common.Features.AsyncLock ActivityLog_FileLock { get; }
        Tortenex.CrmDesktop.Common.Features.AsyncLock ActivityLog_UploadLock { get; }
        void ClearActivity();
        System.Threading.Tasks.Task<string> GetActivityLogsFromTxtFile();
        string GetActivityFile();
        void updateActionLog(string process, string objectId, string message, ActivityLog.logid logId);
        void updateActionLog(string process, string objectName, string description, string param1, string param2, string param3, string param4, string param5, ActivityLog.logid logId);
    }
}

namespace SeltaVo.Service
{
    public interface IActivityLogWrapper
    {
        System.Threading.Tasks.Task<bool> CleanUpActivityLog(bool cleanupTextFileOnly = false);
        System.Threading.Tasks.Task<string> GetActivityLogsFromTxtFile();
        void WriteToActivityLog(string process, string description, string syncId = "");
        void WriteToActivityLog(string process, string objectName, string description, string syncId);
        void WriteToActivityLog(string process, string objectName, string description, string syncId, string retryCount);
        void WriteToActivityLog(string process, string objectId, string description, string syncId, ActivityLog.logid logId);
        void WriteToActivityLog(string process, string objectName, string description, string param1, string param2, string param3, string param4, string param5, ActivityLog.logid logId = ActivityLog.logid.noId);
    }
}

namespace SeltaVo.Settings
{
    public interface IDefaultMessageUpdater
    {
        void UpdateDefaultsAfterLoad();
    }
}

namespace SeltaVo.Settings
{
    public interface IMessageManagerAgent
    {
        /// <summary>
        /// Unlike the static lookup used above, this takes the connection explicitly, so the caller
        /// can read messages on a connection it already holds.
        /// </summary>
        string getMessageCatalogWithDefault(SQLite.SQLiteConnection conn, string name, string category, string def, params string[] bindVals);
    }
}

namespace SeltaVo.Settings
{
    /// <summary>
    /// Values are bit flags meant to be combined. BasicMode is 0, the empty set, so test the other
    /// modes with HasFlag or a bitwise AND, not equality. The bits are 1, 2, 4, 8, 16, 32, 64 and 128,
    /// so a new mode needs an unused power of two.
    /// </summary>
    [System.Flags]
    public enum TouchEntryMode
    {
        BasicMode = 0,
        MassAddLines = 1,
        SaveValidLines = 16,
        ContractValidLines = 2,
        AutoAdd = 4,                // VMOrder.AutoAddOrderLines: add lines to an empty order
        ReadOnly = 8,               // VMOrder.CustomValidations: read-only touch entry
        HelicopterView = 32,        // VMOrder.2 OpenHelicopterViewByDefault: open in helicopter view
        SearchHelicopterView = 64,  // VMOrder.2: helicopter view opened from search
        TapAutomaticQuantity = 128, // VMOrder.5: tap adds lines with an automatic quantity
        None = BasicMode,           // alias: VMOrder.8 tests "(mode & AutoAdd) == None"
        // VMInvMon: inventory lines restricted to the contract's lines (setting 4), or a line
        // added for every product (settings 1 and 3).
        Restricted = ContractValidLines,
        NonRestricted = MassAddLines,
        // VMOrder.12 DiscardBeforeSave: lines entered by barcode scan.
        Barcode = 256,
        // OrderProductSearch: remote order entry (lines are marked changed when sent to the portal).
        RemoteEntry = 512
    }

    public interface ISettingsHandler
    {
        ISet<string> VirtualLotSampleTypes();
        TouchEntryMode GetOrderTouchEntryMode();
        TouchEntryMode GetIMTouchEntryMode();
        bool GetExpDateBypass();
        /// <summary>
        /// Most members default the settings object name to "tortenex_settings__v". Pass another
        /// name only to read settings stored on a different object. A null connection is the
        /// default.
        /// </summary>
        string GetSetting(string settingName, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null);
        string GetTextWithDefault(string settingName, string defaultValue, string sObjectName = "tortenex_settings__v");
        string GetText(string settingName, string sObjectName = "tortenex_settings__v");
        List<string> GetMultiPartText(string settingName, string sObjectName = "tortenex_settings__v");
        bool GetBooleanWithDefault(string settingName, string tortenexMsgName, string tortenexMsgCategory, bool defaultValue, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null);
        bool GetBooleanWithDefault(string settingName, bool defaultValue, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null);
        bool? GetBoolean(string settingName, string tortenexMsgName, string tortenexMsgCategory, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null);
        bool? GetBoolean(string settingName, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null);
        int GetIntegerWithDefault(string settingName, string tortenexMsgName, string tortenexMsgCategory, int defaultValue, string sObjectName = "tortenex_settings__v");
        string ConvertMessageNameToSettings(string tortenexMsgName);
        bool IsAccountPreviewDuringCreation { get; }
        bool IsAccountPreviewDuringCreation_NonNetwork { get; }
        bool IsAdvancedSearchEnabled { get; }
        string DisableSearchTerms { get; }
        bool IsChildAccountSectionEnabledInWizards { get; }
        bool IsEnableUserAssignedTerr();
        bool IsNASDisplayParentHCO { get; }
        bool IsNASLocationAutoPopulation { get; }
        bool IsNetworkAssigningAllTerrs();
        bool IsNetworkProximitySearchEnabled { get; }
        bool IsRecordTypeBasedNetworkOrg();
        void Clear();
        Dictionary<string, string> AccountRecordTypeIconMap { get; }
        IDictionary<string, List<string>> ThirdPartyRecordTypes { get; }
        IDictionary<string, KeyValuePair<bool, List<string>>> CRMManagedRecordTypes { get; }
        ISet<string> NASPersonResultFields { get; }
        ISet<string> NASBusinessResultFields { get; }
        bool EnableAccountParentDisplay();
        int DCRChangeRequestMode { get; }
        int DCRAlertNumDays { get; }
        bool KitComponentsFixed { get; }
        int SupportNetworkAddressInheritance { get; }
        int AddParentsToTerritory { get; }
        bool EnableChildAccount { get; }
        bool EnableSLMonitoring { get; }
        int AlignFeedbackMode { get; }
        int KAMEnable { get; }
        string AlignVaultIntegrationId { get; }
        string AlignServer { get; }
        string AlignVersion { get; }
        bool EnableMySample { get; }
    }
}

namespace SeltaVo.Settings
{
    public interface ITortenexMessageManager
    {
        string GetMessageCatalogWithDefault(string name, string category, string def, params string[] bindVals);
        string GetMessageCatalog(string name, string category, params string[] bindVals);
    }
}

namespace SeltaVo.Settings
{
    public interface ITortenexSettingsManager
    {
        string GetText(string setting);
        string GetText(string setting, string sObjectName);
        bool IsAdvancedSearchEnabled { get; }
        string DisableSearchTerms { get; }
    }
}

namespace SeltaVo.Utils
{
    public interface IUserContentConstants
    {
        string VMOBILE_IMAGE_HOME { get; }
        string VMOBILE_IMAGE_HOME_DOT { get; }
    }
}
