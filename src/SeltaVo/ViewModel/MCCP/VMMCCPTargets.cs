/*
 * Backs the MCCP targets tab and holds the picker, filter, column-selection and command state for
 * it. The constructor stores the parent VMMCCP, listens for its cycle-plan changes and builds the
 * grouped columns. To build them it first trims the channel, product and target field lists down
 * to fields the metadata describes, then splits the channel columns into a team list and a
 * non-team list. GetSortFieldNameChangeSwitch uses the same trimmed lists to switch sort paths
 * between team and non-team field names when the team switch is toggled. Static FLS flags are
 * cached across instances until Clear resets them, and most remaining properties return localized
 * labels with English fallbacks.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.Mvvm.Input;
using SeltaVo;
using SeltaVo.Service;
using SeltaVo.Model;
using SeltaVo.DataModel;
using SeltaVo.Repository;
using SeltaVo.View.Controls.MCCP;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using SeltaVo.Utilities.Commands;
using SeltaVo.View.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Services.ComponentServices;
using Tortenex.CrmDesktop.Common.Wrappers.CrmServicesWrappers;
using Tortenex.CrmDesktop.ViewModels.Common;
using Tortenex.CrmDesktop.Services.Impl;

namespace SeltaVo.ViewModel.MCCP
{
	/// <summary>
	/// This class represents view model for MCCP targets
	/// </summary>
	public partial class VMMCCPTargets : TortenexObservableObject
	{

		#region Fields

		private int _productGroupCount = 0;
		
		private VMMCCyclePlan _vmCyclePlan;
		
		private VMMCCP _vmMCCP;

		private MCCPTargetRelatedListType _relatedListType;

		private bool _isValidCreateListName;
		private string _createListName;

		private bool? _targetsSelected;
		private bool _isTeamActivityOn = false;
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
		private List<ChannelProductDetailPriority> _channel_Priorites = new();
		/// <summary>
		/// Channel fields that can become grouped columns or team-switchable sort fields;
		/// ApplyFLStoFieldLists removes entries from this list in place, so it only ever shrinks
		/// during the instance's life.
		/// </summary>
		private IList<string> _channelGroupFields = new List<string> 
		    {
				"channel_attainment__v",
                "zvod_last_activity_date__v",
		        "channel_activity_remaining__v",
		        "channel_activity_actual__v",
		        "channel_status__v",
				"team_channel_attainment__v",
		        "zvod_team_last_activity_date__v",
		        "team_channel_activity_remaining__v",
		        "team_channel_activity_actual__v",
		        "team_channel_status__v"
		    };
		/// <summary>
		/// Product fields used for sort-name switching; like the channel list, ApplyFLStoFieldLists
		/// trims it in place, and detail_priority__v is deliberately never switched to a team
		/// variant.
		/// </summary>
		private IList<string> _productGroupFields = new List<string>
		    {
				"detail_priority__v",
				"product_attainment__v",
                "zvod_last_activity_date__v",
		        "product_activity_remaining__v",
		        "product_actual_activity__v",
		        "product_status__v",
				"team_product_attainment__v",
		        "zvod_team_last_activity_date__v",
		        "team_product_activity_remaining__v",
		        "team_product_actual_activity__v",
		        "team_product_status__v",
		    };

		private IList<string> _productMetricsPullinFields = new List<string>();

		/// <summary>
		/// Target field names that have a Team_ counterpart on the Model object;
		/// GetSortFieldNameChangeSwitch only rewrites Model. paths whose bare field name appears
		/// here.
		/// </summary>
		internal IList<string> _targetHasTeamFields = new List<string> 
			{
                "channel_attainment__v",
                "channel_interactions_actual__v",
                "channel_interactions_earned__v",
                "channel_interactions_goal__v",
                "channel_interactions_max__v",
                "channel_interactions_remaining__v",
                "channel_status__v",
                "product_attainment__v",
                "product_interactions_earned__v",
                "product_interactions_goal__v",
                "product_status__v"
            };

		private string _createListIcon = "1";

		private ObservableCollection<MCCPChannelPickListItem> _channelPickList = new ObservableCollection<MCCPChannelPickListItem>();
		private ObservableCollection<MCCPProductPickListItem> _productPickList = new ObservableCollection<MCCPProductPickListItem>();
		private bool _showProduct = true;
		private ObservableCollection<MCCPFieldPickListItem> _fieldPickList = new ObservableCollection<MCCPFieldPickListItem>();
		private ObservableCollection<MCCPOperatorPickListItem> _operatorPickList = new ObservableCollection<MCCPOperatorPickListItem>();
		private ObservableCollection<VMMCCPTarget> _targets = new ObservableCollection<VMMCCPTarget>();
		private ObservableCollection<MCCPTargetFilterItem> _filters = new ObservableCollection<MCCPTargetFilterItem>();
		private ObservableCollection<MCCPTargetFilterItem> _selectedFilters = new ObservableCollection<MCCPTargetFilterItem>();
		private bool _isActivitySwitchEnabled = true;
		private RelayCommand<VMMCCPTarget> _firstColumnGridTappedCommand;
		private RelayCommand _txtValueGotFocusCommand;
		private RelayCommand<TextBox> _txtValueTextChangedCommand;
		/// <summary>
		/// Picker indexes start at -1 so no entry begins selected.
		/// </summary>
		private int _selectedChannelPickListIndex = -1;
		private int _selectedStatusIndex = 0;
		private bool _showStatusCmb = false;
		private int _selectedProductPickListIndex = -1;
		private int _selectedFieldPickListIndex = -1;
		private bool _showOperators = false;
		private bool _showValue = false;
		private bool _showTimePicker = false;
		private int _selectedOperatorPickListIndex = -1;
		private string _valueText;
		private DateTime? _dateTimeEntryValue;
		private bool _showValueTextbox = true;
		private ObservableCollection<MCCPTargetStatusPickListEntry> _statusList = new ObservableCollection<MCCPTargetStatusPickListEntry>();
		private ObservableCollection<MCCPGroupedColumn> _groupedColumns = new();
		/// <summary>
		/// Public product column cache, keyed first by a string and then by a bool;
		/// InitGroupColumns clears it so the entries are rebuilt from current metadata.
		/// </summary>
		public Dictionary<string, Dictionary<bool, List<MCCPGroupedColumn>>> ProductsGroupedColumns = new();
		private RelayCommand _openFilterPopupCommand;
		private RelayCommand _cancelCommand;
		private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _productGroupButtonClickedCommand;
		private RelayCommand<Object> _columnButtonClickedCommand;
		private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _channelGroupButtonClickedCommand;
		private RelayCommand _addSelectedFilterCommand;
		private RelayCommand _applyCommand;
		private RelayCommand _columnSelectionDoneCommand;
		private RelayCommand _columnSelectionCancelCommand;
		private RelayCommand<Object> _deleteFilterCommand;
		private RelayCommand<Object> _deleteSelectedFilterCommand;
		private bool _displayFilterPopup;
		private string _clickedProductsGroupColumnChannelId = string.Empty;
		private RelayCommand<SeltaVo.View.Controls.MCCP.MCCPTargets> _selectAllCommand;
		private RelayCommand<SeltaVo.View.Controls.MCCP.MCCPTargets> _deselectAllCommand;
		private bool _showAddToListButton;
		private bool _enableAddToListButton;
		private bool _enableSendToSchedulerButton;
		private IList<object> _selectedTargets;
		private string _accountListNameLabel;
		private RelayCommand _sendToSchedulerCommand;
		private RelayCommand _createListCreateCommand;

		#endregion

		#region Filter and Group Fields

		/// <summary>
		/// Lazily cached, static and shared by every instance: null means not yet checked, and the
		/// value is true only when the metadata returns a field definition for the channel status
		/// field.
		/// </summary>
		public static bool HasFLSChannelStatus
		{
			get
			{
				if (!_hasFLSChannelStatus.HasValue)
				{
					var fieldDefn = MetadataProvider.GetFieldDefn("mc_cycle_plan_channel__v", "channel_status__v", true);
					_hasFLSChannelStatus = fieldDefn != null ? true : false;
				}
				return _hasFLSChannelStatus.Value;
			}
			// A set value overrides the metadata lookup until Clear puts the cache back to null.
			set { _hasFLSChannelStatus = value; }
		}

		/// <summary>
		/// Same lazy, static caching as HasFLSChannelStatus, applied to the product status field.
		/// </summary>
		public static bool HasFLSProductStatus
		{
			get
			{
				if (!_hasFLProductStatus.HasValue)
				{
					var fieldDefnProduct = MetadataProvider.GetFieldDefn("mc_cycle_plan_product__v", "product_status__v", true);
					_hasFLProductStatus = fieldDefnProduct != null ? true : false;
				}
				return _hasFLProductStatus.Value;
			}
			set { _hasFLProductStatus = value; }
		}

		/// <summary>
		/// Resets the static caches so the next read of each flag queries metadata again; the
		/// null-conditional call means a null PullingFields is tolerated.
		/// </summary>
		public static void Clear()
		{
			PullingFields?.Clear();
			_hasFLSChannelStatus = null;
			_hasFLProductStatus = null;
			_isChildAccountSupportedInCall = null;
			_supportShowAddToListButton = null;
		}

		#endregion Filter and Group Fields

		#region P R O P E R T I E S

		/// <summary>
		/// Resolved through the service locator on every access, unlike the instance field
		/// _metadataProvider, which is resolved once when the instance is built; static members
		/// such as the FLS flags use this one.
		/// </summary>
		private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

		public MCCPTargetTabState TargetState { get; set; }

		public bool IsEventChannel { get; private set; }

		#endregion P R O P E R T I E S

		#region C O N S T R C U T O R S & D E S T R U C T O R S

		/// <summary>
		/// Leaves VMMCCP null and builds no grouped columns or event subscriptions.
		/// </summary>
		public VMMCCPTargets()
		{
		}

		public VMMCCPTargets(VMMCCP vmMCCP)
		{
			VMMCCP = vmMCCP;
			// Lets the view model refresh the scheduler and select buttons whenever the parent's
			// current cycle plan changes.
			VMMCCP.PropertyChanged += VMMCCP_PropertyChanged;

			// Takes its initial value from the static SupportShowAddToListButton setting.
			ShowAddToListButton = SupportShowAddToListButton;

			// Runs after VMMCCP is set, so the field trimming and column building can use state
			// that depends on the parent.
			InitGroupColumns();

			// The filter subscription is made only when Filters is non-null, so FilterLabel
			// refreshes when filters are added or removed.
			if (Filters != null)
			{
				Filters.CollectionChanged += Filters_CollectionChanged;
			}
		}
		#endregion C O N S T R C U T O R S & D E S T R U C T O R S

		#region P U B L I C   M E T H O D S

		public Action<Button> OpenColumnSelector { get; set; }
		public Action CloseColumnSelector { get; set; }
		public Action<VMMCCPTarget> TargetColumnClickAction { get; set; }

		/// <summary>
		/// Fills the common "dependent" message with the channel field's label, so the text names
		/// whatever label the metadata gives the channel field.
		/// </summary>
		public string DependOnChannelText
		{
			get { return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_DEPENDENT_INFO, MessageCatalogConstants.MSG_CAT_COMMON, new string[] { _metadataProvider.GetObjectFieldLabel("channel__v", "mc_cycle_plan_channel__v", "") }); }
		}
		#endregion P U B L I C   M E T H O D S

		#region P R I V A T E   M E T H O D S

		/// <summary>
		/// FilterLabel reads IsFilterApplied, so both must be raised together after any change to
		/// the filter collection.
		/// </summary>
		private void Filters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged("IsFilterApplied");
			RaisePropertyChanged("FilterLabel");
		}

		/// <summary>
		/// Reacts only to CurrentMCCyclePlan changes; every other parent property change is
		/// ignored.
		/// </summary>
		private void VMMCCP_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(VMMCCP.CurrentMCCyclePlan))
			{
				RaisePropertyChanged("ShowSendToSchedulerButton");
				RaisePropertyChanged("EnableSelectButton");
			}
		}

		/// <summary>
		/// High-level methods to group Target Grouped Column
		/// </summary>
		private void InitGroupColumns()
		{
			// Must run first: it removes fields the metadata lacks, so only described fields
			// become columns below.
			ApplyFLStoFieldLists();
			// The dictionary is rebuilt on every call; key true holds team columns and key false
			// holds the user's own columns.
			ChannelGroupedColumns = new Dictionary<bool, List<MCCPGroupedColumn>>();
			var teamChannelGroupedColumns = new List<MCCPGroupedColumn>();
			var myChannelGroupedColumns = new List<MCCPGroupedColumn>();

			foreach (var field in _channelGroupFields)
			{
				// Status fields are left out of the grouped columns, although they stay in
				// _channelGroupFields for sort switching.
				if (!field.Contains("status"))
				{
					var fieldLabel = _metadataProvider.GetObjectFieldLabel(field, "mc_cycle_plan_channel__v", "");
					// Both team prefixes are checked, so for example
					// zvod_team_last_activity_date__v goes to the team list while
					// zvod_last_activity_date__v goes to the own list.
					if (field.StartsWith("team") || field.StartsWith("zvod_team"))
					{
						// Every column starts selected, both committed and temporary, so all
						// columns show until the user deselects some.
						teamChannelGroupedColumns.Add(new MCCPGroupedColumn() { ColumnDisplayName = fieldLabel, ColumnName = fieldLabel, FieldName = field, IsSelected = true, IsTempSelected = true });
					}
					else
					{
						myChannelGroupedColumns.Add(new MCCPGroupedColumn() { ColumnDisplayName = fieldLabel, ColumnName = fieldLabel, FieldName = field, IsSelected = true, IsTempSelected = true });
					}
				}
			}
			// Add throws on a duplicate key, but the dictionary was just recreated, so each key is
			// added exactly once.
			ChannelGroupedColumns.Add(true, teamChannelGroupedColumns);
			ChannelGroupedColumns.Add(false, myChannelGroupedColumns);

			//clear product columns to ensure we refresh the metadata
			ProductsGroupedColumns?.Clear();
		}

		/// <summary>
		/// Changes the field name when switching between team active and inactive
		/// This method changes the field to use Team_ or just remove it
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		internal string GetSortFieldNameChangeSwitch(string fieldName)
		{
			// Any path that matches no known prefix or field falls through unchanged.
			string outString = string.Empty;
			// If any step throws, the catch logs the error and returns the input unchanged, so a
			// sort path is always returned.
			try
			{
				//We don't want these changed out
				if (fieldName == "Account.formatted_name__v")
				{
					outString = fieldName;
				}

				//custom columns shouldn't be changed as they are pulling back a calculated value
				else if (fieldName.StartsWith("Model.CustomFields["))
				{
					outString = fieldName;
				}

				//Standard Fields from ZVOD_UDS Model object
				else if (fieldName.StartsWith("Model."))
				{
					// "Model." is 6 characters and "Model.Team_" is 11, so with team on the input
					// is expected in plain form and with team off in Team_ form. Example: team
					// off, "Model.Team_channel_status__v" gives "channel_status__v".
					string newField = IsTeamActivityOn ? fieldName.Substring(6) : fieldName.Substring(11);
					// Continuing the example: channel_status__v is in _targetHasTeamFields, so
					// team on turns "Model.channel_status__v" into "Model.Team_channel_status__v"
					// and team off gives back "Model.channel_status__v".
					if (IsTeamActivityOn && _targetHasTeamFields.Contains(newField))
					{
						outString = "Model.Team_" + newField;
					}
					else if (!IsTeamActivityOn && _targetHasTeamFields.Contains(newField))
					{
						outString = "Model." + newField;
					}
					else
					{
						outString = fieldName;
					}
				}
				else if (fieldName.StartsWith("MCCPChannel."))
				{
					// "MCCPChannel." is 12 characters. The field must still be in the FLS-trimmed
					// _channelGroupFields for any rewrite to happen.
					string newField = fieldName.Substring(12);
					if (_channelGroupFields.Contains(newField))
					{
						if (IsTeamActivityOn)
						{
							outString = "MCCPChannel.Team_" + newField;
						}
						else
						{
							// Substring(5) drops a five-character prefix such as "team_". Example:
							// "MCCPChannel.team_channel_status__v" becomes
							// "MCCPChannel.channel_status__v" when team is off.
							outString = "MCCPChannel." + newField.Substring(5);
						}
					}

					else
					{
						outString = fieldName;
					}
				}
				else if (fieldName.StartsWith("MCCPProducts."))
				{
					//skip detail priority
					string newField = fieldName.Substring(13);
					// "MCCPProducts." is 13 characters. Product paths switch the same way as
					// channel paths, except detail priority, which is kept as is.
					if (_productGroupFields.Contains(newField) && newField != "detail_priority__v")
					{
						if (IsTeamActivityOn)
						{
							outString = "MCCPProducts.Team_" + newField;
						}
						else
						{
							// Example: team off, "MCCPProducts.team_product_status__v" becomes
							// "MCCPProducts.product_status__v".
							outString = "MCCPProducts." + newField.Substring(5);
						}
					}

					else
					{
						outString = fieldName;
					}
				}

				else
				{
					//if the column is not one of our known targetFields, then return fieldName
					//e.g. FirstName, Custom Fields
					outString = fieldName;
				}
			}
			catch (Exception ex)
			{
				// The input is returned unchanged so the caller still gets a usable sort path.
				Logger.Critical("GetSortFieldNameChangeSwitch method in VMMCCPTargets", ex.Message);
				outString = fieldName;
			}
			return outString;
		}

		/// <summary>
		/// Apply FLS to the Target, Channel and Product field lists
		/// </summary>
		private void ApplyFLStoFieldLists()
		{
			// Target fields are trimmed only when the describe exists and the list has entries; if
			// the describe is null, no target fields are removed.
			var describeTarget = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_target__v");
			if (describeTarget != null && TargetGroupFields != null && TargetGroupFields.Count > 0)
			{
				// Clone it, since we're going to remove items from it.
				var targetFields = new List<string>(TargetGroupFields);

				// The loop walks a copy because removing from a list while enumerating that same
				// list throws InvalidOperationException.
				foreach (var targetField in targetFields)
				{
					if (string.IsNullOrEmpty(targetField))
					{
						continue;
					}

					// A field counts as enabled when the describe result lists a field with
					// exactly that name.
					bool targetFieldEnabled = describeTarget.Fields.FirstOrDefault(x => x.Name == targetField) != null;
					if (!targetFieldEnabled)
					{
						TargetGroupFields.Remove(targetField);
					}
				}
			}

			// A null channel describe leaves _channelGroupFields untouched, team fields included.
			var describeChannel = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_channel__v");
			if (describeChannel != null)
			{
				// Clone it, since we're going to remove items from it.
				var channelFields = new List<string>(_channelGroupFields);
				foreach (var channelField in channelFields)
				{
					if (string.IsNullOrEmpty(channelField))
					{
						continue;
					}

					// The Contains guard matters because the paired-removal step below may already
					// have removed a field that the loop reaches later.
					if (describeChannel.Fields.FirstOrDefault(x => x.Name == channelField) == null)
					{
						if (_channelGroupFields.Contains(channelField))
						{
							_channelGroupFields.Remove(channelField);
						}
						// With the team switch available, the own and team last-activity dates are
						// kept or dropped as a pair. For example, if only
						// zvod_team_last_activity_date__v is missing, zvod_last_activity_date__v
						// is removed too.
						if (ShowTeamSwitch)
						{
							//  If ZVOD Last Activity is missing, also remove ZVOD Team Last Activity (and vice versa)
							if (channelField == "zvod_last_activity_date__v" && _channelGroupFields.Contains("zvod_team_last_activity_date__v"))
							{
								_channelGroupFields.Remove("zvod_team_last_activity_date__v");
							}
							else if (channelField == "zvod_team_last_activity_date__v" && _channelGroupFields.Contains("zvod_last_activity_date__v"))
							{
								_channelGroupFields.Remove("zvod_last_activity_date__v");
							}
						}
					}
					//  If we can't use team activity fields, remove them
					if (!ShowTeamSwitch)
					{
						// Without the team switch, every team-prefixed field is removed even when
						// the metadata describes it.
						if (channelField.StartsWith("team") || channelField.StartsWith("zvod_team"))
						{
							if (_channelGroupFields.Contains(channelField))
							{
								_channelGroupFields.Remove(channelField);
							}
						}
					}
				}
			}

			// Products follow the same rules as channels: drop undescribed fields, pair the
			// last-activity dates, and drop team fields when the switch is unavailable.
			var describeProduct = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_product__v");
			if (describeProduct != null)
			{
				// Clone it, since we're going to remove items from it.
				var productFields = new List<string>(_productGroupFields);
				foreach (var productField in productFields)
				{
					if (string.IsNullOrEmpty(productField))
					{
						continue;
					}

					// If the product describe is null, nothing is removed and every product field
					// stays eligible for sort switching.
					if (describeProduct.Fields.FirstOrDefault(x => x.Name == productField) == null)
					{
						if (_productGroupFields.Contains(productField))
						{
							_productGroupFields.Remove(productField);
						}
						if (ShowTeamSwitch)
						{
							//  If ZVOD Last Activity is missing, also remove ZVOD Team Last Activity (and vice versa)
							if (productField == "zvod_last_activity_date__v" && _productGroupFields.Contains("zvod_team_last_activity_date__v"))
							{
								_productGroupFields.Remove("zvod_team_last_activity_date__v");
							}
							else if (productField == "zvod_team_last_activity_date__v" && _productGroupFields.Contains("zvod_last_activity_date__v"))
							{
								_productGroupFields.Remove("zvod_last_activity_date__v");
							}
						}
					}
					//  If we can't use team activity fields, remove them
					if (!ShowTeamSwitch)
					{
						if (productField.StartsWith("team") || productField.StartsWith("zvod_team"))
						{
							if (_productGroupFields.Contains(productField))
							{
								_productGroupFields.Remove(productField);
							}
						}
					}
				}
			}

		}
		#endregion P R I V A T E   M E T H O D S

		#region B I N D A B L E   P R O P E R T I E S

		public VMMCCyclePlan VMCyclePlan
		{
			get { return _vmCyclePlan; }
			// The equality check stops a reassignment of the same plan from re-running InitData.
			set
			{
				if (_vmCyclePlan != value)
				{
					_vmCyclePlan = value;
					RaisePropertyChanged("VMCyclePlan");
					// InitData runs after the change notification, so anything it loads reflects
					// the new plan.
					InitData();
				}
			}
		}

		public VMMCCP VMMCCP
		{
			get { return _vmMCCP; }
			// Raises a change every time, with no equality check; only the constructor sets it in
			// the code here.
			private set
			{
				_vmMCCP = value;
				RaisePropertyChanged("VMMCCP");
			}
		}

		public bool IsProductMetricsPullinEnabled
		{
			// The metadata is queried on every read, so the result follows the current metadata.
			get { return _metadataProvider.DoesFieldExist("mc_cycle_product__v", "applicable_product_metrics__v"); }
		}

		public MCCPTargetRelatedListType RelatedListType
		{
			get { return _relatedListType; }
			set
			{
				_relatedListType = value;
				RaisePropertyChanged("RelatedListType");
			}
		}

		public string TargetTabTitle
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TARGETS_TAB, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Targets"); }
		}

		public string TargetGroupLable
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TARGET, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Target"); }
		}

		public string FilterLabel
		{
			get
			{
				// Shows the plain "Filter" header when no filter is applied, and the "Filtered"
				// catalog text otherwise.
				if (!IsFilterApplied)
				{
					return FilterHeader;
				}
				return MessageManager.getMessageCatalogWithDefault("selected_filters__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON2, "Filtered");
			}
		}

		public string FilterHeader
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_FILTER, MessageCatalogConstants.MSG_CAT_TABLET, "Filter"); }
		}

		public string BookmarkLabel
		{
			get
			{
				var describeBookmark = _metadataProvider.GetDescribeObjectResult("bookmark__v");
				// Falls back to "Bookmark" when the bookmark object has no describe or an empty
				// label.
				if (describeBookmark != null && !string.IsNullOrEmpty(describeBookmark.Label))
				{
					return describeBookmark.Label;
				}
				return "Bookmark";
			}
		}

		public string ColumnsLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COLUMNS, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Columns"); }
		}

		public bool ShowBookmark
		{
			get
			{
				bool showBookmark = false;
				// Bookmarks show only when the target list object is described and marked
				// creatable; a missing describe hides them.
				var describeTargetList = _metadataProvider.GetDescribeObjectResult("MCCP_TargetList_vod__C");
				if (describeTargetList != null)
				{
					showBookmark = describeTargetList.Creatable;
				}
				return showBookmark;
			}
		}

		public string SaveButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save"); }
		}

		public string SaveAsButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVEAS, MessageCatalogConstants.MSG_CAT_COMMON, "Save As"); }
		}

		public string DeleteButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"); }
		}

		public string ChannelLabel
		{
			get { return _metadataProvider.GetObjectFieldLabel("channel__v", "mc_cycle_plan_channel__v", ""); }
		}

		public string ProductLabel
		{
			get { return _metadataProvider.GetObjectFieldLabel("product_name__v", "mc_cycle_plan_product__v", ""); }
		}

		public string FilterCriteriaLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_FILTER_CRITERIA, MessageCatalogConstants.MSG_CAT_COMMON, "Filter Criteria"); }
		}

		public string SelectedFiltersLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECTED_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Selected Filters"); }
		}

		public string ClearButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSC_COMMON_CLEAR_FILTER, MessageCatalogConstants.MSG_CAT_COMMON, "Clear"); }
		}

		public string CancelLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
		}

		public string CreateListLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault("CREATE_NEW_LIST", MessageCatalogConstants.MSG_CAT_COMMON, "Create New List"); }
		}

		public string CreateLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE, MessageCatalogConstants.MSG_CAT_COMMON, "Create"); }
		}

		public string NameLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name"); }
		}

		public string LabelLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault("LABEL", MessageCatalogConstants.MSG_CAT_COMMON, "Label"); }
		}

		public string ApplyButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply"); }
		}

		public string FieldLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_FIELD, MessageCatalogConstants.MSG_CAT_VIEW, "Field"); }
		}

		public string OperatorLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_OPERATOR, MessageCatalogConstants.MSG_CAT_VIEW, "Operator"); }
		}

		public string ValueLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_VALUE, MessageCatalogConstants.MSG_CAT_VIEW, "Value"); }
		}

		public string AddLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ADD, MessageCatalogConstants.MSG_CAT_COMMON, "Add"); }
		}

		public string ZeroFiltersMessage
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSC_COMMON_ZERO_FILTERS, MessageCatalogConstants.MSG_CAT_COMMON, "No filters"); }
		}

		public string EqualsText
		{
			// The operator texts append their symbol to the localized word, for example "equals
			// (=)".
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_VIEW_EQUALS, MessageCatalogConstants.MSG_CAT_VIEW, "equals") + " (=)"; }
		}

		public string NotEqualToText
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_NOT_EQUALS, MessageCatalogConstants.MSG_CAT_VIEW, "not equal to") + " (!=)"; }
		}

		public string GreaterThanText
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_GREATER_THAN, MessageCatalogConstants.MSG_CAT_VIEW, "greater than") + " (>)"; }
		}

		public string GreaterThanEqualText
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_GREATER_THAN_EQUAL, MessageCatalogConstants.MSG_CAT_VIEW, "greater or equal") + " (>=)"; }
		}

		public string LessThanText
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_LESS_THAN, MessageCatalogConstants.MSG_CAT_VIEW, "less than") + " (<)"; }
		}

		#endregion B I N D A B L E   P R O P E R T I E S
	}
}
