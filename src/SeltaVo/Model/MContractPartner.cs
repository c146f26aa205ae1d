/*
 * Holds a contract partner record as change-notifying properties and decides whether the partner
 * may be signed, activated, edited or deleted. The decision methods combine the in-memory field
 * values with fresh reads through DataServiceUtils.GetObjectFromId. Those reads fetch the parent
 * contract, found through the contract__vr reference or the contract__v id, and this partner's own
 * stored row. MetadataProvider supplies layout visibility, field existence and update permission.
 * Both canSign and canActivate first require the parent contract to be in activated__v status. The
 * partner status field is left out of clones.
 */
using SQLite;
using System;
using System.Collections.Generic;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    public class MContractPartner : SObject
    {
        private string _userSignature;
        private bool _agreement;
        private string _acceptanceId;
        private string _account;
        private string _contract;
        private string _deviceType;
        private string _disclaimer;
        private DateTime? _endDate;
        private bool _expired;
        private string _externalId;
        private string _formattedName;
        private bool _acknowledgement;
        private bool _lock;
        private bool _overrideLock;
        private string _call2__v;
        private string _signature;
        private DateTime? _signatureDateTime;
        private string _signee;
        private DateTime? _startDate;
        private string _status;
        private string _user;
        private string _emSpeaker;

        /// <summary>
        /// SObjName ties each instance to the contract_partner__v object name, the same name the
        /// metadata and lookup calls below pass explicitly.
        /// </summary>
        public MContractPartner() : base() { SObjName = "contract_partner__v"; }

        /// <summary>
        /// contract__vr is the key used to look up the parent contract in References in every
        /// contract check below.
        /// </summary>
        public const string contract_partner__v = "contract_partner__v";
        public const string contract__vr = "contract__vr";

        /// <summary>
        /// The first four setters raise the change notification on every assignment, even when the
        /// value is unchanged. From contract__v onward the setters compare first and stay silent
        /// for equal values.
        /// </summary>
        public string user_signature__v { 
            get => _userSignature; 
            set { _userSignature = value; RaisePropertyChanged("user_signature__v"); }
}
        public bool agreement__v { 
            get => _agreement; 
            set { _agreement = value; RaisePropertyChanged("agreement__v"); }
}
        public string acceptance_id__v { 
            get => _acceptanceId; 
            set { _acceptanceId = value; RaisePropertyChanged("acceptance_id__v"); }
}
        public string account__v { 
            get => _account; 
            set { _account = value; RaisePropertyChanged("account__v"); }
}
        public string contract__v { 
            get => _contract; 
            set { if (_contract != value) { _contract = value; RaisePropertyChanged("contract__v"); } }
}
        public string device_type__v { 
            get => _deviceType; 
            set { if (_deviceType != value) { _deviceType = value; RaisePropertyChanged("device_type__v"); } }
}
        public string disclaimer__v { 
            get => _disclaimer; 
            set { if (_disclaimer != value) { _disclaimer = value; RaisePropertyChanged("disclaimer__v"); } }
}
        public DateTime? end_date__v { 
            get => _endDate; 
            set { if (_endDate != value) { _endDate = value; RaisePropertyChanged("end_date__v"); } }
}
        public bool expired__v { 
            get => _expired; 
            set { if (_expired != value) { _expired = value; RaisePropertyChanged("expired__v"); } }
}
        public string external_id__v { 
            get => _externalId; 
            set { if (_externalId != value) { _externalId = value; RaisePropertyChanged("external_id__v"); } }
}
        public string formatted_name__v { 
            get => _formattedName; 
            set { if (_formattedName != value) { _formattedName = value; RaisePropertyChanged("formatted_name__v"); } }
}
        public bool acknowledgment__v { 
            get => _acknowledgement; 
            set { if (_acknowledgement != value) { _acknowledgement = value; RaisePropertyChanged("acknowledgment__v"); } }
}
        public bool lock__v { 
            get => _lock; 
            set { if (_lock != value) { _lock = value; RaisePropertyChanged("lock__v"); } }
}
        public bool override_lock__v { 
            get => _overrideLock; 
            set { if (_overrideLock != value) { _overrideLock = value; RaisePropertyChanged("override_lock__v"); } }
}
        public string call2__v { 
            get => _call2__v; 
            set { if (_call2__v != value) { _call2__v = value; RaisePropertyChanged("call2__v"); } }
}
        public string signature__v { 
            get => _signature; 
            set { if (_signature != value) { _signature = value; RaisePropertyChanged("signature__v"); } }
}
        public DateTime? signature_datetime__v { 
            get => _signatureDateTime; 
            set { if (_signatureDateTime != value) { _signatureDateTime = value; RaisePropertyChanged("signature_datetime__v"); } }
}
        public string signee__v { 
            get => _signee; 
            set { if (_signee != value) { _signee = value; RaisePropertyChanged("signee__v"); } }
}
        public DateTime? start_date__v { 
            get => _startDate; 
            set { if (_startDate != value) { _startDate = value; RaisePropertyChanged("start_date__v"); } }
}
        public string contract_partner_status__v { 
            get => _status; 
            set { if (_status != value) { _status = value; RaisePropertyChanged("contract_partner_status__v"); } }
}
        public string user__v { 
            get => _user; 
            set { if (_user != value) { _user = value; RaisePropertyChanged("user__v"); } }
}
        public string em_speaker__v { 
            get => _emSpeaker; 
            set { if (_emSpeaker != value) { _emSpeaker = value; RaisePropertyChanged("em_speaker__v"); } }
}

        /// <summary>
        /// Extends the base set of skipped field names, so a cloned partner does not carry over
        /// contract_partner_status__v, for example activated__v.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                HashSet<string> result = base.FieldsToNotClone;
                result.Add("contract_partner_status__v");
                return result;
            }
        }

        /// <summary>
        /// Each check can veto signing on its own. For example, an activated contract, a partner
        /// not yet activated, the signature_datetime__v field on the view layout, no signature time
        /// stored and update permission all lead to true.
        /// </summary>
        public bool canSign()
        {
            // Signing needs an activated contract and a partner that is not itself activated;
            // IsContractPartnerStatusActivated also consults the stored row.
            if (!IsContractActivated() || IsContractPartnerStatusActivated())
                return false;

            // Don't allow signing if signed view layout is hidden
            if (!MetadataProvider.IsFieldOnViewLayout("contract_partner__v", object_type__v, "signature_datetime__v"))
                return false;

            // Do not allow re-sign if already signed
            if (hasSignatureDateTime())
                return false;

            // Don't allow signing if user doesn't have update permission
            if (!MetadataProvider.CanUpdate("contract_partner__v", true))
                return false;

            // Reached only when every veto above has been passed.
            return true;
        }

        /// <summary>
        /// Returns true only when the contract is activated, the user can update partners, the lock
        /// and status fields exist, and the signature evidence matches the layout.
        /// </summary>
        public bool canActivate()
        {
            // Only allow activation if associated contract is in activated status
            if (!IsContractActivated())
                return false;

            // The lock__v and contract_partner_status__v fields must exist in metadata, presumably
            // because activation works with them; if either is missing, activation is refused.
            if (!MetadataProvider.CanUpdate("contract_partner__v", true) ||
                MetadataProvider.GetObjectField("lock__v", "contract_partner__v", true) == null ||
                MetadataProvider.GetObjectField("contract_partner_status__v", "contract_partner__v", true) == null)
                return false;

            // Case 1: Agreement flow + in-person signature flow: check signature_datetime__v
            // Case 2: Agreement flow + remote signature flow:  check acceptance_id__v
            // Case 3: Neither field on the layout: check none of them, i.e. return true in this case!
            if (MetadataProvider.IsFieldOnViewLayout("contract_partner__v", object_type__v, "signature_datetime__v")
                && hasSignatureDateTime())
                return true;

            // When both fields are on the layout, either a signature time or an acceptance id is
            // enough; a layout showing only acceptance_id__v with an empty id falls through to
            // false.
            if (MetadataProvider.IsFieldOnViewLayout("contract_partner__v", object_type__v, "acceptance_id__v")
                && hasAcceptanceId())
                return true;

            // Case 3
            if (!MetadataProvider.IsFieldOnViewLayout("contract_partner__v", object_type__v, "signature_datetime__v")
                && !MetadataProvider.IsFieldOnViewLayout("contract_partner__v", object_type__v, "acceptance_id__v"))
                return true;

            // At least one evidence field is on the layout but the matching value is empty, both
            // locally and in the stored row.
            return false;
        }

        /// <summary>
        /// The contract__vr reference wins over the contract__v id. TryGetValue leaves contractRef
        /// null when the key is absent, and then the id field is used. Only the id is taken from
        /// the reference; the status is always re-read from storage.
        /// </summary>
        public bool IsContractActivated()
        {
            References.TryGetValue("contract__vr", out SObject contractRef);
            string contractId = contractRef == null ? contract__v : contractRef.id;
            if (!string.IsNullOrEmpty(contractId))
            {
                var sObj = DataServiceUtils.GetObjectFromId("contract__v", contractId, new List<string> { "contract_status__v" });
                // An empty id, a missing row or a non-MContract result all give false.
                if (sObj is MContract contract)
                    return contract.contract_status__v == "activated__v";
            }
            return false;
        }

        /// <summary>
        /// Same lookup as IsContractActivated, but it tests for signed__v; IsEditable uses it
        /// whether or not the contract is an agreement.
        /// </summary>
        public bool IsContractStatusSigned()
        {
            References.TryGetValue("contract__vr", out SObject contractRef);
            string contractId = contractRef == null ? contract__v : contractRef.id;
            if (!string.IsNullOrEmpty(contractId))
            {
                var sObj = DataServiceUtils.GetObjectFromId("contract__v", contractId, new List<string> { "contract_status__v" });
                if (sObj is MContract contract)
                    return contract.contract_status__v == "signed__v";
            }
            return false;
        }

        /// <summary>
        /// Checks the in-memory value first and then the stored row by id, so a signature saved
        /// elsewhere but not loaded into this instance still counts.
        /// </summary>
        public bool hasSignatureDateTime()
        {
            if (signature_datetime__v != null)
                return true;

            var sObj = DataServiceUtils.GetObjectFromId("contract_partner__v", id, new List<string> { "signature_datetime__v" });
            if (sObj == null)
                return false;

            return (sObj as MContractPartner).signature_datetime__v != null;
        }

        /// <summary>
        /// Same two-step check as hasSignatureDateTime; both null and empty string count as
        /// missing.
        /// </summary>
        public bool hasAcceptanceId()
        {
            if (!string.IsNullOrEmpty(acceptance_id__v))
                return true;

            var sObj = DataServiceUtils.GetObjectFromId("contract_partner__v", id, new List<string> { "acceptance_id__v" });
            if (sObj == null)
                return false;

            return !string.IsNullOrEmpty((sObj as MContractPartner).acceptance_id__v);
        }

        /// <summary>
        /// True if either the local status or the stored status is activated__v; a stale local
        /// value cannot hide a stored activation.
        /// </summary>
        public bool IsContractPartnerStatusActivated()
        {
            if (contract_partner_status__v == "activated__v")
                return true;

            var sObj = DataServiceUtils.GetObjectFromId("contract_partner__v", id, new List<string> { "contract_partner_status__v" });
            if (sObj != null && (sObj as MContractPartner).contract_partner_status__v == "activated__v")
                return true;

            return false;
        }

        /// <summary>
        /// Deletion is always allowed here, with no lock or status check, unlike IsEditable.
        /// </summary>
        public override bool IsDeleteable()
        {
            return true;
        }

        /// <summary>
        /// Checks run in order: the lock, then agreement contracts, then signed status and local
        /// signature, then the base rule. For example, an unlocked partner on an agreement contract
        /// in saved__v status returns true without reaching base.IsEditable.
        /// </summary>
        public override bool IsEditable()
        {
            if (IsLocked())
                return false;

            References.TryGetValue("contract__vr", out SObject contractRef);

            // A cached reference is used as is, without reloading agreement__v or
            // contract_status__v; storage is read only when no reference exists.
            SObject sObj = contractRef ?? DataServiceUtils.GetObjectFromId("contract__v", contract__v, new List<string> { "agreement__v", "contract_status__v" });

            if (sObj != null && sObj is MContract)
            {
                MContract contract = (MContract)sObj;

                // For agreement contracts the answer depends only on the contract status; this
                // partner's own signature is not consulted.
                if (contract.agreement__v)
                {
                    // For contract partners associated with agreements, editable unless the contract is in signed status
                    return contract.contract_status__v != "signed__v";
                }
            }

            // For contract partners not associated with agreements, always editable unless it is signed or it has been locked.
            //
            // "IsContractStatusSigned()" below is a general check, i.e. no matter if it is associated with an agreement or not.
            if (IsContractStatusSigned() || signature_datetime__v != null)
                return false;

            // Neither lock, signed contract nor local signature applies, so the base object's own
            // rule decides.
            return base.IsEditable();
        }

        /// <summary>
        /// Reads only the local lock__v value; the stored row is not consulted.
        /// </summary>
        public bool IsLocked()
        {
            return lock__v;
        }

        /// <summary>
        /// Finds the contract as IsEditable does. Signing is allowed only while an agreement
        /// contract is in saved__v or rejected__v status.
        /// </summary>
        public bool CanSignTemplateAgreement()
	{
            References.TryGetValue("contract__vr", out SObject contractRef);

            SObject sObj = contractRef ?? DataServiceUtils.GetObjectFromId("contract__v", contract__v, new List<string> { "agreement__v", "contract_status__v" });

            if (sObj != null && sObj is MContract)
            {
                MContract contract = (MContract)sObj;

                if (contract.agreement__v)
                {
                    // For contract partners associated with template agreements, signing is allowed only while the contract is saved or rejected
                    return contract.contract_status__v == "saved__v" || contract.contract_status__v == "rejected__v";
                }
            }

            // A non-agreement contract, a missing contract or a non-MContract object all disallow
            // template signing.
            return false;
        }
	}
}
