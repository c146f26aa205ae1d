/*
 * Lets the user pick a plan, then a channel, then a product, with each choice filling the next
 * combo box, and writes the chosen ids into the MCCP part of a filter item that the embedded
 * filter-items control uses for its field rows. InitializeMccpData fills the plan list and
 * restores the combo boxes from saved data, and the three SelectionChanged handlers then rebuild
 * the later choices whenever the user changes one. The _isProgrammaticalUpdate flag keeps those
 * handlers idle while UpdateControlFromData sets selections in code. The visibility properties
 * raise PropertyChanged so that bindings can show the channel, product and field sections once
 * earlier choices exist.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.Settings;
using SeltaVo.View.Controls.SchedulerSidebar;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.SchedulerSidebar;

/// <summary>
/// SidebarFilterMccpConfigCtrl.
/// </summary>
public sealed partial class SidebarFilterMccpConfigCtrl : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Raised by each property setter below, so bound indexes and section visibility in the view
    /// follow the new values.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Captions come from the message catalog, and each placeholder is the "Select" text plus that
    /// caption; the product caption is the metadata label of the product field. The plan display
    /// path is set later, in InitializeAvailableFields.
    /// </summary>
    public SidebarFilterMccpConfigCtrl()
    {
        InitializeComponent();

        // Initialize strings
        var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        string msgSelectLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT, MessageCatalogConstants.MSG_CAT_COMMON,
            "Select");
        txtPlan.Text = MessageManager.getMessageCatalogWithDefault("MCCP_PLAN", "Multichannel", "Plan");
        cmbPlan.PlaceholderText = msgSelectLabel + " " + txtPlan.Text;

        txtChannel.Text = MessageManager.getMessageCatalogWithDefault("MCCP_CHANNEL", "Multichannel", "Channel");
        cmbChannel.PlaceholderText = msgSelectLabel + " " + txtChannel.Text;
        cmbChannel.DisplayMemberPath = "Label";

        txtProduct.Text = metadataProvider.GetObjectFieldLabel("product__v", "mc_cycle_product__v", "");
        cmbProduct.PlaceholderText = msgSelectLabel + " " + txtProduct.Text;
        cmbProduct.DisplayMemberPath = "Label";
        cmbProduct.SelectedTextPath = "Label";
        // Product entries flagged as category section headers are shown as group headers in the
        // picker.
        cmbProduct.IsHeaderMemberPath = nameof(SidebarDisplayConfiguration.IsCategorySectionHeader);
    }

    /// <summary>
    /// -1 is the ComboBox value for no selection, so nothing is selected until data is applied.
    /// </summary>
    private int _selectedPlanIndex = -1;

    public int SelectedPlanIndex
    {
        get => _selectedPlanIndex;
        set { _selectedPlanIndex = value; OnPropertyChanged(); }
    }

    private int _selectedChannelIndex = -1;
    public int SelectedChannelIndex
    {
        get => _selectedChannelIndex;
        set { _selectedChannelIndex = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// These start true, but InitializeAvailableFields and UpdateControlFromData set them false
    /// before any data is shown.
    /// </summary>
    private bool _isChannelVisible = true;
    public bool IsChannelVisible
    {
        get => _isChannelVisible;
        private set { _isChannelVisible = value; OnPropertyChanged(); }
    }

    private bool _isProductVisible = true;
    public bool IsProductVisible
    {
        get => _isProductVisible;
        private set { _isProductVisible = value; OnPropertyChanged(); }
    }

    private bool _isFieldValueVisible = true;
    public bool IsFieldValueVisible
    {
        get => _isFieldValueVisible;
        private set { _isFieldValueVisible = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Holds the plan, channel and product ids being edited. InitializeAvailableFields replaces it
    /// with a new instance, so anything holding the earlier instance does not see later edits.
    /// </summary>
    public SidebarFilterItem MccpFilterItem { get; set; } = null!;
    /// <summary>
    /// True while code sets combo selections, so the SelectionChanged handlers skip those changes
    /// instead of clearing the data being restored.
    /// </summary>
    private bool _isProgrammaticalUpdate;
    private VMSchedulerAccountsBase _vm = null!;

    /// <summary>
    /// Passes straight through to the embedded filter-items control.
    /// </summary>
    public double MaxContentHeight
    {
        get => mccpFilterItemsCtrl.MaxContentHeight;
        set => mccpFilterItemsCtrl.MaxContentHeight = value;
    }

    /// <summary>
    /// Re-runs initialization with the view model stored by an earlier InitializeMccpData call.
    /// </summary>
    private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        InitializeMccpData(_vm);
    }

    /// <summary>
    /// Order matters: InitializeAvailableFields must fill cmbPlan first, because
    /// UpdateControlFromData looks up the saved PlanId in cmbPlan.ItemsSource.
    /// </summary>
    public void InitializeMccpData(VMSchedulerAccountsBase vm)
    {
        _vm = vm;
        MccpFilterItem = _vm.DataBookmarks.SelectedBookmark.SidebarFilterItems.FirstOrDefault(x => x.HasValidMccpTableName)!;
        // A separate item marked as MCCP, used to seed the control and then handed to UpdateData.
        var modelItem = new SidebarFilterItem(MccpFilterItem) { IsMccpItem = true };
        InitializeAvailableFields(modelItem);
        UpdateControlFromData(modelItem);
        // By this point MccpFilterItem is the new item built in InitializeAvailableFields, not the
        // bookmark's own item found above.
        MccpFilterItem.UpdateData(modelItem, true);
    }

    /// <summary>
    /// Only display items with HasMCCP are offered as plans. When _vm is null, the list for a
    /// non-child account view is used.
    /// </summary>
    private void InitializeAvailableFields(SidebarFilterItem filterItem)
    {
        // Populate with available plans
        var planList = VMSchedulerConfigureDisplayItem.GetConfigItems(_vm?.LastSelectedViewProvider.AccountView.IsChildAccountView ?? false)
            .Where(x => x.HasMCCP).ToList();

        // Clone
        MccpFilterItem = new SidebarFilterItem(filterItem);

        cmbPlan.DisplayMemberPath = "Label";
        cmbPlan.ItemsSource = planList;

        // This first setup passes true; every later re-initialization in this control passes
        // false.
        mccpFilterItemsCtrl.InitFilterFields(_vm, true, MccpFilterItem);

        IsChannelVisible = false;
        IsProductVisible = false;
        IsFieldValueVisible = false;
    }
    /// <summary>
    /// Resets every combo box and hides all sections, then rebuilds from the item. For example, a
    /// saved PlanId matching the second plan gives index 1. If the saved ChannelId is then not
    /// found, the channel index is -1, so the product list stays empty and the field section stays
    /// hidden, while the channel and product sections are still shown because a plan was found.
    /// </summary>
    private void UpdateControlFromData(SidebarFilterItem filterItem)
    {
        _isProgrammaticalUpdate = true;

        // Reset the UI
        cmbPlan.SelectedItem = null;
        cmbChannel.ItemsSource = null;
        cmbChannel.SelectedItem = null;
        cmbProduct.ItemsSource = null;
        cmbProduct.SelectedItem = null;

        IsChannelVisible = false;
        IsProductVisible = false;
        IsFieldValueVisible = false;

        // Update from the data
        if (filterItem.MCCP.HasData)
        {
            // Works only when ItemsSource is a List, which the ToList in InitializeAvailableFields
            // ensures.
            if (cmbPlan.ItemsSource is List<VMSchedulerConfigureDisplayItem> planList)
            {
                var selectedPlanIndex = planList.FindIndex(x => x.MCCPConfiguration.PlanId == filterItem.MCCP.PlanId);
                cmbPlan.SelectedIndex = selectedPlanIndex;

                if (selectedPlanIndex >= 0)
                {
                    cmbChannel.ItemsSource = planList[selectedPlanIndex].Channels;
                    var selectedChannelIndex = planList[selectedPlanIndex].Channels.FindIndex(x => x.MCCPConfiguration.ChannelId == filterItem.MCCP.ChannelId);
                    cmbChannel.SelectedIndex = selectedChannelIndex;
                    if (selectedChannelIndex >= 0)
                    {
                        //populate items for product from the detail group
                        var selectedPlan = cmbPlan.SelectedItem as VMSchedulerConfigureDisplayItem;
                        // The product list depends on both the selected channel and the selected
                        // plan's id.
                        var productList = SidebarDisplayConfiguration.GetProductList(cmbChannel.SelectedItem as SidebarDisplayConfiguration, selectedPlan?.MCCPConfiguration.PlanId);
                        cmbProduct.ItemsSource = productList;
                        if (productList is not null && productList.Any())
                        {
                            // When no product matches the saved ProductId, the selection stays
                            // null.
                            var selectedProduct = productList.FirstOrDefault(x => x.MCCPConfiguration.ProductId == filterItem.MCCP.ProductId);

                            cmbProduct.SelectedItem = selectedProduct;
                        }

                        // Enable the fields
                        IsFieldValueVisible = true;
                    }
                }
                if (selectedPlanIndex >= 0)
                {
                    IsChannelVisible = true;
                    IsProductVisible = true;
                }
            }
        }
        // The flag is cleared only after the inner control is re-initialized, so the handlers
        // ignore every selection made above.
        mccpFilterItemsCtrl.InitFilterFields(_vm, false, MccpFilterItem);
        _isProgrammaticalUpdate = false;
    }

    public void RefreshFilterAssignments()
    {
        mccpFilterItemsCtrl.RefreshFilterAssignments();
    }

    /// <summary>
    /// Every returned line gets the current MCCP ids copied onto it, so all lines carry the same
    /// plan, channel and product.
    /// </summary>
    public List<SidebarFilterItem> GetCurrentFilterLines(bool bValidOnly = false)
    {
        var currentFilterLines = mccpFilterItemsCtrl.GetCurrentFilterLines(bValidOnly);
        foreach (SidebarFilterItem currentFilterLine in currentFilterLines)
        {
            currentFilterLine.MCCP.CopyFrom(MccpFilterItem.MCCP);
        }

        return currentFilterLines;
    }

    /// <summary>
    /// A new plan clears all MCCP data and the inner field rows, then selects the plan's first
    /// channel. Because the flag is false here, that selection normally fires
    /// cmbChannel_SelectionChanged, which fills the products.
    /// </summary>
    private void cmbPlan_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isProgrammaticalUpdate)
        {
            return;
        }

        // Reset UI
        IsChannelVisible = false;
        IsProductVisible = false;
        IsFieldValueVisible = false;

        MccpFilterItem.ClearData(true);

        cmbChannel.SelectedItem = null;
        cmbProduct.SelectedItem = null;
        mccpFilterItemsCtrl.Clear();

        var selectedModel = cmbPlan.SelectedItem as VMSchedulerConfigureDisplayItem;

        if (selectedModel is not null)
        {
            MccpFilterItem.MCCP.PlanId = selectedModel.MCCPConfiguration.PlanId;

            cmbChannel.ItemsSource = selectedModel.Channels;
            cmbChannel.SelectedItem = selectedModel.Channels.FirstOrDefault();
            IsChannelVisible = true;
        }

    }

    /// <summary>
    /// ChannelId is emptied first, so it stays empty when no channel or plan is selected.
    /// </summary>
    private void cmbChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isProgrammaticalUpdate)
        {
            return;
        }

        MccpFilterItem.MCCP.ChannelId = "";
        cmbProduct.ItemsSource = null;
        cmbProduct.SelectedItem = null;
        IsFieldValueVisible = false;

        mccpFilterItemsCtrl.Clear();

        var selectedModel = cmbChannel.SelectedItem as SidebarDisplayConfiguration;
        if (selectedModel is not null)
        {
            VMSchedulerConfigureDisplayItem? selectedPlan = cmbPlan.SelectedItem as VMSchedulerConfigureDisplayItem;
            if (selectedPlan is not null)
            {

                //Populate cmbProduct
                var selectedChannel = selectedPlan.Channels[cmbChannel.SelectedIndex];
                MccpFilterItem.MCCP.ChannelId = selectedChannel.MCCPConfiguration.ChannelId;
                var productList = SidebarDisplayConfiguration.GetProductList(selectedModel, selectedPlan.MCCPConfiguration.PlanId);
                cmbProduct.ItemsSource = productList;
                cmbProduct.SelectedItem = productList.FirstOrDefault();

                mccpFilterItemsCtrl.InitFilterFields(_vm, false, MccpFilterItem);

                // Enable the fields
                IsFieldValueVisible = true;
            }
        }
        // The product section is shown only when the product source is a non-empty List.
        IsProductVisible = cmbProduct.ItemsSource is List<SidebarDisplayConfiguration> productList2 && productList2.Any();

    }

    /// <summary>
    /// A product change clears all MCCP data, then sets the plan, channel and product ids again
    /// from the three combo boxes, and only when all three have a selection.
    /// </summary>
    private void cmbProduct_SelectionChanged(object sender, ValuePickerWithGroupsSelectionChangedEventArgs e)
    {
        if (_isProgrammaticalUpdate)
        {
            return;
        }

        MccpFilterItem.ClearData(true);
        IsFieldValueVisible = false;
        mccpFilterItemsCtrl.Clear();

        var selectedModel = cmbPlan.SelectedItem as VMSchedulerConfigureDisplayItem;
        if (selectedModel is not null)
        {
            var selectedProd = cmbProduct.SelectedItem as SidebarDisplayConfiguration;
            if (selectedProd is not null)
            {
                var selectedChannel = cmbChannel.SelectedItem as SidebarDisplayConfiguration;
                if (selectedChannel is not null)
                {
                    MccpFilterItem.MCCP.PlanId = selectedModel.MCCPConfiguration.PlanId;
                    MccpFilterItem.MCCP.ChannelId = selectedChannel.MCCPConfiguration.ChannelId;
                    MccpFilterItem.MCCP.ProductId = selectedProd.MCCPConfiguration.ProductId;
                    // The "all products" entry is stored as an empty ProductId instead of its own
                    // id.
                    if (selectedProd.ObjectApiName == "mc_cycle_product_all")
                    {
                        MccpFilterItem.MCCP.ProductId = "";
                    }

                    mccpFilterItemsCtrl.InitFilterFields(_vm, false, MccpFilterItem);

                    IsFieldValueVisible = true;
                }
            }
        }
    }

    /// <summary>
    /// Clears the data and the inner rows, then runs UpdateControlFromData on the cleared item,
    /// which empties the combo boxes and hides the sections.
    /// </summary>
    public void Clear()
    {
        MccpFilterItem.ClearData(true);
        mccpFilterItemsCtrl.Clear();
        UpdateControlFromData(MccpFilterItem);
    }
}
