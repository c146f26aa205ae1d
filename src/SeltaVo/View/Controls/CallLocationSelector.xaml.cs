/*
 * Lists call locations for an account in a popup and turns a tap into either a caller-supplied
 * confirmation callback or a direct view-model call. The constructor that takes a popup and a
 * shared parameter dictionary adds the popup to that dictionary and wires this class's own cancel
 * and confirm handlers. It builds VMCallLocation only when "CLMAccount" is present, and that view
 * model acts at once when there are zero or one locations. A tap stores the chosen account under
 * "Call_Location_Selected" before any callback runs. Cancel either rebuilds the record type
 * selector from dictionary entries or clears the selection, and confirm closes this popup and
 * possibly its parent.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.View.Controls.CLM;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public sealed partial class CallLocationSelector
    {
        /// <summary>
        /// Remains null when the parameterless constructor is used, in which case Close has no
        /// effect.
        /// </summary>
        private Popup _popup = null;
        /// <summary>
        /// The caller's dictionary, also handed to VMCallLocation; this class writes
        /// "CallLocationSelectorPopup" and "Call_Location_Selected" into it.
        /// </summary>
        private Dictionary<string, object> _parameters;
        private VMCallLocation _viewModel;
        public event EventHandler<EventArgs> Completed;
        /// <summary>
        /// Raises Completed with empty arguments only when at least one handler is attached.
        /// </summary>
        private void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }

        public CallLocationSelector()
        {
            this.InitializeComponent();
        }

        private void CallLocation_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Taps are ignored unless the selected item is an MAccount.
            if (CallLocationsList.SelectedItem is MAccount mAccount)
            {
                // The indexer overwrites any earlier choice, so after repeated taps only the last
                // account remains.
                _parameters["Call_Location_Selected"] = mAccount;

                if (OnCallLocationSelected != null)
                {
                    // The handler receives the tap's original source as a placement target plus
                    // both confirmation callbacks; returning here skips the view-model path.
                    OnCallLocationSelected(_parameters, e.OriginalSource, ConfirmationDialogCancelAction, ConfirmationDialogConfirmAction);
                    return;
                }
                // With no handler assigned, the view model is notified directly with a null
                // argument.
                _viewModel.CallLocationSelected(null);
            }
        }

        public delegate void CallLocationSelectedDelegate(Dictionary<string, object> parameters, object callLocationConfirmationPlacementTarget, CLMCallLocationSelector.ConfirmationCancelAction cancelAction, CLMCallLocationSelector.ConfirmationConfirmAction confirmAction);

        public CallLocationSelectedDelegate OnCallLocationSelected { get; set; }

        public CLMCallLocationSelector.ConfirmationCancelAction ConfirmationDialogCancelAction { get; set; }

        public CLMCallLocationSelector.ConfirmationConfirmAction ConfirmationDialogConfirmAction { get; set; }

        public CallLocationSelector(Popup popup, Dictionary<string, object> parameters)
        {
            this.InitializeComponent();

            _popup = popup;
            _parameters = parameters;
            // Dictionary.Add throws if the key already exists, so each instance needs a dictionary
            // that does not yet contain "CallLocationSelectorPopup".
            _parameters.Add("CallLocationSelectorPopup", _popup);

            // These defaults can be replaced through the public setters before a tap passes them
            // on.
            ConfirmationDialogCancelAction = confirmationDialogCanceled;
            ConfirmationDialogConfirmAction = confirmationDialogConfirmed;

            object value = null;

            // Fetch the required parameters from the dictionary.
            if (parameters.TryGetValue("CLMAccount", out value))
            {
                _viewModel = new VMCallLocation(_parameters);
                this.DataContext = _viewModel;

                // Zero or one location is resolved during construction itself, without waiting for
                // the user to tap.
                if (_viewModel.CallLocations.Count == 0)
                {
                    // If no Call Locations were returned, proceed to the next modal with the CLM Account
                    _viewModel.ActionWithNoCallLocation();
                }
                else if (_viewModel.CallLocations.Count == 1)
                {
                    // If only one Call Location was returned, call the VMCallLocation callback 
                    // with the CLM Account and the Call Location
                    _viewModel.ActionWithSingleCallLocation();
                }
            }
        }

        internal void Close()
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
        }

        private void confirmationDialogCanceled()
        {
            // When "RecordtypeSelectorPopup" is present, this popup closes and a new
            // CLMRecordTypeSelector is built from the dictionary, with null for any missing or
            // mistyped entry. hasParentPopup is true whenever the key exists, even if its value is
            // not a Popup.
            if (_parameters.ContainsKey("RecordtypeSelectorPopup"))
            {
                this.Close();
                var clmAccount = _parameters.ContainsKey("CLMAccount") ? _parameters["CLMAccount"] as MAccount : null;
                var vmclm = _parameters.ContainsKey("VMCLM") ? _parameters["VMCLM"] as SeltaVo.ViewModel.CLM.VMCLM : null;
                var parentPopup = _parameters.ContainsKey("ParentPopup") ? _parameters["ParentPopup"] as Popup : null;
                var parentListView = _parameters.ContainsKey("ParentListView") ? _parameters["ParentListView"] as Microsoft.UI.Xaml.Controls.ListView : null;
                var hasParentPopup = _parameters.ContainsKey("ParentPopup");
                var confirmationDialogConfirmAction = _parameters.ContainsKey("ConfirmationDialogConfirmAction") ? _parameters["ConfirmationDialogConfirmAction"] as CLMRecordTypeSelector.ConfirmationConfirmAction : null;
                var callLocationConfirmationDialogConfirmAction = _parameters.ContainsKey("CallLocationConfirmationDialogConfirmAction") ? _parameters["CallLocationConfirmationDialogConfirmAction"] as CLMCallLocationSelector.ConfirmationConfirmAction : null;

                // The new selector instance is not kept by this class.
                new CLMRecordTypeSelector(clmAccount,
                                          vmclm,
                                          parentPopup,
                                          parentListView,
                                          hasParentPopup,
                                          confirmationDialogConfirmAction,
                                          callLocationConfirmationDialogConfirmAction,
                                          showCallLocationSelectorIfEnabled: true);
            }
            else
            {
                // Clearing the selection lets the user tap the same location again after
                // cancelling.
                CallLocationsList.SelectedIndex = -1;
            }

        }

        /// <summary>
        /// Always closes this popup, but closes the parent popup only when all four keys are
        /// present and "ParentPopup" holds a Popup.
        /// </summary>
        private void confirmationDialogConfirmed(MAccount selectedAccount, string recordTypeId, MAccount callLocation)
        {
            this.Close();
            if (_parameters.ContainsKey("CLMAccount") &&
                _parameters.ContainsKey("VMCLM") &&
                _parameters.ContainsKey("object_type__v") &&
                _parameters.ContainsKey("Call_Location_Selected"))
            {
                var parentPopup = _parameters.ContainsKey("ParentPopup") ? _parameters["ParentPopup"] as Popup : null;

                if (parentPopup != null)
                {
                    parentPopup.IsOpen = false;
                }
            }
        }
    }
}
