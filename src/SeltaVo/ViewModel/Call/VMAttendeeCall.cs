using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Windows.Data.Json;
using SQLite;
using Prism.Commands;
using SeltaVo.Validation;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo;
using SeltaVo.Utils;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using ObservableDictionary = Tortenex.CrmDesktop.Universal.ObservableDictionary<string, object>;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Builds one attendee's own call record from the group parent call held by
    /// Attendee.CallReport; nearly every method assumes Attendee and Attendee.CallReport are
    /// non-null.
    /// </summary>
    public class VMAttendeeCall : VMBase
    {
        internal VMCallEntity Attendee = null;
        private Model.MCall _call = null;
        private bool _hasCurrencyFieldonASFSection = false;
        private readonly bool _preCallNotesInheritsFromParent;

        public SeltaVo.Model.MCall Call
        {
            get { return _call; } 
            set
            {
                if (_call != value)
                {
                    _call = value;
                    this.RaisePropertyChanged("Call");
                }
            }
        }

        public bool IsSavedCall
        {
            get
            {
                if (this.Call != null)
                {
                    if (this.Call.call2_status__v == "saved__v" || this.Call.call2_status__v == "submitted__v")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPlannedCall
        {
            get
            {
                if (this.Call != null && this.Call.call2_status__v == "planned__v")
                {
                    return true;
                }
                return false;
            }
        }

        private bool IsStampFrozenForSignature
        {
            get
            {
                var command = Attendee.CallReport?.CommandName;
                var isUnsignedSignatureAttempt = command == KnownCommand.Sign && !this.Call.signature_date__v.HasValue;
                // The stamp is frozen once a signature request exists, unless this is a Sign
                // command on a call with no signature date yet, or once a signature date exists
                // and the command is not Sign. When frozen, license, DEA, ship-to, supervising
                // physician and state distributor stamps keep their signed values.
                return (this.Call.signature_request_uuid__v.IsSomething() && !isUnsignedSignatureAttempt) ||
                       (this.Call.signature_date__v.HasValue && command != KnownCommand.Sign);
            }
        }

        //this list stores call sample that has been changed and need apply S&LL when saving case
        public List<CallSample> SamplesToApplyLimit = new List<CallSample>();
        public List<Model.SObject> MIFsToSave = new List<Model.SObject>();
        internal string _noneString = Settings.MessageManager.StringNone;

        public VMAttendeeCall() {}

        public VMAttendeeCall(VMCallEntity attendee, SeltaVo.Model.MCall call)
        {
            this.SObjectName = "call2__v";
            Attendee = attendee;
            _call = call;
            this.Model = call;
            
            this.VMState = attendee.CallReport.VMState;
            this.RecordTypeId = attendee.CallReport.RecordTypeId;
            
            foreach (var dictItem in attendee.CallReport.PickListDictionary)
            {
                var picklist = new System.Collections.ObjectModel.ObservableCollection<Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry>(
                    dictItem.Value.ToList());
                this.PickListDictionary.Add(dictItem.Key, picklist);

                //in CreateNew mode, set the default value for dependent picklist
                if (this.VMState == Metadata.eObjectState.CreateNew)
                {
                    // In create mode, a picklist's default entry is written to the call.
                    var pe = dictItem.Value.FirstOrDefault(x => x.DefaultValue);
                    if (pe != null)
                    {
                        _call.SetValue(dictItem.Key, pe.Value);
                    }
                }
            }

            bool hasNotesFieldOnUniquePersonSection = false;
            var asfAndUpfConfig =
                SeltaVo.View.Metadata.DescribePageBuilder.CreatePageConfig("call2__v", Attendee.CallReport.RecordTypeId,
                    Metadata.eObjectState.Edit) as SeltaVo.View.Metadata.Call.DescribeCallPageConfig;
            if (asfAndUpfConfig != null)
            {
                _hasCurrencyFieldonASFSection = asfAndUpfConfig.AttendeeSpecificFields?.ContainsFieldConfigs(new HashSet<string>() { "CurrencyIsoCode" }) == true;
                
                if (Attendee.CallReport.IsGroupUnique)
                {
                    hasNotesFieldOnUniquePersonSection = asfAndUpfConfig.AttendeeSpecificFields?.GetDescribeFieldConfig("pre_call_notes__v") != null || asfAndUpfConfig.UniquePersonFields?.GetDescribeFieldConfig("pre_call_notes__v") != null;
                    _preCallNotesInheritsFromParent = false;
                }
                else
                {
                    hasNotesFieldOnUniquePersonSection = asfAndUpfConfig.AttendeeSpecificFields?.GetDescribeFieldConfig("pre_call_notes__v") != null;
                    _preCallNotesInheritsFromParent = !hasNotesFieldOnUniquePersonSection;
                }
            }

            if (VMState != Metadata.eObjectState.View)
            {
                // if the currency field is not on asf section we should make sure the asf currency is the same as call
                if (!_hasCurrencyFieldonASFSection)
                {
                    // Without an attendee currency field, the attendee currency always follows the
                    // parent.
                    ChangeCurrencyCode();
                }
            }

            // A new account attendee gets next-call notes as pre-call notes only when the notes
            // field is on its own section.
            if (call.IsNew_vod && hasNotesFieldOnUniquePersonSection && Attendee.Entity is Model.MAccount)
            {
                call.pre_call_notes__v = VMCallUtils.GetNextCallNotes(Attendee.Entity.id);
            }
        }

        public void ChangeCurrencyCode()
        {
            if (Attendee != null && Attendee.CallReport != null 
                && Attendee.CallReport.Call != null && Call != null 
                && !String.IsNullOrEmpty(Call.CurrencyIsoCode) && !String.IsNullOrEmpty(Attendee.CallReport.Call.CurrencyIsoCode))
            {
                if (Call.CurrencyIsoCode != Attendee.CallReport.Call.CurrencyIsoCode)
                {
                    // The currency change is set with PopulateCurrencyChange off, then it is
                    // turned back on.
                    Call.PopulateCurrencyChange = false;
                    Call.CurrencyIsoCode = Attendee.CallReport.Call.CurrencyIsoCode;
                    Call.PopulateCurrencyChange = true;
                }
            }
        }

        public override HashSet<string> ChildrenToExclude()
        {
            return new HashSet<string>() {"action_items__vr"};
        }

        public override void CustomValidations()
        {
            base.CustomValidations();
            this.ValidateCallReportKeyMessages();
        }

        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            base.RunOfflineValidationRules(usePageLayout);
            this.ValidateCallReportKeyMessages();
            return RecordErrors.Count == 0;
        }
        
        private void ValidateCallReportKeyMessages()
        {
            if (Attendee.CallReport != null)
            {
                var allCallKeyMessages =
                    Attendee.CallReport.CallCLMKeyMessages.Union(Attendee.CallReport.CallKeyMessages).ToList();
                
                //just validate KM objects without saving it to database
                var validationRules =
                    Repository.RepoValidationRules.GetValidationRules("call2_key_message__v", string.Empty);
                
                foreach (var validationRule in validationRules)
                {
                    foreach (var callKm in allCallKeyMessages)
                    {
                        // Each validation runs on a clone with a new id, linked to this call, so
                        // nothing is saved; every rule is checked against every key message.
                        var callKeyMessageObject = callKm.CallKey.Clone();
                        callKeyMessageObject.References["call2__vr"] = _call;
                        if (callKm.KeyMessage.IsLegacyKeyMessage())
                        {
                            callKeyMessageObject.References["key_message__vr"] = callKm.KeyMessage.BackingObject;
                        }
                        else
                        {
                            callKeyMessageObject.References["slide_document__vr"] = callKm.KeyMessage.BackingObject;
                        }

                        callKeyMessageObject.SetNewId();

                        var errorMessage = ValidationHelpers.RunValidationRule(validationRule, callKeyMessageObject);
                        
                        if (!String.IsNullOrWhiteSpace(errorMessage))
                        {
                            this.AddRecordError(errorMessage);
                        }
                    }
                }
            }
        }

        public void SaveCall(bool bSaveUnique = false)
        {
            if (bSaveUnique)
            {
                saveCommon();
                this.saveUniqueDetails();
                this.saveUniqueCallDiscussions();
                this.saveUniqueKeyMessages();
                this.saveUniqueCallClickstreamsWithUpdate();
                this.saveUniqueCLMCallObjectives();
                this.saveUniqueChildAccountFields();
                this.applySamplelimit();
                
                // Objective completion and response submission run only on Submit.
                if (Attendee.CallReport.CommandName == KnownCommand.Submit)
                {
                    this.submitUniqueCallObjectives();
                    this.submitUniqueMIFRs();
                }
            }
            else
            {
                saveHeader();
                saveSamples();
                saveKeyMessages();
                saveDetails();
                this.saveCallDiscussions();
                this.saveMedicalDiscussions();
                this.saveCallObjectives();
                this.saveMIFResponses();
                this.SaveCallClickstreamsWithUpdate();
            }

            saveCallExpenses();
            SetLicenseFields();
            StampRemoteMeetingType();
            StampFirstCallSubmittedDateTime();
        }

        private void saveCallExpenses()
        {
            // In child call mode expenses are not rebuilt here.
            if (Attendee.CallReport.IsChildCallMode)
            {
                return;
            }

            var callExpenses = this.Call.GetChild("call2_expense__vr");
            foreach (Model.SObject item in callExpenses)
            {
                //call expense that used to be attached to the call but has been changed to none.
                if (Attendee.CallReport.Expenses.FirstOrDefault(x => x.Expense.id == item.id) == null)
                {
                    // it should be marked as deleted and reset the parent call id.
                    item.IsDeleted = true;
                    item.Parent_Id = this.Call.id;
                }
            }

            foreach (var item in Attendee.CallReport.Expenses)
            {
                // Only this attendee's live expenses are attached and stamped.
                if (item.Expense.entity_reference_id__v != Attendee.Entity.id)
                {
                    continue;
                }
                
                if (item.Expense.IsDeleted)
                {
                    continue;
                }
                
                item.Expense.local_currency__sys = Call.local_currency__sys;
                item.Expense.call2__v = this.Call.id;
                item.Expense.call_date__v = this.Call.call_date__v;
                if (callExpenses.FirstOrDefault(x => x.id == item.Expense.id) == null)
                {
                    callExpenses.Add(item.Expense);
                }

                switch (Attendee.Entity.SObjName)
                {
                    case "account__v":
                        item.Expense.account__v = Attendee.Entity.id;
                        item.Expense.attendee_type__v = "person_account__v";
                        break;
                    case "user__sys":
                        item.Expense.user__v = Attendee.Entity.id;
                        item.Expense.attendee_type__v = "user__v";
                        break;
                    // For any other entity type the account, user and attendee type are left
                    // unset.
                    default:
                        continue;
                }
            }
        }

        private void saveHeader()
        {
            // A non-attending attendee's record is deleted under the parent call id.
            if (!Attendee.Attending)
            {
                //Only non attending attendee need to remove header;
                this.Call.IsDeleted = true;
                this.Call.Parent_Id = Attendee.CallReport.Call.id;
            }
            else
            {
                var parentCall = Attendee.CallReport.Call;
                //copy group fields
                this.Call.call_date__v = parentCall.call_date__v;
                this.Call.call_datetime__v = parentCall.call_datetime__v;
                this.Call.call2_status__v = parentCall.call2_status__v;
                // Pre-call notes are only inherited when the notes field is not on the
                // attendee-specific section; in the unique group layout they never are.
                if (_preCallNotesInheritsFromParent)
                {
                    this.Call.pre_call_notes__v = parentCall.pre_call_notes__v;
                }
                // pre_call_notes__v is bound to Attendee's Unique Person Fields even when group call unique is turn off.
                this.Call.call_type__v = parentCall.call_type__v;
                this.Call.clm__v = parentCall.clm__v;
                this.Call.duration__v = parentCall.duration__v;
                this.Call.object_type__v = parentCall.object_type__v;
                this.Call.territory__v = parentCall.territory__v;

                var account = this.Attendee.Entity as Model.MAccount;
                if (account != null)
                {
                    this.Call.salutation__v = account.AccountSalutationLabel;
                }
                else
                {
                    this.Call.salutation__v = String.Empty;
                }

                if (TortenexSettings.EnableChildAccount)
                {
                    // With no parent VM, the person-call check counts as true.
                    bool isPersonCallLocation = Attendee.CallReport.IsPersonCall() && (Attendee.CallReport.ParentVM?.IsPersonCall() ?? true);
                    if (isPersonCallLocation)
                    {
                        var childAccount = Attendee.CallReport.Entity.ChildAccount;

                        if (Attendee.IsPersonAccount)
                        {
                            if (childAccount != null)
                            {
                                this.Call.location_id__v = childAccount.parent_account__v;
                                this.Call.location_name__v = childAccount.parent_account__v;
                                this.Call.location_text__v = childAccount.parent_name__v;
                            }

                            if (Attendee.ChildAccount != null)
                            {
                                this.Call.child_account__v = Attendee.ChildAccount.id;
                                this.Call.child_account_id__v = Attendee.ChildAccount.id;
                            }
                        }
                        else if (childAccount != null)
                        {
                            // This is skipped for user attendees, that is records with a user but
                            // no account.
                            if (!(Call.user__v.IsSomething() && Call.account__v.IsNothing()))
                            {
                                this.Call.child_account_id__v = childAccount.id;
                                this.Call.child_account__v = childAccount.id;

                                this.Call.location_id__v = childAccount.parent_account__v;
                                this.Call.location_name__v = childAccount.parent_account__v;
                            }

                            var location = Repository.DataServiceUtils.GetFieldValueFromSObjectIdRaw("account__v", childAccount.parent_account__v, "formatted_name__v");
                            if (location != null && location.Any())
                            {
                                this.Call.location_text__v = location[0]?.ToString() ?? String.Empty;
                            }
                        }
                    }
                    else if (!(Call.user__v.IsSomething() && Call.account__v.IsNothing()) && Attendee.ChildAccount != null)
                    {
                        this.Call.child_account_id__v = Attendee.ChildAccount.id;
                        this.Call.child_account__v = this.Call.child_account_id__v;

                        this.Call.location_name__v = Attendee.CallReport.Account.id;
                        this.Call.location_id__v = Attendee.CallReport.Account.id;
                    }
                }
                else if (Attendee.CallReport.CallLocation != null)
                {
                    this.Call.location_id__v = Attendee.CallReport.CallLocation.Entity.id;
                    this.Call.location_name__v = this.Call.location_id__v;
                    this.Call.location_text__v = Attendee.CallReport.CallLocation.DisplayName;
                }

                // In CustomIndividualCall mode, allow user edit currency Code
                if (!_hasCurrencyFieldonASFSection)
                {
                    this.Call.local_currency__sys = parentCall.local_currency__sys;
                }

                // Only the signee gets the parent's signature; everyone else has it cleared so the
                // signature is never shown on a record that did not sign.
                if (Attendee.Signee)
                {
                    this.Call.signature_date__v = parentCall.signature_date__v;
                    this.Call.signature_page_image__v = parentCall.signature_page_image__v;
                    this.Call.signature__v = parentCall.signature__v;
                    this.Call.signature_page_display_name__v = parentCall.signature_page_display_name__v;
                    this.Call.signature_timestamp__v = parentCall.signature_timestamp__v;
                    if (VMCallUtils.HasFLSToSignatureLocationFields)
                    {
                        this.Call.signature_location_latitude__v = parentCall.signature_location_latitude__v;
                        this.Call.signature_location_longitude__v = parentCall.signature_location_longitude__v;
                        this.Call.location_services_status__v = parentCall.location_services_status__v;
                    }
                }
                else
                {
                    this.Call.signature_date__v = null;
                    this.Call.signature_page_image__v = String.Empty;
                    this.Call.signature_page_display_name__v = String.Empty;
                    this.Call.signature__v = String.Empty;
                    this.Call.signature_timestamp__v = null;

                    if (VMCallUtils.HasFLSToSignatureLocationFields)
                    {
                        this.Call.signature_location_latitude__v = null;
                        this.Call.signature_location_longitude__v = null;
                        this.Call.location_services_status__v = String.Empty;
                    }
                }

                //copy group sample receiver fields
                if (Attendee.SampleReceiver)
                {
                    this.Call.sample_card_reason__v = parentCall.sample_card_reason__v;
                    this.Call.sample_card__v = parentCall.sample_card__v;
                    this.Call.sample_send_card__v = parentCall.sample_send_card__v;
                    this.Call.disclaimer__v = parentCall.disclaimer__v;

                    // For BRC sample calls, a receiver counts as sampled only once the parent call
                    // is submitted. The cast assumes the receiver is an account.
                    if (Attendee.CallReport.IsSampleBRCCall())
                    {
                        var account1 = Attendee.Entity as Model.MAccount;
                        this.Call.credentials__v = account1.credentials__v;
                        if (parentCall.call2_status__v == "submitted__v")
                        {
                            this.Call.is_sampled_call__v = true;
                        }
                        else
                        {
                            this.Call.is_sampled_call__v = false;
                        }
                    }
                    else
                    {
                        this.Call.is_sampled_call__v = false;
                    }
                }
                else
                {
                    this.Call.credentials__v = String.Empty;
                    //the case when group unique is switched 
                    if (Attendee.CallReport.IsGroupUnique)
                    {
                        // A non-receiver in unique mode counts as sampled when any attending
                        // attendee has a BRC sample on a submitted call; in non-unique mode it is
                        // never counted as sampled.
                        if (parentCall.call2_status__v == "submitted__v")
                        {
                            bool brc = Attendee.CallReport.Attendees.Any(x => x.Attending && x.IsSampleBRCCall());
                            this.Call.is_sampled_call__v = brc;
                        }
                    }
                    else
                    {
                        this.Call.is_sampled_call__v = false;
                    }
                    this.Call.sample_card_reason__v = parentCall.sample_card_reason__v;
                    this.Call.sample_card__v = parentCall.sample_card__v;
                    this.Call.sample_send_card__v = parentCall.sample_send_card__v;
                    this.Call.disclaimer__v = String.Empty;
                }
                this.Call.attendee_type__v = Attendee.EntityType.ToEntityValue();

                if (CallChannelUtils.IsRequiredCallChannelPickerEnabled)
                {
                    this.Call.call_channel__v = parentCall.call_channel__v;
                }

                if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", this.Call.object_type__v,
                    global::Metadata.ControlSectionType.medical_discussion_section__v))
                {
                    this.Call.medical_discussions__v = parentCall.medical_discussions__v;
                }

                this.saveSupervisingPhysician();

                this.saveZvodADP();
                this.saveAddress();

                this.saveDEAInfo();
                this.saveZvodADS();

                this.saveShipToInfo();
                this.saveStateDistributorInfo();
                this.saveGPSLocation();
                this.saveOthers();
            }
        }

        private void saveZvodADS()
        {
            // In unique mode each attendee keeps its own ADS values.
            if (Attendee.CallReport.IsGroupUnique)
            {
                //do not copy : group parent ADS fields to this attendee as group unique
                return;
            }

            if (Attendee.SampleReceiver)
            {
                // copy : group parent ADS fields to this attendee
                foreach (KeyValuePair<string, object> fromCallItem in Attendee.CallReport.Call.CustomFields.ToList<KeyValuePair<string, object>>())
                {
                    if (fromCallItem.Key.StartsWith("zvod_ads_"))
                    {
                        this.Call.CustomFields[fromCallItem.Key] = fromCallItem.Value;
                    }
                }
            }
            else
            {
                // reset this attendee to use to the current Group control ADS fields setting
                // copy group parent default value of ADS fields to Non-RB attendee
                foreach (KeyValuePair<string, object> callItem in Attendee.CallReport.Call.CustomFields.ToList<KeyValuePair<string, object>>())
                {
                    if (callItem.Key.StartsWith("zvod_ads_"))
                    {
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field field = MetadataProvider.GetFieldDefn("call2__v",callItem.Key, true);
                        if (field != null)
                        {
                            this.Call.CustomFields[callItem.Key] = field.GetImplicitDefaultValue();
                        }
                    }
                }
            }
        }

        private void saveCommon()
        {
            //CLM call keep the setting in clm flag in-front privew screen.

            if (!Attendee.Attending)
            {
                this.Call.IsDeleted = true;
                this.Call.Parent_Id = Attendee.CallReport.Call.id;
            }
            else
            {
                var parentCall = Attendee.CallReport.Call;
                this.Call.local_currency__sys = parentCall.local_currency__sys;
                this.Call.call2_status__v = parentCall.call2_status__v;
                //copy group fields
                if (!this.Call.call_date__v.HasValue)
                {
                    this.Call.call_date__v = parentCall.call_date__v;
                }
                if (!this.Call.call_datetime__v.HasValue)
                {
                    this.Call.call_datetime__v = parentCall.call_datetime__v;
                }
                this.Call.zvod_unique_group_activities__v = parentCall.zvod_unique_group_activities__v;
               
                this.Call.territory__v = parentCall.territory__v;
                this.Call.medical_event__v = parentCall.medical_event__v;
                if (Attendee.IsSampleBRCCall() &&
                    parentCall.call2_status__v == "submitted__v")
                {
                    this.Call.is_sampled_call__v = true;
                }

                if (CallChannelUtils.IsRequiredCallChannelPickerEnabled)
                {
                    this.Call.call_channel__v = parentCall.call_channel__v;
                }

                this.saveZvodADP();
                this.saveAddress();
                this.saveGPSLocation();
                this.saveOthers();

                if (TortenexSettings.EnableChildAccount)
                {
                    if (Attendee.CallReport.IsPersonCall() && Attendee.ChildAccount != null)
                    {
                        this.Call.child_account_id__v = Attendee.ChildAccount.id;
                        this.Call.child_account__v = Attendee.ChildAccount.id;
                        this.Call.location_name__v = Attendee.ChildAccount.parent_account__v;
                        this.Call.location_id__v = Attendee.ChildAccount.parent_account__v;
                        
                        var location = Repository.DataServiceUtils.GetFieldValueFromSObjectIdRaw("account__v", Attendee.ChildAccount.parent_account__v, "formatted_name__v");
                        if (location != null && location.Any())
                        {
                            this.Call.location_text__v = location[0]?.ToString() ?? String.Empty;
                        }
                    }
                }
            }
        }

        private void saveGPSLocation()
        {
            if (VMCallUtils.IsEnableLocationServicesActive)
            {
                var parentCall = Attendee.CallReport;
                if (VMCallUtils.HasFLSToSubmitLocationFields)
                {
                    this.Call.submit_location_latitude__v = parentCall.Call.submit_location_latitude__v;
                    this.Call.submit_location_longitude__v = parentCall.Call.submit_location_longitude__v;
                    this.Call.submit_location_services_status__v = parentCall.Call.submit_location_services_status__v;
                    this.Call.submit_timestamp__v = parentCall.Call.submit_timestamp__v;
                }
                if (VMCallUtils.HasFLSToCLMLocationFields)
                {
                    this.Call.clm_location_latitude__v = parentCall.Call.clm_location_latitude__v;
                    this.Call.clm_location_longitude__v = parentCall.Call.clm_location_longitude__v;
                    this.Call.clm_location_services_status__v = parentCall.Call.clm_location_services_status__v;
                }
            }
        }

        private void StampFirstCallSubmittedDateTime()
        {
            // The first submit time is stamped once and never overwritten.
            if (Attendee?.CallReport?.CommandName == KnownCommand.Submit)
            {
                if (!this.Call.first_submitted_datetime__v.HasValue)
                {
                    this.Call.first_submitted_datetime__v = DateTime.Now;
                }
            }
        }
        private void saveSupervisingPhysician()
        {
            var parentCall = Attendee.CallReport;
            if (!parentCall.EnableSupvisingPhysician)
            {
                return;
            }
            var supervisingPhysician = parentCall.GetSupervisingPhysician();
            
            // The supervising physician is stamped only for a receiver when a physician exists and
            // is required; otherwise it is cleared.
            if (supervisingPhysician != null && Attendee.SampleReceiver && parentCall.IsSupervisingAccountRequired)
            {
                // pick supervising signature if available.
                this.Call.supervising_physician__v = parentCall.Call.supervising_physician__v;

                if (IsStampFrozenForSignature)
                {
                    //this is to freeze the stamped the signature values for annotation.
                    return;
                }

                this.Call.supervising_physician_name__v = supervisingPhysician.DisplayName;
                this.Call.supervising_physician_license__v = String.Empty;
                this.Call.supervising_physician_credential__v = String.Empty;
                
                var supervisingAccount = Repository.DataServiceUtils.GetObjectFromId("account__v",
                    supervisingPhysician.supervising_account__v, new List<string>() { "id", "credentials__v" }) as Model.MAccount;
                
                if (supervisingAccount != null)
                {
                    this.Call.supervising_physician_credential__v = supervisingAccount.AccountCredentialsLabel;
                    //stamp license number and license status for active island
                    var addList = Repository.RepoAddress.GetAccountAddresses(supervisingAccount.id,
                        new HashSet<string>() { "state_province__v", "license__v", "license_valid_to_sample__v" }
                        , true);

                    //use the first non empty license
                    bool usePrimaryLicense = true;
                    foreach (var item in addList)
                    {
                        // The license must match the receiver's sample address state. The first
                        // non-empty one is a fallback, and the first one valid to sample wins.
                        if (item.state_province__v != null
                            && item.state_province__v == parentCall.ReceiverSampleAddr.state_province__v
                            && !string.IsNullOrEmpty(item.license__v))
                        {
                            //if primary address doesn't have license use the first non empty license number
                            if (usePrimaryLicense)
                            {
                                this.Call.supervising_physician_license__v = item.license__v;
                            }
                            usePrimaryLicense = false;

                            if (item.license_valid_to_sample__v == "Valid")
                            {
                                //the active address license
                                this.Call.supervising_physician_license__v = item.license__v;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                this.Call.supervising_physician__v = String.Empty;

                if (IsStampFrozenForSignature)
                {
                    //this is to freeze the stamped the signature values for annotation.
                    return;
                }

                this.Call.supervising_physician_credential__v = String.Empty;
                this.Call.supervising_physician_license__v = String.Empty;
                this.Call.supervising_physician_name__v = String.Empty;
            }
        }

        private void saveDetails()
        {
            //Presentation detail, must remove all detail and save if new special instructions
            foreach (var item in this.Call.GetChild("call2_detail__vr"))
            {
                item.IsDeleted = true;
            }

            if (!Attendee.Attending)
            {
                // let none attending Call discussion to remove presentation detail;
                return;
            }

            //Push selected details to add_detail__v/detail_products__v, to be saved on the call record
            this.Call.add_detail__v = Attendee.CallReport.AddDetails;
            this.Call.detailed_products__v = Attendee.CallReport.DetailedProductsVod;
        }

        public void saveUniqueDetails()
        {
            //Presentation detail, must remove all detail and save if new special instructions
            foreach (var item in this.Call.GetChild("call2_detail__vr"))
            {
                item.IsDeleted = true;
            }

            var res = VMCallUtils.InitAddDetails(Attendee.CallCLMKeyMessages, Attendee.CallDetails, this.Call.IsNew_vod);

            //Push selected details to add_detail__v/detail_products__v, to be saved on the call record
            this.Call.add_detail__v = res.Key;
            this.Call.detailed_products__v = res.Value;
        }

        private void saveUniqueCallDiscussions()
        {
            var callDiscussions = this.Call.GetChild("call2_discussion__vr");
            foreach (Model.SObject item in callDiscussions)
            {
                var discussion = item as Model.MCallDiscussion;
                if (discussion != null)
                {
                    if (discussion.call_date__v == null)
                    {
                        discussion.call_date__v = this.Call.call_date__v;
                    }
                }
            }
        }
        
        /// <summary>
        /// Save callkeymessages from attendee to Call
        /// </summary>
        internal void saveKeyMessages(IReadOnlyList<CallKeyMessage> newCallKeyMessages = null)
        {
            if (!Attendee.Attending)
            {
                return;
            }
            
            var callKeyMessages = this.Call.GetChild("call2_key_message__vr");
            // In-memory-only key messages from an earlier pass are dropped first, so they are
            // neither matched nor saved.
            callKeyMessages.RemoveAll(x => (x as Model.MCallKeyMessage)?.IsInMemoryOnly ?? false);
            
            //Get a dictionary of default call km objects that we use to compare the new callkeymessages objects
            var callKeyMessageDictionary = callKeyMessages.OfType<Model.MCallKeyMessage>().Where(x => !x.IsDeleted).ToDictionarySafe(
                x => (x.key_message__v, x.display_order__v), x => x);

            var callKeyMessagesToDelete = callKeyMessages
                .OfType<Model.MCallKeyMessage>()
                .Where(x => !x.IsDeleted)
                .ToHashSet();
            
            var messagesToEnumerate = newCallKeyMessages ?? Attendee.CallReport.CallCLMKeyMessages.Union(Attendee.CallReport.CallKeyMessages);
            foreach (var item in messagesToEnumerate)
            {
                // OriginalDisplayOrder is looked up before it is reset below, so this match uses
                // the order from the previous save.
                if (callKeyMessageDictionary.TryGetValue((item.KeyMessage.KeyMessageId, item.CallKey.OriginalDisplayOrder), out var existingCallKm))
                {
                    // We have an existing Call KM object, update it with new call key message data
                    VMCallUtils.UpdateCallKMFromVCallKM(existingCallKm, item, this.Call, this.Attendee.Entity.id, this.Attendee.EntityType.ToEntityValue());
                    // Remove call key message from list so we don't delete it
                    callKeyMessagesToDelete.Remove(existingCallKm);
                }
                else
                {
                    // This is a brand new call km object
                    var callKeyMessage = VMCallUtils.CreateCallKMFromVCallKM(item, this.Call, this.Attendee.Entity.id, this.Attendee.EntityType.ToEntityValue());
                    // Only the parent call's own record takes over the new CallKey; attendee
                    // copies must not replace the shared view item.
                    if (this.Call.id == Attendee.CallReport.Call.id)
                    {
                        item.CallKey = callKeyMessage;
                    }
                    callKeyMessages.Add(callKeyMessage);
                }
                
                // After this save the current display order becomes the key for the next match.
                item.CallKey.OriginalDisplayOrder = item.CallKey.display_order__v;
            }

            // Whatever was not matched in this pass no longer exists in the call report and is
            // marked deleted.
            foreach (var callKeyMessage in callKeyMessagesToDelete)
            {
                callKeyMessage.IsDeleted = true;
            }
        }
        
        public void saveUniqueKeyMessages(bool markAsMemoryOnly = false)
        {
            var callKeyMessages = this.Call.GetChild("call2_key_message__vr");
            // The CLM flag is recomputed from whether the attendee has any CLM key messages,
            // before the non-attending return, so it is set even when the attendee did not attend.
            this.Call.clm__v = Attendee.CallCLMKeyMessages.Any(); // 'clm' modifier depends on whether CLM presentation exists
            callKeyMessages.RemoveAll(x => (x as Model.MCallKeyMessage)?.IsInMemoryOnly ?? false);

            if (!Attendee.Attending)
            {
                return;
            }
            
            var callKeyMessagesToDelete = callKeyMessages
                .OfType<Model.MCallKeyMessage>()
                .Where(x => !x.IsDeleted)
                .ToHashSet();
            
            foreach (var item in Attendee.CallKeyMessages.Union(Attendee.CallCLMKeyMessages))
            {
                if (callKeyMessagesToDelete.Contains(item.CallKey))
                {
                    // We have an existing Call KM object, update it with new call key message data
                    VMCallUtils.UpdateCallKMFromVCallKM(item.CallKey, item, this.Call, this.Attendee.Entity.id, this.Attendee.EntityType.ToEntityValue());
                    
                    // Remove call key message from list so we don't delete it
                    callKeyMessagesToDelete.Remove(item.CallKey);
                }
                else
                {
                    // This is a brand new call km object
                    var callKeyMessage = VMCallUtils.CreateCallKMFromVCallKM(item, this.Call, this.Attendee.Entity.id, this.Attendee.EntityType.ToEntityValue());
                    // An in-memory-only copy is added without taking over the view item, and is
                    // removed again at the start of the next pass.
                    if (markAsMemoryOnly)
                    {
                        callKeyMessage.IsInMemoryOnly = true;
                    }
                    else
                    {
                        item.CallKey = callKeyMessage;
                    }
                    callKeyMessages.Add(callKeyMessage);
                }
            }

            foreach (var callKeyMessage in callKeyMessagesToDelete)
            {
                callKeyMessage.IsDeleted = true;
            }
        }

        private void saveUniqueCallClickstreamsWithUpdate()
        {
            var callClickstreams = this.Call.GetChild("call_clickstreams__vr");
            foreach (Model.SObject item in callClickstreams)
            {
                // All clickstream records get sent up again, not just the newly created ones
                item.IsChanged_vod = true;
            }
            foreach (var item in Attendee.CallClickstreams)
            {
                if (callClickstreams.FirstOrDefault(x => x.id == item.id) == null)
                {
                    item.call__v = this.Call.id;
                    callClickstreams.Add(item);
                }
            }
        }

        private void StampCallDiscussion(Model.MCallDiscussion callDiscussion)
        {
            callDiscussion.call_date__v = this._call.call_date__v;
            callDiscussion.call2__v = this._call.id;
            callDiscussion.attendee_type__v = this._call.attendee_type__v;
            callDiscussion.account__v = this._call.account__v;
            callDiscussion.entity_reference_id__v = this.Attendee.Entity.id;
        }

        private void SaveCallDiscussionWithUpdate()
        {
            var callDiscussions = Attendee.CallReport.CallDisucssions;
            var savedCallDisucssions = this.Call.GetChild("call2_discussion__vr");
            for (int i = 0; i < savedCallDisucssions.Count; i++)
            {
                // A saved discussion that is no longer in the report is deleted under the parent
                // call; one that is still there is restamped and marked changed.
                if (callDiscussions.FirstOrDefault(x => x.Model.id == savedCallDisucssions[i].id) == null)
                {
                    //discussion attached to call2 has been deleted
                    savedCallDisucssions[i].IsDeleted = true;
                    savedCallDisucssions[i].Parent_Id = Attendee.CallReport.Call.id;
                }
                else
                {
                    var callDiscussion = (savedCallDisucssions[i] as Model.MCallDiscussion);
                    StampCallDiscussion(callDiscussion);
                    callDiscussion.IsDeleted = false;
                    callDiscussion.IsChanged_vod = true;
                }
            }
            foreach (var discussion in callDiscussions)
            {
                if (savedCallDisucssions.FirstOrDefault(x => x.id == discussion.Model.id) == null)
                {
                    var callDiscussion = (discussion.Model as Model.MCallDiscussion);
                    StampCallDiscussion(callDiscussion);
                    callDiscussion.IsNew_vod = true;
                    callDiscussion.IsChanged_vod = false;
                    callDiscussion.IsDeleted = false;
                    savedCallDisucssions.Add(callDiscussion);
                }
            }
        }

        internal void saveCallDiscussions(bool unique = false)
        {
            // The primary attendee's call shares the discussion records, so they are updated in
            // place. Other attendees get fresh copies.
            if (Attendee.Entity.id == Attendee.CallReport.Entity.Entity.id)
            {
                // attendee discussion save the primary mode
                SaveCallDiscussionWithUpdate();
                return;
            }

            var callDiscussions = this.Call.GetChild("call2_discussion__vr");
            // In non-unique mode every earlier copy is deleted and recreated, because each
            // attendee's copies are rebuilt from the parent list.
            if (!unique)
            {
                foreach (Model.SObject item in callDiscussions)
                {
                    //now discussion are attached to both call and attendee
                    //in group call, attendees may select different topic
                    //remove all discussion of this attendee        
                    item.IsDeleted = true;
                    item.Parent_Id = Attendee.CallReport.Call.id;
                }
            }

            if (!Attendee.Attending)
            {
                // let none attending Call discussion removed;
                return;
            }

            foreach (var callDiscussionItem in Attendee.CallReport.CallDisucssions)
            {
                if (callDiscussionItem.Discussion.IsDeleted)
                {
                    //do not save callDiscussionItem deleted in parent call
                    continue;
                }

                var discussion = SeltaVo.Model.SObjectBuilder.CreateNewInstance(
                    "call2_discussion__v", callDiscussionItem.RecordTypeId);
                callDiscussionItem.Model.DeepCopy(ref discussion);

                var callDiscussion = (discussion as Model.MCallDiscussion);
                StampCallDiscussion(callDiscussion);
                //create new ID
                callDiscussion.id = callDiscussion.mobile_id__v = SeltaVo.Model.SObject.GetNewMobileID();
                //set new name for new id
                callDiscussion.name__v = callDiscussion.GetNewName();

                callDiscussion.IsNew_vod = true;
                callDiscussion.IsDeleted = false;
                callDiscussions.Add(callDiscussion);
            }
        }

        internal void SaveCallClickstreamsWithUpdate()
        {
            if (Attendee.Entity.id != Attendee.CallReport.Entity.Entity.id)
            {
                return;
            }

            var callClickstreams = this.Call.GetChild("call_clickstreams__vr");
            foreach (Model.SObject item in callClickstreams)
            {
                // All clickstream records get sent up again, not just the newly created ones
                item.IsChanged_vod = true;
            }
            foreach (var item in Attendee.CallReport.CallClickStreams)
            {
                if (callClickstreams.FirstOrDefault(x => x.id == item.id) == null)
                {
                    item.call__v = this.Call.id;
                    callClickstreams.Add(item);
                }
            }
        }

        private void StampMedicalDiscussion(Model.MMedicalDiscussion medicalDiscussion)
        {
            medicalDiscussion.call_date__v = this._call.call_date__v;
            medicalDiscussion.interaction__v = this._call.id;
            medicalDiscussion.call2_mobile_id__v = this._call.mobile_id__v;
            medicalDiscussion.attendee_type__v = this._call.attendee_type__v;
            medicalDiscussion.entity_reference_id__v = this.Attendee.Entity.id;
        }

        private void SaveMedicalDiscussionWithUpdate()
        {
            var medicalDiscussions = Attendee.CallReport.MedicalDiscussions;
            var savedMedicalDisussions = this.Call.GetChild("medical_discussion__vr");
            for (int i = 0; i < savedMedicalDisussions.Count; i++)
            {
                if (medicalDiscussions.FirstOrDefault(x => x.Model.id == savedMedicalDisussions[i].id) == null)
                {
                    //discussion attached to call2 has been deleted
                    savedMedicalDisussions[i].IsDeleted = true;
                    savedMedicalDisussions[i].Parent_Id = Attendee.CallReport.Call.id;
                }
                else
                {
                    var medicalDiscussion = (savedMedicalDisussions[i] as Model.MMedicalDiscussion);
                    StampMedicalDiscussion(medicalDiscussion);
                    medicalDiscussion.IsDeleted = false;
                    medicalDiscussion.IsChanged_vod = true;
                }
            }
            foreach (var discussion in medicalDiscussions)
            {
                if (savedMedicalDisussions.FirstOrDefault(x => x.id == discussion.Model.id) == null)
                {
                    var medicalDiscussion = (discussion.Model as Model.MMedicalDiscussion);
                    StampMedicalDiscussion(medicalDiscussion);
                    medicalDiscussion.IsNew_vod = true;
                    medicalDiscussion.IsChanged_vod = false;
                    medicalDiscussion.IsDeleted = false;
                    savedMedicalDisussions.Add(medicalDiscussion);
                }
            }
        }

        internal void saveMedicalDiscussions(bool unique = false)
        {
            // This uses the same primary-versus-copy rule as call discussions.
            if (Attendee.Entity.id == Attendee.CallReport.Entity.Entity.id)
            {
                // attendee discussion save the primary mode
                this.SaveMedicalDiscussionWithUpdate();
                return;
            }

            var medicalDiscussions = this.Call.GetChild("medical_discussion__vr");
            if (!unique)
            {
                foreach (Model.SObject item in medicalDiscussions)
                {
                    //now discussion are attached to both call and attendee
                    //in group call, attendees may select different topic
                    //remove all discussion of this attendee        
                    item.IsDeleted = true;
                    item.Parent_Id = Attendee.CallReport.Call.id;
                }
            }

            if (!Attendee.Attending)
            {
                return;
            }

            foreach (var discussionitem in Attendee.CallReport.MedicalDiscussions)
            {
                if (discussionitem.Discussion.IsDeleted)
                {
                    //do not save discussion deleted in parent call
                    continue;
                }

                var discussion = SeltaVo.Model.SObjectBuilder.CreateNewInstance(
                    "medical_discussion__v", discussionitem.RecordTypeId);
                discussionitem.Model.DeepCopy(ref discussion);

                var medicalDiscussion = (discussion as Model.MMedicalDiscussion);
                StampMedicalDiscussion(medicalDiscussion);
                //create new ID
                medicalDiscussion.id = medicalDiscussion.mobile_id__v = SeltaVo.Model.SObject.GetNewMobileID();
                //set new name for new id
                medicalDiscussion.name__v = medicalDiscussion.GetNewName();
                
                medicalDiscussion.IsNew_vod = true;
                medicalDiscussion.IsDeleted = false;
                medicalDiscussions.Add(medicalDiscussion);
            }
        }

        private void UpdateMIFResponseDeliveryDetails(SeltaVo.ViewModel.MedicalInqFF.VMMedicalInqFFResponse vmResponse)
        {
            var vr = vmResponse.Model as Model.MMIFulfillmentResponse;
            if (vr == null)
            {
                return;
            }

            // A phone, fax or email only comes from the response when its "new" checkbox is set; a
            // stored "none" label is turned into an empty string.
            if (vmResponse.New_Check_fax__v)
            {
                vr.fax_number__v = vmResponse.New_fax__v;
            }
            else if (vr.fax_number__v == null || vr.fax_number__v.Equals(_noneString))
            {
                vr.fax_number__v = string.Empty;
            }

            if (vmResponse.New_Check_phone__v) 
            {
                vr.phone_number__v = vmResponse.New_phone__v;
            }
            else if (vr.phone_number__v == null || vr.phone_number__v.Equals(_noneString))
            {
                vr.phone_number__v = string.Empty;
            }

            if (vmResponse.New_Check_email__v)
            {
                vr.email__v = vmResponse.New_email__v;
            }
            else if (vr.email__v == null || vr.email__v.Equals(_noneString))
            {
                vr.email__v = string.Empty;
            }

            // When mail is not newly checked, a real address is copied into the flat fields, and a
            // missing or "none" address clears them all.
            if (!vmResponse.New_Check_mail__v && vr.address__v != null && !vr.address__v.name__v.Equals(_noneString))
            {
                vr.address_line_1__v = vr.address__v.name__v;
                vr.address_line_2__v = vr.address__v.street_address_2_cda__v ?? string.Empty;
                vr.city__v = vr.address__v.city_cda__v ?? string.Empty;
                vr.state_province__v = vr.address__v.state_province__v ?? string.Empty;
                vr.country__v = vr.address__v.country__v ?? string.Empty;
                vr.zip__v = vr.address__v.postal_code_cda__v ?? string.Empty;
            }
            else if (!vmResponse.New_Check_mail__v && (vr.address__v == null || vr.address__v.name__v.Equals(_noneString)))
            {
                vr.address__v = null;
                vr.address_line_1__v = string.Empty;
                vr.address_line_2__v = string.Empty;
                vr.city__v = string.Empty;
                vr.state_province__v = string.Empty;
                vr.country__v = string.Empty;
                vr.zip__v = string.Empty;
            }
        }

        internal void saveMIFResponses()
        {
            if (Attendee.Entity.id != Attendee.CallReport.Entity.Entity.id)
            {
                // Only add MIFR for primary attendee
                return;
            }

            // The response list is cleared and rebuilt from the view models on each save, so
            // responses are not added twice.
            var list = this.Model.GetChild("medical_inquiry_fulfillment_response__vr");
			list.Clear();

			string userId = MetadataProvider.GetUserInfo()?.userId;
            foreach (var mifitem in Attendee.CallReport.VMMIFFs)
            {
                foreach (var vmResponse in mifitem.VMMedicalInqFFResponses)
                {
                    // A saved response whose record type was changed is treated as an update of
                    // the existing row, not a new one.
                    if (vmResponse.CreateFromSavedResponseRecTypeChange && vmResponse.Model != null)
                    {
                        // make the saved Medical Inquiry FF response child be reset to new so user can change Record Type
                        vmResponse.Model.IsNew_vod = false;
                        vmResponse.Model.IsChanged_vod = true;
                    }
                    
                    // Update delivery details of the response
                    this.UpdateMIFResponseDeliveryDetails(vmResponse);

                    // A deleted response is still added to the list so the delete is saved.
                    if (vmResponse.Model.IsDeleted)
                    {
                        list.Add(vmResponse.Response);
                    }
                    else if (!vmResponse.VirtualNew)
                    {
                        //We can only change the response status if the MIFF record is owned by the current user, if the 
                        //user is not the owner save the response row once and exit;
                        //If MIFFResponse is completed already, do not change anything
                        var respStatus = Repository.RepoMedicalInqFF.GetMIFResponseStatus(vmResponse.Response.id);
                        // Status is only changed for responses owned by the current user that are
                        // not yet completed; other responses are left out of the list.
                        if (vmResponse.Response.ownerid__v == userId && respStatus != "completed__v")
                        {
                            if (Attendee.CallReport.CommandName == KnownCommand.Submit)
                            {
                                // On submit, a reassigned inquiry goes to the assignee with status
                                // assigned; otherwise it is completed.
                                if (vmResponse.Response.reassign__v && !string.IsNullOrEmpty(vmResponse.Response.assign_to_user__v))
                                {
                                    mifitem.MedicalInqFF.ownerid__v = vmResponse.Response.assign_to_user__v;
                                    mifitem.MedicalInqFF.medical_inquiry_fulfillment_status__v = "assigned__v";
                                }
                                else
                                {
                                    mifitem.MedicalInqFF.medical_inquiry_fulfillment_status__v = "completed__v";
                                }

                                vmResponse.Response.medical_inquiry_fulfillment_respo_status__v = "completed__v";
                                vmResponse.Response.completed_by__v = userId;
                                vmResponse.Response.completed_datetime__v = DateTime.Now;
                            }
                            else
                            {
                                vmResponse.Response.medical_inquiry_fulfillment_respo_status__v = "saved__v";
                                // Reset assigned to fields when reassign flag on Medical Inquiry FF is not true
                                if (!vmResponse.Response.reassign__v)
                                {
                                    vmResponse.Response.assign_to_comments__v = string.Empty;
                                    vmResponse.Response.assign_to_user__v = string.Empty;
                                }
                                else
                                {
                                    mifitem.MedicalInqFF.medical_inquiry_fulfillment_status__v = "assigned__v";
                                }
                            } 
                            if (Attendee.CallReport != null)
                            {
                                vmResponse.Response.interaction__v = Attendee.CallReport.Call.id;
                            }
                            vmResponse.Response.medical_inquiry_fulfillment__v = mifitem.MedicalInqFF.id;

                            list.Add(vmResponse.Response);
                            mifitem.MedicalInqFF.IsChanged_vod = true;
                            MIFsToSave.Add(mifitem.MedicalInqFF);
                        }
                    }
                }
            }
        }
        
        private void submitUniqueMIFRs()
        {
            var list = this.Call.GetChild("medical_inquiry_fulfillment_response__vr");
            string userId = MetadataProvider.GetUserInfo()?.userId;

            // MIFR are already stamped as attendee
            MIFsToSave.Clear();
            foreach (Model.MMIFulfillmentResponse item in list)
            {
                if (item.medical_inquiry_fulfillment_respo_status__v != "completed__v")
                {
                    item.medical_inquiry_fulfillment_respo_status__v = "completed__v";
                    item.completed_by__v = userId;
                    item.completed_datetime__v = DateTime.Now;
                    if (item.References["medical_inquiry_fulfillment__vr"] != null)
                    {
                        var mif = item.References["medical_inquiry_fulfillment__vr"] as Model.MMedicalInquiryFulfillment;
                        // The inquiry is only updated when the current user owns it; a reassign
                        // changes the owner without completing the inquiry.
                        if (mif.ownerid__v == userId)
                        {
                            MIFsToSave.Add(mif);
                            if (!item.reassign__v)
                            {
                                mif.medical_inquiry_fulfillment_status__v = "completed__v";
                            }
                            else
                            {
                                mif.ownerid__v = item.assign_to_user__v;
                            }
                        }
                    }
                }
            }
        }
        
        private void saveZvodADP()
        {
            var parentCall = Attendee.CallReport;
            // Unique children, and person accounts in unique mode, keep their own participation
            // row; copying it would risk two participation records.
            if (parentCall.IsGroupUniqueChild ||
                (parentCall.IsGroupUnique && Attendee.IsPersonAccount))
            {
                // do not copy the  parent Pariticipation field to UnqiueChild 
                // since each child's has id row, to reset to none may result two Partipiaction 
                return;
            }

            // Only pull-in fields that exist on this call's object type are copied.
            var objectTypeFields = MetadataProvider.GetObjectTypeFields("call2__v", Call.object_type__v).Select(field => field.Name).ToHashSet();
            var pullinFields = MetadataProvider.GetCallFieldsPullinFromParentAddress().Where(field => objectTypeFields.Contains(field.Key));

            foreach (var field in pullinFields)
            {
                this.Call.SetValueForPullInField(field.Key, parentCall.Call.CustomFields[field.Key]);
            }
        }

        private void saveAddress()
        {
            var parentCall = Attendee.CallReport;

            // The address is always copied from the parent call address; CallAddress must not be
            // null.
            this.Call.address__v = parentCall.CallAddress.ToString();
            this.Call.address_line_1__v = parentCall.CallAddress.name__v;
            this.Call.address_line_2__v = parentCall.CallAddress.street_address_2_cda__v;
            this.Call.city__v = parentCall.CallAddress.city_cda__v;
            this.Call.state_province__v = parentCall.CallAddress.StateProvinceLabel;
            this.Call.zip__v = parentCall.CallAddress.postal_code_cda__v;
            this.Call.zip_4__v = parentCall.CallAddress.zip_4__v;
            this.Call.parent_address__v = parentCall.CallAddress.id;
            this.Call.parent_address_id__v = this.Call.parent_address__v;
        }
        
        public void SetLicenseFields()
        {
            // Stamps signed earlier must stay as they were when signed, so nothing is restamped
            // while frozen.
            if (IsStampFrozenForSignature)
            {
                //this is to freeze the stamped the signature values for annotation.
                return;
            }

            Model.MAddress addr = null;

            if (Attendee.SampleReceiver)
            {
                addr = this.GetLicenseAddressForStamping();
            }

            if (addr != null)
            {
                this.Call.license__v = addr.license__v;
                this.Call.license_status__v = addr.license_status__v;
                this.Call.license_expiration_date__v = addr.license_expiration_date__v;
            }
            else
            {
                this.Call.license__v = String.Empty;
                this.Call.license_expiration_date__v = null;
                this.Call.license_status__v = String.Empty;
            }
        }

        private void StampRemoteMeetingType()
        {
            // The meeting type is always copied; only the link for that type (Teams or Zoom)
            // follows it.
            this.Call.RemoteMeetingType = Attendee.CallReport.Call.RemoteMeetingType;
            if (Attendee?.CallReport?.Call?.RemoteMeetingType == RemoteMeetingType.Teams)
            {
                this.Call.ms_teams_remote_meeting__v = Attendee.CallReport.Call.ms_teams_remote_meeting__v;
            }
            else if (Attendee?.CallReport?.Call?.RemoteMeetingType == RemoteMeetingType.Zoom)
            {
                this.Call.remote_meeting__v = Attendee.CallReport.Call.remote_meeting__v;
            }
        }

        private Model.MAddress GetLicenseAddressForStamping()
        {
            // if the call to an person Account we don't need to stamp license information on call
            var callAddr = Attendee.CallReport.CallAddress;
            // For a person call that is not in child call mode, the call address itself is the
            // license address, so no attendee address search is needed.
            if (Attendee.CallReport.IsPersonCall() && !Attendee.CallReport.IsChildCallMode)
            {
                return callAddr;
            }

            // The first pass only accepts addresses whose license is valid to sample. With NSL,
            // NSLNS or NPDMA samples the first valid address wins whatever its state; otherwise
            // the state must match the call address.
            foreach (var addr in Attendee.Addresses)
            {
                if (Attendee.CallReport.Samples_nsl || Attendee.CallReport.Samples_nslns ||
                    Attendee.CallReport.Samples_npdma)
                {
                    // For a Non Restriced Location when choose the Address with valid license and if there is a match on state then use it.
                    // If there is NO match on state return the first address with valid license.

                    if (!addr.IsLicenseValidToSample())
                    {
                        continue;
                    }

                    return addr;
                }

                //regular - addr with valid license and state macth call state
                if (addr.IsLicenseValidToSample() 
                    && addr.state_province__v == callAddr.state_province__v)
                {
                    return addr;
                }
            }

            // The second pass drops the license check. With NSL, NSLNS or NPDMA samples it returns
            // the first address; otherwise the first address whose state matches the call. It
            // returns null only when neither pass finds one.
            foreach (var addr in Attendee.Addresses)
            {
                //Process NSL and NSLNS Samples
                if (Attendee.CallReport.Samples_nsl || Attendee.CallReport.Samples_nslns || Attendee.CallReport.Samples_npdma)
                {
                    return addr;
                }
                if (addr.state_province__v == callAddr.state_province__v)
                {
                    return addr;
                }
            }

            return null;
        }

        /// <summary>
        /// @brief Normal samples require the state match only,
        //// BRC samples require that the zip code on Dea has to match zip code of the Ship To address of the BRC choosen samples
        /// Rules
        /// 1) IF Attendee is not a Sample Receiver--> NONE
        /// 2) IF Call has non controlled sample, no need to match Address(state/license) to account's address
        /// 3) IF Call has controlled non-BRC sample,we want to match state 
        /// 4) IF Call has controlled BRC sample and "BRC Checked" in metadata but not "Shipping Checked", 
        ///           we want to match zip/cds/license from address to Ship To Address
        /// 5) IF Call has controlled BRC sample and "BRC Checked" and "Shipping Checked" in metadata
        ///           Treat group parent's "Ship to" address as origin, look in Attendee for matching account_address)
        /// 6) IF None of above plus "Shipping Checked"
        ///           Treat Ship To address as Ship From address
        /// </summary>
        /// <returns>null on failure to match</returns>
        private Model.MAddress GetDEAaddress()
        {
            // This returns an address only for a receiver whose sample address matches the call
            // address, or a BRC match against ship-to; otherwise it returns null.
            if (Attendee.SampleReceiver)
            {
                if (Attendee.CallReport.NeedsAddressMatchOnSample())
                {
                    // 2) No need to match address if Zip/License/Expir data comes from attendee
                    if (Attendee.CallReport.ReceiverSampleAddr.SameText(Attendee.CallReport.CallAddress))
                    {
                        return Attendee.CallReport.ReceiverSampleAddr;
                    }
                }
                else if (Attendee.CallReport.NeedsAddressMatchOnBRCSample(Attendee.CallReport.ShipToAddress))
                {
                    // 3) Find the attendee's address from Call's shipto address, if it has non-none CDS/DEA
                    var shipToAddess = Attendee.CallReport.ShipToAddress;       // local var for lambda below
                    return Attendee.Addresses.FirstOrDefault(i => i.SameText(shipToAddess));
                }
            }
            return null;
        }
        
        private void saveDEAInfo()
        {
            if (IsStampFrozenForSignature)
            {
                //this is to freeze the stamped the signature values for annotation.
                return;
            }

            // 1) Stamp DEA address from Attendee's list of addresses
            // 2) If None Of Above && Ship To Address allows CDS/DEA, stamp Ship To's data
            // 3) If Ship To address is none, don't stmp DEA/CDS (and ASSMCA/Class/etc) at all
            var deaAddress = GetDEAaddress();

            // Without a matching DEA address the address fields are cleared. For a BRC receiver
            // not using the ship-to DEA, the DEA number is still taken from the ship-to address.
            if (deaAddress != null)
            {
                this.Call.dea_address__v = deaAddress.id;
                this.Call.dea_address_line_1__v = deaAddress.name__v;
                this.Call.dea_address_line_2__v = deaAddress.street_address_2_cda__v;
                this.Call.dea_city__v = deaAddress.city_cda__v;
                this.Call.dea_state__v = deaAddress.StateProvinceLabel;
                this.Call.dea_zip__v = deaAddress.postal_code_cda__v;
                this.Call.dea_zip_4__v = deaAddress.zip_4__v;
                this.Call.cds__v = deaAddress.cds__v;    // License No.
                this.Call.cds_expiration_date__v = deaAddress.cds_expiration_date__v;    // License Valid To

                this.Call.dea__v = deaAddress.dea__v;    // DEA #
                this.Call.dea_expiration_date__v = deaAddress.dea_expiration_date__v;
            }
            else
            { 
                // DEA not needed: Clear any DEA address from the call record
                this.Call.dea_address__v = String.Empty;
                this.Call.dea_address_line_1__v = String.Empty;
                this.Call.dea_address_line_2__v = String.Empty;
                this.Call.dea_city__v = String.Empty;
                this.Call.dea_state__v = String.Empty;
                this.Call.dea_zip__v = String.Empty;
                this.Call.dea_zip_4__v = String.Empty;
                this.Call.cds__v = String.Empty;
                this.Call.cds_expiration_date__v = null;

                if (!Attendee.CallReport.UseShipToDEAAddress && Attendee.SampleReceiver && Attendee.CallReport.HasControlledCallBRCSample())
                {
                    this.Call.dea__v = Attendee.CallReport.ShipToAddress.dea__v;
                    this.Call.dea_expiration_date__v = Attendee.CallReport.ShipToAddress.dea_expiration_date__v;
                }
                else
                {
                    this.Call.dea__v = String.Empty;
                    this.Call.assmca__v = String.Empty;
                    this.Call.dea_expiration_date__v = null;
                }
            }
        }
        
        private void saveShipToInfo()
        {
            var parentCall = Attendee.CallReport;
            //save ship to location
            if (Attendee.SampleReceiver && parentCall.ShipToAddress.id != String.Empty)
            {
                this.Call.ship_to_location__v = parentCall.ShipToLocation.id;
                this.Call.ship_location_id__v = parentCall.ShipToLocation.id;
                this.Call.ship_location__v = (parentCall.ShipToLocation == SeltaVo.Model.MAccount.AccountNone) ?
                    String.Empty : parentCall.ShipToLocation.name__v;
            }
            else
            {
                this.Call.ship_to_location__v = String.Empty;
                this.Call.ship_location_id__v = String.Empty;
                this.Call.ship_location__v = String.Empty;
            }
            
            // Stamp Ship to address part (address, state, country, license, dea)
            // Note this does not apply to sample or sample BRC part (cds, cds_expiration_date),
            // since those are stamped from Attendee's account_address
            if (IsStampFrozenForSignature)
            {
                //this is to freeze the stamped the signature values for annotation.
                return;
            }

            Model.MAddress shiptoAddress = parentCall.ShipToAddress;

            // First, if ShipTo has a valid account & address, use the matching attending's address
            if (parentCall.ShipToLocation != null && parentCall.ShipToLocation != SeltaVo.Model.MAccount.AccountNone &&
                parentCall.ShipToAddress.id != String.Empty && Attendee.SampleReceiver)
            {
                // use license/state/dea from receiver attendee
                bool brcOnlyMatch = parentCall.NeedsAddressMatchOnBRCSample(parentCall.ShipToAddress);
                var attendeeMatchedAddress = Attendee.GetReceiverSampleAddr(parentCall.ShipToAddress, brcOnlyMatch);
                if ((null != attendeeMatchedAddress) && (attendeeMatchedAddress != SeltaVo.Model.MAddress.AddressNone))
                {
                    shiptoAddress = attendeeMatchedAddress;
                }
            }
            
            if (Attendee.SampleReceiver && parentCall.ShipToAddress.id != String.Empty)
            {
                this.Call.ship_to_address__v = parentCall.ShipToAddress.id;
                this.Call.ship_address_line_1__v = parentCall.ShipToAddress.name__v;
                this.Call.ship_address_line_2__v = parentCall.ShipToAddress.street_address_2_cda__v;
                this.Call.ship_city__v = parentCall.ShipToAddress.city_cda__v;
                this.Call.ship_country__v = SeltaVo.Model.MAddress.GetCountryLabel(parentCall.ShipToAddress);
                this.Call.ship_state__v = SeltaVo.Model.MAddress.GetStateLabel(parentCall.ShipToAddress.state_province__v);
                this.Call.ship_to_address_text__v = parentCall.ShipToAddress.ToString();
                this.Call.ship_zip_4__v = parentCall.ShipToAddress.zip_4__v;
                this.Call.ship_zip__v = parentCall.ShipToAddress.postal_code_cda__v;
                this.Call.ship_license__v = shiptoAddress.license__v;
                this.Call.ship_license_status__v = shiptoAddress.license_status__v;
                this.Call.ship_license_expiration_date__v = shiptoAddress.license_expiration_date__v;
            }
            else
            {
                this.Call.ship_to_address__v = String.Empty;
                this.Call.ship_address_line_1__v = String.Empty;
                this.Call.ship_address_line_2__v = String.Empty;
                this.Call.ship_city__v = String.Empty;
                this.Call.ship_country__v = String.Empty;
                this.Call.ship_state__v = String.Empty;
                this.Call.ship_to_address_text__v = String.Empty;
                this.Call.ship_zip_4__v = String.Empty;
                this.Call.ship_zip__v = String.Empty;
                this.Call.ship_license__v = String.Empty;
                this.Call.ship_license_status__v = String.Empty;
                this.Call.ship_license_expiration_date__v = null;
            }

            if (Attendee.SampleReceiver && parentCall.NeedsAddressMatchOnBRCSample(parentCall.ShipToAddress))
            {
                this.Call.ship_cds__v = shiptoAddress.cds__v;
                this.Call.ship_cds_expiration_date__v = shiptoAddress.cds_expiration_date__v;
            }
            else
            {
                this.Call.ship_cds__v = String.Empty;
                this.Call.ship_cds_expiration_date__v = null;
            }

            if (Attendee.SampleReceiver && parentCall.UseShipToDEAAddress && parentCall.HasControlledCallBRCSample())
            {
                this.Call.ship_dea__v = shiptoAddress.dea__v;
                this.Call.ship_dea_expiration_date__v = shiptoAddress.dea_expiration_date__v;
            }
            else
            {
                this.Call.ship_dea__v = String.Empty;
                this.Call.ship_dea_expiration_date__v = null;
                this.Call.ship_assmca__v = String.Empty;
            }
        }

        private Model.MAddress GetTDDDBusinessAccountAddress()
        {
            var parentCall = Attendee.CallReport;
            // No DDD info if no samples related to deactivate BA match.
            if (!parentCall.CallDataSamples.RequireValidateTDDDSamples(false))
                return null;

            Model.MAddress dddTargetAddress = null;

            // 4 Check Address to be pushed on to Call
            // Display the state_distributor/expired info for the Call Address. 
            // Display the ship_state_distributor/ship_state_distributor_exp_date info for the Ship To Address.
            // This mean when the SSD check box For CDD && (Ship to Account OR BRC) we should show the state_distributor info from the Ship To Address/Show Expiration Date from the Ship to Address
            // This concept for the Call Address should still work if the Shipping Flag is Not Enabled.
            // For Person Account  when we have(Pullin fields valid on the object type) we show using the Child(Person) Account Address
            if (!Attendee.IsPersonAccount || Attendee.SampleReceiver) // Do not stamp state distributor for Sample Provider
            {
                if (parentCall.Account.ispersonaccount__v)
                {
                    dddTargetAddress = parentCall.GetMatchedCallLocationAddress();
                }
                else if (parentCall.IsGroupCall())
                {
                    dddTargetAddress = parentCall.CallAddress;
                }
            }

            return dddTargetAddress;
        }

        private Model.MAddress GetTDDDShipToAddress()
        {
            var parentCall = Attendee.CallReport;
            if (!(parentCall.CallDataSamples.RequireValidateTDDDBRCs(null, null)))
                return null;

            Model.MAddress shipToAddress = null;

            if (parentCall.Account.ispersonaccount__v &&
                !(Attendee.IsPersonAccount && !Attendee.SampleReceiver)) // Do not stamp state distributor for Sample Provider
            {
                shipToAddress = parentCall.ShipToAddress;
            }
            else if (parentCall.IsGroupCall() && !(Attendee.IsPersonAccount && !Attendee.SampleReceiver)) // Do not stamp state distributor for Sample Provider
            {
                shipToAddress = parentCall.ShipToAddress;
            }

            return shipToAddress;

        }

        private void saveStateDistributorInfo()
        {
            var parentCall = Attendee.CallReport;

            // The distributor address lines are always copied, even when the stamp is frozen. Only
            // the distributor number and expiry stop at the freeze.
            this.Call.state_distributor_address_id__v = parentCall.Call.state_distributor_address_id__v;
            this.Call.state_distributor_address_line_1__v = parentCall.Call.state_distributor_address_line_1__v;
            this.Call.state_distributor_address_line_2__v = parentCall.Call.state_distributor_address_line_2__v;
            this.Call.state_distributor_city__v = parentCall.Call.state_distributor_city__v;
            this.Call.state_distributor_state__v = parentCall.Call.state_distributor_state__v;
            this.Call.state_distributor_zip__v = parentCall.Call.state_distributor_zip__v;
            this.Call.state_distributor_zip_4__v = parentCall.Call.state_distributor_zip_4__v;

            if (IsStampFrozenForSignature)
            {
                //this is to freeze the stamped the signature values for annotation.
                return;
            }

            Model.MAddress dddLocationAddress = GetTDDDBusinessAccountAddress();
            // Set Call State Distributor Fields
            if (dddLocationAddress != null && dddLocationAddress != SeltaVo.Model.MAddress.AddressNone)
            {
                bool stateDistributorFieldIsWritable = MetadataProvider.IsFieldUpdateOrCreatable("call2__v", "state_distributor__v");
                // A field the user cannot write is stamped empty, or null for dates.
                this.Call.state_distributor__v = stateDistributorFieldIsWritable ? dddLocationAddress.state_distributor__v : String.Empty;

                bool stateDistributorExpirationFieldIsWritable = MetadataProvider.IsFieldUpdateOrCreatable("call2__v", "state_distributor_expiration_date__v");
                this.Call.state_distributor_expiration_date__v = stateDistributorExpirationFieldIsWritable ? dddLocationAddress.state_distributor_expiration_date__v : null;
            }
            else
            {
                this.Call.state_distributor__v = String.Empty;
                this.Call.state_distributor_expiration_date__v = null;
            }

            Model.MAddress shipToAddress = this.GetTDDDShipToAddress();
            if (shipToAddress != null && shipToAddress != SeltaVo.Model.MAddress.AddressNone)
            {
                bool shipStateDistributorFieldIsWritable = MetadataProvider.IsFieldUpdateOrCreatable("call2__v", "ship_state_distributor__v");
                this.Call.ship_state_distributor__v = shipStateDistributorFieldIsWritable ?shipToAddress.state_distributor__v : String.Empty;

                bool shipStateDistributorExpirationFieldIsWritable = MetadataProvider.IsFieldUpdateOrCreatable("call2__v", "ship_state_distributor_exp_date__v");
                this.Call.ship_state_distributor_exp_date__v = shipStateDistributorExpirationFieldIsWritable ? shipToAddress.state_distributor_expiration_date__v : null;
            }
            else
            {
                this.Call.ship_state_distributor__v = String.Empty;
                this.Call.ship_state_distributor_exp_date__v = null;
            }
        }

        /// <summary>
        /// Save other fileds like "number of attendee" "attendee list j"
        /// </summary>
        private void saveOthers()
        {
            // The parent call's own record counts attending attendees, plus one for the person on
            // a person call.
            if (this.Call == Attendee.CallReport.Call)
            {
                this.Call.attendees__v = Attendee.CallReport.Attendees.Count(x => x.Attending);
                if (Attendee.CallReport.IsPersonCall())
                {
                    this.Call.attendees__v++;
                }

                if (Attendee.CallReport.OtherAttendees != null)
                {
                    if (Attendee.CallReport.OtherAttendees.Count == 0)
                    {
                        this.Call.attendee_list__v = String.Empty;
                    }
                    else
                    {
                        JsonArray otherAttendeesArray = new JsonArray();
                        // Other attendees are stored as a JSON array of {"f","l","d"} for first
                        // name, last name and designation; skipped entries are left out, and an
                        // empty list gives an empty string.
                        foreach (var oa in Attendee.CallReport.OtherAttendees.Where(x => !x.ShouldBeSkipped))
                        {
                            JsonObject otherAttendeeObject = new JsonObject();
                            otherAttendeeObject["f"] = JsonValue.CreateStringValue(oa.FirstName ?? String.Empty);
                            otherAttendeeObject["l"] = JsonValue.CreateStringValue(oa.LastName ?? String.Empty);
                            otherAttendeeObject["d"] = JsonValue.CreateStringValue(oa.Designation ?? String.Empty);
                            otherAttendeesArray.Add(otherAttendeeObject);
                        }
                        this.Call.attendee_list__v = otherAttendeesArray.Stringify();
                    }
                }
            }
            else
            {
                //only attendee span, attendess__v will be reset after ceary
                var parent = Attendee.CallReport;

                //clear group field is empty
                var fieldConf = (parent.DescrPageControl as SeltaVo.View.Metadata.Call.DescribeCallPageConfig).AttendeeSpecificFields;
                // The non-short-circuit & still evaluates both sides; next-call notes are only
                // copied when the field is not attendee-specific and the call is not group unique.
                if (fieldConf?.GetDescribeFieldConfig("next_call_notes__v") == null & !parent.IsGroupUnique)
                {
                    this.Call.next_call_notes__v = parent.Call.next_call_notes__v;
                }
                
                HashSet<string> exlist = new HashSet<string>();
                if (fieldConf != null)
                {
                    exlist = fieldConf.BoundCustomProperties;
                }

                foreach (var item in Attendee.CallReport.Call.CustomFields)
                {
                    var field = MetadataProvider.GetFieldDefn("call2__v", item.Key, true);
                    // Unique fields are never copied. Non-unique fields are skipped when they are
                    // bound on the attendee section, in unique mode, or when they are pull-in
                    // fields.
                    if (field == null || !field.Unique)
                    {
                        // this the target call is a copy of child call - make sure the field is not unique
                        if (!exlist.Contains(item.Key) 
                            && !(parent.IsGroupUnique)
                            // for group unique, since all attendees use the same call record - skip fields that are in callpullin mode base from other group parent call
                            // e.g., "next call topic" is pullin from parent object (hcp/b account), all call will read from same call record, 
                            // thus , don't stamp values on to staging call, let use the values from parent call
                            && !SeltaVo.Model.MCall.IsCallPullInFields(item.Key))  
                        {
                            this.Call.CustomFields[item.Key] = item.Value;
                        }
                    }
                }

                // Child call need to linkage the parent call
                this.Call.References["parent_call__vr"] = parent.Call;
                this.Call.parent_call__v = parent.Call.id;

                //since Attendees__v is not editable, the app need to set the default attendees__v as 0,
                //that is aligned to completed call from desktop site
                this.Call.attendees__v = 0;
            }
        }

        private void saveSamples()
        {
            if (!Attendee.Attending)
            {
                return;
            }

            var callSamples = this.Call.GetChild("call2_sample__vr");
            foreach (var brcitem in Attendee.CallReport.CallBRCSamples)
            {
                addToCallSamples(callSamples, brcitem);
            }
            foreach (var item in Attendee.CallReport.CallSamples)
            {
                addToCallSamples(callSamples, item);
            }
            foreach (var item in Attendee.CallReport.CallAltSamples)
            {
                //Add alt sample that is new
                addToCallSamples(callSamples, item);
            }
            foreach (var item in Attendee.CallReport.CallHVPromotions)
            {
                addToCallSamples(callSamples, item);
            }
            foreach (var item in Attendee.CallReport.CallPromotions)
            {
                addToCallSamples(callSamples, item);
            }
            foreach (var item in Attendee.CallReport.CallOtherSamples)
            {
                //Add other sample, product sam or promotion
                addToCallSamples(callSamples, item);
            }
            // Deleted samples are moved onto the parent call id so the delete is recorded against
            // the group call.
            foreach (Model.SObject item in callSamples)
            {
                if (item.IsDeleted)
                {
                    item.Parent_Id = Attendee.CallReport.Call.id;
                }
            }

            // Limits are gathered after the sample list is built, so newly attached samples can be
            // picked up.
            this.applySamplelimit();
        }

        private void addToCallSamples(IList<Model.SObject> samples, CallSample item)
        {
            if (item.Sample.IsDeleted
                && item.Sample.account__v != Attendee.Entity.id)
            {
                return;
            }

            Model.MCallSample callSample = null;
            
            // A sample already in the child list is updated in place. A new sample is only added
            // when this attendee bought it. Samples from other attendees are left for their own
            // records.
            if (!samples.Contains(item.Sample))
            {
                // For Call in child mode even if the sample has account__v call it should not be updated back to origin sample
                if (item.Sample.account__v == Attendee.Entity.id)
                {
                    // The sample points at a different call, by both id and mobile id, so it is
                    // cloned with a new id rather than moving the original record onto this call.
                    if (!string.IsNullOrEmpty(item.Sample.call2__v) && item.Sample.call2__v != this.Call.id
                        && (string.IsNullOrEmpty(this.Call.mobile_id__v) || item.Sample.call2__v != this.Call.mobile_id__v))
                    {
                        // For the unsaved call created using quick action or SFA1 with child call we need to 
                        // set the new id for the call sample referring to new/parent call not being saved/submitted
                        callSample = item.Sample.Clone() as Model.MCallSample;
                        callSample.SetNewId();
                        samples.Add(callSample);
                        callSample.IsDeleted = false;
                    }
                    else
                    {
                        // saving new an regular Call
                        callSample = item.Sample;
                        samples.Add(callSample);
                    }
                }
                else
                {
                    //if sample is deleted and not purchased by this attendee, then ignore it
                    //it will appear on all attendee's last sample record, so ignore it here
                    return;
                }
            }
            else
            {
                //if sample is deleted and attached to the parent call, mark it deleted
                var existSample = (samples.FirstOrDefault(x => x.id == item.Sample.id) as Model.MCallSample);

                // A sample already attached to this call by id or mobile id, but now bought by
                // another attendee, is marked deleted on this record.
                if (!string.IsNullOrEmpty(existSample.call2__v) && (existSample.call2__v == this.Call.id 
                    || (!string.IsNullOrEmpty(this.Call.mobile_id__v) && existSample.call2__v == this.Call.mobile_id__v)))
                {
                    if (item.Sample.account__v != Attendee.Entity.id)
                    {
                        existSample.IsDeleted = true;
                        return;
                    }
                }
                if (item.Sample.account__v == Attendee.Entity.id)
                {
                    callSample = item.Sample;
                }
            }

            if (callSample != null)
            {
                callSample.product__v = item.Product.Product.id;
                callSample.call2__v = this.Call.id;
                callSample.call2_mobile_id__v = this.Call.mobile_id__v;
                callSample.manufacturer__v = item.Product.Product.manufacturer__v;
                callSample.call_date__v = this.Call.call_date__v;
                callSample.entity_reference_id__v = Attendee.Entity.id;
                // need to keep accountId attach with sample 
                callSample.account__v = Attendee.Entity.id;
                callSample.attendee_type__v = eCallEntityType.Person_Account.ToEntityValue();
                callSample.product_value__v = item.Product.Product.product_value__v;
                if (item.Sample.product_value__v != null)
                {
                    // The amount is unit value times quantity, e.g. 2.5 × 4 gives 10. It is only
                    // set when the sample has a value.
                    callSample.amount__v = item.Sample.product_value__v*item.Sample.quantity__v;
                }

                if (item.Product.Product.CurrencyIsoCode != null)
                {
                    callSample.CurrencyIsoCode = item.Product.Product.CurrencyIsoCode;
                }

                if (item.Product.Product.product_type__v == "brc__v")
                {
                    // The BRC distributor is not overwritten after signing, so the signed record
                    // keeps the distributor it was signed with.
                    if (!IsStampFrozenForSignature && !string.IsNullOrEmpty(item.Product.Product.distributor__v))
                    {
                        callSample.distributor__v = item.Product.Product.distributor__v;
                    }
                }
                else if (item.Product.Product.product_type__v == "sample__v")
                {
                    if (Attendee.CallReport.ShowDistributedBy)
                    {
                        string userCompanyname = MetadataProvider.GetUserCompanyName();
                        if (!string.IsNullOrEmpty(userCompanyname))
                        {
                            callSample.distributor__v = userCompanyname;
                        }
                    }
                }
            }

            // The activity log line is product name, quantity, lot, product id, account and call
            // id, separated by colons. It is written even when the sample was skipped above.
            var log = new StringBuilder();
            log.Append(item.Product.Product.name__v).Append(":")
                .Append(item.Sample.quantity__v).Append(":")
                .Append(item.Sample.lot__v).Append(":")
                .Append(item.Product.Product.id).Append(":")
                .Append(item.Sample.account__v).Append(":")
                .Append(this.Call.id);
            Service.ActivityLog.updateActionLog(
                Attendee.CallReport.CommandName.ToString(), 
                "call2__v", 
                item.Product.Product.product_type__v, 
                this.Call.id,
                log.ToString());
        }

        private void applySamplelimit()
        {
            if (!Attendee.Attending)
            {
                return;
            }

            // The list is rebuilt on every save so UpdateLimits sees only samples from this pass.
            SamplesToApplyLimit.Clear();

            var parentCall = Attendee.CallReport;
            // && binds tighter than ||, so this is true for a Sign inside clone validation, or for
            // any call that is already signed.
            bool doNotApplyOnSampleBRCApplyOnSignSave = parentCall != null && (parentCall.CommandName == KnownCommand.Sign) && (parentCall.InCloneValidation) || this.Call.IsSigned();

            bool doApplyOnPurchaseOrDiscard = Attendee.CallReport.CommandName == KnownCommand.Submit;
            bool doApplyOnSave = TortenexSettings.GetBooleanWithDefault("enable_samples_on_save__v", false);

            IEnumerable<CallSample> queue = new List<CallSample>();

            // Submit takes every sample in the attendee's sample VM. Sign or save-time limits take
            // only the standard, BRC, alt and HV promotion groups, so promotions and other samples
            // are not limited then.
            if (doApplyOnPurchaseOrDiscard)
            {
                queue = Attendee.SampleVM.GetAllSamples();
            }
            else if (doNotApplyOnSampleBRCApplyOnSignSave || doApplyOnSave)
            {
                // signing a call: CallIsSigned for determining if not to update BRC on clone (which will cause validation error due to clone of signed call)

                queue = Attendee.CallReport.CallSamples
                    .Union(Attendee.CallReport.CallBRCSamples)
                    .Union(Attendee.CallReport.CallAltSamples)
                    .Union(Attendee.CallReport.CallHVPromotions);
            }

            foreach (var item in queue)
            {
                if(item.Sample.IsDeleted)
                {
                    continue;
                }

                // A sample is queued only once: apply_limit__v is set here, so a later save will
                // not queue it again, and samples whose limit is already applied are skipped.
                if ((item.Sample.apply_limit__v || item.Sample.limit_applied__v) == false)
                {
                    item.Sample.apply_limit__v = true;
                    SamplesToApplyLimit.Add(item);
                }
            }
        }
        
        internal void UpdateLimits()
        {
            if (SamplesToApplyLimit.Count() == 0)
            {
                return;
            }

            // Product group ids are added to the id set so their products and limits are loaded in
            // the same batch lookup as the sampled products.
            IEnumerable<String> productIds = SamplesToApplyLimit.Select(x => x.Product.Product.id).Distinct().Where(x => !String.IsNullOrEmpty(x));
            Dictionary<String, List<Model.MProductGroup>> productGroupDict = Repository.RepoProducts.GetProductGroups(productIds, "sample_product_group__v");
            foreach (KeyValuePair<String, List<Model.MProductGroup>> kvp in productGroupDict)
            {
                productIds = productIds.Union(kvp.Value.Select(x => x.product_catalog__v));
            }
            var productDict = Repository.RepoProducts.GetProducts(productIds);
            Dictionary<string, List<Model.MSampleLimit>> sampleLimitDict = Repository.RepoSampleLimit.GetProductSampleLimits(productIds);
            foreach (var item in SamplesToApplyLimit)
            {
                try
                {
                    // Both the account-specific limits and the limits with no account are charged
                    // with the same quantity.
                    var account_sl_limits = VMCallUtils.LookupSampleLimits(item.Product.Product.id, item.Sample.account__v, this._call.call_date__v, sampleLimitDict, false);
                    var no_account_sl_limits = VMCallUtils.LookupSampleLimits(item.Product.Product.id, null, this._call.call_date__v, sampleLimitDict, false);
                    Repository.RepoSampleLimit.UpdateSampleLimits(account_sl_limits.Union(no_account_sl_limits).ToList(),
                        item.Sample.quantity__v, item.Product.Product.product_value__v, item.Product.Product.CurrencyIsoCode, this._call.id);
                    Repository.RepoSampleLimit.RemoveProductCache(item.Product.Product.id);
                }
                catch (System.Exception)
                {
                    //  skip any error when updateing limit and keep user moving forwards
                }

                //SL + (PG or VG)
                if (productGroupDict.ContainsKey(item.Product.Product.id))
                {
                    // Each product group containing the product is charged too, using the group's
                    // own currency when the group is in the product table and null otherwise.
                    var list = productGroupDict[item.Product.Product.id].Select(x => x.product_catalog__v).ToList();
                    foreach (var pgid in list)
                    {
                        try
                        {
                            //avoild pg has multiple record in products table, 
                            //thus use product neutral interface
                            string currencyIsoCode = null;
                            if (productDict.ContainsKey(pgid))
                            {
                                currencyIsoCode = productDict[pgid].CurrencyIsoCode;
                            }
                            var pg_sl_limits = VMCallUtils.LookupSampleLimits(pgid, item.Sample.account__v, this._call.call_date__v, sampleLimitDict, true);
                            if (pg_sl_limits.Count > 0)
                            {
                                Repository.RepoSampleLimit.UpdateSampleLimits(pg_sl_limits,
                                    item.Sample.quantity__v, item.Product.Product.product_value__v, currencyIsoCode, this._call.id);
                                Repository.RepoSampleLimit.RemoveProductCache(pgid);
                            }
                        }
                        catch (System.Exception)
                        {
                            //  skip any error when updateing limit and keep user moving forwards
                        }
                    }
                }
            }
        }
        
        internal void UpdateMIFs()
        {
            Repository.IDataService service = Repository.DataServiceFactory.GetInstance();
            service.ObjectName = "medical_inquiry_fulfillment__v";
            service.SelectFields = new HashSet<string>() { "id", "medical_inquiry_fulfillment_status__v", "ownerid__v" };
            foreach (var item in MetadataProvider.GetObjectFields("medical_inquiry_fulfillment__v"))
            {
                service.SelectFields.Add(item.Name);
            }
            service.Save(MIFsToSave);
        }

        private void UpdateUnseletedCallObjectives(List<Model.SObject> child, List<Model.SObject> savedCOs)
        {
            List<Model.SObject> unSelectedCOs = new List<Model.SObject>();
            foreach (var item in Attendee.CallReport.CallObjectives)
            {
                // A deselected objective is only released here when it was selected at load time.
                if (!item.Selected && item.InitiallySelected)
                {
                    //the CO may be purchased in a paricular attendee's last CO.
                    //let the last atendee purchase to save it
                    var co = item.GetCorrectMCallObjectiveToSave(returnNullIfProxy: true);
                    if (co != null)
                    {
                        unSelectedCOs.Add(co);
                    }
                }
            }

            // A saved objective that is no longer in the report is released as well.
            foreach (var item in savedCOs)
            {
                if (!Attendee.CallReport.CallObjectives.Any(x => x.Objective.id == item.id))
                {
                    //unsaved previously selected CO
                    unSelectedCOs.Add(item);
                }
            }
            foreach (Model.MCallObjective item in unSelectedCOs)
            {
                // Completed objectives are never released. Recurring children are deleted, and
                // owned ones are detached from the call.
                if (!item.completed_flag__v)
                {
                    //Don't call new named object
                    if (item.IsRecurringChild)
                    {
                        //Reocurring Call Objective children are just deleted
                        item.IsDeleted = true;
                        child.Add(item);
                    }
                    else
                    {
                        //Don't try to remove local plan when is deleted
                        item.call2__v = String.Empty;
                        item.IsChanged_vod = true;
                        child.Add(item);
                    }
                }
            }
        }

        private void UpdateSeletedCallObjectives(List<Model.SObject> child)
        {
            var isSubmittedCall = this.Call.call2_status__v == "submitted__v";
            foreach (var item in Attendee.CallReport.CallObjectives)
            {
                if (item.Selected)
                {
                    var co = item.GetCorrectMCallObjectiveToSave(returnNullIfProxy: false);
                    if (co != null)
                    {
                        // On a submitted call every selected objective is completed.
                        if (isSubmittedCall || item.Completed)
                        {
                            co.completed_flag__v = true;
                        }
                        
                        co.date__v = this.Call.call_date__v;
                        co.call2__v = this.Call.id;
                        co.IsChanged_vod = true;
                        child.Add(co);
                    }
                }
            }
        }

        private void submitUniqueCallObjectives()
        {
            // All the call objectives work that exactly same as saved. 
            // If the submitted call contains call objective not saved yet, 
            // need to set the call objective status from Planned to Completed.
            var asOres = this.Call.GetChild("call_objectives__vr");
            foreach (Model.SObject child in asOres)
            {
                var item = child as Model.MCallObjective;
                if (item != null && !string.IsNullOrEmpty(item.call2__v))
                {
                    // Notes:
                    // Use "if (item.completed_flag__v == false)" to check if the call objective is not completed yet
                    // instead of use "if (item.completed_flag__v == false && IsInitiallySelected == false)"
                    // Because in same submitted call objective there might also be call objectives not completed yet
                    // and has been selected in the first attendee's edit, these are call objectives not saved yet, so 
                    // need to use "if (item.completed_flag__v == false)" to do the checking, if the call objective is 
                    // not completed yet, checking it as completed.
                    // if IsInitiallySelected equal with true, means already it's been checked,so can skip the checking; if
                    // IsInitiallySelected equal with false, do not skip the checking, because the object might have been
                    // rechecked before submit this time.                      
                    if (item.completed_flag__v == false)
                    {
                        item.completed_flag__v = true;
                    }
                }
            }
        }

        private void saveUniqueCLMCallObjectives()
        {
            if (!Attendee.Attending)
            {
                return;
            }

            var asOres = this.Call.GetChild("call_objectives__vr");
            foreach (var item in Attendee.CLMCallObjectives)
            {
                Model.MCallObjective co = null;

                // A recurring parent gets one child per call; if a child already points at it,
                // none is added.
                if (item.IsRecurringParent)
                {
                    if (asOres.Where(x => ((Model.MCallObjective)x).parent_objective__v == item.id).FirstOrDefault() == null)
                    {
                        co = item.CreateRecurringChild();
                    }
                }
                else if (asOres.Where(x => x.id == item.id).FirstOrDefault() == null)
                {
                    co = item;
                }
                if (co != null)
                {
                    co.date__v = this.Call.call_date__v;
                    co.call2__v = this.Call.id;
                    co.IsChanged_vod = true;
                    asOres.Add(co);
                }
            }
        }

        /// <summary>
        /// Save Call Objectives upon Attendee completion.  There are 3 scenarios to handle based on the order of the attendee operations performed:
        ///   1.  A call objective that Load Loaded from the Call Report can be tagged as selected or unselected independently per Attendee
        ///   2.  A call objective that is tagged as Selected by Attendee 1 then De-selected by Attendee 2 should remain in the Call Report unassigned
        ///   3.  A call objective that is tagged as Unselected by Attendee 1 then Selected by Attendee 2 should be tagged as Selected by Attendee 2 in the Call Report
        /// </summary>
        private void saveCallObjectives()
        {
            // Objectives are kept only on the parent call's record, even when its attendee did not
            // attend.
            if (this.Call != Attendee.CallReport.Call)
            {
                // Se call objevtives only for person call (parent call). 
                // even non-attending primary attendee should still stamp selected call objctives
                return;
            }

            var savedCOs = this.Call.GetChild("call_objectives__vr");
            List<Model.SObject> calCOs = new List<Model.SObject>();
            this.UpdateUnseletedCallObjectives(calCOs, savedCOs);

            this.UpdateSeletedCallObjectives(calCOs);

            // The saved list is replaced. Recurring parents are left out because their children
            // live on as separate records.
            savedCOs.Clear();

            foreach (var item in calCOs)
            {
                var co = (item as Model.MCallObjective);
                if (co != null && !co.IsRecurringParent)
                {
                    // DO NOT need to add recurring parent, also do not need to add child, since child will be in child call table.
                    savedCOs.Add(item);
                }
            }

        }

        private void saveUniqueChildAccountFields()
        {
            // see idea 4257 - if person is linked via Child Account, add child_account__v/location_name__v/location_id__v on to call
            if (TortenexSettings.EnableChildAccount && Attendee.ChildAccount != null)
            {
                this.Call.child_account_id__v = Attendee.ChildAccount.id;
                this.Call.child_account__v = Attendee.ChildAccount.id;
                this.Call.location_name__v = Attendee.CallReport.Account.id;
	            this.Call.location_id__v = Attendee.CallReport.Account.id;
            }
        }

		/// <summary>
		/// Detaches all CallObjective children objects (associated with the current call) where
		///     a. the Call Objectve is not complete AND
		///     b. either "from" date and/or "to" date fall outside the passed date value
		/// Used currently for Call Object (clm call)
		/// </summary>
		/// <param name="dt">The DateTime used when detaching the Call Objectves.</param>
		internal void DetachSelectedCallObjectives(DateTime? dt)
		{
			// Reset completed call objectives so attendees remain attached to accurate CO
			if (this.Call != null && this.Call.Children.ContainsKey("call_objectives__vr"))
			{
				// This picks non-deleted objectives whose from date is after dt or whose to date
				// is before it; null bounds never match.
				var call2_objectives__vr = from x in this.Call.Children["call_objectives__vr"].Cast<Model.MCallObjective>()
										   where x.IsDeleted == false &&
										   (x.from_date__v != null && x.from_date__v > dt || x.to_date__v != null && x.to_date__v < dt)
										   select x;
				foreach (var item in call2_objectives__vr)
				{
					// For owned CallObjective records, detach only the selected ones
					if (String.IsNullOrEmpty(item.parent_objective__v))
					{
						// Owned CO being unselected
						item.call2__v = String.Empty;            // Detch the Call Objective from call
						item.IsChanged_vod = true;
					}
					else
					{
						item.IsDeleted = true;                   // Already synced before; Mark child records of recurring as deleted
					}
				}
			}
		}

        /// <summary>
        /// Scans a call for CallObjectives associated with Account Planning (with NONE empty parent id - for call splitting case)
        /// and check that against the supplied list of all "valid" account tactic Ids.  If an account planning call remains that
        /// call is disassociated from the call (must be rescheduled to yet another account plan...).
        /// </summary>
        /// <returns>TRUE if any account tactic callobjectives were disassociated and need to be saved.</returns>
        internal bool RemoveAnyCallObjectivesRelatedToAccountTactics(HashSet<String> validTacticIds)
        {
            if (this.Call?.Children == null || !this.Call.Children.TryGetValue("call_objectives__vr", out var callObjectives))
            {  // all child records are MCallObjective's by definition
                return false;
            }

            // Only incomplete objectives tied to a tactic that is not in the valid set are
            // disassociated; those with no tactic are kept.
            var callObjectivesToDisassociate = callObjectives.Cast<Model.MCallObjective>()
                .Where(x => x.IsDeleted == false &&
                            x.completed_flag__v == false &&                 // Completed call objectives are not detached
                            !String.IsNullOrEmpty(x.account_tactic__v) &&   // Save the None call objectives
                            !validTacticIds.Contains(x.account_tactic__v))       // Any CO that's tied to a non-existent AccTactic should be removed.
                .ToList();

            if (callObjectivesToDisassociate.Count == 0)
            {
                return false;
            }

            Utils.CallObjectiveUtils.DisassociateCallObjectives(callObjectivesToDisassociate);
            return true;
        }

        internal void SyncWithParentCall()
        {
            // Syncing with the parent reruns the common header and expense steps only.
            saveCommon();
            saveCallExpenses();
        }
    }
}
