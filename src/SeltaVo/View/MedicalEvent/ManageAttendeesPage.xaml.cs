/*
 * Lets the user manage the attendees of a medical event. A forward navigation builds a
 * VMManageAttendees from the navigation parameter and loads its data behind a progress ring, and
 * the page turns the view model's property changes into warning dialogs and Select All button
 * visibility. Search filters the cached account list of the selected view, either by full-text
 * search matches or by name substring, then passes the result through the view model's
 * child-account filter. Bulk add and single delete reload the connected-mode data when they
 * succeed. The file also holds two list converters and an address field that renders as a combo
 * box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using CommonServiceLocator;
using SeltaVo.Common;
using SeltaVo.ConnectedMode;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalEvent;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.MedicalEvent
{
    public sealed partial class ManageAttendeesPage : Page
    {
        private readonly INavigationService _navigationService;
        private VMManageAttendees _vm;
        /// <summary>
        /// Set from the navigation parameter, and null when that parameter is not an MMedicalEvent,
        /// in which case search does nothing.
        /// </summary>
        private MMedicalEvent _mMedEvent;
        /// <summary>
        /// Resolved from the service locator on the first search and reused afterwards.
        /// </summary>
        private IFullTextSearch _fts;
        /// <summary>
        /// Every search started from searchTextBox_TextChanged goes through this single instance.
        /// </summary>
        SynchronizedAsync _synchronizedAsync = new SynchronizedAsync();

        public ManageAttendeesPage()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // On back navigation the existing view model and its loaded data are kept as they are;
            // only other navigations build a new view model.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }
          
            _mMedEvent = GetAssociatedMedicalEvent(e.Parameter);
            _vm = new VMManageAttendees(_mMedEvent);
            _vm.PropertyChanged += VM_PropertyChanged;
            DataContext = _vm;

            await ProgressRingCtrl2.Start(GetData, GetData);
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The message is copied and cleared before the dialog opens, so the change raised by
            // clearing it fails the IsNullOrEmpty check and no empty dialog appears.
            if (e.PropertyName == "DispErrorMessage")
            {
                if (!string.IsNullOrEmpty(_vm.DispErrorMessage))
                {
                    var dispErrorMessage = _vm.DispErrorMessage;
                    _vm.DispErrorMessage = string.Empty;
                    ScrollableDialogBox box = new ScrollableDialogBox(string.Empty, dispErrorMessage);
                    box.ShowWarning();
                }
            }
            else if (e.PropertyName == "SelectedDataView")
            {
                // Switching views brings back the Select All button, which SelectAllAction_Tapped
                // may have collapsed.
                SelectAllActionBtn.Visibility = Visibility.Visible;
            }
        }

        private async Task<PageProgressResult> GetData()
        {
            await _vm.DoInitializations();
            // Always reports success with an empty message; nothing here inspects what
            // DoInitializations did.
            return new PageProgressResult(true, string.Empty);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Auto send is triggered on any navigation away from the page, forward as well as
            // back, unless the view model is in connected attendee mode.
            if (_vm != null && !_vm.IsConnectedEMAttendeeMode)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }

            base.OnNavigatedFrom(e);
            // Guarded because a page that was never navigated to forward has no view model to
            // clean up. Cleanup runs only when leaving backwards, so a page kept in the back stack
            // still has a live view model when it is shown again.
            if (_vm != null && e.NavigationMode == NavigationMode.Back) {
                _vm.Cleanup();
                _vm.PropertyChanged -= VM_PropertyChanged;
            }
        }

        private MMedicalEvent GetAssociatedMedicalEvent(object parameter)
        {
            // Any other type, and a null parameter, yields null.
            return parameter is MMedicalEvent ? parameter as MMedicalEvent : null;
        }

        private async void searchTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_vm?.SelectedDataView == null || _mMedEvent == null)
            {
                return;
            }

            // With advanced search the text is used untrimmed, so " smith" keeps its space;
            // otherwise it is trimmed, so input of only spaces becomes empty and restores the full
            // list.
            string searchString = TortenexSettings.IsAdvancedSearchEnabled ? SearchCtl.SearchText : SearchCtl.SearchText.Trim();
            if (string.IsNullOrEmpty(searchString))
            {
                // An empty search restores the whole cached list of the selected view, still run
                // through the child-account filter.
                _vm.DataAccounts = _vm.GetAttendeesWithChildAccountFilter(_vm.AcctViewListCache[_vm.SelectedDataView.ViewId], _vm.SelectedDataView);
            }
            else
            {
                // The filtering runs through the shared _synchronizedAsync instance, and its
                // result is then filtered for child accounts like the unsearched list.
                var cached = await _synchronizedAsync.Execute(() =>
                {
                    return getSearchTextBoxResultsAsync(searchString, _vm.SelectedDataView.ViewId);
                });
                _vm.DataAccounts = _vm.GetAttendeesWithChildAccountFilter(cached, _vm.SelectedDataView);
            }
        }

        private async Task<ObservableCollection<VMManageAttendees.AccountViewItem>> getSearchTextBoxResultsAsync(string searchString, string selectedViewId)
        {
            Func<VMManageAttendees.AccountViewItem, bool> someFunction;
            // The cached list counts as an account list when its first item has AccountType
            // "account__v"; an empty list fails this check and falls back to name matching.
            var isSelectedOptionInstanceOfAccMassMailList = _vm.AcctViewListCache[selectedViewId].Count > 0 && _vm.AcctViewListCache[selectedViewId][0].AccountType == "account__v";
            _fts = _fts ?? ServiceLocator.Current.GetInstance<IFullTextSearch>();
            // Full-text search is used only when all three conditions hold: the list is an account
            // list, advanced search is enabled, and the index has finished initializing.
            if (isSelectedOptionInstanceOfAccMassMailList && TortenexSettings.IsAdvancedSearchEnabled && _fts.IsInitializationCompleted)
            {
                var matchingAccountIDs = await _fts.FindMatchingAccountsAsync(searchString);
                // A row matches when its AccountId equals either id of any returned pair, so the
                // pair (A, B) keeps both the row for A and the row for B.
                someFunction = x => matchingAccountIDs.Any(y => y.Item1 == x.AccountId || y.Item2 == x.AccountId);
            }
            else
            {
                // Case-insensitive substring match: "mit" matches "Smith".
                someFunction = x => x.Name.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            // Keeps the cached order and returns a new collection, so the cache itself is never
            // modified.
            ObservableCollection<VMManageAttendees.AccountViewItem> retVal = new ObservableCollection<VMManageAttendees.AccountViewItem>(
                _vm.AcctViewListCache[selectedViewId].Where(someFunction).ToList());
            return retVal;
        }

        private void BusinessHierarchyIcon_Tapped(object sender, TappedRoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                var acctItem = fe.Tag as VMManageAttendees.AccountViewItem;
                if (acctItem != null)
                {
                    _vm.UpdateHierarchy(acctItem);
                    SearchCtl.SearchText = String.Empty;
                }
            }
        }

        private void backButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }

        private void ManageAttendeeListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)          
        {
        }


        private async void BulkAddBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // The ring is started before the add and stopped after any reload, so it covers both
            // awaits.
            var prgRing = new MaskInputProgressRing(sender as FrameworkElement);
            prgRing.StartProgressRing();

            // Connected-mode data is reloaded only when the bulk add reports true.
            if(await _vm.BulkAddAttendeesToEvent())
            {
                await _vm.ReinitializeDataInConnectedMode(true);
            }
            prgRing.StopProgressRing();
        }

        private void IndexJumper_Tapped(object sender, TappedRoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                string jvwIndexLetter = fe.Tag as string;
                if(jvwIndexLetter != null)
                {
                    var listOfItems = manageAttendeeListView.ItemsSource as IEnumerable<object>;
                    if (listOfItems != null)
                    {
                        // Items that are not AccountViewItem give a null letter and never match,
                        // and an empty tag matches nothing.
                        var element = listOfItems.FirstOrDefault(x => (x as VMManageAttendees.AccountViewItem)?.IndexLetter == jvwIndexLetter && !string.IsNullOrEmpty(jvwIndexLetter));
                        if (element != null)
                        {
                            // Leading alignment puts the first item with that letter at the top of
                            // the list.
                            manageAttendeeListView.ScrollIntoView(element, ScrollIntoViewAlignment.Leading);
                        }
                    }
                }
            }
        }

        private void EventAttendeeEdit_Tapped(object sender, TappedRoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                MEventAttendee attd = fe.Tag as MEventAttendee;
                if (attd != null)
                {
                    _vm.EditEventAttendeePage(attd);
                }
            }
        }

        private async void DeleteOneAttendee_Tapped(object sender, TappedRoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                if (fe.Tag is MEventAttendee attd)
                {
                    // Nothing is deleted unless the user answers yes; "Are you sure?" is the text
                    // shown when the catalog has no message.
                    if (!await EMUtils.AskForYesNoConfirmationPopup(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?")))
                    {
                        return;
                    }
                    
                    // The ring starts only after the confirmation, so it is not shown while the
                    // dialog is open.
                    var prgRing = new MaskInputProgressRing(sender as FrameworkElement);
                    prgRing.StartProgressRing();
                                       
                    if (await _vm.DeleteOneAttendeeFromEvent(attd))
                    {
                        await _vm.ReinitializeDataInConnectedMode(true);
                    }
                   
                    prgRing.StopProgressRing();
                }
            }
        }

        private void SelectAllAction_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The button is collapsed only when SelectAllAsAttendees returns true; Deselect All
            // always shows it again.
            if (_vm.SelectAllAsAttendees())
            {
                SelectAllActionBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void DeselectAllAction_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _vm.DeselectAllAsAttendees();
            SelectAllActionBtn.Visibility = Visibility.Visible;
        }

        private void SelectViewBk_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The flyout is created closed, configured, and opened only after the Closed handler
            // is attached.
            TortenexFlyout viewFlyout = new TortenexFlyout { IsOpen = false };
            viewFlyout.Content = new SelectAccountViewCtrl(_vm, viewFlyout);
            viewFlyout.PlacementTarget = sender as FrameworkElement;
            viewFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom;
            viewFlyout.HorizontalOffset = 48;
            viewFlyout.VerticalOffset = 12;
            viewFlyout.Closed += SelectAccountViewCtrlFlyout_Closed;
            viewFlyout.IsOpen = true;
        }

        private void SelectAccountViewCtrlFlyout_Closed(object sender, object e)
        {
            var viewFlyout = sender as TortenexFlyout;
            if(viewFlyout != null)
            {
                SelectAccountViewCtrl selectView = viewFlyout.Content as SelectAccountViewCtrl;
                if(selectView != null)
                {
                    // The handler is detached on close so a discarded flyout keeps no link to the
                    // page; this happens only when its content is a SelectAccountViewCtrl.
                    viewFlyout.Closed -= SelectAccountViewCtrlFlyout_Closed;
                    // Search text is cleared only when the user chose a different view.
                    if(selectView.DifferentView)
                    {
                        SearchCtl.SearchText = String.Empty;
                    }
                }
            }
        }

        private void ManageAttendeeListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var clickedItem = e.ClickedItem as VMManageAttendees.AccountViewItem;
            if (clickedItem != null)
            {
                // The view model decides what a click does to the clicked account row.
                _vm.HandleChangedItem(clickedItem);
            }
        }
    }

    /// <summary>
    /// Shows the delete icon only for an attendee without a signature_datetime__v value; signed
    /// attendees, null and any other type get Collapsed. ConvertBack returns the value unchanged.
    /// </summary>
    public class DeleteAttendeeTrashVisibilityConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            var visible = Visibility.Visible;
            var hidden = Visibility.Collapsed;
            if (obj is MEventAttendee attd)
            {
                if (attd.signature_datetime__v.HasValue)
                {
                    return hidden;
                }
                else
                {
                    return visible;
                }
            }
            return hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    /// <summary>
    /// Dims disabled account rows to 0.5 opacity; every other value, including null and other
    /// types, gets 1.0. ConvertBack returns the value unchanged.
    /// </summary>
    public class AttendeeItemIsDisabledOpacityConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            if (obj is VMManageAttendees.AccountViewItem acctItem && acctItem.IsDisabled)
            {
                return 0.5;
            }
            return 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    class MedicalEventAddressField : TortenexPageField
    {
        internal ViewModel.VMMedicalEvent MedicalEventData
        {
            get
            {
                // The parent's own DataContext wins whenever it is non-null; if it is not a
                // VMMedicalEvent the getter returns null without trying the parent page.
                if (Parent?.DataContext != null) return Parent.DataContext as ViewModel.VMMedicalEvent;
                if ((Parent != null) && Parent.ParentPage != null) return Parent.ParentPage.DataContext as ViewModel.VMMedicalEvent;
                return null;
            }
        }

        public MedicalEventAddressField(SeltaVo.View.Metadata.DescribeFieldConfig describeControl)
            : base(describeControl)
        { }

        internal override FrameworkElement CreateControlInstance()
        {
            // A read-only field keeps the base control; only an editable field becomes a combo
            // box.
            if (this.VMField.ReadOnly) return base.CreateControlInstance();
           
            var addressField = "MedicalEvent.address__v";
            // The inherited field binding is repointed to the event's address__v, and the combo
            // box's selected value uses it.
            PageFieldBinding.Path = new PropertyPath(addressField);
           
            var addressBoundExpression = new Binding();
            // The Addresses path is resolved against the combo box's inherited DataContext and
            // supplies the list items.
            addressBoundExpression.Path = new PropertyPath("Addresses");
            ComboBox addressComboBox = new ComboBox();
            addressComboBox.SetBinding(ComboBox.ItemsSourceProperty, addressBoundExpression);
            addressComboBox.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            // With "id" as the value path, the value exchanged through the field binding is the
            // selected address item's id, not the item itself.
            addressComboBox.SelectedValuePath = "id";
            addressComboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            // Uses the field's own automation id, as other page fields presumably do.
            AutomationProperties.SetAutomationId(addressComboBox, GetAutomationId());

            return addressComboBox;
        }
    }
}
