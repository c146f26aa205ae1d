/*
 * Describes one navigation target: its page type plus the record id, object name, record type,
 * object state and title it was opened with, together with any view model, filters or parameters
 * needed to reopen or label it. The parameter constructor sorts its argument by type. A VMBase
 * fills the record fields through PopulateData, a ViewModelBase is kept as the view model to
 * return to, and any other object is stored per page type as OtherVM, Parameters or an id.
 * NavigationHistory compares ModelId, State, PageType and OtherVM to find duplicates. GetPageName
 * turns the state into display text, using either the record's object label or GetPageTitle's
 * catalog and metadata titles.
 */
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.AccountDetail;
using SeltaVo.View.AccountPlan;
using SeltaVo.View.Align;
using SeltaVo.View.Call;
using SeltaVo.View.CoachReporting;
using SeltaVo.View.ConsentCapture;
using SeltaVo.View.EM;
using SeltaVo.View.Email;
using SeltaVo.View.HomePage;
using SeltaVo.View.Suggestions;
using SeltaVo.View.MCCP;
using SeltaVo.View.MedicalEvent;
using SeltaVo.View.MedicalInqFF;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.MedicalInsights;
using SeltaVo.View.MyInsights;
using SeltaVo.View.MySample;
using SeltaVo.View.MySchedule;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Account.KOLProfile;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.ConsentCapture;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.MedicalInsights;
using SeltaVo.ViewModel.MyInsights;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.RelatedAccounts;
using SeltaVo.ViewModel.Suggestions;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace SeltaVo.Service
{
    public class TortenexNavigationState
    {
        /// <summary>
        /// Record id. Duplicate matching depends on it, and so does whether a Detail state may
        /// follow a call page in NavigationHistory.Push.
        /// </summary>
        internal string ModelId { get; set; }

        internal string SObject { get; private set; }

        internal string RecordType { get; private set; }

        /// <summary>
        /// The page this state opens; the four-argument constructor derives it from the object name
        /// and state.
        /// </summary>
        internal Type PageType { get; private set; }

        public eObjectState State { get; private set; }

        internal string RecordName { get; private set; }

        internal Dictionary<string, object> Filters { get; private set; }

        internal Dictionary<string, object> Parameters { get; private set; }

        /// <summary>
        /// NavigationHistory.Pop empties this list when it removes the state from the stack.
        /// </summary>
        internal List<KeyValuePair<string, object>> CLMDetailInfo { get; private set; }

        internal VMBase ReturnVM { get; private set; }

        internal ViewModelBase ReturnViewModelBase { get; private set; }

        /// <summary>
        /// Set for ViewModelBase arguments and for VMBase arguments stored as ReturnVM.
        /// </summary>
        internal bool returnToVM { get; private set; }

        /// <summary>
        /// A non-VMBase argument kept for particular page types; GetPageTitle casts it to the view
        /// model type its page expects.
        /// </summary>
        internal object OtherVM { get; private set; }

        /// <summary>
        /// Only the parameterless constructor sets this to true; the other constructors leave it
        /// false.
        /// </summary>
        public bool NavigateToMediaLibrary { get; private set; }

        /// <summary>
        /// Resolved through CommonServiceLocator when each instance is constructed, and used for
        /// object labels when naming pages.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public bool PreserveOnGoBack { get; set; } = false;

        public TortenexNavigationState()
        {
            NavigateToMediaLibrary = true;
        }

        /// <summary>
        /// This constructor leaves Filters and Parameters null. AddParameter creates Parameters on
        /// demand, but ApplyFilter needs Filters to exist.
        /// </summary>
        public TortenexNavigationState(string sObject, string id, string recordType, eObjectState state)
        {
            SObject = sObject;
            ModelId = id;
            RecordType = recordType;
            State = state;
            PageType = NavigationService.ToNavigationPageType(sObject, state);
        }

        public TortenexNavigationState(object parameter, Type pageType, bool retToVM = false)
        {

            Filters = new Dictionary<string, object>();
            Parameters = new Dictionary<string, object>();
            PageType = pageType;

            // The pattern case null matches only when the argument is not a VMBase, so a plain
            // ViewModelBase is remembered as the view model to return to.
            switch (parameter as VMBase)
            {
                case null when parameter as ViewModelBase is { } viewModelBase:
                    ReturnViewModelBase = viewModelBase;
                    returnToVM = true;
                    break;
            }
            
            // For this page a VMBase argument is always kept as ReturnVM, and its id is not read.
            if (PageType == typeof(AdvCoachingReportSurveyPage)) retToVM = true;

            switch (parameter as VMBase)
            {
                // Each case handles a non-VMBase argument for one page type, and the first
                // matching case wins.
                case null when pageType == typeof(ManageAttendeesPage):
                    Parameters.Add("Model", parameter);
                    break;
                case null when pageType == typeof(VTerritoryTreePage) || pageType == typeof(VTerritoryDetailPage):
                    // The argument becomes the whole parameter dictionary, replacing the empty
                    // one; an argument that is not a dictionary leaves Parameters null.
                    Parameters = parameter as Dictionary<string, object>;
                    break;
                case null when (pageType == typeof(TimelinePage)) || (pageType == typeof(KOLProfile))
                       || (pageType == typeof(AccountCustomReports)) || (pageType == typeof(VConsentCapture))
                       || (pageType == typeof(MyInsightsCustomAccountProfile)) || (pageType == typeof(EmailOptinSignaturePage)):
                    OtherVM = parameter;
                    // Account-based view models supply their account id as ModelId; other objects
                    // leave it null.
                    ModelId = (OtherVM as IAccountBasedVM)?.AccountId;
                    break;
                case null when PageType == typeof(MyInsightsCustomReports):
                    OtherVM = parameter;
                    break;
                case null when pageType == typeof(EMManageSheetPage):
                    OtherVM = parameter;
                    ModelId = (OtherVM as VMEMManageSheet)?.Event.id;
                    break;
                case null when pageType == typeof(TopLevelXPageView):
                    OtherVM = parameter;
                    // Takes the id of the report's HTML record, which is null when the argument is
                    // not an OrderReport or has no such record.
                    ModelId = (parameter as OrderReport)?.HTMLReport?.id;
                    break;
                case null when pageType == typeof(RelatedAccountsPage):
                {
                    // Other argument types are ignored for this page, so OtherVM and ModelId stay
                    // null.
                    if (parameter is VMRelatedAccounts)
                    {
                        OtherVM = parameter;
                        ModelId = (parameter as VMRelatedAccounts).Account?.Account?.id;
                    }
                    break;
                }
                case null when PageType == typeof(AccountPlanDashboard):
                {
                    // The argument is read as a dictionary, and ModelId is set only for a non-null
                    // AccountPlanId. Example: an AccountPlanId of 42 gives ModelId "42".
                    var parms = parameter as Dictionary<string, object>;
                    if (parms.ContainsKey("AccountPlanId") && parms["AccountPlanId"] != null)
                        ModelId = parms["AccountPlanId"].ToString();
                    break;
                }
                case null when pageType == typeof(MyScheduleView) && parameter != null:
                {
                    // Only MCCP target and suggestion-block view models are kept; other arguments
                    // are dropped.
                    if (parameter is VMMCCPTargets || parameter is VMSuggestionBlock)
                    {
                        OtherVM = parameter;
                    }
                    break;
                }
            }

            // The code below applies only to VMBase arguments, for which no page case above has
            // run.
            if (parameter is not VMBase p) return;
            // With retToVM the view model is kept for returning and its id is not read, so ModelId
            // stays null.
            if (retToVM)
            {
                ReturnVM = p;
                returnToVM = true;
                PopulateData(p);
            }
            else
            {
                // The record's id value becomes ModelId when it is a string; any other value gives
                // null.
                ModelId = p.GetValue("id") as string;
                PopulateData(p);
            }
        }

        /// <summary>
        /// Copies object name, record type, state and title from the view model and appends its
        /// parameters. Parameters is still the constructor's empty dictionary at this point, so the
        /// copied keys cannot collide.
        /// </summary>
        private void PopulateData(VMBase vm)
        {
            SObject = vm.SObjectName;
            RecordType = vm.RecordTypeId;
            State = vm.VMState;
            RecordName = vm.GetTitle();
            foreach (var kvp in vm.Parameters)
            {
                Parameters.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Replaces any earlier value for the same filter; Filters exists only when the parameter
        /// constructor created it.
        /// </summary>
        public void ApplyFilter(string filter, object value)
        {
            if (Filters.ContainsKey(filter))
            {
                Filters.Remove(filter);
            }
            Filters.Add(filter, value);
        }

        public void AddParameter(string name, object value)
        {
            // Creates the dictionary when a constructor left it null, then replaces any earlier
            // value under the same name.
            Parameters ??= new Dictionary<string, object>();
            if (Parameters.ContainsKey(name))
            {
                Parameters.Remove(name);
            }
            Parameters.Add(name, value);
        }

        /// <summary>
        /// includeFilters only matters for states without an object name.
        /// </summary>
        public string GetPageName(bool includeFilters = true)
        {
            string name;
            // Pages without an object name use their page title followed by each non-null filter
            // value. Example: title My Accounts with filters View = All and ScrollPosition = 120
            // gives My Accounts: All.
            if (string.IsNullOrEmpty(SObject))
            {
                name = GetPageTitle(PageType);
                if (includeFilters)
                {
                    foreach (var kvp in Filters)
                    {
                        // On My Accounts the scroll position is stored as a filter but is left out
                        // of the name.
                        if (PageType == typeof(MyAccounts) && kvp.Key.Equals("ScrollPosition")) continue;
                        if (kvp.Value != null)
                        {
                            name += (": " + kvp.Value);
                        }
                    }
                }
            }
            else if (PageType == typeof(AccountHierarchy))
            {
                // Hierarchy, sphere of influence and multichannel calendar pages use a fixed
                // catalog label followed by the record name.
                name = MessageManager.getMessageCatalogWithDefault("ACCOUNT_HIERARCHY", MessageCatalogConstants.MSG_CAT_COMMON, "Hierarchy");
                name = name + ": " + RecordName;
            }
            else if (PageType == typeof(SOI))
            {
                name = MessageManager.getMessageCatalogWithDefault("SPHERE_OF_INFLUENCE", MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Sphere Of Influence");
                name = name + ": " + RecordName;
            }
            else if (PageType == typeof(MultiChannelCalendar))
            {
                name = MessageManager.getMessageCatalogWithDefault("MULTI_CHANNEL_CALENDAR", MessageCatalogConstants.MSG_CAT_COMMON, "Multichannel Calendar");
                name = name + ": " + RecordName;
            }
            else if (State == eObjectState.CLMSlideDetail)
            {
                // CLM slide entries use the record name, followed by the SObjName parameter when
                // one exists.
                name = Parameters.ContainsKey("SObjName") ? RecordName + ": " + Parameters["SObjName"] : RecordName;
            }
            else
            {
                // Other records use the object's metadata label. If there is no describe result
                // the label is null, and the concatenation yields only ": " plus the record name.
                name = _metadataProvider.GetDescribeObjectResult(SObject)?.Label + ": " + RecordName;
            }
            return name;
        }

        public string GetPageTitle()
        {
            return GetPageTitle(PageType);
        }

        /// <summary>
        /// Maps a page type to its title using MessageManager catalog entries, plural object labels
        /// from metadata, or text built from OtherVM. Unlisted types get UNKNOWN PAGE, which
        /// GetNavigationHistory still lists because it is not empty.
        /// </summary>
        private string GetPageTitle(Type pageType)
        {
            if (pageType == null)
            {
                return string.Empty;
            }
            else if (pageType.Equals(typeof(MyAccounts)))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "My Accounts");
            }
            else if (pageType.Equals(typeof(VHomePage)) || typeof(VHomePage).Equals(pageType) || typeof(MyInsightsCustomReports).Equals(pageType))
            {
                // MyInsightsCustomReports pages share the Home title.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME, MessageCatalogConstants.MSG_CAT_COMMON, "Home");
            }
            else if (pageType.Equals(typeof(SOI)))
            {
                return MessageManager.getMessageCatalogWithDefault("SOI", MessageCatalogConstants.MSG_CAT_IPAD, "Sphere of Influence");
            }
            else if (pageType.Equals(typeof(MultiChannelCalendar)))
            {
                return MessageManager.getMessageCatalogWithDefault("MultiChannelCalendar", MessageCatalogConstants.MSG_CAT_IPAD, "Multichannel Calendar");
            }
            else if (pageType.Equals(typeof(MyScheduleView)))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLPLAN_MYCALLS, MessageCatalogConstants.MSG_CAT_CALLPLAN, "My Schedule");
            }
            else if (pageType.Equals(typeof(Errors)))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Error");
            }
            else if (PageType == typeof(TimelinePage))
            {
                // Casts OtherVM, which the constructor takes straight from the argument for this
                // page, so that argument must be a VMAccountOverview.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACCOUNT_TIMELINE, MessageCatalogConstants.MSG_CAT_COMMON, "Timeline") + ": " + ((VMAccountOverview)OtherVM).FormattedName;
            }
            else if (pageType.Equals(typeof(KOLProfile)))
            {
                return MessageManager.getMessageCatalogWithDefault("KOL_PROFILE", MessageCatalogConstants.MSG_CAT_MEDICAL, "KOL Profile") + ": " + ((VMKOLProfile)OtherVM).FormattedName;
            }

            else if (pageType.Equals(typeof(AccountCustomReports)) || pageType.Equals(typeof(MyInsightsCustomAccountProfile)))
            {
                // Both page types expect a VMAccountXPage in OtherVM and show its title with the
                // account's formatted name.
                var vm = (VMAccountXPage)OtherVM;
                return vm.Title + ": " + vm.Account.formatted_name__v;
            }
            else if (pageType.Equals(typeof(VConsentCapture)))
            {
                var vm = (VMConsentCapture)OtherVM;
                return vm.Title + ": " + vm.Account.formatted_name__v;
            }
            else if (pageType.Equals(typeof(MedicalEventListPage)))
            {
                var medicalEventLabel = _metadataProvider.GetDescribeObjectResult("medical_event__v");
                // Metadata titles use the object's plural label and fall back to an empty string
                // when the object has no describe result.
                return medicalEventLabel == null ? string.Empty : medicalEventLabel.LabelPlural;
            }
            else if (pageType.Equals(typeof(CoachReport)))
            {
                return MessageManager.getMessageCatalogWithDefault("MENU_TITLE", MessageCatalogConstants.MSG_CAT_COACHING_REPORT, "Coaching Reports");
            }
            
            else if (PageType == typeof(NativeXPageSuggestionsPage))
            {
                var suggestionLabel = _metadataProvider.GetDescribeObjectResult("suggestion__v");
                return suggestionLabel == null ? string.Empty : suggestionLabel.LabelPlural;
            }
            else if (PageType == typeof(MCCPPage))
            {
                var mccpLabel = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan__v");
                return mccpLabel == null ? string.Empty : mccpLabel.LabelPlural;
            }
            else if (pageType == typeof(AccountPlanListPage))
            {
                var accountPlanLabel = _metadataProvider.GetDescribeObjectResult("account_plan__v");
                return accountPlanLabel == null ? string.Empty : accountPlanLabel.LabelPlural;
            }
            else if (pageType == typeof(AccountPlanDashboard))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ACCOUNTPLAN_DASHBOARD, MessageCatalogConstants.MSG_CAT_ACCOUNT_PLAN, "Account Plan Dashboard");
            }
            else if (pageType == typeof(MedicalInsightsConfigurableListPage))
            {
                var medicalInsightLabel = _metadataProvider.GetDescribeObjectResult("medical_insight__v");
                return medicalInsightLabel == null ? string.Empty : medicalInsightLabel.LabelPlural;
            }
            else if (pageType == typeof(RelatedAccountsPage))
            {
                // Uses the related-accounts view model in OtherVM first, then one stored under
                // PreviousVM; a missing Account yields null.
                if (OtherVM != null && OtherVM is VMRelatedAccounts)
                    return (OtherVM as VMRelatedAccounts).Account?.DisplayName;
                else if (Parameters != null && Parameters.ContainsKey("PreviousVM") && Parameters["PreviousVM"] is VMRelatedAccounts)
                    return (Parameters["PreviousVM"] as VMRelatedAccounts).Account?.DisplayName;
                else
                    return "UNKNOWN PAGE";
            }
            else if (pageType == typeof(CallObjectivesPage))
            {
                var callObjectiveLabel = _metadataProvider.GetDescribeObjectResult("call_objective__v");
                return callObjectiveLabel == null ? string.Empty : callObjectiveLabel.LabelPlural;
            }
            else if (pageType == typeof(MedicalInqFFListPage))
            {
                var MedicalInqFFLabel = _metadataProvider.GetDescribeObjectResult("medical_inquiry_fulfillment__v");
                // This branch falls back to literal text instead of an empty string.
                return MedicalInqFFLabel != null ? MedicalInqFFLabel.LabelPlural : "Medical Inquiry Fulfillment";
            }
            else if (pageType.Equals(typeof(HPMyTasksPage)))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_TASKS_TITLE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_TASKS_TITLE);
            }
            else if (pageType.Equals(typeof(HPTerritoryAddsDropsPage)))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_TERR_DELTA_TITLE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_TERR_DELTA_TITLE);
            }
            else if (pageType == typeof(VSampleInventoryListPage))
            {
                // With no describe result this returns null rather than an empty string.
                return _metadataProvider.GetDescribeObjectResult("sample_inventory__v")?.LabelPlural;
            }
            else if (pageType == typeof(ManageAttendeesPage))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_MANAGE_ATTENDEES, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Manage Attendees");
            }
            else if (pageType.Equals(typeof(HPMultiChannelPage)))
            {
                return MessageManager.getMessageCatalogWithDefault("MULTICHANNEL_TILE_TITLE", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Multichannel Activity");
            }
            else if (pageType.Equals(typeof(HPMyAlertsPage)))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME_OBJECTIVE_ALERTS, MessageCatalogConstants.MSG_CAT_COMMON, "Alerts");
            }
            else
            {
                return "UNKNOWN PAGE";
            }
        }
    }
}
