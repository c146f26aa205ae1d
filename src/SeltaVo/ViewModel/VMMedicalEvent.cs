/*
 * Drives the detail page of a medical event record. It exposes commands for recording a call,
 * adding a medical insight, sending an approved email, signing in, managing attendees and adding
 * the user's own attendance. After initialisation it keeps an address list tied to the event's
 * account and clears the chosen address whenever the account changes. Validation tries clone-based
 * validation first and falls back to offline rules, then adds date and time ordering checks. The
 * static helpers decide whether a call can be made from an event and build a new call, prefilled
 * from it, along either an accountless path or an account path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Navigation;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.View.Controls.MedicalEvent;
using SeltaVo.ViewModel.MedicalEvent;
using Windows.UI.Popups;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Metadata;

namespace SeltaVo.ViewModel
{
    public class VMMedicalEvent : VMBase
    {
        /// <summary>
        /// A typed view of Model, set in PostInitInstance. It stays null when the model is not a
        /// medical event.
        /// </summary>
        private MMedicalEvent _medicalEvent;
        /// <summary>
        /// The address choices for the event's account. The first entry is always the "none"
        /// address, followed by the account's addresses.
        /// </summary>
        internal ObservableCollection<MAddress> _addresses = new ObservableCollection<MAddress>();
        private RelayCommand<Button> _commandnew_key_medical_insight__v;

        //
        // Constructors
        //
        public VMMedicalEvent()
        {
        }

        //
        // Properties
        //
        public MMedicalEvent MedicalEvent
        {
            get { return _medicalEvent; }
            set { _medicalEvent = value; }
        }

        /// <summary>
        /// Hides a base command of the same name and records a call from this event through the
        /// static RecordCall.
        /// </summary>
        public new RelayCommand Commandrecord_call__v => new(() =>
        {
            RecordCall(_medicalEvent);
        });

        /// <summary>
        /// Created on first read and then reused, so each read returns the same command instance.
        /// </summary>
        public RelayCommand<Button> Commandnew_key_medical_insight__v => _commandnew_key_medical_insight__v ??= new RelayCommand<Button>(OnNewMedicalInsightClicked);
        /// <summary>
        /// Does nothing while no model is loaded. Otherwise it starts the approved-email flow for
        /// the current record id.
        /// </summary>
        public RelayCommand CommandSend_Approved_Email_vod => new(() =>
        {
            if (Model != null)
            {
                new MedicalEventSendEmail(Model.id).ToApprovedEmailPage();
            }
        });

        /// <summary>
        /// Editing is skipped when no model is loaded.
        /// </summary>
        public override void Edit()
        {
            if (Model == null)
            {
                return;
            }

            base.Edit();
        }

        /// <summary>
        /// Opens a flyout for creating a medical insight. When the event has no resolvable account
        /// reference, it starts from the default child parameters and lets the user pick among the
        /// account attendees. When it does have one, it builds the parameters itself, including the
        /// account reference. In both cases it falls back to a plain record type selector when no
        /// account choice applies. The flyout is anchored to the button passed as the clicked
        /// button's CommandParameter, if there is one.
        /// </summary>
        private void OnNewMedicalInsightClicked(Button btn)
        {
            if (Model != null)
            {
                MMedicalEvent me = Model as MMedicalEvent;
                SObject accountSobj = null;
                // Takes the accountless path when the account id is empty, the references map is
                // missing, or it has no "account__vr" entry. On success, accountSobj holds the
                // referenced account.
                if (string.IsNullOrEmpty(me.account__v) || me.References == null || !me.References.TryGetValue("account__vr", out accountSobj))
                {
                    // Start out by adding the default ones without the account
                    Dictionary<string, object> cmdNewParentDataDic =
                        GetCommandNewParameters("medical_insight__v");

                    // This call report is used only as the parent object needed to construct call
                    // entities for the attendee list.
                    VMCallReport dummyCallReport = new VMCallReport();
                    List<VMCallEntity> attendees = GetAccountTypeAttendees(dummyCallReport);
                    // No accounts in attendees list
                    if (attendees.Count < 1)
                    {
                        TortenexFlyout flyout = new TortenexFlyout { IsOpen = false };
                        if (btn.CommandParameter != null)
                        {
                            flyout.PlacementTarget = btn.CommandParameter as Button;
                        }

                        flyout.Content = new RecordTypeSelector(flyout, cmdNewParentDataDic);
                        return;
                    }

                    TortenexFlyout selectAccount = new TortenexFlyout { IsOpen = false };
                    if (btn.CommandParameter != null)
                    {
                        selectAccount.PlacementTarget = btn.CommandParameter as Button;
                    }

                    // No entity is preselected because the event has no account.
                    selectAccount.Content = new SelectMedicalEventAccount(selectAccount, null, attendees,
                        cmdNewParentDataDic);
                    return;
                }
                else
                {
                    // Add the account ID and seed prompt on account when there IS an account
                    Dictionary<string, object> cmdNewParentDataDic =
                        new Dictionary<string, object>();
                    cmdNewParentDataDic.Add("SObjName", "medical_insight__v");
                    cmdNewParentDataDic.Add("medical_event__v", Model.id);
                    cmdNewParentDataDic.Add("date__v", me.start_date__v);
                    Dictionary<string, SObject> referenceDic =
                        new Dictionary<string, SObject> { { "medical_event__vr", Model }, { "account__vr", accountSobj } };
                    cmdNewParentDataDic.Add("References", referenceDic);

                    MAccount account = accountSobj as MAccount;

                    VMCallReport dummyCallReport = new VMCallReport();
                    List<VMCallEntity> attendees = GetAccountTypeAttendees(dummyCallReport);

                    // A selector is shown when the reference is not an account, is a person
                    // account, or the event has no account attendees.
                    if (account == null || account.ispersonaccount__v || attendees.Count < 1)
                    {
                        TortenexFlyout flyout = new TortenexFlyout { IsOpen = false };
                        if (btn.CommandParameter != null)
                        {
                            flyout.PlacementTarget = btn.CommandParameter as Button;
                        }

                        flyout.Content = new RecordTypeSelector(flyout, cmdNewParentDataDic);
                    }
                    else
                    {
                        // Wraps the event's own account so the account selector can show it as the
                        // preselected choice.
                        VMCallEntity entity = new VMCallEntity(dummyCallReport, account, null);
                        TortenexFlyout selectAccount = new TortenexFlyout { IsOpen = false };
                        if (btn.CommandParameter != null)
                        {
                            selectAccount.PlacementTarget = btn.CommandParameter as Button;
                        }

                        selectAccount.Content = new SelectMedicalEventAccount(selectAccount, entity, attendees,
                            cmdNewParentDataDic);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the event's attendees whose type is "account__v" and wraps each matching
        /// account as a call entity. The ids go into a hash set first, so an account listed more
        /// than once appears only once. The list comes back empty when no model is loaded.
        /// </summary>
        private List<VMCallEntity> GetAccountTypeAttendees(VMCallReport dummyCallReport)
        {
            List<VMCallEntity> accountAttendees = new List<VMCallEntity>();
            if (Model != null)
            {
                List<MEventAttendee> eventAttendees = RepoMedicalEvents.getEventAttendees(Model.id);
                HashSet<string> accIds = new HashSet<string>();
                foreach (var attendee in eventAttendees)
                {
                    if (attendee.attendee_type__v == "account__v")
                    {
                        accIds.Add(attendee.account__v);
                    }
                }

                var accounts = RepoMedicalEvents.GetAccounts(accIds);
                foreach (var account in accounts)
                {
                    accountAttendees.Add(new VMCallEntity(dummyCallReport, account, null));
                }
            }

            return accountAttendees;
        }

        public ObservableCollection<MAddress> Addresses => _addresses;

        public RelayCommand Commandsign__v => new(() =>
        {
            LaunchSignInSheet();
        });

        public RelayCommand Commandmanage_attendees__v => new(() =>
        {
            // Passes the typed event, not the generic model, to the attendee management page.
            NavigationService.Navigate(Model2.PageName.ManageAttendeesPage, _medicalEvent);
        });


        public RelayCommand Commandadd_my_attendance__v => new(() =>
        {
            AddMyAttendance();
        });

        /// <summary>
        /// The buttons are exposed so that attendance handling can receive the UI element that
        /// triggered it.
        /// </summary>
        public UIElement AddMyAttendanceBtn { get; set; }
        public UIElement SignInSheetBtn { get; set; }

        private void AddMyAttendance()
        {
            // After the attendance is recorded, the page navigates to the current page again.
            RepoMedicalEvents.AddMyAttendance(Model as MMedicalEvent, AddMyAttendanceBtn);
            NavigationService.NavigateToCurrent();
        }

        private void LaunchSignInSheet()
        {
            // The sign-in page gets its own view model, built from the typed event.
            NavigationService.Navigate(Model2.PageName.MedicalEventSignInPage, new VMMedicalEventSignInPage(_medicalEvent));
        }

        /// <summary>
        /// When set, this replaces the base error message. It is filled by
        /// SetupMedicalErrMsgsOnPill.
        /// </summary>
        public string MedicalEventErrMsgOnPill { get; set; }
        public override string ErrorMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(MedicalEventErrMsgOnPill))
                    return MedicalEventErrMsgOnPill;
                else
                    return base.ErrorMessage;
            }
        }

        /// <summary>
        /// Runs its setup only once, guarded by Initialized.
        /// </summary>
        internal override void PostInitInstance()
        {
            if (!Initialized)
            {
                base.PostInitInstance();
                _medicalEvent = Model as MMedicalEvent;
                // The handler is attached before the type check, so it is attached even when the
                // model is not a medical event.
                Model.PropertyChanged += Model_PropertyChanged;
                if (_medicalEvent == null)
                {
                    return;
                }

                // Addresses are loaded up front only in edit mode when an account is already
                // chosen. Later account changes reload them through Model_PropertyChanged.
                if (IsEditMode() && !string.IsNullOrEmpty(_medicalEvent.account__v))
                {
                    initAddresses();
                }
            }
        }


        /// <summary>
        /// Adds the event id, the start date and a reference back to the event when the child
        /// object is the medical insight object. Every other child object gets only the base
        /// parameters.
        /// </summary>
        public override Dictionary<string, object> GetCommandNewParameters(string childObj)
        {
            Dictionary<string, object> parentDataDic = base.GetCommandNewParameters(childObj);
            // The following magical parameters are to pass onto Insight and multi-channel activity
            // Use CommandNew
            if (Model != null)
            {
                MMedicalEvent me = Model as MMedicalEvent;
                if (childObj == Model2.ObjectName.MedicalInsight)
                {
                    parentDataDic.Add("medical_event__v", Model.id);
                    parentDataDic.Add("date__v", me.start_date__v);
                    Dictionary<string, SObject> referenceDic =
                        new Dictionary<string, SObject> { { "medical_event__vr", Model } };
                    parentDataDic.Add("References", referenceDic);
                }
            }

            return parentDataDic;
        }

        /// <summary>
        /// When the account changes, the address list is rebuilt for the new account. The stored
        /// address is cleared, since it came from the previous account's list.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "account__v")
            {
                initAddresses();
                _medicalEvent.address__v = string.Empty;
            }
        }

        /// <summary>
        /// Clears the list before rebuilding it, so repeated account changes never leave addresses
        /// from an earlier account.
        /// </summary>
        private void initAddresses()
        {
            _addresses.Clear();
            _addresses.Add(MAddress.AddressNone);

            foreach (var address in RepoAddress.GetAccountAddresses(_medicalEvent.account__v, MAddress.CallAddrFields, true))
            {
                _addresses.Add(address);
            }
        }

        protected override void InitDataService()
        {
            base.InitDataService();
            // Lets the UI know when the event is locked
            DataSvc.SelectFields.Add("IsLocked");
            // The em_event__v field is requested only when event management behaviour is switched
            // on and the metadata actually describes that field on medical_event__v.
            if (SeltaVo.ConnectedMode.EMSwitches.IsEventManagementBehavior() &&
                MetadataProvider.GetObjectField("em_event__v", "medical_event__v", true) != null)
            {
                DataSvc.SelectFields.Add("em_event__v");
            }
        }


        /// <summary>
        /// Returns false straight away when no model is loaded. Otherwise the result is true only
        /// when RecordErrors is empty after all the checks.
        /// </summary>
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            if (Model == null)
            {
                return false;
            }

            if (useCloneValidation && HasValidationRules())
            {
                // Validation should first try an online validation.  Try to use offline validation if it fails.
                try
                {
                    // Any exception from clone validation is caught, and the offline rules run
                    // instead, so validation still gives a result.
                    ValidateByClone(usePageLayout);
                }
                catch
                {
                    RunOfflineValidationRules(usePageLayout);
                }
            }
            else
            {
                RunOfflineValidationRules(usePageLayout);
            }

            // Custom date and time checks run only when the earlier validation found no errors, so
            // they add to a clean list.
            if (RecordErrors.Count == 0)
            {
                CustomValidations();
            }

            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// Adds a duration error when both dates are set and the end falls at least a whole day
        /// before the start, or when both times are set and the start time is later than the end
        /// time. This assumes the model is a medical event.
        /// </summary>
        public override void CustomValidations()
        {
            base.CustomValidations();
            MMedicalEvent me = Model as MMedicalEvent;
            // Check for end date time after start date time
            if (me.end_date__v != null)
            {
                if (me.start_date__v != null)
                {
                    // Days counts only whole days. An end 30 hours before the start gives -1 and
                    // is flagged, while an end 5 hours before gives 0 and passes this check.
                    if (((DateTime)me.end_date__v).Subtract((DateTime)me.start_date__v).Days < 0)
                    {
                        RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("DurationError", MessageCatalogConstants.MSG_CAT_TABLET, "The event end date and time must occur after the start date and time"));
                    }
                }
            }

            if (me.end_time__v != null)
            {
                if (me.start_time__v != null && me.start_time__v > me.end_time__v )
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("DurationError", MessageCatalogConstants.MSG_CAT_TABLET, "The event end date and time must occur after the start date and time"));
                }
            }
        }

        /// <summary>
        /// Returns true whenever the event has an account and the account field is on its edit
        /// layout. Otherwise a call is possible only when call record types exist and the
        /// configured medical event record type id is non-empty and matches an active one. A null
        /// event returns false.
        /// </summary>
        public static bool IsValidToCreateCall(MMedicalEvent me)
        {
            if (me == null) return false;

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            //check if account field is on accountless layout
            if ((string.IsNullOrEmpty(me.account__v)) ||
                !metadataProvider.IsFieldOnEditLayout("medical_event__v", me.object_type__v,
                    "account__v"))
            {
                //check for valid call2__v record types
                var callRecordTypes = GetMetadataProvider().GetObjectTypes(Model2.ObjectName.Call2).ToList();
                if (!callRecordTypes.Any()) return false;

                //if it does and has a corresponding call record type, create call using the right record type
                var defEventRecType = RepoCallReports.getMedicalEventRecordType();
                return (!string.IsNullOrEmpty(defEventRecType) && callRecordTypes.Any(x => x.Active && x.id == defEventRecType));
            }

            return true;
        }

        /// <summary>
        /// Builds a new call prefilled from the event and navigates to it. The account comes from
        /// the event, or from eventAccountId when the event has none.
        /// </summary>
        public static void RecordCall(MMedicalEvent me, string eventAccountId = null)
        {
            if (me == null) return;

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

            Dictionary<string, object> parentDataDic = new();

            var selectedEventAccounts = me.account__v;
            if (string.IsNullOrEmpty(me.account__v))
            {
                selectedEventAccounts = eventAccountId ?? string.Empty;
            }

            //check if account field is on accountless layout
            if ((string.IsNullOrEmpty(selectedEventAccounts)) ||
                !metadataProvider.IsFieldOnEditLayout("medical_event__v", me.object_type__v, "account__v"))
            {
                //if it does and has a corresponding call record type, create call using the right record type
                var defEventRecType = RepoCallReports.getMedicalEventRecordType();
                // On the accountless path, the call gets only the event link and the medical event
                // record type.
                parentDataDic.Add("medical_event__v", me.id);
                var createdCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, Model2.ObjectName.Call2, defEventRecType, Metadata.eObjectState.New, parentDataDic);
                navigationService.Navigate(Model2.ObjectName.Call2, createdCall);
            }
            else
            {
                // Check for DNC
                var dncMsg = AccountUtils.CheckAndGetDoNotCallAccountMessage(selectedEventAccounts);
                // A non-null do-not-call message stops call creation after the message is shown.
                if (dncMsg != null)
                {
                    AccountUtils.ShowDoNotCallMessageDialog(dncMsg);
                    return;
                }


                // The call record type is derived from the account's record type. When no default
                // exists, no call is created and nothing is shown.
                var defCallRecType = metadataProvider.GetDefaultCallObjectTypeId(AccountUtils.getRecordTypeId(selectedEventAccounts));
                // Assign the medical event for a related account
                if (defCallRecType != null)
                {
                    // The event link is added only when the call layout for that record type shows
                    // the event field.
                    if (metadataProvider.IsFieldOnEditLayout(Model2.ObjectName.Call2, defCallRecType,
                            Model2.FieldName.MedicalEvent))
                    {
                        parentDataDic.Add("medical_event__v", me.id);
                    }

                    //if it does and has a corresponding call record type, create call using the right record type
                    parentDataDic.Add("account__v", selectedEventAccounts);

                    // The event's address is passed on only when the event layout shows an address
                    // field and an address is set.
                    if (metadataProvider.IsFieldOnEditLayout("medical_event__v", me.object_type__v, "address__v") && !string.IsNullOrEmpty(me.address__v))
                    {
                        parentDataDic.Add("parent_address__v", me.address__v);
                    }
                    var createdCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, Model2.ObjectName.Call2, defCallRecType, Metadata.eObjectState.New, parentDataDic);
                    navigationService.Navigate(Model2.ObjectName.Call2, createdCall);
                }
            }

        }

        /// <summary>
        /// Switches the error message shown on the pill to the offline label and returns the longer
        /// offline help text for the caller to show.
        /// </summary>
        public string SetupMedicalErrMsgsOnPill(object param)
        {
            MedicalEventErrMsgOnPill = MessageManager.getMessageCatalogWithDefault("NETWORK_STATUS_OFFLINE",
                MessageCatalogConstants.MSG_CAT_COMMON, "Offline");
            return MessageManager.getMessageCatalogWithDefault("EM_OFFLINE_HELP", MessageCatalogConstants.MSG_CAT_EM, "Unable to access server. Some features may be unavailable. Sync is required after updating any attendees. To attempt to reconnect, return to the events list and re-select the event.");
        }
    }
}
