/*
 * Decides which home page sections are enabled and in what order they appear. The order comes from
 * the home page layout defined for the "windowsmodern__v" object type. LoadData first fills the
 * static _controlSections map and the _sectionsOrder list, then sets each IsEnabled flag from
 * whether its section is present plus a per-section metadata or setting check. IsActive is set
 * last. The static fields are shared by every instance and replaced on each load, so readers see
 * the most recently loaded layout. Each property setter raises a change notification through
 * SetProperty.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using TortenexObservableObject = SeltaVo.ViewModel.TortenexObservableObject;

namespace SeltaVo.ViewModel.HomePage
{   
    public class HPDataConfig : TortenexObservableObject
    {
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// Maps each control section type to its index in the layout. It stays null until the first
        /// load.
        /// </summary>
        public static Dictionary<global::Metadata.ControlSectionType, int> _controlSections = null;
        /// <summary>
        /// The recognised sections, sorted by their layout index in ascending order.
        /// </summary>
        public static List<global::Metadata.ControlSectionType> _sectionsOrder = new List<global::Metadata.ControlSectionType>();
        bool _isActive;
        bool _IsEnabledAlertSection;
        bool _IsEnabledTaskSection;
        bool _IsEnabledCyclePlanSection;
        bool _IsEnabledAccountDeltaSection;
        bool _IsEnabledSyncStatsSection;
        bool _IsEnabledSurveysSection;
        bool _IsEnabledCallObjectivesSection;
        bool _IsEnabledSuggestionsSection;
        bool _IsEnabledMultiChannelSection;

        public const string ObjectNameHomePageLayout = "vmobile_home_page_layout__v";

        public HPDataConfig() 
        {
            LoadData();
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            set
            {
                SetProperty(ref _isActive, value);
            }
        }

        public bool IsEnabledAlertSection
        {
            get
            {
				return _IsEnabledAlertSection;
            }

            set
            {
				SetProperty(ref _IsEnabledAlertSection, value);
            }
        }

        public bool IsEnabledTaskSection
        {
            get
            {
                return _IsEnabledTaskSection;
            }

            set
            {
                SetProperty(ref _IsEnabledTaskSection, value);
            }
        }

        public bool IsEnabledCyclePlanSection
        {
            get
            {
                return _IsEnabledCyclePlanSection;
            }

            set
            {
                SetProperty(ref _IsEnabledCyclePlanSection, value);
            }
        }

        public bool IsEnabledAccountDeltaSection
        {
            get
            {
                return _IsEnabledAccountDeltaSection;
            }

            set
            {
                SetProperty(ref _IsEnabledAccountDeltaSection, value);
            }
        }

        public bool IsEnabledSyncStatsSection
        {
            get
            {
                return _IsEnabledSyncStatsSection;
            }

            set
            {
                SetProperty(ref _IsEnabledSyncStatsSection, value);
            }
        }

        public bool IsEnabledSurveysSection
        {
            get
            {
                return _IsEnabledSurveysSection;
            }

            set
            {
                SetProperty(ref _IsEnabledSurveysSection, value);
            }
        }

        public bool IsEnabledCallObjectivesSection
        {
            get
            {
                return _IsEnabledCallObjectivesSection;
            }

            set
            {
                SetProperty(ref _IsEnabledCallObjectivesSection, value);
            }
        }

        public bool IsEnabledSuggestionsSection
        {
            get
            {
                return _IsEnabledSuggestionsSection;
            }
            set
            {
                SetProperty(ref _IsEnabledSuggestionsSection, value);
            }

        }

        public bool IsEnabledMultiChannelSection
        {
            get
            {
                return _IsEnabledMultiChannelSection;
            }

            set
            {
                SetProperty(ref _IsEnabledMultiChannelSection, value);
            }
        }

        void LoadData()
        {
            // Used only for the cycle plan decision, which needs a second data check.
            bool bIsValid = false;

            // This must run first, because every ContainsKey check below reads _controlSections.
            // Sync stats is enabled whatever the layout says, and surveys is always disabled.
            // Tasks additionally requires the Task object to be editable as well as queryable.
            LoadControlSectionsFromLayout();

            // Alerts
            IsEnabledAlertSection = _controlSections.ContainsKey(global::Metadata.ControlSectionType.alerts_section__v) &&
                (
                    IsObjectDefinedWithAttributes(AlertConstants.ObjectName, true, false, false) || // Alert
                        (IsObjectDefinedWithAttributes(DataChangeRequestConstants.ObjectName, true, false, false) && // Data change request
                            IsObjectDefinedWithAttributes(DataChangeRequestLineConstants.ObjectName, true, false, false)) // Data change request line
                );
            
            // Cycle Plan
            bIsValid = _controlSections.ContainsKey(global::Metadata.ControlSectionType.home_page_cycle_plan_section__v) && IsObjectDefinedWithAttributes(CyclePlanConstants.ObjectName, true, false, false);
            // The cycle plan data check runs only when the section is in the layout and the cycle
            // plan object is queryable.
            if (bIsValid)
            {
                bIsValid = HPDataCyclePlan.IsValidCyclePlanData();
            }
            // With a layout of {alerts, tasks}, for example, the cycle plan flag is false without
            // the data check ever running.
            IsEnabledCyclePlanSection = bIsValid;

            //Tasks
            IsEnabledTaskSection = _controlSections.ContainsKey(global::Metadata.ControlSectionType.tasks_section__v) && IsObjectDefinedWithAttributes("Task", true, true, false);

            // Account Delta Changes
            IsEnabledAccountDeltaSection = _controlSections.ContainsKey(global::Metadata.ControlSectionType.terr_changes_section__v) && _metadataDbService.DoesTableExist("AccountDelta_vod");

            // Sync Stats
            IsEnabledSyncStatsSection = true;

            // Surveys, never applied
            IsEnabledSurveysSection = false;

            // Call Objectives
            IsEnabledCallObjectivesSection = _controlSections.ContainsKey(global::Metadata.ControlSectionType.home_page_call_objectives_section__v) && IsObjectDefinedWithAttributes(CallObjectiveConstants.ObjectName, true, false, false);

            // Suggestions
            IsEnabledSuggestionsSection = _controlSections.ContainsKey(global::Metadata.ControlSectionType.home_page_suggestions_section__v) && IsObjectDefinedWithAttributes(SuggestionConstants.ObjectName, true, false, false);

            // Multi-channel Activity
            IsEnabledMultiChannelSection = _controlSections.ContainsKey(global::Metadata.ControlSectionType.mc_activity_section__v) && IsValidMultichannelNumDays();

            // Main control set to true
            IsActive = true;
        }


        /// <summary>
        /// Sorts the sections by layout index and keeps only the nine types listed below, dropping
        /// any other type. Example: tasks at 2, alerts at 0 and an unlisted type at 1 gives the
        /// order [alerts, tasks].
        /// </summary>
        public void LoadControlSectionsFromLayout()
        {
            _controlSections = GetControlSections(ObjectNameHomePageLayout);

            List<global::Metadata.ControlSectionType> result = new List<global::Metadata.ControlSectionType>();
            foreach(var item in _controlSections.OrderBy(key=>key.Value))
            {
                if (item.Key.Equals(global::Metadata.ControlSectionType.HomePageCustomerLogoSection) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.alerts_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.home_page_call_objectives_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.tasks_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.home_page_cycle_plan_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.terr_changes_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.home_page_suggestions_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.mc_activity_section__v) ||
                    item.Key.Equals(global::Metadata.ControlSectionType.sync_stats_section__v))
                    result.Add(item.Key);
            }
            // Replaces the shared list rather than changing it in place.
            _sectionsOrder = result;
        }

        /// <summary>
        /// Returns an empty map when the layout object has no windows object type or no layout. In
        /// that case every layout-dependent flag ends up false.
        /// </summary>
        Dictionary<global::Metadata.ControlSectionType, int> GetControlSections(string objName)
        {
            Dictionary<global::Metadata.ControlSectionType, int> controlSections = new Dictionary<global::Metadata.ControlSectionType, int>();

            // The object type's API name that selects the layout for this platform.
            string strMobileOS = "windowsmodern__v";
            global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType objType = _metadataProvider.GetObjectTypeByApiName(strMobileOS, objName);
            if (objType == null)
            {
                // none defined for windows
                return controlSections;
            }

            global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayout layout = _metadataProvider.GetDescribeLayout(objName, objType.Id);

            if (layout == null)
            {
                return controlSections;
            }

            // get control sections with last index in layout file, can be within different layouts
            foreach (global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutControlSection controlSection in layout.ControlSections.Where(section => section.DescribeLayoutSectionType == global::Metadata.DescribeLayoutSectionType.Control))
            {
                // The indexer overwrites, so a section that appears more than once keeps its last
                // index. For example, tasks at 3 and later at 7 gives 7.
                controlSections[controlSection.ControlSectionType] = controlSection.InitialIndex;
            }

            return controlSections;
        }

        /// <summary>
        /// An object without a describe result always yields false. Otherwise the result is
        /// Queryable when queryable is requested, then Editable when updateable is requested and
        /// the first check passed. For example, (true, false, false) on a non-queryable object
        /// yields false.
        /// </summary>
        bool IsObjectDefinedWithAttributes(string objectName, bool queryable, bool updateable, bool createable)
        {
            bool bRet = false;
            var resDescribe = _metadataProvider.GetDescribeObjectResult(objectName);

            if (resDescribe != null)
            {
                bRet = true;

                if (queryable)
                {
                    bRet = resDescribe.Queryable;
                }

                if (bRet && updateable)
                {
                    bRet = resDescribe.Editable;
                }
            }

            return bRet;
        }

        bool IsValidMultichannelNumDays()
        {
            // Falls back to 15 days when the setting is absent; a negative value disables the
            // multichannel section.
            int numDays = TortenexSettings.GetIntegerWithDefault("multichannel_activity_alert_num_days__v", null, null, 15);
            return numDays >= 0;
        }

    }
}
