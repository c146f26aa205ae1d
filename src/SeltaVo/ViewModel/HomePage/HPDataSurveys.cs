/*
 * Loads open survey targets for the CRM channel, turns each into a display row, and exposes the
 * rows with search, column sorting, tile styling and navigation commands. The constructor first
 * reads which optional fields exist, then wires the three navigation commands, then calls
 * LoadData. LoadData runs getData once, storing the full row set in _listDataSource and an
 * end-date-ordered copy in ListData. SearchText and SortList later rebuild ListData in place.
 * SearchText starts from _listDataSource, while SortList reorders whatever ListData currently
 * holds, so a sort keeps an active filter. The column width properties derive from the same enable
 * flags, and the tile and alert-column properties derive from ListData and AlertDataCount.
 */
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Common;
using SeltaVo;
using SeltaVo.Exceptions;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Dialog;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Search;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Data.Interfaces;
using Tortenex.CrmDesktop.Services.SeltaVoData.MobileDataProvider;
namespace SeltaVo.ViewModel.HomePage
{
    class HPDataSurveys : TortenexObservableObject, IHomePageVM
    {
        /// <summary>
        /// Resolved from the service locator during field initialization, which runs before the
        /// constructor body, so the locator must be configured before this view model is created.
        /// Every metadata-driven flag, label and column decision below goes through it.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// Fixed widths for the optional grid columns: 0 is an absolute zero width that hides a
        /// column, while 15 and 20 are star weights that share the remaining width in proportion.
        /// </summary>
        private readonly GridLength GridLength0 = new GridLength(0.0);
        private readonly GridLength GridLength15 = new GridLength(15.0, GridUnitType.Star);
        private readonly GridLength GridLength20 = new GridLength(20.0, GridUnitType.Star);
        /// <summary>
        /// Full row set built once by getData; searches filter from here, so clearing the search
        /// brings every row back.
        /// </summary>
        private ObservableCollection<SectionData> _listDataSource = new ObservableCollection<SectionData>();
        /// <summary>
        /// Backing store for ListData; LoadData fills it directly and SortList orders it, so it is
        /// the collection ListData returns unless the setter replaces it.
        /// </summary>
        public ObservableCollection<SectionData> _listData = new ObservableCollection<SectionData>();
        private String _countText;
        public RelayCommand<SectionData> ViewAccountCommand { get; set; }
        public RelayCommand<SectionData> ViewUserCommand { get; set; }
        public RelayCommand<SectionData> ViewSurveyTargetCommand { get; set; }

        /// <summary>
        /// Read from settings with a default of false; it decides the location column width and
        /// adds to the visible column count.
        /// </summary>
        private bool _enableParentAccount = TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false);
        /// <summary>
        /// These three flags are set only in the constructor, from field existence in the metadata,
        /// and do not change afterwards.
        /// </summary>
        private bool _enableAccountIdentifier;
        private bool _enableUser;
        private bool _enableUserID;

        /// <summary>
        /// Count of rows currently in ListData, so it reflects any search filter rather than the
        /// full row set.
        /// </summary>
        public int ListDataCount { get { return ListData.Count; } }

        public ObservableCollection<SectionData> ListData
        {
            get { return _listData; }
            set
            {
                // Assigning the same instance does nothing; a new collection raises change notices
                // for both ListData and HasData.
                if (_listData != value)
                {
                    _listData = value;
                    RaisePropertyChanged("ListData");
                    RaisePropertyChanged("HasData");
                }
            }
        }
        public bool HasData
        {
            get
            {
                return ListData.Count > 0;
            }
        }       
        public static GenericObjectSummary selectedLookupAccount { get; set; }

        public String CountText
        {
            get { return _countText; }
            set
            {
                _countText = value;
                RaisePropertyChanged("CountText");
            }
        }

        /// <summary>
        /// Counts the grid columns actually shown, which decides between 15 and 20 star widths.
        /// Four columns are always counted; the account identifier and parent account add one each,
        /// the user adds one, and the user identifier adds one more only alongside the user.
        /// Example: user and user identifier on, others off, gives 6, so the wide columns drop to
        /// 15; with only the user on it is 5 and they stay at 20.
        /// </summary>
        private int NumOfVisibleColumns
        {
            get
            {
                int count = 4;
                if (_enableAccountIdentifier) count++;
                if (_enableParentAccount) count++;
                if (EnableUser)
                {
                    count++;
                    if (EnableUserID)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public bool EnableParentAccount { get { return _enableParentAccount; } }
        public bool EnableAccountIdentifier { get { return _enableAccountIdentifier; } }
        public bool EnableUser { get { return _enableUser; } }
        public bool EnableUserID { get { return _enableUserID; } }

        /// <summary>
        /// Each column has a sort indicator string holding "▲ ", "▼ " or empty; ClearIndicator
        /// resets all eight before any sort or search, so at most one column shows an arrow.
        /// </summary>
        private String _accountSortIndicator = "";
        public String AccountSortIndicator
        {
            get
            {
                return _accountSortIndicator;
            }
            set
            {
                _accountSortIndicator = value;
                RaisePropertyChanged("AccountSortIndicator");
            }
        }

        private String _userSortIndicator = "";
        public String UserSortIndicator
        {
            get { return _userSortIndicator; }
            set
            {
                _userSortIndicator = value;
                RaisePropertyChanged("UserSortIndicator");
            }
        }

        private String _userIdentifierSortIndicator = "";
        public String UserIdentifierSortIndicator
        {
            get { return _userIdentifierSortIndicator; }
            set
            {
                _userIdentifierSortIndicator = value;
                RaisePropertyChanged("UserIdentifierSortIndicator");
            }
        }

        private String _locationSortIndicator = "";
        public String LocationSortIndicator
        {
            get
            {
                return _locationSortIndicator;
            }
            set
            {
                _locationSortIndicator = value;
                RaisePropertyChanged("LocationSortIndicator");
            }
        }

        private String _accountIdentifierSortIndicator = "";
        public String AccountIdentifierSortIndicator
        {
            get { return _accountIdentifierSortIndicator; }
            set
            {
                _accountIdentifierSortIndicator = value;
                RaisePropertyChanged("AccountIdentifierSortIndicator");
            }
        }

        private String _surveyTargetSortIndicator = "";
        public String SurveyTargetSortIndicator
        {
            get
            {
                return _surveyTargetSortIndicator;
            }
            set
            {
                _surveyTargetSortIndicator = value;
                RaisePropertyChanged("SurveyTargetSortIndicator");
            }
        }

        private String _recordTypeSortIndicator = "";
        public String RecordTypeSortIndicator
        {
            get
            {
                return _recordTypeSortIndicator;
            }
            set
            {
                _recordTypeSortIndicator = value;
                RaisePropertyChanged("RecordTypeSortIndicator");
            }
        }

        private String _endDateSortIndicator = "";
        public String EndDateSortIndicator
        {
            get { return _endDateSortIndicator; }
            set
            {
                _endDateSortIndicator = value;
                RaisePropertyChanged("EndDateSortIndicator");
            }
        }

        /// <summary>
        /// Survey targets that passed the date, type and account filters in getData, including ones
        /// later dropped for lacking a record type label or a matching account or user.
        /// </summary>
        private List<MSurveyTarget> _allData = new List<MSurveyTarget>();
        public List<MSurveyTarget> AllData
        {
            get { return _allData; }
            set
            {
                _allData = value;
                RaisePropertyChanged("AllData");
            }
        }
        /// <summary>
        /// Number of alert targets that became rows; getData increments it once per alert row, and
        /// HideAlertColumn and AdjustAllTileMargin read it.
        /// </summary>
        private int _alertDataCount = 0;
        public int AlertDataCount
        {
            get { return _alertDataCount; }
            set
            {
                _alertDataCount = value;
                RaisePropertyChanged("AlertData");
            }
        }
        /// <summary>
        /// Targets whose end date falls inside the alert window; getData checks each row's target
        /// against this list to flag alert rows.
        /// </summary>
        private List<MSurveyTarget> _alertData = new List<MSurveyTarget>();
        public List<MSurveyTarget> AlertData
        {
            get { return _alertData; }
            set
            {
                _alertData = value;
                RaisePropertyChanged("AlertData");
            }
        }
        /// <summary>
        /// The account name and survey target columns share this rule: 15 star when more than five
        /// columns are shown, otherwise 20.
        /// </summary>
        public GridLength AccountNameColumnGridLength
        {
            get
            {
                return NumOfVisibleColumns > 5 ? GridLength15 : GridLength20;
            }
        }

        public GridLength SurveyTargetColumnGridLength
        {
            get
            {
                return NumOfVisibleColumns > 5 ? GridLength15 : GridLength20;
            }
        }
        /// <summary>
        /// Zero width when the account identifier field does not exist; otherwise a fixed 15 star
        /// regardless of the column count.
        /// </summary>
        public GridLength AccountIdentifierColumnGridLength
        {
            get
            {
                if (!EnableAccountIdentifier)
                {
                    return GridLength0;
                }
                else
                {
                    return GridLength15;
                }

            }
        }
        /// <summary>
        /// Zero width when the user field is absent; otherwise follows the same 15 or 20 rule as
        /// the account name column.
        /// </summary>
        public GridLength UserColumnGridLength
        {
            get
            {
                if (!EnableUser)
                {
                    return GridLength0;
                }

                if (NumOfVisibleColumns > 5)
                {
                    return GridLength15;
                }
                else
                {
                    return GridLength20;
                }

            }
        }

        public GridLength UserIdentifierColumnGridLength
        {
            get
            {
                if (!EnableUserID)
                {
                    return GridLength0;
                }
                else
                {
                    return GridLength15;
                }
            }
        }
        /// <summary>
        /// The location column appears only with the parent account setting on, and then follows
        /// the 15 or 20 rule.
        /// </summary>
        public GridLength LocationColumnGridLength
        {
            get
            {
                if (!EnableParentAccount)
                {
                    return GridLength0;
                }

                if (NumOfVisibleColumns > 5)
                {
                    return GridLength15;
                }
                return GridLength20;
            }
        }
        /// <summary>
        /// Zero width when no row is an alert, otherwise one star unit.
        /// </summary>
        public GridLength HideAlertColumn
        {
            get
            {
                if (AlertDataCount == 0)
                {
                    return new GridLength(0);
                }
                else
                {
                    return new GridLength(1.0, GridUnitType.Star);
                }
            }
        }
        /// <summary>
        /// Adds a 2 unit right margin to the all tile only when there are no alert rows.
        /// </summary>
        public Thickness AdjustAllTileMargin
        {
            get
            {
                if (AlertDataCount == 0)
                    return new Thickness(0, 0, 2, 0);
                else
                    return new Thickness(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// The all tile properties below switch between a filled and an empty style on
        /// ListData.Count, which reflects the current search filter rather than the full row set.
        /// </summary>
        public SolidColorBrush AllTileBackgroundColor
        {
            get
            {
                // The filled style uses the application resource brush; the empty style uses an
                // opaque light grey.
                if (ListData.Count > 0)
                    return Application.Current.Resources["ColorX"] as SolidColorBrush;
                else
                    return new SolidColorBrush(ColorHelper.FromArgb(255, 210, 210, 210));
            }
        }

        /// <summary>
        /// With rows it shows the localized word for all; with none it shows the no survey targets
        /// label instead.
        /// </summary>
        public string AllTileTitle
        {
            get
            {
                if (ListData.Count > 0)
                    return MessageManager.getMessageCatalogWithDefault("ALL", MessageCatalogConstants.MSG_CAT_COMMON, "All");
                else
                    return LabelNone;
            }
        }
        public string AlertsText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SURVEY_ALERT_FILTER", MessageCatalogConstants.MSG_CAT_SURVEYS, "Alerts");
            }
        }
        public SolidColorBrush AllTileTitleColor
        {
            get
            {
                if (ListData.Count > 0)
                    return new SolidColorBrush(Colors.White);
                else
                    return new SolidColorBrush(Colors.Black);
            }
        }

        public double AllTileFontSize
        {
            get
            {
                if (ListData.Count > 0)
                    return (double)Application.Current.Resources["EighteenPT"];
                else
                    return (double)Application.Current.Resources["ThirteenPT"];
            }
        }

        public Visibility AllTileCountVisibility
        {
            get
            {
                if (ListData.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }

            }
        }

        /// <summary>
        /// The new button shows only when the metadata allows creating survey target records.
        /// </summary>
        public Visibility IsNewButtonVisible
        {
            get
            {
                return _metadataProvider.CanCreate("survey_target__v") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Plural object label from the metadata, or an empty string when the object description is
        /// missing.
        /// </summary>
        public string LabelTitle
        {
            get
            {
                DescribeObjectResult objectResult = _metadataProvider.GetDescribeObjectResult("survey_target__v");
                if (objectResult == null)
                {
                    return string.Empty;
                }

                return objectResult.LabelPlural;
            }
        }

        public string LabelNone
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("NO_SURVEY_TARGETS", MessageCatalogConstants.MSG_CAT_SURVEYS, "No Survey Targets");
            }
        }

        /// <summary>
        /// The enable flags must be set before LoadData, because getData branches on EnableUser and
        /// EnableUserID while building rows.
        /// </summary>
        public HPDataSurveys()
        {
            _enableAccountIdentifier = _metadataProvider.DoesFieldExist("account__v", "account_identifier__v");
            _enableUser = _metadataProvider.DoesFieldExist("survey_target__v", "user__v");
            _enableUserID = _metadataProvider.DoesFieldExist("user__sys", "user_identifier__v");
            InitializeCommands();
            LoadData();
        }

        /// <summary>
        /// Each command does nothing for a null selection. Each one calls
        /// HomePageWidget.AddNavigationParameter before navigating, so HomePageWidget must be
        /// assigned before a command runs.
        /// </summary>
        private void InitializeCommands()
        {
            // Builds a persisted account view model from the row's account id and object type,
            // then navigates to the account page with it.
            ViewAccountCommand = new RelayCommand<SectionData>(selected =>
            {
                if (selected != null)
                {
                    INavigationService navService = ServiceLocator.Current.GetInstance<INavigationService>();
                    HomePageWidget.AddNavigationParameter(navService);
                    IViewModelBuilder viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                    navService.Navigate("account__v",
                        viewModelBuilder.CreateInstance(selected.AccountData.id, "account__v", selected.AccountData.object_type__v, eObjectState.Persisted, null));
                }
            });

            // Same pattern for the user page, built from the row's user record.
            ViewUserCommand = new RelayCommand<SectionData>(selected =>
            {
                if (selected != null)
                {
                    INavigationService navService = ServiceLocator.Current.GetInstance<INavigationService>();
                    HomePageWidget.AddNavigationParameter(navService);
                    IViewModelBuilder viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                    navService.Navigate("user__sys",
                        viewModelBuilder.CreateInstance(selected.UserData.id, "user__sys", selected.UserData.object_type__v, eObjectState.Persisted, null));
                }
            });

            // Passes the survey target record itself as the navigation parameter instead of a
            // built view model.
            ViewSurveyTargetCommand = new RelayCommand<SectionData>(selected =>
            {
                if (selected != null)
                {
                    INavigationService navService = ServiceLocator.Current.GetInstance<INavigationService>();
                    HomePageWidget.AddNavigationParameter(navService);
                    navService.Navigate("SurveyTargetExecutionPage", selected.SurveyTargetData);
                }
            });
        }

        /// <summary>
        /// Fills the lists once at construction. If getData throws, the method returns early:
        /// ListData stays empty, and CountText and the end date indicator stay unset, so HasData
        /// reports no data.
        /// </summary>
        private void LoadData()
        {
            try
            {
                _listDataSource = getData();

            }
            catch (Exception)
            {
                return;
            }
            // The first order is by end date ascending, soonest first. OrderBy is stable, so rows
            // with equal dates keep getData order.
            foreach (SectionData row in _listDataSource.OrderBy(x => x.SurveyTargetData.end_date__v))
                _listData.Add(row);
            CountText = ViewUtils.CountText(ListData.Count);
            EndDateSortIndicator = "▲ ";
        }

        /// <summary>
        /// Queries the survey targets and filters them by date and type. It then collects alert
        /// targets and looks up the related accounts and users in bulk. It builds one row per
        /// target that has a record type label and resolves to an account or user. As side effects
        /// it also fills AllData and AlertData and raises AlertDataCount.
        /// </summary>
        private ObservableCollection<SectionData> getData()
        {
            ObservableCollection<SectionData> sections = new ObservableCollection<SectionData>();
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "survey_target__v";
            dataService.SelectFields = _metadataProvider.GetQueryFields("survey_target__v");
            // Keeps only targets whose channels text contains crm__v and whose status is pending
            // or saved.
            dataService.WhereClause = "channels__v LIKE '%crm__v%' and (survey_target_status__v = 'pending__v' or survey_target_status__v = 'saved__v')";
            dataService.Execute();

            // Alert window length in days, defaulting to 0.
            int surveyAlertThreshold = TortenexSettings.GetIntegerWithDefault("survey_alert_threshold__v", string.Empty, string.Empty, 0);
            DateTime today = UserDateUtils.UserToday;

            foreach (MSurveyTarget surveyTarget in dataService.GetSObjects())
            {
                // Targets without an end date are skipped, so every later use of end_date__v.Value
                // and the cast below meet a set value.
                if (surveyTarget.end_date__v != null)
                {
                    ObjectType objectType = _metadataProvider.GetObjectTypeById(surveyTarget.object_type__v, "survey_target__v");
                    // Coaching report targets are excluded by their object type API name; a target
                    // whose type cannot be found is kept.
                    if (objectType != null && objectType.ApiName == "coaching_report__v")
                    {
                        continue;
                    }

                    // Keeps targets ending today or later; targets whose end date is before today
                    // are dropped.
                    if (today.CompareTo(surveyTarget.end_date__v.Value) < 0 || today.CompareTo(surveyTarget.end_date__v.Value) == 0)
                    {
                        // Without the user field, a target must have an account. With it, an
                        // account-less target is kept here and may still be matched to a user
                        // below.
                        if (EnableUser || !string.IsNullOrEmpty(surveyTarget.account__v))
                        {
                            AllData.Add(surveyTarget);
                            // A target is an alert when today is on or after its end date minus
                            // the threshold. Example: threshold 3 and end date the 10th give a
                            // window from the 7th to the 10th. With 0, only the end date itself
                            // qualifies. A negative threshold moves the start past the end date,
                            // so no target qualifies.
                            if (today.CompareTo(surveyTarget.end_date__v.Value.AddDays(-surveyAlertThreshold)) > 0 || today.CompareTo(surveyTarget.end_date__v.Value.AddDays(-surveyAlertThreshold)) == 0)
                            {
                                AlertData.Add(surveyTarget);
                            }

                        }
                    }
                }
            }

            // Ids are gathered first so that accounts and users are fetched in one call each
            // rather than once per target.
            List<string> accountIds = new List<string>();
            List<string> userIds = new List<string>();
            foreach (MSurveyTarget surveyTarget in AllData)
            {
                if (EnableUser && !string.IsNullOrEmpty(surveyTarget.user__v))
                {
                    userIds.Add(surveyTarget.user__v);
                }

                // Every kept target adds its account id, including null or empty ones when the
                // user field exists.
                accountIds.Add(surveyTarget.account__v);
            }
            Dictionary<string, MAccount> accountDictionary = AccountNameHelpers.GetPreferredOrPrimaryAccounts(accountIds, true);
            Dictionary<string, MUser> userDictionary = new Dictionary<string, MUser>();
            if (EnableUser)
            {
                // Only these user fields are requested; they cover the id, name, location and
                // identifier read while building rows.
                HashSet<string> fieldList = new HashSet<string>
                {
                    "id",
                    "name__v",
                    "company__sys",
                    "user_identifier__v"
                };
                userDictionary = AccountUtils.GetUserAccounts(userIds, fieldList);
            }

            foreach (MSurveyTarget record in AllData)
            {
                SectionData row = new SectionData();
                row.SurveyTargetData = record;
                // Targets whose record type has no label get no row.
                row.RecordTypeName = _metadataProvider.GetObjectTypeLabelById(record.object_type__v, "survey_target__v");
                if (string.IsNullOrWhiteSpace(row.RecordTypeName))
                {
                    continue;
                }

                if (EnableUser)
                {
                    // An account match takes precedence: a target with both an account and a user
                    // in the lookups becomes an account row, and its user is ignored. A target
                    // matching neither is dropped.
                    if (record.account__v != null && accountDictionary.ContainsKey(record.account__v))
                    {
                        row.AccountData = accountDictionary.FirstOrDefault(x => x.Key == record.account__v).Value;
                    }
                    else if (record.user__v != null && userDictionary.ContainsKey(record.user__v))
                    {
                        row.UserData = userDictionary.FirstOrDefault(x => x.Key == record.user__v).Value;
                    }
                    else
                    {
                        continue;
                    }

                    if (row.AccountData != null)
                    {
                        // Account rows take the name from the target's display name field and the
                        // location from the account's _Cargo1 value, empty when null.
                        row.AccountName = record.account_display_name__v;
                        row.AccountIdentifier = row.AccountData.account_identifier__v;
                        row.Location =
                            row.AccountData._Cargo1 == null
                                ? string.Empty
                                : row.AccountData._Cargo1;
                    }
                    else if (row.UserData != null)
                    {
                        // User rows prefer the target's display name and fall back to the user's
                        // name when it is empty; the location is the user's company.
                        row.UserName = string.IsNullOrEmpty(record.account_display_name__v) ? row.UserData.name__v : record.account_display_name__v;
                        // The user identifier is filled only when that field exists; otherwise it
                        // keeps SectionData's empty default.
                        if (EnableUserID)
                        {
                            row.UserIdentifier = row.UserData.user_identifier__v;
                        }

                        row.Location = row.UserData.company__sys;
                    }
                }
                else
                {
                    // Without the user field, every target kept by the filter above has a
                    // non-empty account id, and the row is filled from its account like an account
                    // row.
                    row.AccountData = accountDictionary.FirstOrDefault(x => x.Key == record.account__v).Value;
                    row.AccountName = record.account_display_name__v;
                    row.AccountIdentifier = row.AccountData.account_identifier__v;
                    row.Location =
                        row.AccountData._Cargo1 == null
                            ? string.Empty
                            : row.AccountData._Cargo1;
                }

                // Formats the end date with the short date pattern "d" of the localization
                // culture.
                row.EndDate = ((DateTime)record.end_date__v).ToString("d", LocalizationUtils.Culture);
                // Contains looks for the same target objects the filtering loop added to
                // AlertData. AlertDataCount therefore counts only alert targets that became rows,
                // which can be fewer than AlertData holds.
                if (AlertData.Contains(record))
                {
                    row.IsAlertRow = true;
                    AlertDataCount++;
                }
                sections.Add(row);
            }
            return sections;
        }

        /// <summary>
        /// Resets all eight column indicators to empty.
        /// </summary>
        private void ClearIndicator()
        {
            AccountSortIndicator = "";
            LocationSortIndicator = "";
            AccountIdentifierSortIndicator = "";
            SurveyTargetSortIndicator = "";
            RecordTypeSortIndicator = "";
            EndDateSortIndicator = "";
            UserSortIndicator = "";
            UserIdentifierSortIndicator = "";
        }

        /// <summary>
        /// Rebuilds ListData from the full row set. A null or empty string restores every row and
        /// the end date indicator. Otherwise it keeps rows where any of six text fields contains
        /// the string, ignoring case, and no column shows an indicator. Example: "ab" matches an
        /// account named "Lab Group" or a survey target named "ABC".
        /// </summary>
        internal void SearchText(String searchString)
        {
            ListData.Clear();
            ClearIndicator();
            if (string.IsNullOrEmpty(searchString))
            {
                foreach (SectionData row in _listDataSource)
                {
                    ListData.Add(row);
                }
                CountText = ViewUtils.CountText(ListData.Count);
                EndDateSortIndicator = "▲ ";
            }
            else
            {
                // AccountIdentifier, UserIdentifier and Location cannot hold null, because their
                // setters turn null into an empty string.
                foreach (SectionData sectionData in ((from x in _listDataSource
                                                      where x.AccountName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                                          || x.UserName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                                          || x.AccountIdentifier.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                                          || x.UserIdentifier.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                                          || x.Location.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                                          || x.SurveyTargetData.name__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0
                                                      select x).ToList()))
                {
                    ListData.Add(sectionData);
                }
                CountText = ViewUtils.CountText(ListData.Count);
            }
        }

        /// <summary>
        /// Reorders the rows currently in ListData, so an active search filter is kept. The column
        /// key selects both the indicator and the sort key. An unknown key clears every indicator
        /// and returns without reordering.
        /// </summary>
        internal void SortList(string columnSelected, bool isAscend)
        {
            ClearIndicator();
            // Ascending shows an up triangle and descending a down triangle, each followed by a
            // space.
            string sortIndicator = isAscend ? "▲ " : "▼ ";
            IEnumerable<SectionData> orderedList;
            switch (columnSelected)
            {
                case "account__v":
                    AccountSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.AccountName) : _listData.OrderByDescending(data => data.AccountName);
                    break;
                case "user__sys":
                    UserSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.UserName) : _listData.OrderByDescending(data => data.UserName);
                    break;
                case "location__v":
                    LocationSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.Location) : _listData.OrderByDescending(data => data.Location);
                    break;
                case "account_identifier__v":
                    AccountIdentifierSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.AccountIdentifier) : _listData.OrderByDescending(data => data.AccountIdentifier);
                    break;
                case "UserIdentifier":
                    UserIdentifierSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.UserIdentifier) : _listData.OrderByDescending(data => data.UserIdentifier);
                    break;
                case "survey_target__v":
                    SurveyTargetSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.SurveyTargetData.name__v) : _listData.OrderByDescending(data => data.SurveyTargetData.name__v);
                    break;
                case "object_type__v":
                    RecordTypeSortIndicator = sortIndicator;
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.RecordTypeName) : _listData.OrderByDescending(data => data.RecordTypeName);
                    break;
                case "end_date__v":
                    EndDateSortIndicator = sortIndicator;
                    // Sorts on the raw end date value rather than the formatted EndDate string, so
                    // the order follows dates and not text.
                    orderedList = (isAscend) ? _listData.OrderBy(data => data.SurveyTargetData.end_date__v) : _listData.OrderByDescending(data => data.SurveyTargetData.end_date__v);
                    break;
                default:
                    return;
            }

            // OrderBy is lazy and reads _listData, the collection ListData returns and clears
            // next. Copying into a new collection first makes the ordered rows exist before the
            // clear; otherwise the sort would enumerate an emptied list.
            ObservableCollection<SectionData> collectionData = new ObservableCollection<SectionData>(orderedList);
            ListData.Clear();
            foreach (var data in collectionData)
            {
                ListData.Add(data);
            }
        }

        #region IHomePageVM Members       
        /// <summary>
        /// Each navigation command calls into this widget to add its navigation parameter.
        /// </summary>
        private IHomePageWidget _hpWidget;
        public IHomePageWidget HomePageWidget { get { return _hpWidget; } set { _hpWidget = value; } }

        public double SectionWidth { get { return .99; } }
        public bool IsAnyData { get { return HasData; } }

        /// <summary>
        /// Asks the current navigation service, cast to NavigationService, for the name of the
        /// previous page.
        /// </summary>
        public string BackName { get { return (ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetPreviousPageName(); } }

        #endregion

        /// <summary>
        /// Display row for one survey target, either an account row or a user row, that keeps its
        /// source records so the commands can navigate from them. Its setters raise no change
        /// notifications; getData fills each row before adding it to a collection.
        /// </summary>
        public class SectionData : TortenexObservableObject
        {
            /// <summary>
            /// Text fields start empty. AccountIdentifier, UserIdentifier and Location also map
            /// null to empty on assignment, while AccountName and UserName store whatever is
            /// assigned.
            /// </summary>
            private string _accountIdentifier = string.Empty;
            private string _userIdentifier = string.Empty;
            private string _accountName = string.Empty;
            private string _userName = string.Empty;
            private string _location = string.Empty;
            private bool _isAlertRow;

            /// <summary>
            /// When the user field exists, getData sets at most one of these: account rows fill
            /// AccountData, user rows fill UserData.
            /// </summary>
            public MAccount AccountData { get; set; }
            public MUser UserData { get; set; }

            public string AccountIdentifier
            {
                get
                {
                    return _accountIdentifier;
                }
                set
                {
                    _accountIdentifier = value == null ? string.Empty : value;
                }
            }

            public string UserIdentifier
            {
                get
                {
                    return _userIdentifier;
                }
                set
                {
                    _userIdentifier = value == null ? string.Empty : value;
                }
            }

            public string AccountName
            {
                get
                {
                    return _accountName;
                }
                set
                {
                    _accountName = value;
                }
            }

            public string UserName
            {
                get
                {
                    return _userName;
                }
                set
                {
                    _userName = value;
                }

            }

            public string Location
            {
                get
                {
                    return _location;
                }
                set
                {
                    _location = value == null ? string.Empty : value;
                }
            }

            /// <summary>
            /// Supplies the survey target name, the raw end date used for sorting, and the
            /// parameter for the survey target command.
            /// </summary>
            public MSurveyTarget SurveyTargetData { get; set; }
            /// <summary>
            /// Localized record type label; getData drops any row where it is blank.
            /// </summary>
            public string RecordTypeName { get; set; }
            /// <summary>
            /// End date already formatted for display; sorting uses SurveyTargetData.end_date__v
            /// instead.
            /// </summary>
            public string EndDate { get; set; }

            /// <summary>
            /// True when the target's end date is inside the alert window.
            /// </summary>
            public bool IsAlertRow
            {
                get { return _isAlertRow; }
                set
                {
                    _isAlertRow = value;
                }
            }
        }
    }
}
