/*
 * Loads open call objectives for the home page and counts how many of them are alerts. It also
 * supplies the labels, counts and column widths that the section binds to. The constructor order
 * matters: LoadData fills _allData, then SetObjectivesAndAlertsCount reads it, so the counts never
 * change after construction. HPSectionCallObjectivesListData wraps one objective for display as a
 * row. It looks up the row's account, first address and primary parent name, and works out its own
 * alert flag against a date its creator passes in. The two row commands put a navigation parameter
 * on the HomePageWidget, then open the account or the objective in view mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using SQLite;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml;
using SeltaVo.Localization;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using TortenexObservableObject = SeltaVo.ViewModel.TortenexObservableObject;

namespace SeltaVo.ViewModel.HomePage
{
    public class HPDataCallObjectives : TortenexObservableObject, IHomePageVM
    {
        /// <summary>
        /// Both counts are set only by SetObjectivesAndAlertsCount, so they reflect the data as
        /// loaded in the constructor.
        /// </summary>
        int _alertsCnt;
        int _objectivesCnt;
        /// <summary>
        /// Filled once by LoadData and returned as is by HomePageCallObjectiveData; any change made
        /// to this list by a caller is not reflected in the counts.
        /// </summary>
        List<MCallObjective> _allData;
        IHomePageWidget _hpWidget;

        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public HPDataCallObjectives()
        {
            InitializeCommands();
            LoadData();
            SetObjectivesAndAlertsCount();
        }

        public string NoObjectivesText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_OBJECTIVES, MessageCatalogConstants.MSG_CAT_COMMON, "No Call Objectives");

        public string AllObjectivesText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME_OBJECTIVE_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All Objectives");

        public string AlertsText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME_OBJECTIVE_ALERTS, MessageCatalogConstants.MSG_CAT_COMMON, "Alerts");

        public string GetSectionRowsCountText(object itemsSource)
        {
            // Anything that is not an IEnumerable<object> counts as zero rows, including null and
            // sequences of value types, because covariance does not apply to value types.
            int count = itemsSource is IEnumerable<object> enumerable
                ? enumerable.Count()
                : 0;

            // The count is passed as a string after the default text, whose {0} placeholder it is
            // meant to fill, for example "3 rows".
            return MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", count.ToString());
        }

        public string AllObjectivesCountText => _objectivesCnt.ToString();

        public string AlertsCountText => _alertsCnt.ToString();

        /// <summary>
        /// Null-conditional, so the label is null rather than an exception when the call objective
        /// object has no describe result.
        /// </summary>
        public string ObjectivesObjectLabel => _metadataProvider.GetDescribeObjectResult(CallObjectiveConstants.ObjectName)?.LabelPlural;
        public GridLength AccountIdentifierColumnGridLength => new GridLength(15, GridUnitType.Star);

        public int ObjectivesCount => _objectivesCnt;

        public int AlertsCount => _alertsCnt;

        public bool IsNoObjectivesData => _objectivesCnt == 0;
        
        public List<MCallObjective> HomePageCallObjectiveData()
        {
            return _allData;
        }

        /// <summary>
        /// Star sizing splits the remaining width by ratio, so a hidden location column keeps a
        /// 1-star sliver instead of vanishing. With both optional columns shown, location and
        /// identifier share in a 35:25 ratio next to the fixed 15-star account identifier width.
        /// </summary>
        public GridLength LocationColumnWidth
        {
            get
            {
                if (IsToShowLocation == false)
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(35, GridUnitType.Star);
                }
            }
        }

        public GridLength IdentifierColumnWidth
        {
            get
            {
                if (IsToShowIdentifier == false)
                {
                    return new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(25, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Reads the setting on every get and treats a missing setting as false.
        /// </summary>
        public bool IsToShowLocation => TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false);

        /// <summary>
        /// The identifier column is shown only when the account metadata defines the identifier
        /// field.
        /// </summary>
        public bool IsToShowIdentifier => _metadataProvider.GetObjectField(AccountConstants.AccountIdentifierColumnName, AccountConstants.ObjectName) != null;

        public string SectionNameText
        {
            get
            {
                // Every Section*Text property follows this pattern: the metadata label, or an
                // empty string when the field or object is not described.
                var @field = _metadataProvider.GetObjectField("Name_vod__c", CallObjectiveConstants.ObjectName);
                return (@field == null) ? string.Empty : @field.Label;
            }
        }

        public string SectionAccountText
        {
            get
            {
                var result = _metadataProvider.GetDescribeObjectResult(AccountConstants.ObjectName);
                return (result == null) ? string.Empty : result.Label;
            }
        }

        public string SectionLocationText
        {
            get
            {
                var @field = _metadataProvider.GetObjectField("location__v", "medical_event__v");
                return (@field == null) ? string.Empty : @field.Label;
            }
        }

        public string SectionAccountIdentifierText
        {
            get
            {
                var @field = _metadataProvider.GetObjectField(AccountConstants.AccountIdentifierColumnName, AccountConstants.ObjectName);
                return (@field == null) ? string.Empty : @field.Label;
            }
        }

        public string SectionRecordTypeText
        {
            get
            {
                var result = _metadataProvider.GetDescribeObjectResult("object_type__v");
                return (result == null) ? string.Empty : result.Label;
            }
        }

        public string SectionFromDateText
        {
            get
            {
                var @field = _metadataProvider.GetObjectField(CallObjectiveConstants.FromDateFieldName, CallObjectiveConstants.ObjectName);
                return (@field == null) ? string.Empty : @field.Label;
            }
        }

        public string SectionToDateText
        {
            get
            {
                var @field = _metadataProvider.GetObjectField(CallObjectiveConstants.ToDateFieldName, CallObjectiveConstants.ObjectName);
                return (@field == null) ? string.Empty : @field.Label;
            }
        }

        void LoadData()
        {
            // Keeps only objectives that are not deleted and not completed, and that point to an
            // account id which exists as a row in the account table.
            string strWhere = "IsDeleted='false' AND completed_flag__v='false' AND account__v IS NOT NULL AND account__v != '' " +
                              $"AND Exists (Select 1 from {AccountConstants.ObjectName} where id = account__v)";

            // Edit&Remove of Parent Objective changes child status to false, should always check recurring__v as well
            if (CallObjectiveUtils.AllFields.Contains(CallObjectiveConstants.RecurringFieldName))
            {
                // Recurring parents are excluded. When the parent-objective field also exists,
                // only objectives with an empty parent value are kept, so recurring children are
                // left out too.
                strWhere += " AND recurring__v='false'";
                if (CallObjectiveUtils.AllFields.Contains(CallObjectiveConstants.ParentObjectiveFieldName))
                {
                    strWhere += $" AND {CallObjectiveConstants.ParentObjectiveFieldName} = ''";
                }
            }
            // The template exclusion clause is appended last, so it applies together with all the
            // conditions above.
            strWhere += TemplateExclusionQuery.AndNotTemplateClause(CallObjectiveConstants.ObjectName);
            // Each queried object is cast to MCallObjective and the result is stored as a list.
            _allData = DataServiceUtils.GetObjectsByQuery(CallObjectiveConstants.ObjectName, CallObjectiveUtils.AllFields, strWhere)
                .Cast<MCallObjective>().ToList();
        }

        void SetObjectivesAndAlertsCount()
        {
            // The alert count stays 0 when there are no objectives or when no alert threshold is
            // configured.
            _objectivesCnt = _allData.Count;
            _alertsCnt = 0;
            if (_objectivesCnt > 0)
            {
                int? threshold = CallObjectiveUtils.GetCallObjectiveAlertThreshold();
                if (threshold != null)
                {
                    // A single timestamp is taken, so every objective is compared against the same
                    // moment.
                    DateTime today = DateTime.Now;
                    _alertsCnt = _allData.Count(x => IsAlertOccur(x, today, threshold.Value));
                }
            }
        }

        /// <summary>
        /// Example with a 3-day threshold: a to-date 5 days ahead gives now+3 &lt; to-date, so no
        /// alert. A to-date 2 days ahead, or one already past, gives an alert. Because compared
        /// includes the time of day, a to-date at midnight counts as past later that same day.
        /// </summary>
        bool IsAlertOccur(MCallObjective mco, DateTime compared, int days)
        {
            if(mco == null || mco.to_date__v == null)
            {
                return false;
            }
            // Keep alert true until call objective to date
            if(compared > mco.to_date__v)
            {
                return true;
            }

            return compared.AddDays(days) >= mco.to_date__v;
        }

        #region Commands

        #region Data Bindings

        public RelayCommand<HPSectionCallObjectivesListData> ViewCallObjective { get; set; }

        public RelayCommand<HPSectionCallObjectivesListData> ViewAccountCommand { get; set; }

        #endregion

        void InitializeCommands()
        {
            #region Command Definitions

            // Does nothing for a null selection or a row whose account lookup found no account.
            ViewAccountCommand = new RelayCommand<HPSectionCallObjectivesListData>(selected =>
            {
				if (selected != null && selected.AssociatedAccount != null)
                {                    
                    MAccount selectedAcct = selected.AssociatedAccount;

                    // Get navigation service
                    var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

                    // Add parameter
                    HomePageWidget.AddNavigationParameter(navigationService);

                    navigationService.Navigate(AccountConstants.ObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedAcct.id, AccountConstants.ObjectName, selectedAcct.object_type__v, eObjectState.View));
                }
            });

            // Does nothing unless the row carries a call objective; it opens that objective by id
            // and object type in view mode.
            ViewCallObjective = new RelayCommand<HPSectionCallObjectivesListData>(selected =>
            {
                if (selected != null && selected.CallObjective != null)
                {
                    // Get navigation service
                    var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

                    // Add parameter
                    HomePageWidget.AddNavigationParameter(navigationService);

                    navigationService.Navigate(CallObjectiveConstants.ObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.CallObjective.id,
                        CallObjectiveConstants.ObjectName, selected.CallObjective.object_type__v, eObjectState.View));
                }
            });
            #endregion
        }
        #endregion

        #region IHomePageVM

        public IHomePageWidget HomePageWidget { get => _hpWidget; set => _hpWidget = value; }

        public double SectionWidth => 0.9;  // percent of total width
        public bool IsAnyData => ObjectivesCount > 0;
        /// <summary>
        /// Casts the navigation service to NavigationService and returns the current page name.
        /// </summary>
        public string BackName => (ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetCurrentPageName();
        // for split home page usage
        public string LabelTitle => string.Empty;
        #endregion
    }

    /// <summary>
    /// One display row for a call objective. All account-derived values are resolved once in the
    /// constructor, while the record type and dates are formatted on each get.
    /// </summary>
    public class HPSectionCallObjectivesListData
    {
        MCallObjective _mco;
        MAccount _associatedAcct;
        /// <summary>
        /// The date the alert check compares against; when it is null, IsAlert is always false.
        /// </summary>
        DateTime? _compared;

        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Creates a row with no comparison date, so its IsAlert is false.
        /// </summary>
        public HPSectionCallObjectivesListData(MCallObjective mco)
            : this(mco, null)
        {
        }

        public HPSectionCallObjectivesListData(MCallObjective mco, DateTime? compared)
        {
            _mco = mco;
            _compared = compared;

            // Called before the account and address lookups below; its return value is not used
            // here.
            LookupDataFetcher.DataFetcher.GetAccountsSummaries();
           
            // A missing account leaves the name and identifier empty and AssociatedAccount null,
            // which makes ViewAccountCommand ignore the row.
            MAccount account = LookupDataFetcher.DataFetcher.GetMAccount(_mco.account__v);
            coAcct = (account == null) ? string.Empty : account.name__v;
            coIdentifier = (account == null) ? string.Empty : account.account_identifier__v;
            _associatedAcct = account;

            List<MAddress> acctLocations = LookupDataFetcher.DataFetcher.GetMAddress(_mco.account__v);
            // Only the first returned address is shown, as its ToString text.
            coLocation = (acctLocations != null && acctLocations.Count > 0) ? acctLocations[0].ToString() : string.Empty;
            
            // PrimaryParentName stays null when there is no account, no parent id, or no parent
            // account found.
            if((_associatedAcct != null) && (!string.IsNullOrEmpty(_associatedAcct.primary_parent__v)))
            {
                var acctPrimaryParent = LookupDataFetcher.DataFetcher.GetMAccount(_associatedAcct.primary_parent__v);
                if (acctPrimaryParent != null)
                {
                    PrimaryParentName = acctPrimaryParent.formatted_name__v;
                }
            }

            // Evaluated once here, so the flag does not move on as time passes.
            IsAlert = CheckAlert();
        }

        public string coName => (_mco.title__v ?? string.Empty);

        public string coAcct { get; private set; }

        public string coLocation { get; private set; }

        public string coIdentifier { get; private set; }

        public string coRecordType
        {
            get
            {
                // An empty object type gives an empty label without a metadata lookup.
                return !string.IsNullOrEmpty(_mco.object_type__v) ? _metadataProvider.GetObjectTypeLabelById(_mco.object_type__v, CallObjectiveConstants.ObjectName) : string.Empty;
            }
        }

        public string coToDate => DateString(_mco.to_date__v);

        public string coFromDate => DateString(_mco.from_date__v);

        public string PrimaryParentName { get; private set; }

        public bool IsAlert { get; private set; }

        public MAccount AssociatedAccount { get => _associatedAcct; }

        public MCallObjective CallObjective { get => _mco; }

        /// <summary>
        /// Formats the date with the short date pattern of the localization culture; a null date
        /// becomes an empty string.
        /// </summary>
        string DateString(DateTime? dt)
        {
            return dt.HasValue ?
                LocalizationUtils.DateToString(dt.Value, LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern) : string.Empty;
        }

        /// <summary>
        /// Applies the same rule as IsAlertOccur, but against the row's own comparison date, and
        /// reads the threshold per row. It returns false when the to-date, the comparison date or
        /// the threshold is missing.
        /// </summary>
        bool CheckAlert()
        {
            if (_mco != null && _mco.to_date__v.HasValue && _compared.HasValue)
            {
                int? threshold = CallObjectiveUtils.GetCallObjectiveAlertThreshold();
                if (threshold != null)
                {
                    if (_compared > _mco.to_date__v)
                    {
                        // Keep the alert until to_date
                        return true;
                    }
                    DateTime compareTresholded = _compared.Value.AddDays(threshold.Value);
                    return compareTresholded >= _mco.to_date__v;
                }
            }
            return false;
        }

    }
}
