/*
 * Holds one sent approved email as an SObject record, with string, date, flag and counter fields
 * named after its stored columns, most backed by a private field. The constructor ties each new
 * instance to the sent_email__v object, and GetNewName builds the default name for a new record.
 * Field-name and value constants let other code refer to columns, tracking modes and statuses
 * without retyping the strings. Most setters compare the old and new value before raising a
 * notification. The FieldsToNotClone override adds to the set the base class supplies, which
 * changes what is left out when a record is copied.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Database;
namespace SeltaVo.Model
{
	/// <summary>
	/// Record for a sent approved email: every property except the last six raises a change
	/// notification only when the value actually differs, so bound views refresh once per real
	/// edit.
	/// </summary>
	public class MSentEmail : SObject
	{
		/// <summary>
		/// SObjName is set from its own literal, not from SOBJECT_NAME, so renaming one string
		/// without the other leaves them out of step.
		/// </summary>
		public MSentEmail()
		{
			// SObjName is the object name this record is stored and synced under; changing it
			// points the record at a different table.
			this.SObjName = "sent_email__v";
		}
		/// <summary>
		/// Because this is a const, callers in other assemblies get its value copied in when they
		/// are built, so a change here needs those callers rebuilt.
		/// </summary>
		public const string SOBJECT_NAME = "sent_email__v";
		/// <summary>
		/// Each FIELD_NAME constant equals the name of the property it describes; for example, this
		/// one matches the includes_clm__v property further down.
		/// </summary>
		public const string FIELD_NAME_INCLUDES_CLM = "includes_clm__v";
		public const string FIELD_NAME_AI_ASSISTED_EMAIL = "ai_assisted_email__v";
		/// <summary>
		/// Names email_group_id__v, which is a plain auto-property, so code that listens for a
		/// change under this name will never hear one.
		/// </summary>
		public const string FIELD_NAME_EMAIL_GROUP_ID__V = "email_group_id__v";
		/// <summary>
		/// Names the activity_tracking_mode__v column; the next two constants are the values that
		/// property is meant to hold, though its setter accepts any string.
		/// </summary>
		public const string FIELD_NAME_ACTIVITY_TRACKING_MODE__V = "activity_tracking_mode__v";
		// activity_tracking_mode__v values
		public const string ACTIVITY_TRACKING_ANONYMOUS = "anonymous__v";
		/// <summary>
		/// Nothing in this class checks activity_tracking_mode__v against this value or
		/// ACTIVITY_TRACKING_ANONYMOUS.
		/// </summary>
		public const string ACTIVITY_TRACKING_REGULAR = "regular__v";
		/// <summary>
		/// The result comes entirely from the helper, because this override adds nothing but its
		/// two arguments.
		/// </summary>
		public override string GetNewName()
		{
			// The "newE" prefix and the 8 are passed straight to DatabaseNewNameHelpers.getNewName
			// to form the default name of a new record.
			return DatabaseNewNameHelpers.getNewName("newE", 8);
		}
		/// <summary>
		/// LastActivityDate sits beside last_activity_date__v; the two are separate fields and
		/// setting one never updates the other.
		/// </summary>
		public DateTime? LastActivityDate { get { return this._lastActivityDate; } set { if (this._lastActivityDate != value) {this._lastActivityDate = value; RaisePropertyChanged("LastActivityDate");}}} private DateTime? _lastActivityDate;
		/// <summary>
		/// The class never reads or writes MayEdit or IsLocked itself; both start false and change
		/// only when outside code assigns them.
		/// </summary>
		public bool MayEdit { get { return this._mayEdit; } set { if (this._mayEdit != value) {this._mayEdit = value; RaisePropertyChanged("MayEdit");}}} private bool _mayEdit;
		public bool IsLocked { get { return this._isLocked; } set { if (this._isLocked != value) {this._isLocked = value; RaisePropertyChanged("IsLocked");}}} private bool _isLocked;
		/// <summary>
		/// String setters use the string != operator, which compares content ordinally. Assigning
		/// an equal string built elsewhere raises nothing, but null and an empty string count as
		/// different and do notify.
		/// </summary>
		public string account_email__v { get { return this._account_email__v; } set { if (this._account_email__v != value) {this._account_email__v = value; RaisePropertyChanged("account_email__v");}}} private string _account_email__v;
		public string account__v { get { return this._account__v; } set { if (this._account__v != value) {this._account__v = value; RaisePropertyChanged("account__v");}}} private string _account__v;
		public string approved_email_template__v { get { return this._approved_email_template__v; } set { if (this._approved_email_template__v != value) {this._approved_email_template__v = value; RaisePropertyChanged("approved_email_template__v");}}} private string _approved_email_template__v;
		/// <summary>
		/// For nullable dates, != is false only when both values are null or both hold equal
		/// DateTime values. DateTime equality compares ticks and ignores Kind, so the same ticks
		/// marked Utc and Local count as unchanged.
		/// </summary>
		public DateTime? capture_datetime__v { get { return this._capture_datetime__v; } set { if (this._capture_datetime__v != value) {this._capture_datetime__v = value; RaisePropertyChanged("capture_datetime__v");}}} private DateTime? _capture_datetime__v;
		public string detail_group__v { get { return this._detail_group__v; } set { if (this._detail_group__v != value) {this._detail_group__v = value; RaisePropertyChanged("detail_group__v");}}} private string _detail_group__v;
		public string email_config_values__v { get { return this._email_config_values__v; } set { if (this._email_config_values__v != value) {this._email_config_values__v = value; RaisePropertyChanged("email_config_values__v");}}} private string _email_config_values__v;
		public string email_config_values_file__v { get { return this._email_config_values_file__v; } set { if (this._email_config_values_file__v != value) {this._email_config_values_file__v = value; RaisePropertyChanged("email_config_values_file__v");}}} private string _email_config_values_file__v;
		public string email_content_file__v { get { return this._email_content_file__v; } set { if (this._email_content_file__v != value) {this._email_content_file__v = value; RaisePropertyChanged("email_content_file__v");}}} private string _email_content_file__v;
		public string email_fragments__v { get { return this._email_fragments__v; } set { if (this._email_fragments__v != value) {this._email_fragments__v = value; RaisePropertyChanged("email_fragments__v");}}} private string _email_fragments__v;
		/// <summary>
		/// Nothing here ties this date to sent_email_status__v, so setting a status leaves the sent
		/// date as it was.
		/// </summary>
		public DateTime? email_sent_date__v { get { return this._email_sent_date__v; } set { if (this._email_sent_date__v != value) {this._email_sent_date__v = value; RaisePropertyChanged("email_sent_date__v");}}} private DateTime? _email_sent_date__v;
		public string failure_msg__v { get { return this._failure_msg__v; } set { if (this._failure_msg__v != value) {this._failure_msg__v = value; RaisePropertyChanged("failure_msg__v");}}} private string _failure_msg__v;
		public DateTime? last_activity_date__v { get { return this._last_activity_date__v; } set { if (this._last_activity_date__v != value) {this._last_activity_date__v = value; RaisePropertyChanged("last_activity_date__v");}}} private DateTime? _last_activity_date__v;
		public string last_device__v { get { return this._last_device__v; } set { if (this._last_device__v != value) {this._last_device__v = value; RaisePropertyChanged("last_device__v");}}} private string _last_device__v;
		/// <summary>
		/// Independent of capture_datetime__v; each of the two setters raises only its own name.
		/// </summary>
		public DateTime? mc_capture_datetime__v { get { return this._mc_capture_datetime__v; } set { if (this._mc_capture_datetime__v != value) {this._mc_capture_datetime__v = value; RaisePropertyChanged("mc_capture_datetime__v");}}} private DateTime? _mc_capture_datetime__v;
		/// <summary>
		/// Nullable, unlike open_count__v and click_count__v, so "no value" stays distinct from
		/// zero.
		/// </summary>
		public long? opened__v { get { return this._opened__v; } set { if (this._opened__v != value) {this._opened__v = value; RaisePropertyChanged("opened__v");}}} private long? _opened__v;
		public string product_display__v { get { return this._product_display__v; } set { if (this._product_display__v != value) {this._product_display__v = value; RaisePropertyChanged("product_display__v");}}} private string _product_display__v;
		public string product__v { get { return this._product__v; } set { if (this._product__v != value) {this._product__v = value; RaisePropertyChanged("product__v");}}} private string _product__v;
		public string sender_email__v { get { return this._sender_email__v; } set { if (this._sender_email__v != value) {this._sender_email__v = value; RaisePropertyChanged("sender_email__v");}}} private string _sender_email__v;
		/// <summary>
		/// The setter takes any string, not only the STATUS_ values below, and != is
		/// case-sensitive, so "Sent__v" and STATUS_SENT count as different values.
		/// </summary>
		public string sent_email_status__v { get { return this._sent_email_status__v; } set { if (this._sent_email_status__v != value) {this._sent_email_status__v = value; RaisePropertyChanged("sent_email_status__v");}}} private string _sent_email_status__v;
		/// <summary>
		/// A plain bool, so an unknown consent state reads the same as false.
		/// </summary>
		public bool valid_consent_exists__v { get { return this._valid_consent_exists__v; } set { if (this._valid_consent_exists__v != value) {this._valid_consent_exists__v = value; RaisePropertyChanged("valid_consent_exists__v");}}} private bool _valid_consent_exists__v;
		/// <summary>
		/// Status values compared against sent_email_status__v. They are public static and not
		/// readonly, so any code can reassign them, and comparisons elsewhere would follow the new
		/// value.
		/// </summary>
		public static string STATUS_SAVED = "saved__v";
		public static string STATUS_DELIVERED = "delivered__v";
		public static string STATUS_SENT = "sent__v";
		public static string STATUS_SCHEDULED = "scheduled__v";
		public static string STATUS_PENDING = "pending__v";
		public static string STATUS_GROUP = "group__v";
		public static string STATUS_BOUNCED = "bounced__v";
		public static string STATUS_FAILED = "failed__v";
		public static string STATUS_DROPPED = "dropped__v";
		/// <summary>
		/// Nothing in this class orders these statuses or limits the moves between them; the setter
		/// lets any value replace any other.
		/// </summary>
		public static string STATUS_DRAFT = "draft__v";
		public static string STATUS_DISCARDED = "discarded__v";
		/// <summary>
		/// Non-nullable counters start at 0, so an unsent email and one never opened or clicked
		/// read the same.
		/// </summary>
		public long approved_document_views__v { get { return this._approved_document_views__v; } set { if (this._approved_document_views__v != value) {this._approved_document_views__v = value; RaisePropertyChanged("approved_document_views__v");}}} private long _approved_document_views__v;
		/// <summary>
		/// Assigning a counter the value it already holds, such as 3 to 3, raises nothing; going
		/// from 3 to 4 raises click_count__v once.
		/// </summary>
		public long click_count__v { get { return this._click_count__v; } set { if (this._click_count__v != value) {this._click_count__v = value; RaisePropertyChanged("click_count__v");}}} private long _click_count__v;
		/// <summary>
		/// Not kept in step with click_count__v: raising the count leaves this date untouched, and
		/// setting the date leaves the count as it was.
		/// </summary>
		public DateTime? last_click_date__v { get { return this._last_click_date__v; } set { if (this._last_click_date__v != value) {this._last_click_date__v = value; RaisePropertyChanged("last_click_date__v");}}} private DateTime? _last_click_date__v;
		public DateTime? last_open_date__v { get { return this._last_open_date__v; } set { if (this._last_open_date__v != value) {this._last_open_date__v = value; RaisePropertyChanged("last_open_date__v");}}} private DateTime? _last_open_date__v;
		/// <summary>
		/// Kept separate from the nullable opened__v; neither setter updates the other.
		/// </summary>
		public long open_count__v { get { return this._open_count__v; } set { if (this._open_count__v != value) {this._open_count__v = value; RaisePropertyChanged("open_count__v");}}} private long _open_count__v;
		public string territory__v { get { return this._territory__v; } set { if (this._territory__v != value) {this._territory__v = value; RaisePropertyChanged("territory__v");}}} private string _territory__v;
		/// <summary>
		/// References to other records, such as this one, are held as strings, and the setter
		/// checks neither their format nor that the record exists.
		/// </summary>
		public string related_transaction_id__v { get { return this._related_transaction_id__v; } set { if (this._related_transaction_id__v != value) {this._related_transaction_id__v = value; RaisePropertyChanged("related_transaction_id__v");}}} private string _related_transaction_id__v;
		public string medical_inquiry__v { get { return this._medical_inquiry__v; } set { if (this._medical_inquiry__v != value) {this._medical_inquiry__v = value; RaisePropertyChanged("medical_inquiry__v");}}} private string _medical_inquiry__v;
		public string call2__v { get { return this._call2__v; } set { if (this._call2__v != value) {this._call2__v = value; RaisePropertyChanged("call2__v");}}} private string _call2__v;
		public string parent_email__v { get { return this._parent_email__v; } set { if (this._parent_email__v != value) {this._parent_email__v = value; RaisePropertyChanged("parent_email__v");}}} private string _parent_email__v;
		public string key_message__v { get { return this._key_message__v; } set { if (this._key_message__v != value) {this._key_message__v = value; RaisePropertyChanged("key_message__v");}}} private string _key_message__v;
		public string suggestion__v { get { return this._suggestion__v; } set { if (this._suggestion__v != value) {this._suggestion__v = value; RaisePropertyChanged("suggestion__v");}}} private string _suggestion__v;
		/// <summary>
		/// Setting this date does not change sent_email_status__v, and nothing here links it to
		/// STATUS_SCHEDULED.
		/// </summary>
		public DateTime? scheduled_send_datetime__v { get { return this._scheduled_send_datetime__v; } set { if (this._scheduled_send_datetime__v != value) {this._scheduled_send_datetime__v = value; RaisePropertyChanged("scheduled_send_datetime__v");}}} private DateTime? _scheduled_send_datetime__v;
		/// <summary>
		/// Set apart from receipt_entity_type__v on the next line; assigning both raises two
		/// notifications, one for each name.
		/// </summary>
		public string receipt_record_id__v { get { return this._receipt_record_id__v; } set { if (this._receipt_record_id__v != value) {this._receipt_record_id__v = value; RaisePropertyChanged("receipt_record_id__v");}}} private string _receipt_record_id__v;
		public string receipt_entity_type__v { get { return this._receipt_entity_type__v; } set { if (this._receipt_entity_type__v != value) {this._receipt_entity_type__v = value; RaisePropertyChanged("receipt_entity_type__v");}}} private string _receipt_entity_type__v;
		/// <summary>
		/// The only field here with a non-null default; code reading it can rely on an empty string
		/// until something assigns null.
		/// </summary>
		public string bcc__v { get { return this._bcc__v; } set { if (this._bcc__v != value) {this._bcc__v = value; RaisePropertyChanged("bcc__v");}}} private string _bcc__v = string.Empty;
		public string content_type__v { get { return this._content_type__v; } set { if (this._content_type__v != value) {this._content_type__v = value; RaisePropertyChanged("content_type__v");}}} private string _content_type__v;
		public string event__v { get { return this._event__v; } set { if (this._event__v != value) {this._event__v = value; RaisePropertyChanged("event__v");}}} private string _event__v;
		/// <summary>
		/// The event and attendee identifiers and their mobile-id counterparts are four separate
		/// strings, and no setter fills one from another.
		/// </summary>
		public string event_attendee__v { get { return this._event_attendee__v; } set { if (this._event_attendee__v != value) {this._event_attendee__v = value; RaisePropertyChanged("event_attendee__v");}}} private string _event_attendee__v;
		public string event_mobile_id__v { get { return this._event_mobile_id__v; } set { if (this._event_mobile_id__v != value) {this._event_mobile_id__v = value; RaisePropertyChanged("event_mobile_id__v");}}} private string _event_mobile_id__v;
		public string event_attendee_mobile_id__v { get { return this._event_attendee_mobile_id__v; } set { if (this._event_attendee_mobile_id__v != value) {this._event_attendee_mobile_id__v = value; RaisePropertyChanged("event_attendee_mobile_id__v");}}} private string _event_attendee_mobile_id__v;
		public string medical_event__v { get { return this._medical_event__v; } set { if (this._medical_event__v != value) {this._medical_event__v = value; RaisePropertyChanged("medical_event__v");}}} private string _medical_event__v;
		/// <summary>
		/// Starts null and accepts any string; ACTIVITY_TRACKING_ANONYMOUS and
		/// ACTIVITY_TRACKING_REGULAR are the only named values.
		/// </summary>
		public string activity_tracking_mode__v { get { return this._activity_tracking_mode__v; } set { if (this._activity_tracking_mode__v != value) {this._activity_tracking_mode__v = value; RaisePropertyChanged("activity_tracking_mode__v");}}} private string _activity_tracking_mode__v;
		/// <summary>
		/// SetProperty stands in for the manual inequality check used above; both raise the
		/// notification only on a change.
		/// </summary>
		public bool includes_clm__v { get { return this._includes_clm__v; } set { this.SetProperty(ref this._includes_clm__v, value, "includes_clm__v");}} private bool _includes_clm__v;
		/// <summary>
		/// The name passed to SetProperty is typed again as a literal rather than taken from
		/// FIELD_NAME_AI_ASSISTED_EMAIL, so renaming one without the other splits them.
		/// </summary>
		public bool ai_assisted_email__v { get { return this._ai_assisted_email__v; } set { this.SetProperty(ref this._ai_assisted_email__v, value, "ai_assisted_email__v");}} private bool _ai_assisted_email__v;
		/// <summary>
		/// A copied record never carries over the delivery status, so a clone does not look already
		/// sent or failed. The set comes from the base property each time, and this override adds
		/// one name to it.
		/// </summary>
		public override HashSet<string> FieldsToNotClone { get { var fieldsToNotClone = base.FieldsToNotClone; fieldsToNotClone.Add("sent_email_status__v"); return fieldsToNotClone; }}
		/// <summary>
		/// These plain auto-properties raise no change notification, so a bound view will not see
		/// them change until it rebinds.
		/// </summary>
		public string subject__v { get; set; }
		public string user_input_text__v { get; set; }
		/// <summary>
		/// Nullable, so a record that was never reviewed stays distinct from one that has a review
		/// time; it starts null.
		/// </summary>
		public DateTime? review_datetime__v { get; set; }
		public string reject_reason__v { get; set; }
		public string email_source__v { get; set; }
		/// <summary>
		/// Its column name is also exposed as FIELD_NAME_EMAIL_GROUP_ID__V; like the other
		/// auto-properties here it starts null.
		/// </summary>
		public string email_group_id__v { get; set; }
	}
}
