/*
 * Reads configuration settings stored as rows in local SQLite tables and exposes them as typed,
 * lazily cached values, with the table named by the settings object name. GetSetting is the single
 * entry point. Under a lock, the first request for an object name creates an empty dictionary for
 * it and fills it through LoadSettings. LoadSettings copies the columns of the row for the user's
 * application profile, or else the row with an empty profile. The text, boolean and integer
 * readers add parsing and message-catalog fallbacks on top of GetSetting, and the properties keep
 * their parsed result in static fields on first read. Clear empties the dictionaries, resets each
 * cached field to null and refreshes the two settings providers, so later reads reload from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace SeltaVo.Settings
{
    /// <summary>
    /// All members are static, so the loaded settings and parsed caches are shared across the whole
    /// process; an instance adds no state of its own.
    /// </summary>
    public class TortenexSettings
    {
        /// <summary>
        /// Settings cache keyed first by settings object name, which is also the SQLite table read,
        /// then by column name, with each value held as the reader's string form.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Properties = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Guards Properties only; the typed caches below are read and written without taking it.
        /// </summary>
        private static readonly Object GetSettingLock = new Object();
        
        /// <summary>
        /// Each nullable field below caches one parsed setting: null means not yet read. The first
        /// getter call fills it and keeps it until Clear sets it back to null.
        /// </summary>
        private static bool? _isChildAccountSectionEnabledInWizards = null;
        private static bool? _isAdvancedSearchEnabled = null;
        private static string _disableSearchTerms = null;

        private static TouchEntryMode? _orderTouchEntryMode = null;
        private static TouchEntryMode? _IMTouchEntryMode = null;
        private static bool? _expDateBypass = null;
        private static bool? _canCreateUnverifiedAccount = null;
        private static bool? _canCreateUnverifiedChildAccount = null;
        private static bool? _canCreateUnverifiedAddress = null;
        private static int? _DCRChangeRequestMode = null;
        private static int? _DCRAlertNumDays = null;
        private static bool? _accountParentDisplay = null;
        private static bool? _kitComponentsFixed = null;
        /// <summary>
        /// Built once by InitAccountRecordTypeIconMap; an empty map still counts as built.
        /// </summary>
        private static Dictionary<string, string> _acctRectypeIconMap = null;
        private static ISet<string> _NASPersonResultFields = null;
        private static ISet<string> _NASBusinessResultFields = null;
        private static ISet<string> _GASPreviewFields = null;
        private static bool? _assignAllTerr = null;
        private static bool? _enableUserAssignedTerr = null;

        private static int? _supportNetworkAddressInheritance = null;
        private static int? _addParentsToTerritory = null;
        /// <summary>
        /// Maps an account record type name to its country codes; an empty list stands for every
        /// country.
        /// </summary>
        private static IDictionary<string, List<string>> _thirdPartyRecordTypes = null;
        /// <summary>
        /// Maps an account record type name to a pair: Key tells whether Value lists the only
        /// countries that match (true) or the countries excluded (false).
        /// </summary>
        private static IDictionary<string, KeyValuePair<bool,List<string>>> _CRMManagedRecordTypes = null;
        private static bool? _enableChildAccount = null;

        private static bool? _enableSLMonitoring = null;
        private static ISet<string> _virtualLotSampleTypes = null;

        private static int? _alignFeedbackMode = null;
        private static int? _kamEnable = null;
        private static string _alignVaultIntergrationId = null;
        private static string _alignServer = null;
        private static string _alignVersion = null;
        private static bool? _enableMySample = null;

        /// <summary>
        /// Resolved from the service locator on every access; no instance is held in a field.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Returns the raw string value of a column, or null when the object's row has no such
        /// column or its value was DB null. The first call for a given sObjectName loads it inside
        /// the lock, so concurrent first callers wait for one load. conn matters only on that first
        /// call; column names match case-sensitively because the dictionary uses the default
        /// comparer.
        /// </summary>
        public static string GetSetting(string setting, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null)
        {
            var returnSetting = (string) null;
            lock (GetSettingLock)
            {
                if (!Properties.ContainsKey(sObjectName))
                {
                    // The entry is added before LoadSettings so the load can fill it, and so a
                    // later request never reloads, even when the load found nothing; only Clear
                    // removes it.
                    Properties.Add(sObjectName, new Dictionary<string, string>());
                    LoadSettings(sObjectName, conn);
                }

                if (Properties[sObjectName].ContainsKey(setting))
                {
                    returnSetting = Properties[sObjectName][setting];
                }
            }

            return returnSetting;
        }

        /// <summary>
        /// Only null falls through to defaultValue; an empty string held for the column is returned
        /// as is.
        /// </summary>
        public static string GetSetting(string setting, string sObjectName, string defaultValue, SQLite.SQLiteConnection conn = null)
        {
            return GetSetting(setting, sObjectName, conn) ?? defaultValue;
        }

        /// <summary>
        /// A value with exactly two ";;"-separated parts is resolved through the message catalog
        /// with def as its fallback: "A;;B" looks up message A in category B. "A" or "A;;B;;C" (one
        /// or three parts) is returned unchanged, and a null or empty setting yields def.
        /// </summary>
        public static string GetTextWithDefault(string setting, string def = null, string sObjectName = "tortenex_settings__v")
        {
            var msg = GetSetting(setting, sObjectName);
            if (!string.IsNullOrEmpty(msg))
            {
                try
                {
                    var separator = new string[] { ";;" };
                    var msgTokens = msg.Split(separator, StringSplitOptions.None);
                    if (msgTokens != null && msgTokens.Length == 2)
                    {
                        return MessageManager.getMessageCatalogWithDefault(msgTokens[0], msgTokens[1], def);
                    }
                    return msg;
                }
                catch (Exception)
                {
                    /* eat the exception.  if exceptions were thrown above,
                       it is obvious that the string is not formed correctly, and
                       we will return the def value anyway */
                }
            }
            return def;
        }

        /// <summary>
        /// Same parsing as GetTextWithDefault, but the raw setting serves as the catalog fallback
        /// and is also what comes back when nothing resolves. An unset setting therefore returns
        /// null and an empty one returns the empty string.
        /// </summary>
        public static string GetText(string setting, string sObjectName = "tortenex_settings__v")
        {
            var msg = GetSetting(setting, sObjectName);
            if (!string.IsNullOrEmpty(msg))
            {
                try
                {
                    var separator = new string[] { ";;" };
                    var msgTokens = msg.Split(separator, StringSplitOptions.None);
                    if (msgTokens != null && msgTokens.Length == 2)
                    {
                        return MessageManager.getMessageCatalogWithDefault(msgTokens[0], msgTokens[1], msg);
                    }
                    return msg;
                }
                catch (Exception)
                {
                    /* eat the exception.  if exceptions were thrown above,
                       it is obvious that the string is not formed correctly, and
                       we will return the raw value anyway */
                }
            }
            return msg;
        }

        /// <summary>
        /// Expects a comma-separated list of message names, then ";;" and one category, and looks
        /// up each name in that category: "a,b;;cat" gives two catalog results. Without ";;", or
        /// with more than one, nothing is looked up and the result is null. An unset setting or a
        /// failed lookup also gives null, so an empty list is never returned.
        /// </summary>
        public static List<string> GetMultiPartText(string setting, string sObjectName = "tortenex_settings__v")
        {
            var msg = GetSetting(setting, sObjectName);
            if (!string.IsNullOrEmpty(msg))
            {
                try
                {
                    var returnList = new List<string>();
                    var separator = new[] { ";;" };
                    var msgTokens = msg.Split(separator, StringSplitOptions.None);
                    var msgValues = msgTokens[0].Split(",", StringSplitOptions.None);
                    foreach(var value in msgValues)
                    {
                        if (msgTokens != null && msgTokens.Length == 2)
                        {
                            returnList.Add(MessageManager.getMessageCatalog(value, msgTokens[1]));
                        }
                    }

                    if (returnList.Count > 0)
                    {
                        return returnList;
                    }
                }
                catch (Exception)
                {
                    /* eat the exception.  if exceptions were thrown above,
                       it is obvious that the string is not formed correctly, and
                       we will return null anyway */
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the value in order: the setting itself; then the catalog entry, only when the
        /// setting is empty and both message name and category are non-empty; then def when both
        /// are empty.
        /// </summary>
        public static bool GetBooleanWithDefault(string setting, string tortenexMsgName, string tortenexMsgCategory, bool def,
            string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null)
        {
            var serverVal = GetSetting(setting, sObjectName, conn);

            if (string.IsNullOrEmpty(serverVal) &&
                !string.IsNullOrEmpty(tortenexMsgName) && !string.IsNullOrEmpty(tortenexMsgCategory))
            {
                serverVal = MessageManager.getMessageCatalog(tortenexMsgName, tortenexMsgCategory);
            }

            if (string.IsNullOrEmpty(serverVal))
            {
                return def;
            }

            // Boolean.TryParse accepts true and false in any letter case and ignores surrounding
            // whitespace.
            if (Boolean.TryParse(serverVal, out var result))
            {
                return result;
            }

            try
            {
                // Reached only for other non-empty text, which returns false here rather than def:
                // "1" or "yes" with def true gives false.
                return string.Equals(serverVal, "true", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
            }

            return def;
        }

        /// <summary>
        /// Empty message name and category turn off the catalog step, so only the setting or def
        /// decides.
        /// </summary>
        public static bool GetBooleanWithDefault(string setting, bool def,
            string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null)
        {
            return GetBooleanWithDefault(setting, string.Empty, string.Empty, def, sObjectName, conn);
        }

        /// <summary>Like GetIntegerWithDefault(setting): an unset setting reads as false.</summary>
        public static bool GetBooleanWithDefault(string setting)
        {
            return GetBooleanWithDefault(setting, false);
        }

        /// <summary>
        /// Same lookup order as GetBooleanWithDefault, but null means no usable value. An unset
        /// setting, an empty catalog result and any text other than true or false, such as "1", all
        /// give null, so callers can tell unset from false.
        /// </summary>
        public static bool? GetBoolean(string setting, string tortenexMsgName, string tortenexMsgCategory,
            string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null)
        {
            var serverVal = GetSetting(setting, sObjectName, conn);

            if (string.IsNullOrEmpty(serverVal) && !string.IsNullOrEmpty(tortenexMsgName) && !string.IsNullOrEmpty(tortenexMsgCategory))
            {
                serverVal = MessageManager.getMessageCatalog(tortenexMsgName, tortenexMsgCategory);
            }

            if (string.IsNullOrEmpty(serverVal))
            {
                return null;
            }

            if (Boolean.TryParse(serverVal, out var result))
            {
                return result;
            }

            try
            {
                if (string.Equals(serverVal, "true", StringComparison.OrdinalIgnoreCase))
                    return true;
                else if(string.Equals(serverVal, "false", StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static bool? GetBoolean(string setting, string sObjectName = "tortenex_settings__v", SQLite.SQLiteConnection conn = null)
        {
            return GetBoolean(setting, string.Empty, string.Empty, sObjectName, conn);
        }

        /// <summary>
        /// Null message name and category skip the catalog step, and the default is 0, so an unset
        /// setting reads as 0.
        /// </summary>
        public static int GetIntegerWithDefault(string setting, string sObjectName = "tortenex_settings__v")
        {
            return GetIntegerWithDefault(setting, null, null, 0, sObjectName);
        }

        public static int GetIntegerWithDefault(string setting, int def, string sObjectName = "tortenex_settings__v")
        {
            return GetIntegerWithDefault(setting, string.Empty, string.Empty, def, sObjectName);
        }

        /// <summary>
        /// Lookup order matches GetBooleanWithDefault. Int32.TryParse returns def instead of
        /// throwing for "1.5", "abc" or a number beyond the Int32 range. This overload takes no
        /// connection, so a first load it triggers uses the provider's connection.
        /// </summary>
        public static int GetIntegerWithDefault(string setting, string tortenexMsgName, string tortenexMsgCategory, int def,
            string sObjectName = "tortenex_settings__v")
        {
            var serverVal = GetSetting(setting, sObjectName);

            if (string.IsNullOrEmpty(serverVal) &&
                !string.IsNullOrEmpty(tortenexMsgName) && !string.IsNullOrEmpty(tortenexMsgCategory))
            {
                serverVal = MessageManager.getMessageCatalog(tortenexMsgName, tortenexMsgCategory);
            }

            if (string.IsNullOrEmpty(serverVal))
            {
                return def;
            }

            try
            {
                int val = 0;
                if (Int32.TryParse(serverVal, out val))
                {
                    return val;
                }
            }
            catch (Exception)
            {
            }

            return def;
        }

        /// <summary>
        /// Converts vault message names for settings to be "__v" suffixed.  Underlying setting implementation
        /// is inconsistent.  Sometimes they are persisted with the __v suffix and sometimes they are not.
        /// </summary>
        public static string ConvertMessageNameToSettings(string tortenexMsgName)
        {
            // Null or empty names come back unchanged, and "name" becomes "name__v" while
            // "name__v" is left as it is.
            if (!string.IsNullOrEmpty(tortenexMsgName) && !tortenexMsgName.EndsWith("__v"))
            {
                tortenexMsgName += "__v";
            }
            return tortenexMsgName;
        }

        /// <summary>
        /// Fills Properties[sObject] from one row of the table named sObject, and only the first
        /// row a query returns is used. Without user info or without the table nothing is added,
        /// and the object reads as empty until Clear. DB null columns are left out so they read as
        /// unset, and query errors are swallowed.
        /// </summary>
        private static void LoadSettings(string sObject, SQLite.SQLiteConnection conn = null)
        {
            var userInfo = MetadataProvider.GetUserInfo();
            if (userInfo == null)
            {
                return;
            }

            // A connection passed in is used as given; otherwise the connection comes from
            // IDbConnectionProvider.
            if (conn == null)
            {
                var dbProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
                conn = dbProvider.SqliteConn;
            }

            var cmd = conn.CreateCommand();
            var foundSetting = false;

            if (conn.DoesTableExist(sObject))
            {
                if (!foundSetting)
                {
                    // Single quotes are doubled so the profile name stays one SQL string literal.
                    // A null profile becomes an empty literal, so this query then matches the same
                    // row as the fallback below.
                    var applicationProfile = userInfo.applicationProfile?.Replace("'", "''");
                    cmd.CommandText = $"Select * from {sObject} where application_profile__v='{applicationProfile}'";
                    try
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                // foundSetting is set before the columns are copied. If copying
                                // throws part way, the columns added so far stay and the fallback
                                // query is skipped.
                                foundSetting = true;
                                for (var i = 0; i < rdr.NumColumns; i++)
                                {
                                    if (!rdr.IsDBNull(i))
                                    {
                                        var value = rdr.ValString(i);
                                        Properties[sObject].Add(rdr.GetName(i), value);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (!foundSetting)
                {
                    // Fallback to the row with an empty application profile, run only when the
                    // profile query read no row or threw before reading one.
                    cmd.CommandText = $"Select * from {sObject} where application_profile__v=''";
                    foundSetting = false;
                    try
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                foundSetting = true;
                                for (var i = 0; i < rdr.NumColumns; i++)
                                {
                                    if (!rdr.IsDBNull(i))
                                    {
                                        var value = rdr.ValString(i);
                                        Properties[sObject].Add(rdr.GetName(i), value);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Parsed once from order_touch_entry_mode__v and cached until Clear; GetIMTouchEntryMode
        /// does the same for its own setting.
        /// </summary>
        public static TouchEntryMode GetOrderTouchEntryMode()
        {
            if (!_orderTouchEntryMode.HasValue)
            {
                _orderTouchEntryMode = ToTouchEntryMode("order_touch_entry_mode__v");
            }
            return _orderTouchEntryMode.Value;
        }

        public static TouchEntryMode GetIMTouchEntryMode()
        {
            if (!_IMTouchEntryMode.HasValue)
            {
                _IMTouchEntryMode = ToTouchEntryMode("im_touch_entry_mode__v");
            }
            return _IMTouchEntryMode.Value;
        }

        /// <summary>
        /// Maps the integer setting to flags: 1 is MassAddLines, 2 is SaveValidLines, 3 is both of
        /// those, and 4 is SaveValidLines with ContractValidLines. Any other number, non-numeric
        /// text or an unset setting gives BasicMode: "3" yields MassAddLines | SaveValidLines, and
        /// "5" yields BasicMode.
        /// </summary>
        private static TouchEntryMode ToTouchEntryMode(string setting)
        {
            var iwValue = GetSetting(setting);
            int mode;
            if (!string.IsNullOrEmpty(iwValue) && Int32.TryParse(iwValue, out mode))
            {
                if (mode == 1)
                    return TouchEntryMode.MassAddLines;
                else if (mode == 2)
                    return TouchEntryMode.SaveValidLines;
                else if (mode == 3)
                    return TouchEntryMode.MassAddLines | TouchEntryMode.SaveValidLines;
                else if (mode == 4)
                    return TouchEntryMode.SaveValidLines | TouchEntryMode.ContractValidLines;
            }
            return TouchEntryMode.BasicMode;
        }

        /// <summary>
        /// When the setting is empty, the value comes from the catalog entry
        /// ENABLE_LICENSE_EXP_DATE_BYPASS in MSG_CAT_TABLET; it is false when both are empty.
        /// </summary>
        public static bool GetExpDateBypass()
        {
            if (!_expDateBypass.HasValue)
            {
                _expDateBypass = GetBooleanWithDefault("enable_license_exp_date_bypass__v",
                    MessageCatalogConstants.ENABLE_LICENSE_EXP_DATE_BYPASS, MessageCatalogConstants.MSG_CAT_TABLET,
                    false);
            }
            return (bool)_expDateBypass;
        }

        /// <summary>
        /// True only when DCRChangeRequestMode is 2, IDataChangeRequestService allows records for
        /// Account, and metadata describes all four network mapping objects. The field is set to
        /// false before the checks run, so if a check throws, later reads return the cached false
        /// until Clear.
        /// </summary>
        public static bool CanCreateUnverifiedAccount
        {
            get
            {
                if (!_canCreateUnverifiedAccount.HasValue)
                {
                    _canCreateUnverifiedAccount = false;
                    var metadata = MetadataProvider;
                    if (DCRChangeRequestMode == 2 &&
                        ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account) &&
                        metadata.GetDescribeObjectResult("network_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_object_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_field_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_reference_mapping__v") != null)
                    {
                        _canCreateUnverifiedAccount = true;
                    }
                }
                return (bool)_canCreateUnverifiedAccount;
            }
        }

        /// <summary>
        /// Same checks as CanCreateUnverifiedAccount, with the service asked about ChildAccount;
        /// the result is cached separately.
        /// </summary>
        public static bool CanCreateUnverifiedChildAccount
        {
            get
            {
                if (!_canCreateUnverifiedChildAccount.HasValue)
                {
                    _canCreateUnverifiedChildAccount = false;
                    var metadata = MetadataProvider;
                    if (DCRChangeRequestMode == 2 &&
                        ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.ChildAccount) &&
                        metadata.GetDescribeObjectResult("network_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_object_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_field_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_reference_mapping__v") != null)
                    {
                        _canCreateUnverifiedChildAccount = true;
                    }
                }
                return (bool)_canCreateUnverifiedChildAccount;
            }
        }

        /// <summary>
        /// Same checks again, asked about Address; each of the three properties caches its own
        /// result.
        /// </summary>
        public static bool CanCreateUnverifiedAddress
        {
            get
            {
                if (!_canCreateUnverifiedAddress.HasValue)
                {
                    _canCreateUnverifiedAddress = false;
                    var metadata = MetadataProvider;
                    if (DCRChangeRequestMode == 2 &&
                        ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Address) &&
                        metadata.GetDescribeObjectResult("network_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_object_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_field_mapping__v") != null &&
                        metadata.GetDescribeObjectResult("network_reference_mapping__v") != null)
                    {
                        _canCreateUnverifiedAddress = true;
                    }
                }
                return (bool)_canCreateUnverifiedAddress;
            }
        }

        /// <summary>
        /// Read from data_change_request_mode__v with no catalog fallback. Unset or unparsable
        /// gives 0, which keeps the three unverified-create properties false.
        /// </summary>
        public static int DCRChangeRequestMode
        {
            get
            {
                if (!_DCRChangeRequestMode.HasValue)
                {
                    _DCRChangeRequestMode = GetIntegerWithDefault("data_change_request_mode__v", null, null,
                        0);
                }
                return (int)_DCRChangeRequestMode;
            }
        }

        /// <summary>
        /// Unset or unparsable reads as 0; cached until Clear.
        /// </summary>
        public static int DCRAlertNumDays
        {
            get
            {
                if (!_DCRAlertNumDays.HasValue)
                {
                    _DCRAlertNumDays = GetIntegerWithDefault("dcr_alert_msg_num_days__v", null, null, 0);
                }
                return (int)_DCRAlertNumDays;
            }
        }

        /// <summary>
        /// Read from network_settings__v rather than the default object, so the first call may load
        /// that table.
        /// </summary>
        public static bool IsNetworkAssigningAllTerrs()
        {
            if (!_assignAllTerr.HasValue)
            {
                _assignAllTerr = GetBooleanWithDefault("network_naw_assign_all_terr__v", false,
                    "network_settings__v");
            }
            return (bool)_assignAllTerr;
        }

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool IsEnableUserAssignedTerr()
        {
            if (!_enableUserAssignedTerr.HasValue)
            {
                _enableUserAssignedTerr = GetBooleanWithDefault("enable_user_assigned_territory__v", false);
            }
            return (bool)_enableUserAssignedTerr;
        }

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool EnableAccountParentDisplay()
        {
            if (!_accountParentDisplay.HasValue)
            {
                _accountParentDisplay = GetBooleanWithDefault("enable_account_parent_display__v", false);
            }
            return (bool)_accountParentDisplay;
        }

        public static bool KitComponentsFixed
        {
            get
            {
                if (!_kitComponentsFixed.HasValue)
                {
                    _kitComponentsFixed = GetBooleanWithDefault("kit_components_fixed__v", false);
                }
                return (bool)_kitComponentsFixed;
            }
        }

        /// <summary>
        /// Parses on first access and afterwards returns the same dictionary instance, so changes a
        /// caller makes to it are seen by later callers until Clear.
        /// </summary>
        public static Dictionary<string, string> AccountRecordTypeIconMap
        {
            get
            {
                InitAccountRecordTypeIconMap();
                return _acctRectypeIconMap;
            }
        }

        /// <summary>
        /// Parses account_record_type_icon_map__v into record type id to link set: "A:1,2;B:2,3"
        /// gives {1: A, 2: A, 3: B}. An entry with no colon, or with an empty side such as "A:", is
        /// skipped. For "A:1:2" only the part after the first colon, "1", is used.
        /// </summary>
        private static void InitAccountRecordTypeIconMap()
        {
            if(_acctRectypeIconMap != null)
            {
                return;
            }
            
            // Assigned before parsing, so even an empty or malformed setting marks the map as
            // built, and it is not parsed again until Clear.
            _acctRectypeIconMap = new Dictionary<string, string>();
            var iconMapSetting = GetTextWithDefault("account_record_type_icon_map__v", string.Empty).Trim();
            if (!string.IsNullOrEmpty(iconMapSetting))
            {
                // Entries are separated by ";".
                var entries = iconMapSetting.Split(";", StringSplitOptions.RemoveEmptyEntries);
                foreach(var entry in entries)
                {
                    var trimmedEntry = entry.Trim();
                    if (string.IsNullOrEmpty(trimmedEntry))
                    {
                        continue;
                    }
                    // A single entry is composed of a link set and a record types set separated by ":".
                    // We get all of the record type ids attached to a link set.
                    var linkSetAndRecordTypes = trimmedEntry.Split(":", StringSplitOptions.RemoveEmptyEntries);
                    if (linkSetAndRecordTypes.Length <= 1)
                    {
                        continue;
                    }
                    var linkSet = linkSetAndRecordTypes[0].Trim();
                    var allRecordTypes = linkSetAndRecordTypes[1].Trim();
                    if (string.IsNullOrEmpty(linkSet) || string.IsNullOrEmpty(allRecordTypes)) 
                    {
                        continue;
                    }
                    var recordTypes = allRecordTypes.Split(",", StringSplitOptions.RemoveEmptyEntries);
                    foreach (var recordType in recordTypes)
                    {
                        var trimmedRecordType = recordType.Trim();
                        if (string.IsNullOrEmpty(trimmedRecordType) || _acctRectypeIconMap.ContainsKey(trimmedRecordType))
                        {
                            continue;
                        }
                        // Record Type Id is used as a key; the first link set listed for it wins.
                        _acctRectypeIconMap.Add(trimmedRecordType, linkSet);
                    }
                }
            }
        }

        /// <summary>
        /// The default list of credentials__v, Specialties and PrimaryParent applies only when the
        /// setting is unset or empty. A setting of only spaces yields an empty set, because
        /// GetTextWithDefault returns it unchanged and GetDelimitedSetting treats whitespace as no
        /// value.
        /// </summary>
        public static ISet<string> NASPersonResultFields
        {
            get
            {
                if (_NASPersonResultFields == null)
                {
                    _NASPersonResultFields = GetDelimitedSetting("nas_person_result_fields__v", "network_settings__v", "credentials__v;Specialties;PrimaryParent", false, ';');
                }
                return _NASPersonResultFields;
            }
        }

        /// <summary>
        /// Same rules as NASPersonResultFields, read from nas_business_result_fields__v.
        /// </summary>
        public static ISet<string> NASBusinessResultFields
        {
            get
            {
                if (_NASBusinessResultFields == null)
                {
                    _NASBusinessResultFields = GetDelimitedSetting("nas_business_result_fields__v", "network_settings__v", "credentials__v;Specialties;PrimaryParent", false, ';');
                }
                return _NASBusinessResultFields;
            }
        }

        /// <summary>
        /// Same default list, but read from gas_preview_fields__v in
        /// global_account_search_settings__v.
        /// </summary>
        public static ISet<string> GASPreviewFields
        {
            get
            {
                if (_GASPreviewFields == null)
                {
                    _GASPreviewFields = GetDelimitedSetting("gas_preview_fields__v", "global_account_search_settings__v", "credentials__v;Specialties;PrimaryParent", false, ';');
                }
                return _GASPreviewFields;
            }
        }

        /// <summary>
        /// Integer from network_settings__v, 0 when unset; cached until Clear.
        /// </summary>
        public static int SupportNetworkAddressInheritance
        {
            get
            {
                if (!_supportNetworkAddressInheritance.HasValue)
                {
                    _supportNetworkAddressInheritance = GetIntegerWithDefault("support_network_address_inheritance__v", null, null, 0, "network_settings__v");
                }
                return _supportNetworkAddressInheritance.Value;
            }
        }

        /// <summary>
        /// Integer from network_settings__v, 0 when unset; cached until Clear.
        /// </summary>
        public static int AddParentsToTerritory
        {
            get
            {
                if (!_addParentsToTerritory.HasValue)
                {
                    _addParentsToTerritory = GetIntegerWithDefault("add_parents_to_territory__v", null, null,
                        0, "network_settings__v");
                }
                return _addParentsToTerritory.Value;
            }
        }

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool EnableChildAccount
        {
            get
            {
                if (!_enableChildAccount.HasValue)
                {
                    _enableChildAccount = GetBooleanWithDefault("enable_child_account__v", false);
                }
                return (bool)_enableChildAccount;
            }
        }

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool EnableSLMonitoring
        {
            get
            {
                if (!_enableSLMonitoring.HasValue)
                {
                    _enableSLMonitoring = GetBooleanWithDefault("enable_sample_limit_monitor__v", false);
                }
                return (bool)_enableSLMonitoring;
            }
        }


        // Returns the set of the values present on a setting delimited by the provided char(s).
        // With useBase the raw setting is read, otherwise the message-resolved text with a default.
        private static ISet<string> GetDelimitedSetting(string name, string objName, string def, bool useBase, params char[] splitChars)
        {
            var value = useBase ?
                GetSetting(name, objName) : 
                GetTextWithDefault(name, def, objName);
            if (string.IsNullOrWhiteSpace(value))
            {
                return new HashSet<string>();
            }
            else 
            {
                // TrimEntries with RemoveEmptyEntries drops blanks and surrounding spaces, and the
                // HashSet drops repeats: " a; b;;a " gives {a, b}.
                return new HashSet<string>(value.Split(splitChars, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
            }
        }
        
        /// <summary>
        /// Variant with a string separator, used where entries are separated by ";;"; single
        /// semicolons then stay inside an entry.
        /// </summary>
        private static ISet<string> GetDelimitedSetting(string name, string objName, string def, bool useBase, string separator)
        {
            var value = useBase ? GetSetting(name, objName) : GetTextWithDefault(name, def, objName);
            if (string.IsNullOrWhiteSpace(value))
            {
                return new HashSet<string>();
            }
            else
            {
                return new HashSet<string>(value.Split(separator,StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Not cached here: each read goes through GetSetting, which serves it from Properties
        /// after the first load. True only for the value 1.
        /// </summary>
        public static bool IsAccountPreviewDuringCreation =>
           GetIntegerWithDefault("acct_preview_during_creation__v",
               null, null, 0, "network_settings__v") == 1;

        /// <summary>
        /// Same setting name, read from tortenex_settings__v instead of network_settings__v.
        /// </summary>
        public static bool IsAccountPreviewDuringCreation_NonNetwork =>
           GetIntegerWithDefault("acct_preview_during_creation__v",
               null, null, 0, "tortenex_settings__v") == 1;

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool IsChildAccountSectionEnabledInWizards
        {
            get
            {
                if (!_isChildAccountSectionEnabledInWizards.HasValue)
                {
                    _isChildAccountSectionEnabledInWizards = GetBooleanWithDefault("enable_child_account_in_wizards__v", false);
                }
                return (bool)_isChildAccountSectionEnabledInWizards;
            }
        }

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool IsAdvancedSearchEnabled
        {
            get
            {
                if (!_isAdvancedSearchEnabled.HasValue)
                {
                    _isAdvancedSearchEnabled = GetBooleanWithDefault("advanced_search__v", false);
                }
                return (bool)_isAdvancedSearchEnabled;
            }
        }

        /// <summary>
        /// Cached once a non-null value is read; a name;;category value is resolved through the
        /// catalog first.
        /// </summary>
        public static string DisableSearchTerms
        {
            get
            {
                if (_disableSearchTerms == null)
                {
                    _disableSearchTerms = GetTextWithDefault("disable_search_terms__v", string.Empty);
                }
                return _disableSearchTerms;
            }
        }
        /// <summary>
        /// Reads the same setting as IsNetworkProximitySearchEnabled: 1 turns this on and 2 turns
        /// that one on, so the two are never true together.
        /// </summary>
        public static bool IsNASLocationAutoPopulation =>
           GetIntegerWithDefault("nas_location_auto_population__v",
               null, null, 0, "network_settings__v") == 1;
        public static bool IsNetworkProximitySearchEnabled =>
           GetIntegerWithDefault("nas_location_auto_population__v",
               null, null, 0, "network_settings__v") == 2;

        /// <summary>
        /// True only for the value 1; read again on every access.
        /// </summary>
        public static bool IsNASDisplayParentHCO =>
            GetIntegerWithDefault("display_parent_hco_names_in_nas__v",
                null, null, 0, "network_settings__v") == 1;

        /// <summary>
        /// Parses ";;"-separated entries of the form recordType:countries, where countries is a
        /// comma list or ALL. For example, "rtA:US,CA;;rtB:ALL;;rtC" gives rtA to [US, CA] and rtB
        /// to [], the empty list meaning every country. rtC has no colon, so its value is empty and
        /// it is dropped.
        /// </summary>
        public static IDictionary<string, List<string>> ThirdPartyRecordTypes
        {
            get
            {
                if (_thirdPartyRecordTypes == null)
                {
                    // Assigned before parsing. If parsing throws, for example when ToDictionary
                    // meets the same record type in two entries, later reads get this empty
                    // dictionary until Clear.
                    _thirdPartyRecordTypes = new Dictionary<string, List<string>>();
                    var recordTypes = GetDelimitedSetting("third_party_managed_account_types__v", "network_settings__v", string.Empty, false, ";;").ToList();
                    if (recordTypes.Count > 0)
                    {
                        // Only the first two colon parts are used, so "rt:US:x" maps rt to US.
                        foreach (var item in recordTypes.Select(x => x.Split(':')).ToDictionary(x => x[0], y => y.Length > 1 ? y[1] : "").Where(z => z.Value != ""))
                        {
                            var countries = new List<string>();
                            if (item.Value != "ALL")
                            {
                                countries = item.Value.Split(',').ToList();
                            }
                            _thirdPartyRecordTypes.Add(item.Key, countries);
                        }
                    }
                }
                return _thirdPartyRecordTypes;
            }
        }


        /// <summary>
        /// Parses crm_managed_account_types__v like ThirdPartyRecordTypes, then combines each entry
        /// with the third-party list for the same record type. Without a third-party entry, ALL
        /// gives (false, []) and a country list gives (true, list). With a third-party entry of
        /// ALL, the record type is left out entirely.
        /// </summary>
        public static IDictionary<string, KeyValuePair<bool, List<string>>> CRMManagedRecordTypes
        {
            get
            {
                if (_CRMManagedRecordTypes == null)
                {
                    _CRMManagedRecordTypes = new Dictionary<string, KeyValuePair<bool, List<string>>>();
                    var recordTypes = GetDelimitedSetting("crm_managed_account_types__v", "network_settings__v", string.Empty, false, ";;").ToList();
                    if (recordTypes.Count > 0)
                    {
                        foreach (var item in recordTypes.Select(x => x.Split(':')).ToDictionary(x => x[0], y => y.Length > 1 ? y[1] : "").Where(z => z.Value != ""))
                        {
                            //This list will HIDE any record type for the specified country code, UNLESS is on the third party list
                            List<string> thirdPartyList = null;
                            // Reading ThirdPartyRecordTypes here builds that cache first if
                            // needed, so it does not matter which property is read first.
                            if (ThirdPartyRecordTypes.ContainsKey(item.Key))
                            {
                                thirdPartyList = ThirdPartyRecordTypes[item.Key];
                            }
                            var countries = new List<string>();
                            var isWhiteList = false;
                            if (item.Value != "ALL")
                            {
                                isWhiteList = true;
                                countries = item.Value.Split(',').ToList();
                            }

                            if (thirdPartyList != null)
                            {
                                if (thirdPartyList.Count == 0)
                                {
                                    continue;
                                }
                                else if (countries.Count == 0)
                                {
                                    // With CRM ALL and third-party [US], this becomes the same
                                    // list instance as the third-party entry, and isWhiteList
                                    // stays false, so every country except US matches.
                                    countries = thirdPartyList;
                                }
                                else
                                {
                                    isWhiteList = true; //If any third party present, force to white list
                                    // For example, CRM US,CA,DE with third-party US leaves a
                                    // whitelist of CA and DE.
                                    foreach (var thirdPartyVal in thirdPartyList)
                                    {
                                        countries.Remove(thirdPartyVal);
                                    }
                                }
                            }
                            _CRMManagedRecordTypes.Add(item.Key, new KeyValuePair<bool, List<string>>(isWhiteList, countries));
                        }
                    }
                }
                return _CRMManagedRecordTypes;
            }
        }

        /// <summary>
        /// Looks up the id as an account__v object type and tests the country against
        /// CRMManagedRecordTypes; an unknown id or an unmapped record type gives false.
        /// </summary>
        public static bool IsCRMManagedRecordType(string userCountryCode, string recordTypeId)
        {
            return IsCRMRecordTypeHit(userCountryCode, recordTypeId, CRMManagedRecordTypes);
        }

        /// <summary>
        /// For network orgs, returns true when the record type is listed and its country list is
        /// empty (ALL) or contains userCountryCode. Unknown or unlisted record types give false.
        /// </summary>
        public static bool IsThirdPartyRecordType(string userCountryCode, string objectTypeId)
        {
            if (!ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkCustomerMasterModeEnabled)
            {
                //If not a network org, treat as if it is a third party record type since the record is always editable
                return true;
            }

            return IsThirdPartyRecordTypeHit(userCountryCode, objectTypeId, ThirdPartyRecordTypes);
            
        }

        /// <summary>
        /// True when either setting resolves to a non-empty string, even one of spaces, whether or
        /// not it parses into any record type entries.
        /// </summary>
        public static bool IsRecordTypeBasedNetworkOrg()
        {
            var TPMgdActTypes = GetTextWithDefault("third_party_managed_account_types__v", string.Empty, "network_settings__v");
            var CRMMgdActTypes = GetTextWithDefault("crm_managed_account_types__v", string.Empty, "network_settings__v");
            if (!string.IsNullOrEmpty(TPMgdActTypes) || !string.IsNullOrEmpty(CRMMgdActTypes))
            {
                return true;
            }
            return false;                
        }

        /// <summary>
        /// Record types are matched by ApiName, with a null ApiName looked up as the empty key.
        /// Country codes are compared exactly, letter case included.
        /// </summary>
        private static bool IsThirdPartyRecordTypeHit(string userCountryCode, string objectTypeId, IDictionary<string, List<string>> mappedRecTypes)
        {
            var accountRecType = MetadataProvider.GetObjectTypeById(objectTypeId, "account__v");
            if (accountRecType == null)
                return false;
            else if (!mappedRecTypes.ContainsKey(accountRecType.ApiName ?? string.Empty))
                return false;

            var countryList = mappedRecTypes[accountRecType.ApiName ?? string.Empty];
            if (countryList.Count == 0 || countryList.Contains(userCountryCode))
                return true;
            return false;
        }

        /// <summary>
        /// With (true, [CA, DE]), only CA and DE return true. With (false, [US]), every country but
        /// US returns true, including a null userCountryCode.
        /// </summary>
        private static bool IsCRMRecordTypeHit(string userCountryCode, string recordTypeId, IDictionary<string, KeyValuePair<bool, List<string>>> mappedRecTypes)
        {
            var accountRecType = MetadataProvider.GetObjectTypeById(recordTypeId, "account__v");
            if (accountRecType == null)
                return false;
            else if (!mappedRecTypes.ContainsKey(accountRecType.ApiName ?? string.Empty))
                return false;

            var countryList = mappedRecTypes[accountRecType.ApiName ?? string.Empty];
            if (countryList.Key) //whitelist
            {
                if (countryList.Value.Contains(userCountryCode))
                    return true;
                return false;
            }
            else //blacklist
            {
                if (!countryList.Value.Contains(userCountryCode))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Empties the settings dictionaries under the lock, then resets each cached field, so the
        /// next read of any setting reloads its table. The two providers are refreshed last, after
        /// this class's caches are already cleared.
        /// </summary>
        public static void Clear()
        {
            lock(GetSettingLock) { 
                Properties.Clear();
            }

            _orderTouchEntryMode = null;
            _expDateBypass = null;
            _accountParentDisplay = null;
            _acctRectypeIconMap = null;
            _NASBusinessResultFields = null;
            _NASPersonResultFields = null;
            _GASPreviewFields = null;
            _assignAllTerr = null;
            _enableUserAssignedTerr = null;
            _DCRChangeRequestMode = null;
            _virtualLotSampleTypes = null;
            _IMTouchEntryMode = null;
            _kitComponentsFixed = null;
            _supportNetworkAddressInheritance = null;
            _addParentsToTerritory = null;
            _DCRAlertNumDays = null;
            _CRMManagedRecordTypes = null;
            _thirdPartyRecordTypes = null;
            _enableChildAccount = null;
            _enableSLMonitoring = null;
            _alignVaultIntergrationId = null;
            _alignFeedbackMode = null;
            _alignServer = null;
            _alignVersion = null;
            _kamEnable = null;
            _enableMySample = null;
            _isChildAccountSectionEnabledInWizards = null;
            _isAdvancedSearchEnabled = null; 
            _disableSearchTerms = null; 
            _canCreateUnverifiedAccount = null;
            _canCreateUnverifiedChildAccount = null;
            _canCreateUnverifiedAddress = null;
            ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().Refresh();
            ServiceLocator.Current.GetInstance<ITortenexSettingsProvider>().Refresh();
        }

        /// <summary>
        /// Reads sample_management_product_types__v raw (useBase true), so no catalog resolution
        /// applies. Entries are split on ';', and an unset value gives an empty set.
        /// </summary>
        public static ISet<string> VirtualLotSampleTypes()
        {
            if (_virtualLotSampleTypes == null)
            {
                _virtualLotSampleTypes = GetDelimitedSetting("sample_management_product_types__v", "tortenex_settings__v", null, true, ';');
            }
            return _virtualLotSampleTypes;
        }

        /// <summary>
        /// From territory_settings__v; 0 when unset; cached until Clear.
        /// </summary>
        public static int AlignFeedbackMode
        {
            get
            {
                if (!_alignFeedbackMode.HasValue)
                {
                    _alignFeedbackMode = GetIntegerWithDefault("align_territory_feedback_mode__v", null, null, 0, "territory_settings__v");
                }
                return (int)_alignFeedbackMode;
            }
        }

        /// <summary>
        /// 0 when unset or unparsable; cached until Clear.
        /// </summary>
        public static int KAMEnable
        {
            get
            {
                if (!_kamEnable.HasValue)
                {
                    _kamEnable = GetIntegerWithDefault("kam_enable__v", null, null, 0);
                }
                return (int)_kamEnable;
            }
        }

        /// <summary>
        /// Null results are not cached, so while the setting is absent each read asks GetSetting
        /// again; once a value exists it is kept until Clear.
        /// </summary>
        public static string AlignVaultIntegrationId
        {
            get
            {
                if(_alignVaultIntergrationId == null)
                {
                    _alignVaultIntergrationId = GetSetting("align_vault_integration_id__v", "territory_settings__v");
                }
                return _alignVaultIntergrationId;
            }
        }

        /// <summary>
        /// Same caching as AlignVaultIntegrationId through ??: a null result is looked up again on
        /// the next read.
        /// </summary>
        public static string AlignServer
        {
            get
            {
                return _alignServer ?? (_alignServer = GetSetting("align_server__v", "territory_settings__v"));
            }
        }

        /// <summary>
        /// Same caching as AlignServer: a null result is looked up again on the next read.
        /// </summary>
        public static string AlignVersion
        {
            get
            {
                return _alignVersion ?? (_alignVersion = GetSetting("align_version__v", "territory_settings__v"));
            }
        }

        /// <summary>
        /// Default false when unset; cached until Clear.
        /// </summary>
        public static bool EnableMySample
        {
            get
            {
                if (!_enableMySample.HasValue)
                {
                    _enableMySample = GetBooleanWithDefault("enable_ipad_mysamples__v", false);
                }
                return (bool)_enableMySample;
            }
        }
    }
}
