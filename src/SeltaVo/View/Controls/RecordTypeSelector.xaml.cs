/*
 * Decides which object type a new record gets, then either starts creation at once or opens a list
 * of types to choose from. Each constructor stores one host (a button with a flyout, a
 * TortenexFlyout or a Popup), builds a record-type view model through InitVM and loads the
 * candidate types. If there are no types, or object_type__v is already in the parameters, creation
 * runs at once. If there is one type, its id is written to object_type__v before creation runs; if
 * there are several, the host is opened so the list shows. The parameters dictionary is shared
 * with the view models and changed in place. A click on the list writes the clicked type's id,
 * closes the host and passes the parameters on.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.View.Controls.CLM;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.RecordType;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;

namespace SeltaVo.View.Controls
{
    public sealed partial class RecordTypeSelector
    {
        /// <summary>
        /// Callers use this to take over after a click: it gets the shared parameters, the clicked
        /// element as the placement target for a confirmation, and the cancel and confirm actions
        /// held by this control.
        /// </summary>
        public delegate void RecordTypeSelectedDelegate(Dictionary<string, object> parameters, object recTypeConfirmationPlacementTarget, CLMRecordTypeSelector.ConfirmationCancelAction cancelAction, CLMRecordTypeSelector.ConfirmationConfirmAction confirmAction, CLMCallLocationSelector.ConfirmationConfirmAction callLocationConfirmAction);

        public RecordTypeSelectedDelegate OnRecordTypeSelected { get; set; }

        private VMBase _vm;
        private TortenexFlyout _flyout;
        /// <summary>
        /// The constructors clear this button's Flyout so it does not show the list by itself; it
        /// is attached again only when several types are found.
        /// </summary>
        private DSButton _parentButton;

        #region CLM
        public CLMRecordTypeSelector.ConfirmationCancelAction ConfirmationDialogCancelAction { get; set; }

        public CLMRecordTypeSelector.ConfirmationConfirmAction ConfirmationDialogConfirmAction { get; set; }

        public CLMCallLocationSelector.ConfirmationConfirmAction CallLocationConfirmationDialogConfirmAction { get; set; }
        #endregion CLM

        public event EventHandler<EventArgs> Completed;

        private Popup _popup;
        private Dictionary<string, object> _parameters;
        private VMRecordType _viewModel;

        /// <summary>
        /// Resolved from the service locator when the control is built; only the CLM call branch of
        /// the popup constructor uses it.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// For order__v, the only offered type is the account's DefaultOrderType, and only when vm
        /// is a VMAccountDetail that has one. In every other case _viewModel stays null and the
        /// constructor returns without doing anything. Creation goes through the host view model's
        /// CommandNew.
        /// </summary>
        public RecordTypeSelector(VMBase vm, DSButton parentButton, Flyout parentFlyout, Dictionary<string, object> parameters)
        {
            InitializeComponent();

            _vm = vm;
            _parentButton = parentButton;
            _parentButton.Flyout = null;
            _parameters = parameters;

            if (parameters.TryGetValue("SObjName", out var paramValue))
            {
                var objectName = paramValue as string;

                if (objectName == "order__v")
                {
                    // Creating Order from Account
                    if (_vm is VMAccountDetail detailViewModel)
                    {
                        if ((detailViewModel.Model as MAccount).DefaultOrderType is MObjectType type)
                        {
                            _viewModel = new VMRecordType(_parameters);

                            _viewModel.ObjectTypes.Add(type);
                        }
                    }
                }
                else
                {
                    InitVM(objectName);
                    _viewModel.InitRecordTypes(objectName, ObjectTypeFilter.Created);
                }

                // Reached only on the order branch when no default order type was found: nothing
                // is created and no list opens.
                if (_viewModel == null) return;

                DataContext = _viewModel;

                if (_viewModel.ObjectTypes.Count == 0)
                {
                    _vm.CommandNew.Execute(_parameters);
                }
                else
                {

                    // A type chosen before the control was built wins over the loaded list,
                    // whatever its count.
                    if (_parameters.ContainsKey("object_type__v"))
                    {
                        _vm.CommandNew.Execute(_parameters);

                    }
                    else if (_viewModel.ObjectTypes.Count == 1)
                    {
                        // With one type, a medical inquiry view model on a call report with a
                        // non-null MIOverlayController opens the overlay instead of creating the
                        // record, and object_type__v is not written.
                        if (ShouldShowMIOverlay(parameters))
                        {
                            (_viewModel as VMMIRecordType).OpenMIOverlay(_vm as VMCallReport);

                        }
                        else
                        {

                            ReplaceRecordTypeId(_viewModel.ObjectTypes.First());
                            _vm.CommandNew.Execute(_parameters);
                        }

                    }
                    else
                    {
                        // The flyout that was removed at the start is attached again, and the
                        // bindable flag then opens it over the button.
                        _parentButton.Flyout = parentFlyout;
                        _parentButton.BindableFlyoutIsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the button constructor, but when there are several types it
        /// opens a TortenexFlyout instead.
        /// </summary>
        public RecordTypeSelector(VMBase vm, TortenexFlyout flyout, Dictionary<string, object> parameters)
        {
            InitializeComponent();

            _vm = vm;
            _flyout = flyout;
            _parameters = parameters;

            if (parameters.TryGetValue("SObjName", out var paramValue))
            {
                var objectName = paramValue as string;

                if (objectName == "order__v")
                {
                    // Creating Order from Account
                    if (_vm is VMAccountDetail detailViewModel)
                    {
                        if ((detailViewModel.Model as MAccount).DefaultOrderType is MObjectType type)
                        {
                            _viewModel = new VMRecordType(_parameters);

                            _viewModel.ObjectTypes.Add(type);
                        }
                    }
                }
                else
                {
                    InitVM(objectName);
                    _viewModel.InitRecordTypes(objectName, ObjectTypeFilter.Created);
                }

                if (_viewModel == null) return;

                DataContext = _viewModel;

                if (_viewModel.ObjectTypes.Count == 0)
                {
                    _vm.CommandNew.Execute(_parameters);
                }
                else
                {

                    if (_parameters.ContainsKey("object_type__v"))
                    {
                        _vm.CommandNew.Execute(_parameters);

                    }
                    else if (_viewModel.ObjectTypes.Count == 1)
                    {
                        if (ShouldShowMIOverlay(parameters))
                        {
                            (_viewModel as VMMIRecordType).OpenMIOverlay(_vm as VMCallReport);

                        }
                        else
                        {

                            ReplaceRecordTypeId(_viewModel.ObjectTypes.First());
                            _vm.CommandNew.Execute(_parameters);
                        }

                    }
                    else
                    {
                        _flyout.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// These constructors have no host view model, so ResolveRecordTypes makes the choice and
        /// calls the view model's Action methods. The callback runs only when there are several
        /// types, and reattaches and opens the button's flyout.
        /// </summary>
        public RecordTypeSelector(DSButton parentButton, Flyout parentFlyout, Dictionary<string, object> parameters, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.Created)
        {
            InitializeComponent();

            _parentButton = parentButton;
            _parentButton.Flyout = null;
            _parameters = parameters;

            if (parameters.TryGetValue("SObjName", out var paramValue))
            {
                ResolveRecordTypes(paramValue as string, objectTypeFilter, () =>
                {
                    _parentButton.Flyout = parentFlyout;
                    _parentButton.BindableFlyoutIsOpen = true;
                });
            }
        }

        public RecordTypeSelector(TortenexFlyout flyout, Dictionary<string, object> parameters, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.Created)
        {
            InitializeComponent();

            _flyout = flyout;
            _parameters = parameters;

            if (parameters.TryGetValue("SObjName", out var paramValue))
            {
                ResolveRecordTypes(paramValue as string, objectTypeFilter, () =>
                {
                    _flyout.IsOpen = true;
                });
            }
        }

        /// <summary>
        /// Add throws ArgumentException if the dictionary already holds RecordtypeSelectorPopup or
        /// RecordtypeSelectorListView, so each call needs a parameters dictionary without those
        /// keys.
        /// </summary>
        public RecordTypeSelector(Popup popup, Dictionary<string, object> parameters)
        {
            InitializeComponent();

            _popup = popup;
            _parameters = parameters;

            _parameters.Add("RecordtypeSelectorPopup", _popup);
            _parameters.Add("RecordtypeSelectorListView", RecordTypesList);

            //If a confirmation dialog is opened and then the view is updated, the action narrows to the view.
            //By the time the dialog is returned and we need to access the action, it may be null.
            ConfirmationDialogCancelAction = new CLMRecordTypeSelector.ConfirmationCancelAction(ConfirmationDialogCanceled);
            ConfirmationDialogConfirmAction = new CLMRecordTypeSelector.ConfirmationConfirmAction(ConfirmationDialogConfirmed);

            if (parameters.TryGetValue("SObjName", out var paramValue))
            {
                var objectName = paramValue as string;
                InitVM(objectName);
                // For a call with a CLMAccount in the parameters, the list holds the call types
                // allowed for that account's object_type__v, sorted by Label. If that value is not
                // an MAccount, the member access throws.
                if ("call2__v".Equals(objectName) && parameters.ContainsKey("CLMAccount"))
                {
                    var sObjectType = (parameters["CLMAccount"] as MAccount).object_type__v;

                    _viewModel.ObjectTypes = _metadataProvider.GetAllowedCallObjectTypes(sObjectType)
                        .OrderBy(x => x.Label).Select(objectType => (MObjectType)objectType).ToList();
                }
                else
                {
                    _viewModel.InitRecordTypes(objectName, ObjectTypeFilter.Created);
                }

                DataContext = _viewModel;

                // With several types this constructor opens nothing; the list is shown through
                // DataContext inside the popup.
                if (_viewModel.ObjectTypes.Count == 0)
                {
                    _viewModel.ActionWithNoRecordType();
                }
                else
                {

                    if (_parameters.ContainsKey("object_type__v"))
                    {
                        _viewModel.ActionWithSingleRecordType();

                    }
                    else if (_viewModel.ObjectTypes.Count == 1)
                    {
                        ReplaceRecordTypeId(_viewModel.ObjectTypes.First());
                        _viewModel.ActionWithSingleRecordType();
                    }
                }
            }
        }

        public RecordTypeSelector(string connectedSObj, TortenexFlyout flyout, Dictionary<string, object> parameters)
        {}

        public VMRecordType GetVMRecordType()
        {
            return _viewModel;
        }
        /*
         * Should show MI overlay if the parameters contain the controller (passed from VMRecordType's ActionWithSingleRecordType method if overlay is needed)
         * and when the ViewModel is a VM_MI instance, which indicates that the original feature or call location was a medical inquiry.
         */
        private bool ShouldShowMIOverlay(Dictionary<string, object> parameters)
        {
            // ContainsKey is checked before the indexer, so a missing key returns false instead of
            // throwing KeyNotFoundException.
            return parameters.ContainsKey("MIOverlayController") && 
                parameters["MIOverlayController"] != null && 
                _viewModel != null && 
                _viewModel is VMMIRecordType && 
                _vm is VMCallReport;
        }
        private void OnCompleted() 
        { 
            Completed?.Invoke(this, EventArgs.Empty); 
        }

        /// <summary>
        /// Example: with two types and no object_type__v, showMultipleMatchPicker opens the host.
        /// With exactly one type, its id goes into the parameters and ActionWithSingleRecordType
        /// runs. With zero types, ActionWithNoRecordType runs.
        /// </summary>
        private void ResolveRecordTypes(string sObjectName, ObjectTypeFilter objectTypeFilter, Action showMultipleMatchPicker)
        {
            InitVM(sObjectName);
            _viewModel.InitRecordTypes(sObjectName, objectTypeFilter);

            DataContext = _viewModel;

            if (_viewModel.ObjectTypes.Count == 0)
            {
                _viewModel.ActionWithNoRecordType();
            }
            else
            {
                if (_parameters.ContainsKey("object_type__v"))
                {
                    _viewModel.ActionWithSingleRecordType();
                }
                else if (_viewModel.ObjectTypes.Count == 1)
                {
                    ReplaceRecordTypeId(_viewModel.ObjectTypes.First());
                    _viewModel.ActionWithSingleRecordType();
                }
                else
                {
                    showMultipleMatchPicker();
                }
            }
        }

        /// <summary>
        /// Creates a new view model on every call, sharing the same _parameters dictionary.
        /// sObjectName must not be null, because Equals is called on it. Only the account view
        /// model is wired to Completed, through its AccountAdded event.
        /// </summary>
        internal void InitVM(string sObjectName)
        {
            if (sObjectName.Equals("account__v"))
            {
                _viewModel = new VMAccountRecordType(_parameters);
                (_viewModel as VMAccountRecordType).AccountAdded += (_, _) =>
                {
                    OnCompleted();
                };
            }
            else if (sObjectName.Equals("medical_inquiry__v"))
            {
                _viewModel = new VMMIRecordType(_parameters);
            }
            else
            {
                _viewModel = new VMRecordType(_parameters);
            }
        }

        /// <summary>
        /// Each constructor sets at most one of the three hosts, so this closes the one in use;
        /// hosts left null are skipped.
        /// </summary>
        internal void Close()
        {
            // Close the flyout or reset the parent button properties to close the popup containing the record type selectors
            if (_flyout is not null)
            {
                _flyout.IsOpen = false;
            }
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
            if (_parentButton != null)
            {
                _parentButton.BindableFlyoutIsOpen = false;
            }
        }

        /// <summary>
        /// Clicked items that are not MObjectType are ignored. The id is written before the
        /// hand-off, so the delegate or view model reads the clicked type from _parameters.
        /// </summary>
        private void RecordTypesList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is MObjectType type)
            {
                ReplaceRecordTypeId(type);
                Close();

                if (OnRecordTypeSelected is not null)
                {
                    OnRecordTypeSelected(_parameters, e.OriginalSource, ConfirmationDialogCancelAction,
                        ConfirmationDialogConfirmAction, CallLocationConfirmationDialogConfirmAction);
                }
                else
                {
                    // _vm and _flyout may be null here, depending on which constructor built the
                    // control.
                    _viewModel.RecordTypeSelected(_vm, _flyout);
                }
            }
        }

        private void ConfirmationDialogCanceled()
        {
            // Clearing the selection removes the highlight from the cancelled type.
            RecordTypesList.SelectedIndex = -1; // unselect recordtype 
        }

        private void ConfirmationDialogConfirmed(MAccount selectedAccount, string recordTypeId, MAccount callLocation)
        {
            Close();

            // The parent popup is closed only when all three CLM keys are present and ParentPopup
            // holds a Popup.
            if (_parameters.ContainsKey("CLMAccount")
                && _parameters.ContainsKey("VMCLM")
                && _parameters.ContainsKey("object_type__v"))
            {
                // We are using a twin screen view, close the parent popup

                var vmClmParent = _parameters.ContainsKey("ParentPopup") ? _parameters["ParentPopup"] as Popup : null;
                if (vmClmParent != null)
                {
                    vmClmParent.IsOpen = false;
                }
            }
        }

        private void ReplaceRecordTypeId(MObjectType vmEntity)
        {
            // The indexer adds the key or overwrites an earlier value, so the most recent choice
            // wins.
            _parameters["object_type__v"] = vmEntity.id;
        }
    }
}
