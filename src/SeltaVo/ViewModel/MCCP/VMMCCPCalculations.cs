/*
 * Builds the data behind a multichannel cycle plan status screen: one list of channel attainment
 * rows, grouped lists of product attainment rows, and an "All" summary row for each side.
 * VMMCCPStatusScrollViewColumns receives a cycle plan and an activity type, queries the plan's
 * mc_cycle_plan_summary__v records once, and splits them by object type into channel and product
 * summaries. Each list is wrapped in a VMMCCPStatusListViewWithHeader for binding. A row's status
 * is read from the stored status field when the metadata provider returns that field's definition;
 * otherwise RepoMCCP calculates it locally. StatusRow holds one row's values, two converters turn
 * a status string into MCCP_Status and a bool into a button style, and tapping a row hyperlink
 * forwards that row through MCCPStatusToTargetsMessage.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using System.Data;
using System.Linq;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Common;
using SeltaVo.Exceptions;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls.MCCP;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using MCCP_Status = SeltaVo.View.Controls.MCCP.MCCP_Status;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MCCP
{
    /// <summary>
    /// Holds one bindable list of StatusRow plus an optional header, and every setter raises
    /// PropertyChanged so a bound view refreshes when a value is replaced.
    /// </summary>
    public class VMMCCPStatusListViewWithHeader : TortenexObservableObject
    {
        private MMCCycle _mcCycle;
        public MMCCycle MCCycle
        {
            get { return _mcCycle; }
            set
            {
                _mcCycle = value;
                RaisePropertyChanged("MCCycle");
            }
        }

        private MMCCyclePlan _cyclePlan;
        public MMCCyclePlan CyclePlan
        {
            get { return _cyclePlan; }
            set
            {
                _cyclePlan = value;
                RaisePropertyChanged("CyclePlan");
            }
        }

        private List<StatusRow> _listViewDataSource = new List<StatusRow>();
        public List<StatusRow> ListViewDataSource
        {
            get { return _listViewDataSource; }
            set
            {
                _listViewDataSource = value;
                RaisePropertyChanged("ListViewDataSource");
            }
        }

        private Visibility _showHeader = Visibility.Collapsed;
        public Visibility ShowHeader
        {
            get { return _showHeader; }
            set
            {
                _showHeader = value;
                RaisePropertyChanged("ShowHeader");
            }
        }
        
        private string _headerTitle;
        public string HeaderTitle
        {
            get { return _headerTitle; }
            set
            {
                _headerTitle = value;
                RaisePropertyChanged("HeaderTitle");
            }
        }

        private RelayCommand<StatusRow> _hyperLinkTappedCommand;
        public RelayCommand<StatusRow> HyperLinkTappedCommand
        {
            get
            {
                // Creates the command on the first read and returns the same instance on later
                // reads.
                return _hyperLinkTappedCommand ??
                    (_hyperLinkTappedCommand = new RelayCommand<StatusRow>((obj) => OnHyperLinkTappedCommand(obj)));
            }
        }

        private void OnHyperLinkTappedCommand(StatusRow obj)
        {
            // The tapped row is only passed on as a message; this view model keeps no state about
            // the tap.
            MCCPStatusToTargetsMessage.Send(obj);
        }
        public VMMCCPStatusListViewWithHeader()
        {

        }

        /// <summary>
        /// Every list built in this file comes through here, so cyclePlan must not be null because
        /// its References are read directly. MCCycle stays null when the "cycle__vr" reference is
        /// absent. The bool showHeader becomes Visible or Collapsed for direct binding.
        /// </summary>
        public VMMCCPStatusListViewWithHeader(MMCCyclePlan cyclePlan, List<StatusRow> lv, bool showHeader = false, string headerTitle = "")
        {
            CyclePlan = cyclePlan;
            if (cyclePlan.References.ContainsKey("cycle__vr"))
            {
                // The as cast leaves MCCycle null if the reference holds some other type.
                MCCycle = cyclePlan.References["cycle__vr"] as MMCCycle;
            }
            ListViewDataSource = lv;
            ShowHeader = showHeader ? Visibility.Visible : Visibility.Collapsed;
            HeaderTitle = headerTitle;
        }
    }

    /// <summary>
    /// Maps summary status strings to MCCP_Status values for display. ConvertBack returns null, so
    /// the conversion only works one way.
    /// </summary>
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var status = value as string;
            var enumStatus = MCCP_Status.None;
            // Any other string, a null value, or a non-string value (which the as cast turns into
            // null) falls through and gives MCCP_Status.None.
            switch(status)
            {
                case "over_reached__v":
                    enumStatus = MCCP_Status.OverReached;
                    break;
                case "under_reached__v":
                    enumStatus = MCCP_Status.UnderReached;
                    break;
                case "on_schedule__v":
                    enumStatus = MCCP_Status.OnSchedule;
                    break;
                default:
                    break;
            }
            return enumStatus;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
    
    public class HyperlinkButtonStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The value is unboxed to bool, so a null or non-bool binding value throws here. False
            // picks the text-like button style and true picks the hyperlink style.
            if (!(bool)value)
            {
                return Application.Current.Resources["HyperlinkToTextConverterButtonStyle"] as Style;
            }
            else
            {
                return Application.Current.Resources["HyperlinkButtonStyle2"] as Style;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }

    /// <summary>
    /// Loads and arranges the channel and product status lists for one cycle plan. The constructor
    /// that takes a plan fills every list before it returns, and the parameterless constructor
    /// leaves all lists null.
    /// </summary>
    public class VMMCCPStatusScrollViewColumns : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once per instance when the instance is created. The static property below
        /// resolves the provider again on every access.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public MMCCyclePlan MCCCyclePlan { get; set; }
        private MCCPActivityType ActivityType { get; set; }

        public VMMCCPStatusListViewWithHeader VMChannelAll { get; set; }
        public VMMCCPStatusListViewWithHeader VMChannelListView { get; set; }


        public VMMCCPStatusListViewWithHeader VMProductAll { get; set; }
        public List<VMMCCPStatusListViewWithHeader> VMProductListView { get; set; }

        /// <summary>
        /// Null until the first read. The first read stores whether the metadata provider returned
        /// a definition for the plan's channel interaction status field. The field is static, so
        /// all instances share the answer and it is never checked again.
        /// </summary>
        private static bool? _hasFLSMCCPChannelInteractionStatus;
        public static bool HasFLSMCCPChannelInteractionStatus
        {
            get
            {
                if (_hasFLSMCCPChannelInteractionStatus.HasValue)
                    return _hasFLSMCCPChannelInteractionStatus.Value;
                
                if (MetadataProvider.GetFieldDefn("mc_cycle_plan__v", "channel_interaction_status__v", true) == null)
                    _hasFLSMCCPChannelInteractionStatus = false;
                else
                    _hasFLSMCCPChannelInteractionStatus = true;
                return _hasFLSMCCPChannelInteractionStatus.Value;
            }
        }
        /// <summary>
        /// Same cached lookup as above, for the plan's product interaction status field.
        /// </summary>
        private static bool? _hasFLSMCCPProductInteractionStatus;
        public static bool HasFLSMCCPProductInteractionStatus
        {
            get
            {
                if (_hasFLSMCCPProductInteractionStatus.HasValue)
                    return _hasFLSMCCPProductInteractionStatus.Value;
                
                if (MetadataProvider.GetFieldDefn("mc_cycle_plan__v", "product_interaction_status__v", true) == null)
                    _hasFLSMCCPProductInteractionStatus = false;
                else
                    _hasFLSMCCPProductInteractionStatus = true;
                return _hasFLSMCCPProductInteractionStatus.Value;
            }
        }
        /// <summary>
        /// Same cached lookup, for the plan's team channel status field.
        /// </summary>
        private static bool? _hasFLSMCCPTeamChannelStatus;
        public static bool HasFLSMCCPTeamChannelStatus
        {
            get
            {
                if (_hasFLSMCCPTeamChannelStatus.HasValue)
                    return _hasFLSMCCPTeamChannelStatus.Value;
                
                if (MetadataProvider.GetFieldDefn("mc_cycle_plan__v", "team_channel_status__v", true) == null)
                    _hasFLSMCCPTeamChannelStatus = false;
                else
                    _hasFLSMCCPTeamChannelStatus = true;
                return _hasFLSMCCPTeamChannelStatus.Value;
            }
        }
        /// <summary>
        /// Same cached lookup, for the plan's team product status field.
        /// </summary>
        private static bool? _hasFLSMCCPTeamProductStatus;
        public static bool HasFLSMCCPTeamProductStatus
        {
            get
            {
                if (_hasFLSMCCPTeamProductStatus.HasValue)
                    return _hasFLSMCCPTeamProductStatus.Value;
                
                if (MetadataProvider.GetFieldDefn("mc_cycle_plan__v", "team_product_status__v", true) == null)
                    _hasFLSMCCPTeamProductStatus = false;
                else
                    _hasFLSMCCPTeamProductStatus = true;
                return _hasFLSMCCPTeamProductStatus.Value;
            }
        }
        
        /// <summary>
        /// Same cached lookup, for the status field on the summary object. It decides whether
        /// channel and product rows use the stored status or a locally calculated one under
        /// Interactions.
        /// </summary>
        private static bool? _hasFLSStatus;
        public static bool HasFLSStatus
        {
            get
            {
                if (_hasFLSStatus.HasValue)
                    return _hasFLSStatus.Value;
                
                if (MetadataProvider.GetFieldDefn("mc_cycle_plan_summary__v", "mc_cycle_plan_summary_status__v", true) == null)
                    _hasFLSStatus = false;
                else
                    _hasFLSStatus = true;
                return _hasFLSStatus.Value;
            }
        }
        /// <summary>
        /// Same cached lookup, for the team status field on the summary object. It is used under
        /// TeamActivity.
        /// </summary>
        private static bool? _hasFLSTeamStatus;
        public static bool HasFLSTeamStatus
        {
            get
            {
                if (_hasFLSTeamStatus.HasValue)
                    return _hasFLSTeamStatus.Value;

                if (MetadataProvider.GetFieldDefn("mc_cycle_plan_summary__v", "team_status__v", true) == null)
                    _hasFLSTeamStatus = false;
                else
                    _hasFLSTeamStatus = true;
                return _hasFLSTeamStatus.Value;
            }
        }

        private bool _showProductColumn = true;
        public bool ShowProductColumn
        {
            get { return _showProductColumn; }
            set
            {
                // Both width properties are computed from this flag, so their change notifications
                // are raised here to make the grid re-read them.
                _showProductColumn = value;
                RaisePropertyChanged("ShowProductColumn");
                RaisePropertyChanged("ProductColumnWidth");
                RaisePropertyChanged("CenterBorderWidth");
            }
        }
        
        private GridLength _productColumnWidth = new GridLength(.5, GridUnitType.Star);
        public GridLength ProductColumnWidth
        {
            get
            {
                // Half of a star share when products are shown, and zero pixels when they are
                // hidden, so the product column takes no space.
                if (ShowProductColumn)
                {
                    return new GridLength(.5, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(0);
                }

            }
        }
        
        private GridLength _centerBorderWidth = new GridLength(0, GridUnitType.Auto);
        public GridLength CenterBorderWidth
        {
            get
            {
                // Auto-sized when products are shown, and zero pixels when they are hidden, so the
                // divider disappears together with the product column.
                if (ShowProductColumn)
                {
                    return new GridLength(0, GridUnitType.Auto);
                }
                else
                {
                    return new GridLength(0);
                }

            }
        }

        public VMMCCPStatusScrollViewColumns()
        {

        }

        /// <summary>
        /// MCCCyclePlan and ActivityType must be set before InitalizeData runs, because the query
        /// and every row depend on them. The data loads synchronously inside the constructor.
        /// </summary>
        public VMMCCPStatusScrollViewColumns(MMCCyclePlan mCyclePlan, MCCPActivityType activityType)
        {
            MCCCyclePlan = mCyclePlan;
            ActivityType = activityType;
            InitalizeData();
        }

        /* This function retrieves the summarydata from the DB and initeializes the viewmodel with it
         * Results of stored as ViewModel to indicate whether or not the column should be visible and what the header name should be
        */
        private void InitalizeData()
        {
            var repo = DataServiceFactory.GetInstance();
            repo.ObjectName = "mc_cycle_plan_summary__v";
            repo.SelectFields = MetadataProvider.GetQueryFields("mc_cycle_plan_summary__v");
            // Single quotes in the id are doubled so the literal stays closed; for example, an id
            // of a'b becomes 'a''b'. A null id gives an empty literal, because the ?. yields null
            // and the concatenation treats it as empty.
            repo.WhereClause = "cycle_plan__v ='" + MCCCyclePlan.id?.Replace("'", "''") + "'";
            repo.Execute(true);

            var allData = repo.GetSObjects();
            // When the query returns null, no list view model is created, so all four VM
            // properties stay null and ShowProductColumn keeps its default of true.
            if (allData != null)
            {
                // Channel and product data come from the same fetched list, each filtered by its
                // own object type id.
                GetChannelColumnData(allData);
                GetProductColumnData(allData);
            }
        }

        /* This function gets the channel column data. 
         * It then sorts the data by it's attainment in ascending order and displays them in rows 
         * If the score is null they are sorted by summaryfor name
         * */
        private void GetChannelColumnData(IList<SObject> allData)
        {
            // If no object type id is found, an empty string is used, so only summaries whose
            // object_type__v is an empty string would match.
            var channelRTId = _metadataProvider.GetObjectTypeIdByApi("channel__v", "mc_cycle_plan_summary__v") ?? string.Empty;

            // Where is deferred, so Count() and the later sort each enumerate allData again.
            var channelSummaries = allData.Where(x => x.object_type__v == channelRTId);
            if (channelSummaries == null || channelSummaries.Count() == 0)
                return;

            var listViewData = new List<StatusRow>();
            var noGoalsData = new List<StatusRow>();

            IEnumerable<SObject> sortedData = new List<SObject>();

            // OrderBy on a nullable decimal puts null attainments before any value, and ThenBy
            // breaks ties by label. For any activity type other than the two handled here,
            // sortedData stays empty and only the All row is built.
            if (ActivityType == MCCPActivityType.Interactions)
            {
                sortedData = channelSummaries.OrderBy(x => ((MMCCyclePlanSummary)x).attainment__v).ThenBy(x => ((MMCCyclePlanSummary)x).summary_for__v);
            }
            else if (ActivityType == MCCPActivityType.TeamActivity)
            {
                sortedData = channelSummaries.OrderBy(x => ((MMCCyclePlanSummary)x).team_attainment__v).ThenBy(x => ((MMCCyclePlanSummary)x).summary_for__v);
            }
            
            // Rows with a score are kept in ascending attainment order. Rows without a score are
            // set aside and appended afterwards, sorted by label. For example, scores 80, null, 40
            // come out as 40, 80, then the null row.
            foreach (var summary in sortedData)
            {
                var currSummary = (MMCCyclePlanSummary)summary;
                var statusRow = new StatusRow { IsChannel = true };
                statusRow.Label = currSummary.summary_for__v;

                if (ActivityType == MCCPActivityType.Interactions)
                {
                    // Score stays null when attainment is missing, which makes the row's NoGoals
                    // true.
                    if (currSummary.attainment__v.HasValue)
                        statusRow.Score = currSummary.attainment__v.Value;
                    //To determine status we use the FLS of the summary object if we have access to it
                    //Otherwise we caluclate the value ourselves
                    if (HasFLSStatus)
                        statusRow.Status = currSummary.mc_cycle_plan_summary_status__v;
                    else
                        statusRow.Status = RepoMCCP.GetLocalCalculatedSummaryStatus(MCCCyclePlan.id, currSummary, ActivityType);
                    // If the actual value is null for the channel we know there was no goal
                    if (!currSummary.attainment__v.HasValue)
                    {
                        // Status is assigned before this point, so no-goal rows still show a
                        // status.
                        noGoalsData.Add(statusRow);
                        continue;
                    }
                }
                else if (ActivityType == MCCPActivityType.TeamActivity)
                {
                    // Assigned directly; a null team attainment stays null and sends the row to
                    // the no-goals list below.
                    statusRow.Score = currSummary.team_attainment__v;
                    //To determine status we use the FLS of the summary object if we have access to it
                    //Otherwise we caluclate the value ourselves
                    if (HasFLSTeamStatus)
                        statusRow.Status = currSummary.team_status__v;
                    else
                        statusRow.Status = RepoMCCP.GetLocalCalculatedSummaryStatus(MCCCyclePlan.id, currSummary, ActivityType);
                    if (!currSummary.team_attainment__v.HasValue)
                    {
                        noGoalsData.Add(statusRow);
                        continue;
                    }
                }

                listViewData.Add(statusRow);
            }
            foreach (var statusRow in noGoalsData.OrderBy(x => x.Label))
            {
                // Inserting at Count appends, so no-goal rows always follow the scored rows.
                listViewData.Insert(listViewData.Count, statusRow);
            }

            // The channel list is built without a header.
            VMChannelListView = new VMMCCPStatusListViewWithHeader(MCCCyclePlan, listViewData);

            //set up all rows
            var listViewDataAll = new List<StatusRow>();
            // The All row summarises the whole plan. Its hyperlink is disabled, and its score
            // comes from the plan's own attainment field rather than from any summary.
            var statusRowAll = new StatusRow();
            statusRowAll.EnableHyperlink = false;
            statusRowAll.Label = MessageManager.getMessageCatalogWithDefault("MCCP_ALL_CHANNELS", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "All");
            if (ActivityType == MCCPActivityType.Interactions)
            {
                statusRowAll.Score = MCCCyclePlan.channel_interaction_attainment__v;
                if (HasFLSMCCPChannelInteractionStatus)
                    statusRowAll.Status = MCCCyclePlan.channel_interaction_status__v;
                else
                {
                    // Fallback used when the plan-level channel interaction status field is not
                    // available.
                    statusRowAll.Status = RepoMCCP.GetLocalCalculatedMCCyclePlanStatus(MCCCyclePlan, ActivityType);
                }
            }
            else if (ActivityType == MCCPActivityType.TeamActivity)
            {
                statusRowAll.Score = MCCCyclePlan.team_channel_attainment__v;
                if (HasFLSMCCPTeamChannelStatus)
                    statusRowAll.Status = MCCCyclePlan.team_channel_status__v;
                else
                {
                    // Same fallback, for the team channel status field.
                    statusRowAll.Status = RepoMCCP.GetLocalCalculatedMCCyclePlanStatus(MCCCyclePlan, ActivityType);
                }
            }
            listViewDataAll.Add(statusRowAll);
            VMChannelAll = new VMMCCPStatusListViewWithHeader(MCCCyclePlan, listViewDataAll);
        }

        /* This function gets the product column data. It get's a list of all the mc_cycle_plan_summary records for the mc_cycle_plan
         * If it finds no records for product__v it will set ShowProduct to false and won't display any data
         * If there are records for product__v it sorts them by their detail_group__v and their attainment scores.
         * Any with no associated detail_group__v are put in a group named "Common".
         * If there are multiple detail groups in the MC Cycle Plan a group header will be displayed above the attainement rows for the detail group with the products for that detail group.
         * Each group of products are sorted by attainment in ascending order and groups are sorted by their lowest attainment score in ascending order.
        */
        private void GetProductColumnData(IList<SObject> allData)
        {
            // As with channels, an unknown object type id becomes an empty string.
            var productRTId = _metadataProvider.GetObjectTypeIdByApi("product__v", "mc_cycle_plan_summary__v") ?? string.Empty;

            var productSummaries = allData.Where(x => x.object_type__v == productRTId);
            if (productSummaries == null || productSummaries.Count() == 0)
            {
                // Hiding the column also collapses its width through the ShowProductColumn setter.
                // VMProductListView and VMProductAll stay null on this path.
                ShowProductColumn = false;
                return;
            }
            else
                ShowProductColumn = true;
            
            //Sort detail group summaries first
            var detailGroupIds = productSummaries.Select(x => ((MMCCyclePlanSummary)x).detail_group__v).Distinct().ToList();
            // Only empty strings are removed. The count that remains decides below whether
            // ungrouped rows go to the Common group.
            detailGroupIds.RemoveAll(x => x == string.Empty);

            // Maps detail group id to its product record. An id missing from the result leaves its
            // group without a header later on.
            var detailGroups = getDetailGroups(detailGroupIds);

            var detailGroupListViewData = new Dictionary<string, List<StatusRow>>();

            //"Common" detail group, shown at the top
            var commonDetailGroupListView = new List<StatusRow>();
            
            // Rows are fed in label order, but each group is re-sorted by score before display.
            foreach (var summary in productSummaries.OrderBy(x => ((MMCCyclePlanSummary)x).summary_for__v))
            {
                var currSummary = (MMCCyclePlanSummary)summary;
                var statusRow = new StatusRow { IsChannel = false };
                statusRow.Label = currSummary.summary_for__v;
                // ProductId is what FormattedLabel checks to decide on the "Any Product" prefix.
                statusRow.ProductId = currSummary.product__v;

                if (ActivityType == MCCPActivityType.Interactions)
                {
                    // Score is left null when attainment is missing, which marks the row as
                    // NoGoals for the sorts below.
                    if (currSummary.attainment__v.HasValue)
                        statusRow.Score = currSummary.attainment__v;
                    //To determine status we use the FLS of the summary object if we have access to it
                    //Otherwise we caluclate the value ourselves
                    if (HasFLSStatus)
                        statusRow.Status = currSummary.mc_cycle_plan_summary_status__v;
                    else
                        statusRow.Status = RepoMCCP.GetLocalCalculatedSummaryStatus(MCCCyclePlan.id, currSummary, ActivityType);
                }
                else if (ActivityType == MCCPActivityType.TeamActivity)
                {
                    statusRow.Score = currSummary.team_attainment__v;
                    //To determine status we use the FLS of the summary object if we have access to it
                    //Otherwise we caluclate the value ourselves
                    if (HasFLSTeamStatus)
                        statusRow.Status = currSummary.team_status__v;
                    else
                        statusRow.Status = RepoMCCP.GetLocalCalculatedSummaryStatus(MCCCyclePlan.id, currSummary, ActivityType);
                }

                // A row joins a keyed group when it names a detail group. When no summary names
                // any group, every row also goes into the dictionary under its own detail_group__v
                // key instead of into Common, so those rows show without the Common header.
                if (!string.IsNullOrEmpty(currSummary.detail_group__v) || detailGroupIds.Count == 0)
                {
                    statusRow.GroupId = currSummary.detail_group__v;
                    if (detailGroupListViewData.ContainsKey(currSummary.detail_group__v))
                    {
                        detailGroupListViewData[currSummary.detail_group__v].Add(statusRow);
                    }
                    else
                    {
                        detailGroupListViewData.Add(currSummary.detail_group__v, new List<StatusRow>() { statusRow });
                    }
                }
                else
                {
                    commonDetailGroupListView.Add(statusRow);
                }
            }

            var listViewSources = new List<VMMCCPStatusListViewWithHeader>();
            // Groups in which every row has no goals sort last. The others are ordered by their
            // lowest score, and a group holding any null score gets a null key, which sorts before
            // any number. For example, A {30, 70}, B {50, null} and C {null, null} come out as B,
            // A, C. Every list starts with one row, so Any() is always true here.
            foreach (var group in detailGroupListViewData.OrderBy(x=>x.Value.All(y=>y.NoGoals)).ThenBy(x => x.Value.Any() ? x.Value.Any(row => row.Score == null) ? null : x.Value.Min(row => row.Score) : null ).ToList())
            {
                // Within a group, scored rows come first in ascending score, no-goal rows come
                // last, and ties are broken by label. For example, {Y:null, X:20, Z:20} becomes X,
                // Z, Y.
                var sorted = group.Value.OrderBy(x => x.NoGoals).ThenBy(x => x.Score).ThenBy(x => x.Label).ToList();
                MProduct productGroup = null;
                // A header with the group's name__v is shown only when the id was returned as a
                // detail group product; otherwise the list is shown without a header.
                if (detailGroups.TryGetValue(group.Key, out productGroup))
                {
                    var viewSource = new VMMCCPStatusListViewWithHeader(MCCCyclePlan, sorted, true, productGroup.name__v);
                    listViewSources.Add(viewSource);
                }
                else
                {
                    var viewSource = new VMMCCPStatusListViewWithHeader(MCCCyclePlan, sorted, false, String.Empty);
                    listViewSources.Add(viewSource);
                }
            }

            if (commonDetailGroupListView.Count > 0)
            {
                // Uses the same row ordering as the keyed groups.
                var sorted = commonDetailGroupListView.OrderBy(x => x.NoGoals).ThenBy(x => x.Score).ThenBy(x=>x.Label).ToList();
                var viewSource = new VMMCCPStatusListViewWithHeader(MCCCyclePlan, sorted, true, MessageManager.getMessageCatalogWithDefault("COMMON", MessageCatalogConstants.MSG_CAT_COMMON, "Common"));
                // Inserted at index 0, so the Common group is always listed first, whatever its
                // scores.
                listViewSources.Insert(0, viewSource);
            }
            
            VMProductListView = listViewSources;

            
            //set up all rows
            var listViewDataAll = new List<StatusRow>();
            var statusRowAll = new StatusRow();
            statusRowAll.EnableHyperlink = false;
            // Product-side All row, built the same way as the channel one.
            statusRowAll.Label = MessageManager.getMessageCatalogWithDefault("MCCP_ALL_PRODUCTS", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "All");

            if (ActivityType == MCCPActivityType.Interactions)
            {
                statusRowAll.Score = MCCCyclePlan.product_interaction_attainment__v;
                if (HasFLSMCCPProductInteractionStatus)
                    statusRowAll.Status = MCCCyclePlan.product_interaction_status__v;
                else
                {
                    // Passes true as the extra argument, unlike the channel-side calls.
                    statusRowAll.Status = RepoMCCP.GetLocalCalculatedMCCyclePlanStatus(MCCCyclePlan, ActivityType, true);
                }
            }
            else if (ActivityType == MCCPActivityType.TeamActivity)
            {
                statusRowAll.Score = MCCCyclePlan.team_product_attainment__v;
                if (HasFLSMCCPTeamProductStatus)
                    statusRowAll.Status = MCCCyclePlan.team_product_status__v;
                else
                {
                    // Same fallback for team activity, again passing true.
                    statusRowAll.Status = RepoMCCP.GetLocalCalculatedMCCyclePlanStatus(MCCCyclePlan, ActivityType, true);
                }
            }            
            listViewDataAll.Add(statusRowAll);
            VMProductAll = new VMMCCPStatusListViewWithHeader(MCCCyclePlan, listViewDataAll);
        }

        /// <summary>
        /// Fetches id and name__v for the given ids, keeping only products whose product_type__v is
        /// detail_group__v.
        /// </summary>
        private Dictionary<string, MProduct> getDetailGroups(List<string> detailGroupIds)
        {
            var repo = DataServiceFactory.GetInstance();
            repo.ObjectName = "product__v";
            repo.SelectFields = new HashSet<string>() { "id", "name__v"};
            repo.WhereClause = $"id in {detailGroupIds.ToCommaSeperated()} AND product_type__v ='detail_group__v'";

            repo.Execute(true);

            var detailGroups = new Dictionary<string, MProduct>();
            
                // The foreach casts each returned object to MProduct, so an object of another type
                // would throw InvalidCastException.
                foreach (MProduct product in repo.GetSObjects())
                {
                    // Dictionary.Add throws if the same id is returned twice.
                    detailGroups.Add(product.id, product);
                }
            return detailGroups;
        }
        
    }

    //Represents a row in one of our lists to display
    public class StatusRow
    {
        /// <summary>
        /// Looked up in the message catalog on first use and then cached in a static field shared
        /// by all rows.
        /// </summary>
        private static string _anyProductMessage;
        private static string AnyProductMessage
        {
            get => _anyProductMessage ?? (_anyProductMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MULTICHANNEL_ANY_PRODUCT, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Any Product"));
        }

        public string Label { get; set; }
        public string Status { get; set; }
        public string GroupId { get; set; }
        public string ProductId { get; set; }
        public bool IsChannel { get; set; }
        public decimal? Score { get; set; }

        // Product rows in a group without a product of their own are formatted as "Any Product | Label"
        public string FormattedLabel
        {
            get
            {
                // Only product rows that have a GroupId but no ProductId get the prefix. For
                // example, GroupId "G1", ProductId null and Label "Visits" give "Any Product |
                // Visits" with the default text. Channel rows always show Label unchanged.
                if (!IsChannel && !String.IsNullOrEmpty(GroupId) && string.IsNullOrEmpty(ProductId ))
                {
                    return AnyProductMessage + " | " + Label;
                }
                else
                {
                    return Label;
                }
            }
        }

        public bool NoGoals
        {
            get
            {
                // True when no score was set. The product sorts use it to push rows without goals
                // to the end.
                return Score == null;
            }
        }

        /// <summary>
        /// Defaults to true, and in this file only the All rows turn it off. StatusRow raises no
        /// change notifications, so changing this after binding does not update a bound view.
        /// </summary>
        private bool _EnableHyperlink = true;
        public bool EnableHyperlink
        {
            get { return _EnableHyperlink; }
            set
            {
                _EnableHyperlink = value;
            }
        }
    }
}
