/*
 * Gives project code one shared entry point for settings: SettingsManager.Instance builds one
 * SettingsManager on first use and passes every property and method to the ISettingsHandler held
 * in _agent. By default _agent is a ProductionSettingsAgent, which in turn reads the static
 * TortenexSettings, so a call goes SettingsManager to agent to TortenexSettings with no caching at
 * any step. The two test hooks swap _agent on the single shared instance, so a replacement stays
 * in effect for every caller until the reset hook puts a new ProductionSettingsAgent back.
 */
using System.Collections.Generic;

using SQLite;

namespace SeltaVo.Settings
{
    /// <summary>
    /// Default ISettingsHandler that forwards every member to the static TortenexSettings; it holds
    /// no state of its own.
    /// </summary>
    public class ProductionSettingsAgent : ISettingsHandler
    {
        /// <summary>
        /// Each getter in this class reads TortenexSettings at the moment it is called and keeps
        /// nothing, so a value changed in the store shows up on the very next read through this
        /// agent.
        /// </summary>
        public int DCRChangeRequestMode
        {
            get
            {
                return TortenexSettings.DCRChangeRequestMode;
            }
        }
        public int DCRAlertNumDays
        {
            get
            {
                return TortenexSettings.DCRAlertNumDays;
            }
        }
        public bool KitComponentsFixed
        {
            get
            {
                return TortenexSettings.KitComponentsFixed;
            }
        }
        public Dictionary<string, string> AccountRecordTypeIconMap
        {
            get
            {
                // Returns the store's own collection, not a copy taken here, so callers that
                // modify it act on what TortenexSettings returned.
                return TortenexSettings.AccountRecordTypeIconMap;
            }
        }
        public ISet<string> NASPersonResultFields
        {
            get
            {
                return TortenexSettings.NASPersonResultFields;
            }
        }
        public ISet<string> NASBusinessResultFields
        {
            get
            {
                return TortenexSettings.NASBusinessResultFields;
            }
        }
        public int SupportNetworkAddressInheritance
        {
            get
            {
                return TortenexSettings.SupportNetworkAddressInheritance;
            }
        }
        public int AddParentsToTerritory
        {
            get
            {
                return TortenexSettings.AddParentsToTerritory;
            }
        }
        public bool EnableChildAccount
        {
            get
            {
                return TortenexSettings.EnableChildAccount;
            }
        }
        public bool EnableSLMonitoring
        {
            get
            {
                return TortenexSettings.EnableSLMonitoring;
            }
        }
        public bool IsAccountPreviewDuringCreation
        {
            get
            {
                return TortenexSettings.IsAccountPreviewDuringCreation;
            }
        }
        public bool IsAccountPreviewDuringCreation_NonNetwork
        {
            get
            {
                return TortenexSettings.IsAccountPreviewDuringCreation_NonNetwork;
            }
        }
        public bool IsChildAccountSectionEnabledInWizards
        {
            get
            {
                return TortenexSettings.IsChildAccountSectionEnabledInWizards;
            }
        }
        public bool IsAdvancedSearchEnabled
        {
            get
            {
                return TortenexSettings.IsAdvancedSearchEnabled;
            }
        }
        public string DisableSearchTerms
        {
            get
            {
                return TortenexSettings.DisableSearchTerms;
            }
        }
        public bool IsNASLocationAutoPopulation
        {
            get
            {
                return TortenexSettings.IsNASLocationAutoPopulation;
            }
        }
        public bool IsNetworkProximitySearchEnabled
        {
            get
            {
                return TortenexSettings.IsNetworkProximitySearchEnabled;
            }
        }
        public bool IsNASDisplayParentHCO
        {
            get
            {
                return TortenexSettings.IsNASDisplayParentHCO;
            }
        }
        /// <summary>
        /// Like the other collection properties, this passes on whatever object TortenexSettings
        /// returns, so a change a caller makes to it acts on that object rather than on a copy
        /// taken here.
        /// </summary>
        public IDictionary<string, List<string>> ThirdPartyRecordTypes
        {
            get
            {
                return TortenexSettings.ThirdPartyRecordTypes;
            }
        }
        public IDictionary<string, KeyValuePair<bool, List<string>>> CRMManagedRecordTypes
        {
            get
            {
                return TortenexSettings.CRMManagedRecordTypes;
            }
        }
        public int AlignFeedbackMode
        {
            get
            {
                return TortenexSettings.AlignFeedbackMode;
            }
        }
        public int KAMEnable
        {
            get
            {
                return TortenexSettings.KAMEnable;
            }
        }
        public string AlignVaultIntegrationId
        {
            get
            {
                return TortenexSettings.AlignVaultIntegrationId;
            }
        }
        public string AlignServer
        {
            get
            {
                return TortenexSettings.AlignServer;
            }
        }
        public string AlignVersion
        {
            get
            {
                return TortenexSettings.AlignVersion;
            }
        }
        public bool EnableMySample
        {
            get
            {
                return TortenexSettings.EnableMySample;
            }
        }

        /// <summary>
        /// Clears the static TortenexSettings store, so it touches every reader of that store, not
        /// just this agent; the agent has no fields of its own to reset.
        /// </summary>
        public void Clear()
        {
            TortenexSettings.Clear();
        }

        public string ConvertMessageNameToSettings(string tortenexMsgName)
        {
            return TortenexSettings.ConvertMessageNameToSettings(tortenexMsgName);
        }

        public bool EnableAccountParentDisplay()
        {
            return TortenexSettings.EnableAccountParentDisplay();
        }

        /// <summary>
        /// The sObjectName default "tortenex_settings__v" names the settings object read when the
        /// caller gives none; a null conn is passed on as is.
        /// </summary>
        public bool? GetBoolean(string settingName, string tortenexMsgName, string tortenexMsgCategory, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            return TortenexSettings.GetBoolean(settingName, tortenexMsgName, tortenexMsgCategory, sObjectName, conn);
        }

        /// <summary>
        /// Shorter overload: for a call with two strings, C# binds the second string to
        /// sObjectName, not to a message name. For example, GetBoolean("flag", "my_obj") reads
        /// "flag" from "my_obj", while GetBoolean("flag", "m", "c") binds to the overload above.
        /// </summary>
        public bool? GetBoolean(string settingName, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            return TortenexSettings.GetBoolean(settingName, sObjectName, conn);
        }

        public bool GetBooleanWithDefault(string settingName, string tortenexMsgName, string tortenexMsgCategory, bool defaultValue, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            return TortenexSettings.GetBooleanWithDefault(settingName, tortenexMsgName, tortenexMsgCategory, defaultValue, sObjectName, conn);
        }

        /// <summary>
        /// Overload resolution is decided by the second argument: GetBooleanWithDefault("flag",
        /// true) binds here, and GetBooleanWithDefault("flag", "m", "c", true) binds to the form
        /// with a message name and category.
        /// </summary>
        public bool GetBooleanWithDefault(string settingName, bool defaultValue, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            return TortenexSettings.GetBooleanWithDefault(settingName, defaultValue, sObjectName, conn);
        }

        public bool GetExpDateBypass()
        {
            return TortenexSettings.GetExpDateBypass();
        }

        public TouchEntryMode GetIMTouchEntryMode()
        {
            return TortenexSettings.GetIMTouchEntryMode();
        }

        /// <summary>
        /// Unlike the boolean and GetSetting forms, this takes no SQLiteConnection, so callers have
        /// no way to pass one through this method.
        /// </summary>
        public int GetIntegerWithDefault(string settingName, string tortenexMsgName, string tortenexMsgCategory, int defaultValue, string sObjectName = "tortenex_settings__v")
        {
            return TortenexSettings.GetIntegerWithDefault(settingName, tortenexMsgName, tortenexMsgCategory, defaultValue, sObjectName);
        }

        public List<string> GetMultiPartText(string settingName, string sObjectName = "tortenex_settings__v")
        {
            return TortenexSettings.GetMultiPartText(settingName, sObjectName);
        }

        public TouchEntryMode GetOrderTouchEntryMode()
        {
            return TortenexSettings.GetOrderTouchEntryMode();
        }

        /// <summary>
        /// The conn argument is passed to TortenexSettings unchanged, together with the sObjectName
        /// that the caller gave or that was filled in from the default.
        /// </summary>
        public string GetSetting(string settingName, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            return TortenexSettings.GetSetting(settingName, sObjectName,conn);
        }

        public string GetText(string settingName, string sObjectName = "tortenex_settings__v")
        {
            return TortenexSettings.GetText(settingName, sObjectName);
        }

        public string GetTextWithDefault(string settingName, string defaultValue, string sObjectName = "tortenex_settings__v")
        {
            return TortenexSettings.GetTextWithDefault(settingName, defaultValue, sObjectName);
        }

        public bool IsEnableUserAssignedTerr()
        {
            return TortenexSettings.IsEnableUserAssignedTerr();
        }

        public bool IsNetworkAssigningAllTerrs()
        {
            return TortenexSettings.IsNetworkAssigningAllTerrs();
        }

        public bool IsRecordTypeBasedNetworkOrg()
        {
            return TortenexSettings.IsRecordTypeBasedNetworkOrg();
        }

        /// <summary>
        /// No set is stored here, so each call asks TortenexSettings again and returns whatever set
        /// it gives back.
        /// </summary>
        public ISet<string> VirtualLotSampleTypes()
        {
            return TortenexSettings.VirtualLotSampleTypes();
        }
    }


    
    /* Class: SettingsManager
     *  This class is single instance class, provides all setting access entry point for project code 
     *  
     *  Property: Instance
     *  public access for a static property 'Instance', user can call 'SettingsManager.Instance.GetSetting' to access settings
     */
    public class SettingsManager : ISettingsHandler
    {
        /// <summary>
        /// Stays null until Instance is first read. Because the constructor is private, code
        /// outside this class can only get a SettingsManager through Instance.
        /// </summary>
        private static SettingsManager _instance;

        /// <summary>
        /// Set when the instance is created, so every forwarding member works without any setup
        /// step. Only the two test hooks below replace it.
        /// </summary>
        private ISettingsHandler _agent = new ProductionSettingsAgent();

        private SettingsManager()
        {
        }

        public static SettingsManager Instance
        {
            get
            {
                // The instance is created on the first get, and every later get returns that same
                // object. Because of this, state set on _agent is seen by every caller of
                // Instance.
                if (_instance == null)
                {
                    _instance = new SettingsManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Every property from here on reads the current _agent on each access. After
        /// SetAgent_OnlyUsedByUnitTests, the same properties return the test agent's values.
        /// </summary>
        public int DCRChangeRequestMode
        {
            get
            {
                return _agent.DCRChangeRequestMode;
            }
        }
        public int DCRAlertNumDays
        {
            get
            {
                return _agent.DCRAlertNumDays;
            }
        }
        public bool KitComponentsFixed
        {
            get
            {
                return _agent.KitComponentsFixed;
            }
        }
        public Dictionary<string, string> AccountRecordTypeIconMap
        {
            get
            {
                // Returns whatever collection the agent gives. With the default agent, that is the
                // object TortenexSettings returned, which is never copied on the way.
                return _agent.AccountRecordTypeIconMap;
            }
        }
        public ISet<string> NASPersonResultFields
        {
            get
            {
                return _agent.NASPersonResultFields;
            }
        }
        public ISet<string> NASBusinessResultFields
        {
            get
            {
                return _agent.NASBusinessResultFields;
            }
        }
        public int SupportNetworkAddressInheritance
        {
            get
            {
                return _agent.SupportNetworkAddressInheritance;
            }
        }
        public int AddParentsToTerritory
        {
            get
            {
                return _agent.AddParentsToTerritory;
            }
        }
        public bool EnableChildAccount
        {
            get
            {
                return _agent.EnableChildAccount;
            }
        }
        public bool EnableSLMonitoring
        {
            get
            {
                return _agent.EnableSLMonitoring;
            }
        }
        public bool IsAccountPreviewDuringCreation
        {
            get
            {
                return _agent.IsAccountPreviewDuringCreation;
            }
        }
        public bool IsAccountPreviewDuringCreation_NonNetwork
        {
            get
            {
                return _agent.IsAccountPreviewDuringCreation_NonNetwork;
            }
        }
        public bool IsChildAccountSectionEnabledInWizards
        {
            get
            {
                return _agent.IsChildAccountSectionEnabledInWizards;
            }
        }
        public bool IsAdvancedSearchEnabled
        {
            get
            {
                return _agent.IsAdvancedSearchEnabled;
            }
        }
        public string DisableSearchTerms
        {
            get
            {
                return _agent.DisableSearchTerms;
            }
        }
        public bool IsNASLocationAutoPopulation
        {
            get
            {
                return _agent.IsNASLocationAutoPopulation;
            }
        }
        public bool IsNetworkProximitySearchEnabled
        {
            get
            {
                return _agent.IsNetworkProximitySearchEnabled;
            }
        }
        public bool IsNASDisplayParentHCO
        {
            get
            {
                return _agent.IsNASDisplayParentHCO;
            }
        }
        /// <summary>
        /// The nested value types are passed on untouched. Neither SettingsManager nor the default
        /// agent reads or reshapes their entries.
        /// </summary>
        public IDictionary<string, List<string>> ThirdPartyRecordTypes
        {
            get
            {
                return _agent.ThirdPartyRecordTypes;
            }
        }
        public IDictionary<string, KeyValuePair<bool, List<string>>> CRMManagedRecordTypes
        {
            get
            {
                return _agent.CRMManagedRecordTypes;
            }
        }
        public int AlignFeedbackMode
        {
            get
            {
                return _agent.AlignFeedbackMode;
            }
        }
        public int KAMEnable
        {
            get
            {
                return _agent.KAMEnable;
            }
        }
        public string AlignVaultIntegrationId
        {
            get
            {
                return _agent.AlignVaultIntegrationId;
            }
        }
        public string AlignServer
        {
            get
            {
                return _agent.AlignServer;
            }
        }
        public string AlignVersion
        {
            get
            {
                return _agent.AlignVersion;
            }
        }
        public bool EnableMySample
        {
            get
            {
                return _agent.EnableMySample;
            }
        }

        /// <summary>
        /// only used to unitest 
        /// </summary>
        /// <param name="agent"></param>
        public void SetAgent_OnlyUsedByUnitTests(ISettingsHandler agent)
        {
            // The swap is made on the single shared instance, not on a copy for one test. The new
            // agent keeps answering for all callers, including later tests, until
            // ResetToDefaultAgent_OnlyUsedByUnitTests is called.
            _agent = agent;
        }

        /// <summary>
        /// only used to unitest
        /// </summary>
        public void ResetToDefaultAgent_OnlyUsedByUnitTests()
        {
            // A new ProductionSettingsAgent is enough to restore default behaviour, because that
            // class has no fields and reads TortenexSettings on each call.
            _agent = new ProductionSettingsAgent();
        }

        /* Function: GetSetting (1 param)
         * calling agent's GetSetting function 
         */
        public object GetSetting(string settingName)
        {
            // Overload resolution favours this method for a one-argument call, because the other
            // GetSetting would need its defaults filled in. So Instance.GetSetting("x") returns
            // the agent's string typed as object; to get it typed as string, pass sObjectName as
            // well, e.g. GetSetting("x", "tortenex_settings__v").
            return _agent.GetSetting(settingName, "tortenex_settings__v", null);
        }

        /* Function: GetIntegerWithDefault (5 param)
         * calling agent's GetIntegerWithDefault function 
         */
        public int GetIntegerWithDefault(string settingName, string tortenexMsgName, string tortenexMsgCategory, int defaultValue, string sObjectName = "tortenex_settings__v")
        {
            // The default sObjectName is filled in from this method's own declaration at the call
            // site and then passed to the agent explicitly. Because of that, any default the agent
            // declares is not used for calls made through SettingsManager.
            return _agent.GetIntegerWithDefault(settingName, tortenexMsgName, tortenexMsgCategory, defaultValue, sObjectName);
        }

        /* Function: GetSetting (3 param)
         * calling agent's GetSetting function 
         */
        public string GetSetting(string settingName, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            // The sObjectName and conn that the caller gave, or that were filled in from the
            // defaults, are passed on as they are. A null conn is passed to the agent without any
            // check here.
            return _agent.GetSetting(settingName, sObjectName, conn);
        }

        /* Function: GetTextWithDefault
         * calling agent's GetTextWithDefault function 
         */
        public string GetTextWithDefault(string settingName, string defaultValue, string sObjectName = "tortenex_settings__v")
        {
            // No fallback logic lives here: applying defaultValue is left to the agent.
            return _agent.GetTextWithDefault(settingName, defaultValue, sObjectName);
        }

        /* Function: GetText    
         * calling agent's GetText function 
         */
        public string GetText(string settingName, string sObjectName = "tortenex_settings__v")
        {
            // With the default agent this goes to TortenexSettings.GetText. Like the other text
            // getters, it takes no SQLiteConnection.
            return _agent.GetText(settingName, sObjectName);

        }

        /* Function: GetMultiPartText
         * calling agent's GetMultiPartText function 
         */
        public List<string> GetMultiPartText(string settingName, string sObjectName = "tortenex_settings__v")
        {
            // The agent returns the List<string> and it is passed back unchanged, so it is the
            // agent's list, not one built here.
            return _agent.GetMultiPartText(settingName, sObjectName);
        }

        /* Function: GetBooleanWithDefault
         * calling agent's GetBooleanWithDefault function 
         */
        public bool GetBooleanWithDefault(string settingName, string tortenexMsgName, string tortenexMsgCategory, bool defaultValue, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            // All six arguments are passed in the same order as declared. If the order were
            // changed, message name and category could be swapped without a compile error, because
            // both are strings.
            return _agent.GetBooleanWithDefault(settingName, tortenexMsgName, tortenexMsgCategory, defaultValue, sObjectName, conn);
        }

        /* Function: GetBooleanWithDefault
         * calling agent's GetBooleanWithDefault function 
         */
        public bool GetBooleanWithDefault(string settingName, bool defaultValue, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            // A bool second argument binds the call here, so GetBooleanWithDefault("flag", false)
            // never reaches the overload above that takes a message name and category.
            return _agent.GetBooleanWithDefault(settingName, defaultValue, sObjectName, conn);
        }

        /* Function: GetBoolean (with message name and category)
         * calling agent's GetBoolean function 
         */
        public bool? GetBoolean(string settingName, string tortenexMsgName, string tortenexMsgCategory, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            // Returns bool?, so callers must handle a null result themselves. The default is
            // filled in by the GetBooleanWithDefault forms, not by this method.
            return _agent.GetBoolean(settingName, tortenexMsgName, tortenexMsgCategory, sObjectName, conn);
        }

        /* Function: GetBoolean
         * calling agent's GetBoolean function 
         */
        public bool? GetBoolean(string settingName, string sObjectName = "tortenex_settings__v", SQLiteConnection conn = null)
        {
            // Two string arguments bind to this overload, with the second one used as sObjectName,
            // as in GetBoolean("flag", "my_obj").
            return _agent.GetBoolean(settingName, sObjectName, conn);
        }

        /* Function: ConvertMessageNameToSettings
         * calling agent's ConvertMessageNameToSettings function 
         */
        public string ConvertMessageNameToSettings(string tortenexMsgName)
        {
            // Only forwards the call. Any mapping from a message name to a setting name is done by
            // the agent, which with the default agent is TortenexSettings.
            return _agent.ConvertMessageNameToSettings(tortenexMsgName);
        }

        /// <summary>
        /// Read on every call through _agent, so a test agent set through
        /// SetAgent_OnlyUsedByUnitTests decides the result from then on.
        /// </summary>
        public bool IsRecordTypeBasedNetworkOrg()
        {
            return _agent.IsRecordTypeBasedNetworkOrg();
        }
        
        public void Clear()
        {
            // With the default agent this clears the static TortenexSettings store for every
            // caller. While a test agent is set, the call goes only to that agent and the store is
            // left as it is.
            _agent.Clear();
        }

        public ISet<string> VirtualLotSampleTypes()
        {
            // Returns the agent's set directly, so a caller that changes it changes whatever
            // object the agent returned.
            return _agent.VirtualLotSampleTypes();
        }

        public TouchEntryMode GetOrderTouchEntryMode()
        {
            // Order entry and IM entry each have their own getter, and each is passed to the
            // matching agent method.
            return _agent.GetOrderTouchEntryMode();
        }

        public TouchEntryMode GetIMTouchEntryMode()
        {
            return _agent.GetIMTouchEntryMode();
        }

        public bool GetExpDateBypass()
        {
            // Like the members around it, this keeps no state and only returns the current agent's
            // answer.
            return _agent.GetExpDateBypass();
        }

        public bool IsNetworkAssigningAllTerrs()
        {
            return _agent.IsNetworkAssigningAllTerrs();
        }

        public bool IsEnableUserAssignedTerr()
        {
            return _agent.IsEnableUserAssignedTerr();
        }

        public bool EnableAccountParentDisplay()
        {
            // The last pass-through member: each ISettingsHandler member of SettingsManager goes
            // to the same _agent field, so replacing that one field changes the answer of all of
            // them.
            return _agent.EnableAccountParentDisplay();
        }
    }
}
