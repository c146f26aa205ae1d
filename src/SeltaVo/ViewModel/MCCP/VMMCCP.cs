/*
 * Loads the multichannel cycle plans, picks one to show, and builds the Details, Status and
 * Targets areas for it. The constructor runs InitializeData, which queries and sorts the plans and
 * then assigns CurrentMCCyclePlan. That setter records the plan id in the repository, rebuilds the
 * detail sections and the Status and Targets data through GetMCCPData, and then rebuilds the
 * sunrisebar headers. Tab changes come from the relay commands into SelectedMCCPTab, which also
 * marks the matching sunrisebar header. Once RegisterMessage has been called, a row chosen in the
 * Status area moves the Targets picklists to the matching channel or product and switches to the
 * Targets tab.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Attributes;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Metadata;
using CommonServiceLocator;
using WinUI = Microsoft.UI.Xaml;
using WinUIControls = Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using System;
using SQLite;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.MCCP
{
    public class VMMCCP : VMBase
    {

        /// <summary>
        /// Header strip for the tabs, rebuilt by InitSunrisebar on every plan change; each header's
        /// CommandPath names one of the select commands below.
        /// </summary>
        public VMSunrisebar VMSunrisebar { get; } = new VMSunrisebar();

        private MCCPTab _selectedMccpTab;
        private VMMCCyclePlan _currentMCCyclePlan;
        private WinUIControls.StackPanel _detailSections;
        private VMMCCPStatus _vmStatus;
        private VMMCCPTargets _vmTargets;
        /// <summary>
        /// Starts true; InitializeData sets it false when the query returns exactly one plan.
        /// </summary>
        private bool _HasMoreThanOneMCCP = true;
        private bool _ShowTargetsTab = false;
        /// <summary>
        /// Last computed Status tab visibility; the ShowStatusTab getter overwrites it whenever
        /// VMStatus exists, so this stored value only matters while VMStatus is null.
        /// </summary>
        private WinUI.Visibility _ShowStatusTab = WinUI.Visibility.Collapsed;
        private double _MaxTitleWidth = 0;
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        private bool _isViewFlyoutOpen;
        private RelayCommand _selectDetailsCommand;
        private RelayCommand _selectStatusCommand;
        private RelayCommand _selectTargetsCommand;

        public VMMCCP() : base()
        {
            // Object name set before loading; it matches the object queried in InitializeData.
            SObjectName = "mc_cycle_plan__v";
            InitializeData();
        }
        public MCCPTab SelectedMCCPTab
        {
            get => _selectedMccpTab;
            // The header names passed below must equal the Name values given to the headers in
            // InitSunrisebar ("Details", "Status", "Targets"), otherwise no header is marked.
            set
            {
                _selectedMccpTab = value;
                RaisePropertyChanged("SelectedMCCPTab");
                if (_selectedMccpTab == MCCPTab.Details)
                {
                    VMSunrisebar.SelectHeaderByName("Details");
                }
                else if (_selectedMccpTab == MCCPTab.Status)
                {
                    VMSunrisebar.SelectHeaderByName("Status");
                }
                else if (_selectedMccpTab == MCCPTab.Targets)
                {
                    VMSunrisebar.SelectHeaderByName("Targets");
                }
            }
        }

        public List<VMMCCyclePlan> MCCPListData
        {
            get; set;
        }

        public VMMCCyclePlan CurrentMCCyclePlan
        {
            get => _currentMCCyclePlan;
            set
            {
                _currentMCCyclePlan = value;
                // Stores the plan id, or an empty string when there is no plan or no underlying
                // record, before GetMCCPData runs, so code reading it during that load sees the
                // new id.
                Repository.RepoMCCP.CyclePlanIdState = (_currentMCCyclePlan == null || _currentMCCyclePlan.CyclePlan == null) ? string.Empty : _currentMCCyclePlan.CyclePlan.id;
                RaisePropertyChanged("CurrentMCCyclePlan");
                RaisePropertyChanged("TerritoryHeaderText");
                // GetMCCPData must run before InitSunrisebar: InitSunrisebar reads ShowStatusTab,
                // which depends on the Status data GetMCCPData fills; the reverse order would
                // build headers from the previous plan's data.
                GetMCCPData();
                InitSunrisebar();
            }
        }

        public WinUIControls.StackPanel DetailSections
        {
            get => _detailSections;
            set
            {
                _detailSections = value;
                RaisePropertyChanged("DetailSections");
            }
        }

        public VMMCCPStatus VMStatus
        {
            get => _vmStatus;
            set
            {
                _vmStatus = value;
                RaisePropertyChanged("VMStatus");
            }
        }

        public VMMCCPTargets VMTargets
        {
            get => _vmTargets;
            set
            {
                _vmTargets = value;
                RaisePropertyChanged("VMTargets");
            }
        }

        //Display labels
        public string MyActivityLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MCCP_MY_ACTIVITY, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "My Activity");
            }
        }

        public string TeamActivityLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MCCP_TEAM_ACTIVITY, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Team Activity");
            }
        }

        public string TodayLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("TODAY", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Today");
            }
        }

        public string DetailLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("DETAILS_TAB", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Details");
            }
        }

        public string TerritoryHeaderText
        {
            get
            {
                // The territory is passed as the argument for the {0} placeholder in the default
                // text; a null result becomes an empty string.
                var result = MessageManager.getMessageCatalogWithDefault(
                    "TERRITORY_LABEL",
                    MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                    "Territory {0}",
                    CurrentMCCyclePlan?.CyclePlan?.territory__v) ?? "";
                if (CurrentMCCyclePlan?.CyclePlan is not null)
                {
                    if (!string.IsNullOrEmpty(CurrentMCCyclePlan.CyclePlan.ownerid__v))
                    {
                        // The owner's name is appended only when the plan has an owner id, that id
                        // differs from the logged-in user, and the name lookup returns text,
                        // giving for example "Territory 101 (owner name)".
                        if (MUser.LoginUser.id != CurrentMCCyclePlan.CyclePlan.ownerid__v)
                        {
                            var ownerName = _metadataDbService.GetObjectNameFromId("user__sys", CurrentMCCyclePlan.CyclePlan.ownerid__v);
                            if (!string.IsNullOrEmpty(ownerName))
                            {
                                result = result + " (" + ownerName + ")";
                            }
                        }

                    }
                }
                return result;
            }
        }

        public bool HasMoreThanOneMCCP
        {
            get => _HasMoreThanOneMCCP;
            set
            {
                _HasMoreThanOneMCCP = value;
                RaisePropertyChanged("HasMoreThanOneMCCP");
            }
        }

        public WinUI.Visibility ShowStatusTab
        {
            // Recomputed on every read while VMStatus exists: Visible only when the channel list
            // view has at least one row, otherwise Collapsed. Reading it stores the result but
            // raises no change notification; GetMCCPData does that by assigning the property to
            // itself.
            get
            {
                if (VMStatus != null)
                {
                    if (VMStatus.VMColumnData != null && VMStatus.VMColumnData.VMChannelListView != null && VMStatus.VMColumnData.VMChannelListView.ListViewDataSource.Count > 0)
                    {
                        _ShowStatusTab = WinUI.Visibility.Visible;
                    }
                    else
                    {
                        _ShowStatusTab = WinUI.Visibility.Collapsed;
                    }
                }

                return _ShowStatusTab;
            }
            set
            {
                _ShowStatusTab = value;
                RaisePropertyChanged("ShowStatusTab");
            }
        }

        public bool ShowTargetsTab
        {
            get => _ShowTargetsTab;
            // Hiding the Targets tab sends selection back to Details whenever the current tab is
            // not Details, so a selected Status tab also moves to Details.
            set
            {
                _ShowTargetsTab = value;
                RaisePropertyChanged("ShowTargetsTab");
                if (_ShowTargetsTab == false && SelectedMCCPTab != MCCPTab.Details)
                {
                    SelectedMCCPTab = MCCPTab.Details;
                }
            }
        }

        public double MaxTitleWidth
        {
            get => _MaxTitleWidth;
            set
            {
                _MaxTitleWidth = value;
                RaisePropertyChanged("MaxTitleWidth");
            }
        }

        public bool IsViewFlyoutOpen
        {
            get { return _isViewFlyoutOpen; }
            set { SetProperty(ref _isViewFlyoutOpen, value); }
        }

        public RelayCommand SelectDetailsCommand
        {
            get
            {
                // Each command is created on first read and the same instance is returned
                // afterwards.
                if (_selectDetailsCommand == null)
                    _selectDetailsCommand = new RelayCommand(() => SelectedMCCPTab = MCCPTab.Details);
                return _selectDetailsCommand;
            }
        }

        public RelayCommand SelectStatusCommand
        {
            get
            {
                if (_selectStatusCommand == null)
                    _selectStatusCommand = new RelayCommand(() => SelectedMCCPTab = MCCPTab.Status);
                return _selectStatusCommand;
            }
        }

        public RelayCommand SelectTargetsCommand
        {
            get
            {
                if (_selectTargetsCommand == null)
                    _selectTargetsCommand = new RelayCommand(() => SelectedMCCPTab = MCCPTab.Targets);
                return _selectTargetsCommand;
            }
        }

        public void RegisterMessage()
        {
            // Pair with UnregisterMessage, which removes the same handler for this instance.
            Utils.MCCPStatusToTargetsMessage.Register(this, OnMCCPStatusToTargetsMessage);
        }

        public void UnregisterMessage()
        {
            Utils.MCCPStatusToTargetsMessage.UnRegister(this, OnMCCPStatusToTargetsMessage);
        }

        private void InitSunrisebar()
        {
            // Headers are cleared and rebuilt: Details always, Status only when ShowStatusTab is
            // Visible, Targets only when ShowTargetsTab is true; each IsSelected reflects the tab
            // selected at this moment.
            VMSunrisebar.ParentVM = this;
            VMSunrisebar.SunrisebarHeaders.Clear();
            VMSunrisebarItem headerDetails = new VMSunrisebarItem()
            {
                Name = "Details",
                Header = MessageManager.getMessageCatalogWithDefault("DETAILS_TAB", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Details"),
                IsSelected = SelectedMCCPTab == MCCPTab.Details,
                CommandPath = "SelectDetailsCommand"
            };
            VMSunrisebar.SunrisebarHeaders.Add(headerDetails);
            if (ShowStatusTab == WinUI.Visibility.Visible)
            {
                VMSunrisebarItem headerStatus = new VMSunrisebarItem()
                {
                    Name = "Status",
                    Header = MessageManager.getMessageCatalogWithDefault("STATUS_TAB", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Status"),
                    IsSelected = SelectedMCCPTab == MCCPTab.Status,
                    CommandPath = "SelectStatusCommand"
                };
                VMSunrisebar.SunrisebarHeaders.Add(headerStatus);
            }
            if (ShowTargetsTab == true)
            {
                VMSunrisebarItem headerTargets = new VMSunrisebarItem()
                {
                    Name = "Targets",
                    Header = MessageManager.getMessageCatalogWithDefault("TARGETS_TAB", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Targets"),
                    IsSelected = SelectedMCCPTab == MCCPTab.Targets,
                    CommandPath = "SelectTargetsCommand"
                };
                VMSunrisebar.SunrisebarHeaders.Add(headerTargets);
            }
        }

        /// <summary>
        /// Maps a Status row to a Targets picklist selection; the row and VMTargets must both be
        /// present, otherwise nothing happens.
        /// </summary>
        private void OnMCCPStatusToTargetsMessage(StatusRow info)
        {
            try
            {
                if (info != null && VMTargets != null)
                {
                    bool foundInItems = false;
                    // Channel rows match the first channel whose ChannelName equals the row's
                    // Label; the field picklist is then reset to its first entry.
                    if (info.IsChannel && VMTargets.ChannelPickList != null && VMTargets.ChannelPickList.Count > 0)
                    {
                        for (int iChannelItem = 0; iChannelItem < VMTargets.ChannelPickList.Count; iChannelItem++)
                        {
                            if (VMTargets.ChannelPickList[iChannelItem].ChannelName == info.Label)
                            {
                                foundInItems = true;
                                VMTargets.ChangeSelectedChannelPickListIndex(iChannelItem);
                                VMTargets.SelectedFieldPickListIndex = 0;
                                break;
                            }
                        }
                    }
                    else if (!info.IsChannel)
                    {
                        // For product rows the channel picklist is reset to its first entry before
                        // searching, so this change stays even when no product matches.
                        VMTargets.ChangeSelectedChannelPickListIndex(0);
                        if (VMTargets.ProductPickList != null && VMTargets.ProductPickList.Count > 0)
                        {
                            for (int iProductItem = 0; iProductItem < VMTargets.ProductPickList.Count; iProductItem++)
                            {
                                Repository.MCCPProductPickListItem product = VMTargets.ProductPickList[iProductItem];
                                // A product matches only when both ProductIds are non-empty and
                                // equal and the GroupIds are either both empty or both equal; a
                                // row with ProductId P1 and no group skips a P1 entry that has
                                // group G.
                                if (product != null && !string.IsNullOrEmpty(product.ProductId) && !string.IsNullOrEmpty(info.ProductId))
                                {
                                    if (string.IsNullOrEmpty(info.GroupId) && string.IsNullOrEmpty(product.GroupId) && product.ProductId == info.ProductId)
                                    {
                                        foundInItems = true;
                                        VMTargets.SelectedProductPickListIndex = iProductItem;
                                        break;
                                    }
                                    else if (!string.IsNullOrEmpty(info.GroupId) && !string.IsNullOrEmpty(product.GroupId) && product.GroupId == info.GroupId && product.ProductId == info.ProductId)
                                    {
                                        foundInItems = true;
                                        VMTargets.SelectedProductPickListIndex = iProductItem;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    // On a match the filters are cleared and the Targets data is reapplied, and
                    // the Targets tab is selected only when it is shown.
                    if (foundInItems == true)
                    {
                        if (VMTargets.Filters != null) VMTargets.Filters.Clear();
                        if (VMTargets.SelectedFilters != null) VMTargets.SelectedFilters.Clear();
                        VMTargets.OnApplyCommand(false);
                        if (ShowTargetsTab == true && SelectedMCCPTab != MCCPTab.Targets)
                        {
                            SelectedMCCPTab = MCCPTab.Targets;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private void InitializeData()
        {
            // Without a describe result for the object, MCCPListData stays null and no plan is
            // selected, so no detail, Status or Targets data is built.
            if (MetadataProvider.GetDescribeObjectResult("mc_cycle_plan__v") == null)
            {
                return;
            }

            Repository.IDataService instance = Repository.DataServiceFactory.GetInstance();
            instance.ObjectName = "mc_cycle_plan__v";
            instance.SelectFields = new HashSet<string>
            {
                "id",
                "object_type__v",
                "end_date__v",
                "territory__v"
            };
            instance.Execute(true);

            MCCPListData = new List<VMMCCyclePlan>();
            // Plans are sorted by end date with the latest first, then by territory, then by name,
            // and each record is wrapped as a view-state cycle plan with links disabled.
            foreach (MMCCyclePlan item1 in from x in instance.GetSObjects()
                                           orderby ((MMCCyclePlan)x).end_date__v descending, ((MMCCyclePlan)x).territory__v, ((MMCCyclePlan)x).name__v
                                           select x)
            {
                VMMCCyclePlan item = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                    .CreateInstance(item1.id, "mc_cycle_plan__v", item1.object_type__v, eObjectState.View) as VMMCCyclePlan;
                item.DisableLink = true;
                MCCPListData.Add(item);
            }

            // Selection order: the plan whose id equals the active-plan option; otherwise the
            // first plan with status in_progress__v whose start and end dates include today;
            // otherwise the first plan in sort order, which has the latest end date. An empty list
            // leaves CurrentMCCyclePlan unset.
            if (MCCPListData.Count > 0)
            {
                if (MCCPListData.Count == 1)
                {
                    HasMoreThanOneMCCP = false;
                }
                VMMCCyclePlan currentCyclePlanActive = MCCPListData.Where(x => x.CyclePlan != null && x.CyclePlan.id == Settings.TortenexOptions.getVodOption(Settings.TortenexOptions.ACTIVEMCCPPLAN)).FirstOrDefault();
                if (currentCyclePlanActive != null)
                {
                    CurrentMCCyclePlan = currentCyclePlanActive;
                }
                else
                {
                    VMMCCyclePlan currentCyclePlanInProgress = MCCPListData.Where(x => x.CyclePlan != null && x.CyclePlan.mc_cycle_plan_status__v == "in_progress__v" && x.CyclePlan.start_date__v.HasValue && x.CyclePlan.start_date__v.Value.Date <= DateTime.Today && x.CyclePlan.end_date__v.HasValue && x.CyclePlan.end_date__v.Value.Date >= DateTime.Today).FirstOrDefault();
                    if (currentCyclePlanInProgress != null)
                    {
                        CurrentMCCyclePlan = currentCyclePlanInProgress;
                    }
                    else
                    {
                        CurrentMCCyclePlan = MCCPListData[0];
                    }
                }
            }
        }

        private void GetMCCPData()
        {
            // Does nothing until a plan with an underlying record is selected.
            if (CurrentMCCyclePlan == null || CurrentMCCyclePlan.CyclePlan == null)
            {
                return;
            }
            GetCyclePlanDetails(CurrentMCCyclePlan);

            // Status area
            if (VMStatus == null)
            {
                // The Status and Targets view models are created on first use and reused; later
                // plans are just assigned to them.
                VMStatus = new VMMCCPStatus(this);
            }
            VMStatus.VMMCCyclePlan = CurrentMCCyclePlan;
            // Assigning the property to itself re-reads the getter against the new plan's Status
            // data, stores the result and raises the change notification.
            ShowStatusTab = ShowStatusTab;
            // A selected Status tab that is now collapsed falls back to Details.
            if (SelectedMCCPTab == MCCPTab.Status && _ShowStatusTab == WinUI.Visibility.Collapsed)
            {
                SelectedMCCPTab = MCCPTab.Details;
            }
            // End of Status area

            //Targets area
            if (VMTargets == null)
            {
                VMTargets = new VMMCCPTargets(this);
            }
            VMTargets.VMCyclePlan = CurrentMCCyclePlan;
            // End of Targets area
        }

        /// <summary>
        /// The page configuration comes from the parameter's record type and state, while the
        /// page's data context and each section are bound to CurrentMCCyclePlan.
        /// </summary>
        private void GetCyclePlanDetails(VMMCCyclePlan currentCyclePlan)
        {
            var tortenexPageConfiguration = DescribePageBuilder.CreatePageConfig(
                "mc_cycle_plan__v",
                currentCyclePlan.RecordTypeId,
                currentCyclePlan.VMState);

            TortenexPage tortenexPage = tortenexPageConfiguration.CreateTortenexPage(null);
            tortenexPage.DataContext = CurrentMCCyclePlan;
            tortenexPage.InitControls(true);
            // The page is 48 narrower than the window, matching the 24 left and 24 right margins
            // given to each section below.
            tortenexPage.PageWidth = App.Window.Bounds.Width - 48.0;

            WinUIControls.StackPanel viewDetailStackPanel = new WinUIControls.StackPanel();

            foreach (TortenexSection vSection in tortenexPage.VSections)
            {
                WinUI.FrameworkElement element = vSection.BuildToggleSection(new WinUI.Thickness(24, 0, 24, 10),
                    CurrentMCCyclePlan, true, TypographyThemeResourceKey.SubtitleBold);

                // Sections that produce no element are skipped; the finished panel replaces
                // DetailSections in one assignment.
                if (element != null)
                {
                    viewDetailStackPanel.Children.Add(element);
                }
            }

            DetailSections = viewDetailStackPanel;
        }
    }
}
