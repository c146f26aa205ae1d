/*
 * Holds the data shapes used by the multichannel cycle plan targets view, along with two view
 * models. MCCPTargetFilterItem, MCCPGroupedColumn and MCCPTargetTabState describe filters,
 * groupable columns and a saved snapshot of the tab's scroll, picklist, filter, sort and selection
 * state. VMMCCyclePlan takes its plan from the base model in InitInstance. It builds header
 * strings lazily from that plan. It also extends the data query: every declared plan property, the
 * parent cycle header, Team_ copies of some target metric fields, and, when supported, child
 * account data. VMMCCyclePlanChannel wraps one channel and its products for display. Visibility,
 * labels and values for each channel field are resolved through field metadata on
 * mc_cycle_plan_channel__v.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Common.Logging;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.Query;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.LoggingServiceEvents;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using SeltaVoBase.Utilitys;
using static SeltaVo.ViewModel.MCCP.VMMCCPTargets;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service.MessageServices;
using SeltaVo.View.Controls.MCCP;
using SeltaVo.View.Converter;
using SeltaVo.Common.Utils;
using Tortenex.CrmDesktop.Common.Utils;
using SeltaVo.Model.MCCPDraftPlan;
using SeltaVo.Service.Core;
using VqlAnalyzerAPI;
using SeltaVo.ViewModel.MCCPDraftPlan;
using Tortenex.CrmDesktop.Views.ChildAccount;
using System.Reflection;
using SeltaVo.Localization;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.MCCP
{
    /// <summary>
    /// One active filter on the targets list: either text, channel or product selection, or a field
    /// comparison against a typed value.
    /// </summary>
    public class MCCPTargetFilterItem
    {
        public MCCPTargetFilterType FilterType { get; set; }
        public string FilterText { get; set; }
        public string ChannelId { get; set; }
        public string ProductId { get; set; }
        public string ProductGroupId { get; set; }

        public string FieldName { get; set; }
        public MCCPExpressionType ComparisonOperator { get; set; }
        public object ComparisonValue { get; set; }
        public Type ComparisonValueType { get; set; }
        /// <summary>
        /// True only for a non-empty FieldName with the "MCCPProducts." prefix. For example,
        /// "MCCPProducts.goal" gives true, while "name__v", an empty string and null give false.
        /// </summary>
        public bool IsProductFilter => !string.IsNullOrEmpty(FieldName) && FieldName.StartsWith("MCCPProducts.");
        public int ChannelsRelatedCount { get; set; }
        public int ProductIndex { get; set; }
        public bool IsProductMetricsPullinField { get; set; } // specific for identify product metrics coming to pullin fields
    }

    /// <summary>
    /// A column that can be grouped. IsTempSelected is kept apart from IsSelected so a pending
    /// choice can differ from the applied one.
    /// </summary>
    public class MCCPGroupedColumn : TortenexObservableObject
    {
        public string ColumnName { get; set; }
        public string ColumnDisplayName { get; set; }
        public string FieldName { get; set; }
        public string GroupHeaderDisplayName { get; set; }
        private bool _isSelected;
        private bool _isTempSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises PropertyChanged on every set, even when the value does not change.
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        public bool IsTempSelected
        {
            get { return _isTempSelected; }
            set
            {
                _isTempSelected = value;
                RaisePropertyChanged(nameof(IsTempSelected));
            }
        }
        public bool IsProductMetricsPullinField { get; set; } // specific for identify product metrics coming to pullin fields
        public int GroupProductIndex { get; set; }
    }

    public class MCCPTargetPullinField
    {
        public string zvodName { get; set; }
        public string DisplayLabel { get; set; }
        public string SObjectName { get; set; }
        public string SObjectDisplayName { get; set; }
        public Field Field { get; set; }
    }

    public class MCCPTargetStatusPickListEntry
    {
        public string SObjectType { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string FieldLabel { get; set; }
    }

    /// <summary>
    /// Snapshot used to restore the targets tab. ProductsGroupedColumns is keyed first by a string
    /// and then by a bool, and ChannelGroupedColumns by a bool alone.
    /// </summary>
    public class MCCPTargetTabState
    {
        public double LastScrollVerticalOffSet { get; set; }
        public double LastScrollHorizontalOffSet { get; set; }
        public int SelectedChannelPickListIndex { get; set; }
        public int SelectedProductPickListIndex { get; set; }
        public bool ShowSelectionImage { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<MCCPTargetFilterItem> SelectedFilters { get; set; }
        public SeltaVo.View.Controls.MCCP.MCCPTargetsRelatedListSortCmdParam SortCmdParam { get; set; }
        public List<VMMCCPTarget> SelectedVMMCCPTargets { get; set; }
        public Dictionary<string, Dictionary<bool, List<MCCPGroupedColumn>>> ProductsGroupedColumns { get; set; }
        public Dictionary<bool, List<MCCPGroupedColumn>> ChannelGroupedColumns { get; set; }
    }

    public class VMMCCyclePlan : VMBase
    {
        /// <summary>
        /// The fourteen channel and product metric fields; any of these present on the target query
        /// also gets a Team_ counterpart added in InitDataService.
        /// </summary>
        private static readonly IList<string> _myFields = new List<string>
                { "channel_attainment__v", "channel_interactions_actual__v", "channel_interactions_earned__v",
                  "channel_interactions_goal__v", "channel_interactions_max__v", "channel_interactions_remaining__v", "channel_status__v",
                  "product_attainment__v", "product_interactions_actual__v", "product_interactions_earned__v", "product_interactions_goal__v", "product_interactions_max__v",
                  "product_interactions_remaining__v", "product_status__v"};
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// A null value in these three caches means "not computed yet"; each getter fills its cache
        /// on first successful use.
        /// </summary>
        private string _lastCalculatedText;
        private string _CyclePlaneDateRangeText;
        private string _CyclePlanTerritoryText;
        public MMCCyclePlan CyclePlan { get; set; }

        #region IFormatter Properties

        public string LastCalculatedText
        {
            get
            {
                // When last_calculated__v has no value, the cache stays null. The label lookup
                // then repeats on every get, and null is returned.
                if (_lastCalculatedText == null)
                {
                    var lastCalcLabel = MetadataProvider.GetObjectFieldLabel("last_calculated__v", "mc_cycle_plan__v", "");
                    if (CyclePlan.last_calculated__v.HasValue)
                    {
                        var value = LocalizationUtils.DatetimeToString(CyclePlan.last_calculated__v.Value, CyclePlan.GetCultureInfo(), false);
                        // An empty metadata label falls back to the literal "Last Calculated "
                        // followed by the formatted value; otherwise the label and value are
                        // joined by one space.
                        _lastCalculatedText = string.IsNullOrEmpty(lastCalcLabel) ? "Last Calculated " + value : lastCalcLabel + " " + value;
                    }
                }

                return _lastCalculatedText;
            }
        }

        public string CyclePlaneDateRangeText
        {
            get
            {
                if (_CyclePlaneDateRangeText == null)
                {
                    // Both dates are needed. When either is missing, an empty string is returned
                    // without caching, so a later get tries again.
                    if (CyclePlan.start_date__v.HasValue && CyclePlan.end_date__v.HasValue)
                    {
                        // Short date pattern "d" in LocalizationUtils.Culture for each end, joined
                        // by " - ".
                        _CyclePlaneDateRangeText = CyclePlan.start_date__v.Value.ToString("d", LocalizationUtils.Culture)
                            + " - " + CyclePlan.end_date__v.Value.ToString("d", LocalizationUtils.Culture);
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                return _CyclePlaneDateRangeText;
            }
        }

        public string CyclePlanTerritoryText
        {
            get
            {
                // Construct message to support translations
                if (_CyclePlanTerritoryText == null)
                {
                    // The catalog template gets territory__v as its argument. The ?? "" makes the
                    // cache non-null after the first call, so this runs once.
                    _CyclePlanTerritoryText = MessageManager.getMessageCatalogWithDefault("TERRITORY_LABEL", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Territory {0}", CyclePlan.territory__v) ?? "";
                    // The owner's name is appended in parentheses only when an owner is set,
                    // differs from the logged-in user, and resolves to a non-empty name.
                    if (!string.IsNullOrEmpty(CyclePlan.ownerid__v) && MUser.LoginUser.id != CyclePlan.ownerid__v)
                    {
                        string userName = _metadataDbService.GetObjectNameFromId("user__sys", CyclePlan.ownerid__v);
                        if (!string.IsNullOrEmpty(userName))
                        {
                            _CyclePlanTerritoryText += " (" + userName + ")";
                        }
                    }
                }

                return _CyclePlanTerritoryText;
            }
        }

        #endregion

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
            // Cast with as, so CyclePlan is null when Model is not an MMCCyclePlan; the header
            // getters above read it directly.
            CyclePlan = Model as MMCCyclePlan;
        }

        protected override void InitDataService()
        {
            // The base setup runs first, so the fields added below extend its query rather than
            // being replaced by it.
            base.InitDataService();
            // Fetch fields dynamically
            foreach (var pi in typeof(MMCCyclePlan).GetTypeInfo().DeclaredProperties)
            {
                DataSvc.SelectFields.Add(pi.Name);
            }

            // Get MC Cycle header fields
            var headerQueryService = DataServiceFactory.GetInstance();
            headerQueryService.ObjectName = "mc_cycle__v";
            headerQueryService.SelectFields = new HashSet<string>()
            {
                "id", "name__v", "over_reached_threshold__v", "under_reached_threshold__v"
            };
            // The cycle header is fetched as a parent through cycle__vr, limited to its id, name
            // and two threshold fields.
            DataSvc.AddParent("cycle__vr", headerQueryService);

            // Get MC Cycle Plan Target fields with custom product metrics
            var targetQueryService = DataSvc.GetChild("mc_cycle_plan_targets__vr");
            // Only changes the target child query when one exists and already selects fields; an
            // empty query is left as is.
            if (targetQueryService != null && targetQueryService.SelectFields != null && targetQueryService.SelectFields.Count > 0)
            {
                List<string> myTargetFields = targetQueryService.SelectFields.Where(x => _myFields.Contains(x)).ToList();
                if (myTargetFields != null && myTargetFields.Count > 0)
                {
                    /* Add the equivalent Team_ fields */
                    foreach (string field in myTargetFields)
                    {
                        // For example, a selected "product_status__v" adds
                        // "Team_product_status__v"; the Contains check prevents a duplicate when
                        // it is already selected.
                        var teamField = "Team_" + field;
                        if (!targetQueryService.SelectFields.Contains(teamField))
                        {
                            targetQueryService.SelectFields.Add(teamField);
                        }
                    }
                }

                // Child account data is attached to the target query, not the plan, and only when
                // VMMCCPTargets reports support for it.
                if (VMMCCPTargets.IsChildAccountSupported)
                {
                    // Get Child Account fields
                    var childAccountService = DataServiceFactory.GetInstance();
                    childAccountService.ObjectName = "child_account__v";
                    childAccountService.SelectFields = new HashSet<string>
                    {
                        "id", "name__v", "api_name__v", "child_account__v", "child_account_identifier__v", 
                        "parent_account__v", "parent_child_name__v", "best_times__v"
                    };
                    targetQueryService.AddParent("child_account__vr", childAccountService);
                }
            }
        }
    }

    public class VMMCCyclePlanChannel : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private string _productNameAndChannelLabel;

        public VMMCCyclePlanChannel(MMCCyclePlanChannel channel)
        {
            Channel = channel;
            // Only MMCCyclePlanProduct children under mc_cycle_plan_products__vr are kept. A
            // missing key yields an empty list, so Products is never null and HasProducts is
            // simply false.
            if (channel.Children.TryGetValue("mc_cycle_plan_products__vr", out var value))
            {
                Products = value.OfType<MMCCyclePlanProduct>().ToList();
            }
            else
            {
                Products = new List<MMCCyclePlanProduct>();
            }
        }

        public MMCCyclePlanChannel Channel { get; }

        public List<MMCCyclePlanProduct> Products { get; }

        public bool HasProducts => Products.Any();

        /// <summary>
        /// Computed once and then cached, including an empty result. With plan name P and channel
        /// label C the result is "P : C"; only P gives "P", only C gives "C", and neither gives "".
        /// </summary>
        public string ProductNameAndChannelLabel
        {
            get
            {
                if (_productNameAndChannelLabel != null)
                {
                    return _productNameAndChannelLabel;
                }
                string cyclePlanName = Channel.GetParent("mc_cycle_plan__vr")?.name__v;
                string channelLabel = (Channel.GetParent("cycle_channel__vr") as MMCCycleChannel)?.channel_label__v;
                if (string.IsNullOrEmpty(cyclePlanName))
                {
                    _productNameAndChannelLabel = channelLabel ?? string.Empty;
                    return _productNameAndChannelLabel;
                }
                if (string.IsNullOrEmpty(channelLabel))
                {
                    _productNameAndChannelLabel = cyclePlanName;
                    return _productNameAndChannelLabel;
                }
                _productNameAndChannelLabel = cyclePlanName + " : " + channelLabel;
                return _productNameAndChannelLabel;
            }
        }

        /// <summary>
        /// Each Visible flag depends only on whether field metadata exists for
        /// mc_cycle_plan_channel__v, not on whether the channel has a value.
        /// </summary>
        public bool LastCalculatedVisible => FieldExists("last_calculated__v");
        public string LastCalculatedLabel => GetFieldLabel("last_calculated__v");

        public object LastCalculatedValue => GetFieldValue(Channel.last_calculated__v, "last_calculated__v");

        public bool LastActivityDateVisible => FieldExists("last_activity_date__v");
        public string LastActivityDateLabel => GetFieldLabel("last_activity_date__v");

        public object LastActivityDateValue => GetFieldValue(Channel.last_activity_date__v, "last_activity_date__v");

        public string TeamLastActivityDateLabel => GetFieldLabel("team_last_activity_date__v");

        public bool TeamChannelActivityRemainingVisible => FieldExists("team_channel_activity_remaining__v");
        public object TeamChannelActivityRemainingValue => GetFieldValue(Channel.team_channel_activity_remaining__v, "team_channel_activity_remaining__v");

        public bool ChannelAttainmentVisible => FieldExists("channel_attainment__v");
        public string ChannelAttainmentLabel => GetFieldLabel("channel_attainment__v");

        public bool ChannelActivityGoalVisible => FieldExists("channel_activity_goal__v");
        /// <summary>
        /// Goal, actual and remaining labels come from CyclePlanMessageManager's abbreviated
        /// messages instead of field metadata.
        /// </summary>
        public string ChannelActivityGoalLabel => CyclePlanMessageManager.AbbrGoalMessage;
        public object ChannelActivityGoalValue => GetFieldValue(Channel.channel_activity_goal__v, "channel_activity_goal__v");

        public string TeamChannelAttainmentLabel => GetFieldLabel("team_channel_attainment__v");

        public bool TeamChannelActivityGoalVisible => FieldExists("team_channel_activity_goal__v");

        public object TeamChannelActivityGoalValue => GetFieldValue(Channel.team_channel_activity_goal__v, "team_channel_activity_goal__v");

        public bool ChannelActivityActualVisible => FieldExists("channel_activity_actual__v");
        public string ChannelActivityActualLabel => CyclePlanMessageManager.AbbrActualMessage;
        public object ChannelActivityActualValue => GetFieldValue(Channel.channel_activity_actual__v, "channel_activity_actual__v");

        public bool TeamChannelActivityActualVisible => FieldExists("team_channel_activity_actual__v");
        public object TeamChannelActivityActualValue => GetFieldValue(Channel.team_channel_activity_actual__v, "team_channel_activity_actual__v");

        public bool ChannelActivityRemainingVisible => FieldExists("channel_activity_remaining__v");
        public string ChannelActivityRemainingLabel => CyclePlanMessageManager.ABBRRemainingMessage;
        public object ChannelActivityRemainingValue => GetFieldValue(Channel.channel_activity_remaining__v, "channel_activity_remaining__v");

        public bool TeamLastActivityDateVisible => FieldExists("team_last_activity_date__v");
        public object TeamLastActivityDateValue => GetFieldValue(Channel.team_last_activity_date__v, "team_last_activity_date__v");

        /// <summary>
        /// Falls back to the field's API name when metadata has no label, so a label is never
        /// empty.
        /// </summary>
        string GetFieldLabel(string fieldName)
        {
            string fieldLabel = _metadataProvider.GetObjectFieldLabel(fieldName, "mc_cycle_plan_channel__v", "");
            if (!string.IsNullOrEmpty(fieldLabel))
            {
                return fieldLabel;
            }
            return fieldName;
        }

        bool FieldExists(string fieldName)
        {
            return _metadataProvider.GetObjectField(fieldName, "mc_cycle_plan_channel__v", true) != null;
        }

        /// <summary>
        /// A null raw value shows as an empty string. A value whose field has no metadata is
        /// returned unconverted. Any other value is converted for the view using the channel's
        /// culture.
        /// </summary>
        object GetFieldValue(object rawValue, string fieldName)
        {
            if (rawValue == null)
            {
                return string.Empty;
            }
            Field field = _metadataProvider.GetObjectField(fieldName, "mc_cycle_plan_channel__v", true);
            if (field == null)
            {
                return rawValue;
            }
            return VMSourceToViewTarget.ConvertForView(rawValue, field, Channel.GetCultureInfo(), null, "mc_cycle_plan_channel__v");
        }
    }
}
