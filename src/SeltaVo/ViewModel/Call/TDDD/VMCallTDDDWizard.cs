/*
 * Runs the picker for a call's business location and, where allowed, its state distributor
 * address, either as a two-step wizard or as separate flyouts. The commands open the location step
 * (wizard mode when addresses are allowed) or go straight to the address step. LocationSelected
 * rejects do-not-call accounts and asks for confirmation when the change would affect call
 * objectives or action items. LocationSelectionApproved then picks the address automatically,
 * moves on to the address step, or finishes. CompleteSelection writes the result into the call
 * report and closes both flyouts. The ShowingLocation, ShowingAddress and IsWizard flags are
 * shared by all these steps and decide which branch runs.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.Call.TDDD
{
    public class VMCallTDDDWizard : TortenexObservableObject
    {
        private VMCallReport _vmCallReport;
        RelayCommand _showLocationSelection;
        RelayCommand _showAddressSelection;
        private RelayCommand _backToLocation;
        private bool _showLocationFlyout;
        private bool _showAddressFlyout;
        private bool _showingLocation;
        private bool _showingAddress;
        /// <summary>
        /// True while choosing a location leads on to choosing an address.
        /// </summary>
        private bool _isWizard;

        /// <summary>
        /// Taken from the service locator when the object is created; used for labels and object
        /// names.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// The commands are bound to the private step methods, and both child view models receive
        /// this wizard.
        /// </summary>
        public VMCallTDDDWizard(VMCallReport vmCallReport)
        {
            _vmCallReport = vmCallReport;
            _showLocationSelection = new RelayCommand(ShowLocationSelection);
            _showAddressSelection = new RelayCommand(ShowAddressSelection);
            _backToLocation = new RelayCommand(BackToLocation);
            BusinessLocation = new VMCallBusinessLocation(this);
            StateDistribAddress = new VMCallStateDistribAddress(this);
            AccountNotValidWarningPopupVM = new Email.VMWarningPopup
            {
                IsBound = true,
                MainMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED)
            };
        }

        public VMCallBusinessLocation BusinessLocation { get; }
        public VMCallStateDistribAddress StateDistribAddress { get; }

        public VMCallReport VMCallReport => _vmCallReport;

        /// <summary>
        /// Shows the location's display name, or the "none" text, or null when the call report does
        /// not allow "none".
        /// </summary>
        public string CallLocationLabel
        {
            get
            {
                if (_vmCallReport?.CallLocation is null)
                {
                    if (_vmCallReport.DisableCallLocationNone)
                    {
                        return null;
                    }
                    return MessageManager.StringNone;
                }
                return _vmCallReport.CallLocation.DisplayName;
            }
        }

        public RelayCommand ShowLocationSelectionCmd => _showLocationSelection;
        public RelayCommand ShowAddressSelectionCmd => _showAddressSelection;
        public RelayCommand BackToLocationCmd => _backToLocation;

        public Email.VMWarningPopup AccountNotValidWarningPopupVM { get; }

        public bool ShowLocationFlyout
        {
            get => _showLocationFlyout;
            set
            {
                // SetProperty reports only real changes, so opening or closing resets both child
                // selections once. Closing the location flyout also leaves wizard mode.
                if (SetProperty(ref _showLocationFlyout, value))
                {
                    RaisePropertyChanged(nameof(CallLocationLabel));
                    Reset();
                    if (!_showLocationFlyout)
                    {
                        IsWizard = false;
                    }
                }
            }
        }

        public bool ShowAddressFlyout
        {
            get => _showAddressFlyout;
            set
            {
                if (SetProperty(ref _showAddressFlyout, value))
                {
                    RaisePropertyChanged(nameof(CallLocationLabel));
                    Reset();
                    if (!_showLocationFlyout)
                    {
                        IsWizard = false;
                    }
                }
            }
        }

        public bool ShowingLocation
        {
            get => _showingLocation;
            set => SetProperty(ref _showingLocation, value);
        }

        public bool ShowingAddress
        {
            get => _showingAddress;
            set => SetProperty(ref _showingAddress, value);
        }

        public bool IsWizard
        {
            get => _isWizard;
            set => SetProperty(ref _isWizard, value);
        }

        public string BackToLocationLabel => _metadataProvider.GetObjectControlLabel("call2__v", "business_account__v", "Location");

        /// <summary>
        /// Follows the step on screen; the location step wins if both flags are set.
        /// </summary>
        public string Title
        {
            get
            {
                if (ShowingLocation)
                {
                    return BusinessLocation.Title;
                }

                if (ShowingAddress)
                {
                    return StateDistribAddress.Title;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The back button exists only on the address step of the wizard.
        /// </summary>
        public bool ShowBackButton => ShowingAddress && IsWizard;

        /// <summary>
        /// Passes cleanup on to both child view models.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            BusinessLocation.Cleanup();
            StateDistribAddress.Cleanup();
        }

        public void LocationSelected()
        {
            // A do-not-call account shows the warning and cancels the choice without changing the
            // call.
            if (BusinessLocation.SelectedItem?.Entity is MAccount account &&
                account.DoNotCall())
            {
                AccountNotValidWarningPopupVM.ShowWarning = true;
                CancelBusinessLocationSelection();
                return;
            }

            var newCallLocation = BusinessLocation.SelectedItem;
            if (VMCallReport.CallLocation is not null)
            {
                // Checks apply only when the location changes to a different id or is cleared.
                if (newCallLocation is not null && newCallLocation.Entity is not null && newCallLocation.Entity.id != VMCallReport.CallLocation.Entity.id ||
                    newCallLocation is null)
                {
                    // Looks for selected objectives tied to the current location's account.
                    var hasCallObjs = VMCallReport.CallObjectives.Count > 0 && VMCallReport.CallObjectives.Any(x =>
                        x.Objective is not null
                        && x.Selected
                        && (x.Model as MCallObjective).account__v == VMCallReport.CallLocation.Entity.id);
                    var hasActionItems = false;
                    var availableActionItems = new List<VMCallActionItem>();
                    if (VMCallReport?.VMCallActionItems is not null)
                    {
                        // An empty id stands for a cleared location. hasActionItems is true when
                        // the selected uncompleted items are not all available for the new
                        // location.
                        availableActionItems = VMCallReport.GetNewAvailableActionItems(null, newCallLocation?.Entity?.id ?? string.Empty);
                        hasActionItems = VMCallReport.VMCallActionItems.HasAllUncompletedSelectedItems(availableActionItems) == false;
                    }

                    var itemsToRefresh = new List<string>();
                    if (hasActionItems)
                    {
                        itemsToRefresh.Add(_metadataProvider.GetDescribeObjectResult("action_item__v")?.LabelPlural ?? "action_item__v");
                    }

                    if (hasCallObjs)
                    {
                        itemsToRefresh.Add(_metadataProvider.GetDescribeObjectResult("call_objective__v")?.LabelPlural ?? "call_objective__v");
                    }

                    if (itemsToRefresh.Count > 0)
                    {
                        // Waits for the user: OK continues through ProcessCallObjWarningOkAction
                        // and Cancel drops the choice; the return stops the flow from going on at
                        // once.
                        var message = CoreMessageManager.FormatAlertToRefreshListCriteriaMessage(string.Join(", ", itemsToRefresh));
                        var alert = new TortenexWarningContinueCancel(VaultCrmCommonMessageManager.RemoveMessage, message, ProcessCallObjWarningOkAction, ProcessCallObjWarningCancelAction);
                        alert.Show();
                        return;
                    }
                }
            }
            // Reached when there was no location, the same one was picked, or nothing dependent
            // would be affected.
            LocationSelectionApproved();
        }

        void CancelBusinessLocationSelection()
        {
            BusinessLocation.Reset();
            // The address flyout is set first in the chained assignment; each setter resets the
            // child selections when it changes.
            ShowLocationFlyout = ShowAddressFlyout = false;
        }

        void LocationSelectionApproved()
        {
            if (VMCallReport.IsStateDistribAddrAllowed)
            {
                // No location or no addresses selects AddressNone, exactly one address is selected
                // directly, and several move the wizard on to the address step.
                if (BusinessLocation.SelectedItem.DisplayName == MessageManager.StringNone || BusinessLocation.SelectedItem.StateDistributorAddresses.Count == 0)
                {
                    StateDistribAddress.SelectedItem = MAddress.AddressNone;
                }
                else if (BusinessLocation.SelectedItem.StateDistributorAddresses.Count == 1)
                {
                    StateDistribAddress.SelectedItem = BusinessLocation.SelectedItem.StateDistributorAddresses[0];
                }
                else
                {
                    StateDistribAddress.UpdateEntity(BusinessLocation.SelectedItem);
                    ShowingLocation = false;
                    ShowingAddress = true;
                    RaiseTitlePropertyChanges();
                }
            }
            else
            {
                CompleteSelection();
            }
        }

        private void ProcessCallObjWarningCancelAction(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            CancelBusinessLocationSelection();
        }

        private void ProcessCallObjWarningOkAction(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Aligns the flyout flags with the step being shown, with the address flyout only
            // outside the wizard, before continuing.
            ShowLocationFlyout = ShowingLocation;
            ShowAddressFlyout = ShowingAddress && !IsWizard;
            LocationSelectionApproved();
        }

        public void AddressSelected()
        {
            CompleteSelection();
        }

        private void ShowLocationSelection()
        {
            // Wizard mode is turned on only when state distributor addresses are allowed.
            if (VMCallReport.IsStateDistribAddrAllowed)
            {
                IsWizard = true;
            }
            ShowLocationFlyout = ShowingLocation = true;
            ShowAddressFlyout = ShowingAddress = false;
            RaiseTitlePropertyChanges();
        }

        private void ShowAddressSelection()
        {
            // Loads the addresses of the current location, if there is one, before the address
            // step opens.
            if (VMCallReport.CallLocation is not null)
            {
                StateDistribAddress.UpdateEntity(VMCallReport.CallLocation);
            }
            IsWizard = false;
            ShowLocationFlyout = ShowingLocation = false;
            ShowAddressFlyout = ShowingAddress = true;
            RaiseTitlePropertyChanges();
        }

        private void BackToLocation()
        {
            // Clears the location choice and returns to the first step inside the same flyout.
            BusinessLocation.Reset();
            ShowingLocation = true;
            ShowingAddress = false;
            RaiseTitlePropertyChanges();
        }

        private void RaiseTitlePropertyChanges()
        {
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(ShowBackButton));
        }

        private void CompleteSelection()
        {
            // In the wizard, both parts are written only when both are chosen. Otherwise the
            // address step writes only the address and the location step writes only the location.
            if (IsWizard)
            {
                if (BusinessLocation.SelectedItem is not null && StateDistribAddress.SelectedItem is not null)
                {
                    VMCallReport.UpdateCallLocation(BusinessLocation.SelectedItem, false);
                    VMCallReport.UpdateStateDistribAddress(StateDistribAddress.SelectedItem, false);
                }
            }
            else if (ShowingAddress)
            {
                VMCallReport.UpdateStateDistribAddress(StateDistribAddress.SelectedItem, false);
            }
            else
            {
                VMCallReport.UpdateCallLocation(BusinessLocation.SelectedItem, false);
            }
            RaisePropertyChanged(nameof(CallLocationLabel));
            // Closing both flyouts resets the children and turns off wizard mode through the
            // setters.
            ShowLocationFlyout = ShowAddressFlyout = false;
        }

        private void Reset()
        {
            BusinessLocation.Reset();
            StateDistribAddress.Reset();
        }
    }
}
