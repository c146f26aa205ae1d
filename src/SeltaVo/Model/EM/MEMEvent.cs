/*
 * Models an event record as properties that are all assigned through the base SetProperty, and
 * exposes a read-only subset through IEMEventObjectResponding under shorter names. Venue and
 * key-contact lookups come with copy and clear methods that fill the derived display fields. The
 * venue__v and key_contact__v setters do not call these methods, so code that changes either id
 * calls the matching method separately. Start and end times reach the interface as strings through
 * LocalizationUtils, while the other interface members return a backing field directly. The
 * constructor tags each instance with the em_event__v object name.
 */
using System.Net.Http.Json;
using SeltaVo.Localization;

namespace SeltaVo.Model.EM
{
    /// <summary>
    /// Read-only event view shared by consumers of event data.
    /// </summary>
    public interface IEMEventObjectResponding : IEMObjectResponding
    {
        #region Event
        /// <summary>
        /// Times are exposed only as text; MEMEvent builds both strings with
        /// LocalizationUtils.convertSourceDatetimeToDBString.
        /// </summary>
        string StartTimeString { get; }

        string EndTimeString { get; }

        /// <summary>
        /// IsChildEvent below reads this with IsNullOrEmpty, so both null and "" mean a top-level
        /// event.
        /// </summary>
        string ParentEvent { get; }

        string ProductId { get; }

        string TopicId { get; }

        string Status { get; }

        string AccountId { get; }

        string EventIdentifier { get; }

        string EventFormatValue { get; }

        string WebinarStatus { get; }

        string ProgramTypeValue { get; }

        string Location { get; }

        string City { get; }

        string StateProvince { get; }

        /// <summary>
        /// An id taken from address__v, while Location, City and StateProvince carry text copied
        /// from a venue.
        /// </summary>
        string AddressId { get; }

        /// <summary>
        /// Default interface member: an event counts as a child whenever it has a non-empty parent
        /// id.
        /// </summary>
        public bool IsChildEvent => !string.IsNullOrEmpty(this.ParentEvent);

        #endregion


    }
    /// <summary>
    /// Event record; string fields default to empty, so view code can bind them without null
    /// checks.
    /// </summary>
    public class MEMEvent : MEMObject, IEMEventObjectResponding
    {
        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            /// <summary>
            /// No property in this class is named event_topic__v; topic__v is the field backed
            /// here.
            /// </summary>
            public const string registration_form = "registration_form__v";
            public const string venue = "venue__v";
            public const string vendor = "vendor__v";
            public const string topic = "topic__v";
            public const string event_topic = "event_topic__v";
        }

        /// <summary>
        /// Member names match stored status values, so ToString() on a member gives the stored
        /// value.
        /// </summary>
        public enum EMEventStatus { approved__v, canceled__v, canceled_processed__v, closed__v, pending_approval__v, rejected__v, requested__v };
        /// <summary>
        /// Member names match stored action values such as those in MEMEventAction.action_type__v.
        /// </summary>
        public enum Action { attendee_reconciliation__v, cancel_event__v, generate_invitations__v, generate_sign_in__v, preview_event_qr_code__v, recall_approval_request__v, record_a_call__v, reschedule__v, schedule_engage__v, send_email__v, start_webinar__v, submit_for_approval__v, unlock__v, view_signatures__v };

        #region Event

        /// <summary>
        /// Reference fields default to "" rather than null, so an unset lookup reads as an empty
        /// string.
        /// </summary>
        private string _event_configuration__v = string.Empty;
        public string event_configuration__v
        {
            get => _event_configuration__v;
            set => base.SetProperty(ref _event_configuration__v, value);
        }

        /// <summary>
        /// Unlike the times, the start date is not part of the interface and has no string form
        /// here.
        /// </summary>
        private DateTime? _start_date__v;
        public DateTime? start_date__v
        {
            get => _start_date__v;
            set => base.SetProperty(ref _start_date__v, value);
        }

        /// <summary>
        /// Start and end times are kept apart from start_date__v; both feed the DB-format strings
        /// below.
        /// </summary>
        private DateTime? _start_time__v;
        public DateTime? start_time__v
        {
            get => _start_time__v;
            set => base.SetProperty(ref _start_time__v, value);
        }

        /// <summary>
        /// Nothing here checks that the end time falls after start_time__v.
        /// </summary>
        private DateTime? _end_time__v;
        public DateTime? end_time__v
        {
            get => _end_time__v;
            set => base.SetProperty(ref _end_time__v, value);
        }

        /// <summary>
        /// A new event starts with "" here, so IsChildEvent is false until a parent id is assigned.
        /// </summary>
        private string _parent_event__v = string.Empty;
        public string parent_event__v
        {
            get => _parent_event__v;
            set => base.SetProperty(ref _parent_event__v, value);
        }

        private string _product__v = string.Empty;
        public string product__v
        {
            get => _product__v;
            set => base.SetProperty(ref _product__v, value);
        }

        private string _topic__v = string.Empty;
        public string topic__v
        {
            get => _topic__v;
            set => base.SetProperty(ref _topic__v, value);
        }

        private string _registration_form__v = string.Empty;
        public string registration_form__v
        {
            get => _registration_form__v;
            set => base.SetProperty(ref _registration_form__v, value);
        }

        /// <summary>
        /// Stored as text and never converted to EMEventStatus here, so comparisons use a member's
        /// name.
        /// </summary>
        private string _em_event_status__v = string.Empty;
        public string em_event_status__v
        {
            get => _em_event_status__v;
            set => base.SetProperty(ref _em_event_status__v, value);
        }

        private string _account__v = string.Empty;
        public string account__v
        {
            get => _account__v;
            set => base.SetProperty(ref _account__v, value);
        }

        private string _event_identifier__v = string.Empty;
        public string event_identifier__v
        {
            get => _event_identifier__v;
            set => base.SetProperty(ref _event_identifier__v, value);
        }

        private string _event_format__v = string.Empty;
        public string event_format__v
        {
            get => _event_format__v;
            set => base.SetProperty(ref _event_format__v, value);
        }

        private string _webinar_status__v = string.Empty;
        public string webinar_status__v
        {
            get => _webinar_status__v;
            set => base.SetProperty(ref _webinar_status__v, value);
        }

        private string _program_type__v = string.Empty;
        public string program_type__v
        {
            get => _program_type__v;
            set => base.SetProperty(ref _program_type__v, value);
        }

        /// <summary>
        /// SetDependentFieldsFromVenue writes the venue's name here, and the Location property
        /// returns it.
        /// </summary>
        private string _location__v = string.Empty;
        public string location__v
        {
            get => _location__v;
            set => base.SetProperty(ref _location__v, value);
        }

        private string _location_address__v = string.Empty;
        public string location_address__v
        {
            get => _location_address__v;
            set => base.SetProperty(ref _location_address__v, value);
        }

        private string _location_address_line_2__v = string.Empty;
        public string location_address_line_2__v
        {
            get => _location_address_line_2__v;
            set => base.SetProperty(ref _location_address_line_2__v, value);
        }

        /// <summary>
        /// Lock state of the event; defaults to unlocked.
        /// </summary>
        private bool _lock__v = false;
        /// <summary>
        /// Only stored; no setter in this class checks the lock before a field changes.
        /// </summary>
        public bool lock__v
        {
            get => _lock__v;
            set => base.SetProperty(ref _lock__v, value);
        }

        private string _city__v = string.Empty;
        public string city__v
        {
            get => _city__v;
            set => base.SetProperty(ref _city__v, value);
        }

        private string _state_province__v = string.Empty;
        public string state_province__v
        {
            get => _state_province__v;
            set => base.SetProperty(ref _state_province__v, value);
        }

        private string _postal_code__v = string.Empty;
        public string postal_code__v
        {
            get => _postal_code__v;
            set => base.SetProperty(ref _postal_code__v, value);
        }

        /// <summary>
        /// ClearVenueDependentFields leaves this and time_zone__v as they are, so clearing the
        /// venue can leave an earlier country in place.
        /// </summary>
        private string _country__v = string.Empty;
        public string country__v
        {
            get => _country__v;
            set => base.SetProperty(ref _country__v, value);
        }

        private string _time_zone__v = string.Empty;
        public string time_zone__v
        {
            get => _time_zone__v;
            set => base.SetProperty(ref _time_zone__v, value);
        }

        private string _address__v = string.Empty;
        public string address__v
        {
            get => _address__v;
            set => base.SetProperty(ref _address__v, value);
        }

        /// <summary>
        /// Holds the venue id; ClearVenueDependentFields does not reset it either, so clearing the
        /// venue also means clearing this separately.
        /// </summary>
        private string _venue__v = string.Empty;
        public string venue__v
        {
            get => _venue__v;
            set => base.SetProperty(ref _venue__v, value);
        }

        private string _vendor__v = string.Empty;
        public string vendor__v
        {
            get => _vendor__v;
            set => base.SetProperty(ref _vendor__v, value);
        }

        /// <summary>
        /// Setting this alone keeps the previous contact's name, phone and email; call
        /// SetDependentFieldsFromKeyContact after assigning it.
        /// </summary>
        private string _key_contact__v = string.Empty;
        public string key_contact__v
        {
            get => _key_contact__v;
            set => base.SetProperty(ref _key_contact__v, value);
        }

        private string _key_contact_name__v = string.Empty;
        public string key_contact_name__v
        {
            get => _key_contact_name__v;
            set => base.SetProperty(ref _key_contact_name__v, value);
        }

        private string _key_contact_phone__v = string.Empty;
        public string key_contact_phone__v
        {
            get => _key_contact_phone__v;
            set => base.SetProperty(ref _key_contact_phone__v, value);
        }

        private string _key_contact_email__v = string.Empty;
        public string key_contact_email__v
        {
            get => _key_contact_email__v;
            set => base.SetProperty(ref _key_contact_email__v, value);
        }

        /// <summary>
        /// The three attendee field settings are kept as single strings; nothing in this class
        /// splits or parses them.
        /// </summary>
        private string _account_attendee_fields__v = string.Empty;
        public string account_attendee_fields__v
        {
            get => _account_attendee_fields__v;
            set => base.SetProperty(ref _account_attendee_fields__v, value);
        }

        private string _user_attendee_fields__v = string.Empty;
        public string user_attendee_fields__v
        {
            get => _user_attendee_fields__v;
            set => base.SetProperty(ref _user_attendee_fields__v, value);
        }

        private string _contact_attendee_fields__v = string.Empty;
        public string contact_attendee_fields__v
        {
            get => _contact_attendee_fields__v;
            set => base.SetProperty(ref _contact_attendee_fields__v, value);
        }

        #endregion

        /// <summary>
        /// Copies the venue's name and address onto the event; country, time zone, venue__v and
        /// address__v are left untouched.
        /// </summary>
        public void SetDependentFieldsFromVenue(MEMVenue venue)
        {
            // A null venue throws on this first read, before any event field has changed.
            this.location__v = venue.name__v;
            this.location_address__v = venue.address__v;
            this.location_address_line_2__v = venue.address_line_2__v;
            this.city__v = venue.city__v;
            this.state_province__v = venue.state_province__v;
            this.postal_code__v = venue.postal_code__v;
        }

        /// <summary>
        /// Inverse of SetDependentFieldsFromVenue: clears exactly the same six fields, so both must
        /// change together.
        /// </summary>
        public void ClearVenueDependentFields()
        {
            // Resets to "", the same value as the field defaults, so these six fields look as they
            // do on a new event.
            this.location__v = string.Empty;
            this.location_address__v = string.Empty;
            this.location_address_line_2__v = string.Empty;
            this.city__v = string.Empty;
            this.state_province__v = string.Empty;
            this.postal_code__v = string.Empty;
        }

        /// <summary>
        /// Copies the user's contact details; key_contact__v itself is not set here.
        /// </summary>
        public void SetDependentFieldsFromKeyContact(MUser user)
        {
            // A null user throws on this first read, before any contact field has changed.
            this.key_contact_name__v = user.name__v;
            // Phone and email come from the user's __sys fields, while the name comes from
            // name__v.
            this.key_contact_phone__v = user.office_phone__sys;
            this.key_contact_email__v = user.email__sys;
        }

        /// <summary>
        /// Clears only the copied contact fields; key_contact__v is kept.
        /// </summary>
        public void ClearKeyContactDependentFields()
        {
            // Uses "" like ClearVenueDependentFields, matching the field defaults.
            this.key_contact_name__v = string.Empty;
            this.key_contact_phone__v = string.Empty;
            this.key_contact_email__v = string.Empty;
        }

        /// <summary>
        /// The base constructor runs first, so the assignment below replaces any SObjName the base
        /// set.
        /// </summary>
        public MEMEvent() : base()
        {
            // Tags the instance with the event object's API name.
            this.SObjName = "em_event__v";
        }

        /// <summary>
        /// Null times are passed through to the converter unchanged.
        /// </summary>
        public string StartTimeString => LocalizationUtils.convertSourceDatetimeToDBString(this.start_time__v);

        /// <summary>
        /// Uses the same converter as StartTimeString, so both strings share one format.
        /// </summary>
        public string EndTimeString => LocalizationUtils.convertSourceDatetimeToDBString(this.end_time__v);

        public string ParentEvent => this.parent_event__v;

        public string ProductId => this.product__v;

        public string TopicId => this.topic__v;

        /// <summary>
        /// Returns the raw status text, so it equals an EMEventStatus member's name when the stored
        /// value matches one.
        /// </summary>
        public string Status => this.em_event_status__v;

        /// <summary>
        /// Not part of IEMEventObjectResponding; reads the record type from the base object.
        /// </summary>
        public string RecordTypeId => this.object_type__v;

        public string AccountId => this.account__v;

        public string EventIdentifier => this.event_identifier__v;

        public string EventFormatValue => this.event_format__v;

        public string WebinarStatus => this.webinar_status__v;

        public string ProgramTypeValue => this.program_type__v;

        /// <summary>
        /// Holds the venue name after SetDependentFieldsFromVenue and "" after
        /// ClearVenueDependentFields.
        /// </summary>
        public string Location => this.location__v;

        public string City => this.city__v;

        public string StateProvince => this.state_province__v;

        /// <summary>
        /// Returns address__v, not location_address__v set from the venue.
        /// </summary>
        public string AddressId => this.address__v;

    }
}
