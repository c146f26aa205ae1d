/*
 * Builds the home page alert list by merging four sources on a background task: active alert__v
 * records the current user has not dismissed, recent data change requests, CLM content alerts and
 * recently downloaded approved documents. LoadData replaces the unfiltered _allData through
 * processMyAlertCountAsync, which also resolves alert link references. FilterByAttributes then
 * copies the items whose priority passes the enabled filters into ListData, which the count and
 * HasData bindings read. The filter flyout edits the Enabled flags, but they only take effect when
 * ApplyFilter stores them and refilters; closing the flyout any other way restores the last
 * applied flags. Dismissing an item writes an alert_user_action__v record, removes the item from
 * both lists and notifies the sync status widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SeltaVo.Common;
using SeltaVo.Sync;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Sync.PODMSync;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Metadata;
using CommonServiceLocator;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.AppNotification;
using SeltaVo.View.HomePage;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.HomePage;
using SeltaVo.View.Controls.HomePage.SyncMgmt;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Interfaces.Facades;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Services.Database.ResourceFiles;
using Tortenex.CrmDesktop.Services.Core.Tools;
using SeltaVo.Sync.AutoSyncMerge;
using CommunityToolkit.Mvvm.Input;
using System.Collections;

namespace SeltaVo.ViewModel.HomePage
{
    public class HPDataAlert : TortenexObservableObject, IHomePageVM
    {
        /// <summary>
        /// Lazily created shared instance. The constructor is still public, and every instance
        /// shares the static filter flags below.
        /// </summary>
        private static readonly Lazy<HPDataAlert> _instance = new Lazy<HPDataAlert>(() => new HPDataAlert());
        public static HPDataAlert Instance => _instance.Value;

        /// <summary>
        /// Resolved from the service locator when the instance is constructed, so the locator must
        /// be configured before Instance is first read.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Every loaded item regardless of filter. processMyAlertCountAsync replaces it wholesale,
        /// and it is the source for the priority counts, HasAnyData and each refilter.
        /// </summary>
        private ObservableCollection<HPDataAlertItem> _allData = new ObservableCollection<HPDataAlertItem>();
        /// <summary>
        /// Backing list for ListData, holding only the items that passed the last
        /// FilterByAttributes run.
        /// </summary>
        public ObservableCollection<HPDataAlertItem> _listData = new ObservableCollection<HPDataAlertItem>();

        /// <summary>
        /// Values that ProcessAlertLinkInfo writes to an alert's _Cargo1 to tag how its link
        /// reference was read.
        /// </summary>
        public const string AlertLinkType_Absolute = "Absolute";
        public const string AlertLinkType_Relative = "Relative";
        public const string AlertLinkType_SFDC = "SFDC";
        /// <summary>
        /// Prefixes tested against the first comma-separated part of a link reference. A part
        /// starting with "http" is absolute, one starting with "/" is relative, and anything else
        /// is treated as a record id.
        /// </summary>
        public const string PrefixLinkType_Absolute = "http";
        public const string PrefixLinkType_Relative = "/";

        public HPDataAlert()
        {
        }

        /// <summary>
        /// Records the dismissal for the current user, drops the item from both lists and refreshes
        /// the dependent bindings. An alert that already has a user action child is updated in
        /// place; otherwise a new action record is created.
        /// </summary>
        public void ProcessDismiss(HPDataAlertItem rec)
        {
            MAlert obj = rec.Alert;

            if (obj.HasChild("alert_user_actions__vr"))
            {
                UpdateDismiss(obj);
            }
            else
            {
                AddDismiss(obj);
            }

            // Both collections must lose the item. _allData drives HasAnyData and later refilters,
            // while ListData drives the visible list and CountText.
            _allData.Remove(rec);
            ListData.Remove(rec);

            RaisePropertyChanged("CountText");
            RaisePropertyChanged("HasData");
            RaisePropertyChanged("HasAnyData");

            AskSyncStatToReload();
        }

        /// <summary>
        /// Looks among the widgets registered on the owning HPSectionAlert for one whose Identifier
        /// equals the HPSectionSyncStat type name, and notifies it with this section's type name as
        /// the sender. Nothing happens when the widget is not an HPSectionAlert, has no
        /// notification list, or has no sync status section registered.
        /// </summary>
        private void AskSyncStatToReload()
        {
            var hpSection = HomePageWidget as HPSectionAlert;
            if (hpSection != null && hpSection.WidgetsSupportNotification != null)
            {
                var typeName = typeof(HPSectionSyncStat).Name;
                var syncStatHPSection = hpSection.WidgetsSupportNotification.FirstOrDefault(x => x.Identifier == typeName);
                if (syncStatHPSection != null)
                {
                    syncStatHPSection.BeingNotifiedAction(typeof(HPSectionAlert).Name, null, null);
                }
            }
        }

        /// <summary>
        /// Marks the existing user action as dismissed for the current user and saves only
        /// dismissed__v and user__v. Auto sync merging is switched off around the save, then set to
        /// whatever the current navigation reports.
        /// </summary>
        private void UpdateDismiss(MAlert rec)
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

            // For alerts listed by getAlertData, this child list was already trimmed to the
            // current user's undismissed action, so the first entry is the one to update.
            MAlertUserAction alertUserActionObj = rec.GetChild("alert_user_actions__vr")[0] as MAlertUserAction;
            if (alertUserActionObj == null)
                return;

            alertUserActionObj.IsChanged_vod = true;
            alertUserActionObj.dismissed__v = true;
            alertUserActionObj.user__v = _metadataProvider.GetUserInfo().userId;

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "alert_user_action__v";
            ds.SelectFields = new HashSet<string>()
            {
                "dismissed__v",
                "user__v",
            };
            ds.ReadOnlyFieldsToSave.UnionWith(ds.SelectFields);
            ds.Save(alertUserActionObj);
            RealTimeSyncUtils.TriggerAutoSend();

            // Merging is restored from the current navigation state rather than simply to true, so
            // it matches whatever the current page reports.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>()
                .CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Creates a new alert_user_action__v through the view model builder in ADDING state. It
        /// links the action to the alert by id, copies the alert name, marks it dismissed for the
        /// current user and saves those four fields, using the same merge-status switch as
        /// UpdateDismiss.
        /// </summary>
        private void AddDismiss(MAlert rec)
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

            IViewModelBuilder vmb = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            MAlertUserAction alertUserActionObj = vmb.CreateInstance(null, "alert_user_action__v", null, eObjectState.ADDING, null).Model as MAlertUserAction;
            alertUserActionObj.IsNew_vod = true;
            alertUserActionObj.alert__v = rec.id;
            alertUserActionObj.dismissed__v = true;
            alertUserActionObj.name__v = rec.name__v;
            alertUserActionObj.user__v = _metadataProvider.GetUserInfo().userId;

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "alert_user_action__v";
            ds.SelectFields = new HashSet<string>()
            {
                "alert__v",
                "dismissed__v",
                "name__v",
                "user__v",
            };
            ds.ReadOnlyFieldsToSave.UnionWith(ds.SelectFields);
            ds.Save(alertUserActionObj);
            RealTimeSyncUtils.TriggerAutoSend();

            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>()
                .CheckCurrentNavMergeStatus());
        }

        /// <summary>
        /// Setting a different collection raises change notifications for the list and for
        /// CountText, HasData and HasAnyData; assigning the same instance raises nothing.
        /// FilterByAttributes always assigns a new collection, so its notifications always fire.
        /// </summary>
        public ObservableCollection<HPDataAlertItem> ListData
        {
            get
            {
                return _listData;
            }
            set
            {
                if (_listData != value)
                {
                    _listData = value;
                    RaisePropertyChanged("ListData");

                    RaisePropertyChanged("CountText");
                    RaisePropertyChanged("HasData");
                    RaisePropertyChanged("HasAnyData");
                }
            }
        }

        /// <summary>
        /// Each label is read from the message catalog by key and category, falling back to the
        /// given English text when the catalog has no entry.
        /// </summary>
        public string LabelTitle
        {
            get 
            {
                return MessageManager.getMessageCatalogWithDefault("MY_ALERTS", MessageCatalogConstants.MSG_CAT_COMMON, "My Alerts");

            }
        }

        public string LabelNone
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("HOME_ALERTS_NO_ALERTS", MessageCatalogConstants.MSG_CAT_TABLET, "No alerts");
            }
        }

        public string LabelPriorityUnassigned
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("Unassigned", MessageCatalogConstants.MSG_CAT_TABLET, "Unassigned");
            }
        }

        public string LabelPriorityNormal
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("PRIORITY_NORMAL", MessageCatalogConstants.MSG_CAT_COMMON, "Normal");
            }
        }

        public string LabelPriorityImportant
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("PRIORITY_IMPORTANT", MessageCatalogConstants.MSG_CAT_COMMON, "Important");
            }
        }

        public string LabelPriorityUrgent
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("PRIORITY_URGENT", MessageCatalogConstants.MSG_CAT_COMMON, "Urgent");
            }
        }

        /// <summary>
        /// Formatted by ViewUtils.CountText from the filtered count, so it drops when a filter
        /// hides items.
        /// </summary>
        public string CountText
        {
            get
            {
                return ViewUtils.CountText(ListData.Count);
            }
        }

        public bool HasData
        {
            get
            {
                return (ListData.Count > 0);
            }
        }

        /// <summary>
        /// Counts _allData, so it stays true when the filters hide every item, while HasData turns
        /// false in that case.
        /// </summary>
        public bool HasAnyData
        {
            get
            {
                return (_allData.Count > 0);
            }
        }

        /// <summary>
        /// Priority totals over _allData, unaffected by the filter flags. Items with no priority,
        /// or any other value, count in none of the three.
        /// </summary>
        public int AlertCountUrgent
        {
            get
            {
                return GetAlertCount("urgent__v");
            }
        }

        public int AlertCountImportant
        {
            get
            {
                return GetAlertCount("important__v");
            }
        }

        public int AlertCountNormal
        {
            get
            {
                return GetAlertCount("normal__v");
            }
        }

        /// <summary>
        /// Uses an ordinal comparison against the picklist value. Example: priorities urgent__v,
        /// urgent__v and null give 2 for "urgent__v" and 0 for the other two.
        /// </summary>
        private int GetAlertCount(string priority)
        {
            int count = 0;
            foreach (HPDataAlertItem item in _allData)
            {
                if (string.Equals(item.priority__v, priority))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Set by getAlertData from the alert__v metadata. When true, the field is queried and
        /// ProcessAlertLinkInfo runs.
        /// </summary>
        public bool DefinedLinkReference { get; private set; }

        public bool DefinedLinkReferenceLong { get; private set; }

        /// <summary>
        /// The four Enabled flags hold the checkbox state in the filter flyout. A change raises the
        /// matching Color property only when SetProperty reports that the value actually changed.
        /// </summary>
        public bool EnabledUrgent
        {
            get => _enabledUrgent;
            set
            {
                if (SetProperty(ref _enabledUrgent, value))
                {
                    RaisePropertyChanged(nameof(ColorUrgent));
                }
            }
        }

        public bool EnabledImportant
        {
            get => _enabledImportant;
            set
            {
                if (SetProperty(ref _enabledImportant, value))
                {
                    RaisePropertyChanged(nameof(ColorImportant));
                }
            }
        }

        public bool EnabledNormal
        {
            get => _enabledNormal;
            set
            {
                if (SetProperty(ref _enabledNormal, value))
                {
                    RaisePropertyChanged(nameof(ColorNormal));
                }
            }
        }

        public bool EnabledUnassigned
        {
            get => _enabledUnassigned;
            set
            {
                if (SetProperty(ref _enabledUnassigned, value))
                {
                    RaisePropertyChanged(nameof(ColorUnassigned));
                }
            }
        }

        /// <summary>
        /// A disabled priority uses ColorUtils.AppColorD instead of its AlertColors brush.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush ColorUrgent
        {
            get
            {
                if (!EnabledUrgent)
                {
                    return ColorUtils.AppColorD;
                }
                return AlertColors.colorUrgent;
            }
        }

        public Microsoft.UI.Xaml.Media.Brush ColorImportant
        {
            get
            {
                if (!EnabledImportant)
                {
                    return ColorUtils.AppColorD;
                }
                return AlertColors.colorImportant;
            }
        }

        public Microsoft.UI.Xaml.Media.Brush ColorNormal
        {
            get
            {
                if (!EnabledNormal)
                {
                    return ColorUtils.AppColorD;
                }
                return AlertColors.colorNormal;
            }
        }

        public Microsoft.UI.Xaml.Media.Brush ColorUnassigned
        {
            get
            {
                if (!EnabledUnassigned)
                {
                    return ColorUtils.AppColorD;
                }
                return AlertColors.colorNormal;
            }
        }

        /// <summary>
        /// Static, so these flags are shared by every instance and keep their values for the life
        /// of the process; all start enabled.
        /// </summary>
        private static bool _enabledUrgent = true;
        private static bool _enabledImportant = true;
        private static bool _enabledNormal = true;
        private static bool _enabledUnassigned = true;

        private bool _isFilterFlyoutOpen = false;
        /// <summary>
        /// Closing the flyout, by any path, copies the last applied flags back into the Enabled
        /// properties, so checkbox changes made without Apply are discarded. Opening it only raises
        /// the notification.
        /// </summary>
        public bool IsFilterFlyoutOpen
        {
            get => _isFilterFlyoutOpen;
            set
            {
                _isFilterFlyoutOpen = value;
                RaisePropertyChanged(nameof(IsFilterFlyoutOpen));
                
                if (!_isFilterFlyoutOpen)
                {
                    // Close
                    EnabledUrgent = _urgentFilterApplied;
                    EnabledImportant = _importantFilterApplied;
                    EnabledNormal = _standartFilterApplied;
                    EnabledUnassigned = _unassignedFilterApplied;
                }
            }
        }

        private bool _isFilterApplied = false;
        /// <summary>
        /// True when at least one priority is excluded by the applied filter; only ApplyFilter sets
        /// it.
        /// </summary>
        public bool IsFilterApplied
        {
            get => _isFilterApplied;
            set
            {
                _isFilterApplied = value;
                RaisePropertyChanged(nameof(IsFilterApplied));
            }
        }

        public string FilterLabel { 
            get 
            {
                return TabletMessageManager.GetFilterMessage();
            }
        }

        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }
        public string ApplyLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
            }
        }
        public string FilterText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter");
            }
        }
        /// <summary>
        /// Each read of these properties builds a new RelayCommand around the private handler.
        /// </summary>
        public RelayCommand ApplyFilterCommand => new RelayCommand(ApplyFilter);
        public RelayCommand CancelFilterCommand => new RelayCommand(CancelFilter);


        /// <summary>
        /// Last applied filter state. ApplyFilter copies it from the Enabled flags, and closing the
        /// flyout copies it back.
        /// </summary>
        private bool _urgentFilterApplied = true;
        private bool _importantFilterApplied = true;
        private bool _standartFilterApplied = true;
        private bool _unassignedFilterApplied = true;

        /// <summary>
        /// Commits the flyout state: it stores the flags, refilters ListData and closes the flyout.
        /// The flags must be stored first, because closing restores the Enabled flags from the
        /// stored values. For example, unchecking only Urgent stores false for it, sets
        /// IsFilterApplied to true, and the refilter drops items with priority urgent__v.
        /// </summary>
        private void ApplyFilter()
        {
            _urgentFilterApplied = EnabledUrgent;
            _importantFilterApplied = EnabledImportant;
            _standartFilterApplied = EnabledNormal;
            _unassignedFilterApplied = EnabledUnassigned;

            if (!(EnabledUrgent && EnabledImportant && EnabledNormal && EnabledUnassigned))
            {
                IsFilterApplied = true;
            }
            else
            {
                IsFilterApplied = false;
            }

            FilterByAttributes();
            IsFilterFlyoutOpen = false;
        }

        /// <summary>
        /// Only closes the flyout; the IsFilterFlyoutOpen setter then reverts the Enabled flags to
        /// the applied values.
        /// </summary>
        private void CancelFilter()
        {
            IsFilterFlyoutOpen = false;
        }

        /// <summary>
        /// Reloads all sources and then rebuilds ListData from the current flags. The reload must
        /// come first because FilterByAttributes reads _allData.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                await processMyAlertCountAsync();
                FilterByAttributes();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a new collection from the _allData items whose priority matches an enabled flag.
        /// A null, empty or whitespace priority counts as unassigned; any other value outside the
        /// three picklist values matches no flag and is never shown.
        /// </summary>
        public void FilterByAttributes()
        {
            ObservableCollection<HPDataAlertItem> result = new ObservableCollection<HPDataAlertItem>();

            foreach (HPDataAlertItem item in _allData)
            {
                // filter by priority
                if ((EnabledUnassigned && string.IsNullOrWhiteSpace(item.priority__v))
                    || (EnabledNormal && string.Equals(item.priority__v, "normal__v"))
                    || (EnabledUrgent && string.Equals(item.priority__v, "urgent__v"))
                    || (EnabledImportant && string.Equals(item.priority__v, "important__v")))
                {
                    result.Add(item);
                }
            }

            ListData = result;
        }

        /// <summary>
        /// Reads alert__v with its alert_user_actions__vr children and returns the alerts that are
        /// active now and allowed by the current user's actions, newest activation first.
        /// </summary>
        private List<HPDataAlertItem> getAlertData()
        {
            List<HPDataAlertItem> record = new List<HPDataAlertItem>();

            // The optional link fields are selected only when the metadata defines them. The flags
            // are kept for ProcessAlertLinkInfo and the bindings.
            DefinedLinkReference = _metadataProvider.GetObjectField("link_reference__v", "alert__v", true) != null;
            DefinedLinkReferenceLong = _metadataProvider.GetObjectField("link_reference_long__v", "alert__v", true) != null;

            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "alert__v";
            ds.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "alert_text__v",
                "priority__v",
                "dismissible__v",
                "activation_date__v",
                "expiration_date__v"
            };
            if (DefinedLinkReference)
            {
                ds.SelectFields.Add("link_reference__v");
            }
            if (DefinedLinkReferenceLong)
            {
                ds.SelectFields.Add("link_reference_long__v");
            }
                                
            // Reuses a child data service if one is already attached under this relationship name;
            // otherwise it adds one selecting id, user__v and dismissed__v.
            IDataService ds2 = ds.GetChild("alert_user_actions__vr");
            if (ds2 == null)
            {
                ds2 = DataServiceFactory.GetInstance();
                ds2.ObjectName = "alert_user_action__v";
                ds2.SelectFields = new HashSet<string>()
                {
                    "id",
                    "user__v",
                    "dismissed__v"
                };
                ds.AddChild("alert_user_actions__vr", ds2);
            }

            ds.Execute(true);

            DateTime now = DateTime.Now;
            string userId = _metadataProvider.GetUserInfo().userId;
            // Sorted by activation date descending, with id as the tie breaker, so alerts with
            // equal dates come out in a fixed order.
            var sObjs = ds.GetSObjects().OrderByDescending(x => (x as MAlert).activation_date__v).ThenBy(x => (x as MAlert).id);
            foreach (MAlert rec in sObjs)
            {
                // Alerts lacking either date are skipped. Both bounds are inclusive, so an alert
                // expiring exactly now is still shown.
                if ((rec.activation_date__v.HasValue && (DateTime.Compare(rec.activation_date__v.Value, now) <= 0))
                    && (rec.expiration_date__v.HasValue && (DateTime.Compare(rec.expiration_date__v.Value, now) >= 0)))
                {
                    // A set toIncludeFlag means the alert is left out. An alert with no user
                    // action children is kept; one with children is kept only if a child belongs
                    // to the current user and is not dismissed, and that child becomes the only
                    // entry in the list. Example: children (another user, dismissed) and (current
                    // user, not dismissed) keep the alert with just the second child.
                    bool toIncludeFlag = false;
                    if (rec.HasChild("alert_user_actions__vr"))
                    {
                        toIncludeFlag = true;
                        MAlertUserAction alertUserActionObj = null;
                        List<SObject> recChild = rec.GetChild("alert_user_actions__vr");
                        if (recChild.Count > 0)
                        {
                            foreach (MAlertUserAction item in recChild)
                            {
                                if (!item.dismissed__v && item.user__v.Equals(userId))
                                {
                                    alertUserActionObj = item;
                                    break;
                                }
                            }
                            if (alertUserActionObj != null)
                            {
                                recChild.Clear();
                                recChild.Add(alertUserActionObj);
                                toIncludeFlag = false;
                            }
                        }
                    }
                    if (!toIncludeFlag)
                    {
                        record.Add(HPDataAlertItem.ToHPAlertItem(rec));
                    }
                }
            }
            return record;
        }

        /// <summary>
        /// Returns recent data change requests as alert items, one per request. It returns an empty
        /// list when the status field is missing from the metadata or DCRAlertNumDays is 0.
        /// </summary>
        private List<HPDataAlertItem> getDCRData()
        {
            List<HPDataAlertItem> record = new List<HPDataAlertItem>();
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "data_change_request__v";
            if (_metadataProvider.GetObjectField("data_change_request_status__v", "data_change_request__v", true) == null)
            {
                return record;
            }
            if (TortenexSettings.DCRAlertNumDays == 0)
            {
                return record;
            }

            ds.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "account__v",
                "result__v",
                "response_datetime__v",
                "resolution_note__v",
                "external_status__v",
                "data_change_request_status__v",
                "created_date__v",
                "modified_date__v",
            };


            // Example: with DCRAlertNumDays set to 7, the threshold is now minus seven days,
            // converted to the database string. Only requests modified after it and not in
            // submitted__v status are read.
            string threshold = Localization.LocalizationUtils.convertSourceDatetimeToDBString(DateTime.Now.AddDays(TortenexSettings.DCRAlertNumDays * -1));
            ds.WhereClause = $" data_change_request_status__v != 'submitted__v' and modified_date__v > '{threshold}'";

            IDataService ds2 = DataServiceFactory.GetInstance();
            ds2.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "result__v",
                "field_api_name__v",
                "field_name__v",
                "final_value__v",
                "new_value__v",
            };

            ds2.ObjectName = "data_change_request_line__v";
            ds.AddChild("data_change_request_lines__vr", ds2);
            ds.Execute(true);

            foreach (SObject sobj in ds.GetSObjects())
            {
                MDataChangeRequest rec = sobj as MDataChangeRequest;
                IList<MDataChangeRequestLine> lineLst = new List<MDataChangeRequestLine>();
                // A line is kept only when the request's object type resolves to an API name found
                // in DCRRecordTypeToObject, and each kept line gets the mapped object name. A
                // request whose type has no mapping still becomes an item, with an empty line
                // list.
                foreach (SObject sobjLine in sobj.GetChild("data_change_request_lines__vr"))
                {
                    MDataChangeRequestLine line = sobjLine as MDataChangeRequestLine;
                    var objectApiName = _metadataProvider.GetObjectTypeApiNameById(rec.object_type__v, "data_change_request__v");
                    if (!string.IsNullOrEmpty(objectApiName) && MDataChangeRequest.DCRRecordTypeToObject.ContainsKey(objectApiName) == true)
                    {
                        line.SObjectRefName = MDataChangeRequest.DCRRecordTypeToObject[objectApiName];
                        lineLst.Add(sobjLine as MDataChangeRequestLine);
                    }
                }
                record.Add(HPDataAlertItem.ToHPAlertItem(rec, lineLst));
            }

            return record;
        }

        /// <summary>
        /// Replaces _allData with a freshly loaded list, raises the count and link-field
        /// properties, and then fills each alert's link information. The counts read _allData, so
        /// they are raised only after the assignment.
        /// </summary>
        public async Task processMyAlertCountAsync()
        {

            _allData = await getDataAsync();
            RaisePropertyChanged("AlertCountUrgent");
            RaisePropertyChanged("AlertCountImportant");
            RaisePropertyChanged("AlertCountNormal");
            RaisePropertyChanged("DefinedLinkReference");
            RaisePropertyChanged("DefinedLinkReferenceLong");

            /* verify link data for the alert records */
            ProcessAlertLinkInfo(_allData);
        }

        /// <summary>
        /// Runs the four source queries one after another on a thread pool task and returns their
        /// combined items, ordered by HPDataAlertItem's own comparison. When the home page content
        /// alert setting is off, both content sources become empty lists. The VMCLM is constructed
        /// before Task.Run, on the calling thread.
        /// </summary>
        private Task<ObservableCollection<HPDataAlertItem>> getDataAsync()
        {
            VMCLM vmclm = new VMCLM();
            return Task.Run(() =>
            {
                bool toLoadContentAlert = HomePageUtils.IsHomePageContentAlertOn();
                List<HPDataAlertItem> alertData = getAlertData();
                List<HPDataAlertItem> dcrData = getDCRData();
                List<HPDataAlertItem> contentDataCLM = toLoadContentAlert ? getCLMContentData(vmclm) : new List<HPDataAlertItem>();
                List<HPDataAlertItem> contentDataApprovedDoc = toLoadContentAlert ? getContentApprovedDocumentData() : new List<HPDataAlertItem>();
                List<HPDataAlertItem> retLst = new List<HPDataAlertItem>();
                retLst.AddRange(alertData);
                retLst.AddRange(dcrData);
                retLst.AddRange(contentDataCLM);
                retLst.AddRange(contentDataApprovedDoc);
                retLst.Sort();
                return new ObservableCollection<HPDataAlertItem>(retLst);
            });
        }

        /// <summary>
        /// Reads each plain alert's link reference as a comma-separated pair and stores the result
        /// in the _Cargo fields: _Cargo1 holds the link type, _Cargo2 the display text, _Cargo3 the
        /// target and, for record links, _Cargo4 the object name. Record links are resolved in a
        /// second pass, so each object's record names are fetched with one lookup.
        /// </summary>
        private void ProcessAlertLinkInfo(ObservableCollection<HPDataAlertItem> list)
        {
            if (!DefinedLinkReference && !DefinedLinkReferenceLong)
            {
                /* both the link_reference__v and link_reference_long__v are absent, so no need to do anything */
                return;
            }
            // Maps each object name to the record ids linked from alerts. The ids are kept as
            // dictionary keys, so each is listed once.
            Dictionary<string, Dictionary<string, bool>> objIdFieldMapping = new Dictionary<string, Dictionary<string, bool>>();
            Dictionary<string, bool> fieldMapping = null;
            string alertLinkStr;
            string[] splitArr = new string[] { "," };

            /* first loop thru data to colate the object ID and record ID to obtain the relation */
            foreach (HPDataAlertItem itemObj in list)
            {
                if (itemObj.IsDCRAlert || itemObj.IsContentAlert || itemObj.IsEmailContentAlert)
                {
                    /* no logic for DCR or content related alert */
                    continue;
                }
                MAlert itemAlert = itemObj.Alert;
                if (string.IsNullOrEmpty(itemAlert.link_reference__v) && string.IsNullOrEmpty(itemAlert.link_reference_long__v))
                {
                    continue;
                }
                // link_reference__v wins when both fields are filled; the long field is used only
                // when the short one is empty.
                if (string.IsNullOrEmpty(itemAlert.link_reference__v))
                {
                    alertLinkStr = itemAlert.link_reference_long__v.Trim();
                }
                else
                {
                    alertLinkStr = itemAlert.link_reference__v.Trim();
                }
                // Empty entries are dropped, so "/home,,Start" still yields two parts. Fewer than
                // two parts leaves the alert without link data.
                string[] fields = alertLinkStr.Split(splitArr, StringSplitOptions.RemoveEmptyEntries);
                /* if field count is less than 2, then ignore the link for this alert, so UI does not get shown */
                if (fields.Length >= 2)
                {
                    fields[0] = fields[0].Trim();
                    fields[1] = fields[1].Trim();
                    // Example: "/home, Start" gives Relative with target "/home" and text "Start".
                    // A first part starting with "http" gives Absolute with the same layout.
                    if (fields[0].StartsWith(PrefixLinkType_Absolute))
                    {
                        itemAlert._Cargo1 = AlertLinkType_Absolute;
                        itemAlert._Cargo2 = fields[1];
                        itemAlert._Cargo3 = fields[0];
                    }
                    else if (fields[0].StartsWith(PrefixLinkType_Relative))
                    {
                        itemAlert._Cargo1 = AlertLinkType_Relative;
                        itemAlert._Cargo2 = fields[1];
                        itemAlert._Cargo3 = fields[0];
                    }
                    else
                    {
                        // Any other first part is taken as a record id and the second part as an
                        // object name. The pair is accepted only when the metadata can describe
                        // that object; otherwise no _Cargo fields are set. Example: "rec1,
                        // account__v" records rec1 under account__v and tags the alert SFDC, with
                        // _Cargo3 rec1 and _Cargo4 account__v.
                        fieldMapping = null;
                        if (!objIdFieldMapping.TryGetValue(fields[1], out fieldMapping))
                        {
                            /* to verify if the fields[1] is a valid SFDC object */
                            if (_metadataProvider.GetDescribeObjectResult(fields[1]) != null)
                            {
                                fieldMapping = new Dictionary<string, bool>();
                                objIdFieldMapping.Add(fields[1], fieldMapping);
                            }
                        }
                        if (fieldMapping != null)
                        {
                            if (!fieldMapping.ContainsKey(fields[0]))
                            {
                                fieldMapping.Add(fields[0], true);
                            }
                            itemAlert._Cargo1 = AlertLinkType_SFDC;
                            itemAlert._Cargo3 = fields[0];
                            itemAlert._Cargo4 = fields[1];
                        }
                    }
                }
            }

            /* loop thru the temp data to obtain the real record name */
            foreach (string objIdKey in objIdFieldMapping.Keys)
            {
                // One call per collected object returns record ids mapped to names. Every
                // SFDC-tagged alert pointing at that object gets _Cargo2 set to the name; ids
                // missing from the result leave _Cargo2 as it was.
                Dictionary<string, string> objIdValue = HomePageUtils.GetIdNameDictionary(objIdKey, objIdFieldMapping[objIdKey].Keys.ToList<string>());
                foreach (HPDataAlertItem itemObj in list)
                {
                    if (itemObj.IsDCRAlert || itemObj.IsContentAlert || itemObj.IsEmailContentAlert)
                    {
                        /* no logic for DCR or content related alert */
                        continue;
                    }
                    MAlert itemAlert = itemObj.Alert;
                    if ((!string.IsNullOrEmpty(itemAlert._Cargo1)
                        && !string.IsNullOrEmpty(itemAlert._Cargo3)
                        && !string.IsNullOrEmpty(itemAlert._Cargo4))
                        && (itemAlert._Cargo1.Equals(AlertLinkType_SFDC) && itemAlert._Cargo4.Equals(objIdKey)))
                    {
                        string realValue = null;
                        if (objIdValue.TryGetValue(itemAlert._Cargo3, out realValue))
                        {
                            itemAlert._Cargo2 = realValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the CLM tracking analysis over the configured number of days, using 365 when the
        /// setting is 0, and returns its items.
        /// </summary>
        private List<HPDataAlertItem> getCLMContentData(VMCLM vmclm)
        {
            RetrieveTrackingCLMData retrieveData = new RetrieveTrackingCLMData(vmclm);
            int thresholdInDays = HomePageUtils.HomePageAlertThersholdDays();
            if (thresholdInDays == 0)
            {
                thresholdInDays = 365;
            }
            retrieveData.Analysis(thresholdInDays);
            return retrieveData.GetData();
        }

        /// <summary>
        /// A null document fails; otherwise the created date must be on or after the cutoff.
        /// </summary>
        private bool DurationFilterForApprovedDoc(MApprovedDocument approvedDoc, DateTime dt)
        {
            if (approvedDoc == null)
            {
                return false;
            }
            return approvedDoc.created_date__v >= dt;
        }

        /// <summary>
        /// Turns tracked approved document downloads into content alerts. The tracked ids are
        /// queried for approved, undeleted documents. Each result is kept only when it is tracked,
        /// created within the threshold window and within the user's products, and the tracking
        /// entry supplies the download time.
        /// </summary>
        private List<HPDataAlertItem> getContentApprovedDocumentData()
        {
            List<HPDataAlertItem> record = new List<HPDataAlertItem>();
            List<HPTrackingItem> trackingLst = HomePageContentTracking.GetContentDataForApprovedDoc();
            if (trackingLst.Count == 0)
            {
                return record;
            }
            /* now obtain the approved document data */
            string whereClajs = string.Format("IsDeleted = 'false' and approved_document_status__v = 'approved__v' and (id in {0})",
                StringUtils.ToCommaSeperated(trackingLst.Select(x => x.ObjId)));
            List<MApprovedDocument> results = DataServiceUtils.GetObjectsByQuery("approved_document__v",
                new HashSet<string>() { "name__v", "object_type__v", "product__v", 
                    "detail_group__v", "created_date__v" }, whereClajs).Cast<MApprovedDocument>().ToList();

            DateTime dt;
            // The cutoff is midnight of the day that many days back; for example, 30 gives the
            // start of the day 30 days ago. Unlike getCLMContentData, a setting of 0 is not
            // replaced here and gives the start of today.
            dt = DateTime.Now.AddDays(HomePageUtils.HomePageAlertThersholdDays() * -1).Date;

            foreach (MApprovedDocument doc in results)
            {
                /* make sure the approved doc is included in the tracking, i.e. been indicated to be downloaded beforehand */
                HPTrackingItem res = trackingLst.FirstOrDefault(x => x.ObjId == doc.id);
                if (res == null)
                {
                    continue;
                }
                if (!DurationFilterForApprovedDoc(doc, dt))
                {
                    continue;
                }
                /* filter out based on product info restriction met */
                if (!IsWithinProducts(doc))
                {
                    continue;
                }
                HPDataAlertItem itemObj = HPDataAlertItem.ToHPAlertItem(doc, res.DownloadedDT);
                record.Add(itemObj);
            }
            return record;
        }

        /// <summary>
        /// Rejects documents with no product. The product list is loaded once per instance and
        /// cached in _prodsAndGrps. A document with a detail group matches on "product|group" (P1
        /// and G1 give "P1|G1"); otherwise the bare product id must equal CombinedId. Entries with
        /// no Product never match.
        /// </summary>
        private bool IsWithinProducts(MApprovedDocument doc)
        {
            if (doc == null || string.IsNullOrEmpty(doc.product__v))
            {
                return false;
            }
            if (_prodsAndGrps == null)
            {
                SearchProductData data = new SearchProductData(false, false);
                _prodsAndGrps = data.GetAllProducts();
            }

            string prod = doc.product__v;
            if (!string.IsNullOrEmpty(doc.detail_group__v))
            {
                prod = string.Format("{0}|{1}", doc.product__v, doc.detail_group__v);
            }
            return _prodsAndGrps.Any(x => x.Product != null
                && x.CombinedId == prod);
        }
        private List<ProductAndItsGroup> _prodsAndGrps;
        /// <summary>
        /// Owning widget, set from outside. AskSyncStatToReload notifies anything only when this is
        /// an HPSectionAlert.
        /// </summary>
        public IHomePageWidget HomePageWidget
        {
            get
            {
                return _hpWidget;
            }
            set
            {
                _hpWidget = value;
            }
        }

        /// <summary>
        /// Relative width of the section: 0.3 when the filtered list is empty, 0.5 otherwise.
        /// </summary>
        public double SectionWidth
        {
            get
            {
                if (!IsAnyData)
                {
                    return 0.3;
                }
                else
                {
                    return 0.5;
                }

            }
        }

        public bool IsAnyData
        {
            get
            {
                return HasData;
            }
        }

        /// <summary>
        /// Name of the page currently shown, read from the navigation service.
        /// </summary>
        public string BackName
        {
            get { return (ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetCurrentPageName(); }
        }


        private IHomePageWidget _hpWidget = null;

    }
}
