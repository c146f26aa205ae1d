/*
 * Holds the string keys that code hands to a message catalog, one public const per message,
 * grouped by feature such as remote meetings, call reports, surveys, medical interests and the
 * Core 2 screens. Two key styles sit side by side. Most keys are upper-case, while the Core 2 keys
 * are lower-case and end in __v. A few keys also have a DEFAULT_ companion that holds English text
 * rather than a key. Because the class is partial, other declarations of MessageCatalogConstants
 * can add members to this type, so every name must be unique across all of them. Each member is
 * const, so its value is copied into calling code at compile time, and a changed key only reaches
 * callers once they are rebuilt.
 */
using System;

namespace SeltaVo.Settings
{
    public partial class MessageCatalogConstants
    {
        /// <summary>
        /// The stored key often differs from the constant name. For example,
        /// MSG_REMOTE_MEETING_CANNOT_START_MEETING holds CANNOT_START_REMOTE_MEETING, and
        /// MSG_REMOTE_MEETING_INVITED holds just INVITED, so trace catalog entries by value, not by
        /// name.
        /// </summary>
        public const String MSG_REMOTE_MEETING_EDIT_SAVE = "REMOTE_MEETING_EDIT_SAVE";
        public const String MSG_REMOTE_MEETING_MEET_NOW = "REMOTE_MEETING_MEET_NOW";
        public const String MSG_REMOTE_MEETING_CANNOT_START_MEETING = "CANNOT_START_REMOTE_MEETING";
        public const String MSG_REMOTE_MEETING_COPY_MEETING_INFORMATION = "COPY_MEETING_INFORMATION";
        public const String MSG_REMOTE_MEETING_ZOOM_URL = "ZOOM_URL";
        public const String MSG_REMOTE_MEETING_SCHEDULING = "REMOTE_MEETING_SCHEDULING";
        public const String MSG_REMOTE_MEETING = "REMOTE_MEETING";
        public const String MSG_REMOTE_MEETING_CANNOT_UPDATE_NAME = "CANNOT_UPDATE_MEETING_NAME";
        public const String MSG_REMOTE_MEETING_MULTIPLE_DEVICES_FOUND = "MULTIPLE_DEVICES_FOUND";
        public const String MSG_REMOTE_MEETING_SELECT_ATTENDEE_DEVICE = "SELECT_ATTENDEE_DEVICE";
        public const String MSG_REMOTE_MEETING_REMOTE_MEETING_SIGNATURE_METHOD = "REMOTE_MEETING_SIGNATURE_METHOD";
        public const String MSG_MS_TEAMS_MEETING = "MS_TEAMS_MEETING";
        public const String MSG_START_REMOTE_MEETING = "START_REMOTE_MEETING";
        public const String MSG_REMOTE_MEETING_SCHEDULE_WARNING = "REMOTE_MEETING_SCHEDULE_WARNING";

        /// <summary>
        /// The full and partial results of sending invitations are two distinct keys, not one key.
        /// </summary>
        public const String MSG_REMOTE_MEETING_INVITED = "INVITED";
        public const String MSG_REMOTE_MEETING_NOT_INVITED = "NOT_INVITED";
        public const String MSG_REMOTE_MEETING_INVITATIONS_SENT = "INVITATIONS_SENT";
        public const String MSG_REMOTE_MEETING_INVITATIONS_SENT_PARTIAL = "INVITATIONS_SENT_PARTIAL";
        
        /// <summary>
        /// In this group each value is the constant name minus its MSG_ or MSG_COMMON_ prefix. For
        /// example, MSG_COMMON_COPIED_TO_CLIPBOARD holds COPIED_TO_CLIPBOARD.
        /// </summary>
        public const String MSG_NO_FLS = "NO_FLS"; 
        public const String MSG_RETRY = "RETRY";
        public const String MSG_SIGNATURE_ACTIVE_REQUEST = "SIGNATURE_ACTIVE_REQUEST";
        public const String MSG_SIGNATURE_ACTIVE_ALERT_TITLE = "SIGNATURE_ACTIVE_ALERT_TITLE";
        public const String MSG_SUBMIT_ACTIVE_ALERT_TEXT = "SUBMIT_ACTIVE_ALERT_TEXT";
        public const String MSG_ERROR_LOST_CONNECTION = "ERROR_LOST_CONNECTION";
        public const String MSG_COMMON_COPIED_TO_CLIPBOARD = "COPIED_TO_CLIPBOARD"; 
        public const String MSG_COMMON_PLEASE_SIGN_AGAIN = "PLEASE_SIGN_AGAIN"; 
        /// <summary>
        /// CONTINUE here and continue__v below are different key strings in the two styles, so
        /// using one in place of the other names a different entry.
        /// </summary>
        public const String MSG_COMMON_CONTINUE = "CONTINUE"; 

	    /// <summary>
	    /// Core 2 message keys (VAULTCRM scope)
	    /// </summary>
	    public const String MSG_VAULTCRM_COMMON_COPY = "copy__v";
        /// <summary>
        /// Each value is the lower-case word with __v appended, so MSG_VAULTCRM_COMMON_SAVE holds
        /// save__v.
        /// </summary>
        public const String MSG_VAULTCRM_COMMON_SAVE = "save__v";
        public const String MSG_VAULTCRM_COMMON_CANCEL = "cancel__v";
        public const String MSG_VAULTCRM_COMMON_REMOVE = "remove__v";
        public const String MSG_VAULTCRM_COMMON_CONTINUE = "continue__v";
        public const String MSG_VAULTCRM_COMMON_REMOVE_KEY_STAKEHOLDER = "remove_key_stakeholder__v";
        public const String MSG_VAULTCRM_COMMON_DEFAULT_ERROR_MESSAGE = "default_error_message__v";
        /// <summary>
        /// The name uses MSG_CORE_ rather than MSG_VAULTCRM_COMMON_, but the value keeps the __v
        /// style. It differs from remove_key_stakeholder__v above only by its _name part.
        /// </summary>
        public const String MSG_CORE_REMOVE_KEY_STAKEHOLDER_NAME = "remove_key_stakeholder_name__v";

        /// <summary>
        /// AFFILIATION_EXISTS is a separate key from DUPLICATE_AFFILIATION further down, which also
        /// has its own DEFAULT_ text.
        /// </summary>
        public const String MSG_SN_AFFILIATION_ERROR = "AFFILIATION_ERROR";
        public const String MSG_SN_AFFILIATION_EXISTS = "AFFILIATION_EXISTS";
        
        public const String MSG_COMMON_NEED_TO_AUTH = "NEED_TO_AUTH";
        public const String MSG_COMMON_DESCRIPTION = "DESCRIPTION";

        /// <summary>
        /// CallReport message catalog keys
        /// </summary>
        public const String MSG_CALLREPORT_DUAL_LICENSE_ERROR = "DUAL_LICENSE_ERROR";
        /// <summary>
        /// The values drop the CALLREPORT part of the name, so MSG_CALLREPORT_MAXIMUM_SAMPLES holds
        /// MAXIMUM_SAMPLES.
        /// </summary>
        public const String MSG_CALLREPORT_CDS_SCHEDULE_INVALID = "CDS_SCHEDULE_INVALID";
        public const String MSG_CALLREPORT_ENABLE_EXPIRATION_FILTER = "ENABLE_EXPIRATION_FILTER";
        public const String MSG_CALLREPORT_DISABLE_SIGN_BUTTON = "DISABLE_SIGN_BUTTON";
        public const String MSG_CALLREPORT_MAXIMUM_SAMPLES = "MAXIMUM_SAMPLES";
        public const String MSG_CALLREPORT_MEDICAL_DISCUSSION_REQUIRED = "MEDICAL_DISCUSSION_REQUIRED";
        public const String MSG_CALLREPORT_DISABLE_TOT_WEEKENDS = "DISABLE_TOT_WEEKENDS";
        public const String MSG_CALLREPORT_RECORD_TYPE_LABEL = "RECORD_TYPE_LABEL";
        public const String MSG_CALLREPORT_ACCOUNT_SAMPLE_PRODUCT_RESTRICTION = "ACCOUNT_SAMPLE_PRODUCT_RESTRICTION";

        /// <summary>
        /// Unlike the call report keys above, these values keep the CALL_ prefix in the stored key
        /// itself.
        /// </summary>
        public const String MSG_CALL_MEDICAL_INSIGHT_ACCOUNT = "CALL_MEDICAL_INSIGHT_ACCOUNT";
        public const String MSG_CALL_MEDICAL_INQUIRY_ACCOUNT = "CALL_MEDICAL_INQUIRY_ACCOUNT";

        /// <summary>
        /// TABLET appears only in the constant names. MSG_TABLET_GO_ONLINE holds GO_ONLINE.
        /// </summary>
        public const String MSG_TABLET_NUMBER_OF_ROWS = "NUMBER_OF_ROWS";
        public const String MSG_TABLET_SHIP_TO_DEA = "SHIP_TO_DEA";
		public const String MSG_TABLET_SHIP_TO_CDS = "SHIP_TO_CDS";
        public const String MSG_TABLET_SHIP_TO_LICENSE = "SHIP_TO_LICENSE";
        public const String MSG_TABLET_SHIP_TO_STATE_DISTRIBUTOR = "SHIP_TO_STATE_DISTRIBUTOR";
        public const String MSG_TABLET_DISTRIBUTED_BY = "DISTRIBUTED_BY";
		public const String MSG_TABLET_GO_ONLINE = "GO_ONLINE";
        public const String MSG_TABLET_DOCUMENTS = "DOCUMENTS";
        /// <summary>
        /// The value keeps mixed case as written, Enable_Signature_Graphic_Picklist, unlike the
        /// upper-case keys around it.
        /// </summary>
        public const String MSG_TABLET_ENABLE_SIGNATURE_GRAPHIC_PICKLIST = "Enable_Signature_Graphic_Picklist";
        public const String MSG_TABLET_ENABLE_SAMPLE_DISTRIBUTED_BY_SIG = "ENABLE_SAMPLE_DISTRIBUTED_BY_SIG";
		public const String MSG_TABLET_DISABLE_MI_SIGN_BUTTON = "DISABLE_MI_SIGN_BUTTON";
		public const String MSG_TABLET_SYNC_WARN_INTERVAL = "SYNC_WARN_INTERVAL";
        public const String MSG_TABLET_ANALYTIC_ACCOUNT_CAP = "ANALYTIC_ACCOUNT_CAP";
        public const String MSG_TABLET_SELECT_SIGNEE = "SELECT_SIGNEE";

        /// <summary>
        /// Medical Edit Expiration Message
        /// </summary>
        public const String MSG_MEDICAL_EDIT_EXPIRATION_DATE = "EDIT_EXPIRATION_DATE";

        /// <summary>
        /// Message Catalog strings for multiselect filters
        /// </summary>
        public const String MSG_MULTISELECT_FILTER_ALL = "View_All";
        /// <summary>
        /// Like View_All above, this value is stored in mixed case exactly as written.
        /// </summary>
        public const String MSG_MULTISELECT_FILTER_SELECTED = "View_Selected";

        /// <summary>
        /// The value is the generic MENU_TITLE, and the coaching report scope appears only in the
        /// constant name.
        /// </summary>
        public const String MSG_COACHING_REPORT_MENU_TITLE = "MENU_TITLE";
        /// <summary>
        /// DEFAULT_ constants hold display text, not a key. Each one pairs by suffix with the MSG_
        /// key on the line above, here MENU_TITLE.
        /// </summary>
        public const String DEFAULT_COACHING_REPORT_MENU_TITLE = "Coaching Reports";

        /// <summary>
        /// These validation messages come in MSG_/DEFAULT_ pairs with matching suffixes.
        /// MSG_TABLET_SOI_ONLY_ONE_FROM holds the key ONLY_ONE_FROM, and
        /// DEFAULT_TABLET_SOI_ONLY_ONE_FROM holds the matching English sentence, so a new rule in
        /// this set follows the same pairing.
        /// </summary>
        public const String MSG_TABLET_SOI_ONLY_ONE_FROM = "ONLY_ONE_FROM";
        public const String DEFAULT_TABLET_SOI_ONLY_ONE_FROM = "Only one From Account or From Contact is allowed";
        
        public const String MSG_TABLET_SOI_ONLY_ONE_TO = "ONLY_ONE_TO";
        public const String DEFAULT_TABLET_SOI_ONLY_ONE_TO = "Only one To Account or To Contact is allowed";

        public const String MSG_TABLET_SOI_MUST_HAVE_FROM = "MUST_HAVE_FROM";
        public const String DEFAULT_TABLET_SOI_MUST_HAVE_FROM = "You must specify a From Account or From Contact";

        public const String MSG_TABLET_SOI_MUST_HAVE_TO = "MUST_HAVE_TO";
        public const String DEFAULT_TABLET_SOI_MUST_HAVE_TO = "You must specify a To Account or To Contact";

        /// <summary>
        /// The constant name says DUPLICATED, but the stored key is DUPLICATE_AFFILIATION.
        /// </summary>
        public const String MSG_TABLET_SOI_DUPLICATED_AFFILIATION = "DUPLICATE_AFFILIATION";
        public const String DEFAULT_TABLET_SOI_DUPLICATED_AFFILIATION = "The specific affiliation already exists";

        /// <summary>
        /// The keys read SELF_AFFILIATED_ACCOUNT and SELF_AFFILIATED_CONTACT while the constant
        /// names read TO_FROM_SAME_, so searching by value is the way to find these from a catalog
        /// entry.
        /// </summary>
        public const String MSG_TABLET_SOI_TO_FROM_SAME_ACCOUNT = "SELF_AFFILIATED_ACCOUNT";
        public const String DEFAULT_TABLET_SOI_TO_FROM_SAME_ACCOUNT = "From Account and To Account cannot be the same.";

        public const String MSG_TABLET_SOI_TO_FROM_SAME_CONTACT = "SELF_AFFILIATED_CONTACT";
        public const String DEFAULT_TABLET_SOI_TO_FROM_SAME_CONTACT = "From Contact and To Contact cannot be the same.";

		public const String MSG_MIN_CHARS = "MIN_CHARS";

        /// <summary>
        /// IPAD appears only in the constant names. MSG_IPAD_CAPTURE_PHOTO holds CAPTURE_PHOTO.
        /// </summary>
        public const String MSG_IPAD_CAPTURE_PHOTO = "CAPTURE_PHOTO";
        public const String MSG_IPAD_MAKE_PRIMARY = "MAKE_PRIMARY";
        public const String MSG_IPAD_PHOTO_LIBRARY = "PHOTO_LIBRARY";

        public const String MSG_IPAD_SAMPLE_LOT_QTY_WARNING_TEXT = "SAMPLE_LOT_QTY_WARNING_TEXT";
        public const String MSG_IPAD_SAMPLE_LOT_EXP_WARNING_TEXT = "SAMPLE_LOT_EXP_WARNING_TEXT";
        public const String MSG_IPAD_VIEW_ACCOUNT = "VIEW_ACCOUNT";

        public const String MSG_MULTICHANNEL_ALL_PRODUCTS = "ALL_PRODUCTS";
        public const String MSG_UNABLE_TO_LOAD_PAGE = "UNABLE_TO_LOAD_PAGE";

        public const String MSG_EM_NO_EVENT_CONFIG = "NO_EVENT_CONFIG";
        public const String MSG_EM_CONNECTION_REQUIRED = "CONNECTION_REQUIRED";
        /// <summary>
        /// These two names lack the MSG_ prefix. EM_ENABLE_TESTING_WINDOWS also keeps EM_ in its
        /// value, while the MSG_EM_ keys around it drop it.
        /// </summary>
        public const String RECONNECT = "RECONNECT";
        public const String EM_ENABLE_TESTING_WINDOWS = "EM_ENABLE_TESTING_WINDOWS";
        public const String MSG_EM_END_TIME_BEFORE_START_TIME = "END_TIME_BEFORE_START_TIME";

        /// <summary>
        /// Survey values drop SURVEYS from the name. MSG_SURVEYS_SURVEYS_SELECT_TEMPLATE repeats
        /// the word, so its value still carries it once, as SURVEYS_SELECT_TEMPLATE.
        /// </summary>
        public const String MSG_SURVEYS_DAYS_TILL_END_DATE = "DAYS_TILL_END_DATE";
        public const String MSG_SURVEYS_EXPIRES = "EXPIRES";
        public const String MSG_SURVEYS_EXPIRES_TOMORROW = "EXPIRES_TOMORROW";
        public const String MSG_SURVEYS_EXPIRES_TODAY = "EXPIRES_TODAY";
        public const String MSG_SURVEYS_OPEN_SURVEY = "OPEN_SURVEY";
        public const String MSG_SURVEYS_SELECT_COACHING_REPORT = "SELECT_COACHING_REPORT";
        public const String MSG_SURVEYS_SURVEY_START_DATE_ERROR = "SURVEY_START_DATE_ERROR";
        public const String MSG_SURVEYS_RESTRICTED_PRODUCT_EXECUTION_ERROR = "RESTRICTED_PRODUCT_EXECUTION_ERROR";
        public const String MSG_SURVEYS_NO_CHANNEL_ERROR = "NO_CHANNEL_ERROR";
        public const String MSG_SURVEYS_CHANNEL_ERROR = "CHANNEL_ERROR";
        public const String MSG_SURVEYS_REQUIRED_QUESTION_ERROR = "REQUIRED_QUESTION_ERROR";
        public const String MSG_SURVEYS_SURVEYS_SELECT_TEMPLATE = "SURVEYS_SELECT_TEMPLATE";
        public const String MSG_SURVEYS_UPDATE_RECURRING_SURVEY = "UPDATE_RECURRING_SURVEY";
        public const String MSG_SURVEYS_REQUIRED_QUESTION_IFRAME_ERROR = "REQUIRED_QUESTION_IFRAME_ERROR";

        public const String MSG_CLM_PRESENTATION_GROUPING = "CLM_PRESENTATION_GROUPING";

        public const String MSG_MEDICAL_SELECT_CATEGORIES = "SELECT_CATEGORIES";
        public const String MSG_MEDICAL_TEXT_NO_INTEREST = "TEXT_NO_INTEREST";
		public const String MSG_MEDICAL_ADD_INTEREST = "ADD_INTEREST";
		public const String MSG_MEDICAL_NEW_DOCUMENTED_INTEREST = "NEW_DOCUMENTED_INTEREST";
        public const String MSG_MEDICAL_MANAGE_DOCUMENTED_INTEREST = "MANAGE_DOCUMENTED_INTEREST";
        public const String MSG_MEDICAL_DOCUMENTED_INTEREST = "DOCUMENTED_INTEREST";
        /// <summary>
        /// The value is EXPIRE_TODAY, while MSG_SURVEYS_EXPIRES_TODAY holds EXPIRES_TODAY, so the
        /// two differ by one letter.
        /// </summary>
        public const String MSG_MEDICAL_EXPIRE_TODAY = "EXPIRE_TODAY";
        public const String MSG_MEDICAL_NO_EXPIRATION = "NO_EXPIRATION";
        public const String MSG_MEDICAL_CURRENT_EXPIRATION = "CURRENT_EXPIRATION";
        public const String MSG_MEDICAL_RENEW_TO = "RENEW_TO";
        public const String MSG_MEDICAL_TODAY = "TODAY";
        /// <summary>
        /// Holds EXPIRES, the same string as MSG_SURVEYS_EXPIRES, so the two constants are equal
        /// values under different names.
        /// </summary>
        public const String MSG_MEDICAL_EXPIRES = "EXPIRES";
        public const String MSG_MEDICAL_VIEW_DETAILS = "VIEW_DETAILS";
        public const String MSG_MEDICAL_MANAGE_INTERESTS = "MANAGE_INTERESTS";

		// Core2 Entity master detail
		public const String MSG_CORE2_ACCOUNT_PROFILING = "account_profiling__v";
		/// <summary>
		/// From account_profiling__v above to the end of this group, every value uses the
		/// lower-case __v style, and the values are in alphabetical order. For example,
		/// no_templates__v sorts before not_started__v because an underscore comes before t.
		/// </summary>
		public const String MSG_CORE2_ADD_COLUMN = "add_column__v";
		public const String MSG_CORE2_ALL_FIELDS_MUST_BE_FILLED = "all_fields_must_be_filled__v";
		public const String MSG_CORE2_CANCEL_WITHOUT_SAVING = "cancel_without_saving__v";
		public const String MSG_CORE2_CHANGES_LOST = "changes_lost__v";
		public const String MSG_CORE2_DUE = "due__v";
		public const String MSG_CORE2_EDITED = "edited__v";
		public const String MSG_CORE2_INFORMATION = "information__v";
		public const String MSG_CORE2_LAST_EDITED = "last_edited__v";
		public const String MSG_CORE2_LEAVE_COMMENT = "leave_comment__v";
		public const String MSG_CORE2_NO_ACCOUNTS_DISPLAY = "no_accounts_display__v";
		public const String MSG_CORE2_NO_TEMPLATES = "no_templates__v";
		public const String MSG_CORE2_NOT_STARTED = "not_started__v";
		public const String MSG_CORE2_ONLY_SHOW_EDITED = "only_show_edited__v";
		public const String MSG_CORE2_PICKLIST_VALUE = "picklist_value__v";
		public const String MSG_CORE2_PREVIEW = "preview__v";
		public const String MSG_CORE2_PROFILING_ERROR = "profiling_error__v";
		public const String MSG_CORE2_READ_ONLY = "read_only__v";
		public const String MSG_CORE2_SEARCH_ACCOUNT = "search_account__v";
		public const String MSG_CORE2_SELECT_FIELD = "select_field__v";
		public const String MSG_CORE2_SELECT_OBJECT = "select_object__v";
		public const String MSG_CORE2_SELECT_OBJECT_FIRST = "select_object_first__v";
		public const String MSG_CORE2_STATUS = "status__v";
		public const String MSG_CORE2_TEMPLATE_CANNOT_BE_SAVED = "template_cannot_be_saved__v";
		public const String MSG_CORE2_TEXT = "text__v";
		public const String MSG_CORE2_TRY_ADJUSTING_FILTERS = "try_adjusting_filters__v";
        // Core2 Data Filtering
		public const String MSG_VAULTCRM_COMMON2_Filtered = "selected_filters__v";

		// Engage Vault Meetings - Not Sent Meeting Warnings
		public const String MSG_ENGAGEV_MEETING_NOT_SCHEDULED_WARN = "engage_meeting_not_scheduled__v";
		public const String MSG_ENGAGEV_MEETING_NOT_SCHEDULED_TITLE = "meeting_not_scheduled_title__v";
	}
}
