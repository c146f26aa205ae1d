/*
 * Code-behind for a popup panel where the user chooses what the scheduler sidebar displays. On
 * load it fills an object picker from the config items and restores the object, channel, product
 * and field saved in the selected bookmark's sidebar display configuration. Object and TSF items
 * show a flat field list. MCCP items use cascading pickers: a channel change rebuilds the
 * products, and a product change rebuilds the grouped field list. A chosen field goes to the view
 * model's ChangeDisplayConfiguration and the popup closes, while a flag set by the field
 * dropdown's open and close events keeps changes made by code from being applied.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Controls.SchedulerSidebar;
using CommonServiceLocator;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class SidebarConfigCtrl
    {
        /// <summary>
        /// Assigned with an as-cast in the constructor, so it is null when the argument is not a
        /// VMSchedulerSidebarAccounts.
        /// </summary>
        private VMSchedulerSidebarAccounts _vm;
        /// <summary>
        /// The popup hosting this control; setting its IsOpen to false after a field is applied
        /// closes the panel.
        /// </summary>
        private Popup _popupCaller;
        // Track dropdown open events to know if selection change was user-initiated
        private bool _wasMCCPFieldsDropDownOpenByUser = false;

        public SidebarConfigCtrl(VMSchedulerAccountsBase vm, Popup popupCaller)
        {
            _vm = vm as VMSchedulerSidebarAccounts;
            // DataContext and the popup are assigned before InitializeComponent, so both are
            // already set while the XAML content is built.
            DataContext = _vm;
            _popupCaller = popupCaller;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //On the top of the container (so that Popups are not clipped)
            //Proper way to do it is to open a separate window or content dialog
            rootGrid.Translation = new System.Numerics.Vector3(0, 0, 16);

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            txtTitle.Text = MessageManager.getMessageCatalogWithDefault("CONFIGURE_DISPLAY", "Common", "Display by");
            txtChannel.Text = MessageManager.getMessageCatalogWithDefault("MCCP_CHANNEL", "Multichannel", "Channel");
            // The product label comes from field metadata, with an empty default, unlike the other
            // labels, which use catalog messages.
            txtProduct.Text = metadataProvider.GetObjectFieldLabel("product__v", "mc_cycle_product__v", "");
            txtMCCPFields.Text = MessageManager.getMessageCatalogWithDefault("DISPLAY_BY", "Common", "Display by");

            // The child-account-view flag picks which config items are offered; when _vm is null
            // the flag falls back to false.
            var objects = VMSchedulerConfigureDisplayItem.GetConfigItems(_vm?.LastSelectedViewProvider.AccountView.IsChildAccountView ?? false);
            // Clearing ItemsSource first makes the combo drop any earlier items before the new
            // list is bound.
            cmbObjects.ItemsSource = null;
            cmbObjects.ItemsSource = objects;
            cmbObjects.DisplayMemberPath = "Label";
            cmbObjects.PlaceholderText = MessageManager.getMessageCatalogWithDefault("select_object__v", "core2__v", "Select object");

            // Both field panels start hidden; cmbObjects_SelectionChanged, raised when
            // SelectObject sets SelectedItem, shows the one that fits the selected item's type.
            listFields.Visibility = Visibility.Collapsed;
            stackPanelMCCP.Visibility = Visibility.Collapsed;

            var selectedObject = SelectObject();

            if (selectedObject != null)
            {
                // MCCP selection runs first so the channel and product are chosen and
                // cmbMCCPFields is filled before SelectField searches its ItemsSource for the
                // saved field.
                SelectMCCPConfiguration(selectedObject);
                SelectField(selectedObject);
            }
        }

        /// <summary>
        /// Returns the first combo item that matches the saved configuration and selects it. MCCP
        /// items match only on PlanId, and other items match on ObjectApiName. With no match it
        /// falls back to the first item, and it returns null when the combo is empty.
        /// </summary>
        private VMSchedulerConfigureDisplayItem SelectObject()
        {
            var currentConfig = _vm.DataBookmarks.SelectedBookmark.SidebarDisplayConfiguration;
            foreach (VMSchedulerConfigureDisplayItem item in cmbObjects.Items)
            {
                if (item.ItemType == SchedulerConfigureDisplayItemType.MCCP)
                {
                    // A plan mismatch skips the item entirely, so an MCCP item is never matched by
                    // ObjectApiName.
                    if (item.MCCPConfiguration.PlanId != currentConfig.MCCPConfiguration.PlanId)
                        continue;
                    cmbObjects.SelectedItem = item;
                    return item;
                }

                if (item.ObjectApiName == currentConfig.ObjectApiName)
                {
                    cmbObjects.SelectedItem = item;
                    return item;
                }
            }

            if (cmbObjects.Items.Count > 0)
            {
                cmbObjects.SelectedItem = cmbObjects.Items[0];
                return cmbObjects.SelectedItem as VMSchedulerConfigureDisplayItem;
            }

            return null;
        }

        private void cmbObjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VMSchedulerConfigureDisplayItem configItem = cmbObjects.SelectedItem as VMSchedulerConfigureDisplayItem;
            if (configItem != null)
            {
                // Object and TSF items share the same flat field list and are handled the same
                // way.
                if (configItem.ItemType == SchedulerConfigureDisplayItemType.Object ||
                    configItem.ItemType == SchedulerConfigureDisplayItemType.TSF)
                {
                    listFields.Visibility = Visibility.Visible;
                    stackPanelMCCP.Visibility = Visibility.Collapsed;
                    listFields.ItemsSource = configItem.Fields;
                    listFields.DisplayMemberPath = "Label";
                    SelectField(configItem);
                }
                else if (configItem.ItemType == SchedulerConfigureDisplayItemType.MCCP)
                {
                    // Always hide the object list as we will show the combined list
                    // with category headers and indented fields.
                    listFields.Visibility = Visibility.Collapsed;
                    stackPanelMCCP.Visibility = Visibility.Visible;

                    cmbChannel.DisplayMemberPath = "Label";
                    cmbChannel.ItemsSource = configItem.Channels;

                    // Selecting the first channel raises cmbChannel_SelectionChanged, which
                    // rebuilds the product list and, when there are no products, the field list.
                    if (configItem.Channels.Count > 0)
                        cmbChannel.SelectedItem = configItem.Channels[0];

                    // The product currently selected in cmbProduct, or null, narrows the fields
                    // offered for the plan and channel.
                    PopulateMccpFieldsComboBox(configItem, cmbProduct.SelectedItem as SidebarDisplayConfiguration);
                    SelectField(configItem);
                }
            }
        }

        /// <summary>
        /// Restores the saved field for the selected item. For Object and TSF, FindIndex returns -1
        /// on no match, which clears the list selection. For MCCP, category header rows are
        /// skipped, and the result is null when no row matches or the ItemsSource is not a List.
        /// </summary>
        private void SelectField(VMSchedulerConfigureDisplayItem selectedItem)
        {
            var currentConfig = _vm.DataBookmarks.SelectedBookmark?.SidebarDisplayConfiguration;

            if (selectedItem.ItemType == SchedulerConfigureDisplayItemType.Object ||
                    selectedItem.ItemType == SchedulerConfigureDisplayItemType.TSF)
            {
                var idx = selectedItem.Fields.FindIndex(x => x.ObjectApiName == currentConfig.ObjectApiName && x.FieldApiName == currentConfig.FieldApiName);
                listFields.SelectedIndex = idx;
            }
            else if (selectedItem.ItemType == SchedulerConfigureDisplayItemType.MCCP)
            {
                var item = (cmbMCCPFields.ItemsSource as List<SidebarDisplayConfiguration>)?.
                    FirstOrDefault(x => !x.IsCategorySectionHeader &&
                        x.ObjectApiName == currentConfig.ObjectApiName &&
                        x.FieldApiName == currentConfig.FieldApiName);
                cmbMCCPFields.SelectedItem = item;
            }
        }

        /// <summary>
        /// Acts only when the saved configuration has MCCP data. It first matches the channel by
        /// ChannelId, then the product by ProductId among selectedObject.Products, a list that
        /// cmbChannel_SelectionChanged filled when the channel was selected. If the channel or the
        /// product has no match, the earlier selections stay as they are.
        /// </summary>
        private void SelectMCCPConfiguration(VMSchedulerConfigureDisplayItem selectedObject)
        {
            var currentConfig = _vm.DataBookmarks.SelectedBookmark?.SidebarDisplayConfiguration;

            if (currentConfig?.HasMCCP == true)
            {
                var mccpConfig = currentConfig.MCCPConfiguration;
                
                var channelItem = selectedObject.Channels.FirstOrDefault(c => 
                    c.MCCPConfiguration.ChannelId == mccpConfig.ChannelId);
                
                if (channelItem != null)
                {
                    cmbChannel.SelectedItem = channelItem;
                    var productItem = selectedObject.Products.FirstOrDefault(p => 
                        p.MCCPConfiguration.ProductId == mccpConfig.ProductId);
                    
                    if (productItem != null)
                    {
                        cmbProduct.SelectedItem = productItem;
                        PopulateMccpFieldsComboBox(cmbObjects.SelectedItem as VMSchedulerConfigureDisplayItem, productItem);
                    }
                }
            }
        }

        /// <summary>
        /// ItemClick rather than SelectionChanged is used, so a click on the field that is already
        /// selected still applies it and closes the popup.
        /// </summary>
        private void listFields_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (cmbObjects.SelectedItem is VMSchedulerConfigureDisplayItem)
            {
                if (e.ClickedItem is SidebarDisplayConfiguration newItem)
                {
                    _vm.ChangeDisplayConfiguration(newItem);
                    _popupCaller.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// The flag stays false during selections set by code, such as the null selection in
        /// PopulateMccpFieldsComboBox and the restore in SelectField, so only a pick made while the
        /// user has the dropdown open goes through.
        /// </summary>
        private void cmbMCCPFields_SelectionChanged(object sender, ValuePickerWithGroupsSelectionChangedEventArgs e)
        {
            // Only process user-initiated selection changes
            if (!_wasMCCPFieldsDropDownOpenByUser)
                return;

            // Clearing the flag at once means one user pick is applied only once.
            _wasMCCPFieldsDropDownOpenByUser = false;

            VMSchedulerConfigureDisplayItem configItem = cmbObjects.SelectedItem as VMSchedulerConfigureDisplayItem;
            if (configItem != null)
            {
                if (e.NewItem is SidebarDisplayConfiguration newItem)
                {
                    // Indexes configItem.Channels by the combo's selected index, which holds
                    // because cmbChannel.ItemsSource is that same list.
                    var channelsItem = configItem.Channels[cmbChannel.SelectedIndex];
                    // The picked field takes the plan, channel and product IDs, so the saved
                    // configuration carries its full MCCP context; with no product selected,
                    // ProductId is set to an empty string.
                    newItem.MCCPConfiguration.PlanId = channelsItem.MCCPConfiguration.PlanId;
                    newItem.MCCPConfiguration.ChannelId = channelsItem.MCCPConfiguration.ChannelId;
                    if (cmbProduct.SelectedItem is SidebarDisplayConfiguration selectedProduct)
                    {
                        newItem.MCCPConfiguration.ProductId = selectedProduct.MCCPConfiguration.ProductId;
                    }
                    else
                    {
                        newItem.MCCPConfiguration.ProductId = String.Empty;
                    }
                    _vm.ChangeDisplayConfiguration(newItem);
                    _popupCaller.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Marks that the next selection change comes from the user.
        /// </summary>
        private void cmbMCCPFields_DropDownOpened(object sender, EventArgs e)
        {
            _wasMCCPFieldsDropDownOpenByUser = true;
        }

        /// <summary>
        /// Closing the dropdown without a pick resets the flag, so a later change made by code is
        /// ignored.
        /// </summary>
        private void cmbMCCPFields_DropDownClosed(object sender, EventArgs e)
        {
            _wasMCCPFieldsDropDownOpenByUser = false;
        }

        private void cmbChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The product panel is hidden first and only shown again when the new channel has
            // products.
            stackPanelProduct.Visibility = Visibility.Collapsed;

            VMSchedulerConfigureDisplayItem configItem = cmbObjects.SelectedItem as VMSchedulerConfigureDisplayItem;
            if (configItem != null && e.AddedItems.Any() && e.AddedItems[0] is SidebarDisplayConfiguration selectedItem)
            {
                // Products are derived from the newly selected channel together with the item's
                // plan ID.
                var productList = SidebarDisplayConfiguration.GetProductList(configItem.Channels[cmbChannel.SelectedIndex], configItem.MCCPConfiguration.PlanId);
                stackPanelProduct.Visibility = Visibility.Collapsed;
                // The Products list is cleared and refilled in place, so SelectMCCPConfiguration
                // looks up products in the same list the combo shows.
                configItem.Products.Clear();
                cmbProduct.ItemsSource = null;
                cmbProduct.SelectedItem = null;
                if (productList.Count > 0)
                {
                    stackPanelProduct.Visibility = Visibility.Visible;
                    configItem.Products.AddRange(productList);
                    cmbProduct.DisplayMemberPath = "Label";
                    cmbProduct.SelectedTextPath = "Label";
                    cmbProduct.IsHeaderMemberPath = "IsCategorySectionHeader";
                    cmbProduct.ItemsSource = configItem.Products;
                    // Header rows are category labels, so the first non-header product is
                    // selected; that raises cmbProduct_SelectionChanged, which fills the fields.
                    cmbProduct.SelectedItem = configItem.Products.FirstOrDefault(p => !p.IsCategorySectionHeader);
                }
                else
                {
                    // With no products, the fields are built for the channel alone.
                    PopulateMccpFieldsComboBox(configItem);
                }
            }
        }

        /// <summary>
        /// A null new item, such as when the product list is cleared, is ignored, so fields built
        /// on the channel-only path stay in place.
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, ValuePickerWithGroupsSelectionChangedEventArgs e)
        {
            var configItem = cmbObjects.SelectedItem as VMSchedulerConfigureDisplayItem;
            if (configItem != null)
            {
                var selectedProduct = e.NewItem as SidebarDisplayConfiguration;
                if (selectedProduct != null)
                    PopulateMccpFieldsComboBox(configItem, selectedProduct);
            }
        }

        /// <summary>
        /// Needs a selected channel and clears the field picker without one. Rows flagged
        /// IsCategorySectionHeader show as group headers, and the chosen row displays its
        /// GroupAndLabel text.
        /// </summary>
        private void PopulateMccpFieldsComboBox(VMSchedulerConfigureDisplayItem selectedPlan, SidebarDisplayConfiguration selectedProduct = null)
        {
            if (cmbChannel.SelectedItem is SidebarDisplayConfiguration selectedChannel)
            {
                var items = SidebarDisplayConfiguration.GetAvailableMCCPFields(selectedPlan, selectedChannel, selectedProduct);

                cmbMCCPFields.DisplayMemberPath = "Label";
                cmbMCCPFields.SelectedTextPath = "GroupAndLabel";
                cmbMCCPFields.IsHeaderMemberPath = "IsCategorySectionHeader";
                cmbMCCPFields.PlaceholderText = MessageManager.getMessageCatalogWithDefault("select_field__v", "core2__v", "Select Field");
                cmbMCCPFields.ItemsSource = items;
                // Leaves the picker empty after rebinding; SelectField restores a saved choice
                // afterwards where one exists.
                cmbMCCPFields.SelectedItem = null; // Don't select the first item
            }
            else
            {
                cmbMCCPFields.ItemsSource = null;
                cmbMCCPFields.SelectedItem = null;
            }
        }
    }
}
