/*
 * Drives a walk-in attendee registration form. PrepareInputCtrlsAsync reads the configured field
 * items from DataBatch.config, resets their values and builds one input control per item into
 * Store. It then wraps each control in a holder and publishes the holders as WalkInFieldsContent.
 * Each holder calls back into CheckUserInputData, which re-runs PopulateDataAndCheckInputs over
 * Store to set HasAllRequriedInputs, and IsAddButtonEnabled runs the same check on every read.
 * CreateVMEventAttendee later builds a new event attendee view model and copies the entered item
 * values into its model, so PrepareInputCtrlsAsync must run first for the checks and the copy to
 * see any controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.EM.WalkIn;
using SeltaVo.ViewModel.EM.WalkIn;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.EM.WalkIn
{
    public class VMWalkInRegister : TortenexObservableObject
    {
        /// <summary>
        /// The content collection starts empty and stays empty until PrepareInputCtrlsAsync builds
        /// controls and replaces it.
        /// </summary>
        public VMWalkInRegister(WalkInDataBatch dataBatch, bool isReconciliationWalkin)
        {
            IsReconciliationWalkIn = isReconciliationWalkin;
            WalkInFieldsContent = new System.Collections.ObjectModel.ObservableCollection<View.EM.WalkIn.WalkInFieldHolderUI>();
            DataBatch = dataBatch;
        }
        /// <summary>
        /// Exposes the live list rather than a copy, so callers see the clears and adds done by
        /// PrepareInputCtrlsAsync; it holds only controls whose CreateCtrl returned non-null.
        /// </summary>
        public List<WalkInFieldCreateCtrl> Store => _store;
        private List<WalkInFieldCreateCtrl> _store = new List<WalkInFieldCreateCtrl>();

        private ObservableCollection<View.EM.WalkIn.WalkInFieldHolderUI> _WalkInFieldsContent;

        /// <summary>
        /// The setter raises a change notification because PrepareRegularWalkInDataSource replaces
        /// the whole collection instead of editing it.
        /// </summary>
        public ObservableCollection<View.EM.WalkIn.WalkInFieldHolderUI> WalkInFieldsContent
        {
            get => _WalkInFieldsContent;
            set
            {
                _WalkInFieldsContent = value;
                RaisePropertyChanged("WalkInFieldsContent");
            }
        }

        /// <summary>
        /// Set once in the constructor; it is passed as addMustHaveFields when reading field items
        /// and picks the caption in CancelContent.
        /// </summary>
        public bool IsReconciliationWalkIn { get; private set; }

        public Func<Task> ReconciliationRefreshPage { get; set; }

        private bool _hasAllRequriedInputs;
        public bool HasAllRequriedInputs
        {
            get { return _hasAllRequriedInputs; }
            set { SetProperty(ref _hasAllRequriedInputs, value); }
        }

        private string _AttendeeAddedText = string.Empty;
        /// <summary>
        /// Stores a bare attendee name and formats it into the catalog message on read, e.g.
        /// "Smith, Jane" gives "Last Attendee Added: Smith, Jane" with the default text; a null or
        /// empty name yields an empty string so no message shows.
        /// </summary>
        public string AttendeeAddedText
        {
            get
            {
                if (string.IsNullOrEmpty(_AttendeeAddedText))
                {
                    return string.Empty;
                }

                return Settings.MessageManager.getMessageCatalogWithDefault("ATTENDEE_ADDED", Settings.MessageCatalogConstants.MSG_CAT_EM,
                        "Last Attendee Added: {0}", new[] { _AttendeeAddedText });
            }
            set
            {
                _AttendeeAddedText = value;
                RaisePropertyChanged("AttendeeAddedText");
            }
        }

        private bool _isAddButtonEnabled;
        public bool IsAddButtonEnabled
        {
            // Recomputed from the current controls on every read, so the stored field is not
            // consulted; raising the change from the setter is what makes a bound view query this
            // getter again.
            get
            {
                if (PopulateDataAndCheckInputs())
                {
                    return true;
                }else
                {
                    return false;
                }
            }
            set
            {
                _isAddButtonEnabled = value;
                RaisePropertyChanged("IsAddButtonEnabled");
            }
        }

        public string DoneLabel
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_DONE, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            }
        }
        public string NewWalkInLabel
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault("NEW_WALK_IN", Settings.MessageCatalogConstants.MSG_CAT_EM, "New Walk-In");
            }
        }

        public string CancelContent
        {
            get
            {
                // A reconciliation walk-in shows "Done" on this button instead of "Cancel".
                if (IsReconciliationWalkIn)
                {
                    return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_DONE, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Done");
                }
                else
                {
                    return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
                }
            }
        }

        public string AddContent
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault("ADD", Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Add");
            }
        }

        public string AddLabel { get { return AddContent; } }

        public string EnterInfoLabel
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault("PLEASE_ENTER_INFORMATION", Settings.MessageCatalogConstants.MSG_CAT_EM, "Please enter your information");
            }
        }
        public string BackLabel
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_BACK, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Back");
            }
        }
        public string CompleteRegistrationLabel
        {
            get
            {
                return Settings.MessageManager.getMessageCatalogWithDefault("COMPLETE_REGISTRATION", Settings.MessageCatalogConstants.MSG_CAT_EM, "Complete Registration");
            }
        }
        public List<WalkInFieldItem> GetWalkInFieldItems(bool addMustHaveFields)
        {
            return DataBatch.config.GetWalkInFieldItems(addMustHaveFields);
        }
        public WalkInDataBatch DataBatch { get; private set; }

        public ViewModel.MedicalEvent.VMEventAttendee CreateVMEventAttendee()
        {
            // Falls back to an empty record type id when the mapping returns null.
            var recordyTypeId = ViewModel.EM.Event.EvtAttendeeRecordtypeHelper.ApplyObjectTypeMappingToEventAttendee(DataBatch.medicalEvent)?.id ?? string.Empty;
            var resultVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<Interfaces.IViewModelBuilder>().CreateInstance(null,
                "event_attendee__v", recordyTypeId,
                Metadata.eObjectState.New, null) as ViewModel.MedicalEvent.VMEventAttendee;

            // Field values are copied into the model before PostInitInstance runs, and
            // NavigateOnClose is cleared so closing the attendee view does not navigate.
            PopulateAttendee(resultVM.Model as Model.MEventAttendee);
            resultVM.PostInitInstance();
            resultVM.NavigateOnClose = false;

            return resultVM;
        }

        private void PopulateAttendee(Model.MEventAttendee attendee)
        {
            if (attendee == null)
                return;

            // Collected during the copy so the attendee's display name can be built after the
            // loop.
            string firstName = string.Empty, lastName = string.Empty;
            // Reads with must-have fields added for a reconciliation walk-in, so every field
            // shown on the form is copied here.
            foreach (var item in DataBatch.config.GetWalkInFieldItems(IsReconciliationWalkIn))
            {
                var fldName = item.Fld.Name;
                var fieldValue = item.SObj.GetValue(fldName);
                attendee.SetValue(fldName, fieldValue);

                // Names are matched case-insensitively; a non-string value for either name field
                // counts as empty.
                if (item.Fld.Name.ToLower() == "first_name__v")
                    firstName = fieldValue as string ?? string.Empty;
                if (item.Fld.Name.ToLower() == "last_name__v")
                    lastName = fieldValue as string ?? string.Empty;

            }
            attendee.medical_event__v = DataBatch.medicalEvent.id;
            // Builds "Last, First" and trims commas and spaces from both ends: last "Smith" alone
            // gives "Smith, " and then "Smith", first "Jane" alone gives ", Jane" and then "Jane",
            // and both empty give "". The same value is written to attendee__v.
            attendee.attendee_name__v = (lastName + ", " + firstName).Trim(new char[] { ',', ' ' });
            attendee.attendee__v = (lastName + ", " + firstName).Trim(new char[] { ',', ' ' });
        }

        /// <summary>
        /// Callback handed to every holder; its argument is ignored and every control is
        /// re-checked.
        /// </summary>
        private void CheckUserInputData(object obj)
        {
            HasAllRequriedInputs = PopulateDataAndCheckInputs();
        }

        /// <summary>
        /// A required field fails when its result is null or an empty string, while non-string
        /// results such as false or 0 count as entered. Optional fields never fail, and an empty
        /// Store returns true. The loop does not stop at the first failure, so GetResultedData is
        /// called on every control.
        /// </summary>
        public bool PopulateDataAndCheckInputs()
        {
            var dataEntered = true;
            foreach (var walkInField in _store)
            {
                var result = walkInField.GetResultedData();

                if (walkInField.GetWalkInFieldItem().IsReq)
                {
                    if (result == null)
                    {
                        dataEntered = false;
                    }

                    if (result is String && string.IsNullOrEmpty(result as String))
                    {
                        dataEntered = false;
                    }
                }
            }
            return dataEntered;
        }

        public async Task PrepareInputCtrlsAsync()
        {
            var isReconciliationWalkIn = IsReconciliationWalkIn;

            // When no items are configured this returns before Store is cleared, so any earlier
            // controls and content stay in place.
            if (GetWalkInFieldItems(isReconciliationWalkIn).Count == 0)
                return;

            _store.Clear();
            foreach (var item in GetWalkInFieldItems(isReconciliationWalkIn))
            {

                // Number fields keep their current value. A picklist takes its implicit default
                // only when that default is a bool, and every other non-number field is cleared to
                // null so the form starts blank.
                if (!item.Fld.IsNumberFieldType)
                {
                    if (item.Fld.Type == FieldType.Picklist)
                    {
                        var defValue = item.Fld.GetImplicitDefaultValue();
                        if (defValue is bool)
                        {
                            var boolDefValue = (bool)defValue;
                            item.SObj.SetValue(item.Fld.Name, boolDefValue);
                        }
                        else
                        {
                            item.SObj.SetValue(item.Fld.Name, null);
                        }

                    }
                    else
                    {
                        item.SObj.SetValue(item.Fld.Name, null);
                    }
                }

                // The attendee status field is marked read-only when its picklist has a single
                // item.
                if (item.Fld.Name == "event_attendee_status__v")
                {
                    item.IsReadOnlyForSingleItemInPicklist = true;
                }

                WalkInFieldCreateCtrl walkInField;
                // The meal opt-in field gets its own control type, and all other fields get the
                // generic one.
                if (item.Fld.Name == "meal_opt_in__v")
                    walkInField = new MealOptInWalkInFieldCtrl(item);
                else
                    walkInField = new WalkInFieldCreateCtrl(item);

                // Fields whose control cannot be created are left out of Store, and therefore out
                // of both the form and the required-input check.
                if (walkInField.CreateCtrl() != null)
                    _store.Add(walkInField);
            }

            // With no usable controls the existing WalkInFieldsContent is left unchanged.
            if (_store.Count == 0)
                return;

            PrepareRegularWalkInDataSource();
        }

        private void PrepareRegularWalkInDataSource()
        {
            // Builds a fresh collection in Store order and assigns it once at the end, so the
            // binding sees a single replacement.
            var dataSource = new System.Collections.ObjectModel.ObservableCollection<View.EM.WalkIn.WalkInFieldHolderUI>();

            foreach (var walkIn in _store)
            {
                var holder = new View.EM.WalkIn.WalkInFieldHolderUI(CheckUserInputData) { Margin = new Thickness(0) };
                dataSource.Add(holder);

                PutInHolder(holder, walkIn);
            }

            WalkInFieldsContent = dataSource;
        }

        /// <summary>
        /// Does nothing if either argument is null.
        /// </summary>
        private void PutInHolder(View.EM.WalkIn.WalkInFieldHolderUI holder, WalkInFieldCreateCtrl walkIn)
        {
            if (holder != null && walkIn != null)
            {
                holder.UpdateUI(walkIn.GetCtrl(), walkIn.GetWalkInFieldItem());
            }
        }
    }
}
