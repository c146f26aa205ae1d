/*
 * Checks the sample items on a call report before save, sign or submit, and adds any problems as
 * messages to the owner's error list. The constructor binds an instance either to the whole call
 * or to one attendee entity. It takes that owner's six sample collections and its error list by
 * reference, so every check reads live data and writes to the owner's list. Validate runs the
 * checks in a fixed order: sample cards, then receiver and signature rules, sample limits,
 * inventory and opt-in. After those come the per-sample and per-BRC license, CDS, DEA, TDDD and
 * credential checks. Address properties return entity values when an entity is bound and call
 * values otherwise; the small predicates near the end decide which checks apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View;
using SeltaVo.Utilities;
using SeltaVo.Services;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Works in one of two modes. With an entity it handles one attendee's tray; without one it
    /// handles the call-level tray. The mode stays fixed for the life of the instance.
    /// </summary>
    public class VMCallReportSamples
    {
        /// <summary>
        /// Resolved from the service locator once per instance. GetFieldDefn is called with true
        /// before the TDDD and CDS checks, and a null result means the field is treated as
        /// unavailable.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Always required, even in entity mode, because the command name, the sample settings
        /// flags and the call address come only from the call report.
        /// </summary>
        internal VMCallReport _callData;

        /// <summary>
        /// Holds the owner's error list itself rather than a copy. Every Add here is therefore
        /// visible to the call report or entity that built this instance.
        /// </summary>
        private IList<string> RecordErrors;
        /// <summary>
        /// Read once in the constructor with a default of false. ToValidateLicense uses it to
        /// decide whether Save or Submit with a paper card still needs a license check.
        /// </summary>
        private bool _enableSampleCardLicenseCheck;
        /// <summary>
        /// True only when the prevent_neg_sample__v setting equals 1; for any other value
        /// ValidateInventory returns true at once.
        /// </summary>
        private bool _isPreventNegSampleEnabled;
        /// <summary>
        /// Non-null means entity mode. SampleReceiver, the addresses, ship-to data and Call then
        /// come from this entity instead of the call report.
        /// </summary>
        private VMCallEntity _entity;
        /// <summary>
        /// These six collections are references to the owner's ObservableCollections, so items
        /// added or removed in the UI are seen by the next validation without any reload.
        /// </summary>
        private ObservableCollection<CallSample> _callSamples;
        private ObservableCollection<CallSample> _callAltSamples;
        private ObservableCollection<CallSample> _callBRCSamples;
        private ObservableCollection<CallSample> _callPromotions;
        private ObservableCollection<CallSample> _callHVPromotions;
        private ObservableCollection<CallSample> _callOtherSamples;

        /// <summary>
        /// This is the call level sample receiver for the group call, otherwise, it will return the specific account address
        /// </summary>
        public VMCallEntity SampleReceiver
        {
            // Returns the bound entity in entity mode, otherwise the call's receiver. It can be
            // null, which Validate reports as "no one sampled".
            get
            {
                if (_entity != null)
                {
                    return _entity;
                }
                return _callData.SampleReceiver;
            }
        }

        internal MAddress ReceiverSampleAddr
        {
            // In entity mode the entity's address is resolved through GetSampleReceiverAddress
            // with no ship-to address. It is therefore matched against the call address under the
            // hand-sample matching rule.
            get
            {
                if(_entity!=null)
                {
                    return GetSampleReceiverAddress(SampleReceiver);
                }
                return _callData.ReceiverSampleAddr;
            }
        }

        internal MAddress ShipToAddress
        {
            get
            {
                // BRC validation uses this address for license, CDS and TDDD checks, and for
                // credential restrictions.
                if (_entity != null)
                {
                    return _entity.ShipToAddress;
                }
                return _callData.ShipToAddress;
            }
        }

        internal bool HasShipToLocation
        {
            get
            {
                // Entity mode stores the location as a string id, so a non-empty string counts.
                // Call mode stores an account and requires it to differ from the AccountNone
                // sentinel.
                if (_entity != null)
                {
                    return !string.IsNullOrEmpty(_entity.ShipToLocation);
                }
                return _callData.ShipToLocation != null && _callData.ShipToLocation != MAccount.AccountNone;
            } 
        }

        private string ShipToLocationName
        {
            // Used only as the name shown in TDDD category errors for BRCs. It returns an empty
            // string when no location is set or the entity's location account cannot be loaded.
            get
            {
                if (_entity != null)
                {
                    var account = _entity.GetShipToLocation();
                    if (account != null)
                    {
                        return account.formatted_name__v;
                    }
                }
                else if (_callData.ShipToLocation != null && _callData.ShipToLocation != MAccount.AccountNone)
                {
                    return _callData.ShipToLocation.DisplayName;
                }
                return string.Empty;
            }
        }

        private string CallLocationName
        {
            get
            {
                // Picks the name for TDDD sample errors. A child call uses the parent account
                // name, a non-group call uses the call location's display name, and a group call
                // uses the call's own account name. It stays empty for a child call with no parent
                // account.
                string locationName = string.Empty;
                if (_callData.IsChildCallMode)
                {
                    if (_callData.ParentVM != null && _callData.ParentVM.Account != null)
                    {
                        locationName = _callData.ParentVM.Account.formatted_name__v;
                    }
                }
                else if (!_callData.IsGroupCall())
                {
                    locationName = _callData.CallLocation.EntityDisplayName;
                }
                else
                {
                    locationName = _callData.Account.formatted_name__v;
                }
                return locationName;
            }
        }

        internal bool HasCallLocation
        {
            get
            {
                // Group calls and child calls always count as having a location. Any other call
                // needs a location entity with a non-empty id.
                if (_callData == null)
                {
                    return false;
                }
                if (_callData.IsGroupCall() || _callData.IsChildCallMode)
                {
                    return true;
                }
                return _callData.CallLocation != null && _callData.CallLocation.Entity != null && !string.IsNullOrEmpty(_callData.CallLocation.Entity.id);
            }
        }

        /// <summary>
        /// A cached value, set in the constructor and again only when UpdateIsSampleQuantityLocked
        /// runs. ValidateInventory reads it to skip already-locked signable samples, and sibling
        /// tabs read it to count quantities earmarked elsewhere.
        /// </summary>
        internal bool IsSampleQuantityLocked { get; private set; } = false;

        internal MAddress SupervisingSampleAddr
        {
            get
            {
                // Looks up the authorization record named by supervising_physician__v. If it
                // carries a supervising_account__vr reference, that account is wrapped in a new
                // VMCallEntity on every read and its hand-sample address is resolved. Otherwise
                // the result is AddressNone.
                if (!String.IsNullOrWhiteSpace(Call.supervising_physician__v))
                {
                    MAccountAuthorization physician = MAccountAuthorization.GetAccountAuthorizationById(Call.supervising_physician__v);
                    if (physician.References.ContainsKey("supervising_account__vr"))
                    {

                        return GetSPSampleReceiverAddress(new VMCallEntity(_callData, physician.References["supervising_account__vr"] as MAccount, null));
                    }
                }
                return MAddress.AddressNone;
            }
        }

        internal MAddress SupervisingBRCSampleAddr
        {
            get
            {
                // Works like SupervisingSampleAddr, but the supervising account's address is
                // chosen against the current ship-to address through the BRC rules.
                if (!String.IsNullOrWhiteSpace(Call.supervising_physician__v))
                {
                    MAccountAuthorization physician = MAccountAuthorization.GetAccountAuthorizationById(Call.supervising_physician__v);
                    if (physician.References.ContainsKey("supervising_account__vr"))
                    {
                        return GetSupervisingBRCAddress(new VMCallEntity(_callData, physician.References["supervising_account__vr"] as MAccount, null), ShipToAddress);
                    }
                }
                return MAddress.AddressNone;
            }
        }

        /// <summary>
        /// Returns the receiver's address to sample to, matched against the call address or the ship to address
        /// </summary>
        internal MAddress GetSampleReceiverAddress(VMCallEntity sampleReceiver, MAddress shipToAddress = null)
        {
            // With no receiver the result is the AddressNone sentinel, not null.
            if (sampleReceiver == null)
            {
                return MAddress.AddressNone;
            }
            // The optional ship-to argument selects both the address to match and the rule.
            // Without it the match is against the call address and NeedsAddressMatchOnSample
            // decides. With it the match is against the ship-to and NeedsAddressMatchOnBRCSample
            // decides.
            MAddress matchAddress = shipToAddress ?? _callData.CallAddress;
            bool needsAddressMatch = shipToAddress == null ? NeedsAddressMatchOnSample() : NeedsAddressMatchOnBRCSample(matchAddress);
            return sampleReceiver.GetReceiverSampleAddr(matchAddress, needsAddressMatch);
        }

        /// <summary>
        /// Returns the Supervising Physician's address to validate samples against
        /// </summary>
        internal MAddress GetSPSampleReceiverAddress(VMCallEntity sampleReceiver)
        {
            MAddress address = null;
            // Controlled hand samples on a call without the nsl and nslns flags need the
            // supervisor address to have the same text as the call address.
            if (HasControlledCallSample() && !_callData.Samples_nsl && !_callData.Samples_nslns)
            {
                address = sampleReceiver.Addresses.FirstOrDefault(x => _callData.CallAddress.SameText(x));
            }
            else
            {
                // In every other case the first address with a license valid to sample in the call
                // address's state wins. For example, with the call in state X and licensed
                // addresses in Y then X, the X address is returned.
                foreach (MAddress candidate in sampleReceiver.Addresses)
                {
                    if (candidate.IsLicenseValidToSample() && candidate.state_province__v == _callData.CallAddress.state_province__v)
                    {
                        address = candidate;
                        break;
                    }
                }
            }
            // A null result becomes AddressNone so that callers get the same sentinel that the
            // other address helpers return.
            if (address == null)
            {
                address = MAddress.AddressNone;
            }
            return address;
        }

        /// <summary>
        /// Returns the Supervising Physician's address to validate BRCs against
        /// </summary>
        internal MAddress GetSupervisingBRCAddress(VMCallEntity supervisingPhysician, MAddress shipToAddress)
        {
            MAddress address = null;
            // Same rule as the hand-sample version, but matched against the ship-to address
            // because BRCs are delivered there.
            if (HasControlledCallBRCSample() && !_callData.Samples_nsl && !_callData.Samples_nslns)
            {
                address = supervisingPhysician.Addresses.FirstOrDefault(x => shipToAddress.SameText(x));
            }
            else
            {
                foreach (MAddress candidate in supervisingPhysician.Addresses)
                {
                    if (candidate.IsLicenseValidToSample())
                    {
                        // In the licensed-address loop, the nsl or nslns flag removes the state
                        // match, so the first licensed address in any state is taken.
                        if (_callData.Samples_nsl || _callData.Samples_nslns || candidate.state_province__v == shipToAddress.state_province__v)
                        {
                            address = candidate;
                            break;
                        }
                    }
                }
            }
            if (address == null)
            {
                address = MAddress.AddressNone;
            }
            return address;
        }

        internal MCall Call
        {
            get
            {
                // Supplies the signature, card, call date and supervising physician fields. In
                // entity mode these come from the attendee's own call record.
                if (_entity != null)
                {
                    return _entity.AttendeeCall.Call;
                }
                return _callData.Call;
            }
        }

        /// <summary>
        /// Leaves _callData and every collection null. The members of this class read them, so the
        /// constructor that takes call data must be the one used before validating.
        /// </summary>
        public VMCallReportSamples()
        {
        }

        public VMCallReportSamples(VMCallReport callData, VMCallEntity entity = null)
        {
            // Stored in both modes because the settings flags and the command name live only on
            // the call report.
            this._callData = callData;
            if (entity != null)
            {
                // Entity mode takes the attendee's error list and trays, so its errors stay
                // separate from the call-level list.
                this.RecordErrors = entity.Errors;
                this._callSamples = entity.CallSamples;
                this._callAltSamples = entity.CallAltSamples;
                this._callBRCSamples = entity.CallBRCSamples;
                this._callHVPromotions = entity.CallHVPromotions;
                this._callPromotions = entity.CallPromotions;
                this._callOtherSamples = entity.CallOtherSamples;
                this._entity = entity;
            }
            else
            {
                this.RecordErrors = callData.RecordErrors;
                this._callSamples = callData.CallSamples;
                this._callAltSamples = callData.CallAltSamples;
                this._callBRCSamples = callData.CallBRCSamples;
                this._callHVPromotions = callData.CallHVPromotions;
                this._callPromotions = callData.CallPromotions;
                this._callOtherSamples = callData.CallOtherSamples;
            }            
            // Falls back to false when the setting is absent.
            this._enableSampleCardLicenseCheck = SeltaVo.Settings.TortenexSettings.GetBooleanWithDefault("enable_sample_card_license_check__v", SeltaVo.Settings.MessageCatalogConstants.ENABLE_SAMPLE_CARD_LICENSE_CHECK, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CALLREPORT, false, "tortenex_settings__v");
            // The default is 0, so the check stays off unless the setting is explicitly 1.
            this._isPreventNegSampleEnabled = 1 == SettingsManager.Instance.GetIntegerWithDefault("prevent_neg_sample__v", null, null, 0);
            // Runs last because IsSampleUiLocked reads the collections and Call, which must
            // already be assigned above.
            UpdateIsSampleQuantityLocked();
        }

        /// <summary>
        /// Validate each sample in the sample tray before call can be submited
        /// </summary>
        public void Validate(bool isSwap)
        {
            //SampleCard
            validateSampleCard();

            //Sample and BRC
            if (IsSampleCall())
            {
                // An HV-promotion-only call has no call-level receiver to rely on, so the first HV
                // promotion must name its account. The missing-field message is added only once.
                if (IsHVPromoSampleOnlyCall())
                {
                    if (string.IsNullOrEmpty(this._callHVPromotions[0].Sample.account__v))
                    {
                        string recipientSample = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RECIPIENT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Recipient");
                        string requiredMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Required fields missing: {0}", recipientSample);
                        if (!RecordErrors.Contains(requiredMsg))
                        {
                            RecordErrors.Add(requiredMsg);
                        }
                    }
                }
                else if (SampleReceiver == null)
                {
                    RecordErrors.Add(SeltaVo.Localization.CallReportMessageManager.GetNoOneSampledMessage());
                }
                // True when any hand sample or BRC is a controlled substance. Alt samples are not
                // considered here.
                var flag = HasControlledCallBRCSample() || HasControlledCallSample();
                // An nslns call is normally exempt from the signature rule. It becomes subject to
                // it again only when sample opt-in consent is active and a controlled item is
                // present.
                var notapplicablect = this._callData.Samples_nslns && this._callData.IsSampleOptInConsentActive && flag;
                // For example, an nslns call with a controlled BRC and active consent is checked,
                // while the same call with only non-controlled items is not.
                if (!this._callData.Samples_nslns || notapplicablect)
                {
                    // The signature rule applies only on Submit, or on Save when samples-on-save
                    // is enabled.
                    if (_callData.CommandName == KnownCommand.Submit || (_callData.EnableSamplesOnSave && _callData.CommandName == KnownCommand.Save))
                    {
                        // Calls flagged npdma skip the signature and card requirement entirely.
                        if (!this._callData.Samples_npdma)
                        {
                            string signatureRequired = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGNATURE_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET, "A signature or a sample card number is required to submit a call with a sample");
                            string signatureRequiredmsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGNATURE_REQUIRED, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Signature is required to submit");
                            // Hand samples, alt samples and HV promotions need either a signature
                            // date or a sample_card__v. BRCs need a signature or a
                            // sample_send_card__v instead.
                            if (_callSamples.Count > 0 || _callAltSamples.Count > 0 || _callHVPromotions.Count > 0)
                            {
                                if (this.Call.signature_date__v == null && string.IsNullOrEmpty(this.Call.sample_card__v))
                                {
                                    // Non-nslns calls get the specific card-or-signature message;
                                    // nslns calls get the generic "Signature is required" text.
                                    if (!_callData.Samples_nslns)
                                    {
                                        RecordErrors.Add(signatureRequired);
                                    }
                                    else
                                    {
                                        RecordErrors.Add(signatureRequiredmsg);
                                    }
                                }
                            }
                            if (_callBRCSamples.Count > 0)
                            {
                                if (this.Call.signature_date__v == null && string.IsNullOrEmpty(this.Call.sample_send_card__v))
                                {
                                    if (!_callData.Samples_nslns) { RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SIGNATURE_REQUIRED_BRC, MessageCatalogConstants.MSG_CAT_TABLET, "A signature is required to submit a call with a BRC sample.")); }
                                    else { 
                                        // The generic nslns message is added at most once, even
                                        // when both the hand-sample and BRC conditions fail.
                                        if(!RecordErrors.Contains(signatureRequiredmsg))
                                        RecordErrors.Add(signatureRequiredmsg);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // These checks run even when the tray is empty; each of them returns early on its own
            // when there is nothing to check.
            ValidateSampleLimit(isSwap);
            ValidateInventory();

            // check for sample opt in if it is activated
            validateSampleOptInStatus();

            // Hand samples are validated before BRCs, so their errors come first in the list.
            validateSample();
            validateBRC();
        }

        public void CleanRecordErrorReference()
        {
            // Detaches this instance from the owner's list. Errors added after this call no longer
            // reach the owner.
            this.RecordErrors = new List<string>();
        }

        private void validateSampleCard()
        {
            // A paper card without matching items is rejected only when items are being committed:
            // on Submit, or on Save with samples-on-save.
            if (_callData.CommandName == KnownCommand.Submit || (_callData.CommandName == KnownCommand.Save && _callData.EnableSamplesOnSave))
            {
                // A sample_card__v with no hand samples, alt samples or HV promotions is an error,
                // as is a sample_send_card__v with no BRCs.
                if (_callSamples.Count == 0 && _callAltSamples.Count == 0 && _callHVPromotions.Count == 0 && !string.IsNullOrEmpty(Call.sample_card__v))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SAMPLE_CARD_NO_SAMPLES, MessageCatalogConstants.MSG_CAT_CALLREPORT, "A Sample must be added to the Call Report in order to Submit a Paper Sample Call."));
                }
                if (_callBRCSamples.Count == 0 && !string.IsNullOrEmpty(Call.sample_send_card__v))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLE_SEND_CARD_NO_BRCS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "A BRC must be added to the Call Report in order to Submit a Paper Sample Call."));
                }
            }
        }

        private bool ToValidateSamplesForMidLevel()
        {
            // HV promotions do not count here. Submit and Sign always need the mid-level check.
            if (_callBRCSamples.Count > 0 || _callSamples.Count > 0 || _callAltSamples.Count > 0)
            {
                if (_callData.CommandName == KnownCommand.Submit || _callData.CommandName == KnownCommand.Sign)
                {
                    return true;
                }
                else if (_callData.EnableSamplesOnSave)
                {
                    if (Call.signature_date__v != null || !string.IsNullOrEmpty(Call.sample_card__v) || !string.IsNullOrEmpty(Call.sample_send_card__v))
                    {
                        return true;
                    }
                }
                else if (_callData.EnableSamplesOnSignSave)
                {
                    if (Call.signature_date__v != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if a sample has been entered when on the accountability map.  
        /// If there are no samples, Supvervising Physician must not be required in the validation.
        /// </summary>
        /// <return> 
        /// null if the supervsing physician is not required, otherwise error message string
        /// </return>
        internal string ValidateSupervisingRequired(bool isSwapping)
        {
            // Returns the message instead of adding it to RecordErrors, so the caller decides
            // where it goes. A null result means there is nothing to report.
            if (!ToValidateSamplesForMidLevel())
            {
                return null;
            }

            if (_callData.EnableSupvisingPhysician)
            {
                var state = _callData.CallAddress.state_province__v;
                var label = _callData.CallAddress.StateProvinceLabel;
                // Needs the supervising physician feature, a receiver entity and a non-empty call
                // address state before anything is checked.
                if (SampleReceiver != null && SampleReceiver.Entity != null && !string.IsNullOrEmpty(state))
                {
                    MAccount account = SampleReceiver.Entity as MAccount;

                    // VMCallUtils decides per state and receiver credential whether a supervising
                    // physician is required, and the error is raised only when none is set.
                    if ((VMCallUtils.IsCollaborativeRequired(state, account.credentials__v) && (string.IsNullOrEmpty(Call.supervising_physician__v))))
                    {
                        MAccount tempAccount = SampleReceiver.Entity as MAccount;
                        // Outside a swap the message names the credential and the state label;
                        // during a swap it names the account instead.
                        if (!isSwapping)
                            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SUPERVISING_ACCOUNT_REQUIRED, MessageCatalogConstants.MSG_CAT_CALLREPORT, "A Supervising Physician is required for {0} in {1}", tempAccount?.AccountCredentialsLabel, label);
                        else
                        {
                            return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SWAP_SUPERVISING_ACCOUNT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} cannot sign under the selected supervising Physician", tempAccount.name__v);
                        }
                    }
                }
            }
            return null;
        }
        internal void validateBRC()
        {
            // With no BRCs there is nothing to check.
            if (_callBRCSamples.Count == 0) { return; }

            // A Sign on an nslns call skips BRC validation completely.
            if (_callData.CommandName == KnownCommand.Sign && _callData.Samples_nslns) { return; };

            // On Save, BRCs are validated only when ValidateSampleOnSave says the items are being
            // committed.
            if (_callData.CommandName == KnownCommand.Save && !ValidateSampleOnSave())
            {
                return;
            }

            // npdma calls get only the credential restriction check, and only on Submit or on Save
            // with samples-on-save.
            if (this._callData.Samples_npdma)
            {
                if (_callData.CommandName == KnownCommand.Submit || (_callData.CommandName == KnownCommand.Save && _callData.EnableSamplesOnSave))
                {
                    ValidateCredBRCs();
                }
                return;
            }
                
            // nsl and nslns calls skip the CDS, DEA and TDDD checks. They keep the credential
            // check, the ship-to license check and, when a supervisor is set, the supervisor's
            // license.
            if (_callData.Samples_nsl || _callData.Samples_nslns)
            {
                if (_callData.CommandName == KnownCommand.Submit || (_callData.CommandName == KnownCommand.Save && _callData.EnableSamplesOnSave))
                {
                    ValidateCredBRCs();
                }
                validateShipToLicense();
                if (ToValidateSPLicense())
                {
                    ValidateSPLicense(SupervisingBRCSampleAddr);
                }
                return;
            }

            // When a ship-to location exists, the receiver's address matched to the ship-to is
            // checked; otherwise the ship-to address itself is checked.
            MAddress addrToValidateCDS = HasShipToLocation ? GetSampleReceiverAddress(SampleReceiver, ShipToAddress) : ShipToAddress;
            // The CDS state settings are read for the ship-to state, not the call address state.
            ValidateCds(addrToValidateCDS, _callBRCSamples, ShipToAddress.state_province__v);
            // DEA checks run only when at least one BRC is a controlled substance; the false
            // argument selects the BRC collection and the BRC state rules.
            if (HasControlledCallBRCSample())
            {
                validateDEAaddress(addrToValidateCDS, false);
                if (ToValidateSPLicense())
                {
                    validateSPDEAaddress(SupervisingBRCSampleAddr, false);
                }
            }
            // A license check is needed only when a non-controlled BRC is present and the command
            // and card rules in ToValidateLicense allow it.
            if (IsNonCtrlBRCselected() && ToValidateLicense(false))
            {
                validateShipToLicense();
                if (ToValidateSPLicense())
                {
                    ValidateSPLicense(SupervisingBRCSampleAddr);
                }
            }

            // On Save, TDDD and credential checks run only once a signature or card commits the
            // items; on Submit and Sign they always run.
            if (_callData.CommandName == KnownCommand.Save && !ValidateTDDDSampleOnSave())
            {
                return;
            }
            TDDDValidateBRCs();
            ValidateCredBRCs();
        }

        #region TDDD Validations

        /// <summary>
        /// Checks that the ship-to location is authorized for the BRC product categories, using the
        /// TDDD status, expiration date and category rules.
        /// </summary>
        private void TDDDValidateBRCs()
        {
            // Set Category02 as default only when FLS is false
            if (!VMCallUtils.HasFLSToStateDistCategoryOnProduct)
            {
                SetProductCategoryInMemory(_callBRCSamples);
            }
            if (RequireValidateTDDDBRCs())
            {
                //check FLS of field
                var shipTOLocField = _metadataProvider.GetFieldDefn("call2__v", "ship_to_location__v", true);
                // A missing ship-to location, or a ship_to_location__v field that is not
                // available, is reported as a missing required field instead of being validated.
                if (!HasShipToLocation || shipTOLocField == null)
                {
                    string shipToLocation = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SHIP_TO_LOCATION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Ship to Location");
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Required fields missing: {0}", shipToLocation));
                }
                else
                {
                    // The exemption flag decides whether no products, only empty and "03"
                    // products, or all products are matched against the address category.
                    TDDDValidationEnum validateCategory = ToValidateTDDDSamples(ShipToAddress, _callBRCSamples);
                    if (validateCategory != TDDDValidationEnum.NoValidation)
                    {
                        ValidateTDDDSamples(ShipToAddress, _callBRCSamples, validateCategory, ShipToLocationName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the given address should not be offered as a ship-to. That is the case
        /// when it needs TDDD checks and either no location is known or its TDDD status is not
        /// valid__v. The candidate sample is added to a copy, so the tray itself is not changed.
        /// </summary>
        public bool SkipShipToAddress(MAddress addr, CallSample sample = null, bool hasLocation = false)
        {
            // Only Group Call works here
            if (RequireValidateTDDDBRCs(addr, sample))
            {
                //check FLS of field
                var shipTOLocField = _metadataProvider.GetFieldDefn("call2__v", "ship_to_location__v", true);
                // The hasLocation argument lets a caller count a location that is chosen but not
                // yet stored on the call.
                if ((!HasShipToLocation && !hasLocation) || shipTOLocField == null)
                {
                    return true;
                }
                else
                {
                    List<CallSample> _allSamples = _callBRCSamples.ToList();
                    if (sample != null)
                    {
                        _allSamples.Add(sample);
                    }
                    TDDDValidationEnum validateCategory = ToValidateTDDDSamples(addr, _allSamples);
                    if (validateCategory != TDDDValidationEnum.NoValidation)
                    {
                        // IsValidTDDDSamplesAddr looks only at the address's TDDD status, so this
                        // returns true exactly when that status is not valid__v.
                        return !IsValidTDDDSamplesAddr(addr, _allSamples, validateCategory, ShipToLocationName);
                    }
                }
            }

            return false;
        }

        public bool RequireValidateTDDDBRCs(MAddress AddressOverride = null, CallSample extraSample = null)
        {
            // Defaults to the current ship-to address, so callers can test another candidate
            // address without changing state.
            MAddress addressToValidate = AddressOverride ?? ShipToAddress;
            // nsl, nslns and npdma calls never get TDDD checks.
            if (this._callData.Samples_nsl || this._callData.Samples_nslns || _callData.Samples_npdma)
            {
                return false;
            }
            // An extra sample makes the check apply even before any BRC is in the tray.
            if (extraSample == null && !HasCallBRCSample())
            {
                return false;
            }
            else
            {     
                // TDDD State Distributor should check from ContextParameter FLS to Field
                if (!VMCallUtils.HasFLSToStateDistributorRequired)
                {
                    return false;
                }
                if (!IsAddressStateNeedValidation(addressToValidate))
                {
                    return false;
                }

                // A list copy, so the extra sample is considered without touching the BRC
                // collection.
                List<CallSample> _allSamples = _callBRCSamples.ToList();
                if (extraSample != null)
                {
                    _allSamples.Add(extraSample);
                }

                // Without the sbl setting, an exempt address whose products include no empty or
                // "03" category needs no TDDD check.
                if (!this._callData.Samples_sbl)
                {
                    if (AddressExemptWithoutCategoryThreeOrEmpty(addressToValidate, _allSamples))
                    {
                        return false;
                    }
                }
                // With sbl and no ship-to location set, the same exemption applies. With sbl and a
                // location set, the exemption is not checked, so the result is true. For example,
                // an exempt address with only "02" products returns false without a location and
                // true with one.
                if ((this._callData.Samples_sbl) && (this._callData.ShipToLocation == MAccount.AccountNone)) //check if ShipToLocation is not set
                {
                    if (AddressExemptWithoutCategoryThreeOrEmpty(addressToValidate, _allSamples))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        // if the address is state_distributor_license_exempt__v true and sample category 3 or null with CDS application
        private bool AddressExemptWithoutCategoryThreeOrEmpty(MAddress address, IList<CallSample> samples)
        {
            // True only for a real address (not null and not AddressNone) that is flagged exempt
            // and carries no empty or "03" product.
            return
                    address != null && address != MAddress.AddressNone
                    && address.state_distributor_license_exempt__v
                    && !ContainsCategoryThreeOrEmptyProduct(samples);
        }

        private bool ContainsCategoryThreeOrEmptyProduct(IList<CallSample> samples)
        {
            foreach (CallSample sample in samples)
            {
                // The category is trimmed before the comparison, and a null or empty category
                // counts the same as "03", so either one cancels the exemption.
                if (string.IsNullOrEmpty(sample.Product.Product.state_distributor_category__v) ||
                    sample.Product.Product.state_distributor_category__v.Trim() == "03")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// a state needs validation if below 2 settings are both true
        /// 1. tdddrequired__c is true in field setting
        /// 2. is_state_control_dist_allowed__v is true in distributor authorization
        /// </summary>
        private bool IsAddressStateNeedValidation(MAddress address)
        {
            // An address without an id or a state is never validated.
            bool isStateNeedCheck = false;
            if (
                address != null && address != MAddress.AddressNone &&
                !string.IsNullOrEmpty(address.id) &&
                !string.IsNullOrEmpty(address.state_province__v))
            {
                // The per-state setting comes from VMCallUtils, keyed by the address's state code.
                isStateNeedCheck = VMCallUtils.GetStateDistributorRequiredSetting(address.state_province__v);
            }
            return isStateNeedCheck;
        }

        public TDDDValidationEnum ToValidateTDDDSamples(MAddress address, IList<CallSample> samples)
        {
            // There are three outcomes. An exempt address with no empty or "03" product needs no
            // validation. An exempt address with such a product is checked for those products
            // only. A non-exempt address is checked for all products. The address must not be
            // null, because the exemption flag is read directly after the first test.
            if (AddressExemptWithoutCategoryThreeOrEmpty(address, samples))
            {
                return TDDDValidationEnum.NoValidation;
            }
            return (address.state_distributor_license_exempt__v) ? TDDDValidationEnum.ValidateCategoryThreeOrEmpty : TDDDValidationEnum.ValidateAllProducts;
        }

        /// <summary>
        /// skipSampleCount lets a caller ask whether TDDD will apply before any hand sample is in
        /// the tray. It also turns off the person-call exemption shortcut.
        /// </summary>
        public bool RequireValidateTDDDSamples(bool skipSampleCount = false)
        {
            if (this._callData.Samples_nsl || this._callData.Samples_nslns || _callData.Samples_npdma)
            {
                return false;
            }
            if (!skipSampleCount && !HasCallSample())
            {
                return false;
            }
            else
            {
                // TDDD State Distributor should check from ContextParameter FLS to Field
                if (!VMCallUtils.HasFLSToStateDistributorRequired)
                {
                    return false;
                }
                // Hand samples are checked against the call address state, unlike BRCs, which use
                // the ship-to.
                if (!IsAddressStateNeedValidation(_callData.CallAddress))
                {
                    return false;
                }
                // The exemption shortcut applies only to person calls; other call types always
                // proceed to validation once the state needs it.
                if (!skipSampleCount && _callData.IsPersonCall() && AddressExemptWithoutCategoryThreeOrEmpty(_callData.CallAddress, _callSamples))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        private void validateShipToLicense()
        {
            // With a ship-to location, the receiver's address that matches the ship-to is
            // license-checked; otherwise the ship-to address itself is checked. The state label
            // always comes from the ship-to.
            if (HasShipToLocation)
            {
                var samplereceiveraddr = GetSampleReceiverAddress(SampleReceiver, ShipToAddress);
                ValidateLicense(samplereceiveraddr, ShipToAddress.StateProvinceLabel);
            }
            else
            {
                ValidateLicense(ShipToAddress, ShipToAddress.StateProvinceLabel);
            }
        }

        /// <summary>
        /// sample set to true checks hand samples against the hand-sample state rule; false checks
        /// BRCs.
        /// </summary>
        private void validateDEAaddress(MAddress addr, bool sample)
        {
            if (_callData.CommandName == KnownCommand.Save || _callData.CommandName == KnownCommand.Submit)
            {
                // On Save or Submit, DEA checks stop once a signature is requested or captured,
                // because the items are then already committed.
                if (this.Call.signature_request_uuid__v.IsSomething(true) || this.Call.signature_date__v != null)
                {
                    return;
                }
            }

            // A missing address, or one with an empty id, ends the check after one not-DEA error,
            // since the later checks read address fields.
            if (addr == null || addr.id == string.Empty)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADDRESS_NOT_DEA, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The selected address is not a valid DEA address."));
                return;
            }
            if (!addr.dea_address__v)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADDRESS_NOT_DEA, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The selected address is not a valid DEA address."));
                return;
            }
            // The state controlled-substance setting can forbid everything (no_sample__v), forbid
            // BRCs (hand_sample_only__v with sample false), or forbid hand samples
            // (brc_sample_only__v with sample true).
            string stateMaterialSetting = VMCallUtils.GetStateControlledSubstanceSetting(addr.state_province__v);
            if ("no_sample__v" == stateMaterialSetting || ("hand_sample_only__v" == stateMaterialSetting && !sample) || ("brc_sample_only__v" == stateMaterialSetting && sample))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_NO_CS_IN_STATE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "You cannot drop/deliver controlled substances in the state of {0}.", addr.StateProvinceLabel));
            }
            MAccount account = SampleReceiver.Entity as MAccount;
            // Requires last_name_cda__v on the receiver's account and a valid DEA number on the
            // address; both failures give the same message.
            if (string.IsNullOrEmpty(account.last_name_cda__v) || !addr.IsValidDEA)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DEA_NOT_VALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The DEA # for this address is not a valid DEA #."));
            }
            if (addr.IsDEAExpired())
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DEA_EXPIRED, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The DEA # for this address has expired."));
            }
            if (!"valid__v".Equals(addr.dea_status__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DEA_STATUS_INVALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The DEA # for this address is no longer valid."));
            }

            // The address's DEA schedules are split on commas. Only the distinct schedules of
            // controlled products in the selected collection are gathered; alt samples are not
            // included.
            var schedules = addr.dea_schedule__v.Split(',');
            var reps = new List<string>();
            foreach (var s in sample ? _callSamples : _callBRCSamples)
            {
                if (s.Product.Product.controlled_substance__v && !string.IsNullOrWhiteSpace(s.Product.Product.schedule__v) && !reps.Contains(s.Product.Product.schedule__v)) { reps.Add(s.Product.Product.schedule__v); }
            }


            // One error is added for each product schedule that the address does not list.
            foreach (var s in reps)
            {
                if (!schedules.Contains(s))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADDRESS_SCHEDULE_INVALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "You cannot drop/deliver a controlled substance from Schedule {0} to this address.", s));
                }
            }

            //Check if the credential can receive To-Sample schedule based on the AC Setting.
            if (reps.Count > 0)
            {
                if (!string.IsNullOrEmpty(addr.state_province__v))
                {
                    // The allowed schedules come from the state and credential setting. With no
                    // setting the allowed list is empty, so every gathered schedule is reported.
                    SObject acSettings = VMCallUtils.GetScheduleSetting(addr.state_province__v, account.credentials__v);

                    //remove all whitespace and store data in list
                    var allowedSchdsStr = acSettings == null ? string.Empty : acSettings.GetValue("allowed_schedules__v") as string ?? string.Empty;
                    // Each entry is trimmed, so a setting of "X, Y" allows both "X" and "Y".
                    var allowedSchedules = allowedSchdsStr.Split(',').Select(x => x.Trim());

                    foreach (var s in reps)
                    {
                        if (!allowedSchedules.Contains(s))
                        {
                            RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CREDENTIAL_SCHEDULE_INVALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "You cannot drop/deliver a controlled substance from Schedule {0} for credential {1} in the state of {2}.", s, account.AccountCredentialsLabel, addr.StateProvinceLabel));
                        }
                    }
                }
            }

            // With dual license checking on, a controlled item also needs a state license. Hand
            // samples check the receiver's address against the call state, and BRCs go through the
            // ship-to license check.
            if (_callData.DualLicenseCheck && ToValidateLicense(sample))
            {
                if (sample)
                {
                    ValidateLicense(ReceiverSampleAddr, _callData.CallAddress.StateProvinceLabel);
                }
                else
                {
                    validateShipToLicense();
                }
            }
        }

        /// <summary>
        /// Uses a single supervising-physician message for every failure, and unlike
        /// validateDEAaddress it has no early return for a signed call.
        /// </summary>
        private void validateSPDEAaddress(MAddress addr, bool sample)
        {
            if (addr == null || addr.id == string.Empty)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SUPERVISING_INVALID_DEA_LICENSE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Supervising Physician selected does not have a valid DEA license."));
                return;
            }
            if (!addr.dea_address__v)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SUPERVISING_INVALID_DEA_LICENSE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Supervising Physician selected does not have a valid DEA license."));
                return;
            }
            MAccount account = SampleReceiver.Entity as MAccount;
            // Account data comes from SampleReceiver, while the address fields come from the
            // supervisor's address passed in.
            if (string.IsNullOrEmpty(account.last_name_cda__v) || !addr.IsValidDEA || addr.IsDEAExpired() || !"valid__v".Equals(addr.dea_status__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SUPERVISING_INVALID_DEA_LICENSE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Supervising Physician selected does not have a valid DEA license."));
            }

            var schedules = addr.dea_schedule__v.Split(',');
            var reps = new List<string>();
            foreach (var s in sample ? _callSamples : _callBRCSamples)
            {
                if (s.Product.Product.controlled_substance__v && !string.IsNullOrWhiteSpace(s.Product.Product.schedule__v) && !reps.Contains(s.Product.Product.schedule__v)) { reps.Add(s.Product.Product.schedule__v); }
            }


            // The same message can be added once for each unlisted schedule.
            foreach (var s in reps)
            {
                if (!schedules.Contains(s))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SUPERVISING_INVALID_DEA_LICENSE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Supervising Physician selected does not have a valid DEA license."));
                }
            }
            if (_callData.DualLicenseCheck && ToValidateLicense(sample))
            {
                ValidateSPLicense(addr);
            }
        }

        private bool ToValidateLicense(bool sample)
        {
            // Save and Submit need a license check only when the matching paper card is present
            // and the sample card license setting is on. Sign always needs one, and every other
            // command needs none.
            switch (_callData.CommandName)
            {
                case KnownCommand.Save:
                case KnownCommand.Submit:
                    {
                        if (sample && !string.IsNullOrEmpty(Call.sample_card__v) && _enableSampleCardLicenseCheck) { return true; }
                        if (!sample && !string.IsNullOrEmpty(Call.sample_send_card__v) && _enableSampleCardLicenseCheck) { return true; }
                        break;
                    }
                case KnownCommand.Sign:
                    {
                        return true;
                    }
            }
            return false;
        }

        private bool ToValidateSPLicense()
        {
            // A supervisor's license is checked only when one is chosen and the supervising
            // physician feature is on.
            return !String.IsNullOrWhiteSpace(Call.supervising_physician__v) && _callData.EnableSupvisingPhysician;
        }

        /// <summary>
        /// Validate Samples
        /// </summary>
        internal void validateSample()
        {
            // Alt samples count here, but HV promotions do not.
            if (_callSamples.Count == 0 && _callAltSamples.Count == 0) { return; }
            if (_callData.CommandName == KnownCommand.Save && !ValidateSampleOnSave())
            {
                return;
            }

            // npdma calls get only the credential check, and only on Submit or on Save with
            // samples-on-save.
            if(_callData.Samples_npdma)
            {
                if (_callData.CommandName == KnownCommand.Submit || (_callData.CommandName == KnownCommand.Save && _callData.EnableSamplesOnSave))
                {
                    ValidateCredSamples();
                }
                return;
            }
                
            if (_callData.Samples_nsl || _callData.Samples_nslns)
            {

                if (_callData.CommandName == KnownCommand.Submit || (_callData.CommandName == KnownCommand.Save && _callData.EnableSamplesOnSave))
                {
                    ValidateCredSamples();
                }
                // When every hand sample is controlled and dual license checking is off, no state
                // license check is done. HasControlledCallSample looks only at hand samples, while
                // IsNonCtrlSampleSelected looks at hand and alt samples.
                if (HasControlledCallSample() && !IsNonCtrlSampleSelected() && !_callData.DualLicenseCheck)
                {
                    return;
                }
                ValidateLicense(ReceiverSampleAddr, _callData.CallAddress.StateProvinceLabel);
                if (ToValidateSPLicense())
                {
                    ValidateSPLicense(SupervisingSampleAddr);
                }
                return;
            }
            // Hand samples are checked against the receiver's resolved address, using the call
            // address's state settings.
            ValidateCds(ReceiverSampleAddr, _callSamples, _callData.CallAddress.state_province__v);
            if (HasControlledCallSample())
            {
                validateDEAaddress(ReceiverSampleAddr, true);
                if (ToValidateSPLicense())
                {
                    validateSPDEAaddress(SupervisingSampleAddr, true);
                }
            }
            // The receiver's license is checked only when a non-controlled item is present and the
            // command and card rules allow it.
            if (IsNonCtrlSampleSelected() && ToValidateLicense(true))
            {
                ValidateLicense(ReceiverSampleAddr, _callData.CallAddress.StateProvinceLabel);
                if (ToValidateSPLicense())
                {
                    ValidateSPLicense(SupervisingSampleAddr);
                }
            }

            // On Save, the TDDD and credential checks wait until a signature or card commits the
            // items.
            if (_callData.CommandName == KnownCommand.Save && !ValidateTDDDSampleOnSave())
            {
                return;
            }
            TDDDValidateSamples();
            ValidateCredSamples();
        }

        /// <summary>
        /// Validate the content of the sample such as CDS Numbers
        /// Rule B1 & B4
        /// 
        /// </summary>
        private void ValidateCds(MAddress address, ObservableCollection<CallSample> samples, string parentState)
        {
            // Once a signature is requested or captured on Save or Submit, the CDS data is no
            // longer checked.
            if (_callData.CommandName == KnownCommand.Save || _callData.CommandName == KnownCommand.Submit)
            {
                if (this.Call.signature_request_uuid__v.IsSomething(true) || this.Call.signature_date__v != null)
                {
                    return;
                }
            }
            if (samples == null || !samples.Any())
            {
                return;
            }

            // There are two state settings. One applies CDS rules to non-controlled products; the
            // other applies them to controlled substances.
            bool nonControlledSubstances = VMCallUtils.GetCdsNonControlledSetting(parentState);
            bool controlledSubstances = VMCallUtils.GetStateControlledSubstanceCDSSetting(parentState);
            // With the non-controlled setting off, checking goes ahead only if the controlled
            // setting is on and at least one product is controlled. For example, off/on with only
            // non-controlled products skips; off/on with one controlled product proceeds.
            if (!nonControlledSubstances)
            {
                if (!controlledSubstances || samples.All(x => { return !x.Product.Product.controlled_substance__v; }))
                {
                    return; //do not perform cds validation if ac data does not allow non-controlled substances, do not perform if allow cs = true and call only has non-controlled substances
                }
            }
            // Having no address at all is reported as a missing state license, with the receiver's
            // name or an empty name.
            if (address == null || address == MAddress.AddressNone)
            {
                string receiverName = SampleReceiver?.Entity?.Name ?? string.Empty;
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("DUAL_LICENSE_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} does not have a valid State License to receive the samples.", receiverName));
                return;
            }

            // The next three checks stop at the first failure, so at most one CDS number error is
            // added.
            if (string.IsNullOrEmpty(address.cds__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADDRESS_NOT_CDS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The selected address does not have a CDS #."));
                return;
            }
            if (!"valid__v".Equals(address.cds_status__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CDS_STATUS_INVALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The CDS # for the selected address is not valid."));
                return;
            }
            if (address.IsCdsLicenseExpired())
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CDS_EXPIRED, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The CDS # for the selected address has expired."));
                return;
            }

            //check FLS of field before validation
            var cdsStateField = _metadataProvider.GetFieldDefn("product__v", "cds_state_schedule__v", true);
            // If the product's cds_state_schedule__v field is not available, schedules are not
            // compared.
            if (cdsStateField == null)
            {
                return;
            }

            // verify the CDS schedules of the samples match the CDS schedules on the address
            foreach (CallSample sample in samples)
            {
                // Only a non-empty per-state schedule is compared. With the non-controlled setting
                // off, only controlled products are compared.
                string cdsSchedule = sample.Product.Product.GetCdsScheduleByState(address.state_province__v);
                if (cdsSchedule.IsSomething(true))
                {
                    if ((nonControlledSubstances || sample.Product.Product.controlled_substance__v))
                    {
                        if (!address.ContainsCdsSchedule(cdsSchedule))
                        {
                            // The catalog text is fetched without arguments and then formatted
                            // here with the product name and schedule.
                            string error = MessageManager.getMessageCatalogWithDefault("CDS_SCHEDULE_INVALID", MessageCatalogConstants.MSG_CAT_CALLREPORT, "You cannot drop/deliver {0} from Schedule {1} to this address.");
                            RecordErrors.Add(string.Format(error, sample.Product.Product.Name, cdsSchedule));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validate the parent of each sample has the same state association as the call address
        /// it's state association. THIS IS FOR NON-PDMA FROM DK0
        /// </summary>
        private void ValidateCredSamples()
        {
            // Credential restrictions are skipped once a signature is captured.
            if (this.Call.signature_date__v != null)
            {
                return;
            }
            // Restrictions are kept per parent product, so each sample is mapped to its parent's
            // name. Alt samples are added, and both are checked against the receiver's sample
            // address.
            var samples = _callSamples.Select(s =>
                s.Product.Product.GetParentProduct().name__v).ToList();

            samples.AddRange(_callAltSamples.Select(s =>
                s.Product.Product.GetParentProduct().name__v).ToList());

            ValidateSampleCredentials(samples, ReceiverSampleAddr);
        }

        /// <summary>
        /// Validate the parent of each BRC has the same state association as the call address
        /// it's state association. Assumed at this point that BRC must be NPDMA compliant
        /// </summary>
        private void ValidateCredBRCs()
        {
            if (this.Call.signature_date__v != null)
            {
                return;
            }
            // BRCs are checked against the ship-to address instead.
            var samples = _callBRCSamples.Select(s =>
                s.Product.Product.GetParentProduct().name__v).ToList();

            ValidateSampleCredentials(samples, ShipToAddress);
        }

        /// <summary>
        /// Validate each product being sampled to see if there are address/product restrictions.  
        /// Also check if the address is supported
        /// </summary>
        private void ValidateSampleCredentials(List<string> samples, MAddress address)
        {
            // Without a receiver there is no credential to check.
            if (SampleReceiver == null)
            {
                return;
            }
            string credentialsLabel = SampleReceiver?.Account?.AccountCredentialsLabel;
            //check if address is authorized to be sampled.
            //check if BRC/cds is authorized to be sampled to the state (product/address restriction).
            var invalidSamples = RepoSampleCredentialSettings.GetInvalidSampleAddressPairs(new List<MAddress> { address }, samples, SampleReceiver?.Account?.credentials__v ?? string.Empty);
            // Each returned pair gives one error that names the credential label, the state and
            // the product.
            foreach (var (stateProv, productName) in invalidSamples)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("ACCOUNT_SAMPLE_PRODUCT_RESTRICTION", MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0}s in {1} cannot receive {2}", credentialsLabel, stateProv, productName));
            }
        }

        #region TDDD Validations

        /// <summary>
        /// Checks that the call location is authorized for the hand sample categories, using the
        /// address matched from the call location.
        /// </summary>
        private void TDDDValidateSamples()
        {
            // Set Category02 as default only when FLS is false
            if (!VMCallUtils.HasFLSToStateDistCategoryOnProduct)
            {
                SetProductCategoryInMemory(_callSamples);
            }
            if (RequireValidateTDDDSamples())
            {
                //check FLS of field
                var callLocField = _metadataProvider.GetFieldDefn("call2__v", "location__v", true);
                // A location field that is not available counts as a missing call location, just
                // as an actual missing location does.
                if (callLocField == null || !HasCallLocation)
                {
                    string callLocation = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CALL_LOCATION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Call Location");
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Required fields missing: {0}", callLocation));
                }
                else
                {
                    // If Field is editable and RecordTypeCallRule is not connected
                    if (_callData.IsStateDistribAddrAllowed)
                    {
                        // When a state distributor address can be chosen, leaving it empty stops
                        // TDDD validation after one required-field error.
                        if (_callData.StateDistribAddress == null || _callData.StateDistribAddress == MAddress.AddressNone)
                        {
                            string stateDistrAddress = _metadataProvider.GetObjectControlLabel("call2__v", "state_distributor_address__v", "State Distributor Address");
                            RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Required fields missing: {0}", stateDistrAddress));
                            return;
                        }
                    }
                    MAddress validationAddress = null;
                    // If Field is editable and RecordTypeCallRule is not connected
                    validationAddress = _callData.GetMatchedCallLocationAddress();

                    // If no address matches the call location, that is reported as the address
                    // lacking a TDDD number.
                    if (validationAddress == null || validationAddress == MAddress.AddressNone)
                    {
                        RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADDRESS_NOT_STATE_DISTRIBUTOR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The selected business address does not have a TDDD #"));
                        return;
                    }

                    TDDDValidationEnum validateCategory = ToValidateTDDDSamples(validationAddress, _callSamples);
                    if (validateCategory != TDDDValidationEnum.NoValidation)
                    {
                        // The error text names the location from CallLocationName.
                        ValidateTDDDSamples(validationAddress, _callSamples, validateCategory, CallLocationName);
                    }
                }
            }
        }

        /// <summary>
        /// In V24R2, state_distributor_category__v is changed from FLS to Mutable.
        /// V24R3 added 1 external_id_vod__c = '02-Multiple Categories'
        /// Severity: High - we do not want external value to be set for state_distributor_category__v, so we need to mask it from component.
        /// </summary>
        private void SetProductCategoryInMemory(ObservableCollection<CallSample> samples)
        {
            // This writes the category on the product objects held by the samples. Anything else
            // that references the same products sees "03" or "02" afterwards.
            foreach (CallSample sample in samples)
            {
                // Set Category02 as default when FLS is false
                if (sample.Product.Product.controlled_substance__v) // Category03 - Only controlled substance
                {
                    sample.Product.Product.state_distributor_category__v = "03";
                }
                else
                {
                    sample.Product.Product.state_distributor_category__v = "02";
                }
            }
        }

        #endregion

        /// <summary>
        /// TABLET - Prevent negative inventory on sample app
        /// Clause Reference: 1.1a, 1.1b
        /// </summary>
        internal bool ValidateInventory(bool includeLockedSamples = false)
        {
            // Returns true when no shortfall is found or the check does not apply, and false when
            // at least one error was added.
            if (!_isPreventNegSampleEnabled) return true;
            if (_callData.IsGroupUnique) return true;
            // A child tab of a group-unique parent skips the check when samples-on-save or
            // sign-on-save is on, so the check happens at tab level.
            if (_callData.IsChildCallMode == true && _callData.ParentVM?.IsGroupUnique == true)
            {
                // If SUBMIT ENABLED IS TURNED ON AT THE TAB LEVEL (Draft Mobile), MOVE FORWARD WITH VALIDATION OF THE CALL AT TAB LEVEL AND NOT LET IT VALIDATE AT THE PARENT LEVEL
                if (_callData.EnableSamplesOnSignSave == true || _callData.EnableSamplesOnSave == true) return true;
            }

            var result = false;

            var errorMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_NEG_SAMPLE_ERROR_MSG, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR_MSG);

            // Only items with both a selected lot and a product take part.
            foreach (var sample in GetAllSamples().Where(s => s?.SelectedLot != null && s.Product != null))
            {
                // Clause 1.1a: Customer Sample Renewal: Do not validate CUSTOMER samples under TORTENEX_LIMIT_PRD_NAME as there
                // is a potential inventory discrepancy.
                if (!includeLockedSamples && IsSampleQuantityLocked && sample.Product.IsSignable) continue;

                // Clause 1.1b: Earmarked Quantity: After earmarking, available inventory = current qty - earmarked qty
                var currentQuantity = sample.Product.Product?.product_type__v == "brc__v"
                    ? sample.SelectedLot.allocated_quantity__v
                    : sample.SelectedLot.CalculatedQuantity;


                var earmarkedOnOtherTabs = 0;
                // Builds a view model for every other receiver on the parent call. It sums the
                // quantities of their locked signable samples on the same lot, which are stock
                // already claimed by other tabs.
                if (_callData.ParentVM?.AvailableReceivers?.Any() == true)
                {
                    earmarkedOnOtherTabs = (from child in _callData.ParentVM.AvailableReceivers.Select(child => _callData.ParentVM.CreateChildCallVM(child, false, true))
                                            where !child.Account.Equals(_callData.Account) && child.CallDataSamples.IsSampleQuantityLocked
                                            from siblingSample in child.CallDataSamples.GetSignableSamples().Where(siblingSample => sample.SelectedLot.Equals(siblingSample.SelectedLot))
                                            select siblingSample.Sample.quantity__v).Sum();
                }

                // For example, a current quantity of 10 with 4 earmarked on other tabs leaves 6
                // available.
                var availableInventory = currentQuantity - earmarkedOnOtherTabs;

                // Calculate the adjusted quantity to validate - include earmarked quantity so user's in-progress samples are accounted for
                var selectedQuantity = sample.SelectedQty + sample.EarmarkedQuantity;
                var availableInventoryFloor = Math.Min(0, currentQuantity);
                // The shown amount is never below min(0, current). For example, current 3 with 5
                // earmarked gives -2 available but shows 0, while current -1 shows -1.
                var availableInventoryDisplay = Math.Max(availableInventory, availableInventoryFloor);

                if (selectedQuantity > availableInventory)
                {
                    // Prefer LotName (when applicable), but fall back to product name if the Lot_vod name is missing or default.
                    var lotName = sample.SelectedLot.name__v;
                    // Uses the lot name unless it is empty or "No_Lot_vod", in which case the
                    // product name is shown.
                    var productName = (string.IsNullOrEmpty(lotName) || lotName == "No_Lot_vod") ? sample.Product.Product?.name__v : lotName;

                    var error = string.Format(errorMsg, selectedQuantity, productName, availableInventoryDisplay);
                    // Identical messages are added once, but the result still records the
                    // shortfall.
                    if (!RecordErrors.Contains(error))
                    {
                        RecordErrors.Add(error);
                    }
                    result = true;
                }
            }

            return !result;
        }

        internal void UpdateIsSampleQuantityLocked()
        {
            // Needs to be called again after a signature or card change if later inventory checks
            // should see the new lock state.
            IsSampleQuantityLocked = IsSampleUiLocked();
        }

        /// <summary>
        /// Check if the call has sample opt in validation activated and if so,
        /// check if sample opt in exists.
        /// BRC are also samples
        /// </summary>
        private void validateSampleOptInStatus()
        {
            // Applies only when opt-in consent is active, a receiver exists, the command is Submit
            // and the tray holds hand samples, alt samples or BRCs. HV promotions alone do not
            // trigger it.
            if (_callData.IsSampleOptInConsentActive)
            {
                if (SampleReceiver != null)
                {
                    if (!SampleReceiver.SampleOptInStatusVM.HasValidSampleOptIn && _callData.CommandName == KnownCommand.Submit && IsSampleBRCCall())
                    {
                        string msg = MessageManager.getMessageCatalogWithDefault("SAMPLE_OPT_IN_REQUIRED_ERROR", "Sample_Opt_In", "{0} does not have a valid Sample Opt In record. A Sample Opt In signature must be captured before creating a call with Samples.", SampleReceiver.DisplayName);
                        RecordErrors.Add(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Check if the current selected license is valid for the state that is being sampled to
        /// </summary>
        private void ValidateLicense(MAddress addr, string state)
        {
            // With no receiver and errors already present, nothing more is added, so the
            // missing-receiver case does not produce further license messages.
            if (SampleReceiver == null && RecordErrors.Count > 0)
            {
                return; // duplicated error messages with Dual-License coming from ValidateAddress() of VMCallReport.cs.
            }
            string receiverName = SampleReceiver.Entity?.name__v ?? string.Empty;
            // The checks run in order: no address, then a license that is not "Valid", then an
            // expired license. Only the first one that fails is reported.
            if (addr == null || string.IsNullOrEmpty(addr.id))
            {
                RecordErrors.Add(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_INVALID_LICENSE2, MessageCatalogConstants.MSG_CAT_TABLET, receiverName));
            }
            else if (addr.license_valid_to_sample__v != "Valid")
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_LICENSE1, MessageCatalogConstants.MSG_CAT_TABLET, "{0} does not have a valid license to receive samples in {1}.", receiverName, state));
            }
            else if (!_callData.Samples_nsl && !_callData.Samples_nslns && !_callData.Samples_npdma && addr.IsLicenseExpired())
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("INVALID_LICENSE_EXPIRED", "TABLET", "{0}'s license has expired.", receiverName));
            }
        }

        /// <summary>
        /// Check if the current selected license is valid for the state that the Supervising Physician is being sampled to.
        /// </summary>
        private void ValidateSPLicense(MAddress addr)
        {
            // Any one of the four conditions gives the same single message.
            if (addr == null || string.IsNullOrEmpty(addr.id) || addr.license_valid_to_sample__v != "Valid" || (!_callData.Samples_nsl && !_callData.Samples_nslns && !_callData.Samples_npdma && addr.IsLicenseExpired()))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SUPERVISING_INVALID_LICENSE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Supervising Physician selected does not have a valid state license."));
            }
        }

        /// <summary>
        /// Validates if all Controlled Substances have Sample Cards if Settings require them
        /// </summary>
        internal bool ValidateSampleOnSave()
        {
            // True means the items are being committed, so the Save should run validation.
            if (IsSampleCall())
            {
                // for allowing saving call  with ctrl samples w/o card depending on settings
                if (_callData.EnableSamplesOnSave) // Check enable_samples__c settings
                {
                    // Under samples-on-save, a signature or either paper card commits the items.
                    // Under sign-on-save, only a signature does.
                    if (Call.signature_date__v != null || !string.IsNullOrEmpty(Call.sample_card__v)
                        || !string.IsNullOrEmpty(Call.sample_send_card__v))
                    {
                        return true;
                    }
                }
                else if (_callData.EnableSamplesOnSignSave) // Check enable_signature_on_save__c settings
                {
                    if (Call.signature_date__v != null)
                    {
                        return true;
                    }
                }
                
                // If neither setting applies, a paper card that goes with items needing address
                // matching still commits them. For example, a controlled hand sample with a
                // sample_card__v returns true.
                if (ControlledSubstancesWithCards())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Return true: Run TDDD validation before Save
        /// </summary>
        internal bool ValidateTDDDSampleOnSave()
        {
            // Same settings rules as ValidateSampleOnSave, but without the paper card fallback, so
            // TDDD checks on Save need an explicit commit.
            if (IsSampleCall())
            {              
                if (_callData.EnableSamplesOnSave) // Check enable_samples__c settings
                {
                    if (Call.signature_date__v != null || !string.IsNullOrEmpty(Call.sample_card__v)
                        || !string.IsNullOrEmpty(Call.sample_send_card__v))
                    {
                        return true;
                    }
                }
                else if (_callData.EnableSamplesOnSignSave) // Check enable_signature_on_save__c settings
                {
                    if (Call.signature_date__v != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the controled samples have cards attached
        /// </summary>
        private bool ControlledSubstancesWithCards()
        {
            // A hand-sample card counts only when the hand samples need address matching. A send
            // card counts only when the BRCs need matching at the ship-to.
            return (NeedsAddressMatchOnSample() && !string.IsNullOrEmpty(this.Call.sample_card__v)) || (NeedsAddressMatchOnBRCSample(ShipToAddress) && !string.IsNullOrEmpty(this.Call.sample_send_card__v));
        }

        /// <summary>
        /// Return if the samples of the call can no longer be edited
        /// </summary>
        internal bool IsSampleUiLocked()
        {
            // The tray locks when any of these holds: a signature is captured; samples-on-save is
            // on with either card set; a sample limit transaction or disbursement order exists;
            // sign-on-save is on with a signature; or an async signature request is pending. An
            // empty tray never locks.
            if (IsSampleCall())
            {
                // for allowing saving call  with ctrl samples w/o card depending on settings
                if (this.Call.signature_date__v != null ||
                    (_callData.EnableSamplesOnSave && (!string.IsNullOrEmpty(this.Call.sample_card__v)
                    || !string.IsNullOrEmpty(this.Call.sample_send_card__v))))
                {
                    return true;
                }
                if (this.Call.sample_limit_transaction_created__v || this.Call.disbursement_order_created__v)
                {
                    return true;
                }
                if (_callData.EnableSamplesOnSignSave)
                {
                    if (Call.signature_date__v != null)
                    {
                        return true;
                    }
                }

                if (_callData.HasPendingAsyncSignatureRequest)
                {
                    return true;
                }
            }
            return false;
        }

        internal bool IsSampleCall()
        {
            // Includes HV promotions. Plain promotions and other samples are not counted.
            return _callBRCSamples.Count > 0 || _callSamples.Count > 0 || _callAltSamples.Count > 0 ||_callHVPromotions.Count > 0;
        }

        internal bool IsSampleBRCCall()
        {
            // Like IsSampleCall but without HV promotions.
            return _callBRCSamples.Count > 0 || _callSamples.Count > 0 || _callAltSamples.Count > 0;
        }

        internal bool IsValidRemoteSignatureCall()
        {
            // True only when the tray holds BRCs and nothing from the other signable groups.
            return _callBRCSamples.Count > 0 && _callSamples.Count == 0 && _callAltSamples.Count == 0 && _callHVPromotions.Count == 0;
        }

        /// <summary>
        /// Check if the registered sample has any controlled substance in it
        /// </summary>
        internal bool HasControlledCallSample()
        {
            // Looks at hand samples only; alt samples are not counted.
            return _callSamples.FirstOrDefault(x => x.Product.Product.controlled_substance__v) != null;
        }

        /// <summary>
        /// Check if the samples of the call need to match the call address,
        /// either for controlled substances or for non-controlled CDS validation in the call address state
        /// </summary>
        public bool NeedsAddressMatchOnSample()
        {
            // Reads as (controlled hand sample, or a call address whose state applies CDS rules to
            // non-controlled products) and at least one hand sample. A call with only alt samples
            // therefore returns false.
            return (HasControlledCallSample() ||
                this._callData.CallAddress != null &&
                #region Non-controlled CDS validation as per state setting
                VMCallUtils.GetCdsNonControlledSetting(this._callData.CallAddress.state_province__v))
                #endregion
                && HasCallSample();
        }

        /// <summary>
        /// Check if the registered brc has any controlled substance in it
        /// </summary>
        public bool HasControlledCallBRCSample()
        {
            return _callBRCSamples.FirstOrDefault(x => x.Product.Product.controlled_substance__v) != null;
        }

        /// <summary>
        /// Non Controlled CDS resrictions
        /// Check if the call has BRC samples and the non-controlled CDS setting for the state of the address is true
        /// </summary>
        public bool HasNonControlledCallBRCSample(MAddress address)
        {
            // Needs a non-null address whose state applies CDS rules to non-controlled products,
            // plus at least one BRC.
            return address != null && VMCallUtils.GetCdsNonControlledSetting(address.state_province__v) && HasCallBRCSample();
        }

        /// <summary>
        /// Check if its there is a controlled substance in the BRC of the call physician and recipients
        /// </summary>
        public bool NeedsAddressMatchOnBRCSample(MAddress address)
        {
            // True when any BRC is controlled, or when the address's state applies CDS rules to
            // all BRCs.
            return HasControlledCallBRCSample() || HasNonControlledCallBRCSample(address);
        }

        public bool HasCallSample()
        {
            return _callSamples.Count > 0;
        }

        /// <summary>
        /// Check if the call has any BRC sample
        /// </summary>
        internal bool HasCallBRCSample()
        {
            return _callBRCSamples.Count > 0;
        }

        internal bool IsNonCtrlSampleSelected()
        {
            // Covers hand and alt samples together.
            return _callSamples.Union(_callAltSamples).FirstOrDefault(x => !x.Product.Product.controlled_substance__v) != null;
        }

        internal bool IsNonCtrlBRCselected()
        {
            return this._callBRCSamples.FirstOrDefault(x => !x.Product.Product.controlled_substance__v) != null;
        }

        internal bool IsHVPromoSampleOnlyCall()
        {
            // True when HV promotions are the only signable items, which is the case Validate
            // checks for an account on the first one.
            return _callBRCSamples.Count == 0 && _callSamples.Count == 0 && _callAltSamples.Count == 0 && _callHVPromotions.Count > 0;
        }

        internal IEnumerable<CallSample> GetSamplesForSLCalc()
        {
            // Promotions and other samples always count. Hand samples, alt samples and HV
            // promotions count only without a sample_card__v, and BRCs only without a
            // sample_send_card__v. Union drops items that are equal to one already included.
            var salesLimitCalcSamples = _callPromotions.Union(_callOtherSamples);
            if (string.IsNullOrEmpty(Call.sample_card__v))
            {
                salesLimitCalcSamples = salesLimitCalcSamples.Union(_callSamples).Union(_callAltSamples).Union(_callHVPromotions);
            }
            if (string.IsNullOrEmpty(Call.sample_send_card__v))
            {
                salesLimitCalcSamples = salesLimitCalcSamples.Union(_callBRCSamples);
            }
            return salesLimitCalcSamples;
        }

        /// <summary>
        /// Returns a full list of samples for the current tabs, including samples that would not
        /// be sent to the server
        /// </summary>
        internal IEnumerable<CallSample> GetAllSamples()
        {
            // Includes promotions and other samples, which GetSignableSamples leaves out.
            return _callSamples.Union(_callBRCSamples).Union(_callPromotions).Union(_callOtherSamples).Union(_callAltSamples).Union(_callHVPromotions);
        }

        /// <summary>
        /// Returns a full list of samples for the current tabs that would be sent to the server
        /// </summary>
        internal IEnumerable<CallSample> GetSignableSamples()
        {
            return _callSamples.Union(_callBRCSamples).Union(_callAltSamples).Union(_callHVPromotions);
        }


        public bool ValidateSampleLimit(bool isSwap)
        {
            // Returns true when nothing needs checking or no limit is broken. Returns false after
            // adding each limit error.
            if (!VMCallUtils.IsSampleLimitsConfigured())
            {
                return true;
            }

            //don't validate samples unless we are submitting, signing, or sample saving is on
            if (_callData.CommandName != KnownCommand.Submit && _callData.CommandName != KnownCommand.Sign && !_callData.EnableSamplesOnSave)
            {
                return true;
            }

            List<string> errors = getSampleLimitErrors(isSwap);
            if (errors == null || errors.Count == 0)
            {
                return true;
            }

            foreach (var error in errors)
            {
                this.RecordErrors.Add(error);
            }

            return false;
        }

        private List<string> getSampleLimitErrors(bool isSwap)
        {
            // With no countable items there are no limit errors to look up.
            var salesLimitCalcSamples = GetSamplesForSLCalc();

            if (salesLimitCalcSamples.Count() == 0)
            {
                return null;
            }


            // A missing receiver is sent as an empty id. The flags tell the limit check whether
            // this is a Submit and whether it is a swap.
            return VMCallUtils.GetSampleLimitErrors(salesLimitCalcSamples,
                SampleReceiver == null ? string.Empty : SampleReceiver.Entity.id, this.Call.call_date__v,
                _callData.CommandName == KnownCommand.Submit, isSwap, false);
        }

        #region HELPERS

        /// <summary>
        /// Check if the product selected address has valid category
        /// </summary>
        private bool CategoryNotAllowSelectedProduct(string productStateDistributorCategory, MAddress addressToValidate, TDDDValidationEnum validateCategory)
        {
            // True means not allowed. An empty product category is always rejected here.
            if (string.IsNullOrEmpty(productStateDistributorCategory))
            {
                return true;
            }
            switch (productStateDistributorCategory)
            {
                case "03": //3 - Controlled Substances
                    // A product category of "03" is accepted only by address categories "03" or
                    // "13".
                    if (addressToValidate.state_distributor_category__v == "03" || addressToValidate.state_distributor_category__v == "13")
                    {
                        return false;
                    }
                    break;
                case "02": //2 - OTC Products
                    // In the mode that checks only empty and "03" products, "02" and "01" products
                    // are accepted without looking at the address.
                    if (validateCategory == TDDDValidationEnum.ValidateCategoryThreeOrEmpty)
                    {
                        return false;
                    }
                    // A product category of "02" is accepted by address categories "03", "13",
                    // "02" and "12". For example, an address of "12" with a product of "02"
                    // passes, while the same address with a product of "03" fails.
                    if (addressToValidate.state_distributor_category__v == "03" || addressToValidate.state_distributor_category__v == "13" ||
                        addressToValidate.state_distributor_category__v == "02" || addressToValidate.state_distributor_category__v == "12")
                    {
                        return false;
                    }
                    break;
                case "01": // 1 - Prescription
                    if (validateCategory == TDDDValidationEnum.ValidateCategoryThreeOrEmpty)
                    {
                        return false;
                    }
                    // A product category of "01" is accepted by every address category listed.
                    if (addressToValidate.state_distributor_category__v == "03" || addressToValidate.state_distributor_category__v == "13" ||
                        addressToValidate.state_distributor_category__v == "02" || addressToValidate.state_distributor_category__v == "12" ||
                        addressToValidate.state_distributor_category__v == "01" || addressToValidate.state_distributor_category__v == "11")
                    {
                        return false;
                    }
                    break;
                // An unknown product category falls through and is rejected.
                default:
                    break;
            }

            return true;
        }

        private void ValidateTDDDSamples(MAddress address, ObservableCollection<CallSample> samples, TDDDValidationEnum validateCategory, string locationName)
        {
            // The three address checks are independent, so a single address can add all three
            // errors.
            if (string.IsNullOrEmpty(address.state_distributor__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADDRESS_NOT_STATE_DISTRIBUTOR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The selected business address does not have a TDDD #"));
            }
            // A missing expiration date counts as expired, as does any date before today.
            if (!address.state_distributor_expiration_date__v.HasValue || address.state_distributor_expiration_date__v < DateTime.Today)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_STATE_DISTRIBUTOR_EXPIRED, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The TDDD # for the selected business address has expired"));
            }
            if (!"valid__v".Equals(address.state_distributor_status__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_STATE_DISTRIBUTOR_STATUS_INVALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "The TDDD # for the selected business address is not valid"));
            }
            foreach (CallSample sample in samples)
            {
                // Making default category to '02'.
                // To make product-state validation less restrictive, assume the product's category value to be 02-OTC, 
                // when product category does not exist or is null or empty(''). This will also allow for existing call reports 
                // and calls where samples haven't yet been selected to be submitted without any issues.
                if (CategoryNotAllowSelectedProduct(sample.Product.Product.state_distributor_category__v, address, validateCategory))
                {
                    RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_STATE_DISTRIBUTOR_CATEGORY_INVALID, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} is not authorized to receive the selected product {1} at the selected address", locationName, sample.Product.Product.name__v));
                }
            }
        }

        /// <summary>
        /// Only the TDDD status is compared; the other parameters do not affect the result.
        /// </summary>
        private bool IsValidTDDDSamplesAddr(MAddress address, IList<CallSample> samples, TDDDValidationEnum validateCategory, string locationName)
        {
            if (!"valid__v".Equals(address.state_distributor_status__v))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
