/*
 * Hosts the delivery split screen for an order. On navigation it takes a VMOrder as its data
 * context, builds the split-lines list, and creates a dates popup whose visibility is bound
 * two-way to ShowSplitDatesControl. The list is rebuilt each time that popup closes. Picking a
 * related-list line (RLSelectedLine) opens a slide-in data entry panel whose visibility follows
 * SelectedLine, and the IMassDataEntry members step that selection through the open order lines.
 * Split saves through the view model's command, but is blocked by record errors and needs a
 * confirmation when split is not enabled. The second class is an account lookup field that runs
 * AccountChangedCommand when a different account is picked.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.Model;
using System.Linq;
using SeltaVo.Settings;
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.View.Controls.GenericView.Lookup.Account;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using Microsoft.UI.Xaml.Documents;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.View.Controls;
using Button = Microsoft.UI.Xaml.Controls.Button;
using Page = Microsoft.UI.Xaml.Controls.Page;

namespace SeltaVo.View.OrderManagement {
    /// <summary>
    ///     DeliverySplitPage - A page to view the split quantity. Class also controls the split date logic and process.
    ///                         This page will split quantity over the dates or date provided based on set of rules.
    /// </summary>
    public sealed partial class DeliverySplitPage : Page, IMassDataEntry, IModalPage {
        
        /// <summary>
        /// Hosts DeliverySplitDates. Its IsOpen is bound two-way to ShowSplitDatesControl, so
        /// setting that flag in Page_Loaded opens it, and closing it writes false back.
        /// </summary>
        private Popup _deliveryDatesCtrl;
        /// <summary>
        /// Taken from the navigation parameter in OnNavigatedTo. Most handlers below use it without
        /// a null check, so they depend on navigation having happened first.
        /// </summary>
        private VMOrder _vm;
        /// <summary>
        /// Builds the list content and supplies the View used for scrolling and index selection,
        /// and the EditPage used by the entry panel.
        /// </summary>
        private DeliverySplitLine _splitLines;
        private DescribeDeliverySplit _descrDeliverySplit;
        /// <summary>
        /// Returned by the initializer's NavigateToPage and handed back to NavigateFromPage when
        /// leaving the page.
        /// </summary>
        private DeliverySplitPageResult _deliverySplitPageResult;

        /// <summary>
        /// Created on the first line selection and reused for every later selection, together with
        /// the popup below.
        /// </summary>
        OrderLineEntry _orderLineEntryPanel;
        TaskPanePopup _edgeSlideInPanel;

        /// <summary>
        /// Resolved when the page is constructed, so an IMetadataProvider must already be
        /// registered with the service locator by then.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public DeliverySplitPage() {
            InitializeComponent();
        }

        /// <summary>
        /// This function prevents app bar from closing. We call events by buttons so no need to auto close the appbar when buttons are clicked.
        /// </summary>
        private void BottomAppBar_Closed(object sender, object e) {
            // Reopening the bar inside its own Closed handler means any dismiss is reverted at
            // once, so the bar stays visible the whole time the page is shown.
            BottomAppBar.IsOpen = true;
        }

        /// <summary>
        /// Set accessibility names so voice recognition can read these.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            // The accessible name comes from the label of the delivery_date__v field of order__v,
            // not from the message catalog.
            AutomationProperties.SetName(DeliveryDatesButton, _metadataProvider.GetFieldDefn("order__v", 
                                                                                             "delivery_date__v", 
                                                                                             true).Label);
            AutomationProperties.SetName(SplitButton, MessageManager.getMessageCatalogWithDefault
                (MessageCatalogConstants.MSG_COMMON_SPLIT, MessageCatalogConstants.MSG_CAT_COMMON, "Split"));
            AutomationProperties.SetName(CancelButton, MessageManager.getMessageCatalogWithDefault
                (MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"));
            // Unlike the other buttons, this name is read without a fallback default.
            AutomationProperties.SetName(CloseButton, MessageManager.getMessageCatalog
                (MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON));
            AutomationProperties.SetName(WarningButton, MessageManager.getMessageCatalogWithDefault
                (MessageCatalogConstants.MSG_COMMON_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "Warning"));
            AutomationProperties.SetName(ErrorButton, MessageManager.getMessageCatalogWithDefault
                (MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error"));
            
            // Relies on _vm, which OnNavigatedTo assigns before its first await.
            pageTitle.Text = _vm.GetTitle();
            BottomAppBar.IsOpen = true;
            // Through the two-way binding on _deliveryDatesCtrl, this opens the dates popup when
            // the page appears.
            _vm.ShowSplitDatesControl = true;
        }

        /// <summary>
        /// Cleanup the panel from the memory
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e) {
            // Cleanup the object
            if (_edgeSlideInPanel != null) {
                // The popup is closed before Cleanup so the panel is not left showing.
                _edgeSlideInPanel.popUp.IsOpen = false;
                _edgeSlideInPanel.Cleanup();
            }

        }
    
        /// <summary>
        /// This function gets called when a page is navigated <br/>
        /// <br/>
        /// Initialize the view objects
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e) {
            base.OnNavigatedTo(e);
            
            // The parameter must be a VMOrder. Otherwise `as` yields null and the subscription on
            // the next line throws NullReferenceException.
            DataContext = e.Parameter;
            _vm = DataContext as VMOrder;
            // Removed again in OnNavigatedFrom.
            _vm.PropertyChanged += _vm_PropertyChanged;

            DeliverySplitPageInitializer initializer = new DeliverySplitPageInitializer();
            // Everything after this await, including creation of the list and the dates popup,
            // runs only once the initializer has finished.
            BaseInitializationResult ret = await initializer.NavigateToPage(e.SourcePageType, e.Parameter);
            _deliverySplitPageResult = ret as DeliverySplitPageResult;
            // The same describe object is handed to _splitLines, so UpdateView resetting it
            // changes what buildFullRelatedList produces.
            _descrDeliverySplit = new DescribeDeliverySplit(_vm);
            _splitLines = new DeliverySplitLine(_vm) {
                DescribeControl = _descrDeliverySplit,
            };
            var datesControl = new DeliverySplitDates(_vm);
            _deliveryDatesCtrl = new Popup() {
                XamlRoot = App.XamlRoot,
                Child = datesControl
            };
            // TwoWay so that the popup closing itself also clears ShowSplitDatesControl on the
            // view model.
            var showSplitDatesBinding = new Binding() {
                Path = new PropertyPath("ShowSplitDatesControl"),
                Mode = BindingMode.TwoWay
            };
            _deliveryDatesCtrl.SetBinding(Popup.IsOpenProperty, showSplitDatesBinding);
            // Set explicitly so the binding resolves against the order view model, since the popup
            // sits outside the page's visual tree.
            _deliveryDatesCtrl.DataContext = _vm;
            _deliveryDatesCtrl.Closed += (s, evt) => {
                // Every close of the dates popup rebuilds the split lines list.
                UpdateView();
            };
            UpdateView();
        }

        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only changes of RLSelectedLine matter here. A change to null, as made by
            // ClearSelectedLine or UpdateView, is ignored.
            if(e.PropertyName == "RLSelectedLine") {
                if (_vm.RLSelectedLine != null) {
                    var vm = _vm.RLSelectedLine;
                    vm.BackGroundOpacity = 0;

                    // When the selection moves away from the line currently being edited, the open
                    // panel is told first through TriggerLineChangeAccept, before the new line is
                    // loaded.
                    if(vm != _vm.SelectedLine) {
                        if(_orderLineEntryPanel != null) {
                            // Trigger the action for the selection change on another Order Line
                            _orderLineEntryPanel.TriggerLineChangeAccept();
                        }
                    }

                    OpenOrderLineDataEntry(vm);
                }
            }
        }

        /// <summary>
        /// Called when page is navigated away from this page.
        /// This function will also do cleanup.
        /// </summary>
        protected override async void OnNavigatedFrom(NavigationEventArgs e) {
            base.OnNavigatedFrom(e);
            // Unsubscribes before the await so no selection events reach this page once it is
            // left.
            _vm.PropertyChanged -= _vm_PropertyChanged;

            DeliverySplitPageInitializer initializer = new DeliverySplitPageInitializer();
            await initializer.NavigateFromPage(_deliverySplitPageResult);
        }

        #region Page Actions

        /// <summary>
        /// Split tapped event: nothing happens while there are record errors. <br/>
        /// If the split is enabled the delivery orders are saved directly, <br/>
        /// otherwise the user is warned about the remaining quantity and may confirm the save.
        /// </summary>
        private void SplitButton_Tapped(object sender, TappedRoutedEventArgs e) {
            // Any record error blocks the split silently; the errors can be viewed through
            // ErrorButton.
            if(_vm.DeliveryRecordErrors.Count > 0) {
                return;
            }
            if (_vm.EnableSplit) {
                _vm.CommandSaveDeliveryOrders.Execute(null);
            }
            else {
                // Choosing OK runs the same save command as the enabled path. Cancel does nothing.
                new TortenexWarningOKCancel(
                    MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_OM_REMAINING_QTY,
                                                     MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT), (s, arg) => {
                        _vm.CommandSaveDeliveryOrders.Execute(null);
                    }).Show(sender);
            }
        }

        /// <summary>
        /// Close button for the page. Clears the selected line.
        /// </summary>
        private void CloseButton_Tapped(object sender, TappedRoutedEventArgs e) {
            // Clearing SelectedLine changes the binding source of the slide-in popup's IsOpen.
            ClearSelectedLine();
        }
        /// <summary>
        /// Also passed to OrderLineEntry as a callback when the panel is created.
        /// </summary>
        private void ClearSelectedLine() {
            _vm.SelectedLine = null;
            _vm.RLSelectedLine = null;
        }
        #endregion

        #region Private
        private void UpdateView() {
            // Dropping the template and reinitializing from metadata before
            // buildFullRelatedList(true) makes the list come out freshly built, not reused.
            _descrDeliverySplit.FullViewDataTemplate = null;
            _descrDeliverySplit.InitializeRelatedlistFromMetadata(null);
            LinesListView.Content = _splitLines.buildFullRelatedList(true);

            // Reset
            _vm.SelectedLine = null;
            _vm.RLSelectedLine = null;
        }
        private void OpenOrderLineDataEntry(VMOrderLine vm) {
            // Unmarks the previously selected line before the new one becomes SelectedLine.
            if (_vm.SelectedLine != null)
                _vm.SelectedLine.IsRLSelected = false;
            _vm.SelectedLine = vm;

            // Size and position are computed only here, so later changes to the list height or the
            // window size are not picked up.
            if (_orderLineEntryPanel == null) {
                // Example: ActualHeight 600 with top margin 10 and bottom margin 20 gives a panel
                // height of 630.
                var height = LinesListView.ActualHeight + LinesListView.Margin.Top +
                             LinesListView.Margin.Bottom;
                var dataEntryPage =
                    new DataEntryPage(_splitLines.EditPage, new HashSet<string> { "product__v", "product_identifier__v" });
                _orderLineEntryPanel = new OrderLineEntry(dataEntryPage, this, ClearSelectedLine) {
                    Height = height,
                    Width = DataEntryPage.DataEntryPageWidth,
                };
                _edgeSlideInPanel = new TaskPanePopup(_orderLineEntryPanel,null, false);
                _edgeSlideInPanel.popUp.DataContext = _vm;
                // IsOpen follows SelectedLine through ObjectToBoolean and is not set directly, so
                // code that changes SelectedLine drives the panel.
                _edgeSlideInPanel.popUp.SetBinding(Popup.IsOpenProperty, new Binding() {
                    Path = new PropertyPath("SelectedLine"),
                    Converter = new ObjectToBoolean()
                });

                // Pins the panel to the bottom-right. Example: a 1920×1080 window with a height of
                // 630 gives offsets of 1920 minus DataEntryPageWidth and 450.
                var horizontalOffset = App.Window.Bounds.Width - DataEntryPage.DataEntryPageWidth;
                var verticalOffset = App.Window.Bounds.Height - height;

                _edgeSlideInPanel.SetPosition(horizontalOffset, verticalOffset);
            }

            // Force a rendering
            _orderLineEntryPanel.Rendering();
        }

        #endregion

        #region IMassDataEntry Implementation
        public VMBase GetSelectedItem() {
            return _vm.SelectedLine;
        }

        public bool MoveUp() {
            if (CanMoveUp()) {
                // Navigation considers only VMOrderLine items with IsSectionOpen. Other display
                // lines and lines in closed sections are skipped.
                var list = _vm.DisplayLines.Where(x => x is VMOrderLine && ((VMOrderLine)x).IsSectionOpen).ToList();
                var selection = _vm.RLSelectedLine;
                if (selection != null) {
                    // CanMoveUp has already confirmed the index is above 0, so index - 1 is valid.
                    var index = list.IndexOf(selection);
                    var prevItem = list[index - 1];

                    _vm.RLSelectedLine = (VMOrderLine)prevItem;
                    _vm.RLSelectedLine.IsRLSelected = true;

                    _splitLines.View.ScrollIntoView(_vm.RLSelectedLine);
                }
            }

            // Returns false in every case, including after the selection has moved.
            return false;
        }

        public bool MoveDown() {
            if (CanMoveDown()) {
                var list = _vm.DisplayLines.Where(x => x is VMOrderLine && ((VMOrderLine)x).IsSectionOpen).ToList();
                var selection = _vm.RLSelectedLine;
                if (selection != null) {
                    var index = list.IndexOf(selection);
                    // Example: with three open lines and the selection at index 1, index + 1 is 2,
                    // which is less than 3, so the line at index 2 becomes selected.
                    if (index + 1 < list.Count()) {
                        var nextItem = list[index + 1];

                        _vm.RLSelectedLine = (VMOrderLine)nextItem;
                        _vm.RLSelectedLine.IsRLSelected = true;

                        _splitLines.View.ScrollIntoView(_vm.RLSelectedLine);
                    }
                }
                // Returns true whenever CanMoveDown held, whether or not the selection changed.
                return true;
            }

            return false;
        }

        public bool CanMoveUp() {
            var list = _vm.DisplayLines.Where(x => x is VMOrderLine && ((VMOrderLine)x).IsSectionOpen).ToList();
            var selection = _vm.RLSelectedLine;
            if (selection == null)
                return false;
            // If the selection is not among the open lines, IndexOf returns -1 and this is false.
            return list.IndexOf(selection) > 0;
        }

        public bool CanMoveDown() {
            var list = _vm.DisplayLines.Where(x => x is VMOrderLine && ((VMOrderLine)x).IsSectionOpen).ToList();
            var selection = _vm.RLSelectedLine;
            if (selection == null)
                return false;
            // Example: with three open lines, a selection at index 2 gives 2 < 2, which is false.
            // A selection outside the list gives -1 < 2, which is true, and MoveDown then selects
            // index 0.
            return list.IndexOf(selection) < (list.Count() - 1);
        }

        public bool SetSelectedIndex(int index) {
            // Sets the ListView index directly, without touching RLSelectedLine or SelectedLine.
            _splitLines.View.SelectedIndex = index;
            return true;
        }

        public int GetSelectedIndex() {
            return _splitLines.View.SelectedIndex;
        }
        #endregion

        private void ErrorButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Shows a flyout anchored to the tapped button, listing DeliveryRecordErrors with the
            // error item template.
            TortenexFlyout flyout = new TortenexFlyout()
            {
                PlacementTarget = sender as FrameworkElement
            };
            flyout.Content = new ListBox()
            {
                ItemTemplate = Application.Current.Resources["RecordErrorTemplate"] as DataTemplate,
                ItemContainerStyle = Application.Current.Resources["ListBoxItemStyleError"] as Style,
                ItemsSource = _vm.DeliveryRecordErrors,
                BorderThickness = new Thickness(0),
            };
            flyout.IsOpen = true;
        }

        private void WarningButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            TortenexFlyout flyout = new TortenexFlyout()
            {
                PlacementTarget = sender as FrameworkElement
            };
            // Same layout as the error flyout but lists DeliveryWarnings. It reuses the error item
            // container style.
            flyout.Content = new ListBox()
            {
                ItemTemplate = Application.Current.Resources["RecordWarningTemplate"] as DataTemplate,
                ItemContainerStyle = Application.Current.Resources["ListBoxItemStyleError"] as Style,
                ItemsSource = _vm.DeliveryWarnings,
                BorderThickness = new Thickness(0),
            };
            flyout.IsOpen = true;
        }
    }


    /// <summary>
    ///     OrderAccountPageField - Customized Account field for CSDA Order creation. 
    ///                             Allows users to select accounts whose `no_orders__v` is not 'Yes_vod'.
    /// </summary>
    public class OrderAccountPageField : AccountLinkLabelMVVM {

        private VMOrder _newOrder;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descr"> Describe field info </param>
        public OrderAccountPageField(DescribeFieldConfig descr) : base(descr) {
        }

        /// <summary>
        /// The lost-focus check is hooked up only when the field is editable.
        /// </summary>
        internal override FrameworkElement CreateControlInstance() {
            // First call the base, since we are overloading.
            FrameworkElement parent = base.CreateControlInstance();

            if(!VMField.ReadOnly)
                parent.LostFocus += Grid_LostFocus;
            return parent;
        }

        private void Grid_LostFocus(object sender, RoutedEventArgs e) {
            var vm = GetDataContext() as VMOrder;
            // AccountChangedCommand runs only when the lookup holds a selected record whose id
            // differs from the order's current account id.
            if(_lookupVM != null && _lookupVM.SelectedItem != null && _lookupVM.SelectedItem.Sobj != null && vm.Account.Account.id != _lookupVM.SelectedItem.Sobj.id)
                vm.AccountChangedCommand.Execute(null);
        }

        protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null) {
            // A lookup for the same sObject is reused, with only its search text reset. A lookup
            // for a different sObject is cleaned up and replaced.
            if(_lookupVM != null) {
                if(_lookupVM.SObjectName == sobjName) {
                    _lookupVM.SearchText = initialFilter;
                    return _lookupVM;
                } else {
                    _lookupVM.Cleanup();
                }
            }

            var vm = GetDataContext();
            _lookupVM = new VMLookupOrderAccount(sobjName, vm.Model,
                                                 VMField.DescribeControl.GetFieldName(), GetControllingFieldPredicate(sobjName));
            // Search matches formatted_name__v, furigana__v is fetched as an extra field, and the
            // clear option is hidden.
            _lookupVM.SearchTextField = "formatted_name__v";
            _lookupVM.ImageLookup = AccountImageLookup;
            _lookupVM.ExtraFieldNames.Add("furigana__v");
            _lookupVM.ShowClear = false;
            
            // Initialized with WhereClause, so every lookup built here is filtered by it.
            _lookupVM.Initialize(GetLookupItems(), WhereClause(), initialFilter);

            return _lookupVM;
        }

        protected override void popup_Closed(object sender, object e) {
            // The base handler runs first, then the selection is compared with the order's
            // account, as in Grid_LostFocus.
            base.popup_Closed(sender, e);
            var vm = GetDataContext() as VMOrder;
            // We are calling "AccountChangedCommand" only if user "change" selection and difference from the existing
            // account
            if (_lookupVM.SelectedItem != null && _lookupVM.SelectedItem.Sobj != null && vm.Account.Account.id != _lookupVM.SelectedItem.Sobj.id)
                vm.AccountChangedCommand.Execute(null);
        }

        protected override string WhereClause() {
            // Applied to every lookup that GetVMLookup creates. It excludes accounts whose
            // no_orders__v is 'Yes_vod' and also filters on order_type__v.
            return "no_orders__v != 'Yes_vod' and order_type__v != ''";
        }
    }
}
