/*
 * Builds the cycle-plan target list: a scrolling header grid, a pinned top-left header, and two
 * row templates that are assembled as XAML text and parsed at run time. CreateInstance finds the
 * target related list in the page config and attaches the view model. buildFullRelatedList then
 * builds both templates, then the headers, then the items binding, in that order. Header and cell
 * builders walk the same group columns and page fields with the same filters, so a column index in
 * one matches the other. IsTeamActivityOn swaps personal metric fields for their team_
 * counterparts, and SetupHeader also refills the static TargetGroupFields and PullingFields lists
 * on VMMCCPTargets.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.MCCP;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.View.Controls.MCCP
{
    /// <summary>
    /// Extends TortenexRelatedList and supplies its header, templates and cell factories for
    /// cycle-plan targets. Use CreateInstance rather than new, because it sets DescribeControl and
    /// the view model, and every build method below reads both. Set IsTeamActivityOn before
    /// buildFullRelatedList, because the flag is only read while the templates and headers are
    /// being built.
    /// </summary>
    internal class MCCPTargetsRelatedList : TortenexRelatedList
    {
        #region Constants
        #endregion

        #region Ignored Fields (Use non-"my" fields for list - AdHoc permissions support)
        /// <summary>
        /// Team counterparts of the channel and product metric fields. These are shown only while
        /// team activity is on.
        /// </summary>
        static private readonly IList<string> _teamFields = new List<string>
        {
            "team_channel_attainment__v",
            "team_channel_interactions_actual__v",
            "team_channel_interactions_earned__v",
            "team_channel_interactions_goal__v",
            "team_channel_interactions_max__v",
            "team_channel_interactions_remaining__v",
            "team_channel_status__v",
            "team_product_attainment__v",
            "team_product_interactions_actual__v",
            "team_product_interactions_earned__v",
            "team_product_interactions_goal__v",
            "team_product_interactions_max__v",
            "team_product_interactions_remaining__v",
            "team_product_status__v",
        };

        /// <summary>
        /// Personal metric fields. In team mode they are replaced by their team_ counterparts for
        /// display.
        /// </summary>
        static private readonly IList<string> _myFields = new List<string>
        {
            "channel_attainment__v",
            "channel_interactions_actual__v",
            "channel_interactions_earned__v",
            "channel_interactions_goal__v",
            "channel_interactions_max__v",
            "channel_interactions_remaining__v",
            "channel_status__v",
            "product_attainment__v",
            "product_interactions_actual__v",
            "product_interactions_earned__v",
            "product_interactions_goal__v",
            "product_interactions_max__v",
            "product_interactions_remaining__v",
            "product_status__v",
        };

        /// <summary>
        /// Personal channel fields that SetupChannelGroupHeader sorts by their team_ property in
        /// team mode. For example, channel_attainment__v sorts by
        /// MCCPChannel.team_channel_attainment__v while team activity is on.
        /// </summary>
        static private readonly IList<string> _channelGroupMyFields = new List<string>
        {
            "channel_attainment__v",
            "zvod_last_activity_date__v",
            "channel_activity_remaining__v",
            "channel_activity_actual__v",
        };
        static private readonly IList<string> _productGroupMyFields = new List<string>
        {
            "detail_priority__v",
            "product_attainment__v",
            "zvod_last_activity_date__v",
            "product_activity_remaining__v",
            "product_actual_activity__v",
        };

        static private readonly IList<string> _channelGroupTeamFields = new List<string>()
        {
            "team_channel_attainment__v",
            "zvod_team_last_activity_date__v",
            "team_channel_activity_remaining__v",
            "team_channel_activity_actual__v",
        };

        static private readonly IList<string> _productGroupTeamFields = new List<string>()
        {
            "detail_priority__v",
            "team_product_attainment__v",
            "zvod_team_last_activity_date__v",
            "team_product_activity_remaining__v",
            "team_product_actual_activity__v",
        };

        /// <summary>
        /// Fields whose team_ counterpart is added to the group field list when the field is on the
        /// page.
        /// </summary>
        static readonly IList<string> _targetHasTeamFields = new List<string>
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
        #endregion

        #region Variables
       
        /// <summary>
        /// The view model set by SetVM. It supplies Targets, the selection flags, the header
        /// commands and the channel and product group column dictionaries. It gets the list's
        /// selection back from _rl_SelectionChanged.
        /// </summary>
        private VMMCCPTargets _vm;
        /// <summary>
        /// XAML namespace for MCCPScoreBarControl. The using: form maps a prefix to a CLR
        /// namespace, so XamlReader can resolve the control when the template text is parsed.
        /// </summary>
        private XNamespace ctrl2 = "using:SeltaVo.View.Controls.MCCP";
        /// <summary>
        /// XAML namespace for StatusConverter. Both templates declare it as local2 and use it in
        /// their resources.
        /// </summary>
        private XNamespace local2 = "using:SeltaVo.ViewModel.MCCP";
        /// <summary>
        /// Label of the target__v field from the object describe. SetupTargetFieldHeader sets it,
        /// and it is shown in front of the target count.
        /// </summary>
        private string _targetColumnLabel;
        /// <summary>
        /// Text block inside the target column header. It is null until SetupTargetFieldHeader
        /// runs, and both the Targets handler and the loaded handler skip their update while it is
        /// null.
        /// </summary>
        private TextBlock _targetColumnHeaderTextBlock;
        /// <summary>
        /// Header over the first column. Its select checkbox drives select all and deselect all,
        /// and its IsSelected is set back from the view model's TargetsSelected.
        /// </summary>
        private TortenexSunriseHeader _targetColumnHeader;
        /// <summary>
        /// Grid holding the group and field headers. It has row 0 always, and row 1 only for
        /// channel or product grouping.
        /// </summary>
        private Grid headSection;
        /// <summary>
        /// Grid over the first column. HeadSection_SizeChanged makes its height follow headSection.
        /// </summary>
        private Grid topLeftSection;
        /// <summary>
        /// Team_ names collected during one SetupHeader pass. They are appended to
        /// TargetGroupFields at the end of that pass.
        /// </summary>
        private IList<string> _targetTeamFields = new List<string>();
        /// <summary>
        /// Resolved from the service locator once for each instance, when the instance is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
		#endregion

        #region Properties

        /// <summary>
        /// This control's own team flag. Cell bindings, the team_ swap and the choice of group
        /// dictionary entry read it. The sort path for page fields reads the view model's
        /// IsTeamActivityOn instead.
        /// </summary>
        public bool IsTeamActivityOn { get; set; }

        #endregion

        #region Constructor
        #endregion

        #region Overrides

        //static create instance method 
        internal static MCCPTargetsRelatedList CreateInstance(string recordTypeId, VMMCCPTargets datacontext)
        {
            // The instance is created before the config checks. When either check fails, it is
            // dropped and null is returned.
            MCCPTargetsRelatedList cycplntargetlist = new MCCPTargetsRelatedList();

            // Returns null when there is no page config, or no target related list in it. Callers
            // must check the result.
            DescribePageConfigBase describeData = DescribePageBuilder.CreatePageConfig("mc_cycle_plan__v", recordTypeId, SeltaVo.Metadata.eObjectState.AllCreate);

            if (describeData == null)
                return null;

            // Only the first related list for mc_cycle_plan_target__v is used. Any further ones in
            // the page config are ignored.
            DescribeRelatedListConfig relatedListConfig = describeData.VRelatedLists.FirstOrDefault(x => x.ObjectName == "mc_cycle_plan_target__v");

            if (relatedListConfig == null)
                return null;

            // DescribeControl must be set before any build. SetupHeader and BuildDataTemplate both
            // iterate its PageFields, and CreateTextBlockElement reads its ObjectName.
            cycplntargetlist.DescribeControl = relatedListConfig;

            // Nothing is built here. The caller still has to call buildFullRelatedList to get the
            // visual tree.
            cycplntargetlist.SetVM(datacontext);
            return cycplntargetlist;
        }

        private void SetVM(VMMCCPTargets datacontext)
        {
            // Detach from the previous view model so a replaced one stops updating this list and
            // no handler is attached twice.
            if (_vm != null)
            {
                _vm.PropertyChanged -= _vm_PropertyChanged;
            }
            _vm = datacontext;
            // datacontext must not be null, because subscribing through a null reference throws a
            // NullReferenceException.
            _vm.PropertyChanged += _vm_PropertyChanged;
        }

        /// <summary>
        /// Reacts to two property names only and ignores all others. Both updates do nothing until
        /// SetupHeader has built the target column header. A Targets change raised before that is
        /// covered later by the loaded handler, which writes the same text.
        /// </summary>
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if( e.PropertyName == "Targets")
            {
                if(_targetColumnHeaderTextBlock != null && _vm != null)
                {
                    // The header reads as the label followed by the count in brackets, for example
                    // 12 targets gives "Target (12)".
                    _targetColumnHeaderTextBlock.Text = _targetColumnLabel + " (" + _vm.Targets.Count.ToString() + ")";
                }
            }
            else if (e.PropertyName == "TargetsSelected")
            {
                if(_targetColumnHeader != null && _vm != null)
                {
                    // Copies the view model flag to the header checkbox. The reverse direction
                    // goes through _targetColumnHeader_IsSelectedChanged.
                    _targetColumnHeader.IsSelected = _vm.TargetsSelected;
                }
            }
        }

        /// <summary>
        /// Builds the list in a fixed order. Both row templates are built in the initializer.
        /// SetupHeader then attaches the headers to _rl, so _rl must exist first. Items are bound
        /// last. _rl, _rlControl and _isFullListView are inherited, and isFullListView is only
        /// stored here.
        /// </summary>
        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            _isFullListView = isFullListView;

            _rlControl = new Grid();

            // Multiple selection with the built-in checkbox turned off. The first-column template
            // draws its own checkbox, bound to each target's IsSelected.
            _rl = new TortenexListView
            {
                IsSwipeEnabled = false,
                SelectionMode = ListViewSelectionMode.Multiple,
                ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                Style = Application.Current.Resources["SunriseRelatedListView"] as Style,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                ItemTemplate = BuildDataTemplate(),
                LeftColumnTemplate = BuildFirstColumnDataTemplate(),
                IsMultiSelectCheckBoxEnabled = false
            };

            // Every selection change flows back to the view model through this handler. That
            // includes SelectAll and DeselectAll from the header checkbox.
            _rl.SelectionChanged += _rl_SelectionChanged;

            SetupHeader();
            // The list view is the only child of the returned grid.
            _rlControl.Children.Add(_rl);
            BindItemsSource();

            return _rlControl;
        }

        /// <summary>
        /// Mirrors the list selection into the view model and sets the two button flags. Example:
        /// five targets with two selected. SelectedTargets holds the two, those two get IsSelected
        /// true and the other three false, and send to scheduler is enabled. Add to list is enabled
        /// only when the feature is supported and neither selected target is a child account.
        /// </summary>
        private void _rl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null)
            {
                ListView list = sender as ListView;

                if (list != null)
                {
                    if(_vm != null)
                    {
                        _vm.SelectedTargets = list.SelectedItems;

						// Each target's IsSelected is brought in line with the list selection,
						// which drives the checkbox in the first column.
						var ids = list.SelectedItems.ToHashSet();
						// Every target is visited, so targets that just left the selection are set
						// back to false, not only the newly selected ones.
						foreach (VMMCCPTarget target in _vm.Targets)
						{
							target.IsSelected = ids.Contains(target);
						}

						// Send to scheduler is enabled for any non-empty selection, child accounts
						// included.
						if (list.SelectedItems == null || list.SelectedItems.Count == 0)
                        {
                            _vm.EnableSendToSchedulerButton = false;
                        }
                        else
                        {
                            //Allowed mutilple targets selection for child accounts
                            _vm.EnableSendToSchedulerButton = true;
                        }

                        // When the add-to-list button is not supported, the method returns here
                        // and the button's enabled state is left as it was.
                        if (!VMMCCPTargets.SupportShowAddToListButton)
                        {
                            return;
                        }

                        // Reached only when the add-to-list button is supported. An empty
                        // selection disables it.
                        if (list.SelectedItems == null || list.SelectedItems.Count == 0)
                        {
                            _vm.EnableAddToListButton = false;
                        }
                        else
                        {
                            // Each selected item is cast to VMMCCPTarget. Add to list is turned
                            // off if any selected item is a child account.
                            List<object> hasChilds = list.SelectedItems.Where(x => ((VMMCCPTarget)x).Model.IsChildAccount).ToList();

                            // One child account anywhere in the selection disables add to list for
                            // the whole selection.
                            if (hasChilds != null && hasChilds.Count > 0)
                            {
                                _vm.EnableAddToListButton = false;
                            }
                            else
                            {
                                _vm.EnableAddToListButton = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds both header grids and refills the shared field lists in one pass. Group headers
        /// come first and advance columnCount. Then each page field that passes the filters gets a
        /// header column, and a zvod_ field also gets a PullingFields entry. It writes to
        /// _rl.TopContent and _rl.TopLeftContent, so _rl must already be created and
        /// DescribeControl set.
        /// </summary>
        public override void SetupHeader()
        {
            // Two separate borders with the same style: one for the scrolling headers and one for
            // the top-left block.
            Border topLeftContent = getHeaderBorder();
            Border headContent = getHeaderBorder();

            headSection = new Grid();
            headSection.SizeChanged += HeadSection_SizeChanged;
            var headSectionRow0 = new RowDefinition();
            headSectionRow0.Height = GridLength.Auto;
            headSection.RowDefinitions.Add(headSectionRow0);

            topLeftSection = new Grid();
            if (_vm != null)
            {
                // Row 1 holds the sub-headers under a group header. Without grouping, the grid
                // keeps a single row.
                if (_vm.RelatedListType == MCCPTargetRelatedListType.ChannelAndTarget || _vm.RelatedListType == MCCPTargetRelatedListType.ProductAndTarget)
                {
                    var headSectionRow1 = new RowDefinition();
                    headSectionRow1.Height = GridLength.Auto;
                    headSection.RowDefinitions.Add(headSectionRow1);
                }
            }

            // Column index shared by the group headers and the field headers. Group columns are
            // placed first and advance it through the ref argument, so field columns start right
            // after them. BuildDataTemplate builds in the same order so the indexes line up.
            int columnCount = 0;

            // The target header goes into topLeftSection, so it takes no column of headSection,
            // and columnCount is still 0 here.
            SetupTargetFieldHeader(ref topLeftSection);
            if (_vm != null)
            {
                if (_vm.RelatedListType == MCCPTargetRelatedListType.ChannelAndTarget)
                {
                    SetupChannelGroupHeader(ref headSection, ref columnCount);
                }
                else if (_vm.RelatedListType ==  MCCPTargetRelatedListType.ProductAndTarget)
                {
                    SetUpProductGroupHeader(ref headSection, ref columnCount);
                }
            }

            // TargetGroupFields is static and shared. It is cleared and rebuilt on every header
            // build, so entries from an earlier build are not carried over.
            if (VMMCCPTargets.TargetGroupFields != null)
            {
                VMMCCPTargets.TargetGroupFields.Clear();
            }
            if (_targetTeamFields != null)
            {
                _targetTeamFields.Clear();
            }

            // With child accounts, location__v is always the first entry in the group fields,
            // ahead of every page field.
            if (VMMCCPTargets.IsChildAccountSupported && !VMMCCPTargets.TargetGroupFields.Contains("location__v"))
            {
                VMMCCPTargets.TargetGroupFields.Insert(0, "location__v");
            }

            // Fields are filtered in the same order and by the same tests as in BuildDataTemplate.
            // target__v, name__v, any team_ field, and any field ToHide rejects get neither a
            // header nor a group-field entry.
            foreach (DescribeFieldConfig field in DescribeControl.PageFields)
            {
                if (field.DefnField != null && field.DefnField.Name == "target__v")
                    continue;

                if (field.DefnField != null && field.DefnField.Name == "name__v")
                    continue;

                if (field.DefnField != null && field.DefnField.Name.StartsWith("team_"))
                    continue;

                if (ToHide(field))
                    continue;

                if (VMMCCPTargets.TargetGroupFields != null)
                {
                    // Fields that start with zvod_ (any case) are left out of the group field
                    // list. They are still given a header column further down.
                    if (field != null && field.DefnField != null && !string.IsNullOrEmpty(field.DefnField.Name) && !field.DefnField.Name.ToUpper().StartsWith("ZVOD_"))
                    {
                        // The Contains check keeps each name once. location__v, inserted above, is
                        // not added a second time when it is also a page field.
                        if (!VMMCCPTargets.TargetGroupFields.Contains(field.DefnField.Name))
                        {
                            VMMCCPTargets.TargetGroupFields.Add(field.DefnField.Name);
                        }

                        // The team_ counterparts are gathered apart from the rest. They are
                        // appended only after the loop, so all non-team names come before any
                        // team_ name in the list.
                        if (_targetHasTeamFields.Contains(field.DefnField.Name) && !_targetTeamFields.Contains("team_" + field.DefnField.Name))
                        {
                            _targetTeamFields.Add("team_" + field.DefnField.Name);
                        }

                        // Example without child accounts: page fields channel_attainment__v then
                        // x__v, with both status fields present in metadata. The final list is
                        // channel_attainment__v, channel_status__v, x__v,
                        // team_channel_attainment__v, team_channel_status__v, because the team
                        // names are held back until after the loop.
                        if (field.DefnField.Name == "channel_attainment__v")
                        {
                            if (!VMMCCPTargets.TargetGroupFields.Contains("channel_status__v") && _metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "channel_status__v"))
                            {
                                VMMCCPTargets.TargetGroupFields.Add("channel_status__v");
                            }

                            if (!VMMCCPTargets.TargetGroupFields.Contains("team_channel_status__v") && _metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "team_channel_status__v"))
                            {
                                VMMCCPTargets.TargetGroupFields.Contains("team_channel_status__v");

                                if (!_targetTeamFields.Contains("team_channel_status__v"))
                                {
                                    _targetTeamFields.Add("team_channel_status__v");
                                }
                            }
                        }

                        // Works like the channel branch. It adds product_status__v right after
                        // product_attainment__v and queues team_product_status__v with the other
                        // team names.
                        if (field.DefnField.Name == "product_attainment__v")
                        {
                            if (!VMMCCPTargets.TargetGroupFields.Contains("product_status__v") && _metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "product_status__v"))
                            {
                                VMMCCPTargets.TargetGroupFields.Add("product_status__v");
                            }

                            if (!VMMCCPTargets.TargetGroupFields.Contains("team_product_status__v") && _metadataProvider.DoesFieldExist("mc_cycle_plan_target__v", "team_product_status__v"))
                            {
                                VMMCCPTargets.TargetGroupFields.Contains("team_product_status__v");

                                if (!_targetTeamFields.Contains("team_product_status__v"))
                                {
                                    _targetTeamFields.Add("team_product_status__v");
                                }
                            }
                        }
                    }
                }

				// Team columns appear only while team activity is on. BuildDataTemplate applies
				// the same filter, so every header column keeps its matching cell column. If one
				// side changes, the headers and cells shift out of line.
				if (IsTeamActivityOn || !_teamFields.Contains(field.DefnField.Name))
				{
					// Width comes from GetColumnWidth with the same field and index that
					// BuildDataTemplate passes, so header and cell columns are equally wide.
					var columnDef = new ColumnDefinition();
					columnDef.Width = new GridLength(GetColumnWidth(field, columnCount));
					headSection.ColumnDefinitions.Add(columnDef);

					var sunriseHeader = new TortenexSunriseHeader()
					{
						Header = field.GetColumnHeaderLabel(),
						HeaderCommand = _vm.ColumnButtonClickedCommand,
					};

					// The command gets the header itself so it can read the sort parameter stored
					// in Tag.
					sunriseHeader.HeaderCommandParameter = sunriseHeader;

					Field fld = field.DefnField;
					string fieldName = string.Empty;

					// DeclaredProperties lists only properties declared on MMCCyclePlanTarget
					// itself, not inherited ones. Example: a field abc__c with no such property
					// sorts by Model.CustomFields["abc__c"]. A declared property sorts by
					// Model.abc__c, or by Model.team_abc__c in team mode when the view model lists
					// it.
					var x = typeof(MMCCyclePlanTarget);
					// if it is not a defined property, it's a custom field
					var prop = x.GetTypeInfo().DeclaredProperties.FirstOrDefault(x => x.Name == fld.Name);
					if (prop == null)
					{
						fieldName = "Model.CustomFields[\"" + fld.Name + "\"]";
					}
					else
					{
						// With team activity on, the sort path switches to the team_ property for
						// fields in the view model's team list, so sorting follows the values that
						// are shown.
						if (_vm != null && _vm.IsTeamActivityOn && _vm._targetHasTeamFields.Contains(fld.Name))
						{
							fieldName = "Model.team_" + fld.Name;
						}
						else
						{
							fieldName = "Model." + fld.Name;
						}
					}

					// -1 is the product index given to every column that is not a product group
					// column. Product group columns pass their GroupProductIndex instead.
					MCCPTargetsRelatedListSortCmdParam srt = new MCCPTargetsRelatedListSortCmdParam(fieldName, -1);
					sunriseHeader.Tag = srt;

					headSection.Children.Add(sunriseHeader);
					Grid.SetRow(sunriseHeader, 0);

					if (_vm != null)
					{
						if (_vm.RelatedListType == MCCPTargetRelatedListType.ChannelAndTarget || _vm.RelatedListType == MCCPTargetRelatedListType.ProductAndTarget)
						{
							sunriseHeader.VerticalAlignment = VerticalAlignment.Stretch;
							sunriseHeader.VerticalContentAlignment = VerticalAlignment.Bottom;
							// When a group row exists, a plain field header spans both header rows
							// and sits at the bottom, in line with the group sub-headers.
							Grid.SetRowSpan(sunriseHeader, 2);
						}
					}

					// columnCount advances only for fields that got a header, so it stays equal to
					// the number of columns in headSection.
					Grid.SetColumn(sunriseHeader, columnCount);

					//Handling the PMPullin fields
					if (fld != null && fld.Name.StartsWith("zvod_") && VMMCCPTargets.PullingFields != null)
					{
						// PullingFields is static. An entry is added only when no entry with the
						// same zvodName exists, so repeated builds do not add duplicates.
						var field_PMP = VMMCCPTargets.PullingFields.Where(x => x.zvodName == fld.Name).FirstOrDefault();
						// A new entry records the field's name, label and definition, then its
						// source object chosen by prefix. The outer zvod_ test is lower-case and
						// case-sensitive, while the prefix tests below compare in upper case.
						if (field_PMP == null)
						{
							field_PMP = new MCCPTargetPullinField();
						    field_PMP.zvodName = fld.Name;
						    field_PMP.DisplayLabel = fld.Label;
						    field_PMP.Field = fld;
						    // The prefix, compared in upper case, decides which object the
						    // pulled-in field comes from. The address and tsf labels fall back to
						    // fixed text when the describe result has no label.
						    if (fld.Name.ToUpper().StartsWith("ZVOD_ACCOUNT_")) //handling speacial PM fields that are from other SObjects
						    {
						        // Account fields use account__v for both the object name and the
						        // display name, with no describe lookup.
						        field_PMP.SObjectName = field_PMP.SObjectDisplayName = "account__v";
						    }
						    else if (fld.Name.ToUpper().StartsWith("ZVOD_ADDRESS_"))
						    {
						        field_PMP.SObjectName = "address__v";
						        var _daa = _metadataProvider.GetDescribeObjectResult("address__v");
						        if (_daa != null && !string.IsNullOrEmpty(_daa.Label))
						        {
						            field_PMP.SObjectDisplayName = _daa.Label;
						        }
						        else
						        {
						            field_PMP.SObjectDisplayName = "Address";
						        }
						    }
						    else if (fld.Name.ToUpper().StartsWith("ZVOD_TSF_"))
						    {
						        field_PMP.SObjectName = "tsf__v";
						        var _daa = _metadataProvider.GetDescribeObjectResult("tsf__v");
						        if (_daa != null && !string.IsNullOrEmpty(_daa.Label))
						        {
						            field_PMP.SObjectDisplayName = _daa.Label;
						        }
						        else
						        {
						            field_PMP.SObjectDisplayName = "Territory Field";
						        }
						    }
						    else
						    {
						        // A zvod_ field that matches none of the three prefixes gets these
						        // fixed values, so it still has an entry.
						        field_PMP.SObjectName = "UNHANDLED";
						        field_PMP.SObjectDisplayName = "Unhandled SObject Type in WM";
						    }

						    // Added once per zvodName. Later builds find the entry and leave it as
						    // it was, label included.
						    VMMCCPTargets.PullingFields.Add(field_PMP);
						}
					}

					columnCount++;
				}
            }

            // The team_ counterparts go at the end, after all field names. Each name appears once
            // here because of the Contains checks above, but nothing stops a duplicate of an entry
            // already in the list.
            if (_targetTeamFields != null && _targetTeamFields.Count > 0 && VMMCCPTargets.TargetGroupFields != null)
            {
                // Example: page fields channel_attainment__v and product_attainment__v add
                // team_channel_attainment__v and team_product_attainment__v here, after every
                // non-team name.
                foreach(string fn in _targetTeamFields)
                {
                    VMMCCPTargets.TargetGroupFields.Add(fn);
                }
            }

            // Both grids are attached only now, after all columns and children are in place.
            // TopContent takes the scrolling headers, and TopLeftContent takes the block over the
            // first column.
            headContent.Child = headSection;
            topLeftContent.Child = topLeftSection;
            _rl.TopContent = headContent;
            _rl.TopLeftContent = topLeftContent;
        }

        private void HeadSection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The top-left block follows the measured height of the header grid, so the pinned
            // first column's header stays as tall as the scrolling headers.
            topLeftSection.Height = headSection.ActualHeight;
        }

        /// <summary>
        /// Returns a new border on each call, so every caller gets its own element, with 1 px lines
        /// at top and bottom. The as casts give a null brush when a resource is missing or is not a
        /// SolidColorBrush.
        /// </summary>
        public override Border getHeaderBorder()
        {
            Border headerBorder = new Border
            {
                Background = Application.Current.Resources["ColumnHeaderFill"] as Microsoft.UI.Xaml.Media.SolidColorBrush,
                BorderThickness = new Thickness(0, 1, 0, 1),
                BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as Microsoft.UI.Xaml.Media.SolidColorBrush
            };
            return headerBorder;
        }

        /// <summary>
        /// The parameter shadows the headSection field; SetupHeader passes topLeftSection. Nothing
        /// is built when the describe result or its target__v field is missing. That leaves
        /// _targetColumnHeader and its text block null, and the handlers that use them then do
        /// nothing.
        /// </summary>
        private void SetupTargetFieldHeader(ref Grid headSection)
        {
            var sobjInfo = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_target__v");
            if (sobjInfo != null && sobjInfo.Fields != null)
            {
                var fld = sobjInfo.Fields.Where(x => x.Name == "target__v").FirstOrDefault();
                if (fld != null)
                {
                    _targetColumnLabel = fld.Label;

                    ColumnDefinition col1 = new ColumnDefinition();
                    // 272 equals the two columns of the first-column template, 52 for the checkbox
                    // plus 220 for the name. The header over them spans both widths.
                    col1.Width = new GridLength(272);
                    headSection.ColumnDefinitions.Add(col1);

                    TortenexSunriseHeader sunriseHeader = new TortenexSunriseHeader
                    {
                        HeaderName = fld.Name,
                        HeaderTextblockLoaded = _targetColumnHeader_Loaded,
                        ShowSelectCheckBox = true
                    };
                    // Ticking or clearing the header checkbox selects or deselects every row
                    // through _targetColumnHeader_IsSelectedChanged.
                    sunriseHeader.IsSelectedChanged += _targetColumnHeader_IsSelectedChanged;
                    if (_vm != null)
                    {
                        // The target header starts as the current sort button, matching the sort
                        // arrow set below.
                        _vm.CurrentSortButton = sunriseHeader;
                    }
                    // Kept so the count can be rewritten later. The text is first set when the
                    // header's text block loads.
                    _targetColumnHeaderTextBlock = sunriseHeader.HeaderTextBlock;
                    sunriseHeader.HeaderCommand = _vm.ColumnButtonClickedCommand;
                    sunriseHeader.HeaderCommandParameter = sunriseHeader;
                    // Sorts by Account.formatted_name__v, the same path the first-column link
                    // shows for a row when child accounts are off.
                    MCCPTargetsRelatedListSortCmdParam srt = new MCCPTargetsRelatedListSortCmdParam("Account.formatted_name__v", -1);
                    sunriseHeader.Tag = srt;
                    // The arrow reflects the direction a newly created sort parameter starts with.
                    if (srt.Ascending)
                    {
                        sunriseHeader.ShowSortUp = true;
                        sunriseHeader.ShowSortDown = false;
                    }
                    else
                    {
                        sunriseHeader.ShowSortUp = false;
                        sunriseHeader.ShowSortDown = true;
                    }

                    var border = new Border();
                    border.HorizontalAlignment = HorizontalAlignment.Stretch;
                    border.VerticalAlignment = VerticalAlignment.Stretch;
                    border.BorderThickness = new Thickness(0, 0, 1, 0);
                    border.BorderBrush = Application.Current.Resources["LineGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                    border.Child = sunriseHeader;
                    // The span of 2 takes in the column that is only added when a group header row
                    // is present.
                    Grid.SetColumnSpan(border, 2);

                    headSection.Children.Add(border);
                    // Column 0 of topLeftSection, the only column defined there.
                    Grid.SetColumn(border, 0);

                    _targetColumnHeader = sunriseHeader;
                }
            }
        }

        /// <summary>
        /// Adds one group header in row 0 and one sub-header per selected column in row 1, starting
        /// at columnIndex. Example: three selected columns with columnIndex 0. The group header and
        /// separator span columns 0 to 2, and columnIndex leaves as 3, where the field headers
        /// begin. Only the dictionary entry for the current team mode is read, both in the count
        /// and in the loops.
        /// </summary>
        private void SetupChannelGroupHeader(ref Grid headSection, ref int columnIndex)
        {
            int noOfColumn = 0;

            // The grouped-column dictionaries are keyed by the team flag. true holds the team set
            // and false holds the personal set, and only the one for the current mode is used.
            if (IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(true))
            {
                noOfColumn = _vm.ChannelGroupedColumns[true].Where(x => x.IsSelected == true).Count();
            }
            else if (!IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(false))
            {
                noOfColumn = _vm.ChannelGroupedColumns[false].Where(x => x.IsSelected == true).Count();
            }

            // With no selected columns, neither the group header nor its columns are added, and
            // columnIndex stays unchanged.
            if (noOfColumn == 0)
            {
                return;
            }

            Button headerButton = new Button();
            Binding bd = new Binding();
            // The binding source is the DataContext as it is at build time. A DataContext set
            // later does not reach this binding.
            bd.Source = this.DataContext;
            bd.Path = new PropertyPath("ChannelGroupButtonClickedCommand");
            headerButton.SetBinding(ButtonBase.CommandProperty, bd);

            Binding cpmdpara = new Binding();
            // A binding with a Source and no Path yields the source itself, so the command
            // receives this button.
            cpmdpara.Source = headerButton;
            headerButton.SetBinding(ButtonBase.CommandParameterProperty, cpmdpara);

            TextBlock tb = new TextBlock();

            string channelGroupTitle = string.Empty;

            // Index 0 never gives a title. A title is shown only for an index greater than 0 that
            // lies inside the list; otherwise it stays empty.
            if (_vm.ChannelPickList != null && _vm.SelectedChannelPickListIndex > 0 && _vm.ChannelPickList.Count > _vm.SelectedChannelPickListIndex)
            {
                // Example: a pick list of four channels with index 2 gives the third entry's
                // ChannelName as the title.
                channelGroupTitle = _vm.ChannelPickList[_vm.SelectedChannelPickListIndex].ChannelName;
            }

            tb.Inlines.Add(new Run() { Text = channelGroupTitle });
            tb.TextWrapping = TextWrapping.Wrap;
            // The right margin of 17 keeps the title from running under the symbol text block
            // placed at the right edge of the same grid.
            tb.Margin = new Thickness(0, 0, 17, 0);

            TextBlock v2 = new TextBlock()
            {
                Text = "",
                FontFamily = new FontFamily("Segoe UI Symbol"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                Foreground = Application.Current.Resources["LightTextGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush,
                Margin = new Thickness(0, -4, 0, 0)
            };

            Grid g = new Grid();
            g.Children.Add(tb);
            g.Children.Add(v2);

            headerButton.Content = g;
            // Style, background and font come from application resources. Sunrise14 is cast to
            // double, so that resource has to hold a double or the cast throws.
            headerButton.Style = Application.Current.Resources["SunriseColumnHeaderButtonStyle"] as Style;
            headerButton.Background = Application.Current.Resources["ColorGroupColumnHeader"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            headerButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            headerButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            headerButton.FontFamily = new FontFamily("Segeo UI");
            headerButton.FontSize = (double)Application.Current.Resources["Sunrise14"];
            headerButton.FontWeight = FontWeights.Bold;

            Border headBorder = new Border();
            headBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
            headBorder.VerticalAlignment = VerticalAlignment.Stretch;
            // The border has the same background as the button, so the header colour fills the
            // whole cell, not only the button.
            headBorder.Background = Application.Current.Resources["ColorGroupColumnHeader"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            headBorder.Child = headerButton;

            headSection.Children.Add(headBorder);

            Grid.SetRow(headBorder, 0);
            Grid.SetColumn(headBorder, columnIndex);
            // The group header spans exactly as many columns as the loop below adds, one per
            // selected column.
            Grid.SetColumnSpan(headBorder, noOfColumn);

            Border separateLine = new Border();
            separateLine.HorizontalAlignment = HorizontalAlignment.Stretch;
            separateLine.VerticalAlignment = VerticalAlignment.Stretch;
            separateLine.BorderThickness = new Thickness(1, 0, 1, 0);
            separateLine.BorderBrush = Application.Current.Resources["LineGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush;

            headSection.Children.Add(separateLine);

            Grid.SetRow(separateLine, 0);
            // The separator covers both header rows so it frames the group header and its
            // sub-headers together.
            Grid.SetRowSpan(separateLine, 2);
            Grid.SetColumn(separateLine, columnIndex);
            Grid.SetColumnSpan(separateLine, noOfColumn);

            // The loop repeats the test used for noOfColumn, so the columns it adds are exactly
            // the ones the group header spans.
            if (IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(true))
            {
                foreach (MCCPGroupedColumn channelColumn in _vm.ChannelGroupedColumns[true])
                {
                    if (channelColumn.IsSelected == true)
                    {
                        string channelColumnHeader = channelColumn.ColumnDisplayName;

                        ColumnDefinition colDef = new ColumnDefinition();
                        colDef.Width = new GridLength(GetGroupColumnWidth(channelColumn.ColumnName));
                        headSection.ColumnDefinitions.Add(colDef);

                        TortenexSunriseHeader sunriseHeader = new TortenexSunriseHeader()
                        {
                            Header = channelColumnHeader,
                            HeaderCommand = _vm.ColumnButtonClickedCommand,
                        };

                        sunriseHeader.HeaderCommandParameter = sunriseHeader;

                        // In team mode, fields found in the personal channel list are sorted by
                        // their team_ property, following the team values.
                        MCCPTargetsRelatedListSortCmdParam tag = new MCCPTargetsRelatedListSortCmdParam(
                            _channelGroupMyFields.Contains(channelColumn.FieldName) ? "MCCPChannel.team_" + channelColumn.FieldName : "MCCPChannel." + channelColumn.FieldName, -1);
                        sunriseHeader.Tag = tag;
                        headSection.Children.Add(sunriseHeader);
                        Grid.SetRow(sunriseHeader, 1);
                        Grid.SetColumn(sunriseHeader, columnIndex);

                        columnIndex++;
                    }
                }
            }
            else if (!IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(false))
            {
                foreach (MCCPGroupedColumn channelColumn in _vm.ChannelGroupedColumns[false])
                {
                    if (channelColumn.IsSelected == true)
                    {
                        string channelColumnHeader = channelColumn.ColumnDisplayName;

                        ColumnDefinition colDef = new ColumnDefinition();
                        colDef.Width = new GridLength(GetGroupColumnWidth(channelColumn.ColumnName));
                        headSection.ColumnDefinitions.Add(colDef);

                        TortenexSunriseHeader sunriseHeader = new TortenexSunriseHeader()
                        {
                            Header = channelColumnHeader,
                            HeaderCommand = _vm.ColumnButtonClickedCommand,
                        };

                        sunriseHeader.HeaderCommandParameter = sunriseHeader;

                        // In personal mode the sort path is MCCPChannel.<field> as the column
                        // names it, with no team_ swap.
                        MCCPTargetsRelatedListSortCmdParam tag = new MCCPTargetsRelatedListSortCmdParam("MCCPChannel." + channelColumn.FieldName, -1);
                        sunriseHeader.Tag = tag;
                        headSection.Children.Add(sunriseHeader);
                        Grid.SetRow(sunriseHeader, 1);
                        Grid.SetColumn(sunriseHeader, columnIndex);

                        columnIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one group per entry of ProductsGroupedColumns, each laid out like the channel
        /// group: header in row 0, separator over both rows, sub-headers in row 1, advancing
        /// columnIndex. Example: two products with 2 and 0 selected columns add two columns for the
        /// first and nothing for the second.
        /// </summary>
        private void SetUpProductGroupHeader(ref Grid headSection, ref int columnIndex)
        {
            if (_vm != null && _vm.ProductsGroupedColumns != null && _vm.ProductsGroupedColumns.Count > 0)
            {
                for (int i = 0; i < _vm.ProductsGroupedColumns.Count; i++)
                {
                    // ElementAt(i) follows the dictionary's enumeration order.
                    // BuildProductGroupDataTemplate uses the same i as the MCCPProducts index, so
                    // the header and the cells have to enumerate in the same order.
                    Dictionary<bool, List<MCCPGroupedColumn>> productGroupedColumns = _vm.ProductsGroupedColumns.ElementAt(i).Value;

                    int noOfColumn = 0;
                    string groupTitle = string.Empty;

                    if (IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(true))
                    {
                        List<MCCPGroupedColumn> list = productGroupedColumns[true];

                        if (list != null && list.Count > 0)
                        {
                            MCCPGroupedColumn column = list[0];
                            // The title comes from the first column in the list, whether or not
                            // that column is selected.
                            groupTitle = column.GroupHeaderDisplayName;
                        }

                        noOfColumn = productGroupedColumns[true].Where(x => x.IsSelected == true).Count();
                    }
                    else if (!IsTeamActivityOn && productGroupedColumns !=  null && productGroupedColumns.ContainsKey(false))
                    {
                        List<MCCPGroupedColumn> list = productGroupedColumns[false];

                        if (list != null && list.Count > 0)
                        {
                            MCCPGroupedColumn column = list[0];
                            groupTitle = column.GroupHeaderDisplayName;
                        }

                        noOfColumn = productGroupedColumns[false].Where(x => x.IsSelected == true).Count();
                    }

                    // A product group with no selected columns is skipped entirely, with no
                    // header, no separator and no columns.
                    if (noOfColumn == 0)
                    {
                        continue;
                    }

                    Button headerButton = new Button();
                    // The group key rides on the button's Tag so the bound command can tell which
                    // product group was clicked.
                    headerButton.Tag = _vm.ProductsGroupedColumns.ElementAt(i).Key;
                    Binding bd = new Binding();
                    bd.Source = this.DataContext;
                    bd.Path = new PropertyPath("ProductGroupButtonClickedCommand");
                    headerButton.SetBinding(ButtonBase.CommandProperty, bd);

                    Binding cpmdpara = new Binding();
                    cpmdpara.Source = headerButton;
                    headerButton.SetBinding(ButtonBase.CommandParameterProperty, cpmdpara);

                    TextBlock tb = new TextBlock();
                    tb.Inlines.Add(new Run() { Text = groupTitle });
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.Margin = new Thickness(0, 0, 17, 0);

                    TextBlock v2 = new TextBlock()
                    {
                        Text = "",
                        FontFamily = new FontFamily("Segoe UI Symbol"),
                        VerticalAlignment = VerticalAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Foreground = Application.Current.Resources["LightTextGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush,
                        Margin = new Thickness(0, -4, 0, 0)
                    };

                    Grid g = new Grid();
                    g.Children.Add(tb);
                    g.Children.Add(v2);

                    headerButton.Content = g;
                    headerButton.Style = Application.Current.Resources["SunriseColumnHeaderButtonStyle"] as Style;
                    headerButton.Background = Application.Current.Resources["ColorGroupColumnHeader"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                    headerButton.HorizontalAlignment = HorizontalAlignment.Stretch;
                    headerButton.HorizontalContentAlignment = HorizontalAlignment.Center;
                    headerButton.FontFamily = new FontFamily("Segeo UI");
                    headerButton.FontSize = (double)Application.Current.Resources["Sunrise14"];
                    headerButton.FontWeight = FontWeights.Bold;

                    Border headBorder = new Border();
                    headBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
                    headBorder.VerticalAlignment = VerticalAlignment.Stretch;
                    headBorder.Background = Application.Current.Resources["ColorGroupColumnHeader"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                    headBorder.Child = headerButton;

                    headSection.Children.Add(headBorder);

                    Grid.SetRow(headBorder, 0);
                    Grid.SetColumn(headBorder, columnIndex);
                    Grid.SetColumnSpan(headBorder, noOfColumn);

                    Border separateLine = new Border();
                    separateLine.HorizontalAlignment = HorizontalAlignment.Stretch;
                    separateLine.VerticalAlignment = VerticalAlignment.Stretch;
                    separateLine.BorderThickness = new Thickness(1, 0, 1, 0);
                    separateLine.BorderBrush = Application.Current.Resources["LineGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush;

                    headSection.Children.Add(separateLine);

                    Grid.SetRow(separateLine, 0);
                    Grid.SetRowSpan(separateLine, 2);
                    Grid.SetColumn(separateLine, columnIndex);
                    Grid.SetColumnSpan(separateLine, noOfColumn);

                    if (IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(true))
                    {
                        foreach (MCCPGroupedColumn column in productGroupedColumns[true])
                        {
                            if (column.IsSelected == true)
                            {
                                string columnHeader = column.ColumnDisplayName;

                                ColumnDefinition colDef = new ColumnDefinition();
                                colDef.Width = new GridLength(GetGroupColumnWidth(column.ColumnName));
                                headSection.ColumnDefinitions.Add(colDef);

                                TortenexSunriseHeader sunriseHeader = new TortenexSunriseHeader()
                                {
                                    Header = columnHeader,
                                    HeaderCommand = _vm.ColumnButtonClickedCommand,
                                };

                                sunriseHeader.HeaderCommandParameter = sunriseHeader;

                                string fieldName = string.Empty;
                                // Fields starting with ZVOD_PM (any case) are custom fields on the
                                // product and are sorted through the CustomFields indexer.
                                if (column.FieldName.ToUpper().StartsWith("ZVOD_PM"))
                                {
                                    fieldName = "MCCPProducts.CustomFields[\"" + column.FieldName + "\"]";
                                }
                                else
                                {
                                    fieldName = "MCCPProducts." + column.FieldName;
                                }

                                // Unlike page fields, these columns pass GroupProductIndex, so the
                                // sort can tell which product's value to compare.
                                MCCPTargetsRelatedListSortCmdParam tag = new MCCPTargetsRelatedListSortCmdParam(fieldName, column.GroupProductIndex);
                                sunriseHeader.Tag = tag;
                                headSection.Children.Add(sunriseHeader);
                                Grid.SetRow(sunriseHeader, 1);
                                Grid.SetColumn(sunriseHeader, columnIndex);

                                columnIndex++;
                            }
                        }
                    }
                    else if (!IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(false))
                    {
                        foreach (MCCPGroupedColumn column in productGroupedColumns[false])
                        {
                            if (column.IsSelected == true)
                            {
                                string columnHeader = column.ColumnDisplayName;

                                ColumnDefinition colDef = new ColumnDefinition();
                                colDef.Width = new GridLength(GetGroupColumnWidth(column.ColumnName));
                                headSection.ColumnDefinitions.Add(colDef);

                                TortenexSunriseHeader sunriseHeader = new TortenexSunriseHeader()
                                {
                                    Header = columnHeader,
                                    HeaderCommand = _vm.ColumnButtonClickedCommand,
                                };

                                sunriseHeader.HeaderCommandParameter = sunriseHeader;

                                string fieldName = string.Empty;

                                // Same path rules as the team branch. Only the dictionary entry
                                // differs.
                                if (column.FieldName.ToUpper().StartsWith("ZVOD_PM"))
                                {
                                    fieldName = "MCCPProducts.CustomFields[\"" + column.FieldName + "\"]";
                                }
                                else
                                {
                                    fieldName = "MCCPProducts." + column.FieldName;
                                }

                                MCCPTargetsRelatedListSortCmdParam tag = new MCCPTargetsRelatedListSortCmdParam(fieldName, column.GroupProductIndex);
                                sunriseHeader.Tag = tag;
                                headSection.Children.Add(sunriseHeader);
                                Grid.SetRow(sunriseHeader, 1);
                                Grid.SetColumn(sunriseHeader, columnIndex);

                                columnIndex++;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Writes the label with the current count once the header's text block has loaded. This
        /// covers Targets changes raised before the header existed. Example: label Target with an
        /// empty list gives Target (0).
        /// </summary>
        private void _targetColumnHeader_Loaded(object sender, RoutedEventArgs e)
        {
            if (_targetColumnHeaderTextBlock != null && _vm != null)
            {
                _targetColumnHeaderTextBlock.Text = _targetColumnLabel + " (" + _vm.Targets.Count.ToString() + ")";
            }
        }


        /// <summary>
        /// Reacts to the header checkbox. The view model flag is set first, then the whole list is
        /// selected or cleared.
        /// </summary>
        private void _targetColumnHeader_IsSelectedChanged(object sender, EventArgs e)
        {
           TortenexSunriseHeader sunriseHeader = sender as TortenexSunriseHeader;
            if (sunriseHeader != null)
            {
                // SelectAll and DeselectAll raise SelectionChanged, which then updates the view
                // model's selection and the button states.
                _vm.TargetsSelected = sunriseHeader.IsSelected;

                if (sunriseHeader.IsSelected == true)
                {
                    _rl.SelectAll();
                }
                else if (sunriseHeader.IsSelected == false)
                {
                    _rl.DeselectAll();
                }
            }
        }
        #endregion


        #region DataGrid Builder

        /// <summary>
        /// Builds the row template for the scrolling columns as an XElement tree, then parses its
        /// text. The grid's resources supply the ValueConverter, NullToBooleanConverter,
        /// StatusConverter and linkCommand keys that the cell elements refer to. Other
        /// StaticResource keys the cells use are not declared here and resolve from resources
        /// outside the template. All cells go into the single 55-high row, group cells before field
        /// cells.
        /// </summary>
        protected override DataTemplate BuildDataTemplate()
        {
            var template = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "ctrl2", ctrl2),
                new XAttribute(XNamespace.Xmlns + "local2", local2),
                new XElement(xmlns + "Grid",
                    new XAttribute("VerticalAlignment", "Center"),
                    new XElement(xmlns + "Grid.Resources",
                        new XElement(local + "VMValueToViewConverter",
                            new XAttribute(x + "Key", "ValueConverter")
                            ),
                        new XElement(local + "NullToBooleanConverter",
                            new XAttribute(x + "Key", "NullToBooleanConverter")
                            ),
                        new XElement(local2 + "StatusConverter",
                                new XAttribute(x + "Key", "StatusConverter")
                        ),
                        new XElement(vm + "VMRelatedList",
                            new XAttribute(x + "Key", "linkCommand")
                            )
            
                        ),
        
                        new XElement(xmlns + "Grid.RowDefinitions",
                        new XElement(xmlns + "RowDefinition", new XAttribute("Height", "55"))
                    ),
                    new XElement(xmlns + "Grid.ColumnDefinitions")
                )
            );

            // The first Grid among the descendants is the outer template grid, which all columns
            // and cells are added to.
            XElement grid = template.Descendants(xmlns + "Grid").First();
            // Column definitions start empty. Each column added below appends one definition here.
            XElement gridColDef = grid.Element(xmlns + "Grid.ColumnDefinitions");
            // Running column index. It is passed by ref to the group builders and then used for
            // field cells, as columnCount is in SetupHeader.
            int count = 0;

            // Group cells are added first, mirroring SetupHeader, so cell columns keep the same
            // indexes as the header columns.
            if (_vm != null)
            {
                if (_vm.RelatedListType == MCCPTargetRelatedListType.ChannelAndTarget)
                {
                    BuildChannelGroupDataTemplate(ref grid, ref gridColDef, ref count);
                }
                else if (_vm.RelatedListType == MCCPTargetRelatedListType.ProductAndTarget)
                {
                    BuildProductGroupDataTemplate(ref grid, ref gridColDef, ref count);
                }
            }

            // Same skip list as SetupHeader: target__v, name__v, team_ fields and anything ToHide
            // rejects.
            foreach (DescribeFieldConfig field in DescribeControl.PageFields)
            {
                if (field.DefnField != null && field.DefnField.Name == "target__v")
                    continue;

                if (field.DefnField != null && field.DefnField.Name == "name__v")
                    continue;

                if (field.DefnField != null && field.DefnField.Name.StartsWith("team_"))
                    continue;

				if (ToHide(field))
					continue;

				// This must stay the same as the filter in SetupHeader, or the cells will no
				// longer match their headers.
				if (IsTeamActivityOn || !_teamFields.Contains(field.DefnField.Name))
				{
					var gridCol = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", Convert.ToString(GetColumnWidth(field, count))));
					gridColDef.Add(gridCol);

					// count advances even when no element comes back, so the column stays reserved
					// and later cells keep their header's index.
					XElement item = CreateElement(field, count);
					count++;

					if (item != null)
					{
						grid.Add(item);
					}
				}
            }

            // The template is written out as XAML text and parsed. Every prefix it uses has to be
            // declared on the root element, as is done above.
            return XamlReader.Load(template.ToString()) as DataTemplate;
        }

        /// <summary>
        /// Builds the template for the pinned first column: a 52-wide checkbox column and, when a
        /// name column is added, a 220-wide name column. Children are layered in the order they are
        /// added. The transparent button lies over the checkbox, and the links lie over the button,
        /// so the name link can still be clicked on its own.
        /// </summary>
        protected override DataTemplate BuildFirstColumnDataTemplate()
        {
            var template = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "ctrl2", ctrl2),
                new XAttribute(XNamespace.Xmlns + "local2", local2),
                new XElement(xmlns + "Grid",
                    new XAttribute("Background", "{ThemeResource SystemControlBackgroundAltHighBrush}"),
                    new XAttribute("VerticalAlignment", "Center"),
                    new XElement(xmlns + "Grid.Resources",
                        new XElement(local + "VMValueToViewConverter",
                            new XAttribute(x + "Key", "ValueConverter")
                            ),
                        new XElement(local + "NullToBooleanConverter",
                            new XAttribute(x + "Key", "NullToBooleanConverter")
                            ),
                        new XElement(local2 + "StatusConverter",
                                new XAttribute(x + "Key", "StatusConverter")
                        ),
                        new XElement(vm + "VMRelatedList",
                            new XAttribute(x + "Key", "linkCommand")
                            )

                        ),

                        new XElement(xmlns + "Grid.RowDefinitions",
                        new XElement(xmlns + "RowDefinition", new XAttribute("Height", "55"))
                    ),
                    new XElement(xmlns + "Grid.ColumnDefinitions")
                )
            );

            XElement grid = template.Descendants(xmlns + "Grid").First();
            XElement gridColDef = grid.Element(xmlns + "Grid.ColumnDefinitions");
            // 52 is the checkbox part of the 272 set on the target header.
            XElement col1 = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "52"));
            gridColDef.Add(col1);

            // Spans both columns and draws only its right edge, the line between the pinned column
            // and the scrolling cells.
            XElement separateLine = new XElement(xmlns + "Border",
                new XAttribute("Grid.ColumnSpan", 2),
                new XAttribute("BorderThickness", "0,0,1,0"),
                new XAttribute("BorderBrush", "{StaticResource LineGrey}"),
                new XAttribute("HorizontalAlignment", "Stretch"),
                new XAttribute("VerticalAlignment", "Stretch")
                );
            grid.Add(separateLine);

            // No Grid.Column is set, so the checkbox sits in column 0. Its binding is OneWay and
            // the button added next covers it, so it only shows the row's IsSelected.
            XElement checkboxg = new XElement(xmlns + "Grid",
                new XElement(xmlns + "CheckBox",
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("HorizontalAlignment", "Center"),
                new XAttribute("MinWidth", "10"),
                new XAttribute("Padding", "0"),
                new XAttribute("Margin", "0"),
                new XAttribute("IsChecked", "{Binding IsSelected, Mode=OneWay}")
                )
            );
            grid.Add(checkboxg);

            // The button is transparent and spans both columns, so a tap anywhere in the cell
            // reaches FirstColumnGridTappedCommand. It reaches the command through an element
            // named targetGrid, which has to exist in the visual tree.
            XElement buttong = new XElement(xmlns + "Button",
                new XAttribute("Command", "{Binding DataContext.FirstColumnGridTappedCommand, ElementName=targetGrid}"),
                new XAttribute("CommandParameter", "{Binding }"),
                new XAttribute("Grid.ColumnSpan", "2"),
                new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
            );
            grid.Add(buttong);

            // When the describe result or its field list is missing, no name column is added and
            // the template has only the 52 column.
            global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult sobjInfo = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan_target__v");
            if (sobjInfo != null && sobjInfo.Fields != null)
            {
                // With child accounts, two hyperlinks share the name column. Their visibility
                // depends on Model.IsChildAccount, so exactly one of them shows for each row.
                if (!VMMCCPTargets.IsChildAccountSupported)
                {
                    // Without child accounts, the name column needs a target__v field in the
                    // describe. The child-account branch below adds the column without that check.
                    var fld = sobjInfo.Fields.Where(x => x.Name == "target__v").FirstOrDefault();

                    if (fld != null)
                    {
                        XElement col2 = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "220"));
                        gridColDef.Add(col2);

                        XElement field = CreateTargetFieldHyperlinkElement();


                        if (field != null)
                        {
                            grid.Add(field);
                        }
                    }
                }
                else
                {
                    XElement col2 = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "220"));
                    gridColDef.Add(col2);

                    // true adds the account-name link shown for ordinary rows. false adds the
                    // parent-child name link shown for child rows.
                    XElement field = CreateTargetFieldHyperlinkElementForChildAccount(true);
                    if (field != null)
                    {
                        grid.Add(field);
                    }

                    field = CreateTargetFieldHyperlinkElementForChildAccount(false);
                    if (field != null)
                    {
                        grid.Add(field);
                    }
                }
            }

            return XamlReader.Load(template.ToString()) as DataTemplate;
        }


        /// <summary>
        /// A read-only checkbox for a boolean page field, bound one way to
        /// Model.&lt;BindProperty&gt;. IsEnabled false keeps it from being toggled.
        /// </summary>
        private XElement CreateMCCPTargetCheckboxElement(DescribeFieldConfig field, int gridCount)
        {
            return new XElement(xmlns + "CheckBox",
                    new XAttribute("HorizontalAlignment", "Left"),
                    new XAttribute("VerticalAlignment", "Center"),
                    new XAttribute("Grid.Column", gridCount),
                    new XAttribute("IsEnabled", false),
                    new XAttribute("Margin", "15,0,0,0"),
                    new XAttribute("IsChecked", "{Binding Path=Model." + field.BindProperty + " ,Mode=OneWay}")
            );
        }
        /// <summary>
        /// Cell counterpart of SetupChannelGroupHeader. It counts the same selected columns, adds a
        /// separator spanning them from the starting count, then adds one column and cell per
        /// selected column. count ends just past the group. With no selected columns it adds
        /// nothing, as the header does.
        /// </summary>
        private void BuildChannelGroupDataTemplate(ref XElement gridnode, ref XElement gridColDefnode, ref int count)
        {
            int noOfColumn = 0;
            if (IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(true))
            {
                noOfColumn = _vm.ChannelGroupedColumns[true].Where(x => x.IsSelected == true).Count();
            }
            else if (!IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(false))
            {
                noOfColumn = _vm.ChannelGroupedColumns[false].Where(x => x.IsSelected == true).Count();
            }
            // Mirrors SetupChannelGroupHeader, so no cells are added when no header columns were
            // added.
            if (noOfColumn == 0)
            {
                return;
            }

            XElement channelGroupSeparateLine = new XElement(xmlns + "Border",
                new XAttribute("Grid.Column", count),
                new XAttribute("Grid.ColumnSpan", noOfColumn),
                new XAttribute("BorderThickness", "1,0,1,0"),
                new XAttribute("BorderBrush", "{StaticResource LineGrey}"),
                new XAttribute("HorizontalAlignment", "Stretch"),
                new XAttribute("VerticalAlignment", "Stretch")
                );
            gridnode.Add(channelGroupSeparateLine);

            if (IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(true))
            {
                foreach (MCCPGroupedColumn channelColumn in _vm.ChannelGroupedColumns[true])
                {
                    if (channelColumn.IsSelected == true)
                    {
                        var gridCol = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", Convert.ToString(GetGroupColumnWidth(channelColumn.ColumnName))));
                        gridColDefnode.Add(gridCol);

                        XElement item = CreateChannelGroupedElement(channelColumn.FieldName, count);
                        count++;

                        if (item != null)
                        {
                            gridnode.Add(item);
                        }
                    }
                }
            }
            else if (!IsTeamActivityOn && _vm != null && _vm.ChannelGroupedColumns != null && _vm.ChannelGroupedColumns.ContainsKey(false))
            {
                foreach (MCCPGroupedColumn channelColumn in _vm.ChannelGroupedColumns[false])
                {
                    if (channelColumn.IsSelected == true)
                    {
                        var gridCol = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", Convert.ToString(GetGroupColumnWidth(channelColumn.ColumnName))));
                        gridColDefnode.Add(gridCol);

                        XElement item = CreateChannelGroupedElement(channelColumn.FieldName, count);
                        count++;

                        if (item != null)
                        {
                            gridnode.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cell counterpart of SetUpProductGroupHeader. For each product group with selected
        /// columns, it adds a spanning separator, then one column and cell per selected column,
        /// advancing count. Skipped groups still use up their i, so each later group's cells bind
        /// to MCCPProducts at that group's own position.
        /// </summary>
        private void BuildProductGroupDataTemplate(ref XElement gridnode, ref XElement gridColDefnode, ref int count)
        {
            if (_vm != null && _vm.ProductsGroupedColumns != null && _vm.ProductsGroupedColumns.Count > 0)
            {
                for (int i = 0; i < _vm.ProductsGroupedColumns.Count; i++)
                {
                    Dictionary<bool, List<MCCPGroupedColumn>> productGroupedColumns = _vm.ProductsGroupedColumns.ElementAt(i).Value;

                    int noOfColumn = 0;

                    if (IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(true))
                    {
                        noOfColumn = productGroupedColumns[true].Where(x => x.IsSelected == true).Count();
                    }
                    else if (!IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(false))
                    {
                        noOfColumn = productGroupedColumns[false].Where(x => x.IsSelected == true).Count();
                    }

                    // The same skip as in SetUpProductGroupHeader, which keeps the columns in
                    // line.
                    if (noOfColumn == 0)
                    {
                        continue;
                    }

                    XElement productGroupSeparateLine = new XElement(xmlns + "Border",
                        new XAttribute("Grid.Column", count),
                        new XAttribute("Grid.ColumnSpan", noOfColumn),
                        new XAttribute("BorderThickness", "1,0,1,0"),
                        new XAttribute("BorderBrush", "{StaticResource LineGrey}"),
                        new XAttribute("HorizontalAlignment", "Stretch"),
                        new XAttribute("VerticalAlignment", "Stretch")
                        );
                    gridnode.Add(productGroupSeparateLine);

                    if (IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(true))
                    {
                        foreach (MCCPGroupedColumn column in productGroupedColumns[true])
                        {
                            if (column.IsSelected == true)
                            {
                                var gridCol = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", Convert.ToString(GetGroupColumnWidth(column.ColumnName))));
                                gridColDefnode.Add(gridCol);

                                // i is the index into the row's MCCPProducts and matches the group
                                // order used for the headers.
                                XElement item = CreateProductGroupedElement(column.FieldName, count, i);
                                count++;

                                if (item != null)
                                {
                                    gridnode.Add(item);
                                }
                            }
                        }
                    }
                    else  if (!IsTeamActivityOn && productGroupedColumns != null && productGroupedColumns.ContainsKey(false))
                    {
                        foreach (MCCPGroupedColumn column in productGroupedColumns[false])
                        {
                            if (column.IsSelected == true)
                            {
                                var gridCol = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", Convert.ToString(GetGroupColumnWidth(column.ColumnName))));
                                gridColDefnode.Add(gridCol);

                                XElement item = CreateProductGroupedElement(column.FieldName, count, i);
                                count++;

                                if (item != null)
                                {
                                    gridnode.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Every field column gets STANDARD_COLUMN_WIDTH, whatever the field or index. The header
        /// and cell builders both call this, so any per-field width returned here applies to both.
        /// </summary>
        protected override int GetColumnWidth(DescribeFieldConfig field, int columnIndex)
        {
            return STANDARD_COLUMN_WIDTH;
        }
        /// <summary>
        /// Every group column is 220 wide, whatever the field.
        /// </summary>
        private int GetGroupColumnWidth(string fieldName)
        {
            return 220;
        }

        private int GetGroupColumnScoreBarMaxWidth(string fieldName)
        {
            // For a score bar, 70 is taken from the column width, for example 220 - 70 = 150.
            return GetGroupColumnWidth(fieldName) - 70;
        }

        private int GetScoreBarMaxWidth(DescribeFieldConfig field, int columnIndex)
        {
            return GetColumnWidth(field, columnIndex) - 70;
        }

        /// <summary>
        /// Name link for rows when child accounts are off. It sits in column 1, shows
        /// Account.formatted_name__v, and its command gets Account.id. NameClickedCommand is looked
        /// up on the row item.
        /// </summary>
        private XElement CreateTargetFieldHyperlinkElement()
        {
            return new XElement(xmlns + "HyperlinkButton",
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
                                    new XAttribute("Grid.Column", 1),
                                    new XAttribute("Content", "{Binding Path=Account.formatted_name__v,Mode=OneWay}"),
                                    new XAttribute("Command", "{Binding NameClickedCommand}"),
                                    new XAttribute("CommandParameter", "{Binding Account.id}")
                        );
        }

        /// <summary>
        /// Returns one of two links for column 1. true gives the account-name link, visible when
        /// Model.IsChildAccount is false, with Account.id as its parameter. false gives the
        /// parent_child_name__v link, visible when that flag is true, with ChildAccount.id as its
        /// parameter.
        /// </summary>
        private XElement CreateTargetFieldHyperlinkElementForChildAccount(bool isNormalAccount)
        {
            XElement newElement = null;
            if (isNormalAccount)
            {
                newElement = new XElement(xmlns + "HyperlinkButton",
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
                                    new XAttribute("Grid.Column", 1),
                                    new XAttribute("Content", "{Binding Account, Mode=OneWay, Converter = {StaticResource ValueConverter}, ConverterParameter = account__v.formatted_name__v}"),
                                    new XAttribute("Command", "{Binding NameClickedCommand}"),
                                    new XAttribute("CommandParameter", "{Binding Account.id}"),
                                    new XAttribute("Visibility", "{Binding Model.IsChildAccount, Mode=OneWay, Converter = {StaticResource InvertedBooleanToVisibilityConverter}}")
                        );
            }
            else
            {
                newElement = new XElement(xmlns + "HyperlinkButton",
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
                                    new XAttribute("Grid.Column", 1),
                                    new XAttribute("Content", "{Binding Model, Mode=OneWay, Converter = {StaticResource ValueConverter}, ConverterParameter = mc_cycle_plan_target__v.parent_child_name__v}"),
                                    new XAttribute("Command", "{Binding NameClickedCommand}"),
                                    new XAttribute("CommandParameter", "{Binding ChildAccount.id}"),
                                    new XAttribute("Visibility", "{Binding Model.IsChildAccount, Mode=OneWay, Converter = {StaticResource BooleanToVisibilityConverter}}")
                        );
            }
            return newElement;
        }

        private XElement CreateTargetFieldTextElement()
        {
            return new XElement(xmlns + "TextBlock",
                                new XAttribute("Text", "{Binding Path=Account, Mode=OneWay, Converter = {StaticResource ValueConverter}, ConverterParameter = Account.formatted_name__v}"),
                                new XAttribute("Grid.Column", 1),
                                new XAttribute("TextWrapping", "Wrap"),
                                new XAttribute("TextTrimming", "WordEllipsis"),
                                new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Margin", "15,0,0,0")
                            );
        }

        private XElement CreateTargetFieldTextElementForChildAccount(bool isNormalAccount)
        {
            XElement newElement = null;
            if (isNormalAccount)
            {
                newElement = new XElement(xmlns + "TextBlock",
                                new XAttribute("Text", "{Binding Path=Account, Mode=OneWay, Converter = {StaticResource ValueConverter}, ConverterParameter = Account.formatted_name__v}"),
                                new XAttribute("Grid.Column", 1),
                                new XAttribute("TextWrapping", "Wrap"),
                                new XAttribute("TextTrimming", "WordEllipsis"),
                                new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Margin", "15,0,0,0"),
                                new XAttribute("Visibility", "{Binding Model.IsChildAccount, Mode=OneWay, Converter = {StaticResource InvertedBooleanToVisibilityConverter}}")
                            );
            }
            else
            {
                newElement = new XElement(xmlns + "TextBlock",
                                new XAttribute("Text", "{Binding Model, Mode=OneWay, Converter = {StaticResource ValueConverter}, ConverterParameter = mc_cycle_plan_target__v.parent_child_name__v}"),
                                new XAttribute("Grid.Column", 1),
                                new XAttribute("TextWrapping", "Wrap"),
                                new XAttribute("TextTrimming", "WordEllipsis"),
                                new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Margin", "15,0,0,0"),
                                new XAttribute("Visibility", "{Binding Model.IsChildAccount, Mode=OneWay, Converter = {StaticResource BooleanToVisibilityConverter}}")
                            );
            }

            return newElement;
        }
        #endregion

        #region Template

        /// <summary>
        /// View is inherited and is given the view model's Targets collection. Without a view model
        /// nothing is bound and the list stays empty.
        /// </summary>
        internal override void BindItemsSource()
        {

            if (_vm != null)
            {
                View.ItemsSource = _vm.Targets;
            }
        }

		/// <summary>
		/// Builds a text cell whose converter parameter names both object and field. Example: with
		/// team activity on, channel_interactions_goal__v on mc_cycle_plan_target__v gives
		/// ConverterParameter mc_cycle_plan_target__v.team_channel_interactions_goal__v. Number
		/// fields get a margin of 16 on both sides, others only on the left.
		/// </summary>
		protected override XElement CreateTextBlockElement(DescribeFieldConfig field, int gridCount)
		{
			Field fld = field.DefnField;
			string fieldName = string.Empty;

			// In team mode, personal fields display their team_ counterpart instead.
			if (IsTeamActivityOn && _myFields.Contains(fld.Name))
			{
				fieldName = "team_" + fld.Name;
			}
			else
			{
				fieldName = fld.Name;
			}

			return new XElement(xmlns + "TextBlock",
				new XAttribute("Text", "{Binding Model, Mode=OneWay ,Converter = {StaticResource ValueConverter} ,ConverterParameter =" + DescribeControl.ObjectName + "." + fieldName + "}"),
				new XAttribute("Grid.Column", gridCount),
				new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
				new XAttribute("Margin", field.DefnField.IsNumberFieldType ? "16,0,16,0" : "16,0,0,0")
			);
		}

		/// <summary>
		/// Text cell bound to the row's MCCPChannel, with mc_cycle_plan_channel__v.&lt;field&gt; as
		/// converter parameter. There is no team_ swap here, because the field name comes from the
		/// dictionary entry chosen for the current mode.
		/// </summary>
		private XElement CreateGroupedChannelTextBlockElement(string field, int gridCount)
        {
            return new XElement(xmlns + "TextBlock",
                                    new XAttribute("Text",
                                        "{Binding MCCPChannel, Mode=OneWay ,Converter = {StaticResource ValueConverter} ,ConverterParameter =mc_cycle_plan_channel__v." + field + "}"),
                                    new XAttribute("Grid.Column", gridCount),
                                    new XAttribute("TextWrapping", "Wrap"),
                                    new XAttribute("TextTrimming", "WordEllipsis"),
                                    new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Margin", "15,0,15,0")
            );
        }

        /// <summary>
        /// Binds to one element of the row's MCCPProducts. Example: productIndex 2 and
        /// detail_priority__v give a binding on MCCPProducts[2] with ConverterParameter
        /// mc_cycle_plan_product__v.detail_priority__v.
        /// </summary>
        private XElement CreateGroupedProductTextBlockElement(string field, int gridCount, int productIndex)
        {
            return new XElement(xmlns + "TextBlock",
                                    new XAttribute("Text",
                                        "{Binding MCCPProducts[" + Convert.ToString(productIndex) + "], Mode=OneWay ,Converter = {StaticResource ValueConverter} ,ConverterParameter =mc_cycle_plan_product__v." + field + "}"),
                                    new XAttribute("Grid.Column", gridCount),
                                    new XAttribute("TextWrapping", "Wrap"),
                                    new XAttribute("TextTrimming", "WordEllipsis"),
                                    new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Margin", "15,0,15,0")
            );
        }

        /// <summary>
        /// Read-only checkbox for a boolean product field, built from the same MCCPProducts[index]
        /// binding as the text cell.
        /// </summary>
        private XElement CreatePMPullinCheckboxElement(string field, int gridCount, int productIndex)
        {
            return new XElement(xmlns + "CheckBox",
                                    new XAttribute("HorizontalAlignment", "Left"),
                                    new XAttribute("VerticalAlignment", "Center"),
                                    new XAttribute("Grid.Column", gridCount),
                                    new XAttribute("IsEnabled", false),
                                    new XAttribute("Margin", "15,0,0,0"),
                                    new XAttribute("IsChecked",
                                        "{Binding MCCPProducts[" + Convert.ToString(productIndex) + "], Mode=OneWay ,Converter = {StaticResource ValueConverter} ,ConverterParameter =mc_cycle_plan_product__v." + field + "}")
                            );
        }

        /// <summary>
        /// The four attainment names become score bars. Every other channel field becomes a text
        /// cell.
        /// </summary>
        private XElement CreateChannelGroupedElement(string field, int count)
        {
            if (field == "channel_attainment__v" || field == "product_attainment__v" || field == "team_channel_attainment__v" || field == "team_product_attainment__v")
            {
                return CreateGroupedChannelScorebarElement(field, count);
            }
            else
            {
                return CreateGroupedChannelTextBlockElement(field, count);
            }
        }

        /// <summary>
        /// Tests run in order. Attainment fields become score bars before any metadata lookup.
        /// Boolean product fields then become checkboxes, and everything else becomes a text cell.
        /// </summary>
        private XElement CreateProductGroupedElement(string field, int count, int productIndex)
        {
            if (field == "channel_attainment__v" || field == "product_attainment__v" || field == "team_channel_attainment__v" || field == "team_product_attainment__v")
            {
                return CreateGroupedProductScorebarElement(field, count, productIndex);
            }

            if (IsPMPullinCheckbox(field))
            {
                return CreatePMPullinCheckboxElement(field, count, productIndex);
            }
            else
            {
                return CreateGroupedProductTextBlockElement(field, count, productIndex);
            }
        }

        /// <summary>
        /// True only when metadata describes the field on mc_cycle_plan_product__v with type
        /// Boolean. An unknown field gives false and so becomes a text cell.
        /// </summary>
        private bool IsPMPullinCheckbox(string field)
        {
            bool IsPMPullinCheckbox = false;

            var fieldDefn = _metadataProvider.GetFieldDefn("mc_cycle_plan_product__v", field, true);

            if (fieldDefn != null && fieldDefn.Type == FieldType.Boolean)
            {
                IsPMPullinCheckbox = true;
            }

            return IsPMPullinCheckbox;
        }

        /// <summary>
        /// Chooses the cell for a page field in this order: an attainment field gives a score bar,
        /// a reference field gives a link built by CreateReferenceElement, a boolean gives a
        /// read-only checkbox, and anything else a text cell. Example: a field whose ReferenceTo is
        /// person__sys is not a reference here and falls through to the boolean or text test.
        /// </summary>
        internal override XElement CreateElement(DescribeFieldConfig field, int count)
		{
			XElement newElement = null;
			Field fld = field.DefnField;
			bool hyperlinkable = fld.IsUrl || (DescribeControl.ObjectName.Equals("address__v") && fld.Name.Equals("map__v"));

			// A reference needs a ReferenceTo other than person__sys and an outbound relationship
			// name.
			bool isReferenceField = !string.IsNullOrEmpty(fld.ReferenceTo) && !string.Equals(fld.ReferenceTo, "person__sys") && fld.RelationshipOutboundName != null;

			if (fld != null)
			{
				// Attainment fields always become score bars, even when they would otherwise count
				// as references.
				if (fld.Name == "channel_attainment__v" || fld.Name == "product_attainment__v"
					|| fld.Name == "team_channel_attainment__v" || fld.Name == "team_product_attainment__v")
				{
					return CreateScorebarElement(field, count);
				}
			}

			if (isReferenceField)
			{
				string commandParameter = "";

				if (isReferenceField)
				{
					//handle reference fields only handling AR number
					if (VMMCCPTargets.IsChildAccountSupported && fld.Name == "location__v")
					{
						// With child accounts, location__v reads References from the model. Other
						// references read References from the row item.
						commandParameter = "{Binding Path=Model.References[" + fld.RelationshipOutboundName + "]}";
					}
					else
					{
						// Example: a relationship named abc__vr gives {Binding
						// Path=References[abc__vr]}.
						commandParameter = "{Binding Path=References[" + fld.RelationshipOutboundName + "]}";
					}
				}
				else
				{
					commandParameter = "{Binding}";
				}

				newElement = CreateReferenceElement(field, count, commandParameter);
			}
			else if (fld.Type == FieldType.Boolean)
			{
				newElement = CreateMCCPTargetCheckboxElement(field, count);
			}
			else
			{
				// NOTE: clicking on a textblock (even with hyperlink-able) does not bring up the related object, whereas the reference field
				// has their own related objects.
				newElement = CreateTextBlockElement(field, count);
			}
			return newElement;
		}

		/// <summary>
		/// Wraps the reference cell in its own grid at the given column. When the field has a
		/// ReferenceTo, a not-available text is added first. Then one of three elements follows: a
		/// plain text block when NotHyperlinkAble returns true, a link bound through Model for
		/// location__v with child accounts, or a link bound on the row item. Each shows only when
		/// its value is not empty.
		/// </summary>
		protected override XElement CreateReferenceElement(DescribeFieldConfig field, int gridCount, string cmdParameter)
		{
			bool hyperlinkable = NotHyperlinkAble(field.DefnField);
			XElement newElement = new XElement(xmlns + "Grid", new XAttribute("Grid.Column", gridCount));

			// The text comes from the message catalog, with Not Available passed as the default.
			string notAvailable = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");
			if (!String.IsNullOrEmpty(field.DefnField.ReferenceTo))
			{
				// The visibility binding has no path, so the converter gets the whole row item.
				// Its parameter joins the field name and the relationship name with a bar, as in
				// <field>|<relationship>.
				XElement notAvailElement = new XElement(xmlns + "TextBlock",
					new XAttribute("Text", notAvailable),
					new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
					new XAttribute("FontStyle", "Italic"),
					new XAttribute("Visibility", $"{{Binding Converter={{StaticResource NotAvailableStringVisibilityConverter}}, ConverterParameter=\"{field.DefnField.Name}|{field.DefnField.RelationshipOutboundName}\"}}")
				);
				newElement.Add(notAvailElement);
			}

			if (hyperlinkable)
			{
				string bindableName = string.Format("{{Binding Path={0},Mode=OneWay}}", field.BindProperty);
				XElement hyperlinkElement = new XElement(xmlns + "TextBlock",
					new XAttribute("Text", bindableName),
					new XAttribute("TextWrapping", "Wrap"),
					new XAttribute("TextTrimming", "WordEllipsis"),
					new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
					new XAttribute("HorizontalAlignment", "Left"),
					new XAttribute("VerticalAlignment", "Center"),
					new XAttribute("Margin", "15,0,0,0"),
					new XAttribute("Visibility", $"{{Binding {field.BindProperty}, Converter={{StaticResource EmptyToVisibilityConverter}}}}")
				);
				newElement.Add(hyperlinkElement);
			}
			else if (VMMCCPTargets.IsChildAccountSupported && field.DefnField.Name == "location__v")
			{
				// Content and visibility read Model.<BindProperty>, matching the Model.References
				// parameter that CreateElement builds for this case.
				XElement buttonElement = new XElement(xmlns + "HyperlinkButton",
					new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
					new XAttribute("HorizontalAlignment", "Left"),
					new XAttribute("VerticalAlignment", "Center"),
					new XAttribute("Margin", "15,0,0,0"),
					new XAttribute("Content", "{Binding Path=Model." + field.BindProperty + " ,Mode=OneWay}"),
					new XAttribute("Grid.Column", gridCount),
					new XAttribute("Command", "{Binding Source={StaticResource linkCommand}, Path=CommandOpenObject}"),
					new XAttribute("CommandParameter", cmdParameter),
					new XAttribute("Visibility", $"{{Binding Model.{field.BindProperty}, Converter={{StaticResource EmptyToVisibilityConverter}}}}")
				);
				newElement.Add(buttonElement);
			}
			else
			{
				// Both link cases open the object through CommandOpenObject on the linkCommand
				// resource declared in the template.
				XElement buttonElement = new XElement(xmlns + "HyperlinkButton",
					new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
					new XAttribute("HorizontalAlignment", "Left"),
					new XAttribute("VerticalAlignment", "Center"),
					new XAttribute("Margin", "15,0,0,0"),
					new XAttribute("Content", "{Binding Path=" + field.BindProperty + " ,Mode=OneWay}"),
					new XAttribute("Grid.Column", gridCount),
					new XAttribute("Command", "{Binding Source={StaticResource linkCommand}, Path=CommandOpenObject}"),
					new XAttribute("CommandParameter", cmdParameter),
					new XAttribute("Visibility", $"{{Binding {field.BindProperty}, Converter={{StaticResource EmptyToVisibilityConverter}}}}")
				);
				newElement.Add(buttonElement);
			}
			return newElement;
		}

		/// <summary>
		/// Score and NoGoals both bind MCCPChannel.&lt;field&gt;, with NoGoals going through
		/// NullToBooleanConverter. Status binds the matching status field. Example:
		/// team_channel_attainment__v binds Status to MCCPChannel.team_channel_status__v.
		/// </summary>
		private XElement CreateGroupedChannelScorebarElement(string field, int count)
        {
            return new XElement(ctrl2 + "MCCPScoreBarControl",
                new XAttribute("Status", "{Binding MCCPChannel." + GetStatusBindingFieldName(field) + ", Converter={StaticResource StatusConverter}}"),
                new XAttribute("Score", "{Binding MCCPChannel." + field + ", Mode=OneWay}"),
                new XAttribute("NoGoals", "{Binding MCCPChannel." + field + ", Mode=OneWay, Converter={StaticResource NullToBooleanConverter}}"),
                new XAttribute("Grid.Column", count),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("Margin", "15,0,0,0")
            );
        }

        /// <summary>
        /// Same bindings as the channel score bar, on MCCPProducts at productIndex. Example:
        /// productIndex 1 and product_attainment__v bind Status to
        /// MCCPProducts[1].product_status__v.
        /// </summary>
        private XElement CreateGroupedProductScorebarElement(string field, int count, int productIndex)
        {
            return new XElement(ctrl2 + "MCCPScoreBarControl",
                new XAttribute("Status", "{Binding MCCPProducts[" + Convert.ToString(productIndex) + "]." + GetStatusBindingFieldName(field) + ", Converter={StaticResource StatusConverter}}"),
                new XAttribute("Score", "{Binding MCCPProducts[" + Convert.ToString(productIndex) + "]." + field + ", Mode=OneWay}"),
                new XAttribute("NoGoals", "{Binding MCCPProducts[" + Convert.ToString(productIndex) + "]." + field + ", Mode=OneWay, Converter={StaticResource NullToBooleanConverter}}"),
                new XAttribute("Grid.Column", count),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("Margin", "15,0,0,0")
            );
        }

        /// <summary>
        /// Score bar for a target-level attainment field. Example: with team activity on,
        /// channel_attainment__v binds Score and NoGoals to Model.team_channel_attainment__v and
        /// Status to Model.team_channel_status__v. With it off, both use the plain names.
        /// </summary>
        private XElement CreateScorebarElement(DescribeFieldConfig field, int count)
        {
			Field fld = field.DefnField;
			string fieldName = string.Empty;

			if (IsTeamActivityOn && _myFields.Contains(fld.Name))
			{
				fieldName = "team_" + fld.Name;
			}
			else
			{
				fieldName = fld.Name;
			}

			return new XElement(ctrl2 + "MCCPScoreBarControl",
                new XAttribute("Status", "{Binding Model." + GetStatusBindingFieldName(fld) + ", Converter={StaticResource StatusConverter}}"),
                new XAttribute("Score", "{Binding Model." + fieldName + ", Mode=OneWay}"),
                new XAttribute("NoGoals", "{Binding Model." + fieldName + ", Mode=OneWay, Converter={StaticResource NullToBooleanConverter}}"),
                new XAttribute("Grid.Column", count),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("Margin", "15,0,0,0")
            );
        }

        /// <summary>
        /// Field overload, used for target-level score bars. It follows IsTeamActivityOn, so for
        /// the two attainment fields the status field matches the attainment field the score is
        /// bound to.
        /// </summary>
        private string GetStatusBindingFieldName(Field fld)
        {
            string fieldName = string.Empty;

            if (fld != null)
            {
                // Returns an empty string for any field other than the two attainment fields. It
                // also returns an empty string in team mode when the field is not in _myFields.
                switch (fld.Name)
                {
                    case "channel_attainment__v":
                        if (IsTeamActivityOn && _myFields.Contains(fld.Name))
                        {
                            fieldName = "team_channel_status__v";
                        }
                        else if (!IsTeamActivityOn)
                        {
                            fieldName = "channel_status__v";
                        }
                        break;

                    case "product_attainment__v":
                        if (IsTeamActivityOn && _myFields.Contains(fld.Name))
                        {
                            fieldName = "team_product_status__v";
                        }
                        else if (!IsTeamActivityOn)
                        {
                            fieldName = "product_status__v";
                        }
                        break;

                    default:
                        break;
                }
            }

            return fieldName;

        }

        /// <summary>
        /// String overload, used for grouped columns. It ignores the team flag, because the name
        /// passed in already carries any team_ prefix. Example: team_product_attainment__v gives
        /// team_product_status__v.
        /// </summary>
        private string GetStatusBindingFieldName(string fieldName)
        {
            string statusFieldName = string.Empty;

            // Maps each attainment field, personal or team, to its matching status field. Any
            // other field gives an empty string.
            if (!string.IsNullOrEmpty(fieldName))
            {
                switch (fieldName)
                {
                    case "channel_attainment__v":
                        statusFieldName = "channel_status__v";
                        break;
                    case "product_attainment__v":
                        statusFieldName = "product_status__v";
                        break;
                    case "team_channel_attainment__v":
                        statusFieldName = "team_channel_status__v";
                        break;
                    case "team_product_attainment__v":
                        statusFieldName = "team_product_status__v";
                        break;
                }
            }

            return statusFieldName;
        }

        #endregion
    }
}
