/*
 * Backs a two-tab list of survey targets, Open and Submitted, that can be filtered and searched.
 * Each tab's records are read from RepoSurveys only when that tab is first needed after Init. Each
 * record becomes a SurveyItem through a metadata label lookup, and the result is cached per tab.
 * ExecuteSearch turns the current tab's cache into ListData by applying the static toggle settings
 * and then the search text. Init must run to reset cached permissions and labels and to force a
 * reload, and tab changes go through SwitchTab, which loads on demand and clears the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Views.General.AlertFilter;
using Tortenex.CrmDesktop.Api.Services;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Survey
{
    public class VMSurveyTargets : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the instance is constructed, and used for record
        /// type labels, permission checks and object labels.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Per-tab caches that EnsureLoaded replaces as a whole; the flags below record whether
        /// each cache came from a successful load since the last LoadData.
        /// </summary>
        private List<SurveyItem> _openDataSource = new();
        private List<SurveyItem> _submittedDataSource = new();
        private bool _openLoaded;
        private bool _submittedLoaded;

        /// <summary>
        /// Any tab other than Submitted reads the open cache, matching the else branch in
        /// EnsureLoaded.
        /// </summary>
        private List<SurveyItem> CurrentSource => SelectedTab == SurveyTargetTab.Submitted ? _submittedDataSource : _openDataSource;

        public VMSunrisebar VMSunrisebar { get; } = new();
        private SurveyTargetTab _selectedTab = SurveyTargetTab.Open;
        public SurveyTargetTab SelectedTab
        {
            get => _selectedTab;
            private set
            {
                // Dependent properties are raised only on a real change, because the two type
                // toggles read separate static settings for each tab.
                if (SetProperty(ref _selectedTab, value))
                {
                    RaisePropertyChanged(nameof(IsExpiringFilterVisible));
                    RaisePropertyChanged(nameof(ShowAccountSurveysOnly));
                    RaisePropertyChanged(nameof(ShowUserSurveysOnly));
                }
            }
        }
        /// <summary>
        /// ShowExpiringSurveysOnly ANDs this flag in, so the expiring filter has no effect on the
        /// Submitted tab even when its static setting is true.
        /// </summary>
        public bool IsExpiringFilterVisible => SelectedTab == SurveyTargetTab.Open;
        public int ListDataCount => ListData.Count;
        /// <summary>
        /// ExecuteSearch resets this collection in place, so the setter's notifications fire only
        /// when a different instance is assigned.
        /// </summary>
        public BatchObservableCollection<SurveyItem> _listData = new();
        public BatchObservableCollection<SurveyItem> ListData
        {
            get => _listData;
            set
            {
                if (this._listData != value)
                {
                    this._listData = value;
                    RaisePropertyChanged("ListData");
                    RaisePropertyChanged("HasData");
                }
            }
        }

        private CommunityToolkit.Mvvm.Input.RelayCommand _selectOpenTabCommand;
        private CommunityToolkit.Mvvm.Input.RelayCommand _selectSubmittedTabCommand;
        /// <summary>
        /// Created on first access and reused afterwards; the sunrisebar headers reach these
        /// commands through the property names given in CommandPath.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand SelectOpenTabCommand => _selectOpenTabCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(() => SwitchTab(SurveyTargetTab.Open));
        public CommunityToolkit.Mvvm.Input.RelayCommand SelectSubmittedTabCommand => _selectSubmittedTabCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(() => SwitchTab(SurveyTargetTab.Submitted));

        private void SwitchTab(SurveyTargetTab tab)
        {
            // Reselecting the current tab keeps its search text and list as they are.
            if (tab == SelectedTab) return;

            // SelectedTab is set first so that CurrentSource and the toggle getters already see
            // the new tab when ExecuteSearch runs below.
            SelectedTab = tab;
            EnsureLoaded(tab);

            // Writing the field instead of SearchText skips the setter's own ExecuteSearch, so the
            // list is rebuilt only once, at the end.
            _searchText = string.Empty;
            RaisePropertyChanged(nameof(SearchText));

            RaisePropertyChanged(nameof(ShowExpiringSurveysOnly));
            RaisePropertyChanged(nameof(ShowAccountSurveysOnly));
            RaisePropertyChanged(nameof(ShowUserSurveysOnly));
            RaisePropertyChanged(nameof(IsFilterApplied));

            ExecuteSearch(_searchText);
        }

        public VMSurveyTargets()
        {
            InitSunrisebar();
        }

        private void InitSunrisebar()
        {
            VMSunrisebar.ParentVM = this;
            VMSunrisebar.SunrisebarHeaders.Clear();

            // Each Name must equal a SurveyTargetTab member name, because LoadData selects headers
            // by comparing Name with SelectedTab.ToString().
            VMSunrisebar.SunrisebarHeaders.Add(new VMSunrisebarItem()
            {
                Name = "Open",
                Header = Localization.CoreMessageManager.SurveyTabOpenMessage,
                IsSelected = SelectedTab == SurveyTargetTab.Open,
                CommandPath = "SelectOpenTabCommand"
            });
            VMSunrisebar.SunrisebarHeaders.Add(new VMSunrisebarItem()
            {
                Name = "Submitted",
                Header = Localization.CoreMessageManager.SurveyTabSubmittedMessage,
                IsSelected = SelectedTab == SurveyTargetTab.Submitted,
                CommandPath = "SelectSubmittedTabCommand"
            });
        }

        /// <summary>
        /// Clears the cached permission and label values so they are read from metadata again on
        /// next access, then reloads the selected tab.
        /// </summary>
        public void Init()
        {
            _canCreateSurvey = null;
            _anonymousResponseEnabled = null;
            _searchAccountsLabel = null;
            _anonymousResponseLabel = null;

            RaisePropertyChanged(nameof(CanCreateSurvey));
            RaisePropertyChanged(nameof(AnonymousResponseEnabled));
            RaisePropertyChanged(nameof(SearchAccountsLabel));
            RaisePropertyChanged(nameof(AnonymousResponseLabel));

            this.LoadData();
        }

        private void LoadData()
        {
            // Clearing both flags forces a fresh repository read for the selected tab now and for
            // the other tab when it is next selected.
            _openLoaded = false;
            _submittedLoaded = false;

            foreach (VMSunrisebarItem item in VMSunrisebar.SunrisebarHeaders)
            {
                item.IsSelected = item.Name == SelectedTab.ToString();
            }

            EnsureLoaded(SelectedTab);
            // _searchText stays null until SearchText is first set, so an empty string is passed
            // and the whole filtered list is shown.
            ExecuteSearch(_searchText ?? string.Empty);
        }

        /// <summary>
        /// Returns null when the metadata provider gives no label for the record's object type, and
        /// both loaders drop such records.
        /// </summary>
        private SurveyItem BuildSurveyItem(MSurveyTarget record, bool useSubmittedDate)
        {
            SurveyItem item = new SurveyItem
            {
                SurveyTargetData = record,
                RecordTypeName = _metadataProvider.GetObjectTypeLabelById(record.object_type__v, "survey_target__v", ObjectTypeFilter.None)
            };

            if (string.IsNullOrWhiteSpace(item.RecordTypeName))
            {
                return null;
            }

            if (item.IsAccountSurvey)
            {
                // Anonymous responses show the localized anonymous label in place of the account's
                // display name.
                item.AccountName = record.anonymous_response__v
                    ? AnonymousResponseLabel
                    : record.account_display_name__v;
            }

            // The Submitted tab shows the submission time and the Open tab shows the end date,
            // both as a culture-specific short date ("d"); a null date becomes an empty string.
            item.EndDate = (useSubmittedDate ? record.submitted_datetime__v : record.end_date__v)
                ?.ToString("d", Localization.LocalizationUtils.Culture) ?? string.Empty;

            return item;
        }

        /// <summary>
        /// One repository call supplies both the open records and the ids to flag. Items whose id
        /// is in that set are marked as alert rows and counted. For example, ids a, b and c with
        /// alert set {b, c}, where c has no type label, give items a and b, with b flagged and
        /// AlertDataCount 1.
        /// </summary>
        private List<SurveyItem> GetOpenData()
        {
            List<SurveyItem> results = new();
            // The count is reset first so that a reload does not add to the previous total.
            AlertDataCount = 0;

            var (openSurveys, alertIds) = RepoSurveys.GetAllAndAlertValidSurveyTargets();
            // Assigning the backing fields directly means no AllData or AlertData change
            // notifications are raised here.
            _allData = openSurveys;
            _alertData = alertIds;

            foreach (var record in AllData)
            {
                var item = BuildSurveyItem(record, useSubmittedDate: false);
                if (item != null)
                {
                    if (AlertData.Contains(record.id))
                    {
                        item.IsAlertRow = true;
                        AlertDataCount++;
                    }
                    results.Add(item);
                }
            }

            return results;
        }

        /// <summary>
        /// Builds items the same way as GetOpenData but never sets IsAlertRow and never touches the
        /// alert count.
        /// </summary>
        private List<SurveyItem> GetSubmittedData()
        {
            List<SurveyItem> results = new();
            foreach (MSurveyTarget record in RepoSurveys.GetSubmittedSurveyTargetsForCurrentUser())
            {
                var item = BuildSurveyItem(record, useSubmittedDate: true);
                if (item != null)
                {
                    results.Add(item);
                }
            }

            return results;
        }

        /// <summary>
        /// If loading throws, the tab gets an empty list and its flag stays false, so the next call
        /// for that tab tries the repository again.
        /// </summary>
        private void EnsureLoaded(SurveyTargetTab tab)
        {
            if (tab == SurveyTargetTab.Submitted)
            {
                if (_submittedLoaded) return;
                try
                {
                    _submittedDataSource = GetSubmittedData();
                    _submittedLoaded = true;
                }
                catch
                {
                    _submittedDataSource = new List<SurveyItem>();
                }
            }
            else
            {
                if (_openLoaded) return;
                try
                {
                    _openDataSource = GetOpenData();
                    _openLoaded = true;
                }
                catch
                {
                    _openDataSource = new List<SurveyItem>();
                }
            }
        }

        #region SurveyTarget Models

        /// <summary>
        /// Ids of open survey targets returned by the repository for flagging; GetOpenData checks
        /// membership here to set IsAlertRow.
        /// </summary>
        private HashSet<string> _alertData = new();
        public HashSet<string> AlertData
        {
            get => this._alertData;
            set
            {
                this._alertData = value;
                RaisePropertyChanged("AlertData");
            }
        }
        
        private int _alertDataCount = 0;
        public int AlertDataCount
        {
            get => this._alertDataCount;
            set
            {
                this._alertDataCount = value;
                RaisePropertyChanged("AlertData");
            }
        }

        private List<MSurveyTarget> _allData = new();
        public List<MSurveyTarget> AllData 
        {
            get => this._allData; 
            set
            {
                this._allData = value;
                RaisePropertyChanged("AllData");
            }
        }

        #endregion

        /// <summary>
        /// Static, so these choices are shared by every instance. The account and user toggles keep
        /// separate values for each tab, while the expiring toggle has one value. With these
        /// defaults both survey types are shown and IsFilterApplied starts false.
        /// </summary>
        public static bool ShowExpiringSurveysOnlySetting { get; set; } = false;
        public static bool ShowAccountSurveysOnlyOpenSetting { get; set; } = true;
        public static bool ShowAccountSurveysOnlySubmittedSetting { get; set; } = true;
        public static bool ShowUserSurveysOnlyOpenSetting { get; set; } = true;
        public static bool ShowUserSurveysOnlySubmittedSetting { get; set; } = true;
        public bool ShowExpiringSurveysOnly
        {
            get => IsExpiringFilterVisible && ShowExpiringSurveysOnlySetting;
            set
            {
                // Compares against the stored setting instead of the getter, so a change is stored
                // and applied even on the tab where the getter always returns false.
                if (ShowExpiringSurveysOnlySetting == value) return;
                ShowExpiringSurveysOnlySetting = value;
                OnFilterSettingChanged();
            }
        }
        public bool ShowAccountSurveysOnly
        {
            get => SelectedTab == SurveyTargetTab.Open ? ShowAccountSurveysOnlyOpenSetting : ShowAccountSurveysOnlySubmittedSetting;
            set
            {
                // Compares through the getter, so only the setting of the current tab is checked
                // and written.
                if (ShowAccountSurveysOnly == value) return;
                if (SelectedTab == SurveyTargetTab.Open) ShowAccountSurveysOnlyOpenSetting = value;
                else ShowAccountSurveysOnlySubmittedSetting = value;
                RaisePropertyChanged(nameof(ShowAccountSurveysOnly));
                OnFilterSettingChanged();
            }
        }
        public bool ShowUserSurveysOnly
        {
            get => SelectedTab == SurveyTargetTab.Open ? ShowUserSurveysOnlyOpenSetting : ShowUserSurveysOnlySubmittedSetting;
            set
            {
                if (ShowUserSurveysOnly == value) return;
                if (SelectedTab == SurveyTargetTab.Open) ShowUserSurveysOnlyOpenSetting = value;
                else ShowUserSurveysOnlySubmittedSetting = value;
                RaisePropertyChanged(nameof(ShowUserSurveysOnly));
                OnFilterSettingChanged();
            }
        }

        //localized labels

        private string _pageTitle;
        private bool? _canCreateSurvey;
        private bool? _anonymousResponseEnabled;
        private string _searchAccountsLabel;
        private string _anonymousResponseLabel;
        /// <summary>
        /// Uses the plural label of the survey target object, falling back to "Survey Targets" when
        /// no describe result exists, and is cached after the first read.
        /// </summary>
        public string PageTitle => _pageTitle ??= _metadataProvider.GetDescribeObjectResult("survey_target__v") is { } describeResult ? describeResult.LabelPlural : "Survey Targets";

        public bool CanCreateSurvey => _canCreateSurvey ??= _metadataProvider.CanCreate("survey_target__v", true);
        /// <summary>
        /// True whenever the list is narrower than the default: the expiring toggle is on, or
        /// either survey type is hidden.
        /// </summary>
        public bool IsFilterApplied => ShowExpiringSurveysOnly || !ShowAccountSurveysOnly || !ShowUserSurveysOnly;

        public string LABEL_SHOW_EXPIRING_SURVEYS => MessageManager.getMessageCatalogWithDefault("SHOW_EXPIRING", MessageCatalogConstants.MSG_CAT_SURVEYS, "Show Expiring Only");
        public string LABEL_SHOW_ACCOUNT_SURVEYS => MessageManager.getMessageCatalogWithDefault("SHOW_ACCOUNT_SURVEYS", MessageCatalogConstants.MSG_CAT_SURVEYS, "Show Account Surveys");
        public string LABEL_SHOW_USER_SURVEYS => MessageManager.getMessageCatalogWithDefault("SHOW_USER_SURVEYS", MessageCatalogConstants.MSG_CAT_SURVEYS, "Show User Surveys");

        public string NewLabel => Localization.CommonMessageManager.NewMessage;
        public string FilterLabel => Localization.TabletMessageManager.FilterMessage;
        /// <summary>
        /// Needs create rights on survey targets, create rights on anonymous_response__v and read
        /// rights on allow_anonymous_responses__v of survey__v. The &amp;&amp; short-circuits, so
        /// later metadata checks are skipped once one fails. The result is cached until Init.
        /// </summary>
        public bool AnonymousResponseEnabled => _anonymousResponseEnabled ??=
            CanCreateSurvey &&
            _metadataProvider.Verify(FieldPermission.Create, new[] { "anonymous_response__v" }, "survey_target__v") &&
            _metadataProvider.Verify(FieldPermission.Read, new[] { "allow_anonymous_responses__v" }, "survey__v");

        /// <summary>
        /// Cached until Init, and "Accounts" is used as the object label when the account object
        /// has no describe result.
        /// </summary>
        public string SearchAccountsLabel => _searchAccountsLabel ??=
            Localization.VaultCrmCommonMessageManager.FormatSearchItemMessage(
                _metadataProvider.GetDescribeObjectResult("account__v")?.LabelPlural ?? "Accounts");
        public string AnonymousResponseLabel => _anonymousResponseLabel ??= Localization.CoreMessageManager.SurveyAnonymousResponseMessage;

        public string AccountLookupTitle => MessageManager.getMessageCatalogWithDefault("SURVEYS_SELECT_ACCOUNT", MessageCatalogConstants.MSG_CAT_SURVEYS, "Select Account");
        public string SurveyLookupTitle => MessageManager.getMessageCatalogWithDefault("SURVEYS_SELECT_TEMPLATE", MessageCatalogConstants.MSG_CAT_SURVEYS, "Select Template");

        public string SearchWaterMark
            => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");

        private string _searchText;

        /// <summary>
        /// Every assignment reruns the search, even when the value has not changed.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                SetProperty(ref _searchText, value);
                ExecuteSearch(_searchText);
            }
        }

        private void OnFilterSettingChanged()
        {
            RaisePropertyChanged(nameof(IsFilterApplied));
            ExecuteSearch(SearchText);
        }

        /// <summary>
        /// Filters the current tab first, then keeps items whose account name or survey target name
        /// contains the text in any letter case. For example, "view" matches a survey named "Spring
        /// Review". A null or empty text keeps the whole filtered list, and ListData is refilled in
        /// place either way.
        /// </summary>
        internal void ExecuteSearch(string searchText)
        {
            List<SurveyItem> filtered = GetFilteredItems(CurrentSource);

            if (string.IsNullOrEmpty(searchText))
            {
                ListData.Reset(filtered);
            }
            else
            {
                List<SurveyItem> searchResult = filtered.Where(x =>
                    x.AccountName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    x.SurveyTargetData.name__v.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

                ListData.Reset(searchResult);
            }
        }

        /// <summary>
        /// Hiding both survey types yields an empty list. Otherwise an item is kept if it matches
        /// an enabled type, and with the expiring toggle on it must also be an alert row. For
        /// example, with account on, user off and expiring on, an account survey without an alert
        /// is dropped. The Open tab puts alert rows first and then sorts by Title, while Submitted
        /// sorts by Title only.
        /// </summary>
        private List<SurveyItem> GetFilteredItems(IEnumerable<SurveyItem> items)
        {
            var enumerable = items.Where(x =>
            {
                if (!ShowAccountSurveysOnly && !ShowUserSurveysOnly)
                {
                    return false;
                }

                var befFilter = (ShowAccountSurveysOnly && x.IsAccountSurvey) || (ShowUserSurveysOnly && x.IsUserSurvey);
                if (ShowExpiringSurveysOnly)
                {
                    befFilter = befFilter && x.IsAlertRow;
                }
                return befFilter;
            });

            return SelectedTab == SurveyTargetTab.Open
                ? enumerable.OrderByDescending(x => x.IsAlertRow).ThenBy(x => x.Title).ToList()
                : enumerable.OrderBy(x => x.Title).ToList();
        }

        public GenericObjectSummary SelectedLookupAccount { get; set; }
    }
}
