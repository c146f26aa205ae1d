/*
 * Reads settings, message-catalog labels and field metadata into the call report view model's
 * flags and labels. It also swaps the call's signee entity and carries call data over from an
 * earlier view model, keeping parent and child calls in step. It works out which products are
 * allowed or restricted and picks the call, sample and parent addresses. SetEntityForSwapping
 * rebuilds the address list and email info for the new entity; UpdateChildVMForSwapping and
 * UpdateParentVMForSwapping pass the swap between child and parent; PostInitForSwap copies
 * samples, key messages and details with cloned records. initMySetup and IsProductRestricted both
 * read AllowedProdutsOnCall, which UpdateAllowedProducts fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Db;
using SeltaVo.Exceptions;
using SeltaVo.Extensions;
using SeltaVo.Metadata;
using SeltaVo.Metadata.ApiMapping;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.ViewModel.MyValues.EntityCountMetric;
using SeltaVo.ViewModel.SampleRequest;
                    
namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Loads each setting with its fallback value into a property or field.
        /// EnableMyScheduleCallLocation and EnableSupvisingPhysician are only ever set to true
        /// here, never cleared, so values set before this call remain. The location flag calls
        /// IsPersonCall, which reads Account, so it stays unset if Account is still null when this
        /// runs.
        /// </summary>
        internal void InitConfiguration()
        {
            //ProductDetailDiscussion
            DetailDiscussionSetting =
                TortenexSettings.GetIntegerWithDefault(
                    "product_detail_discussion_default__v",
                    def: 1);

            // The favorite feature is on only when favorite__v exists in the my_setup_products__v
            // metadata; the field's value is not read.
            IsMyFavoriteEnabled = MetadataProvider.DoesFieldExist(
                "my_setup_products__v", 
                "favorite__v");

            // Besides the setting name, this overload is given a message key and category; false
            // is the fallback.
            DisableSignButton = TortenexSettings.GetBooleanWithDefault(
                "disable_sign_button__v",
                "DISABLE_SIGN_BUTTON",
                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                false);

            // Unlike the other license checks in this method, this one falls back to true.
            DualLicenseCheck = TortenexSettings.GetBooleanWithDefault("enable_dual_license_check__v",
                         MessageCatalogConstants.MSG_CALLREPORT_ENABLE_DUAL_LICENSE_CHECK,
                         MessageCatalogConstants.MSG_CAT_CALLREPORT,
                         true);

            EnableSamplesOnSave = TortenexSettings.GetBooleanWithDefault("enable_samples_on_save__v", def: false);

            EnableSamplesOnSignSave = TortenexSettings.GetBooleanWithDefault("enable_samples_on_sign_save__v", def: false);

            // Falls back to 20 when the setting is absent.
            _maxSamplesAllowed = TortenexSettings.GetIntegerWithDefault(
                                "maximum_samples__v",
                                "MAXIMUM_SAMPLES",
                                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                                def: 20);

            EnableSampleCardLicenseCheck = TortenexSettings.GetBooleanWithDefault("enable_sample_card_license_check__v",
                         MessageCatalogConstants.ENABLE_SAMPLE_CARD_LICENSE_CHECK,
                         MessageCatalogConstants.MSG_CAT_CALLREPORT,
                         false);

            _bypassLicenseExpDate = TortenexSettings.GetBooleanWithDefault(
                "enable_license_exp_date_bypass__v",
                MessageCatalogConstants.ENABLE_LICENSE_EXP_DATE_BYPASS,
                MessageCatalogConstants.MSG_CAT_TABLET,
                false);

            // Read through SettingsManager.Instance rather than TortenexSettings; only the value 1
            // enables it, so the fallback 0 and any other number leave it off.
            _isPreventNegSampleEnabled = SettingsManager.Instance.GetIntegerWithDefault(
                "prevent_neg_sample__v", null, null, 0) == 1;

            // All three conditions must hold; if any is false the property keeps its earlier
            // value.
            if (TortenexSettings.GetBooleanWithDefault("enable_myschedule_call_location__v", def: false) 
                && IsPersonCall() && HasZvodBusinessAccount)
            {
                this.EnableMyScheduleCallLocation = true;
            }
            
            this.DisableCallLocationNone = TortenexSettings.GetBooleanWithDefault("disable_call_location_none__v", def: false);

            // Each label takes the catalog entry, or the English text given as the last argument
            // when there is none.
            this.MsgLotLabel = MessageManager.getMessageCatalogWithDefault("LOT", "SampleReceipt", "lot");
            this.MsgDistributedBy = MessageManager.getMessageCatalogWithDefault("DISTRIBUTED_BY", "TABLET", "Distributed by");
            this.ShowDistributedBy = TortenexSettings.GetBooleanWithDefault("enable_sample_distributed_by_sig__v", "ENABLE_SAMPLE_DISTRIBUTED_BY_SIG", MessageCatalogConstants.MSG_CAT_TABLET, false);

            // Both warning thresholds fall back to 0 when their settings are absent.
            this.SampleLotQtyWarningThreshold = TortenexSettings.GetIntegerWithDefault(
                "sample_lot_qty_warning_threshold__v", def: 0);
            this.SampleLotExpWarningThreshold = TortenexSettings.GetIntegerWithDefault(
                "sample_lot_exp_warning_threshold__v", def: 0);

            this.MsgRequireSig = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CALLREPORT_ATTENDEE_SIGNATURE_REQUIRED,
                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                "Signature Required");

            this.MsgSigPending = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CALLREPORT_ATTENDEE_SIGNATURE_PENDING,
                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                "Signature Pending");

            this.MsgSigReceived = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CALLREPORT_ATTENDEE_SIGNATURE_RECEIVED,
                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                "Signature Received");                       

            // Starts as true and is cleared below if either ship DEA field is missing or not
            // editable on call2__v.
            UseShipToDEAAddress = true;

            var fieldNames = new HashSet<string>() {
                "ship_dea__v",
                "ship_dea_expiration_date__v"
            };
            foreach(string fieldName in fieldNames) 
            {
                VaultObject.Field field = MetadataProvider.GetObjectField(
                    fieldName, 
                    "call2__v", 
                    true);

                // A missing field and a read-only field have the same effect; the loop stops at
                // the first failure.
                if(field == null || !field.Editable)
                {
                    UseShipToDEAAddress = false;
                    break;
                }
            }

            // The backdate threshold is passed as an extra argument for the {0} placeholder in the
            // message.
            _msgBackDate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_BACKDATE_WARNING,
                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                "You may not save a call more than {0} days in the past.",
                VMCallUtils.CALL_BACKDATE_THRESHOLD.ToString());

            // Each remote-meeting label passes its own current value as the fallback, so a label
            // keeps whatever it already held when the catalog has no entry.
            this.ScheduleMeetingLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULE_MEETING, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.ScheduleMeetingLabel);
            this.ScheduleEngageLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULE_ENGAGE_MEETING, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.ScheduleEngageLabel);
            this.ScheduleMSTeamsLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULE_MS_TEAMS_MEETING, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.ScheduleMSTeamsLabel);
            this.SwitchToEngageLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SWITCH_TO_ENGAGE_MEETING, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.SwitchToEngageLabel);
            this.SwitchToMSTeamsLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SWITCH_TO_MS_TEAMS_MEETING, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.SwitchToMSTeamsLabel);
            this.SwitchToEngageAlertTitleLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SWITCH_TO_ENGAGE_ALERT_TITLE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.SwitchToEngageAlertTitleLabel);
            this.SwitchToMSTeamsAlertTitleLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SWITCH_TO_MS_TEAMS_ALERT_TITLE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.SwitchToMSTeamsAlertTitleLabel);
            this.SwitchToEngageAlertLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SWITCH_TO_ENGAGE_ALERT, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.SwitchToEngageAlertLabel);
            this.SwitchToMSTeamsAlertLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SWITCH_TO_MS_TEAMS_ALERT, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.SwitchToMSTeamsAlertLabel);
            this.ScheduleLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_REMOTE_MEETING_SCHEDULE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, ScheduleLabel);
            this.MeetNowLabel = MessageManager.getMessageCatalogWithDefault("REMOTE_MEETING_MEET_NOW", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, this.MeetNowLabel);
            this.AddExpenseLineLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_EXPENSE_LINE_BTN, MessageCatalogConstants.MSG_CAT_CALLREPORT, this.AddExpenseLineLabel);
            this.AddFollowupLineLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_FOLLOWUP_LINE_BTN, MessageCatalogConstants.MSG_CAT_CALLREPORT, this.AddFollowupLineLabel);
            
            // The account authorization feature counts as available only when all five fields
            // exist on account_authorization__v. Only existence is checked here, not editability
            // as with the ship DEA fields.
            bool isAccountAuthorizationVisible = true;
            var actAuthFields = new HashSet<string>() {
                "account__v",
                "supervising_account__v",
                "supervising_account_name__v",
                "collaborative_relationship_state__v",
                "collaborative_relationship_inactive__v"
            };
            foreach(string fieldName in actAuthFields) 
            {
                VaultObject.Field field = MetadataProvider.GetObjectField(
                    fieldName, 
                    "account_authorization__v", 
                    true);

                if(field == null)
                {
                    isAccountAuthorizationVisible = false;
                    break;
                }
            }

            if(isAccountAuthorizationVisible) 
            {
                // Looked up only when all the account authorization fields exist.
                VaultObject.Field supervisingPhysicianField = MetadataProvider.GetObjectField(
                    "supervising_physician__v",
                    "call2__v",
                    true);

                // Needs the field to exist, to be editable, and to be on the edit layout for the
                // current RecordTypeId.
                if((supervisingPhysicianField != null) && 
                    supervisingPhysicianField.Editable && 
                    MetadataProvider.IsFieldOnEditLayout("call2__v", this.RecordTypeId, "supervising_physician__v"))
                {
                    this.EnableSupvisingPhysician = true;
                }                  
            }
        }

        /// <summary>
        /// Does nothing for a null entity, an entity with no inner Entity, or the entity already in
        /// use. InSwapSignee stays true while the new entity is wired in, and the display name is
        /// cleared before that starts.
        /// </summary>
        public void SetEntityForSwapping(VMCallEntity entity)
        {
            if (entity == null || entity.Entity == null || ReferenceEquals(entity, _entity))
            {
                return;
            }

            InSwapSignee = true;
            Call.entity_display_name__v = string.Empty;

            _entity = entity;
            // Each step initializes the new entity against the current _call, in this order:
            // entity fields, pull-in fields, attendee call, territory.
            _entity.InitEntityFieldsInCall(_call);
            _entity.InitPullInFields(_call);
            _entity.InitAttendeeCall(_call);
            _entity.initTerritory();

            _entity.Attending = true;
            //update addresses
            _addresses.Clear();
            // AddressNone is always the first entry. Here the entity's addresses follow without
            // the schedule-location filter that initCallAddress applies.
            _addresses.Add(MAddress.AddressNone);
            foreach (var address in _entity.Addresses)
            {
                _addresses.Add(address);
            }
            // For a medical event this can load the linked account; for any other entity type
            // Account becomes null.
            Account = GetAccountFromEntity(_entity.Entity);
            if (Account != null)
            {
                // The account is loaded again by id to build the full email info. When there is no
                // account the info is set to null, so nothing from the old signee is left behind.
                MAccount account = DataServiceUtils.GetObjectFromId("account__v",
                                                                    Account.id) as MAccount;
                this._AccountEmailInfo = new AccountEmailInfo(account, loadFullAccount: true);
            }
            else
            {
                this._AccountEmailInfo = null;
            }

            // Person accounts are made sample receivers. For other accounts the entity's CanSample
            // and SampleReceiver keep their values.
            if (Account != null && Account.ispersonaccount__v)
            {
                _entity.CanSample = true;
                _entity.SampleReceiver = true;
            }

            InSwapSignee = false;
        }

        /// <summary>
        /// Builds the email info again only when there is none or it belongs to a different account
        /// id; for the same id the existing instance is kept.
        /// </summary>
        internal void UpdateAccountForEmail(string accountId) 
        {
            if (this._AccountEmailInfo == null || this._AccountEmailInfo.Account.id != accountId)
            {
                var accountObject = DataServiceUtils.GetObjectFromId("account__v", accountId) as MAccount;
                this._AccountEmailInfo = new AccountEmailInfo(accountObject, loadFullAccount: true);
            }
        }

        /// <summary>
        /// Returns an account entity as it is. For a medical event it loads the account only when
        /// both account__v and em_event__v are non-empty. Every other case returns null.
        /// </summary>
        private MAccount GetAccountFromEntity(SObject entityEntity)
        {
            if (entityEntity is MAccount account)
            {
                return account;
            }
            else if (entityEntity is MMedicalEvent medicalEvent)
            {
                if (!string.IsNullOrEmpty(medicalEvent.account__v) && !string.IsNullOrEmpty(medicalEvent.em_event__v))
                {
                    return DataServiceUtils.GetObjectFromId("account__v", medicalEvent.account__v) as MAccount;
                }
            }

            return null;
        }


        /// <summary>
        /// Only in child call mode: swaps the entity, refreshes attendees, then clears
        /// account_tactic__v on every discussion and call2__v on every objective of this view
        /// model.
        /// </summary>
        public void UpdateChildVMForSwapping(VMCallEntity entity)
        {
            if (IsChildCallMode)
            {
                SetEntityForSwapping(entity);

                UpdateAttendees();

                //Clear discussions and objectives in child VM
                foreach (var discussion in _callDiscussions)
                {
                    discussion.Discussion.account_tactic__v = string.Empty;
                }
                foreach (var objective in CallObjectives)
                {
                    objective.Objective.call2__v = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only in child call mode. Builds a new entity owned by ParentVM from this view model's
        /// current Account and Entity.ChildAccount, marks it attending, and initializes it against
        /// this Call. The parent then replaces the old entity among its receivers.
        /// </summary>
        public void UpdateParentVMForSwapping(VMCallEntity oldEntity)
        {
            if (IsChildCallMode)
            {
                VMCallEntity newEntity = new VMCallEntity(ParentVM, Account, Entity.ChildAccount);
                newEntity.Attending = true;
                newEntity.InitAttendeeCall(Call);

                ParentVM.UpdateReceiversForSwapping(oldEntity, newEntity);
            }
        }

        /// <summary>
        /// Copies the old view model's content into this one. Samples from all four sample
        /// collections are cloned and given new ids. Key messages and details are cloned, but
        /// SetNewId is not called on them.
        /// </summary>
        internal void PostInitForSwap(VMCallReport oldVM)
        {
            foreach (CallSample cs in oldVM.CallBRCSamples)
            {
                // Clone(null) followed by SetNewId makes the copy a record separate from the old
                // view model's sample.
                MCallSample sample = cs.Sample.Clone(null) as MCallSample;
                sample.SetNewId();
                CallBRCSamples.Add(CreateCallSample(sample, cs.Product));
            }
            foreach (CallSample cs in oldVM.CallSamples)
            {
                MCallSample sample = cs.Sample.Clone(null) as MCallSample;
                sample.SetNewId();
                CallSamples.Add(CreateCallSample(sample, cs.Product));
            }
            foreach (CallSample cs in oldVM.CallAltSamples)
            {
                MCallSample sample = cs.Sample.Clone(null) as MCallSample;
                sample.SetNewId();
                CallAltSamples.Add(CreateCallSample(sample, cs.Product));
            }
            foreach (CallSample cs in oldVM.CallHVPromotions)
            {
                MCallSample sample = cs.Sample.Clone(null) as MCallSample;
                sample.SetNewId();
                CallHVPromotions.Add(CreateCallSample(sample, cs.Product));
            }
            foreach (CallKeyMessage ckm in oldVM.CallCLMKeyMessages)
            {
                // The key message itself is shared; only the call key message record is cloned.
                CallCLMKeyMessages.Add(new CallKeyMessage(ckm.CallKey.Clone(null) as MCallKeyMessage, ckm.KeyMessage));
            }
            foreach (CallDetail detail in oldVM.CallDetails)
            {
                MCallDetail callDetail = detail.Detail.Clone(null) as MCallDetail;
                CallDetails.Add(new CallDetail(callDetail, detail.Product));
            }

            // The ship-to choice carries over only when the old view model had a real location,
            // neither null nor AccountNone; otherwise ship-to addresses are initialized again.
            if (oldVM.ShipToLocation != null && oldVM.ShipToLocation != MAccount.AccountNone)
            {
                //Update ShipToAddress and ShipTo
                this.ShipToAddress = oldVM.ShipToAddress;
                this.ShipToLocation = oldVM.ShipToLocation;
            }
            else
            {
                this.InitShipToAddresses();
            }

            // The supervising physician is copied from the old view model.
            this.SetSupervisorPhysicianForSwapSignee(oldVM.GetSupervisingPhysician());

            // The selected location carries over only for a non-child person call whose sample
            // view model needs TDDD validation, checked with false.
            if (oldVM.IsPersonCall() && !oldVM.IsChildCallMode && oldVM.Entity.SampleVM.RequireValidateTDDDSamples(false))
            {
                _selectedLocation = oldVM.CallLocation;
            }
        }
        
        /// <summary>
        /// False whenever Account is null, like the other call-type checks below.
        /// </summary>
        public bool IsPersonCall()
        {
            return Account != null && Account.ispersonaccount__v;
        }

        public bool IsPersonCallWithLocation
        {
            get
            {
                return this.IsPersonCall() && this.CallLocation != null;
            }
        }

        internal bool IsBussinessProfessionalCall()
        {
            return Account != null && Account.IsBussinesProfessional;
        }

        internal bool IsAccountCall()
        {
            return Account != null;
        }

        /// <summary>
        /// A call with an account that is not a person account; false with no account.
        /// </summary>
        public bool IsGroupCall()
        {
            return  Account != null && !Account.ispersonaccount__v;
        }

        internal bool IsEventCall()
        {
            // Needs a non-blank medical_event__v on the call and an entity of type Event.
            return Call != null && !string.IsNullOrWhiteSpace(Call.medical_event__v) && Entity != null && Entity.EntityType == eCallEntityType.Event;
        }

        /// <summary>
        /// Rebuilds AllowedProdutsOnCall from scratch. The field is split on ";;" with empty parts
        /// dropped, so "A;;B;;" gives {A, B}. The parent's set is refreshed first and then added
        /// in; with a parent holding {C} the result is {A, B, C}. An empty set is read by the
        /// callers as no restriction.
        /// </summary>
        protected void UpdateAllowedProducts()
        {
            AllowedProdutsOnCall.Clear();
            if (!string.IsNullOrWhiteSpace(_call?.allowed_products__v))
            {
                AllowedProdutsOnCall.UnionWith(_call.allowed_products__v.Split(
                    new string[] { ";;" },
                    StringSplitOptions.RemoveEmptyEntries));
            }

            if (ParentVM != null)
            {
                ParentVM.UpdateAllowedProducts();
                AllowedProdutsOnCall.UnionWith(ParentVM.AllowedProdutsOnCall);
            }

        }

        /// <summary>
        /// Loads the user's my-setup products, refreshes the allowed list, then sets IsAllowed, and
        /// for non-detail-group products IsRestricted, on each one. Each product is read from its
        /// product__vr reference as an MProduct.
        /// </summary>
        private void initMySetup()
        {
            _mySetupProducts = RepoCallReports.GetMySetupProductsForUser();

            UpdateAllowedProducts();

            ISet<string> filter = _entity.GetAccountMetricDetailGroupFilter();

            foreach (var prod in _mySetupProducts)
            {
                MProduct product = (prod.References["product__vr"] as MProduct);

                if (product.product_type__v == "detail_group__v")
                {
                    // Detail groups are checked by id against the entity's metric filter; a null
                    // filter allows all. IsRestricted is left unchanged for them.
                    prod.IsAllowed = filter == null || filter.Contains(product.id);
                }
                else
                {
                    var prodName = product.name__v;
                    // Other products are matched by name. With allowed set {A}, product B gets
                    // IsAllowed false and skips the territory check below.
                    prod.IsAllowed = (AllowedProdutsOnCall.Count == 0) || AllowedProdutsOnCall.Contains(prodName);

                    // check ALL attendee's allowed list and restircted list
                    // for parent Call, disallow-both or either
                    // for child call, disallow-both or either, with attendee & parentAttendee both.
                    // for standand call, with attendee only.
                    if (prod.IsAllowed)
                    {
                        // In a child call both the parent's entity and this entity must allow the
                        // product.
                        if (IsChildCallMode && ParentVM != null)
                        {
                            prod.IsAllowed = ParentVM.Entity.IsProductAllowedOnTSF(prodName) && Entity.IsProductAllowedOnTSF(prodName);
                        }
                        else
                        {
                            prod.IsAllowed = Entity.IsProductAllowedOnTSF(prodName);
                        }
                    }

                    // check ALL attendee's allowed list and restircted list
                    if (IsChildCallMode && ParentVM != null)
                    {
                        // Worked out whatever IsAllowed is: in a child call, a match on either the
                        // parent's or this entity's restricted list is enough.
                        prod.IsRestricted = ParentVM.Entity.RestrictedProducts.Contains(prodName) || Entity.RestrictedProducts.Contains(prodName);
                    }
                    else
                    {
                        prod.IsRestricted = Entity.RestrictedProducts.Contains(prodName);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the given product (product ID) is restricted.
        /// Checks the allowed product list on the Call Report, and per-entity
        /// restricted products (see VMCallEntity.IsProductRestricted).  Also
        /// checks attendee and location entities to the Call Report.
        /// </summary>
        internal bool IsProductRestricted(string prod, bool checkAttendees = true)
        {

            // Checks run in order and the first match decides. A product already among CallDetails
            // is never restricted, even when a later list would block it.
            if (string.IsNullOrEmpty(prod))
            {
                return false;
            }

            if (CallDetails.FirstOrDefault(x => x.Product.id == prod) != null)
            {
                return false;
            }

            if (AllowedProdutsOnCall.Count > 0 && !AllowedProdutsOnCall.Contains(prod))
            {
                return true;
            }

            if (Entity.IsProductRestricted(prod))
            {
                return true;
            }

            if (checkAttendees)
            {
                foreach (var attendee in _attendees)
                {
                    // Only attendees marked Attending are checked.
                    if (attendee.Attending && attendee.IsProductRestricted(prod))
                    {
                        return true;
                    }
                }
            }

            // The selected location's restrictions apply whether or not attendees are checked.
            if (_selectedLocation != null && _selectedLocation.IsProductRestricted(prod))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the call address list with AddressNone first. When schedule call location is
        /// on, an entity address is kept only if its controlling_address__v equals the id of one of
        /// the selected location's addresses. With no selected location, only AddressNone remains.
        /// </summary>
        private void initCallAddress()
        {
            _addresses.Clear();
            _addresses.Add(MAddress.AddressNone);
            foreach (MAddress addr in _entity.Addresses)
            {
                if (this.EnableMyScheduleCallLocation)
                {
                    if (_selectedLocation != null && _selectedLocation.Addresses.FirstOrDefault(x => x.id == addr.controlling_address__v) != null)
                    {
                        _addresses.Add(addr);
                    }
                }
                else
                {
                    _addresses.Add(addr);
                }
            }
        }

        /// <summary>
        /// Does nothing when parent_address__v is empty. A stored id that the repository cannot
        /// resolve gives AddressNone.
        /// </summary>
        private void initCallAddressForView()
        {
            if (!string.IsNullOrEmpty(_call.parent_address__v))
            {
                CallAddress = RepoAddress.GetCallAddress(_call.parent_address__v);
                if (CallAddress == null)
                {
                    CallAddress = MAddress.AddressNone;
                }
            }
        }

        /// <summary>
        /// Picks the first entity address with a license valid for sampling that also passes either
        /// check: one of the Samples_nsl or Samples_nslns flags is set, or its state matches
        /// _callAddress and its sample status is valid. For [X bad license, Y other state, Z same
        /// state and valid] the result is Z. With no match the result is AddressNone. _callAddress
        /// is read whenever both flags are false.
        /// </summary>
        private void initSampleAddress()
        {
            MAddress sampleAddress = MAddress.AddressNone;
            foreach (MAddress address in _entity.Addresses)
            {
                if (!address.IsLicenseValidToSample()) 
                {
                    continue;
                }
                if (this.Samples_nsl || this.Samples_nslns ||
                    (address.state_province__v == _callAddress.state_province__v && address.IsSampleStatusValid()))
                {
                    sampleAddress = address;
                    break;
                }

            }
            this.ReceiverSampleAddr = sampleAddress;
        }

        private void InitChildCallModeAddress()
        {
            // Takes the first entity address whose text matches the call address, or AddressNone,
            // then refreshes the CDS indicator.
            ChildCallModeAddress = _entity.Addresses.FirstOrDefault(x => _callAddress.SameText(x), MAddress.AddressNone);

            UpdateCdsIndicatorVisibility();
        }

        /// <summary>
        /// A child call takes the parent's address id and CallAddress and returns, so ParentVM must
        /// be set. Other calls change the address only in View or Edit state. In those states the
        /// setting default_call_address_none__v comes first, then an existing address id, then a
        /// default address.
        /// </summary>
        private void initParentAddress()
        {
            MAddress address = null;

            if (IsChildCallMode)
            {
                _call.parent_address__v = ParentVM.CallAddress.id;
                CallAddress = ParentVM.CallAddress;
                return;
            }

            if (VMState == eObjectState.View || VMState == eObjectState.Edit)
            {
                if (TortenexSettings.GetBooleanWithDefault("default_call_address_none__v", false))
                {
                    address = MAddress.AddressNone;
                }
                else if(!string.IsNullOrEmpty(_call.parent_address__v))
                {
                    // When the stored id is one of the entity's addresses, the call field is left
                    // as it is.
                    address = _entity.Addresses.FirstOrDefault(x => x.id == _call.parent_address__v);
                    if(address == null)
                    {
                        // An address not held by the entity is loaded from the repository and
                        // added to _addresses so it can be shown. If that lookup also fails,
                        // address stays null and the field is cleared below.
                        MAddress callAddress = RepoAddress.GetCallAddress(_call.parent_address__v);
                        if(callAddress != null)
                        {
                            this._addresses.Add(callAddress);
                            address = callAddress;
                        }
                    } 
                    else
                    {
                        return;
                    }
                }
                else if (this.EnableMyScheduleCallLocation)
                {
                    // With schedule call location on, the default comes from the controlled
                    // addresses instead of the entity's own default.
                    address = this.getControlledDefaultAddress();
                }
                else
                {
                    address = _entity.getDefaultAddress(null);
                }

                if (address != null)
                {
                    // The resolved address id, including AddressNone's, is written back to the
                    // call.
                    _call.parent_address__v = address.id;
                    return;
                }

                // No address could be resolved, so the call is left with an empty address id.
                _call.parent_address__v = string.Empty;
            }
        }
    }
}
