/*
 * Builds the home-page multichannel activity tile. On construction it reads the alert-day window
 * and the current user, then queries email activities, sent emails and multichannel activities
 * from the local data service. Each record is wrapped in an HPMCDataHolder, and the combined list
 * is sorted newest first. LoadData then derives product groups, product filters and activity-type
 * filters from that list and stores the urgent and normal counts. Each filter's CheckedAction is
 * UpdateDisplayData, so checking a filter or switching a priority toggle rebuilds the bound
 * DisplayData from the full list. The popup commands only switch between the main, products and
 * activity-type sub-views; closing the popup returns to the main one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Controls.CustomControl;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Service;
using SeltaVo.View.Utility;
using Windows.UI.Popups;

namespace SeltaVo.ViewModel.HomePage;

public class HPDataMultiChannel : TortenexObservableObject, IHomePageVM
{
    /// <summary>
    /// Every holder loaded by LoadData, sorted newest first by ComparedDateTime. DisplayData is
    /// rebuilt as a filtered subset of this list, and the counts, SectionWidth, IsAnyData and
    /// ShowFilterButton read it directly.
    /// </summary>
    private List<HPMCDataHolder> _allData;

    /// <summary>
    /// These two fields are static, so the urgent and normal toggles are shared by every instance
    /// and keep their value when the tile is rebuilt; both start on.
    /// </summary>
    private static bool _enabledUrgent = true;
    private static bool _enabledNormal = true;
    private bool _showPopup = false;
    private bool _ShowingProducts = false;
    private bool _ShowingActivityTypes = false;

    private RelayCommand _showPopupCommand;
    private RelayCommand _closePopupCommand;
    private RelayCommand _productFiltersCommand;
    private RelayCommand _activityFiltersCommand;
    private RelayCommand _showMainCommand;
    private RelayCommand _resetFiltersCommand;
    private int _urgentCount;
    private int _normalCount;
    private IHomePageWidget _hpWidget;

    private string UserId { get; }
    private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
    /// <summary>
    /// Width of the alert window in days, 15 unless the setting says otherwise. Zero or less makes
    /// GetDuringDateStringInDB return empty, and then every query method returns no data.
    /// </summary>
    private int _alertNumDaysAllowed = 15;

    private readonly System.Collections.ObjectModel.ObservableCollection<VMProductFilter> _productFilters = new System.Collections.ObjectModel.ObservableCollection<VMProductFilter>();
    private readonly System.Collections.ObjectModel.ObservableCollection<VMActivityFilter> _activityFilters = new System.Collections.ObjectModel.ObservableCollection<VMActivityFilter>();
    private readonly System.Collections.ObjectModel.ObservableCollection<VMProductGroup> _productGroups = new System.Collections.ObjectModel.ObservableCollection<VMProductGroup>();
    private System.Collections.ObjectModel.ObservableCollection<HPMCDataHolder> _displayData = new System.Collections.ObjectModel.ObservableCollection<HPMCDataHolder>();

    public HPDataMultiChannel()
    {
        // UserId must be set before LoadData, because GetSentEmailObjs and GetRejectedEmails
        // restrict sent emails to this owner.
        UserId = _metadataProvider.GetUserInfo().userId;
        // The setting is read before LoadData because every query's start date is derived from it.
        _alertNumDaysAllowed = TortenexSettings.GetIntegerWithDefault("multichannel_activity_alert_num_days__v", default, default, 15);
        LookupDataFetcher.DataFetcher.GetAccountsSummaries();
        // LoadData has to run before UpdateDisplayData, which iterates _allData and expects it to
        // be assigned.
        LoadData();

        UpdateDisplayData();
    }

    public bool EnabledUrgent
    {
        get => _enabledUrgent;
        set
        {
            // The equality check keeps a repeated assignment from re-raising notifications and
            // rebuilding the list.
            if (_enabledUrgent != value)
            {
                _enabledUrgent = value;
                RaisePropertyChanged(nameof(EnabledUrgent));
                // The toggle also decides the brush, so the colour property is raised with it, and
                // the list is refiltered at once.
                RaisePropertyChanged(nameof(ColorUrgent));
                UpdateDisplayData();
            }
        }
    }

    public bool EnabledNormal
    {
        get => _enabledNormal;
        set
        {
            if (_enabledNormal != value)
            {
                _enabledNormal = value;
                RaisePropertyChanged(nameof(EnabledNormal));
                RaisePropertyChanged(nameof(ColorNormal));
                UpdateDisplayData();
            }
        }
    }

    public bool ShowPopup
    {
        get => _showPopup;

        set
        {
            if (_showPopup != value)
            {
                _showPopup = value;
                RaisePropertyChanged(nameof(ShowPopup));

                // Closing the popup resets to the main sub-view, so the next opening does not
                // start inside the products or activity-type list.
                if (!_showPopup)
                {
                    ResetFilterStates();
                }
            }
        }
    }

    public bool ShowingProducts
    {
        get => _ShowingProducts;
        set
        {
            if (_ShowingProducts != value)
            {
                _ShowingProducts = value;
                // RaiseFilterStates also raises ShowingMainState, which is derived from both
                // flags.
                RaiseFilterStates();
            }
        }
    }

    public bool ShowingActivityTypes
    {
        get => _ShowingActivityTypes;
        set
        {
            if (_ShowingActivityTypes != value)
            {
                _ShowingActivityTypes = value;
                RaiseFilterStates();
            }
        }
    }

    public bool ShowingMainState => !_ShowingActivityTypes && !_ShowingProducts;

    public bool ShowCheckBox => false;

    public System.Collections.ObjectModel.ObservableCollection<VMProductFilter> ProductFilters => _productFilters;

    public System.Collections.ObjectModel.ObservableCollection<VMActivityFilter> ActivityFilters => _activityFilters;

    public System.Collections.ObjectModel.ObservableCollection<VMProductGroup> ProductGroups => _productGroups;

    /// <summary>
    /// The button needs at least one loaded holder and at least one filter of either kind.
    /// </summary>
    public bool ShowFilterButton => _allData.Count > 0 && (ProductFilters.Count > 0 || ActivityFilters.Count > 0);

    public string SelectedProductFilters
    {
        get
        {
            // Joins the checked products' names with commas, in collection order, which LoadData
            // sorted by ProductName. For example, checked A and C give "A, C"; no checked filter
            // gives an empty string.
            List<VMProductFilter> selectedFilters = _productFilters.Where(x => x.IsChecked).ToList();

            if (selectedFilters.Count == 0)
            {
                return string.Empty;
            }

            var temp = new System.Text.StringBuilder();

            for (int i = 0; i < selectedFilters.Count; i++)
            {
                temp.Append(selectedFilters[i].ProductName);
                if (i < selectedFilters.Count - 1)
                {
                    temp.Append(", ");
                }
            }

            return temp.ToString();
        }
    }

    public string SelectedActivityFilters
    {
        get
        {
            // Same joining rule as SelectedProductFilters, over activity names sorted by
            // ActivityName at load.
            List<VMActivityFilter> selectedFilters = _activityFilters.Where(x => x.IsChecked).ToList();

            if (selectedFilters.Count == 0)
            {
                return string.Empty;
            }

            var temp = new System.Text.StringBuilder();

            for (int i = 0; i < selectedFilters.Count; i++)
            {
                temp.Append(selectedFilters[i].ActivityName);
                if (i < selectedFilters.Count - 1)
                {
                    temp.Append(", ");
                }
            }

            return temp.ToString();
        }
    }

    public bool IsAnyDisplayData
    {
        get
        {
            return DisplayData != null && DisplayData.Count > 0;
        }
    }

    public System.Collections.ObjectModel.ObservableCollection<HPMCDataHolder> DisplayData => this._displayData;

    public Microsoft.UI.Xaml.Media.Brush ColorUrgent
    {
        get
        {
            // When urgent alerts are switched off, the toggle shows ColorUtils.AppColorD instead
            // of the urgent alert brush; ColorNormal follows the same rule.
            if (!EnabledUrgent)
            {
                return ColorUtils.AppColorD;
            }
            return View.AlertColors.colorUrgent;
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
            return View.AlertColors.colorNormal;
        }
    }

    public List<HPMCDataHolder> HomePageMCActivitiesData()
    {
        return _allData;
    }

    /// <summary>
    /// True when at least one product or activity filter is checked; it is raised at the end of
    /// each full UpdateDisplayData pass.
    /// </summary>
    public bool FiltersActive => this._productFilters.Count(x => x.IsChecked) + this._activityFilters.Count(x => x.IsChecked) > 0;

    public string FilterText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter");

    public string LabelBack => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");

    /// <summary>
    /// Each command is created on first read and then reused for the lifetime of the instance.
    /// </summary>
    public RelayCommand ShowPopupCommand => _showPopupCommand ??= new RelayCommand(OpenPopup);
    public RelayCommand ClosePopupCommand => _closePopupCommand ??= new RelayCommand(ClosePopup);
    public RelayCommand ProductFiltersCommand => _productFiltersCommand ??= new RelayCommand(ProductFilterClicked);
    public RelayCommand ActivityFiltersCommand => _activityFiltersCommand ??= new RelayCommand(ActivityFilterClicked);
    public RelayCommand ShowMainCommand => _showMainCommand ??= new RelayCommand(ResetFilterStates);
    public RelayCommand ResetFiltersCommand => _resetFiltersCommand ??= new RelayCommand(ResetFilters);

    /// <summary>
    /// Unchecks every filter through ClearFilter, then calls UpdateDisplayData so the list, summary
    /// texts and FiltersActive reflect the cleared state.
    /// </summary>
    private void ResetFilters()
    {
        foreach (var filter in this._productFilters)
        {
            filter.ClearFilter();
        }

        foreach (var filter in this._activityFilters)
        {
            filter.ClearFilter();
        }

        UpdateDisplayData();
    }

    private void ProductFilterClicked()
    {
        // Both backing fields are set directly instead of through the setters, so the two flags
        // change together and the three state properties are raised in one round.
        _ShowingProducts = true;
        _ShowingActivityTypes = false;
        RaiseFilterStates();
    }

    private void ActivityFilterClicked()
    {
        _ShowingProducts = false;
        _ShowingActivityTypes = true;
        RaiseFilterStates();
    }

    private void ResetFilterStates()
    {
        _ShowingProducts = false;
        _ShowingActivityTypes = false;
        RaiseFilterStates();
    }

    private void OpenPopup()
    {
        ShowPopup = true;
    }

    private void ClosePopup()
    {
        ShowPopup = false;
    }

    public override void Cleanup()
    {
        // Each filter's CleanUp runs before its collection is emptied. Afterwards _allData is
        // empty but not null, so properties reading its Count still work.
        base.Cleanup();
        foreach (var filter in ProductFilters)
        {
            filter.CleanUp();
        }
        ProductFilters.Clear();
        foreach (var filter in ActivityFilters)
        {
            filter.CleanUp();
        }
        ActivityFilters.Clear();
        _allData.Clear();
        _displayData.Clear();
    }

    public void UpdateDisplayData()
    {
        // Items are removed from the same collection instance, so bindings to DisplayData stay
        // attached while its contents change.
        while (this.DisplayData.Count > 0)
        {
            this.DisplayData.RemoveAt(0);
        }

        // When both priorities are off, the list is left empty and only CountText and
        // IsAnyDisplayData are raised before returning.
        if (!EnabledNormal && !EnabledUrgent)
        {
            // This path skips the filter summary notifications, which are only raised after a full
            // rebuild.
            RaisePropertyChanged(nameof(IsAnyDisplayData));
            RaisePropertyChanged(nameof(this.CountText));
            return;
        }

        var filteredResults = new List<HPMCDataHolder>();

        // A holder is kept only if its priority toggle is on, and it meets every active filter
        // kind. If any product filter is checked, it must match one of them on both ProductId and
        // GroupId. If any activity filter is checked, its ActivityName must equal one of theirs.
        // Kinds are combined with AND, filters of one kind with OR. Example: urgent off and P1/G1
        // checked keeps a normal P1/G1 holder but drops an urgent P1/G1 one and a normal P2/G1
        // one.
        foreach (var holder in _allData)
        {
            var matches = true;

            // A holder whose priority is neither of the two values is untouched by these checks;
            // the toggles hide it only through the early return when both are off.
            if (holder.AlertPriority == "normal__v" && !EnabledNormal)
            {
                matches = false;
            }

            if (holder.AlertPriority == "urgent__v" && !EnabledUrgent)
            {
                matches = false;
            }

            var selectedProductFilters = this._productFilters.Where(x => x.IsChecked).ToList();

            if (selectedProductFilters.Count > 0 && !selectedProductFilters.Any(x => x.ProductId == holder.ProductId && x.GroupId == holder.GroupId))
            {
                matches = false;
            }

            var selectedActivityFilters = this._activityFilters.Where(x => x.IsChecked).ToList();

            if (selectedActivityFilters.Count > 0 && selectedActivityFilters.All(x => x.ActivityName != holder.ActivityName))
            {
                matches = false;
            }

            if (matches)
            {
                filteredResults.Add(holder);
            }
        }

        foreach (var holder in filteredResults)
        {
            this.DisplayData.Add(holder);
        }

        // Summary texts and FiltersActive depend on the checked filters, so they are refreshed
        // after every rebuild.
        RaisePropertyChanged(nameof(IsAnyDisplayData));
        RaisePropertyChanged(nameof(this.CountText));
        RaisePropertyChanged(nameof(this.SelectedProductFilters));
        RaisePropertyChanged(nameof(this.SelectedActivityFilters));
        RaisePropertyChanged(nameof(this.FiltersActive));
    }

    private void LoadData()
    {
        _allData = new List<HPMCDataHolder>();

        // This is to improve performance to cache EmailActivities and to reuse it in GetDataBounceAE and GetDataOpenedAE
        var emailActivities = GetEmailActivities();

        // The sources are appended one after another; the sort below orders them by date, and
        // since OrderByDescending is stable, holders with equal ComparedDateTime keep this append
        // order.
        var dataBounceAep = GetDataBounceAE(emailActivities);
        _allData.AddRange(dataBounceAep);

        var dataUnsubscribe = GetDataUnsubscribeAE(emailActivities);
        _allData.AddRange(dataUnsubscribe);

        var dataOpenedAeps = GetDataOpenedAE(emailActivities);
        _allData.AddRange(dataOpenedAeps);

        var rejectedEmails = GetRejectedEmails();
        _allData.AddRange(rejectedEmails);

        var engageData = GetDataEngage();
        _allData.AddRange(engageData);

        var customData = GetDataCustom();
        _allData.AddRange(customData);

        _allData = _allData.OrderByDescending(x => x.ComparedDateTime).ToList();

        // Old filters and groups are removed first, so a reload does not duplicate them.
        while (_activityFilters.Count > 0)
        {
            _activityFilters.RemoveAt(0);
        }

        while (_productGroups.Count > 0)
        {
            _productGroups.RemoveAt(0);
        }

        while (_productFilters.Count > 0)
        {
            _productFilters.RemoveAt(0);
        }

        var productFilters = new List<VMProductFilter>();
        var productGroups = new List<VMProductGroup>();
        var activityFilters = new List<VMActivityFilter>();

        // One pass over the sorted holders builds every filter. It creates one product filter per
        // distinct (GroupId, ProductId) pair and adds it to one group per distinct GroupName the
        // filter reports. It also creates one activity filter per distinct ActivityName.
        foreach (var item in _allData)
        {
            if (!productFilters.Any(x => x.GroupId == item.GroupId && x.ProductId == item.ProductId))
            {
                // A holder with neither a group nor a product id gets no product filter, so once
                // any product filter is checked, such a holder never matches in UpdateDisplayData.
                if (!string.IsNullOrEmpty(item.GroupId) || !string.IsNullOrEmpty(item.ProductId))
                {
                    var newFilter = new VMProductFilter
                    {
                        ProductId = item.ProductId,
                        GroupId = item.GroupId,
                        CheckedAction = UpdateDisplayData,
                    };
                    productFilters.Add(newFilter);

                    var pg = productGroups.FirstOrDefault(x => x.GroupName == newFilter.GroupName);
                    if (pg == null)
                    {
                        pg = new VMProductGroup
                        {
                            GroupName = newFilter.GroupName,
                        };
                        productGroups.Add(pg);
                    }

                    pg.AddFilter(newFilter);
                }
            }

            if (activityFilters.All(x => x.ActivityName != item.ActivityName))
            {
                var newFilter = new VMActivityFilter
                {
                    ActivityName = item.ActivityName,
                    CheckedAction = UpdateDisplayData,
                };
                activityFilters.Add(newFilter);
            }
        }

        foreach (var filter in activityFilters.OrderBy(x => x.ActivityName))
        {
            _activityFilters.Add(filter);
        }

        // The group whose name equals the localized "Common" label is taken out before sorting and
        // reinserted at index 0, so it leads the list. When it is the only group, its name is
        // blanked.
        var pgCommon = productGroups.FirstOrDefault(x => x.GroupName == MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common"));

        if (pgCommon != null)
        {
            productGroups.Remove(pgCommon);
        }

        foreach (var filter in productGroups.OrderBy(x => x.GroupName))
        {
            _productGroups.Add(filter);
        }

        if (pgCommon != null)
        {
            if (_productGroups.Count == 0)
            {
                pgCommon.GroupName = string.Empty;
            }
            _productGroups.Insert(0, pgCommon);
        }

        // Product filters are sorted by ProductName across all groups; each group keeps its own
        // references added through AddFilter.
        foreach (var filter in productFilters.OrderBy(x => x.ProductName))
        {
            _productFilters.Add(filter);

        }

        // Counts cover all loaded holders, regardless of toggles or filters.
        NormalCount = GetNormalCount();
        UrgentCount = GetUrgentCount();
    }

    /// <summary>
    /// Produces one holder per rejected sent email owned by the current user with a review time
    /// after the window start; no email activity is involved.
    /// </summary>
    private List<HPMCDataHolder> GetRejectedEmails()
    {
        var dateString = GetDuringDateStringInDB();
        if (string.IsNullOrEmpty(dateString))
        {
            return new List<HPMCDataHolder>();
        }

        // Single quotes in the user id are doubled, so the id stays one quoted literal in the
        // condition.
        var whereCondition = $"IsDeleted = 'false' and review_datetime__v > '{dateString}' and ownerid__v = '{UserId?.Replace("'", "''")}' and sent_email_status__v = 'rejected__v'";
        // The field list comes from the model's declared properties through reflection, plus the
        // owner field used in the condition; the email content file field is left out of the
        // query.
        var fieldNames = new HashSet<string>(typeof(MSentEmail).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
        fieldNames.Add("ownerid__v");
        if (fieldNames.Contains("email_content_file__v"))
        {
            fieldNames.Remove("email_content_file__v");
        }

        var sentEmails = DataServiceUtils.GetObjectsByQuery("sent_email__v", fieldNames, whereCondition).Cast<MSentEmail>().ToList();
        var results = new List<HPMCDataHolder>();
        foreach (var sentEmail in sentEmails)
        {
            var data = new MCDataHolderForRejectedEmail(sentEmail);
            var holder = CreateDataHolder(data);
            results.Add(holder);
        }
        return results;
    }

    private List<MEmailActivity> GetEmailActivities()
    {
        // An empty result here leaves the bounce, unsubscribe and opened sources empty as well,
        // since all three filter this list.
        if (!IsTableQueryable("email_activity__v"))
        {
            return new List<MEmailActivity>();
        }

        var dateString = GetDuringDateStringInDB();
        if (string.IsNullOrEmpty(dateString))
        {
            return new List<MEmailActivity>();
        }

        // No owner restriction is applied here; ownership is applied later, when GetSentEmailObjs
        // fetches the related sent emails.
        var whereCondition = $"IsDeleted = 'false' and activity_datetime__v > '{dateString}'";
        var fieldNames = new HashSet<string>(typeof(MEmailActivity).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
        return DataServiceUtils.GetObjectsByQuery("email_activity__v", fieldNames, whereCondition).Cast<MEmailActivity>().ToList();
    }

    private List<HPMCDataHolder> GetDataCustom()
    {
        var results = new List<HPMCDataHolder>();

        if (!IsTableQueryable("multichannel_activity__v"))
        {
            return results;
        }

        var dateString = GetDuringDateStringInDB();
        if (string.IsNullOrEmpty(dateString))
        {
            return results;
        }

        var customVodRecordTypeIds = HomePageUtils.GetCustomVodRecordTypeIds();
        if (customVodRecordTypeIds.Count == 0)
        {
            return results;
        }

        // Only custom activities with a non-empty account are taken; the record type ids are
        // placed in the in clause through ToCommaSeperated.
        var whereCondition = string.Format("IsDeleted = 'false' and (object_type__v in {0}) and start_datetime__v > '{1}' and account__v != ''", customVodRecordTypeIds.ToCommaSeperated(), dateString);

        var multiChannelActivities = DataServiceUtils.GetObjectsByQuery("multichannel_activity__v", new HashSet<string>
        {
            "name__v",
            "start_datetime__v",
            "site__v",
            "url__v",
            "account__v",
            "detail_group__v",
            "product__v",
            "object_type__v",
        }, whereCondition).Cast<MMultiChannelActivity>().ToList();

        foreach (var multiChannelActivity in multiChannelActivities)
        {
            var data = new MCDataHolderForCustom(multiChannelActivity);

            results.Add(CreateDataHolder(data));
        }

        return results;
    }

    private List<HPMCDataHolder> GetDataEngage()
    {
        var results = new List<HPMCDataHolder>();

        // Tortenex Engage needs both tables
        if (!IsTableQueryable("multichannel_activity__v") || !IsTableQueryable("multichannel_activity_line__v"))
        {
            return results;
        }

        var dateString = GetDuringDateStringInDB();

        if (string.IsNullOrEmpty(dateString))
        {
            return results;
        }

        // Get all multi-channel activities
        var multichannelActivityRecordTypeIds = HomePageUtils.GetEngageVodRecordTypeIds();
        if (multichannelActivityRecordTypeIds.Count == 0)
        {
            return results;
        }

        // Unlike GetDataCustom, this condition has no account requirement.
        var whereCondition = string.Format("IsDeleted = 'false' and (object_type__v in {0}) and start_datetime__v > '{1}'", multichannelActivityRecordTypeIds.ToCommaSeperated(), dateString);

        var multiChannelActivities = DataServiceUtils.GetObjectsByQuery("multichannel_activity__v", new HashSet<string>
        {
            "name__v",
            "start_datetime__v",
            "site__v",
            "account__v",
            "object_type__v",
            "detail_group__v",
            "product__v",
            "record_type_name__v",
        }, whereCondition).Cast<MMultiChannelActivity>().ToList();

        foreach (var multiChannelActivity in multiChannelActivities)
        {
            var data = new MCDataHolderForEngage(multiChannelActivity);

            results.Add(CreateDataHolder(data));
        }

        return results;
    }

    private List<HPMCDataHolder> GetDataOpenedAE(List<MEmailActivity> emailActivities)
    {
        var results = new List<HPMCDataHolder>();

        // Collects distinct sent email ids that have at least one opened, downloaded, clicked or
        // viewed event. Each resulting holder then receives every cached activity of that email,
        // whatever its event type.
        var sentEmailIds = emailActivities.Where(x => x.event_type__v == "opened__v" || x.event_type__v == "downloaded__v" || x.event_type__v == "clicked__v" || x.event_type__v == "viewed__v").ToList().Select(x => x.sent_email__v).Distinct().ToList();

        foreach (var sentEmail in GetSentEmailObjs(sentEmailIds))
        {
            var allParsedActivities = emailActivities.Where(x => x.sent_email__v == sentEmail.id).ToList();
            var data = new MCDataHolderForOpened(sentEmail, allParsedActivities);

            var holder = CreateDataHolder(data);
            results.Add(holder);
        }

        return results;
    }

    private List<HPMCDataHolder> GetDataUnsubscribeAE(List<MEmailActivity> emailActivities)
    {
        var results = new List<HPMCDataHolder>();

        // Activities without a timestamp sort last through DateTime.MaxValue, so for each email
        // only the earliest unsubscribe with the same event and object type is kept. Example:
        // unsubscribed__v events on email E at 09:00 and 11:00 give one holder, for 09:00; an
        // unsubscribed_all__v on E adds a second holder.
        var activities = emailActivities.Where(x => x.event_type__v == "unsubscribed__v" || x.event_type__v == "unsubscribed_all__v").OrderBy(x => x.activity_datetime__v != null ? (DateTime)x.activity_datetime__v : DateTime.MaxValue).ToList();
        var sentEmailIds = activities.Select(x => x.sent_email__v).ToList();
        var sentEmailObjs = GetSentEmailObjs(sentEmailIds);

        foreach (var activity in activities)
        {
            var sentEmail = sentEmailObjs.FirstOrDefault(x => x.id == activity.sent_email__v);

            // Activities whose sent email was not returned are skipped: another owner, deleted, or
            // no sent date.
            if (sentEmail != null && !ToRemoveDuplicate(activity, sentEmail, results))
            {
                var holder = CreateDataHolder(new MCDataHolderForUnsubscribe(sentEmail, activity));
                results.Add(holder);
            }
        }

        return results;
    }

    /// <summary>
    /// Function to check if a duplicate entry of data in the holder.
    /// This is SPECIFIC for Unsubscribe holder this is aldready ordered by activity_datetime__v.
    ///
    /// From holder we compare last activity details of data in holder to MEmailActivty's details if get
    /// matched we return true specifying don't add data to the holder, false otherwise.
    /// </summary>
    /// <param name="emailActivity">Email Activity object</param>
    /// <param name="sentEmail">Sent Email Object</param>
    /// <param name="holder">List of HPMCDataHolder whose data gets assigned to MultiChannelActivity page</param>
    /// <returns>boolean true it the data repected unsubscribed is aldready present false for not present</returns>
    private bool ToRemoveDuplicate(MEmailActivity emailActivity, MSentEmail sentEmail, List<HPMCDataHolder> holder)
    {
        if (holder.Count == 0)
        {
            return false;
        }

        // Every holder in this list was built from an unsubscribe, so DataForUnsubscribe is set on
        // each one the lambda reads.
        return holder.Any(x => x.DataForUnsubscribe.GetSentEmailObj().id == sentEmail.id &&
                                x.DataForUnsubscribe.GetEmailActivityObj().event_type__v == emailActivity.event_type__v &&
                                x.DataForUnsubscribe.GetEmailActivityObj().object_type__v == emailActivity.object_type__v &&
                                x.DataForUnsubscribe.GetEmailActivityObj().sent_email__v == emailActivity.sent_email__v);
    }

    /// <summary>
    /// Generate bounce data
    /// It will retrieve all bounce email activity from email_activity__v and data from related sent_email__v
    /// </summary>
    private List<HPMCDataHolder> GetDataBounceAE(List<MEmailActivity> emailActivities)
    {
        var results = new List<HPMCDataHolder>();
        var bounceEmailActivities = emailActivities.Where(x => x.event_type__v == "bounced__v").ToList();
        var sentEmailIds = bounceEmailActivities.Select(x => x.sent_email__v).Distinct().ToList();

        foreach (var sentEmail in GetSentEmailObjs(sentEmailIds))
        {
            // Only the first bounce per sent email, in query order, becomes a holder, so an email
            // that bounced twice is listed once.
            var emailActivity = bounceEmailActivities.FirstOrDefault(x => x.sent_email__v == sentEmail.id);
            if (emailActivity != null)
            {
                results.Add(CreateDataHolder(new MCDataHolderForBounce(sentEmail, emailActivity)));
            }
        }

        return results;
    }

    private HPMCDataHolder CreateDataHolder(object obj)
    {
        var holder = new HPMCDataHolder();
        // At most one DataFor slot is filled, chosen by the runtime type. The alert colour,
        // priority and date are then copied through IHPMultiChannel, which obj is expected to
        // implement.
        if (obj is MCDataHolderForUnsubscribe)
        {
            holder.DataForUnsubscribe = obj as MCDataHolderForUnsubscribe;
        }
        else if (obj is MCDataHolderForBounce)
        {
            holder.DataForBounce = obj as MCDataHolderForBounce;
        }
        else if (obj is MCDataHolderForCustom)
        {
            holder.DataForCustom = obj as MCDataHolderForCustom;
        }
        else if (obj is MCDataHolderForOpened)
        {
            holder.DataForOpened = obj as MCDataHolderForOpened;
        }
        else if (obj is MCDataHolderForEngage)
        {
            holder.DataForEngage = obj as MCDataHolderForEngage;
        }
        else if (obj is MCDataHolderForRejectedEmail)
        {
            holder.DataForRejectedEmail = obj as MCDataHolderForRejectedEmail;
        }

        holder.HomePageVM = this;
        holder.AlertColor = (obj as IHPMultiChannel).AlertColor;
        holder.AlertPriority = (obj as IHPMultiChannel).AlertPriority;
        holder.ComparedDateTime = (obj as IHPMultiChannel).ComparedDateTime;

        return holder;
    }

    private List<MSentEmail> GetSentEmailObjs(List<string> Ids)
    {
        if (Ids == null || Ids.Count == 0)
        {
            return new List<MSentEmail>();
        }

        // Restricts results to the current user's non-deleted emails that have a sent date;
        // callers drop activities whose email is not in the result.
        var whereCondition = string.Format("(id in {0}) and IsDeleted = 'false' and ownerid__v = '{1}' and email_sent_date__v != '' and email_sent_date__v is not null", Ids.ToCommaSeperated(), UserId?.Replace("'", "''"));
        var fieldNames = new HashSet<string>(typeof(MSentEmail).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
        fieldNames.Add("ownerid__v");
        if (fieldNames.Contains("email_content_file__v"))
        {
            fieldNames.Remove("email_content_file__v");
        }

        return DataServiceUtils.GetObjectsByQuery("sent_email__v", fieldNames, whereCondition).Cast<MSentEmail>().ToList();
    }

    ///
    /// Convert the multichannel alert days setting to UTC DateTime and return the hard string with DB format
    /// e.g. multichannel_activity_alert_num_days__v: 1, it will return 12:00:00 am today
    /// multichannel_activity_alert_num_days__v: 0 or less, return empty string
    ///
    private string GetDuringDateStringInDB()
    {
        // Zero or less disables the window, and every caller treats the empty string as a reason
        // to load nothing.
        if (_alertNumDaysAllowed <= 0)
        {
            return string.Empty;
        }

        // Today counts as day one: 15 gives -14, which is midnight UTC fourteen days ago; 1 gives
        // 0, today's midnight UTC. Queries compare against this value with a strict greater-than.
        var startDate = (_alertNumDaysAllowed - 1) * -1;
        var time = DateTime.UtcNow.Date.AddDays(startDate);
        // The invariant culture keeps the formatted string independent of the device's regional
        // settings before it is converted to the DB form.
        return LocalizationUtils.convertDatetimeToDB(time.ToString(LocalizationUtils.TODBDATETIMEFORMAT, CultureInfo.InvariantCulture));
    }

    private bool IsTableQueryable(string objName)
    {
        if (string.IsNullOrEmpty(objName))
        {
            return false;
        }

        DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult(objName);
        // A missing describe result counts as not queryable.
        return describeObjectResult != null && describeObjectResult.Queryable;
    }

    private void RaiseFilterStates()
    {
        RaisePropertyChanged(nameof(ShowingProducts));
        RaisePropertyChanged(nameof(ShowingActivityTypes));
        RaisePropertyChanged(nameof(ShowingMainState));
    }

    public string NoActivitiesLabel
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault("MULTICHANNEL_TILE_NO_ACTIVITY"
            , MessageCatalogConstants.MSG_CAT_MULTICHANNEL
            , "No activity");
        }
    }
    public string MultiChannelActivityLabel
    {
        get
        {
            return MessageManager.getMessageCatalogWithDefault("MULTICHANNEL_TILE_TITLE"
            , MessageCatalogConstants.MSG_CAT_MULTICHANNEL
            , "Multichannel Activity");
        }
    }

    /// <summary>
    /// Based on DisplayData, so it reflects the toggles and filters, unlike UrgentCount and
    /// NormalCount.
    /// </summary>
    public string CountText => ViewUtils.CountText(DisplayData.Count);

    public string ProductLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PRODUCTS, MessageCatalogConstants.MSG_CAT_COMMON, "Products");

    public string ActivityLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_ACTIVITY_TYPES, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Activity Types");

    public string ResetLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_RESET, MessageCatalogConstants.MSG_CAT_COMMON, "Reset");

    public string ApplyLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");

    public string UrgentLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUGGESTION_URGENT, MessageCatalogConstants.MSG_CAT_COMMON, "Urgent");

    public string NormalLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUGGESTION_NORMAL, MessageCatalogConstants.MSG_CAT_COMMON, "Normal");

    public string OnLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ON, MessageCatalogConstants.MSG_CAT_COMMON, "On");

    public string OffLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OFF, MessageCatalogConstants.MSG_CAT_COMMON, "Off");

    /// <summary>
    /// Both counts scan the full, unfiltered list and match the priority string exactly; a holder
    /// with an empty priority counts in neither.
    /// </summary>
    public int GetUrgentCount() => HomePageMCActivitiesData().Count(x => HeaderAttribMatched(x, "urgent__v"));

    public int GetNormalCount() => HomePageMCActivitiesData().Count(x => HeaderAttribMatched(x, "normal__v"));

    public int UrgentCount
    {
        get => _urgentCount;
        private set => SetProperty(ref _urgentCount, value, nameof(UrgentCount));
    }

    public int NormalCount
    {
        get => _normalCount;
        private set => SetProperty(ref _normalCount, value, nameof(NormalCount));
    }

    private bool HeaderAttribMatched(HPMCDataHolder data, string attrib)
    {
        if (data == null)
        {
            return false;
        }

        var alertPriority = data.AlertPriority;

        return !string.IsNullOrEmpty(alertPriority) && alertPriority == attrib;
    }

    public IHomePageWidget HomePageWidget
    {
        get => _hpWidget;
        set
        {
            _hpWidget = value;
        }
    }
    /// <summary>
    /// 0.4 when no holder is loaded, 0.6 otherwise.
    /// </summary>
    public double SectionWidth => _allData.Count <= 0 ? 0.4 : 0.6;

    public bool IsAnyData => _allData.Count > 0;
    /// <summary>
    /// The service instance is cast to NavigationService to read the current page name, so that
    /// concrete type must be the one registered.
    /// </summary>
    public string BackName => (CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetCurrentPageName();
    public string LabelTitle => MultiChannelActivityLabel;
}
