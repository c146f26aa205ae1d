/*
 * MCall models one call record, and SObjName ties it to the "call2__v" metadata object. Most
 * members are properties that keep a value in a private field and report changes through
 * RaisePropertyChanged or SetProperty. The methods add the call's own rules.
 * SetCallChannelFormulaValue picks a channel from a formula. SignNow, SignRemote and
 * ClearSignature write and reset the signature fields, and IsSigned, IsSubmitted, IsEditable and
 * IsDeleteable read the status, signature date, request id, sample cards and owner to decide what
 * the user may do. The duration default, the clone exclusion list and the static zvod_ name checks
 * complete the rules this class adds on top of SObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Validation;
using SeltaVo.Utils;
using CommonServiceLocator;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    /// <summary>
    /// MCall adds call-specific fields and rules to SObject, and it overrides IsEditable,
    /// IsDeleteable, FieldsToNotClone, GetNewName, ViewRLItem and both default-value methods, so
    /// those behaviours differ from other SObject models.
    /// </summary>
    public class MCall : SObject
    {
        /// <summary>
        /// This is the fallback used by both SetFieldDefaultValue and GetFieldDefaultValue when no
        /// default formula exists for duration__v. It is in whatever unit duration__v is stored in.
        /// </summary>
        public const long DEFAULT_CALL_DURATION = 30;
        /// <summary>
        /// ObjectName, GetObjectName and the SObjName set in the constructor all hold the same
        /// text. Changing one without the others would make this model and its metadata name
        /// disagree.
        /// </summary>
        public const string ObjectName = "call2__v";
        public const string GetObjectName = "call2__v";
        /// <summary>
        /// This name has a different form from the __v field names below, and no property of that
        /// name is declared in this class.
        /// </summary>
        public const string fieldIsNewVod = "IsNew_vod";
        /// <summary>
        /// Each _Constant string equals the name of a field, so callers can name a field without a
        /// loose literal. Renaming a property means changing the matching constant too.
        /// </summary>
        public const string account__v_Constant = "account__v";
        public const string account_plan__v_Constant = "account_plan__v";
        public const string address__v_Constant = "address__v";
        public const string attendee_list__v_Constant = "attendee_list__v";
        public const string call_channel__v_Constant = "call_channel__v";
        public const string call_date__v_Constant = "call_date__v";
        public const string call_datetime__v_Constant = "call_datetime__v";
        public const string child_account__v_Constant = "child_account__v";
        /// <summary>
        /// object_type__v is not declared in this class. The default-value overrides near the end
        /// read it from the base class when they look up a formula.
        /// </summary>
        public const string object_type__v_Constant = "object_type__v";
        public const string sample_card__v_Constant = "sample_card__v";
        public const string sample_card_reason__v_Constant = "sample_card_reason__v";
        public const string sample_send_card__v_Constant = "sample_send_card__v";
        public const string suggestion_reason__v_Constant = "suggestion_reason__v";
        public const string suggestion_title__v_Constant = "suggestion_title__v";
        public const string supervising_physician__v_Constant = "supervising_physician__v";
        public const string territory__v_Constant = "territory__v";

        /// <summary>
        /// base() runs before the body, so anything the SObject constructor sets up is in place
        /// before SObjName is assigned.
        /// </summary>
        public MCall() :
            base()
        {
            // SObjName ties this model to its metadata object. Default value formulas and field
            // lookups use it.
            this.SObjName = "call2__v";
        }

        /// <summary>
        /// This backing field starts as null, so account__v reads null on a new call until
        /// something assigns it.
        /// </summary>
        private string _account;
        /// <summary>
        /// Like most setters here, this one compares the old and new value first. Assigning the
        /// same account id twice raises only one notification.
        /// </summary>
        public string account__v
        {
            get { return this._account; }
            set
            {
                if (this._account != value)
                {
                    this._account = value;
                    this.RaisePropertyChanged("account__v");
                }
            }
        }

        /// <summary>
        /// The backing field names in this class do not follow one pattern. Some copy the property
        /// name and others use a short camel-case form, so search by the property when tracing a
        /// field.
        /// </summary>
        private string _user__v;

        /// <summary>
        /// String != is an ordinal value comparison, so a change of letter case alone, such as "a1"
        /// to "A1", counts as a change and notifies.
        /// </summary>
        public string user__v
        {
            get { return this._user__v; }
            set
            {
                if (this._user__v != value)
                {
                    this._user__v = value;
                    this.RaisePropertyChanged("user__v");
                }
            }
        }

        /// <summary>
        /// A null backing field and an assigned empty string are different values here. Going from
        /// null to "" raises a notification.
        /// </summary>
        private string _person;
        public string person__v
        {
            get { return this._person; }
            set
            {
                if (this._person != value)
                {
                    this._person = value;
                    this.RaisePropertyChanged("person__v");
                }
            }
        }

        /// <summary>
        /// The name passed to RaisePropertyChanged matches the property name exactly. A different
        /// string would send the notification under a name that bindings to this property do not
        /// watch.
        /// </summary>
        private string _medicalEvent;
        public string medical_event__v
        {
            get { return this._medicalEvent; }
            set
            {
                if (this._medicalEvent != value)
                {
                    this._medicalEvent = value;
                    this.RaisePropertyChanged("medical_event__v");
                }
            }
        }

        /// <summary>
        /// This is kept apart from medical_event__v, and nothing in this class keeps the two in
        /// step.
        /// </summary>
        private string _em_event__v;

        public string em_event__v
        {
            get { return this._em_event__v; }
            set
            {
                if (this._em_event__v != value)
                {
                    this._em_event__v = value;
                    this.RaisePropertyChanged("em_event__v");
                }
            }
        }

        private string _entityDisplayName;
        /// <summary>
        /// The setter stores the value as given, with no trimming or null normalising.
        /// </summary>
        public string entity_display_name__v
        {
            get { return this._entityDisplayName; }
            set
            {
                if (this._entityDisplayName != value)
                {
                    this._entityDisplayName = value;
                    this.RaisePropertyChanged("entity_display_name__v");
                }
            }
        }

        /// <summary>
        /// ToStampSalutation only reports whether a salutation should be stamped. It never writes
        /// this property itself.
        /// </summary>
        private string _salutation;

        public string salutation__v
        {
            get { return this._salutation; }
            set
            {
                if (this._salutation != value)
                {
                    this._salutation = value;
                    this.RaisePropertyChanged("salutation__v");
                }
            }
        }

        private string _status;
        /// <summary>
        /// The status strings "submitted__v", "planned__v" and "saved__v" are compared as exact
        /// literals in IsSubmitted, IsEditable, IsDeleteable and ToStampSalutation.
        /// FieldsToNotClone also keeps this field out of clones.
        /// </summary>
        public string call2_status__v
        {
            get { return this._status; }
            set
            {
                if (this._status != value)
                {
                    this._status = value;
                    this.RaisePropertyChanged("call2_status__v");
                }
            }
        }

        /// <summary>
        /// Nullable DateTime comparison treats null-to-null as equal and null-to-value as a change.
        /// DateTime equality compares ticks only, so a UTC and a local value with the same ticks do
        /// not notify.
        /// </summary>
        private DateTime? _callDatetime;
        public DateTime? call_datetime__v
        {
            get { return this._callDatetime; }
            set
            {
                if (this._callDatetime != value)
                {
                    this._callDatetime = value;
                    this.RaisePropertyChanged("call_datetime__v");
                }
            }
        }

        /// <summary>
        /// The string is stored unchanged. This class does not check it against any territory list.
        /// </summary>
        private string _territory;
        public string territory__v
        {
            get { return this._territory; }
            set
            {
                if (this._territory != value)
                {
                    this._territory = value;
                    this.RaisePropertyChanged("territory__v");
                }
            }
        }

        private string _callType;
        /// <summary>
        /// The CallType_ constants near the end hold the values this field is compared against.
        /// </summary>
        public string call_type__v
        {
            get { return this._callType; }
            set
            {
                if (this._callType != value)
                {
                    this._callType = value;
                    this.RaisePropertyChanged("call_type__v");
                }
            }
        }

        /// <summary>
        /// call_date__v and call_datetime__v are set separately, and no code in this class derives
        /// one from the other.
        /// </summary>
        private DateTime? _callDate;
        public DateTime? call_date__v
        {
            get { return this._callDate; }
            set
            {
                if (this._callDate != value)
                {
                    this._callDate = value;
                    this.RaisePropertyChanged("call_date__v");
                }
            }
        }

        private long? _duration;
        /// <summary>
        /// On a new call, SetFieldDefaultValue may fill this with DEFAULT_CALL_DURATION. An
        /// explicit null set later is kept as null.
        /// </summary>
        public long? duration__v
        {
            get { return this._duration; }
            set
            {
                if (this._duration != value)
                {
                    this._duration = value;
                    this.RaisePropertyChanged("duration__v");
                }
            }
        }

        //2024R1
        private string _call_channel__v;
        /// <summary>
        /// SetCallChannelFormulaValue writes this property, and IsCallChannelValueNotSet reads it.
        /// Because assignment goes through this setter, formula results notify like user input.
        /// </summary>
        public string call_channel__v
        {
            get { return this._call_channel__v; }
            set
            {
                // SetProperty raises notification only when the value actually changes, the same
                // rule the hand-written setters follow.
                SetProperty(ref this._call_channel__v, value);
            }
        }

        private string _suggestedCallChannel;
        /// <summary>
        /// SetCallChannelFormulaValue never writes this property, so a suggested channel stays as
        /// it is when the formula changes call_channel__v.
        /// </summary>
        public string suggested_call_channel__v
        {
            get { return this._suggestedCallChannel; }
            set
            {
                SetProperty(ref this._suggestedCallChannel, value);
            }
        }
        /// <summary>
        /// The method ends in one of four ways. It may store a matching option value, store null
        /// for a non-empty unmatched result, store null for an empty result, or make no change when
        /// a flag is off, the formula is empty or parsing fails. For example, result "in_person"
        /// with option "In_Person" stores "In_Person".
        /// </summary>
        public void SetCallChannelFormulaValue()
        {
            // Both the required picker and the formula feature must be on. If either is off, the
            // current channel is kept as it is.
            if (CallChannelUtils.IsRequiredCallChannelPickerEnabled && CallChannelUtils.IsCallChannelFormulaEnabled)
            {
                // formulaField is used without a null check, so this relies on
                // GetCallChannelFormulaField returning a field object whenever both flags are on.
                var formulaField = CallChannelUtils.GetCallChannelFormulaField();
                if (!string.IsNullOrEmpty(formulaField.Formula))
                {
                    // Parsing runs on every call to this method. A null function means the formula
                    // text could not be turned into something evaluable, and the channel is then
                    // left alone.
                    FunctionBase function = ParsingEngine.ParseValidationString(formulaField.Formula);
                    if (function != null)
                    {
                        // Convert.ToString turns a null formula result into an empty string, so a
                        // null result lands in the clearing branch below.
                        string value = Convert.ToString(function.Result(this, formulaField.BlankAsBlank));
                        if (!string.IsNullOrEmpty(value))
                        {
                            // The formula result is matched to the picklist case-insensitively,
                            // but the option's own Value is stored, so its casing wins. If nothing
                            // matches, FirstOrDefault yields null and the channel is cleared
                            // rather than left holding a value outside the list.
                            call_channel__v = CallChannelUtils.GetOptions().FirstOrDefault(x => x.Value.Equals(value, StringComparison.OrdinalIgnoreCase))?.Value;
                            // This early return keeps the null assignment below from overwriting
                            // the value that was just chosen.
                            return;
                        }
                        // The formula produced nothing, so any channel chosen earlier is removed.
                        // When the formula is empty or fails to parse, the method returns without
                        // touching call_channel__v.
                        call_channel__v = null;
                    }
                }
            }
        }

        //2024R1 - call_channel__v counts as not set when
        public bool IsCallChannelValueNotSet()
        {
            // 1. there is no call_channel__v value
            // 2. missing FLS/permissions 

            return string.IsNullOrEmpty(call_channel__v) || !CallChannelUtils.HasCallChannelFLS;

        }

        // COLOR
        private string _color;
        /// <summary>
        /// Like most string fields here, color__v starts null and stores whatever is assigned.
        /// </summary>
        public string color__v
        {
            get { return this._color; }
            set
            {
                if (this._color != value)
                {
                    this._color = value;
                    this.RaisePropertyChanged("color__v");
                }
            }
        }

        /// <summary>
        /// Auto-properties like this one never call RaisePropertyChanged, so bound views are not
        /// told when the value changes.
        /// </summary>
        public string entity_reference_id__v { set; get; }

        // Supervising Physician fields
        private string _supervising_Physician = string.Empty;
        /// <summary>
        /// The backing field starts as an empty string rather than null. Assigning null to a new
        /// call therefore counts as a change and notifies.
        /// </summary>
        public string supervising_physician__v
        {
            get { return this._supervising_Physician; }
            set
            {
                if (this._supervising_Physician != value)
                {
                    this._supervising_Physician = value;
                    this.RaisePropertyChanged("supervising_physician__v");
                }
            }
        }

        /// <summary>
        /// These three supervising physician values are plain auto-properties with no notification.
        /// Only supervising_physician__v above reports changes.
        /// </summary>
        public string supervising_physician_name__v { get; set; }
        public string supervising_physician_credential__v { get; set; }
        public string supervising_physician_license__v { get; set; }

        //Zvod_unique_group_activities_vod__c
        public bool zvod_unique_group_activities__v { get; set; }
		
        // MSL Fields
        private string _medical_inqury = string.Empty;
        /// <summary>
        /// The backing field starts as "", so medical_inquiry__v reads empty rather than null on a
        /// new call.
        /// </summary>
        public string medical_inquiry__v
        {
            get { return this._medical_inqury; }
            set
            {
                if (this._medical_inqury != value)
                {
                    this._medical_inqury = value;
                    this.RaisePropertyChanged("medical_inquiry__v");
                }
            }
        }

        //2023R2 Account Identifier
        private string _account_identifier__v;
        /// <summary>
        /// This uses the same guarded-setter pattern, so a repeat assignment of the same identifier
        /// is silent.
        /// </summary>
        public string account_identifier__v
        {
            get { return this._account_identifier__v; }
            set
            {
                if (this._account_identifier__v != value)
                {
                    this._account_identifier__v = value;
                    this.RaisePropertyChanged("account_identifier__v");
                }
            }
        }

        //Vod2
        private string _preferred_name__v;
        /// <summary>
        /// The stored value is not trimmed or checked, so "" and null are kept as different values.
        /// </summary>
        public string preferred_name__v
        {
            get { return this._preferred_name__v; }
            set
            {
                if (this._preferred_name__v != value)
                {
                    this._preferred_name__v = value;
                    this.RaisePropertyChanged("preferred_name__v");
                }
            }
        }

        private DateTime? _firstSubmittedDateTime;
        /// <summary>
        /// Nothing in this class writes this timestamp. IsSubmitted and IsEditable read only
        /// call2_status__v, never this date.
        /// </summary>
        public DateTime? first_submitted_datetime__v
        {
            get { return this._firstSubmittedDateTime; }
            set
            {
                SetProperty(ref this._firstSubmittedDateTime, value);
            }
        }

        /// <summary>
        /// ClearSignature resets signature_timestamp__v but leaves these signature location values
        /// as they are.
        /// </summary>
        public decimal? signature_location_latitude__v { get; set; }
        public decimal? signature_location_longitude__v { get; set; }
        public string location_services_status__v { get; set; }
        /// <summary>
        /// SignNow fills this with whole seconds of system uptime. ClearSignature sets it back to
        /// null.
        /// </summary>
        public long? signature_timestamp__v { get; set; }

        /// <summary>
        /// The submit location values are auto-properties that no method in this class writes, so
        /// they change only through outside assignment.
        /// </summary>
        public decimal? submit_location_latitude__v { get; set; }
        public decimal? submit_location_longitude__v { get; set; }
        public string submit_location_services_status__v { get; set; }
        public long? submit_timestamp__v { get; set; }

        private decimal? _clm_location_latitude__v;
        /// <summary>
        /// Decimal equality is numeric, so 1.0 and 1.00 compare equal. Changing only the scale
        /// raises no notification and keeps the old scale.
        /// </summary>
        public decimal? clm_location_latitude__v
        {
            get { return this._clm_location_latitude__v; }
            set
            {
                if (this._clm_location_latitude__v != value)
                {
                    this._clm_location_latitude__v = value;
                    this.RaisePropertyChanged("clm_location_latitude__v");
                }
            }
        }

        private decimal? _clm_location_longitude__v;
        /// <summary>
        /// This follows the same numeric equality rule as clm_location_latitude__v above.
        /// </summary>
        public decimal? clm_location_longitude__v
        {
            get { return this._clm_location_longitude__v; }
            set
            {
                if (this._clm_location_longitude__v != value)
                {
                    this._clm_location_longitude__v = value;
                    this.RaisePropertyChanged("clm_location_longitude__v");
                }
            }
        }

        private string _clm_location_services_status__v;
        /// <summary>
        /// A null status and an empty status are different values, so moving between them notifies.
        /// </summary>
        public string clm_location_services_status__v
        {
            get { return this._clm_location_services_status__v; }
            set
            {
                if (this._clm_location_services_status__v != value)
                {
                    this._clm_location_services_status__v = value;
                    this.RaisePropertyChanged("clm_location_services_status__v");
                }
            }
        }

        //Check-in V2
        private bool _check_in__v;
        /// <summary>
        /// Because bool has only two values, any real toggle notifies, and assigning the current
        /// value does nothing.
        /// </summary>
        public bool check_in__v
        {
            get { return this._check_in__v; }
            set
            {
                if (this._check_in__v != value)
                {
                    this._check_in__v = value;
                    this.RaisePropertyChanged("check_in__v");
                }
            }
        }

        /// <summary>
        /// Unlike check_in__v, these check-in details are auto-properties and raise no change
        /// notification.
        /// </summary>
        public decimal? check_in_latitude__v { get; set; }
        public decimal? check_in_longitude__v { get; set; }
        public string check_in_location_services_status__v { get; set; }
        public long? check_in_timestamp__v { get; set; }
        public string check_in_status__v { get; set; }

        //Adress
        private string _address = string.Empty;
        private string _addressLine1;
        private string _addressLine2;
        private string _city;
        private string _state;
        private string _zip;
        private string _zip4;
        private string _Country;
        /// <summary>
        /// Because the comparison runs after normalising, assigning null when the field already
        /// holds "" raises no notification.
        /// </summary>
        public string address__v
        {
            get { return _address; }
            set
            {
                // The "none" display string and null are both stored as an empty string, so this
                // getter never returns null and a "none" choice reads as no address.
                if (value == MessageManager.StringNone || value == null)
                    value = string.Empty;
                if (_address != value)
                {
                    _address = value;
                    this.RaisePropertyChanged("address__v");
                }
            }
        }

        /// <summary>
        /// Unlike address__v, the address part properties do not normalise null or the "none"
        /// string, so they can hold null.
        /// </summary>
        public string address_line_1__v
        {
            get { return this._addressLine1; }
            set
            {
                if (this._addressLine1 != value)
                {
                    this._addressLine1 = value;
                    this.RaisePropertyChanged("address_line_1__v");
                }
            }
        }

        public string address_line_2__v
        {
            get { return this._addressLine2; }
            set
            {
                if (this._addressLine2 != value)
                {
                    this._addressLine2 = value;
                    this.RaisePropertyChanged("address_line_2__v");
                }
            }
        }
        /// <summary>
        /// The city is stored unchanged, with no trimming.
        /// </summary>
        public string city__v
        {
            get { return this._city; }
            set
            {
                if (this._city != value)
                {
                    this._city = value;
                    this.RaisePropertyChanged("city__v");
                }
            }
        }
        /// <summary>
        /// The value is stored as given, and this class does not check it against a list of states.
        /// </summary>
        public string state_province__v
        {
            get { return this._state; }
            set
            {
                if (this._state != value)
                {
                    this._state = value;
                    this.RaisePropertyChanged("state_province__v");
                }
            }
        }

        /// <summary>
        /// Zip is a string, so leading zeros are kept exactly as entered.
        /// </summary>
        public string zip__v
        {
            get { return this._zip; }
            set
            {
                if (this._zip != value)
                {
                    this._zip = value;
                    this.RaisePropertyChanged("zip__v");
                }
            }
        }
        /// <summary>
        /// zip_4__v is held separately from zip__v, and nothing in this class joins the two.
        /// </summary>
        public string zip_4__v
        {
            get { return this._zip4; }
            set
            {
                if (this._zip4 != value)
                {
                    this._zip4 = value;
                    this.RaisePropertyChanged("zip_4__v");
                }
            }
        }
        /// <summary>
        /// The country is stored as given, with no normalising.
        /// </summary>
        public string country__v
        {
            get { return this._Country; }
            set
            {
                if (this._Country != value)
                {
                    this._Country = value;
                    this.RaisePropertyChanged("country__v");
                }
            }
        }

        /// <summary>
        /// This backing field is named CDS without an underscore, which differs from most fields in
        /// this class.
        /// </summary>
        private string CDS;
        private DateTime? _CDSExpiration;
        /// <summary>
        /// The getter and setter follow the same guarded pattern. Only the field name differs.
        /// </summary>
        public string cds__v
        {
            get
            {
                return CDS;
            }
            set
            {
                if (CDS != value)
                {
                    CDS = value;
                    this.RaisePropertyChanged("cds__v");
                }
            }
        }

        /// <summary>
        /// DateTime? comparison ignores Kind, so re-assigning the same instant with a different
        /// Kind is silent.
        /// </summary>
        public DateTime? cds_expiration_date__v
        {
            get { return this._CDSExpiration; }
            set
            {
                if (this._CDSExpiration != value)
                {
                    this._CDSExpiration = value;
                    this.RaisePropertyChanged("cds_expiration_date__v");
                }
            }
        }

        // ship to adress
        private string _shipAddressLine1;
        /// <summary>
        /// These setters call RaisePropertyChanged without the this. prefix, which behaves the same
        /// as the calls elsewhere in the class.
        /// </summary>
        public string ship_address_line_1__v
        {
            get { return _shipAddressLine1; }
            set
            {
                if (_shipAddressLine1 != value)
                {
                    _shipAddressLine1 = value;
                    RaisePropertyChanged("ship_address_line_1__v");
                }
            }
        }

        private string _shipAddressLine2;
        public string ship_address_line_2__v
        {
            get { return _shipAddressLine2; }
            set
            {
                if (_shipAddressLine2 != value)
                {
                    _shipAddressLine2 = value;
                    RaisePropertyChanged("ship_address_line_2__v");
                }
            }
        }

        /// <summary>
        /// ship_city__v starts null and notifies only on a real change.
        /// </summary>
        private string _shipCity;
        public string ship_city__v
        {
            get { return _shipCity; }
            set
            {
                if (_shipCity != value)
                {
                    _shipCity = value;
                    RaisePropertyChanged("ship_city__v");
                }
            }
        }

        /// <summary>
        /// The state is stored as given.
        /// </summary>
        private string _shipState;
        public string ship_state__v
        {
            get { return _shipState; }
            set
            {
                if (_shipState != value)
                {
                    _shipState = value;
                    RaisePropertyChanged("ship_state__v");
                }
            }
        }

        /// <summary>
        /// Zip values are kept as strings, so leading zeros survive.
        /// </summary>
        private string _shipZip;
        public string ship_zip__v
        {
            get { return _shipZip; }
            set
            {
                if (_shipZip != value)
                {
                    _shipZip = value;
                    RaisePropertyChanged("ship_zip__v");
                }
            }
        }

        /// <summary>
        /// ship_zip_4__v is held separately from ship_zip__v.
        /// </summary>
        private string _shipZip4;
        public string ship_zip_4__v
        {
            get { return _shipZip4; }
            set
            {
                if (_shipZip4 != value)
                {
                    _shipZip4 = value;
                    RaisePropertyChanged("ship_zip_4__v");
                }
            }
        }

        /// <summary>
        /// The ship country is stored as given, with no normalising.
        /// </summary>
        private string _shipCountry;
        public string ship_country__v
        {
            get { return _shipCountry; }
            set
            {
                if (_shipCountry != value)
                {
                    _shipCountry = value;
                    RaisePropertyChanged("ship_country__v");
                }
            }
        }

        private string _shipLicense;
        /// <summary>
        /// The ship license, its status and its expiry are three separate fields, and this class
        /// does not derive one from another.
        /// </summary>
        public string ship_license__v
        {
            get { return this._shipLicense; }
            set
            {
                if (this._shipLicense != value)
                {
                    this._shipLicense = value;
                    this.RaisePropertyChanged("ship_license__v");
                }
            }
        }

        private string _shipLicenseStatus;
        /// <summary>
        /// The status is stored as text and is not checked against any list here.
        /// </summary>
        public string ship_license_status__v
        {
            get { return this._shipLicenseStatus; }
            set
            {
                if (this._shipLicenseStatus != value)
                {
                    this._shipLicenseStatus = value;
                    this.RaisePropertyChanged("ship_license_status__v");
                }
            }
        }

        private DateTime? _shipLicenseExpiration;
        /// <summary>
        /// A null expiry and a set expiry differ, so clearing the date notifies.
        /// </summary>
        public DateTime? ship_license_expiration_date__v
        {
            get { return this._shipLicenseExpiration; }
            set
            {
                if (this._shipLicenseExpiration != value)
                {
                    this._shipLicenseExpiration = value;
                    this.RaisePropertyChanged("ship_license_expiration_date__v");
                }
            }
        }

        /// <summary>
        /// This starts as "", but unlike address__v the setter stores null if null is assigned.
        /// </summary>
        private string _shipToAddress = string.Empty;
        public string ship_to_address__v
        {
            get { return _shipToAddress; }
            set
            {
                // This setter raises change notification on every assignment, even when the value
                // is unchanged.
                _shipToAddress = value;
                RaisePropertyChanged("ship_to_address__v");
            }
        }

        private string _shipToLocation = string.Empty;
        /// <summary>
        /// Like ship_to_address__v, this setter notifies on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public string ship_to_location__v
        {
            get { return _shipToLocation; }
            set
            {
                _shipToLocation = value;
                RaisePropertyChanged("ship_to_location__v");
            }
        }

        private string _shipLocationId = string.Empty;
        /// <summary>
        /// This starts as "" and also notifies on every assignment.
        /// </summary>
        public string ship_location_id__v
        {
            get { return _shipLocationId; }
            set
            {
                _shipLocationId = value;
                RaisePropertyChanged("ship_location_id__v");
            }
        }

        private string _shipToAddressText;
        /// <summary>
        /// Unlike ship_to_address__v, this text field uses the guarded pattern and stays silent on
        /// a repeat value.
        /// </summary>
        public string ship_to_address_text__v
        {
            get { return _shipToAddressText; }
            set
            {
                if (_shipToAddressText != value)
                {
                    _shipToAddressText = value;
                    RaisePropertyChanged("ship_to_address_text__v");
                }
            }
        }

        // DEA adress
        private string _DEAAddress;
        public string dea_address__v
        {
            get { return _DEAAddress; }
            set
            {
                if (_DEAAddress != value)
                {
                    _DEAAddress = value;
                    RaisePropertyChanged("dea_address__v");
                }
            }
        }

        private string _DEAAddressLine1;
        /// <summary>
        /// Each DEA address part starts null and notifies only when its value changes.
        /// </summary>
        public string dea_address_line_1__v
        {
            get { return _DEAAddressLine1; }
            set
            {
                if (_DEAAddressLine1 != value)
                {
                    _DEAAddressLine1 = value;
                    RaisePropertyChanged("dea_address_line_1__v");
                }
            }
        }

        private string _DEAAddressLine2;
        public string dea_address_line_2__v
        {
            get { return _DEAAddressLine2; }
            set
            {
                if (_DEAAddressLine2 != value)
                {
                    _DEAAddressLine2 = value;
                    RaisePropertyChanged("dea_address_line_2__v");
                }
            }
        }

        private string _DEACity;
        /// <summary>
        /// The city is stored as given.
        /// </summary>
        public string dea_city__v
        {
            get { return _DEACity; }
            set
            {
                if (_DEACity != value)
                {
                    _DEACity = value;
                    RaisePropertyChanged("dea_city__v");
                }
            }
        }

        private string _DEAState;
        /// <summary>
        /// The state is stored as given, without checks.
        /// </summary>
        public string dea_state__v
        {
            get { return _DEAState; }
            set
            {
                if (_DEAState != value)
                {
                    _DEAState = value;
                    RaisePropertyChanged("dea_state__v");
                }
            }
        }

        private string _DEAStatus;
        /// <summary>
        /// The status is plain text and is not checked here.
        /// </summary>
        public string dea_status__v
        {
            get { return _DEAStatus; }
            set
            {
                if (_DEAStatus != value)
                {
                    _DEAStatus = value;
                    RaisePropertyChanged("dea_status__v");
                }
            }
        }

        private string _DEAZip;
        /// <summary>
        /// Zip values are kept as strings, so leading zeros survive.
        /// </summary>
        public string dea_zip__v
        {
            get { return _DEAZip; }
            set
            {
                if (_DEAZip != value)
                {
                    _DEAZip = value;
                    RaisePropertyChanged("dea_zip__v");
                }
            }
        }

        private string _DEAZip4;
        /// <summary>
        /// dea_zip_4__v is stored apart from dea_zip__v.
        /// </summary>
        public string dea_zip_4__v
        {
            get { return _DEAZip4; }
            set
            {
                if (_DEAZip4 != value)
                {
                    _DEAZip4 = value;
                    RaisePropertyChanged("dea_zip_4__v");
                }
            }
        }

        private string _DEA;
        /// <summary>
        /// The license number is stored as given, with no format check.
        /// </summary>
        public string dea__v
        {
            get { return this._DEA; }
            set
            {
                if (this._DEA != value)
                {
                    this._DEA = value;
                    this.RaisePropertyChanged("dea__v");
                }
            }
        }

        private string _ASSMCA;
        /// <summary>
        /// This is stored as given, with no format check in this class.
        /// </summary>
        public string assmca__v
        {
            get { return this._ASSMCA; }
            set
            {
                if (this._ASSMCA != value)
                {
                    this._ASSMCA = value;
                    this.RaisePropertyChanged("assmca__v");
                }
            }
        }

        private DateTime? _DEAExpiration;
        /// <summary>
        /// Comparison is by ticks, so changing only the Kind of the date is silent.
        /// </summary>
        public DateTime? dea_expiration_date__v
        {
            get { return this._DEAExpiration; }
            set
            {
                if (this._DEAExpiration != value)
                {
                    this._DEAExpiration = value;
                    this.RaisePropertyChanged("dea_expiration_date__v");
                }
            }
        }

        //shipcds
        public string ship_cds__v { get; set; }

        public DateTime? ship_cds_expiration_date__v { get; set; }

        //ship dea

        private string _shipASSMCA;
        /// <summary>
        /// This follows the same guarded-setter pattern as assmca__v.
        /// </summary>
        public string ship_assmca__v
        {
            get { return this._shipASSMCA; }
            set
            {
                if (this._shipASSMCA != value)
                {
                    this._shipASSMCA = value;
                    this.RaisePropertyChanged("ship_assmca__v");
                }
            }
        }

        private string _shipDEA;
        /// <summary>
        /// The ship license number is stored as given.
        /// </summary>
        public string ship_dea__v
        {
            get { return this._shipDEA; }
            set
            {
                if (this._shipDEA != value)
                {
                    this._shipDEA = value;
                    this.RaisePropertyChanged("ship_dea__v");
                }
            }
        }


        private DateTime? _shipDEAExpiration;
        /// <summary>
        /// A null expiry and a set expiry differ, so clearing the date notifies.
        /// </summary>
        public DateTime? ship_dea_expiration_date__v
        {
            get { return this._shipDEAExpiration; }
            set
            {
                if (this._shipDEAExpiration != value)
                {
                    this._shipDEAExpiration = value;
                    this.RaisePropertyChanged("ship_dea_expiration_date__v");
                }
            }
        }

        /// <summary>
        /// With no access modifier, this field is private by default. It starts as "".
        /// </summary>
        string _stateDistributor = string.Empty;
        public string state_distributor__v
        {
            get { return _stateDistributor; }
            set
            {
                // This setter notifies on every assignment, even when the value is unchanged,
                // unlike most setters in this class.
                _stateDistributor = value;
                RaisePropertyChanged("state_distributor__v");
            }
        }

        private DateTime? _state_distributor_expiration_date;
        /// <summary>
        /// Unlike state_distributor__v, this expiry setter only notifies on a real change.
        /// </summary>
        public DateTime? state_distributor_expiration_date__v
        {
            get { return this._state_distributor_expiration_date; }
            set
            {
                if (this._state_distributor_expiration_date != value)
                {
                    this._state_distributor_expiration_date = value;
                    this.RaisePropertyChanged("state_distributor_expiration_date__v");
                }
            }
        }

        /// <summary>
        /// This is private by default and starts as "", like _stateDistributor.
        /// </summary>
        string _shipStateDistributor = string.Empty;
        /// <summary>
        /// Like state_distributor__v, this setter notifies on every assignment, even a repeat of
        /// the current value.
        /// </summary>
        public string ship_state_distributor__v
        {
            get { return _shipStateDistributor; }
            set
            {
                _shipStateDistributor = value;
                RaisePropertyChanged("ship_state_distributor__v");
            }
        }

        private DateTime? _ship_state_dist_exp_date;
        /// <summary>
        /// This expiry uses the guarded pattern, so a repeat value is silent.
        /// </summary>
        public DateTime? ship_state_distributor_exp_date__v
        {
            get { return this._ship_state_dist_exp_date; }
            set
            {
                if (this._ship_state_dist_exp_date != value)
                {
                    this._ship_state_dist_exp_date = value;
                    this.RaisePropertyChanged("ship_state_distributor_exp_date__v");
                }
            }
        }

        #region signature related fields
        //Signature
        private string _signature_page_display_name__v;
        /// <summary>
        /// ClearSignature sets this to "", not null, so after clearing it reads empty.
        /// </summary>
        public string signature_page_display_name__v
        {
            get { return this._signature_page_display_name__v; }
            set
            {
                if (this._signature_page_display_name__v != value)
                {
                    this._signature_page_display_name__v = value;
                    this.RaisePropertyChanged("signature_page_display_name__v");
                }
            }
        }

        private DateTime? _signatureDate;
        /// <summary>
        /// This one date drives IsSigned, blocks IsDeleteable and makes ToStampSalutation true.
        /// SignNow and SignRemote set it, and ClearSignature sets it to null.
        /// </summary>
        public DateTime? signature_date__v
        {
            get { return this._signatureDate; }
            set
            {
                if (this._signatureDate != value)
                {
                    this._signatureDate = value;
                    this.RaisePropertyChanged("signature_date__v");
                }
            }
        }

        private string _signature;
        /// <summary>
        /// ClearSignature sets this to null, while signature_page_image__v is set to "".
        /// </summary>
        public string signature__v
        {
            get { return this._signature; }
            set
            {
                if (this._signature != value)
                {
                    this._signature = value;
                    this.RaisePropertyChanged("signature__v");
                }
            }
        }

        private bool _signatureCapturedRemotely;
        /// <summary>
        /// SignRemote sets this to the opposite of its async flag. ClearSignature leaves it
        /// unchanged.
        /// </summary>
        public bool signature_captured_remotely__v
        {
            get { return _signatureCapturedRemotely; }
            set
            {
                if (_signatureCapturedRemotely != value)
                {
                    _signatureCapturedRemotely = value;
                    RaisePropertyChanged("signature_captured_remotely__v");
                }
            }
        }

        private bool _signatureCapturedShareLink;
        /// <summary>
        /// SignRemote sets this to true for asynchronous signatures only. No method in this class
        /// sets it back to false.
        /// </summary>
        public bool signature_captured_share_link__v
        {
            get { return _signatureCapturedShareLink; }
            set
            {
                SetProperty(ref this._signatureCapturedShareLink, value);
            }
        }

        private bool _signatureCapturedQrCode;
        /// <summary>
        /// No method in this class writes this flag. It changes only through outside assignment.
        /// </summary>
        public bool signature_captured_qr_code__v
        {
            get { return _signatureCapturedQrCode; }
            set
            {
                SetProperty(ref this._signatureCapturedQrCode, value);
            }
        }

        private string _remoteSignatureAttendeeName;
        /// <summary>
        /// SignRemote writes the signee's name here, and ClearSignature leaves it in place.
        /// </summary>
        public string remote_signature_attendee_name__v
        {
            get { return _remoteSignatureAttendeeName; }
            set
            {
                if (_remoteSignatureAttendeeName != value)
                {
                    _remoteSignatureAttendeeName = value;
                    RaisePropertyChanged("remote_signature_attendee_name__v");
                }
            }
        }

        private string _signatureRequest_UUID;
        /// <summary>
        /// Any non-blank value makes IsDeleteable return false. ClearSignature does not reset it,
        /// so clearing a signature does not by itself allow deletion.
        /// </summary>
        public string signature_request_uuid__v
        {
            get { return _signatureRequest_UUID; }
            set
            {
                if (this._signatureRequest_UUID != value)
                {
                    this._signatureRequest_UUID = value;
                    this.RaisePropertyChanged("signature_request_uuid__v");
                }
            }
        }

        private string _disclaimer;
        /// <summary>
        /// ClearSignature resets this to "".
        /// </summary>
        public string disclaimer__v
        {
            get { return this._disclaimer; }
            set
            {
                if (this._disclaimer != value)
                {
                    this._disclaimer = value;
                    this.RaisePropertyChanged("disclaimer__v");
                }
            }
        }

        private string _signaturePageImage;
        /// <summary>
        /// ClearSignature resets this to "", not null.
        /// </summary>
        public string signature_page_image__v
        {
            get { return this._signaturePageImage; }
            set
            {
                if (this._signaturePageImage != value)
                {
                    this._signaturePageImage = value;
                    this.RaisePropertyChanged("signature_page_image__v");
                }
            }
        }

        private bool _requestReceipt;
        /// <summary>
        /// ClearSignature sets this back to false but leaves receipt_email__v untouched.
        /// </summary>
        public bool request_receipt__v
        {
            get { return this._requestReceipt; }
            set
            {
                if (this._requestReceipt != value)
                {
                    this._requestReceipt = value;
                    this.RaisePropertyChanged("request_receipt__v");
                }
            }
        }

        private string _receipt_email__v;
        /// <summary>
        /// The address is stored as given, with no format check in this class.
        /// </summary>
        public string receipt_email__v
        {
            get { return this._receipt_email__v; }
            set
            {
                if (this._receipt_email__v != value)
                {
                    this._receipt_email__v = value;
                    this.RaisePropertyChanged("receipt_email__v");
                }
            }
        }

        #endregion

        /// <summary>
        /// Signed means only that a signature date exists. The signature image, page and remote
        /// flags are not consulted.
        /// </summary>
        public bool IsSigned()
        {
            // If ClearSignature has run, this date is null, so the call reads as unsigned even if
            // remote capture flags are still set.
            return signature_date__v != null;
        }

        /// <summary>
        /// Only the exact text "submitted__v" counts. Other spellings, such as "Submitted__v",
        /// count as not submitted.
        /// </summary>
        public bool IsSubmitted()
        {
            // The status comparison is an exact, case-sensitive ordinal match, and a null status
            // counts as not submitted.
            if (call2_status__v != null && call2_status__v.Equals("submitted__v"))
                return true;

            return false;
        }

        public override string GetNewName()
        {
            // The new name comes entirely from the helper with the "newC" prefix argument. Its
            // format is decided there.
            return DatabaseNewNameHelpers.getNewName("newC");
        }

        /// <summary>
        /// This resets the local signature fields. Some are set to null and others to empty
        /// strings. The remote capture flags, attendee name and request uuid are left as they are.
        /// </summary>
        public void ClearSignature()
        {
            // Each reset goes through its property setter, so every field that actually changes
            // raises its own notification, one field at a time.
            this.signature_date__v = null;
            this.signature__v = null;
            this.signature_page_image__v = string.Empty;
            this.request_receipt__v = false;
            this.disclaimer__v = string.Empty;
            this.signature_page_display_name__v = string.Empty;
            // signature_timestamp__v is an auto-property, so clearing it raises no notification,
            // unlike the fields above.
            this.signature_timestamp__v = null;
        }

        /// <summary>
        /// signature_date__v notifies through its setter, and signature_timestamp__v, an
        /// auto-property, is written silently right after.
        /// </summary>
        public void SignNow(DateTime? signDateTime = null)
        {
            // A null argument falls back to DateTime.Now, which is local time rather than UTC.
            // Callers that pass a value decide its kind themselves.
            this.signature_date__v = signDateTime.HasValue ? signDateTime : DateTime.Now;
            // Environment.TickCount is the number of milliseconds since system start held in an
            // int, and it turns negative after about 24.9 days of uptime. Masking with
            // Int32.MaxValue clears the sign bit so the result is never negative. The stored value
            // is whole seconds since system start, not since the Unix epoch. For example,
            // 90,061,500 ms becomes 90,061 s after truncation.
            this.signature_timestamp__v = (long)TimeSpan.FromMilliseconds(Environment.TickCount & Int32.MaxValue).TotalSeconds;
            
        }

        public void SignRemote(DateTime signDateTime, string signeeName, bool isAsyncSignature)
        {
            // An asynchronous signature is recorded as a share-link capture. Otherwise it counts
            // as captured remotely. The share-link flag is only ever set here, never cleared, so a
            // later synchronous call leaves an earlier true value in place.
            if (isAsyncSignature)
            {
                this.signature_captured_share_link__v = true;
            }    

            // With isAsyncSignature false this sets captured-remotely to true. With true it sets
            // it to false, and share link was set to true just above.
            this.signature_captured_remotely__v = !(isAsyncSignature);
            // The name is stored as given, and null is allowed.
            this.remote_signature_attendee_name__v = signeeName;                           
            // This goes through SignNow so that a remote signature gets the same date and uptime
            // timestamp as a local one.
            this.SignNow(signDateTime);
        }

        /// <summary>
        /// These private fields back properties declared further down: parent_call_mobile_id__v,
        /// parent_call__v, clm__v, agentic_call_enabled__v and parent_address__v.
        /// </summary>
        private string _parent_call_mobile_id__v;
        
        private string _parentCall;

        private bool CLM;

        /// <summary>
        /// A nullable bool gives three states, so null, false and true are told apart.
        /// </summary>
        private bool? _agenticCallEnabled;

        /// <summary>
        /// Starting as "" together with the null-to-empty rule in its setter means
        /// parent_address__v never reads null.
        /// </summary>
        private string _parentAddress = string.Empty;

        /// <summary>
        /// A submitted call is never editable, whoever owns it. Ownership is checked next, and only
        /// then does the base rule apply.
        /// </summary>
        public override bool IsEditable()
        {
            // String == compares values ordinally, so this matches the check in IsSubmitted.
            if (call2_status__v == "submitted__v")
                return false;

            // Ownership is compared by exact string equality of ids. A call owned by the current
            // user passes on to the base rule.
            if (ownerid__v != null)
            {
                // If no user info is available, userId is null, Equals returns false and the call
                // is treated as owned by someone else. Only a call with no owner at all skips this
                // check.
                if (!ownerid__v.Equals(MetadataProvider.GetUserInfo()?.userId))
                    return false;
            }
            // Only an unsubmitted call that is owned by the current user, or has no owner, reaches
            // the base rule.
            return base.IsEditable();
        }

        /// <summary>
        /// The checks run from strictest to loosest. Submitted, signed, pending remote signature
        /// request, samples under samples-on-save, and foreign owner all block deletion before the
        /// planned or saved shortcut is reached.
        /// </summary>
        public override bool IsDeleteable()
        {
            // Submission is checked first, so a submitted call is blocked even if the other fields
            // would allow deletion.
            if (call2_status__v == "submitted__v")
                return false;

            // Any signature date blocks deletion, whether it came from SignNow or SignRemote.
            if (signature_date__v != null)
                return false;

            // A request id made only of whitespace counts as no request, so it does not block
            // deletion.
            if (!string.IsNullOrWhiteSpace(signature_request_uuid__v))
                return false;

            // Sample cards block deletion only when the enable_samples_on_save__v setting is on.
            // The setting defaults to false when it is absent.
            if ((!string.IsNullOrEmpty(sample_card__v) || !String.IsNullOrEmpty(this.sample_send_card__v)) && TortenexSettings.GetBooleanWithDefault("enable_samples_on_save__v", false, "tortenex_settings__v", null))
                return false;

            // This runs after the signature and sample checks, so a foreign-owned unsigned call
            // with no samples is still blocked here.
            if (ownerid__v != null)
            {
                if (!ownerid__v.Equals(MetadataProvider.GetUserInfo()?.userId))
                    return false;
            }
            
            // Planned and saved calls return true here and bypass base.IsDeleteable entirely.
            // Every other status defers to the base rule.
            if (this.call2_status__v == "planned__v" || this.call2_status__v == "saved__v")
            {
                // For these two statuses the base rule is never consulted, even if it would refuse
                // deletion.
                return true;
            
            }
            // Calls with any other status, or none, that passed the checks above get the base
            // class decision.
            return base.IsDeleteable();
        }

        /// <summary>
        /// The status is excluded so that a cloned call does not carry over the source's state,
        /// such as submitted. The base set is extended here rather than replaced.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // Only the status name is added here. Every name already in the base set stays
                // excluded from cloning as well.
                var fieldsToNotClone = base.FieldsToNotClone;
                // HashSet.Add does nothing if the name is already present, so no duplicate entry
                // is created.
                fieldsToNotClone.Add("call2_status__v");
                return fieldsToNotClone;
            }
        }

        #region Controlling Parent Account

        /// <summary>
        /// The backing field starts as "", but SetProperty receives values as given, so null can
        /// still be stored.
        /// </summary>
        private string _controlling_parent_account__v = string.Empty;
        public string controlling_parent_account__v
        {
            get { return this._controlling_parent_account__v; }
            set
            {
                SetProperty(ref this._controlling_parent_account__v, value);
            }
        }

        #endregion

        #region Parent Call Address

        /// <summary>
        /// Unlike parent_call__v, this property turns null into "" before the change check.
        /// </summary>
        public string parent_address__v
        {
            get { return _parentAddress; }
            set
            {
                // Null is stored as an empty string, so parent_address__v never returns null.
                SetProperty(ref this._parentAddress, value ?? string.Empty);
            }
        }

        /// <summary>
        /// The parent call value is stored apart from parent_call_mobile_id__v, and neither setter
        /// updates the other.
        /// </summary>
        public string parent_call__v
        {
            get { return this._parentCall; }
            set
            {
                if (this._parentCall != value)
                {
                    this._parentCall = value;
                    this.RaisePropertyChanged("parent_call__v");
                }
            }
        }

        /// <summary>
        /// This uses the same guarded-setter pattern as parent_call__v.
        /// </summary>
        public string parent_call_mobile_id__v
        {
            get { return _parent_call_mobile_id__v; }
            set
            {
                if (this._parent_call_mobile_id__v != value)
                {
                    this._parent_call_mobile_id__v = value;
                    this.RaisePropertyChanged("parent_call_mobile_id__v");
                }
            }
        }

        /// <summary>
        /// This is an auto-property with no notification.
        /// </summary>
        public string parent_address_id__v { get; set; }

        #endregion

        #region Caller Address


        /// <summary>
        /// clm__v and IsClmSelectedCall are separate, and setting one does not change the other.
        /// </summary>
        public bool clm__v
        {
            get { return CLM; }
            set
            {
                if (CLM != value)
                {
                    CLM = value;
                    this.RaisePropertyChanged("clm__v");
                }
            }
        }

        /// <summary>
        /// Because null differs from false, changing null to false notifies.
        /// </summary>
        public bool? agentic_call_enabled__v
        {
            get { return _agenticCallEnabled; }
            set
            {
                if (this._agenticCallEnabled != value)
                {
                    this._agenticCallEnabled = value;
                    this.RaisePropertyChanged("agentic_call_enabled__v");
                }
            }
        }


        #endregion

        #region Group Call fields

        /// <summary>
        /// This starts at 0, and the setter accepts any int, including negatives, without range
        /// checks.
        /// </summary>
        private int _attendees;
        public int attendees__v
        {
            get { return this._attendees; }
            set
            {
                if (this._attendees != value)
                {
                    this._attendees = value;
                    this.RaisePropertyChanged("attendees__v");
                }
            }
        }

        private string _attendeeType;
        /// <summary>
        /// The attendee type is stored as given.
        /// </summary>
        public string attendee_type__v
        {
            get { return this._attendeeType; }
            set
            {
                if (this._attendeeType != value)
                {
                    this._attendeeType = value;
                    this.RaisePropertyChanged("attendee_type__v");
                }
            }
        }

        private string _attendeeList;
        /// <summary>
        /// The list is kept as one string. This class does not parse or count its entries, and
        /// attendees__v is not derived from it.
        /// </summary>
        public string attendee_list__v
        {
            get { return this._attendeeList; }
            set
            {
                if (this._attendeeList != value)
                {
                    this._attendeeList = value;
                    this.RaisePropertyChanged("attendee_list__v");
                }
            }
        }


        #endregion

        #region Child Call fields

        private string _childAccount;
        /// <summary>
        /// The child account is stored apart from child_account_id__v below, and neither updates
        /// the other.
        /// </summary>
        public string child_account__v
        {
            get { return this._childAccount; }
            set
            {
                if (this._childAccount != value)
                {
                    this._childAccount = value;
                    this.RaisePropertyChanged("child_account__v");
                }
            }
        }
        /// <summary>
        /// These child account and location details are auto-properties and raise no change
        /// notification.
        /// </summary>
        public string child_account_id__v { get; set; }
        public string location_name__v { get; set; }
        public string location_id__v { get; set; }
        public string location_text__v { get; set; }
        public string ship_location__v { get; set; }

        #endregion

        #region Sample fields

        private string _detailedProducts;
        /// <summary>
        /// The product list is held as a single string and is not parsed here.
        /// </summary>
        public string detailed_products__v
        {
            get { return this._detailedProducts; }
            set
            {
                if (this._detailedProducts != value)
                {
                    this._detailedProducts = value;
                    this.RaisePropertyChanged("detailed_products__v");
                }
            }
        }

        private string _addDetail;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string add_detail__v
        {
            get { return this._addDetail; }
            set
            {
                if (this._addDetail != value)
                {
                    this._addDetail = value;
                    this.RaisePropertyChanged("add_detail__v");
                }
            }
        }

        private string _allowedProducts;
        /// <summary>
        /// This is stored as given. The in-memory Tsf_Allowed_Products_vod__x below is a separate
        /// value.
        /// </summary>
        public string allowed_products__v
        {
            get { return this._allowedProducts; }
            set
            {
                if (this._allowedProducts != value)
                {
                    this._allowedProducts = value;
                    this.RaisePropertyChanged("allowed_products__v");
                }
            }
        }

        private string _sampleCard;
        /// <summary>
        /// A non-empty sample card blocks deletion when enable_samples_on_save__v is on, and it
        /// always makes ToStampSalutation return true.
        /// </summary>
        public string sample_card__v
        {
            get { return this._sampleCard; }
            set
            {
                if (this._sampleCard != value)
                {
                    this._sampleCard = value;
                    this.RaisePropertyChanged("sample_card__v");
                }
            }
        }

        private string _sampleCardReason;
        /// <summary>
        /// The reason is stored as given and is not checked against sample_card__v.
        /// </summary>
        public string sample_card_reason__v
        {
            get { return this._sampleCardReason; }
            set
            {
                if (this._sampleCardReason != value)
                {
                    this._sampleCardReason = value;
                    this.RaisePropertyChanged("sample_card_reason__v");
                }
            }
        }

        private string _sampleSendCard;
        /// <summary>
        /// This is treated the same way as sample_card__v by IsDeleteable and ToStampSalutation.
        /// </summary>
        public string sample_send_card__v
        {
            get { return this._sampleSendCard; }
            set
            {
                if (this._sampleSendCard != value)
                {
                    this._sampleSendCard = value;
                    this.RaisePropertyChanged("sample_send_card__v");
                }
            }
        }

        /// <summary>
        /// The property is declared before its backing field, and in C# that order has no effect.
        /// </summary>
        public bool disbursement_order_created__v
        {
            get { return this._disbursement_order_created__v; }
            set
            {
                if (this._disbursement_order_created__v != value)
                {
                    this._disbursement_order_created__v = value;
                    this.RaisePropertyChanged("disbursement_order_created__v");
                }
            }
        }
        private bool _disbursement_order_created__v;

        /// <summary>
        /// This flag follows the same pattern, with its backing field declared after it.
        /// </summary>
        public bool sample_limit_transaction_created__v
        {
            get { return this._sample_limit_transaction_created__v; }
            set
            {
                if (this._sample_limit_transaction_created__v != value)
                {
                    this._sample_limit_transaction_created__v = value;
                    this.RaisePropertyChanged("sample_limit_transaction_created__v");
                }
            }
        }
        private bool _sample_limit_transaction_created__v;

        private bool _isSampledCall;
        /// <summary>
        /// This flag is stored on its own. Nothing in this class derives it from the sample cards
        /// or the call type.
        /// </summary>
        public bool is_sampled_call__v
        {
            get { return this._isSampledCall; }
            set
            {
                if (this._isSampledCall != value)
                {
                    this._isSampledCall = value;
                    this.RaisePropertyChanged("is_sampled_call__v");
                }
            }
        }

        // Restricted DEA License fields
        private string _license;
        /// <summary>
        /// The restricted license fields are stored apart from dea__v and the ship license fields.
        /// </summary>
        public string license__v
        {
            get { return this._license; }
            set
            {
                if (this._license != value)
                {
                    this._license = value;
                    this.RaisePropertyChanged("license__v");
                }
            }
        }

        private string _licenseStatus;
        /// <summary>
        /// The status is stored as text.
        /// </summary>
        public string license_status__v
        {
            get { return this._licenseStatus; }
            set
            {
                if (this._licenseStatus != value)
                {
                    this._licenseStatus = value;
                    this.RaisePropertyChanged("license_status__v");
                }
            }
        }

        private DateTime? _licenseExpirationDate;
        /// <summary>
        /// A null expiry and a set expiry differ, so clearing the date notifies.
        /// </summary>
        public DateTime? license_expiration_date__v
        {
            get { return this._licenseExpirationDate; }
            set
            {
                if (this._licenseExpirationDate != value)
                {
                    this._licenseExpirationDate = value;
                    this.RaisePropertyChanged("license_expiration_date__v");
                }
            }
        }

        #endregion

        #region Call Notes fields

        private string _credentials;
        /// <summary>
        /// The credentials are stored as given.
        /// </summary>
        public string credentials__v
        {
            get { return this._credentials; }
            set
            {
                if (this._credentials != value)
                {
                    this._credentials = value;
                    this.RaisePropertyChanged("credentials__v");
                }
            }
        }

        private string _accountPlan;
        /// <summary>
        /// Stored as given. The account_plan__v_Constant string above names this field.
        /// </summary>
        public string account_plan__v
        {
            get { return this._accountPlan; }
            set
            {
                if (this._accountPlan != value)
                {
                    this._accountPlan = value;
                    this.RaisePropertyChanged("account_plan__v");
                }
            }
        }

        private string _call_notes;
        /// <summary>
        /// String is the same type as string, so this behaves like the other string properties.
        /// </summary>
        public String call_notes__v
        {
            get { return this._call_notes; }
            set
            {
                SetProperty(ref this._call_notes, value);
            }
        }

        private string _nextCallNotes;
        /// <summary>
        /// Next-call notes are stored apart from call_notes__v and pre_call_notes__v.
        /// </summary>
        public string next_call_notes__v
        {
            get { return this._nextCallNotes; }
            set
            {
                if (this._nextCallNotes != value)
                {
                    this._nextCallNotes = value;
                    this.RaisePropertyChanged("next_call_notes__v");
                }
            }
        }

        private string _preCallNotes;
        /// <summary>
        /// This follows the guarded pattern, so a repeat value is silent.
        /// </summary>
        public string pre_call_notes__v
        {
            get { return this._preCallNotes; }
            set
            {
                if (this._preCallNotes != value)
                {
                    this._preCallNotes = value;
                    this.RaisePropertyChanged("pre_call_notes__v");
                }
            }
        }

        private string _callReminder;
        /// <summary>
        /// The reminder is stored as text, and this class does not schedule anything from it.
        /// </summary>
        public string call_reminder__v
        {
            get { return this._callReminder; }
            set
            {
                if (this._callReminder != value)
                {
                    this._callReminder = value;
                    this.RaisePropertyChanged("call_reminder__v");
                }
            }
        }    
        #endregion

        #region Expense fields

        /// <summary>
        /// A new call starts with an expense marked as incurred unless this is set to false.
        /// </summary>
        private bool _incurredExpense = true;
        /// <summary>
        /// The backing field starts as true, so setting true on a new call is silent while setting
        /// false notifies.
        /// </summary>
        public bool incurred_expense__v
        {
            get { return this._incurredExpense; }
            set
            {
                if (this._incurredExpense != value)
                {
                    this._incurredExpense = value;
                    this.RaisePropertyChanged("incurred_expense__v");
                }
            }
        }

        private int? _totalExpenseAttendeesCount;
        /// <summary>
        /// Null means no count, which is different from 0. Changing null to 0 notifies.
        /// </summary>
        public int? total_expense_attendees_count__v
        {
            get { return this._totalExpenseAttendeesCount; }
            set
            {
                if (this._totalExpenseAttendeesCount != value)
                {
                    this._totalExpenseAttendeesCount = value;
                    this.RaisePropertyChanged("total_expense_attendees_count__v");
                }
            }
        }

        private string _expenseAttendeeType;
        /// <summary>
        /// This is stored separately from attendee_type__v.
        /// </summary>
        public string expense_attendee_type__v
        {
            get { return this._expenseAttendeeType; }
            set
            {
                if (this._expenseAttendeeType != value)
                {
                    this._expenseAttendeeType = value;
                    this.RaisePropertyChanged("expense_attendee_type__v");
                }
            }
        }

        private decimal? _expense_amount;
        /// <summary>
        /// The amount goes through SetProperty. Decimal equality ignores scale, so 10.0 and 10.00
        /// count as the same amount.
        /// </summary>
        public decimal? expense_amount__v
        {
            get { return this._expense_amount; }
            set
            {
                SetProperty(ref _expense_amount, value);
            }
        }



        #endregion


        #region Cobrowse fields

        private string _cobrowse_mc_activity__v;
        /// <summary>
        /// The cobrowse fields are plain stored strings, and this class does not build or check
        /// them.
        /// </summary>
        public string cobrowse_mc_activity__v
        {
            get { return _cobrowse_mc_activity__v; }
            set
            {
                if (this._cobrowse_mc_activity__v != value)
                {
                    this._cobrowse_mc_activity__v = value;
                    this.RaisePropertyChanged("cobrowse_mc_activity__v");
                }
            }
        }

        private string _cobrowse_mc_session__v;
        /// <summary>
        /// This uses the same guarded pattern as cobrowse_mc_activity__v.
        /// </summary>
        public string cobrowse_mc_session__v
        {
            get { return _cobrowse_mc_session__v; }
            set
            {
                if (this._cobrowse_mc_session__v != value)
                {
                    this._cobrowse_mc_session__v = value;
                    this.RaisePropertyChanged("cobrowse_mc_session__v");
                }
            }
        }

        private string _cobrowse_presentation__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string cobrowse_presentation__v
        {
            get { return _cobrowse_presentation__v; }
            set
            {
                if (this._cobrowse_presentation__v != value)
                {
                    this._cobrowse_presentation__v = value;
                    this.RaisePropertyChanged("cobrowse_presentation__v");
                }
            }
        }

        private string _cobrowse_url_participant__v;
        /// <summary>
        /// The participant and presenter values below are stored separately.
        /// </summary>
        public string cobrowse_url_participant__v
        {
            get { return _cobrowse_url_participant__v; }
            set
            {
                if (this._cobrowse_url_participant__v != value)
                {
                    this._cobrowse_url_participant__v = value;
                    this.RaisePropertyChanged("cobrowse_url_participant__v");
                }
            }
        }
        private string _cobrowse_url_presenter__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string cobrowse_url_presenter__v
        {
            get { return _cobrowse_url_presenter__v; }
            set
            {
                if (this._cobrowse_url_presenter__v != value)
                {
                    this._cobrowse_url_presenter__v = value;
                    this.RaisePropertyChanged("cobrowse_url_presenter__v");
                }
            }
        }

        #endregion

        #region Remote Meeting fields

        private string _tortenex_remote_meeting_id__v;
        /// <summary>
        /// The remote meeting id is stored apart from remote_meeting__v and
        /// ms_teams_remote_meeting__v, and nothing here links them.
        /// </summary>
        public string tortenex_remote_meeting_id__v
        {
            get { return _tortenex_remote_meeting_id__v; }
            set
            {
                if (this._tortenex_remote_meeting_id__v != value)
                {
                    this._tortenex_remote_meeting_id__v = value;
                    this.RaisePropertyChanged("tortenex_remote_meeting_id__v");
                }
            }
        }
        private string _remote_meeting__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string remote_meeting__v
        {
            get { return _remote_meeting__v; }
            set
            {
                if (this._remote_meeting__v != value)
                {
                    this._remote_meeting__v = value;
                    this.RaisePropertyChanged("remote_meeting__v");
                }
            }
        }

        private string _ms_teams_remote_meeting__v;
        /// <summary>
        /// This is stored as given. RemoteMeetingType reads remote_meeting_type__v, not this field.
        /// </summary>
        public string ms_teams_remote_meeting__v
        {
            get { return _ms_teams_remote_meeting__v; }
            set
            {
                if (this._ms_teams_remote_meeting__v != value)
                {
                    this._ms_teams_remote_meeting__v = value;
                    this.RaisePropertyChanged("ms_teams_remote_meeting__v");
                }
            }
        }
        private string _remote_meeting_type__v;
        /// <summary>
        /// This string is the only storage behind the RemoteMeetingType enum property, so writing
        /// either one changes both.
        /// </summary>
        public string remote_meeting_type__v
        {
            get { return _remote_meeting_type__v; }
            set
            {
                if (this._remote_meeting_type__v != value)
                {
                    this._remote_meeting_type__v = value;
                    this.RaisePropertyChanged("remote_meeting_type__v");
                    // The enum view is derived from this string, so bindings to RemoteMeetingType
                    // are notified as well.
                    this.RaisePropertyChanged(nameof(RemoteMeetingType));
                }
            }
        }

        /// <summary>
        /// For example, a stored "engage_meeting__v" reads as Engage, while "Engage_meeting__v"
        /// reads as None because the match is exact.
        /// </summary>
        public RemoteMeetingType RemoteMeetingType
        {
            get
            {
                // Any value other than the two known strings, including null, reads as None.
                return _remote_meeting_type__v switch
                {
                    "engage_meeting__v" => RemoteMeetingType.Engage,
                    "ms_teams_meeting__v" => RemoteMeetingType.MSTeams,
                    _ => RemoteMeetingType.None
                };
            }

            set
            {
                // None, and any other enum value, maps back to a null string.
                var newValue = value switch
                {
                    RemoteMeetingType.Engage => "engage_meeting__v",
                    RemoteMeetingType.MSTeams => "ms_teams_meeting__v",
                    _ => null
                };

                // Assigning the value it already has returns early and leaves the field untouched.
                if (_remote_meeting_type__v == newValue)
                {
                    return;
                }

                // Assigning through the string property raises notifications for both
                // remote_meeting_type__v and RemoteMeetingType. For example, setting Engage when
                // the field is null stores "engage_meeting__v" and raises both.
                remote_meeting_type__v = newValue;
            }
        }

        /// <summary>
        /// The flag can only be set from inside this class.
        /// </summary>
        public bool IsEngageMeetingBlocked { get; private set; }

        #endregion

        #region Suggestion Engine
        private string _suggestion__v;
        /// <summary>
        /// Because this setter is unguarded, a repeat assignment of the same suggestion still
        /// notifies.
        /// </summary>
        public String suggestion__v
        {
            get { return this._suggestion__v; }
            set
            {
                // This setter notifies on every assignment, so setting the same suggestion again
                // still refreshes bindings.
                this._suggestion__v = value;
                this.RaisePropertyChanged("suggestion__v");
            }
        }
        #endregion

        #region State Distributor Address

        private string _state_distributor_address_id__v;
        /// <summary>
        /// The state distributor address parts use SetProperty and start as null.
        /// </summary>
        public string state_distributor_address_id__v
        {
            get { return this._state_distributor_address_id__v; }
            set
            {
                SetProperty(ref this._state_distributor_address_id__v, value);
            }
        }

        private string _state_distributor_address_line_1__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string state_distributor_address_line_1__v
        {
            get { return this._state_distributor_address_line_1__v; }
            set
            {
                SetProperty(ref this._state_distributor_address_line_1__v, value);
            }
        }

        private string _state_distributor_address_line_2__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string state_distributor_address_line_2__v
        {
            get { return this._state_distributor_address_line_2__v; }
            set
            {
                SetProperty(ref this._state_distributor_address_line_2__v, value);
            }
        }

        private string _state_distributor_city__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string state_distributor_city__v
        {
            get { return this._state_distributor_city__v; }
            set
            {
                SetProperty(ref this._state_distributor_city__v, value);
            }
        }

        private string _state_distributor_state__v;
        /// <summary>
        /// This is stored as given.
        /// </summary>
        public string state_distributor_state__v
        {
            get { return this._state_distributor_state__v; }
            set
            {
                SetProperty(ref this._state_distributor_state__v, value);
            }
        }

        private string _state_distributor_zip__v;
        /// <summary>
        /// Zip values are kept as strings, so leading zeros survive.
        /// </summary>
        public string state_distributor_zip__v
        {
            get { return this._state_distributor_zip__v; }
            set
            {
                SetProperty(ref this._state_distributor_zip__v, value);
            }
        }

        private string _state_distributor_zip_4__v;
        /// <summary>
        /// This is stored apart from state_distributor_zip__v.
        /// </summary>
        public string state_distributor_zip_4__v
        {
            get { return this._state_distributor_zip_4__v; }
            set
            {
                SetProperty(ref this._state_distributor_zip_4__v, value);
            }
        }

        #endregion

        /// <summary>
        /// sqlite-net skips properties marked Ignore, so these values live only in memory and are
        /// not stored in the local table.
        /// </summary>
        [Ignore]
        public string Tsf_Allowed_Products_vod__x { get; set; }
        /// <summary>
        /// Like Tsf_Allowed_Products_vod__x, this value is kept out of the local table by the
        /// Ignore attribute.
        /// </summary>
        [Ignore]
        public string Restricted_Product_Names_vod__x { get; set; }

        #region Sample Allocations
        /// <summary>
        /// Segmentations_vod__x is also memory-only, so it must be filled in again after a call is
        /// loaded.
        /// </summary>
        [Ignore]
        public string Segmentations_vod__x { get; set; }

        #endregion

        /// <summary>
        /// These remote CLM values are auto-properties with no notification, and this class does
        /// not derive one from another.
        /// </summary>
        public string remote_clm_presenter_url__v { get; set; }
        public string remote_clm_participant_url__v { get; set; }
        public string remote_clm_id__v { get; set; }
        public string remote_clm_uuid__v { get; set; }
        private string _medical_discussions__v;
        /// <summary>
        /// This is stored as a single string and follows the guarded-setter pattern.
        /// </summary>
        public string medical_discussions__v
        {
            get { return this._medical_discussions__v; }
            set
            {
                if (this._medical_discussions__v != value)
                {
                    this._medical_discussions__v = value;
                    this.RaisePropertyChanged("medical_discussions__v");
                }
            }
        }

        /// <summary>
        /// These are the stored call type values, and comparisons against call_type__v use these
        /// exact strings.
        /// </summary>
        public static readonly string CallType_CallOnly = "call_only__v";
        /// <summary>
        /// Because these are static readonly rather than const, code in other assemblies reads them
        /// at run time instead of copying the text in at compile time.
        /// </summary>
        public static readonly string CallType_SampleOnly = "sample_only__v";
        public static readonly string CallType_DetailOnly = "detail_only__v";
        public static readonly string CallType_DetailWithSample = "detail_with_sample__v";
        public static readonly string CallType_GroupDetail = "group_detail__v";
        public static readonly string CallType_GroupDetailwithSample = "group_detail_with_sample__v";
        public static readonly string CallType_EventDetail = "event_detail__v";
        public static readonly string CallType_EventOnly = "event_only__v";

        #region Overridden methods

        /// <summary>
        /// The salutation is stamped once a call is submitted, signed, or has either sample card
        /// filled in.
        /// </summary>
        public bool ToStampSalutation()
        {
            // For example, a call with status "saved__v", no signature date and sample_card__v "X"
            // returns true through the second check.
            if (call2_status__v == "submitted__v")
            {
                return true;
            }
            // If all three are empty and the status is not submitted, the salutation is not
            // stamped.
            return (signature_date__v != null || !string.IsNullOrEmpty(sample_card__v) || !string.IsNullOrEmpty(this.sample_send_card__v));
        }
        /// <summary>
        /// This is an auto-property with no notification, separate from clm__v.
        /// </summary>
        public bool IsClmSelectedCall { get; set; }

        /// <summary>
        /// When the formula check reports nothing, duration__v gets the constant and the base call
        /// is skipped. Other fields, and duration__v when a formula exists, go to the base class.
        /// </summary>
        public override void SetFieldDefaultValue(Field field, bool clone = false)
        {
            // Duration defaults to DEFAULT_CALL_DURATION only when the metadata gives no default
            // formula for this object type. When a formula exists, the base class evaluates it
            // instead.
            if ("duration__v".Equals(field.Name) && MetadataProvider.GetDefaultValueFormula(SObjName, field.Name, object_type__v).IsNothing(true))
            {
                // The constant is a long, which matches the long? type of duration__v.
                SetValue(field.Name, DEFAULT_CALL_DURATION);
                // Returning here keeps the base class from overwriting the constant just written.
                return;
            }
            // The clone flag is passed through unchanged.
            base.SetFieldDefaultValue(field, clone);
        }

        public override object GetFieldDefaultValue(Field field, bool clone = false)
        {
            // This must stay in step with SetFieldDefaultValue so that reading a default and
            // applying it give the same duration.
            if ("duration__v".Equals(field.Name) && MetadataProvider.GetDefaultValueFormula(SObjName, field.Name, object_type__v).IsNothing(true))
            {
                // The value is returned as a long.
                return DEFAULT_CALL_DURATION;
            }
            // Other fields, and duration__v when a formula exists, are resolved by the base class.
            return base.GetFieldDefaultValue(field, clone);
        }

        /// <summary>
        /// Each call asks the locator again, so whichever IViewCallHelper is registered at that
        /// moment handles the call.
        /// </summary>
        protected override void ViewRLItem()
        {
            // The view helper is resolved from the service locator each time this runs. If no
            // IViewCallHelper is registered, resolution fails here.
            ServiceLocator.Current.GetInstance<IViewCallHelper>().ViewCall(this);
        }


        /// <summary>
        /// This uses case-sensitive prefix matching. A null or empty name is never a pull-in field.
        /// </summary>
        public static bool IsCallPullInFields(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName)) 
                return false;
            // String.StartsWith(string) uses the current culture and matches case. For example,
            // "zvod_acc_name" passes, but "Zvod_acc_name" and "zvod_account" do not, since the
            // latter lacks the underscore after "acc".
            if (fieldName.StartsWith("zvod_acc_") || fieldName.StartsWith("zvod_tsf_") || fieldName.StartsWith("zvod_adp_") || fieldName.StartsWith("zvod_ads_"))
                return true;
            return false;
        }


        /// <summary>
        /// A zvod_ field counts as a reference only if its label has a dot past the first six
        /// characters. Entity fields and call pull-in fields are excluded. A null field returns
        /// false.
        /// </summary>
        public static bool IsZvodReferenceField(Field field)
        {
            if (field == null) 
                return false;
            // A dot index above 5 means the dot sits at position 6 or later. For example, label
            // "Account.Name" has its dot at 7 and passes, "Acc.Name" at 3 fails, and a label with
            // no dot gives -1 and fails. Name "zvod_acc_x" is still rejected as a pull-in field.
            return (field.Name.StartsWith("zvod_") 
                && field.Label.IndexOf('.') > 5 
                && !field.Name.StartsWith("zvod_Entity") 
                && !IsCallPullInFields(field.Name));
        }

        #endregion

    }
}
