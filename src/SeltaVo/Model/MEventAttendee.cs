/*
 * Represents one attendee of a medical event, under the object name event_attendee__v, and carries
 * the signing workflow for that attendee. Most properties store a value and raise a change
 * notification. The signature datetime acts as the lock: while it has a value the record cannot be
 * deleted, NoLocked is false and only clearing is offered; without it only signing is offered.
 * SignNow and ClearSignature move the record between these states by setting the signature fields
 * and the status together. UpdateRelatedFieldsWhenValidChildAccount fills the account, name and
 * reference fields from a child account and the account it points to, both looked up through
 * DataServiceUtils.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.Model
{
    public class MEventAttendee : SObject
    {
        
        public MEventAttendee() : base()
        {
            this.SObjName = "event_attendee__v";
        }

        public const string OBJECTNAME = "event_attendee__v";
        public const string SObjectTypeName = "event_attendee__v";
        /// <summary>
        /// This is also the related-list name that IsSignable and IsClearable pass to EventUtils,
        /// though they repeat the literal rather than use this constant.
        /// </summary>
        public const string MEDICAL_EVENT__V = "medical_event__v";
        public const string WalkInStatusField = "walk_in_status__v";
        public const string EntityReferenceIdField = "entity_reference_id__v";
        public const string ChildAccountField = "child_account__v";

        
        #region ZVOD Fields

        
        private string _medicalEvent;
        
        public string medical_event__v
        {
            get { return _medicalEvent; }
            set
            {
                if (_medicalEvent != value)
                {
                    _medicalEvent = value;
                    RaisePropertyChanged("medical_event__v");
                }
            }
        }

        
        private bool _mealOptIn;
        public bool meal_opt_in__v
        {
            get {  return _mealOptIn; }
            set
            {
                if (_mealOptIn != value)
                {
                    _mealOptIn = value;
                    RaisePropertyChanged("meal_opt_in__v");
                }
            }
        }

        
        /// <summary>
        /// Lock marker for the record: NoLocked, IsDeleteable, IsSignable and IsClearable all test
        /// whether this field has a value. SignNow sets it to the local current time and
        /// ClearSignature sets it back to null.
        /// </summary>
        private DateTime? _signatureDateTime;
        public DateTime? signature_datetime__v
        {
            get { return _signatureDateTime; }
            set
            {
                if (_signatureDateTime != value)
                {
                    _signatureDateTime = value;
                    RaisePropertyChanged("signature_datetime__v");
                }
            }
        }

        
        private string _em_attendee__v;
        public string em_attendee__v
        {
            get { return _em_attendee__v; }
            set
            {
                if (_em_attendee__v != value)
                {
                    _em_attendee__v = value;
                    RaisePropertyChanged("em_attendee__v");
                }
            }
        }

        private string _em_event_speaker__v;
        
        public string em_event_speaker__v
        {
            get { return _em_event_speaker__v; }
            set
            {
                if (_em_event_speaker__v != value)
                {
                    _em_event_speaker__v = value;
                    RaisePropertyChanged("em_event_speaker__v");
                }
            }
        }

        private string _attendeeName;
        
        /// <summary>
        /// The getter derives its value: a non-empty attendee__v wins, and otherwise the stored
        /// name is passed through ValueFormatter.ExtractHtmlLinkValue, so a stored HTML link comes
        /// back as its extracted value. The setter only stores into the backing field and raises no
        /// notification, so a change is announced only when it comes through attendee__v, and then
        /// only under that name.
        /// </summary>
        public string attendee_name__v
        {
            get 
            { 
                // Prefer `attendee` (v787+) over `attendee_name` (<787)
                if (!string.IsNullOrEmpty(this.attendee__v))
                {
                    return this.attendee__v;
                }

                return ValueFormatter.ExtractHtmlLinkValue(this._attendeeName);
            }
            set { _attendeeName = value; }
        }

        private string _attendeeType;
        
        /// <summary>
        /// From here through signee__v the setters notify on every assignment, even when the value
        /// is unchanged, unlike the equality-checked setters above and below.
        /// </summary>
        public string attendee_type__v
        {
            get { return  _attendeeType; }
            set
            {
                _attendeeType = value;
                RaisePropertyChanged("attendee_type__v");
            }
        }

        private string _account;
        
        /// <summary>
        /// This setter also notifies entity_reference_id__v because that getter returns this value;
        /// without the second notification, bound views would keep showing the old reference id.
        /// </summary>
        public string account__v
        {
            get { return _account;  }
            set
            {
                _account = value;
                RaisePropertyChanged("account__v");
                RaisePropertyChanged("entity_reference_id__v");
            }
        }

        private string _user;
        
        public string user__v
        {
            get { return _user; }
            set
            {
                _user = value;
                RaisePropertyChanged("user__v");
            }
        }

        private string _person;
        
        public string person__v
        {
            get { return _person; }
            set
            {
                _person = value;
                RaisePropertyChanged("person__v");
            }
        }

        private string _attendee;
        
        public string attendee__v
        {
            get { return _attendee; }
            set
            {
                _attendee = value;
                RaisePropertyChanged("attendee__v");
            }
        }

        private string _signature;
        
        public string signature__v
        {
            get { return _signature; }
            set
            {
                _signature = value;
                RaisePropertyChanged("signature__v");
            }
        }

        private string _status;
        
        /// <summary>
        /// SignNow sets this to Signed_vod and ClearSignature sets it to Cleared_Signature_vod;
        /// FieldsToNotClone keeps it out of copies.
        /// </summary>
        public string event_attendee_status__v
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("event_attendee_status__v");
            }
        }

        private string _signee;
        
        public string signee__v
        {
            get { return _signee; }
            set
            {
                _signee = value;
                RaisePropertyChanged("signee__v");
            }
        }

        /// <summary>
        /// True when no signature datetime is set. It is derived from the backing field and has no
        /// notification of its own, so a change to signature_datetime__v is not announced under
        /// this name.
        /// </summary>
        public bool NoLocked
        {
            get { return !this._signatureDateTime.HasValue; }
        }

        private string _walk_in_status__v;
        
        public string walk_in_status__v
        {
            get { return _walk_in_status__v; }
            set
            {
                if (_walk_in_status__v != value)
                {
                    _walk_in_status__v = value;
                    RaisePropertyChanged("walk_in_status__v");
                }
            }
        }

        private string _address_line_1__v;
        
        public string address_line_1__v
        {
            get { return _address_line_1__v; }
            set
            {
                if (_address_line_1__v != value)
                {
                    _address_line_1__v = value;
                    RaisePropertyChanged("address_line_1__v");
                }
            }
        }

        private string _address_line_2__v;

        public string address_line_2__v
        {
            get { return _address_line_2__v; }
            set
            {
                if (_address_line_2__v != value)
                {
                    _address_line_2__v = value;
                    RaisePropertyChanged("address_line_2__v");
                }
            }
        }

        private string _city__v;

        public string city__v
        {
            get { return _city__v; }
            set
            {
                if (_city__v != value)
                {
                    _city__v = value;
                    RaisePropertyChanged("city__v");
                }
            }
        }

        private string _zip__v;

        public string zip__v
        {
            get { return _zip__v; }
            set
            {
                if (_zip__v != value)
                {
                    _zip__v = value;
                    RaisePropertyChanged("zip__v");
                }
            }
        }

        private string _phone__v;

        public string phone__v
        {
            get { return _phone__v; }
            set
            {
                if (_phone__v != value)
                {
                    _phone__v = value;
                    RaisePropertyChanged("phone__v");
                }
            }
        }

        private string _email__v;

        public string email__v
        {
            get { return _email__v; }
            set
            {
                if (_email__v != value)
                {
                    _email__v = value;
                    RaisePropertyChanged("email__v");
                }
            }
        }

        private string _prescriber__v;

        public string prescriber__v
        {
            get { return _prescriber__v; }
            set
            {
                if (_prescriber__v != value)
                {
                    _prescriber__v = value;
                    RaisePropertyChanged("prescriber__v");
                }
            }
        }

        private string _organization__v;

        public string organization__v
        {
            get { return _organization__v; }
            set
            {
                if (_organization__v != value)
                {
                    _organization__v = value;
                    RaisePropertyChanged("organization__v");
                }
            }
        }

        private string _first_name__v;

        public string first_name__v
        {
            get { return _first_name__v; }
            set
            {
                if (_first_name__v != value)
                {
                    _first_name__v = value;
                    RaisePropertyChanged("first_name__v");
                }
            }
        }

        private string _last_name__v;

        public string last_name__v
        {
            get { return _last_name__v; }
            set
            {
                if (_last_name__v != value)
                {
                    _last_name__v = value;
                    RaisePropertyChanged("last_name__v");
                }
            }
        }

        private DateTime? _startDate;

        public DateTime? start_date__v
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    RaisePropertyChanged("start_date__v");
                }
            }
        }

        private string _entity_reference_id__v;

        /// <summary>
        /// The getter returns account__v when it is non-empty and an empty string otherwise. The
        /// value given to the setter is kept in the backing field but is not what the getter
        /// returns, which is why account__v's setter raises this property's notification.
        /// </summary>
        public string entity_reference_id__v
        {
            get 
            { 
                // In vMR Account Attendees are embedded in the Event Detail Layout, and the
                // entity_reference_id__v field is set to the attendee Account Id (on the event)
                // and to the event Account Id (on the attendee)
                if (!string.IsNullOrEmpty(this.account__v))
                {
                    return this.account__v;
                }
                return string.Empty;
            }
            set { _entity_reference_id__v = value; }
        }

        
        private string _child_account__v;
        public string child_account__v
        {
            get { return _child_account__v; }
            set
            {
                SetProperty(ref _child_account__v, value, "child_account__v");
            }
        }

        /// <summary>
        /// Takes the base set of fields excluded from cloning and adds the attendee status, so a
        /// cloned attendee does not start with the source's signed or cleared status.
        /// </summary>
        public override HashSet<string> FieldsToNotClone 
        {
            get
            {
                HashSet<string> fieldsToNotClone = base.FieldsToNotClone;
                fieldsToNotClone.Add("event_attendee_status__v");
                return fieldsToNotClone;
            }
        }

        /// <summary>
        /// Returns false if the record has been locked by a signature date/time.
        /// </summary>
        public override bool IsDeleteable()
        {
            // A signature blocks deletion whatever the base class would allow; without one, the
            // base rules decide.
            if (this._signatureDateTime.HasValue)
            {
                return false;
            }
            return base.IsDeleteable();
        }
        
        
        /// <summary>
        /// True only when no signature is set and EventUtils reports that the signature datetime
        /// field is on the attendee related list of medical_event__v for the given record type. For
        /// an attendee that is already signed, the &amp;&amp; short-circuits and EventUtils is not
        /// consulted.
        /// </summary>
        public bool IsSignable(string medEventRecordTypeId)
        {
            if (!this._signatureDateTime.HasValue && EventUtils.IsSignatureDateTimeOnEventAttendeeRelatedList("medical_event__v", medEventRecordTypeId))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The mirror of IsSignable: it needs a signature already present plus the same EventUtils
        /// check, so for any one record type at most one of the two returns true.
        /// </summary>
        public bool IsClearable(string medEventRecordTypeId)
        {
            // signature is signable, clearable is only when those signature fields can be edited
            if (this._signatureDateTime.HasValue && EventUtils.IsSignatureDateTimeOnEventAttendeeRelatedList("medical_event__v", medEventRecordTypeId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets every field that SignNow sets, plus meal_opt_in__v, and marks the status
        /// Cleared_Signature_vod. Afterwards NoLocked is true, IsSignable can again return true and
        /// deletion falls back to the base rules.
        /// </summary>
        public void ClearSignature()
        {
            signature_datetime__v = null;
            signature__v = null;
            meal_opt_in__v = false;
            signee__v = null;
            event_attendee_status__v = "Cleared_Signature_vod";
        }

        /// <summary>
        /// Stores the signature and the signee, stamps the local time from DateTime.Now rather than
        /// UTC, and sets the status to Signed_vod; from then on deletion is blocked. IsSignable is
        /// not consulted here.
        /// </summary>
        public void SignNow(string signValue, string signeeValue)
        {
            signature__v = signValue;
            signature_datetime__v = DateTime.Now;
            signee__v = signeeValue;
            event_attendee_status__v = "Signed_vod";

        }

        /// <summary>
        /// An exact, case-sensitive comparison with the literal Child Account; any other type,
        /// including null, makes UpdateRelatedFieldsWhenValidChildAccount return at once.
        /// </summary>
        public bool IsChildAccountType => this.attendee_type__v == "Child Account";

        public void UpdateRelatedFieldsWhenValidChildAccount(string childAcctId)
        {
            if (!this.IsChildAccountType)
            {
                return;
            }

            // A null or empty id clears the child account, the account, both attendee name fields
            // and the first and last names, so no previous person stays attached.
            if (string.IsNullOrEmpty(childAcctId))
            {
                this.child_account__v = string.Empty;
                this.account__v = string.Empty;
                this.attendee_name__v = this.attendee__v = string.Empty;
                this.last_name__v = this.first_name__v = string.Empty;
                return;
            }

            // The lookup result must be an MChildAccount. If the id is unknown or resolves to
            // another type, every field keeps its previous value, including any earlier child
            // account.
            MChildAccount childAccount = DataServiceUtils.GetObjectFromId("child_account__v", childAcctId) as MChildAccount;
            if (childAccount == null)
            {
                return;
            }

            this.child_account__v = childAcctId;
            // The chained assignment sets attendee__v first and then passes the same value to
            // attendee_name__v, so both hold parent_child_name__v.
            this.attendee_name__v = this.attendee__v = childAccount.parent_child_name__v;
            this.account__v = childAccount.child_account__v;

            // update related fields; only align with the below fields
            var requiredFields = new List<string>()
            {
                "first_name_cda__v",
                "last_name_cda__v"
            };

            // Only the two name fields the attendee copies are requested. If the account is not
            // found, first and last name keep their previous values instead of being cleared,
            // unlike the empty-id branch.
            MAccount accountObj = DataServiceUtils.GetObjectFromId("account__v", childAccount.child_account__v, requiredFields) as MAccount;
            if (accountObj != null)
            {
                this.first_name__v = accountObj.first_name_cda__v;
                this.last_name__v = accountObj.last_name_cda__v;
            }
        }

        #endregion
    }
}
