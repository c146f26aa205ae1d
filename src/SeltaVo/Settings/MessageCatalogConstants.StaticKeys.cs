/*
 * Supplies fixed string values for message lookup: category names under the MSG_CAT_ prefix,
 * message keys grouped by feature, several DEFAULT_, DEF_ and _DEF fields holding English
 * sentences (some with composite-format placeholders such as {0}), a few settings names, and two
 * int values. The type has no methods and computes nothing; each value comes from its field
 * initializer when the type is first used. The fields are public static but neither const nor
 * readonly, so callers read them at run time instead of copying them in at compile time, and any
 * assignment anywhere would change the value for every reader. Many fields in different groups
 * hold the same string, so their values compare equal even where the field names differ.
 */
using System;
namespace SeltaVo.Settings
{
	public partial class MessageCatalogConstants
	{
		/// <summary>
		/// Category names are kept exactly as written, with mixed casing, underscores, a hyphen,
		/// spaces and __v suffixes. Nothing here normalizes them, so two values whose text differs
		/// only in case, such as MSG_CAT_NETWORK and MSG_CAT_NETWORK_PASCAL, stay distinct strings
		/// under ordinal comparison.
		/// </summary>
		public static String MSG_CAT_CALLPLAN					="Callplan";
		public static String MSG_CAT_COMMON						="Common";
		public static String MSG_CAT_SCHEDULER					="Scheduler";
		public static String MSG_CAT_TRIGGER_ERROR				="TriggerError";
		public static String MSG_CAT_CALLREPORT					="CallReport";
		/// <summary>
		/// This value is the text of MSG_CAT_CALLREPORT with a MEDICAL- prefix and a hyphen. It is
		/// a separate string, not derived from that field, so changing one does not change the
		/// other.
		/// </summary>
		public static String MSG_CAT_MEDICAL_CALLREPORT			="MEDICAL-CallReport";
		public static String MSG_CAT_CALLPLANMAP				="CallPlanMap";
		public static String MSG_CAT_RATINGS					="Ratings";
		/// <summary>
		/// Holds account__v, the same string as MSG_COMMON_ACCOUNT in the common group, so this
		/// category name and that message key compare equal although they sit in different groups.
		/// </summary>
		public static String MSG_CAT_ACCOUNT					="account__v";
		public static String MSG_CAT_MYACCOUNTS					="MyAccounts";
		public static String MSG_CAT_SPHEREOFINFLUENCE			="SphereOfInfluence";
		/// <summary>
		/// Equal to MSG_COMMON_VIEW ("View"). MSG_VIEW in the view group holds upper-case "VIEW", a
		/// different string.
		/// </summary>
		public static String MSG_CAT_VIEW						="View";
		public static String MSG_CAT_ASSIGNTERR					="AssignTerritory";
		public static String MSG_CAT_TABLET						="TABLET";
		public static String MSG_CAT_CYCLEPLAN					="CyclePlan";			
		public static String MSG_CAT_ORDER_MANAGEMENT			="ORDER_MANAGEMENT";			
		public static String MSG_CAT_ACCOUNTSOUNDEX				="AccountSoundex";			
		public static String MSG_CAT_ANALYTICS					="Analytics";			
		public static String MSG_CAT_OFFICEBESTTIMES			="OfficeBestTimes";			
		public static String MSG_CAT_MANAGE_ATTENDEES			="Manage_Attendees";			
		public static String MSG_CAT_Blackberry					="Blackberry";			
		public static String MSG_CAT_IPAD						="iPad";			
		public static String MSG_CAT_PDA						="PDA";	
		public static String MSG_CAT_CLM						="CLM";	
		public static String MSG_CAT_APPROVED_EMAIL				="ApprovedEmail";	
		public static String MSG_CAT_MYSETUP					="Mysetup";	
		public static String MSG_CAT_COACHING_REPORT			="CoachingReport";	
		public static String MSG_CAT_MEDICALINQUIRY				="MEDICAL_INQUIRY";	
		/// <summary>
		/// MSG_CAT_NETWORK and the Pascal-cased field below hold "NETWORK" and "Network". They
		/// differ only in case, and both are declared, so a caller must pick the field whose exact
		/// text it needs.
		/// </summary>
		public static String MSG_CAT_NETWORK					="NETWORK";	
		public static String MSG_CAT_NETWORK_PASCAL				="Network";	
		public static String MSG_CAT_CALENDAR					="CALENDAR";
		public static String MSG_CAT_SAMPLE_LIMITS				="SAMPLE_LIMITS";
		public static String MSG_CAT_ANALYTIC_ADMIN				="ANALYTIC_ADMIN";
		public static String MSG_CAT_SAMPLES_MGMT				="SAMPLES_MGMT";
		public static String MSG_CAT_CONTRACTS					="CONTRACTS";
		public static String MSG_CAT_SURVEYS					="Surveys";			
		public static String MSG_CAT_DCR						="DCR";			
		/// <summary>
		/// The only category value here that contains spaces.
		/// </summary>
		public static String MSG_CAT_GAS						="Global Account Search";			
		public static String MSG_CAT_WINMODERN					="WinModern";			
		public static String MSG_CAT_CALLOBJECTIVE				="CallObjectives";			
		public static String MSG_CAT_MULTICHANNEL				="Multichannel";		
		public static String MSG_CAT_ENGAGE						="Engage";			
		public static String MSG_CAT_LOOKUPSERVER               ="LOOKUPSERVER";
		public static String MSG_CAT_ADDRESS					="ADDRESS";		
		public static String MSG_CAT_API						="API";		
		public static String MSG_CAT_EM							="EVENT_MANAGEMENT";			
		public static String MSG_CAT_USER_DETAIL				="UserDetail";
		public static String MSG_CAT_MEDICAL					="Medical";	
		public static String MSG_CAT_SOI						="SOI";		
		public static String MSG_CAT_REMOTE_MEETING				="RemoteMeeting";		
		public static String MSG_CAT_ALIGN                      ="ALIGN";
		public static String MSG_CAT_CONSENTCAPTURE             ="ConsentCapture";
		public static String MSG_CAT_AOC                        ="AOC";		
		public static String MSG_CAT_ACCOUNT_PLAN               ="ACCOUNT_PLAN";		
		public static String MSG_CAT_FIELD_REPORTING			="FieldReporting";
		public static String MSG_CAT_SALESDATA					="SalesData";
		public static String MSG_CAT_CONCUR						="Concur";
		public static String MSG_CAT_INVENTORY_MANAGEMENT		="Inventory_Management";		
		public static String MSG_CAT_MOBILECRMAPP				="MobileCRMApp";
		/// <summary>
		/// These lower-case values end in __v, unlike the older PascalCase and upper-case category
		/// names above. MSG_CAT_CORE2 and MSG_CAT_CORE2__V both hold core2__v, so either field
		/// gives the same category, and editing one without the other would make them differ.
		/// </summary>
		public static String MSG_CAT_VAULTCRM_COMMON			="vaultcrm_common__v";
		public static String MSG_CAT_VAULTCRM_COMMON2			="vaultcrm_common2__v";
		public static String MSG_CAT_CORE						="core__v";
		public static String MSG_CAT_CORE2						="core2__v";
		public static String MSG_CAT_CORE3						="core3__v";
		public static String MSG_CAT_ENGAGELINK					="EngageLink";
		public static String MSG_CAT_SYNC						="Sync";
		public static String MSG_CAT_OPTIONS					="Options";
		public static String MSG_CAT_CONTENT					="CONTENT";
		public static String MSG_CAT_MODELUPDATE				="ModelUpdate";
		/// <summary>
		/// approved_email__v is a different string from MSG_CAT_APPROVED_EMAIL ("ApprovedEmail");
		/// the two fields are not aliases of each other.
		/// </summary>
		public static String MSG_CAT_APPROVED_EMAIL_V			="approved_email__v";
		public static String MSG_CAT_CORE2__V					="core2__v";
		public static String MSG_CAT_STAKEHOLDER_NAVIGATOR		="STAKEHOLDER_NAVIGATOR";
		/// <summary>
		/// engage__v differs from MSG_CAT_ENGAGE ("Engage") in both case and suffix, so the two
		/// category values never compare equal.
		/// </summary>
		public static String MSG_CAT_ENGAGE__V					="engage__v";

		//Core2 Message Constants
		//Layout Rules message id
		public static String MSG_CORE2_LAYOUT_RULES_HID_ALL_FIELDS = "layout_rules_hid_all_fields__v";

		// Settings parameters message strings
		public static String MSG_CORE2_QUIT_VAULT_CRM			  = "quit_vault_crm__v";
		/// <summary>
		/// These keys follow the lower-case __v style of core2__v and not the upper-case style of
		/// most message keys in this type.
		/// </summary>
		public static String MSG_CORE2_OPEN_MEDIA_TAB_BEFORE_PRESENTING = "open_media_tab_before_presenting__v";
		public static String MSG_CORE2_TAB_IS_UNAVAILABLE_IN_CALL = "tab_is_unavailable_in_call__v";
		public static String MSG_CORE2_TAB_IS_UNAVAILABLE_IN_MEDIA_SESSION = "tab_is_unavailable_in_media_session__v";
		public static String MSG_CORE2_GO_TO_MAIN_APP			   = "go_to_main_app__v";
		public static String MSG_CORE2_MEDIA_SESSION_INITIATED	  = "media_session_initiated__v";
		public static String MSG_CORE2_END_SESSION = "end_session__v";
		public static String MSG_CORE2_PRES_NOT_AVAILABLE_IN_MEDIA_SESSION = "pres_not_available_in_media_session__v";
		public static String MSG_CORE2_INVALID_SENT_PLATFORM = "invalid_sent_platform__v";
		
		//MS365
		public static String MSG_MS365_SIGNIN_TITLE			  	  = "sign_in_to_microsoft__v";
		/// <summary>
		/// Same string as MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT_BODY, just as the title field above
		/// equals MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT. Either field yields the same key.
		/// </summary>
		public static String MSG_MS365_SIGNIN_BODY			  	  = "sign_in_to_microsoft_body__v";

		/// <summary>
		/// SIGN_IN and NOT_NOW also appear as MSG_SCHEDULER_SIGN_IN and MSG_SCHEDULER_NOT_NOW, so
		/// these two pairs compare equal.
		/// </summary>
		public static String MSG_SIGN_IN				= "SIGN_IN";
		public static String MSG_NOT_NOW				= "NOT_NOW";

		//Office Best Times
		public static String MSG_OFFICEBEST_TITLE				= "L_TITLE";

		//Remote Meeting
		public static String MSG_REMOTE_MEETING_END_MEETING = "END_MEETING";
		/// <summary>
		/// Remote meeting keys are short upper-case words, and several are generic enough to match
		/// keys from other groups. FROM, TO, APPLY and RESET equal the MSG_COMMON_ fields of the
		/// same names, so a value alone does not show which group it was taken from.
		/// </summary>
		public static String MSG_REMOTE_MEETING_CONTINUE_MEETING = "CONTINUE_MEETING";
		public static String MSG_REMOTE_MEETING_STOP_SHARE = "STOP_SHARE";
		public static String MSG_REMOTE_MEETING_END_MEETING_WARNING = "END_MEETING_WARNING";
		public static String MSG_REMOTE_MEETING_ATTENDEE_MAX_ERROR = "ATTENDEE_MAX_ERROR";
		public static String MSG_REMOTE_MEETING_PARTICIPANTS = "PARTICIPANTS";
		public static String MSG_REMOTE_MEETING_PARTICIPANTS_WINDOW_TITLE = "PARTICIPANTS_WINDOW_TITLE";
		public static String MSG_REMOTE_MEETING_MUTE_ALL = "MUTE_ALL";
		public static String MSG_REMOTE_MEETING_UNMUTE_ALL = "UNMUTE_ALL";
		public static String MSG_REMOTE_MEETING_LOWER_ALL_HANDS = "LOWER_ALL_HANDS";
		public static String MSG_REMOTE_MEETING_CHAT = "CHAT";
		public static String MSG_REMOTE_MEETING_EVERYONE = "EVERYONE";
		public static String MSG_REMOTE_MEETING_HOST = "HOST";
		public static String MSG_REMOTE_MEETING_ME = "ME";
		public static String MSG_REMOTE_MEETING_SEND_TO = "SEND_TO";
		public static String MSG_REMOTE_MEETING_ENTER_CHAT_INSTRUCTIONS = "ENTER_CHAT_INSTRUCTIONS";
		public static String MSG_REMOTE_MEETING_SEND = "SEND";
		public static String MSG_REMOTE_MEETING_CHAT_RECEIVED_FROM = "CHAT_RECEIVED_FROM";
		/// <summary>
		/// FROM equals MSG_COMMON_FROM. It differs from MSG_FROM_WORD in the sphere of influence
		/// group, which holds FROM_WORD.
		/// </summary>
		public static String MSG_REMOTE_MEETING_FROM = "FROM";
		public static String MSG_REMOTE_MEETING_TO = "TO";
		public static String MSG_REMOTE_MEETING_PRIVATE_CHAT = "PRIVATE_CHAT";
		public static String MSG_REMOTE_MEETING_PRIVATELY_CHAT = "PRIVATELY_CHAT";
		public static String MSG_REMOTE_MEETING_MEETING_OPTIONS = "MEETING_OPTIONS";
		public static String MSG_REMOTE_MEETING_LOCK_MEETING = "LOCK_MEETING";
		public static String MSG_REMOTE_MEETING_MUTE_PARTICIPANTS_ON_ENTRY = "MUTE_PARTICIPANTS_ON_ENTRY";
		public static String MSG_REMOTE_MEETING_PLAY_ENTER_EXIT_CHIME = "PLAY_ENTER_EXIT_CHIME";
		/// <summary>
		/// Unlike its upper-case neighbours, this value is mixed case with a _vod suffix, and it
		/// must be matched letter for letter.
		/// </summary>
		public static String MSG_REMOTE_MEETING_OCCURRED = "Meeting_Occurred_vod";
		public static String MSG_REMOTE_MEETING_SEND_INVITE_BUTTON = "SEND_INVITE_BUTTON";
		public static String MSG_REMOTE_MEETING_JOIN_BUTTON = "JOIN_BUTTON";
		public static String MSG_REMOTE_MEETING_JOIN_REMOTE_MEETING = "JOIN_REMOTE_MEETING";
		public static String MSG_REMOTE_MEETING_MS_TEAMS_PASSCODE = "MS_TEAMS_PASSCODE";
		public static String MSG_REMOTE_MEETING_SCHEDULE_ENGAGE_MEETING = "SCHEDULE_ENGAGE_MEETING";
		public static String MSG_REMOTE_MEETING_REMOTE_MEETING_SCHEDULE = "REMOTE_MEETING_SCHEDULE";
		public static String MSG_REMOTE_MEETING_SCHEDULE_MS_TEAMS_MEETING = "SCHEDULE_MS_TEAMS_MEETING";
		public static String MSG_REMOTE_MEETING_MS_TEAMS_MEETING = "MS_TEAMS_MEETING";
		public static String MSG_REMOTE_MEETING_SCHEDULE_MEETING = "SCHEDULE_MEETING";
		public static String MSG_REMOTE_MEETING_SCHEDULING_FAILED = "SCHEDULING_FAILED";
		public static String MSG_REMOTE_MEETING_SCHEDULING_FAILED_ENGAGE = "SCHEDULING_FAILED_ENGAGE";
		public static String MSG_REMOTE_MEETING_SCHEDULING_FAILED_MS_TEAMS = "SCHEDULING_FAILED_MS_TEAMS";
		public static String MSG_REMOTE_MEETING_SWITCH_TO_ENGAGE_MEETING = "SWITCH_TO_ENGAGE_MEETING";
		public static String MSG_REMOTE_MEETING_SWITCH_TO_MS_TEAMS_MEETING = "SWITCH_TO_MS_TEAMS_MEETING";
		public static String MSG_REMOTE_MEETING_SWITCH_TO_ENGAGE_ALERT_TITLE = "SWITCH_TO_ENGAGE_ALERT_TITLE";
		public static String MSG_REMOTE_MEETING_SWITCH_TO_MS_TEAMS_ALERT_TITLE = "SWITCH_TO_MS_TEAMS_ALERT_TITLE";
		public static String MSG_REMOTE_MEETING_SWITCH_TO_ENGAGE_ALERT = "SWITCH_TO_ENGAGE_ALERT";
		public static String MSG_REMOTE_MEETING_SWITCH_TO_MS_TEAMS_ALERT = "SWITCH_TO_MS_TEAMS_ALERT";
		public static String MSG_REMOTE_MEETING_MS_TEAMS_MEETING_INVITE = "MS_TEAMS_MEETING_INVITE";
		public static String MSG_REMOTE_MEETING_ADD_MICROSOFT_TEAMS_FAILURE = "ADD_MICROSOFT_TEAMS_FAILURE";
		public static String MSG_REMOTE_MEETING_ADD_MICROSOFT_TEAMS_SUCCESSFUL = "ADD_MICROSOFT_TEAMS_SUCCESSFUL";
		public static String MSG_REMOTE_MEETING_CLICK_HERE_TO_JOIN_THE_MEETING = "CLICK_HERE_TO_JOIN_THE_MEETING";
		public static String MSG_REMOTE_MEETING_COPY_INVITE_LINK = "COPY_INVITE_LINK";
		/// <summary>
		/// Holds COPY_INVITE_LINK, the same string as MSG_REMOTE_MEETING_COPY_INVITE_LINK just
		/// above, so the two fields can be used interchangeably.
		/// </summary>
		public static String MSG_REMOTE_COPY_INVITE_LINK = "COPY_INVITE_LINK";
		public static String MSG_REMOTE_MEETING_COPY_LINK_ENGAGE = "COPY_LINK_ENGAGE";
		public static String MSG_REMOTE_MEETING_MEETING_ID_ENGAGE = "MEETING_ID_ENGAGE";
		public static String MSG_REMOTE_MEETING_QR_CODE = "QR_CODE";
		/// <summary>
		/// APPLY and RESET here equal MSG_COMMON_APPLY and MSG_COMMON_RESET.
		/// </summary>
		public static String MSG_REMOTE_MEETING_APPLY = "APPLY";
		public static String MSG_REMOTE_MEETING_RESET = "RESET";
		public static String MSG_SEND_INVITATIONS_PROMPT = "SEND_INVITATIONS_PROMPT";

		// Cycle Plan Messages
		public static String MSG_CYCLE_PLAN_ABBR_PLANNED = "ABBR_PLANED";
		/// <summary>
		/// Field names and values need not match letter for letter: the planned abbreviation field
		/// above holds ABBR_PLANED. Each ABBR_ value is used exactly as written.
		/// </summary>
		public static String MSG_CYCLE_PLAN_ABBR_ACTUAL = "ABBR_ACTUAL";
		public static String MSG_CYCLE_PLAN_ABBR_REMAINING = "ABBR_REMAINING";
		public static String MSG_CYCLE_PLAN_ABBR_REMAINING_SCHEDULE = "ABBR_REMAINING_SCHEDULE";
		public static String MSG_CYCLE_PLAN_ABBR_SCHEDULED = "ABBR_SCHEDULED";

		// Assign Territories Log Message Keys
		public static String MSG_ASSIGNTERR_EXCLUD = "Excluded";
		/// <summary>
		/// Assign-territory keys begin in PascalCase (Excluded, AssignFailed, NoPermission) and
		/// continue in upper snake case from LOG_HEADER onward. NoPermission here and NO_PERMISSION
		/// in MSG_ASSIGNTERR_NO_PERMISSION are two different strings.
		/// </summary>
		public static String MSG_ASSIGNTERR_FAIL = "AssignFailed";
		public static String MSG_ASSIGNTERR_NOPERM = "NoPermission";
		public static String MSG_ASSIGNTERR_NOADD = "AddNotFound";
		/// <summary>
		/// CustomFieldMismatch and CustomFieldsMismatch on the next field differ by one letter and
		/// are separate keys.
		/// </summary>
		public static String MSG_ASSIGNTERR_CFM = "CustomFieldMismatch";
		public static String MSG_ASSIGNTERR_CFSM = "CustomFieldsMismatch";
		public static String MSG_ASSIGNTERR_UNKNOWNZIP = "UnknownZip";
		public static String MSG_ASSIGNTERR_LOG_HEADER = "LOG_HEADER";
		public static String MSG_ASSIGNTERR_TIMESTAMP = "TIMESTAMP";
		/// <summary>
		/// MASS_DESCR1 and MASS_DESCR2 are independent keys. The digit belongs to the key text, and
		/// nothing here joins the parts.
		/// </summary>
		public static String MSG_ASSIGNTERR_MASS_DESCR1 = "MASS_DESCR1";
		public static String MSG_ASSIGNTERR_MASS_DESCR2 = "MASS_DESCR2";
		public static String MSG_ASSIGNTERR_TEST_DESCR = "TEST_DESCR";
		public static String MSG_ASSIGNTERR_MASS_ASSIGN = "MASS_ASSIGN";
		public static String MSG_ASSIGNTERR_TEST_ASSIGN = "TEST_ASSIGN";
		public static String MSG_ASSIGNTERR_SFDC_TERRMGMT = "SFDC_TERRMGMT";
		public static String MSG_ASSIGNTERR_TERR_HEADER = "TERR_HEADER";
		public static String MSG_ASSIGNTERR_TEST_TITLE = "TEST_TITLE";
		public static String MSG_ASSIGNTERR_MASS_TITLE = "MASS_TITLE";
		public static String MSG_ASSIGNTERR_TERR_TITLE = "TERR_TITLE";
		public static String MSG_ASSIGNTERR_TERR_WORKING = "TERR_WORKING";
		public static String MSG_ASSIGNTERR_EMAIL_SUBJECT = "EMAIL_SUBJECT";
		public static String MSG_ASSIGNTERR_REBUILD_TITLE = "REBUILD_TITLE";
		/// <summary>
		/// The three REBUILD_DESCR keys are separate values like the MASS_DESCR pair above. The
		/// trailing digit is part of each string.
		/// </summary>
		public static String MSG_ASSIGNTERR_REBUILD_DESCR1 = "REBUILD_DESCR1";
		public static String MSG_ASSIGNTERR_REBUILD_DESCR2 = "REBUILD_DESCR2";
		public static String MSG_ASSIGNTERR_REBUILD_DESCR3 = "REBUILD_DESCR3";
		public static String MSG_ASSIGNTERR_REBUILD_BTN = "REBUILD_BTN";
		public static String MSG_ASSIGNTERR_REBUILD_WORKING = "REBUILD_WORKING";
		public static String MSG_ASSIGNTERR_JOB_COMPLETE = "JOB_COMPLETE";
		public static String MSG_ASSIGNTERR_CREATED_RULE = "CREATED_RULE";
		public static String MSG_ASSIGNTERR_FAILED_RULE = "FAILED_RULE";
		public static String MSG_ASSIGNTERR_FAILED_RULE_ITEM = "FAILED_RULE_ITEM";
		public static String MSG_ASSIGNTERR_DELETE_ERROR = "DELETE_ERROR";
		public static String MSG_ASSIGNTERR_CREATE_RULE_START = "CREATE_RULE_START";
		public static String MSG_ASSIGNTERR_DELETE_RULE = "DELETE_RULE";
		public static String MSG_ASSIGNTERR_DELETE_RULE_START = "DELETE_RULE_START";
		public static String MSG_ASSIGNTERR_NOT_PROCESSED = "NOT_PROCESSED";
		/// <summary>
		/// NO_PERMISSION equals MSG_COMMON_NO_PERMISSION, while MSG_ASSIGNTERR_NOPERM holds the
		/// PascalCase NoPermission.
		/// </summary>
		public static String MSG_ASSIGNTERR_NO_PERMISSION = "NO_PERMISSION";
		public static String MSG_ASSIGNTERR_LOG_START = "LOG_START";
		public static String MSG_ASSIGNTERR_LOG_FINISH = "LOG_FINISH";

		// Call Plan Messages
		public static String MSG_CALLPLAN_ADDPRECALL = "Add pre-call notes.";
		/// <summary>
		/// Call plan values are readable English words and phrases with spaces, capitals and, in
		/// the pre-call notes entry, a trailing full stop, rather than upper snake keys. Such text
		/// must be matched with its spacing and punctuation intact.
		/// </summary>
		public static String MSG_CALLPLAN_ENTERLOC = "Enter Location";
		public static String MSG_CALLPLAN_CALL = "Call";
		public static String MSG_CALLPLAN_CALLS = "Calls";
		public static String MSG_CALLPLAN_CALLWEEK = "Calls This Week";
		public static String MSG_CALLPLAN_CALLTODAY = "Calls Today";
		public static String MSG_CALLPLAN_CALLSTOMORROW = "Calls Tomorrow";
		public static String MSG_CALLPLAN_COPY = "Copy";
		public static String MSG_CALLPLAN_MYCALLS = "My Calls";
		public static String MSG_CALLPLAN_PLANNEDCALLS = "Planned Calls";
		public static String MSG_CALLPLAN_REFRESH = "Refresh";
		public static String MSG_CALLPLAN_THISWEEK = "This Week";
		public static String MSG_CALLPLAN_SCHEDULING = "Scheduling";
		public static String MSG_CALLPLAN_SCHEDULE = "Schedule";
		public static String MSG_CALLPLAN_SEARCH = "Search";
		public static String MSG_CALLPLAN_MYMAPS = "MyMaps";
		public static String MSG_SCHED_NEW_ACT = "SCHED_NEW_ACT";
		/// <summary>
		/// MSG_SCHED_NEW_ACT and MSG_MAPSDOWN sit in the call plan group without the CALLPLAN part
		/// in their names. MapsDown keeps the PascalCase style of its neighbours.
		/// </summary>
		public static String MSG_MAPSDOWN = "MapsDown";
		public static String MSG_CALLPLAN_SEARCHING = "Searching";
		public static String MSG_CALLPLAN_ACCOUNTREQUIRED = "AccountRequired";

		// Scheduler Messages
		public static String MSG_SCHEDULER_SCHEDULER_GRID = "SCHEDULER_GRID";
		/// <summary>
		/// Scheduler keys mix upper snake case with lower-case __v values, and several repeat keys
		/// declared elsewhere.
		/// </summary>
		public static String MSG_SCHEDULER_ONE_WEEK = "ONE_WEEK";
		public static String MSG_SCHEDULER_TWO_WEEKS = "TWO_WEEKS";
		public static String MSG_SCHEDULER_EXTERNAL_CALENDARS = "EXTERNAL_CALENDARS";
		public static String MSG_SCHEDULER_INTERNAL_CALENDARS = "INTERNAL_CALENDARS";
		/// <summary>
		/// These two values equal the MS365 sign-in fields, and microsoft_outlook__v and
		/// crm_calendars__v follow the same lower-case __v style.
		/// </summary>
		public static String MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT = "sign_in_to_microsoft__v";
		public static String MSG_SCHEDULER_SIGN_IN_TO_MICROSOFT_BODY = "sign_in_to_microsoft_body__v";
		public static String MSG_SCHEDULER_MICROSOFT_OUTLOOK = "microsoft_outlook__v";
		public static String MSG_SCHEDULER_CRM_CALENDARS = "crm_calendars__v";
		public static String MSG_SCHEDULER_SIGN_IN_MICROSOFT_365 = "SIGN_IN_MICROSOFT_365";
		public static String MSG_SCHEDULER_UPDATE_MICROSOFT_CREDENTIALS = "UPDATE_MICROSOFT_CREDENTIALS";
		public static String MSG_SCHEDULER_SIGN_IN = "SIGN_IN";
		public static String MSG_SCHEDULER_LATER = "LATER";
		public static String MSG_SCHEDULER_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK = "REFRESH_TO_VIEW_MICROSOFT_OUTLOOK";
		/// <summary>
		/// refresh__v is a different string from REFRESH, which MSG_SYNC_REFRESH and
		/// MSG_TABLET_REFRESH hold.
		/// </summary>
		public static String MSG_SCHEDULER_REFRESH = "refresh__v";
		public static String MSG_SCHEDULER_MY_TEAM = "MY_TEAM";
		public static String MSG_SCHEDULER_MY_CALENDARS = "MY_CALENDARS";
		/// <summary>
		/// This key and the calendar-added and refresh-to-view keys around it equal the
		/// MSG_COMMON_MICROSOFT_ fields of the same suffix.
		/// </summary>
		public static String MSG_SCHEDULER_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW = "MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW";
		public static String MSG_SCHEDULER_MICROSOFT_OUTLOOK_CALENDAR_ADDED = "MICROSOFT_OUTLOOK_CALENDAR_ADDED";
		public static String MSG_SCHEDULER_MICROSOFT_AUTH_FAILED_TITLE = "MICROSOFT_AUTH_FAILED_TITLE";
		public static String MSG_SCHEDULER_NOT_NOW = "NOT_NOW";
		
		// Sphere of Influence Messages
		public static String MSG_DETAIL_WORD				= "DETAIL_WORD";
		/// <summary>
		/// Sphere of influence keys mostly end in _WORD. The _N and _1 pairs below are two separate
		/// keys each, and nothing in this type chooses between them.
		/// </summary>
		public static String MSG_SHOW_ACCOUNTS_WORD			= "SHOW_ACCOUNTS_WORD";
		public static String MSG_GET_DIR_WORD				= "GET_DIR_WORD";
		public static String MSG_GET_DIR_MULTI_WORD			= "GET_DIR_MULTI_WORD";
		public static String MSG_SHOW_WORD					= "SHOW_WORD";
		public static String MSG_HIDE_WORD					= "HIDE_WORD";
		public static String MSG_ERROR_WORD					= "ERROR_WORD";
		public static String MSG_ERRORS_WORD				= "ERRORS_WORD";
		public static String MSG_FROM_WORD					= "FROM_WORD";
		public static String MSG_TO_WORD					= "TO_WORD";
		/// <summary>
		/// ADD_NOT_MAPPED and ADDS_NOT_MAPPED differ by one letter and are distinct keys.
		/// </summary>
		public static String MSG_ADD_NOT_MAPPED				= "ADD_NOT_MAPPED";
		public static String MSG_ADDS_NOT_MAPPED			= "ADDS_NOT_MAPPED";
		public static String MSG_R_U_SURE_CANCEL			= "R_U_SURE_CANCEL";
		public static String MSG_MUST_ENTER_FROM			= "MUST_ENTER_FROM";
		public static String MSG_MUST_ENTER_TO				= "MUST_ENTER_TO";
		public static String MSG_MUST_ONE_DAY				= "MUST_ONE_DAY";	
		public static String MSG_NOT_ENOUGH_POINTS			= "NOT_ENOUGH_POINTS";	
		/// <summary>
		/// DAYS_TILL_DUE_N and DAYS_TILL_DUE_1 are stored separately; any choice between them by
		/// count is made outside this type.
		/// </summary>
		public static String MSG_DAYS_TILL_DUE_N			= "DAYS_TILL_DUE_N";	
		public static String MSG_DAYS_TILL_DUE_1			= "DAYS_TILL_DUE_1";	
		/// <summary>
		/// DAYS_OVERDUE_N and DAYS_OVERDUE_1 equal MSG_CALLOBJECTIVE_DAYS_OVERDUE_N and _1, so the
		/// two groups share these keys.
		/// </summary>
		public static String MSG_DAYS_OVERDUE_N				= "DAYS_OVERDUE_N";	
		public static String MSG_DAYS_OVERDUE_1				= "DAYS_OVERDUE_1";

		// Actual Sync Message constants
		public static String MSG_SYNC_REFRESH							= "REFRESH";
		/// <summary>
		/// MSG_SYNC_REFRESH holds REFRESH, the same string as MSG_TABLET_REFRESH, and
		/// MSG_SYNC_VIEW_ERRORS equals MSG_CALLREPORT_VIEW_ERRORS.
		/// </summary>
		public static String MSG_SYNC_LAST_REFRESH_TIMESTAMP			= "LAST_REFRESH_TIMESTAMP";
		public static String MSG_SYNC_VIEW_ERRORS						= "VIEW_ERRORS";
		public static String MSG_CONNECTION_REQUIRED_ERROR				= "CONNECTION_REQUIRED_ERROR";
		/// <summary>
		/// NO_CONNECTION3 equals MSG_TABLET_NO_CONNECTION3. It is distinct from NO_CONNECTION and
		/// NO_CONNECTION2, which the tablet group also declares.
		/// </summary>
		public static String MSG_NO_CONNECTION3							= "NO_CONNECTION3";
		public static String MSG_SYNC_FAILED							= "SYNC_FAILED";

		// Common Message Constants
		public static String MSG_COMMON_FRIDAY					= "Friday";
		/// <summary>
		/// Weekday and Today values are capitalized English words, unlike most common keys.
		/// TODAY_LOWERCASE further down is a separate key, not derived from this one.
		/// </summary>
		public static String MSG_COMMON_MONDAY					= "Monday";
		public static String MSG_COMMON_SATURDAY				= "Saturday";
		public static String MSG_COMMON_SUNDAY					= "Sunday";
		public static String MSG_COMMON_THURSDAY				= "Thursday";
		public static String MSG_COMMON_TODAY					= "Today";
		public static String MSG_COMMON_TUESDAY					= "Tuesday";
		public static String MSG_COMMON_WEDNESDAY				= "Wednesday";
		/// <summary>
		/// account__v equals MSG_CAT_ACCOUNT. MSG_COMMON_ACCOUNT_LABEL below holds the plain word
		/// Account, a different string.
		/// </summary>
		public static String MSG_COMMON_ACCOUNT					= "account__v";
		public static String MSG_COMMON_ACCOUNT_LABEL			= "Account";
		/// <summary>
		/// View equals MSG_CAT_VIEW, while VIEW_ACCOUNT and VIEW_CALL are separate upper-case keys.
		/// </summary>
		public static String MSG_COMMON_VIEW					= "View";
		public static String MSG_COMMON_VIEW_ACCOUNT			= "VIEW_ACCOUNT";
		public static String MSG_COMMON_VIEW_CALL				= "VIEW_CALL";
		/// <summary>
		/// Edit and Del are mixed case. DELETE, declared further down, is upper case and therefore
		/// a different string from Del.
		/// </summary>
		public static String MSG_COMMON_EDIT					= "Edit";
		public static String MSG_COMMON_DEL						= "Del";
		public static String MSG_COMMON_NEW						= "NEW";
		public static String MSG_COMMON_CANCEL					= "CANCEL";
		public static String MSG_COMMON_TAKE_A_PHOTO			= "TAKE_A_PHOTO";
		public static String MSG_COMMON_CHOOSE_PHOTO_FROM_LIBRARY = "CHOOSE_PHOTO_FROM_LIBRARY";
		public static String MSG_COMMON_REMOVE_PHOTO			= "REMOVE_PHOTO";
		public static String MSG_COMMON_REMOVE_PHOTO_CONFIRMATION_TITLE = "REMOVE_PHOTO_CONFIRMATION_TITLE";
		public static String MSG_COMMON_REMOVE_PHOTO_CONFIRMATION_DIALOG = "REMOVE_PHOTO_CONFIRMATION_DIALOG";
		public static String MSG_COMMON_RETRY                   = "RETRY";
		public static String MSG_COMMON_SEARCH					= "SEARCH";
		public static String MSG_COMMON_GO						= "GO";
		public static String MSG_COMMON_SAVE					= "SAVE";
		public static String MSG_COMMON_SAVEAS					= "SAVE_AS";
		public static String MSG_COMMON_SUBMIT					= "SUBMIT";
		public static String MSG_COMMON_ACTION					= "ACTION";
		public static String MSG_COMMON_ACTIVITY				= "ACTIVITY";
		/// <summary>
		/// NONE and NONE_NO_DASH are separate keys; NONE also equals MSG_TABLET_NONE.
		/// </summary>
		public static String MSG_COMMON_NONE					= "NONE";
		public static String MSG_COMMON_NONE_NO_DASH			= "NONE_NO_DASH";
		public static String MSG_COMMON_DELETE					= "DELETE";
		public static String MSG_COMMON_CONFIRM_DELETE			= "CONFIRM_DELETE";
		/// <summary>
		/// This key uses the lower-case __v style, while CONFIRM_DELETE just above is upper snake
		/// case.
		/// </summary>
		public static String MSG_COMMON_DELETE_CALL_RECORD_CONFIRMATION__V			= "delete_call_record_confirmation__v";
		public static String MSG_COMMON_RECORD_TYPE_LABEL		= "RECORD_TYPE_LABEL";
		public static String MSG_COMMON_CLONE					= "CLONE";
		/// <summary>
		/// AllCompanyPhrase is also the value of MSG_COMMON_ALL_COMPANY, so both fields give the
		/// same key.
		/// </summary>
		public static String MSG_ALLCOMPANY_PHRASE				= "AllCompanyPhrase";
		public static String MSG_COMMON_UPDATE					= "UPDATE";
		public static String MSG_COMMON_HOME					= "HOME";
		public static String MSG_COMMON_REQUIREDINFO			= "REQUIRED_INFORMATION";
		public static String MSG_COMMON_NO_ACCESS				= "NO_ACCESS";
		public static String MSG_COMMON_NO_PERMISSION			= "NO_PERMISSION";
		/// <summary>
		/// Success and Failure are capitalized words, unlike MICROSOFT_AUTH_SUCCESS and similar
		/// upper-case keys.
		/// </summary>
		public static String MSG_COMMON_SUCCESS					= "Success";
		public static String MSG_COMMON_FAILURE					= "Failure";
		public static String MSG_COMMON_ERROR_INVALID			= "ERROR_INVALID_DATA";
		public static String MSG_COMMON_ERROR_REVIEW			= "ERROR_REVIEW_MSG";
		
		/// <summary>
		/// Error here equals MSG_ERROR, declared near the end of the common group; Create and
		/// Warning follow the same capitalized style.
		/// </summary>
		public static String MSG_COMMON_CREATE					= "Create";
		public static String MSG_COMMON_ERROR					= "Error";
		public static String MSG_COMMON_WARNING					= "Warning";
		public static String MSG_COMMON_ALL_COMPANY				= "AllCompanyPhrase";
		public static String MSG_COMMON_ALL						= "ALL";
		/// <summary>
		/// GOBACK and GO_BACK differ only by the underscore and are distinct keys.
		/// </summary>
		public static String MSG_COMMON_GOBACK					= "GOBACK";
		public static String MSG_COMMON_GO_BACK					= "GO_BACK";
		public static String MSG_COMMON_OK						= "OK";
		public static String MSG_COMMON_ASCENDING				= "ASCENDING";
		public static String MSG_COMMON_DESCENDING				= "DESCENDING";
		public static String MSG_COMMON_ADD						= "ADD";
		public static String MSG_COMMON_HELP					= "HELP";
		public static String MSG_COMMON_TYPE					= "TYPE";
		/// <summary>
		/// YES and NO differ from BOOL_YES and BOOL_NO, which the common group also declares.
		/// </summary>
		public static String MSG_COMMON_YES                     = "YES";
        public static String MSG_COMMON_NO					    = "NO";
        public static String MSG_COMMON_VOD                     = "VOD";
        public static String MSG_COMMON_DEPENDENT_INFO          = "DEPENDENT_INFO";
        public static String MSG_COMMON_ADD_LINE                = "ADD_LINE";
        public static String MSG_COMMON_CLOSE                    = "CLOSE";

		/// <summary>
		/// User and List are capitalized words rather than upper-case keys.
		/// </summary>
		public static String MSG_COMMON_USER                    = "User";
		public static String MSG_COMMON_LIST                    = "List";

		public static String MSG_COMMON_NO_MATCH_FOUND			= "NO_MATCH_FOUND";
		/// <summary>
		/// OverMax and UnderMin keep PascalCase inside a group that is mostly upper snake case.
		/// </summary>
		public static String MSG_COMMON_OVER_MAX                = "OverMax";
		public static String MSG_COMMON_UNDER_MIN               = "UnderMin";
		/// <summary>
		/// The field name says CALL_CONFLICT, but the value is CALL_SCHEDULE_CONFLICT; code
		/// matching catalog text must use the value.
		/// </summary>
		public static String MSG_COMMON_CALL_CONFLICT           = "CALL_SCHEDULE_CONFLICT";
		public static String MSG_COMMON_TOTAL					= "TOTAL";
		public static String MSG_COMMON_APPLY					= "APPLY";
		public static String MSG_COMMON_TITLE_SWAP_IMAGE		= "TITLE_SWAP_IMAGE";
		public static String MSG_COMMON_COMMON					= "COMMON";
		public static String MSG_COMMON_OPTIONS					= "OPTIONS";
		public static String MSG_COMMON_WEEKEND					= "WEEKEND";
		public static String MSG_COMMON_SHOW_WEEKEND			= "SHOW_WEEKEND";
		public static String MSG_COMMON_LOCATION				= "LOCATION";
		public static String MSG_COMMON_NAME					= "NAME";
		public static String MSG_COMMON_UNSAVED_WARNING			= "UNSAVED_WARNING";
		/// <summary>
		/// DELETE_OBJECT and delete_object__v are two spellings held by two fields, and they do not
		/// compare equal.
		/// </summary>
		public static String MSG_COMMON_DELETE_OBJECT			= "DELETE_OBJECT";
		public static String MSG_COMMON_DELETE_OBJECT__V		= "delete_object__v";
		/// <summary>
		/// Declared among the common keys although its name lacks COMMON.
		/// </summary>
		public static String MSG_UNLOCK_AND_EDIT				= "UNLOCK_AND_EDIT";
		public static String MSG_COMMON_PAGE_LAYOUT_TITLE		= "PAGE_LAYOUT_TITLE";
		public static String MSG_COMMON_VIEW_DETAIL				= "VIEW_DETAIL";
		public static String MSG_COMMON_DETAILING_PRIORITY		= "DETAILING_PRIORITY";
		public static String MSG_COMMON_CHANGE_WARNING			= "CHANGE_WARNING";
		public static String MSG_COMMON_NO_SEARCH_RESULTS		= "NO_SEARCH_RESULTS";
		public static String MSG_COMMON_MAXIMUM_SELECTED_ITEMS	= "MAXIMUM_SELECTED_ITEMS";
		public static String MSG_COMMON_ACCOUNT_OVERVIEW		= "ACCOUNT_OVERVIEW";
		public static String MSG_COMMON_ACCOUNT_TIMELINE		= "ACCOUNT_TIMELINE";
		public static String MSG_COMMON_CALL_OBJECTIVES			= "CALL_OBJECTIVES";
		public static String MSG_COMMON_VIEW_OVERVIEW			= "VIEW_OVERVIEW";
		public static String MSG_COMMON_TIMELINE_VIEW_MORE		= "TIMELINE_VIEW_MORE";
		/// <summary>
		/// BOOL_ALL, BOOL_YES and BOOL_NO are separate from ALL, YES and NO.
		/// </summary>
		public static String MSG_COMMON_BOOL_ALL				= "BOOL_ALL";
		public static String MSG_COMMON_BOOL_YES				= "BOOL_YES";
		public static String MSG_COMMON_BOOL_NO					= "BOOL_NO";
		public static String MSG_COMMON_BACK					= "BACK";
		public static String MSG_COMMON_FORWARD					= "FORWARD";
		public static String MSG_COMMON_TIMELINE_VIEW_EMAIL		= "TIMELINE_VIEW_EMAIL";
		public static String MSG_COMMON_ATTENDEES				= "Attendees";
		public static String MSG_COMMON_USER_ATTENDEES			= "USER_ATTENDEES";
		public static String MSG_COMMON_HIDE_INACTIVE_ADDRESSES = "HIDE_INACTIVE_ADDRESSES";
		public static String MSG_COMMON_SHOW_INACTIVE_ADDRESSES = "SHOW_INACTIVE_ADDRESSES";
		/// <summary>
		/// TODAY_LOWERCASE and YESTERDAY_LOWERCASE are distinct keys from Today; the letter case of
		/// displayed text is not produced here.
		/// </summary>
		public static String MSG_COMMON_TODAY_LOWERCASE         = "TODAY_LOWERCASE";
		public static String MSG_COMMON_YESTERDAY_LOWERCASE     = "YESTERDAY_LOWERCASE";
		public static String MSG_COMMON_AGE_DAYS_AGO            = "AGE_DAYS_AGO";
		/// <summary>
		/// Both field names end in NEW_ADD, but only the ship-to value does; the bill-to value is
		/// BILL_TO_NEW_ADDR.
		/// </summary>
		public static String MSG_COMMON_SHIP_TO_NEW_ADD         = "SHIP_TO_NEW_ADD";
		public static String MSG_COMMON_BILL_TO_NEW_ADD         = "BILL_TO_NEW_ADDR";
		public static String MSG_COMMON_FILTER_CRITERIA			= "FILTER_CRITERIA";
		/// <summary>
		/// These four fields start with MSC_ instead of MSG_, so a search for the MSG_COMMON_
		/// prefix will not find them. Their values follow the usual upper snake style.
		/// </summary>
		public static String MSC_COMMON_CLEAR_FILTER			= "CLEAR_FILTER";
		public static String MSC_COMMON_CLEAR_FILTER_CONFIRM	= "CLEAR_FILTER_CONFIRM";
		public static String MSC_COMMON_ZERO_FILTERS			= "ZERO_FILTERS";
		public static String MSC_COMMON_NOW						= "NOW";
		public static String MSG_COMMON_CONFIRM					= "CONFIRM";
		public static String MSG_COMMON_HTML_PAGE_ERROR			= "HTML_PAGE_ERROR";
		public static String MSG_COMMON_VIEW_KOL_SUMMARY		= "VIEW_KOL_SUMMARY";
		public static String MSG_COMMON_MORE					= "MORE";
		public static String MSG_COMMON_SKIP					= "SKIP";
		public static String MSG_COMMON_VIEW_TIMELINE			= "VIEW_TIMELINE";
		public static String MSG_COMMON_MY_ACTIVITIES			= "MY_ACTIVITIES";
		public static String MSG_COMMON_TIMELINE_FILTER_TIP_TEXT = "TIMELINE_FILTER_TIP_TEXT";
		public static String MSG_COMMON_PRODUCT_FILTER			= "PRODUCT_FILTER";
		public static String MSG_COMMON_SHOWING_X_OF_Y			= "SHOWING_X_OF_Y";
		public static String MSG_COMMON_SHOW_N_MORE				= "SHOW_N_MORE";
		public static String MSG_COMMON_SHOW_LESS				= "SHOW_LESS";
		public static String MSG_COMMON_PERSON_ACCOUNTS			= "PERSON_ACCOUNTS";
		public static String MSG_COMMON_BUSINESS_ACCOUNTS		= "BUSINESS_ACCOUNTS";
		public static String MSG_COMMON_PRODUCTS				= "PRODUCTS";
		public static String MSG_COMMON_RESET					= "RESET";
		public static String MSG_COMMON_SUGGESTION_NORMAL		= "SUGGESTION_NORMAL";
		public static String MSG_COMMON_SUGGESTION_URGENT		= "SUGGESTION_URGENT";
		/// <summary>
		/// ON and OFF are bare upper-case words like many common keys.
		/// </summary>
		public static String MSG_COMMON_ON						= "ON";
		public static String MSG_COMMON_OFF						= "OFF";
		public static String MSG_COMMON_SELECTED_ROWS			= "SELECTED_ROWS";
		public static String MSG_COMMON_LOAD_DATA_SWIPE_UP		= "LOAD_DATA_SWIPE_UP";
		public static String MSG_COMMON_LOAD_DATA_SWIPE_DOWN	= "LOAD_DATA_SWIPE_DOWN";
		public static String MSG_COMMON_SEARCHING				= "SEARCHING";
		public static String MSG_COMMON_RECENTS					= "RECENTS";
		public static String MSG_COMMON_SELECT					= "SELECT";
		public static String MSG_COMMON_ADVANCED_SETTINGS		= "ADVANCED_SETTINGS";
		public static String MSG_COMMON_UPGRADE_AVAILABLE		= "UPGRADE_AVAILABLE";
		public static String MSG_COMMON_UPGRADE					= "UPGRADE";
		public static String MSG_COMMON_LAST_UPGRADED			= "LAST_UPGRADED";
		public static String MSG_COMMON_LAST_SYNCED				= "LAST_SYNCED";
		public static String MSG_COMMON_SHARE					= "SHARE";
		public static String MSG_COMMON_TABLE					= "TABLE";
		public static String MSG_COMMON_CREATE_NEW_LIST			= "CREATE_NEW_LIST";
		public static String MSG_COMMON_SELECT_ACCOUNTS			= "SELECT_ACCOUNTS";
		public static String MSG_COMMON_ACCOUNTS_SELECTED		= "ACCOUNTS_SELECTED";
		public static String MSG_COMMON_CREATE_RECORD			= "CREATE_RECORD";
		public static String MSG_COMMON_EXPORT_LIST				= "EXPORT_LIST";
		public static String MSG_COMMON_BUTTON_CLEAR_SIGNATURE	= "BUTTON_CLEAR_SIGNATURE";
		public static String MSG_COMMON_CLEAR					= "CLEAR";
		public static String MSG_COMMON_SAVED_FILTER			= "SAVED_FILTER";
		public static String MSG_COMMON_CONFIRM_CLOSE_APP_TEXT	= "CONFIRM_CLOSE_APP_TEXT";
		public static String MSG_COMMON_NEW_DATA_ACTION_ERROR	= "NEW_DATA_ACTION_ERROR";
		public static String MSG_COMMON_REMOVE_FROM_RECORD		= "REMOVE_FROM_RECORD";
		public static String MSG_COMMON_CONFIRM_REMOVE_FROM_RECORD	= "CONFIRM_REMOVE_FROM_RECORD ";
		public static String MSG_COMMON_FILE_TYPE				= "FILE_TYPE";
		public static String MSG_COMMON_LAST_MODIFIED			= "LAST_MODIFIED";
		public static String MSG_COMMON_FILE_TOO_LARGE			= "FILE_TOO_LARGE";
		public static String MSG_COMMON_UPLOAD_FILE_SIZE_ERROR	= "UPLOAD_FILE_SIZE_ERROR";
		public static String MSG_COMMON_SELECT_FIELD            = "SELECT_FIELD";

		/// <summary>
		/// The three keys in this block hold the same strings as
		/// MSG_SCHEDULER_MICROSOFT_OUTLOOK_CALENDAR_ADDED,
		/// MSG_SCHEDULER_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK and
		/// MSG_SCHEDULER_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW.
		/// </summary>
		public static String MSG_COMMON_MICROSOFT_OUTLOOK_CALENDAR_ADDED = "MICROSOFT_OUTLOOK_CALENDAR_ADDED";
		public static String MSG_COMMON_REFRESH_TO_VIEW_MICROSOFT_OUTLOOK = "REFRESH_TO_VIEW_MICROSOFT_OUTLOOK";
		public static String MSG_COMMON_MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW = "MICROSOFT_AUTH_FAILURE_CLOSE_WINDOW";
		/// <summary>
		/// MSG_SCHEDULER_MICROSOFT_AUTH_FAILED_TITLE in the scheduler group holds the same key.
		/// </summary>
		public static String MSG_COMMON_MICROSOFT_AUTH_FAILED_TITLE = "MICROSOFT_AUTH_FAILED_TITLE";

		/// <summary>
		/// MICROSOFT_AUTH_SUCCESS and MICROSOFT_AUTH_FAILURE have no counterparts in the scheduler
		/// group.
		/// </summary>
		public static String MSG_COMMON_MICROSOFT_AUTH_SUCCESS = "MICROSOFT_AUTH_SUCCESS";
		public static String MSG_COMMON_MICROSOFT_AUTH_FAILURE = "MICROSOFT_AUTH_FAILURE";
		public static String MSG_COMMON_RETURN_TO_TORTENEX_CRM = "RETURN_TO_TORTENEX_CRM";

		/// <summary>
		/// Alert keys come in pairs, ALERT_X and ALERT_X_MESSAGE, and each half is a separate key.
		/// </summary>
		public static String MSG_COMMON_ALERT_START_NEW_CALL = "ALERT_START_NEW_CALL";
		public static String MSG_COMMON_ALERT_START_NEW_CALL_MESSAGE = "ALERT_START_NEW_CALL_MESSAGE";
		public static String MSG_COMMON_SAVE_AND_START_NEW = "SAVE_AND_START_NEW";

		/// <summary>
		/// ALERT_APP_NOT_READY and ALERT_INITIAL_SYNC have no _MESSAGE partner in this block.
		/// </summary>
		public static String MSG_COMMON_ALERT_APP_NOT_READY = "ALERT_APP_NOT_READY";
		public static String MSG_COMMON_ALERT_INITIAL_SYNC = "ALERT_INITIAL_SYNC";

		public static String MSG_COMMON_ALERT_MISSING_DATA = "ALERT_MISSING_DATA";
		public static String MSG_COMMON_ALERT_MISSING_DATA_MESSAGE = "ALERT_MISSING_DATA_MESSAGE";


		/// <summary>
		/// ALERT_LOCKED_CALL and its _MESSAGE key form the same kind of pair as the new-call alert
		/// above.
		/// </summary>
		public static String MSG_COMMON_ALERT_LOCKED_CALL	= "ALERT_LOCKED_CALL";
		public static String MSG_COMMON_ALERT_LOCKED_CALL_MESSAGE = "ALERT_LOCKED_CALL_MESSAGE";

		/// <summary>
		/// ALERT_INSUFFICIENT_PRIVILEGES, INSUFFICIENT_PRIVILEGES and INSUFFICIENT_PRIVILEGES_TITLE
		/// are three separate keys. INSUFF_PERMISSION in the suggestion group is yet another.
		/// </summary>
		public static String MSG_COMMON_ALERT_INSUFFICIENT_PRIVILEGES = "ALERT_INSUFFICIENT_PRIVILEGES";
		public static String MSG_COMMON_INSUFFICIENT_PRIVILEGES = "INSUFFICIENT_PRIVILEGES";
		public static String MSG_COMMON_INSUFFICIENT_PRIVILEGES_TITLE = "INSUFFICIENT_PRIVILEGES_TITLE";

		/// <summary>
		/// FROM and TO equal MSG_REMOTE_MEETING_FROM and MSG_REMOTE_MEETING_TO.
		/// </summary>
		public static String MSG_COMMON_FROM = "FROM";
		public static String MSG_COMMON_TO = "TO";
		public static String MSG_COMMON_END_DATE_VALIDATION = "END_DATE_VALIDATION";
		public static String MSG_COMMON_ATTACH = "ATTACH";
		public static String MSG_COMMON_ATTACH_FILE = "ATTACH_FILE";
		/// <summary>
		/// Holds Error, the same string as MSG_COMMON_ERROR.
		/// </summary>
		public static String MSG_ERROR = "Error";
		public static String MSG_COMMON_SENT					= "SENT";
		public static String MSG_COMMON_VIEW_DETAILS			= "VIEW_DETAILS";
		public static String MSG_COMMON_UNAVAILABLE_ACCOUNT		= "UNAVAILABLE_ACCOUNT";

		// Trigger Error Message constants
		public static String MSG_TRIGGER_ADD_EVENT      = "Unable_To_Add_Event";

		// Call Report Message constants
		public static String MSG_CALLREPORT_ADD_KEYMESSAGE						= "ADD_KEYMESSAGE";
		/// <summary>
		/// SAVE, SUBMIT and DELETE here equal the MSG_COMMON_ fields of the same names, so the call
		/// report button fields and the common fields give identical keys.
		/// </summary>
		public static String MSG_CALLREPORT_SAVE_BTN							= "SAVE";
		public static String MSG_CALLREPORT_SUBMIT_BTN							= "SUBMIT";
		public static String MSG_CALLREPORT_UNLOCK_BTN							= "UNLOCK";
		public static String MSG_CALLREPORT_DELETE_BTN							= "DELETE";
		/// <summary>
		/// NEW_ATTENDEE is held by this field, by MSG_CALLREPORT_NEW_ATTENDEE_BTN and by
		/// MSG_CALLREPORT_NEWATTENDEE.
		/// </summary>
		public static String MSG_CALLREPORT_NEW_ATTENDEE						= "NEW_ATTENDEE";
		public static String MSG_CALLREPORT_NEW_ACCOUNT							= "NEW_ACCOUNT";
		public static String MSG_CALLREPORT_NEW_CONTACT							= "NEW_CONTACT";
		public static String MSG_CALLREPORT_FIRST_NAME							= "FIRST_NAME";
		public static String MSG_CALLREPORT_LAST_NAME							= "LAST_NAME";
		/// <summary>
		/// SEARCH_ATTENDEE equals MSG_TABLET_SEARCH_ATTENDEE.
		/// </summary>
		public static String MSG_CALLREPORT_SEARCH_ATTENDEE_BTN					= "SEARCH_ATTENDEE";
		public static String MSG_CALLREPORT_NEW_ATTENDEE_BTN					= "NEW_ATTENDEE";
		public static String MSG_CALLREPORT_ADD_ALL_LINK						= "ADD_ALL";
		public static String MSG_CALLREPORT_REMOVE_ALL_LINK						= "REMOVE_ALL";
		public static String MSG_CALLREPORT_PROFESSIONAL						= "PROFESSIONAL";
		public static String MSG_CALLREPORT_SAMPLE								= "SAMPLE";
		public static String MSG_CALLREPORT_ADD_EXPENSE_LINE_BTN				= "ADD_EXPENSE_LINE";
		/// <summary>
		/// ADD_FOLLOWUP_LINE equals MSG_ADD_FOLLOWUP_LINE in the call2 block.
		/// </summary>
		public static String MSG_CALLREPORT_ADD_FOLLOWUP_LINE_BTN				= "ADD_FOLLOWUP_LINE";
		public static String MSG_CALLREPORT_FOLLOWUP_SUBJECT					= "FOLLOWUP_SUBJECT";
		public static String MSG_CALLREPORT_FOLLOWUP_ASSIGNEDTO					= "FOLLOWUP_ASSIGNEDTO";
		public static String MSG_CALLREPORT_FOLLOWUP_NAME						= "FOLLOWUP_NAME";
		public static String MSG_CALLREPORT_FOLLOWUP_DATE						= "FOLLOWUP_DATE";
		public static String MSG_CALLREPORT_FOLLOWUP_COMMENTS					= "FOLLOWUP_COMMENTS";
		public static String MSG_CALLREPORT_PRODDISC_ADD_SECTION_BTN			= "PRODDISC_ADD_SECTION";
		public static String MSG_CALLREPORT_SAMPLES_ITEMS						= "SAMPLES_ITEMS";
		public static String MSG_CALLREPORT_SAMPLES_QUANTITY					= "SAMPLES_QUANTITY";
		public static String MSG_CALLREPORT_DONE_AND_NEW						= "DONE_AND_NEW";
		public static String MSG_CALLREPORT_SAMPLES_RECEIVED_BY					= "SAMPLES_RECEIVED_BY";
		/// <summary>
		/// The field is named CREATE_NEW_ADDRESS but holds the shorter NEW_ADDR.
		/// </summary>
		public static String MSG_CALLREPORT_CREATE_NEW_ADDRESS					= "NEW_ADDR";
		/// <summary>
		/// The value INIT_ERROR_1 has no text in common with the field name; catalog entries must
		/// use the value.
		/// </summary>
		public static String MSG_CALLREPORT_ACCT_PLAN_INACTIVE					= "INIT_ERROR_1";
		public static String MSG_CALLREPORT_DUP_CONTACT                         = "DUP_CONTACT";
		public static String MSG_CALLREPORT_SAVENEW_BTN = "SAVENEW";
		public static String MSG_CALLREPORT_GENERAL_COMMENT = "GENERAL_COMMENT";
		public static String MSG_CALLREPORT_PRODUCT_FIELD_ERROR = "PRODUCT_FIELD_ERROR";
		/// <summary>
		/// MSG_CALLREPORT_STATUS holds FOLLOWUP_STATUS, next to the other FOLLOWUP_ keys.
		/// </summary>
		public static String MSG_CALLREPORT_STATUS				= "FOLLOWUP_STATUS";
		public static String MSG_CALLREPORT_TOO_MANY_SAMPLES	= "TOO_MANY_SAMPLES";
		public static String MSG_CALLREPORT_RECIPIENT			= "RECIPIENT";
		public static String MSG_CALLREPORT_DUPLICATE_RECIPIENT	= "DUPLICATE_RECIPIENT";
		public static String MSG_CALLREPORT_SAMPLES_AND_BRCS	= "SAMPLES_AND_BRCS";
		public static String MSG_CALLREPORT_PROMOTIONAL_ITEMS	= "PROMOTIONAL_ITEMS";
		public static String MSG_CALLREPORT_OTHER_ITEMS			= "OTHER_ITEMS";
		public static String MSG_CALLREPORT_REMOVE_ALL_SAMPLES	= "REMOVE_ALL_SAMPLES";
		public static String MSG_CALLREPORT_REMOVE_ALL_SAMPLES_MSG	= "REMOVE_ALL_SAMPLES_MSG";
		public static String MSG_CALLREPORT_DUPLICATE_BRC			= "DUPLICATE_BRC";
		public static String MSG_CALLREPORT_PRODUCT					= "PRODUCT";
		public static String MSG_CALLREPORT_ITEM					= "ITEM";
		public static String MSG_CALLREPORT_RESTRICT_DROPPED_PRODUCT = "RESTRICT_DROPPED_PRODUCT";
		public static String MSG_CALLREPORT_SAMPLE_CARD_NO_SAMPLES	= "SAMPLE_CARD_NO_SAMPLES";
		public static String MSG_CALLREPORT_REQUIRE_DETAILS			= "REQUIRE_DETAILS";
		public static String MSG_CALLREPORT_ADDRESS_NOT_DEA			= "ADDRESS_NOT_DEA";
		public static String MSG_CALLREPORT_ADDRESS_SCHEDULE_INVALID = "ADDRESS_SCHEDULE_INVALID";
		public static String MSG_CALLREPORT_ASSMCA_INVALID			= "ASSMCA_INVALID";
		public static String MSG_CALLREPORT_CREDENTIAL_SCHEDULE_INVALID = "CREDENTIAL_SCHEDULE_INVALID";
		public static String MSG_CALLREPORT_DEA_EXPIRED				= "DEA_EXPIRED";
		public static String MSG_CALLREPORT_DEA_NOT_VALID			= "DEA_NOT_VALID";
		public static String MSG_CALLREPORT_DEA_STATUS_INVALID		= "DEA_STATUS_INVALID";
		public static String MSG_CALLREPORT_DUAL_LICENSE_ERRORDEA_STATUS_INVALID = "DUAL_LICENSE_ERRORDEA_STATUS_INVALID";
		public static String MSG_CALLREPORT_NO_CS_IN_STATE			= "NO_CS_IN_STATE";
		public static String MSG_CALLREPORT_ENABLE_DUAL_LICENSE_CHECK = "ENABLE_DUAL_LICENSE_CHECK";
		public static String MSG_CALLREPORT_ALERT_TO_CHANGE_TERR 	= "ALERT_TO_CHANGE_TERR";
		/// <summary>
		/// ALERT_TO_REMOVE_CALLOBJECTIVE is also the value of MSG_CALLREPORT_CALLOBJECTIVE_REMOVE
		/// two fields below.
		/// </summary>
		public static String MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE = "ALERT_TO_REMOVE_CALLOBJECTIVE";
		public static String MSG_CALLREPORT_TOO_MANY_ATTENDEES			= "TOO_MANY_ATTENDEES";
		/// <summary>
		/// Same string as MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE. The account variant on the
		/// next field adds ACCT_ and is distinct.
		/// </summary>
		public static String MSG_CALLREPORT_CALLOBJECTIVE_REMOVE	= "ALERT_TO_REMOVE_CALLOBJECTIVE";
		public static String MSG_CALLREPORT_ACCT_CALLOBJECTIVE_REMOVE = "ALERT_TO_REMOVE_ACCT_CALLOBJECTIVE";
		public static String MSG_CALLREPORT_ADD_OTHER_LINK = "ADD_OTHER_LINK";
		public static String MSG_CALLREPORT_DETAIL_SELECTOR = "DETAIL_SELECTOR";
		public static String MSG_CALLREPORT_CALL_BACKDATE_WARNING = "CALL_BACKDATE_WARNING";
		public static String MSG_CALLREPORT_DEA_CFG_ERR = "DEA_CFG_INTEGRATION_ERR";
		public static String MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED = "ACCOUNT_NOT_VALIDATED";
        /// <summary>
        /// The DEF_ prefix marks literal English text rather than a key. This sentence has no
        /// placeholder and shares its suffix with MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED.
        /// </summary>
        public static String DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED = "This account has not been validated. You cannot record a call against it.";
        /// <summary>
        /// Contains one composite-format placeholder. If passed to String.Format with the argument
        /// "A, B", the result ends with "cannot be added as attendees: A, B". Any literal brace
        /// added to this text would have to be doubled.
        /// </summary>
        public static String DEF_MSG_CALLREPORT_INVALID_ATTENDEES = "The following accounts have not been validated and cannot be added as attendees: {0}";
        /// <summary>
        /// The {0} placeholder comes last, after a full stop and a space, so String.Format(this,
        /// "A") gives text ending "at one location. A".
        /// </summary>
        public static String DEF_MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT = "The following accounts have been selected as Attendee. You can only add an Attendee at one location. {0}";
		public static String MSG_SAMPLE_CARD_ERROR_MESSAGE			= "SAMPLE_CARD_ERROR_MESSAGE";
		public static String MSG_SAMPLE_SEND_CARD_NO_BRCS			= "SAMPLE_SEND_CARD_NO_BRCS";
		public static String MSG_SAMPLE_SEND_CARD_ERROR_MESSAGE		= "SAMPLE_SEND_CARD_ERROR_MESSAGE";
		public static String MSG_SAMPLE_SEND_CARD_REG_EXPRESS		= "SAMPLE_SEND_CARD_REG_EXPRESS";
		/// <summary>
		/// The field name contains MONTHLY but the value does not (CALL_SUBMISSION_WINDOW_ERROR).
		/// The next field's value does include MONTHLY.
		/// </summary>
		public static String MSG_CALL_SUBMISSION_MONTHLY_WINDOW_ERROR = "CALL_SUBMISSION_WINDOW_ERROR";
		public static String MSG_CALL_SUBMISSION_MONTHLY_WINDOW		 =  "CALL_SUBMISSION_MONTHLY_WINDOW";
		public static String MSG_CALLREPORT_SCHEDULE_ACCOUNT_RESTRICTION_ERROR = "SCHEDULE_ACCOUNT_RESTRICTION_ERROR";
		public static String MSG_CALLREPORT_WHOLE_NUM_QUANTITY		= "WHOLE_NUM_QUANTITY";
		public static String MSG_CALLREPORT_RESTRICT_PRESENTATION	= "RESTRICT_PRESENTATION";
		public static String MSG_CALLREPORT_NO_ACCOUNT_ACCESS		= "NO_ACCOUNT_ACCESS";
		public static String MSG_CALLREPORT_SUPERVISING_ACCOUNT_REQUIRED = "SUPERVISING_ACCOUNT_REQUIRED";
		public static String MSG_CALLREPORT_SWAP_SUPERVISING_ACCOUNT = "SWAP_SUPERVISING_ACCOUNT";
		/// <summary>
		/// REQUIRED_FIELDS_WITH_CONTEXT is also the value of MSG_CALLREPORT_REQUIRED_FIELDS_MISSING
		/// in the call2 block.
		/// </summary>
		public static String MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT = "REQUIRED_FIELDS_WITH_CONTEXT";
		public static String MSG_CALLREPORT_CALL_LOCATION			= "CALL_LOCATION";
		public static String MSG_CALLREPORT_SHIP_TO_LOCATION		= "SHIP_TO_LOCATION";
		public static String MSG_CALLREPORT_ADDRESS_NOT_STATE_DISTRIBUTOR  = "ADDRESS_NOT_STATE_DISTRIBUTOR";
		public static String MSG_CALLREPORT_STATE_DISTRIBUTOR = "STATE_DISTRIBUTOR";
		public static String MSG_CALLREPORT_STATE_DISTRIBUTOR_EXPIRED = "STATE_DISTRIBUTOR_EXPIRED";
		public static String MSG_CALLREPORT_STATE_DISTRIBUTOR_STATUS_INVALID = "STATE_DISTRIBUTOR_STATUS_INVALID";
		public static String MSG_CALLREPORT_STATE_DISTRIBUTOR_CATEGORY_INVALID = "STATE_DISTRIBUTOR_CATEGORY_INVALID";
		public static String MSG_CALLREPORT_CALL_DATE_ERROR = "CALL_DATE_ERROR";

		//CALL2 MESSAGE
		public static String MSG_CALLREPORT_ATTENDEE_DETAIL_BTN			                = "RECORD_DETAILS";
		public static String MSG_CALLREPORT_ATTENDEE_SAMPLE_BTN			                = "RECORD_SAMPLES";
		public static String MSG_CALLREPORT_ATTENDEES_RECORD_DETAILS	                = "ATTENDEES_RECORD_DETAILS";
		/// <summary>
		/// The call2 keys below are padded with varying whitespace; the padding has no effect on
		/// the values.
		/// </summary>
		public static String MSG_CALLREPORT_NEXT_STEP													= "NEXT_STEP";
		public static String MSG_CALLREPORT_ADD_ATTENDEE                = "ADD_ATTENDEE";
		public static String MSG_CALLREPORT_RECORD_SAMPLES              = "RECORD_SAMPLES";
		public static String MSG_CALLREPORT_RECORD_DETAILS              = "RECORD_DETAILS";
		public static String MSG_CALLREPORT_RECORD_DETAILS_TEXT                                       = "RECORD_DETAILS_TEXT";
		public static String MSG_CALLREPORT_JUMP_TO_ATTENDEE												= "JUMP_TO_ATTENDEE";
		public static String MSG_CALLREPORT_ATTENDEE_SIGNATURE_REQUIRED									= "ATTENDEE_SIGNATURE_REQUIRED";
		/// <summary>
		/// The field names end in PENDING and RECEIVED, while the values add _BADGE after
		/// SIGNATURE_PENDING and SIGNATURE_RECEIVED.
		/// </summary>
		public static String MSG_CALLREPORT_ATTENDEE_SIGNATURE_PENDING									= "SIGNATURE_PENDING_BADGE";
		public static String MSG_CALLREPORT_ATTENDEE_SIGNATURE_RECEIVED									= "SIGNATURE_RECEIVED_BADGE";
		public static String MSG_CALLREPORT_ATTENDEE_DESELECT_PROMPT									= "ATTENDEE_DESELECT_PROMPT";
		public static String MSG_CALLREPORT_CHILD_CALL_ERROR											= "CHILD_CALL_ERROR";
		public static String MSG_CALLREPORT_REQUIRE_DISCUSSIONS                                         ="REQUIRE_DISCUSSIONS";
		public static String MSG_CALLREPORT_SWAP_EXISTING_ATTENDEE_ERROR								= "SWAP_EXISTING_ATTENDEE_ERROR";
		/// <summary>
		/// The third field holding NEW_ATTENDEE, alongside MSG_CALLREPORT_NEW_ATTENDEE and
		/// MSG_CALLREPORT_NEW_ATTENDEE_BTN.
		/// </summary>
		public static String MSG_CALLREPORT_NEWATTENDEE													= "NEW_ATTENDEE";
		public static String MSG_CALLREPORT_GROUP_CALL_CONFIRM_CANCEL									= "GROUP_CALL_CONFIRM_CANCEL";
		public static String MSG_CALLREPORT_DETAILED_PRODUCTS											= "DETAILED_PRODUCTS";
		/// <summary>
		/// The field name ends in MISSING but the value is REQUIRED_FIELDS_WITH_CONTEXT, the same
		/// as MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT.
		/// </summary>
		public static String MSG_CALLREPORT_REQUIRED_FIELDS_MISSING										= "REQUIRED_FIELDS_WITH_CONTEXT";
		public static String MSG_CALLREPORT_DUPLICATE_CHILD_ACCOUNT										= "DUPLICATE_CHILD_ACCOUNT";
        public static String MSG_CALLREPORT_INVALID_ATTENDEES											= "INVALID_ATTENDEES";
    	/// <summary>
    	/// These two fields use the prefix MSG_SUPERVISING rather than MSG_CALLREPORT, although
    	/// they sit in the call2 block.
    	/// </summary>
    	public static String MSG_SUPERVISING_INVALID_LICENSE											= "SUPERVISING_INVALID_LICENSE";
		public static String MSG_SUPERVISING_INVALID_DEA_LICENSE										= "SUPERVISING_INVALID_DEA_LICENSE";
		public static String MSG_CALLREPORT_ADDRESS_NOT_CDS = "ADDRESS_NOT_CDS";
		public static String MSG_CALLREPORT_CDS_STATUS_INVALID = "CDS_STATUS_INVALID";
		public static String MSG_CALLREPORT_CDS_EXPIRED = "CDS_EXPIRED";
		public static String MSG_CALLREPORT_SWAP_SHIP_TO_LOCATION = "SWAP_SHIP_TO_LOCATION";
		public static String MSG_CALLREPORT_DATETIME_COPY                                               = "DATETIME_COPY";

		//call2 account planning
		public static String MSG_EDIT_PRIORITY									= "EDIT_PRIORITY";
		/// <summary>
		/// DETAILING_PRIORITY_TEXT_IPAD differs from MSG_COMMON_DETAILING_PRIORITY, which holds
		/// DETAILING_PRIORITY.
		/// </summary>
		public static String MSG_DETAILING_PRIORITY_TEXT_IPAD					= "DETAILING_PRIORITY_TEXT_IPAD";

		// Network and iPad common strings
		public static String MSG_CALLREPORT_MANAGE_ACCOUNTS						= "MANAGE_ACCOUNTS";
		/// <summary>
		/// ADD_ACCOUNTS and ADD_USERS are separate from MANAGE_ACCOUNTS and MANAGE_USERS.
		/// </summary>
		public static String MSG_CALLREPORT_ADD_ACCOUNTS						= "ADD_ACCOUNTS";
		public static String MSG_CALLREPORT_MANAGE_USERS						= "MANAGE_USERS";
		public static String MSG_CALLREPORT_ADD_USERS							= "ADD_USERS";
		/// <summary>
		/// The field is named SUGGESTED_ACCOUNTS but holds SUGGESTED_ATTENDEES.
		/// </summary>
		public static String MSG_SUGGESTED_ACCOUNTS								= "SUGGESTED_ATTENDEES";
		public static String MSG_EXPENSE_NAME									= "EXPENSE_NAME";
		public static String MSG_CALLREPORT_ALL_USERS                           = "ALL_USERS";
		public static String MSG_CALLREPORT_ADD_SAMPLE_PROMO_ITEM				= "ADD_SAMPLE_PROMO_ITEM";

		//New strings for call2
		public static String MSG_CHANGE_PLAN													= "CHANGE_PLAN";
		/// <summary>
		/// Keys in this block drop the CALLREPORT part of the prefix.
		/// </summary>
		public static String MSG_START_MEDIA													= "START_MEDIA";
		public static String MSG_ADD_MEDICAL_DISCUSSION											= "ADD_MEDICAL_DISCUSSION";
		/// <summary>
		/// Equal to MSG_CALLREPORT_ADD_FOLLOWUP_LINE_BTN.
		/// </summary>
		public static String MSG_ADD_FOLLOWUP_LINE												= "ADD_FOLLOWUP_LINE";

		//Screen Title
		public static String MSG_CALLREPORT_WINDOW_TITLE										= "WINDOW_TITLE";
		
		/// <summary>
		/// From here on, some fields use the lower-case string keyword and others String. Both name
		/// System.String, so the mix does not change any type.
		/// </summary>
		public static string MSG_CALLREPORT_NEG_SAMPLE_ERROR_MSG="NEG_SAMPLE_ERROR_MSG";
		/// <summary>
		/// Holds three placeholders in a fixed order. String.Format(this, 5, "Lot A", 3) gives "The
		/// entered quantity 5 for Lot A exceeds the remaining on-hand quantity 3." Arguments passed
		/// in another order land in the wrong slots, and fewer than three arguments makes
		/// String.Format throw FormatException.
		/// </summary>
		public static string DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR_MSG="The entered quantity {0} for {1} exceeds the remaining on-hand quantity {2}.";
		/// <summary>
		/// NEG_SAMPLE_ERROR is a separate key from NEG_SAMPLE_ERROR_MSG above.
		/// </summary>
		public static string MSG_CALLREPORT_NEG_SAMPLE_ERROR="NEG_SAMPLE_ERROR";
		/// <summary>
		/// Plain text with no placeholder, unlike the three-argument default above.
		/// </summary>
		public static string DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR="Not Enough Inventory";
		

		// Sample Limit messages
		public static String MSG_SAMPLELIMIT_TEMPLATE_ERROR						="SAMPLE_LIMIT_TEMPLATE_ERROR";
		/// <summary>
		/// In these values the word order does not always follow the field names: PER_CALL maps to
		/// SAMPLE_LIMIT_ERROR_PER_CALL, and SWAP_ERROR maps to SWAP_SAMPLE_LIMIT_ERROR.
		/// </summary>
		public static String MSG_SAMPLELIMIT_PER_CALL							="SAMPLE_LIMIT_ERROR_PER_CALL";
		public static String MSG_SAMPLELIMIT_SWAP_ERROR							="SWAP_SAMPLE_LIMIT_ERROR";
		public static String MSG_SAMPLELIMIT_ERROR								="SAMPLE_LIMIT_ERROR";
		public static String MSG_SAMPLELIMIT_VALUE_PER_CALL						= "VALUE_LIMIT_ERROR_PER_CALL";
		public static String MSG_SAMPLELIMIT_VALUE_ERROR						= "VALUE_LIMIT_ERROR";
		public static String MSG_SAMPLELIMIT_SWAP_VALUE_ERROR					= "SWAP_VALUE_LIMIT_ERROR";

		// Ratings Message constants
		public static String MSG_RATINGS_INVALIDNUM_WORD						="MSG_INVALIDNUM";
		/// <summary>
		/// These rating values themselves begin with MSG_ (MSG_INVALIDPERCENT and so on), so the
		/// prefix belongs to the key text and must not be stripped.
		/// </summary>
		public static String MSG_RATINGS_INVALIDPERCENT_WORD					="MSG_INVALIDPERCENT";
		public static String MSG_RATINGS_NOPREFS_WORD							="MSG_NOPREFS";
		public static String MSG_RATINGS_OUTOFRANGE_WORD						="MSG_OUTOFRANGE";
		public static String MSG_RATINGS_RATINGS          						="RATINGS";
		/// <summary>
		/// FieldTypeMismatch, TooManyValues and DetailTopics are PascalCase, unlike the upper-case
		/// rating keys above.
		/// </summary>
		public static String MSG_RATINGS_FIELD_TYPE_MISMATCH					="FieldTypeMismatch";
		public static String MSG_RATINGS_TOO_MANY_VALUES						="TooManyValues";
		public static String MSG_RATINGS_DETAIL_TOPICS							="DetailTopics";
		
		// Account message constants
		public static String MSG_ACCOUNT_DUPLICATE_FOUND						="DUPLICATE_FOUND";
		/// <summary>
		/// SELECT equals MSG_COMMON_SELECT and MSG_TABLET_SELECT.
		/// </summary>
		public static String MSG_ACCOUNT_SELECT									="SELECT";
		public static String MSG_ACCOUNT_MISSING_FIELDS							="MISSING_FIELDS";
		public static String MSG_ACCOUNT_ADDRESS_REQUIRED						="ADDRESS_REQUIRED";
		public static String MSG_ACCOUNT_REQUIRED_INFO							="REQUIRED_INFO";
		public static String MSG_ACCOUNT_AFFILIATED_WITH						="AFFILIATED_WITH";
		/// <summary>
		/// The value is longer than the field name suggests:
		/// NEW_ACCOUNT_TYPES_DISABLE_LICENSE_INFO.
		/// </summary>
		public static String MSG_ACCOUNT_TYPES_DISABLE_LICENSE					="NEW_ACCOUNT_TYPES_DISABLE_LICENSE_INFO";
		public static String MSG_ACCOUNT_UNSYNCED_LOOKUP_OBJECT					="UNSYNCED_LOOKUP_OBJECT";
		public static String MSG_ACCOUNT_NO_ORDERS					            ="NO_ORDERS";
					 
        public static String MSG_ACCOUNT_NO_ACTIVITIES                          ="NO_ACTIVITIES";
		public static String MSG_ACCOUNT_SHOW_ON_TIMELINE                       ="SHOW_ON_TIMELINE";
		public static String MSG_ACCOUNT_NO_PRODUCT_RESTRICTIONS_WARNING = "NO_PRODUCT_RESTRICTIONS_WARNING";
		/// <summary>
		/// Uses the MSC_ prefix, like the filter fields in the common group.
		/// </summary>
		public static String MSC_ACCOUNT_NO_PRODUCTS_ALLOWED_WARNING = "NO_PRODUCTS_ALLOWED_WARNING";

		// My Accounts message
		public static String MSG_MYACCOUNTS										="MY_ACCOUNTS";
		/// <summary>
		/// MASS_UPDATE, ROWS and the other values here carry no MYACCOUNTS prefix.
		/// </summary>
		public static String MSG_MYACCOUNTS_MASSUPDATE							="MASS_UPDATE";
		public static String MSG_MYACCOUNTS_ROWS								="ROWS";
		public static String MSG_MYACCOUNTS_RECORDNAME							="RECORD_NAME";
		public static String MSG_MYACCOUNTS_FIELDNAME							="FIELD_NAME";		
		public static String MSG_MYACCOUNTS_RECORDNAME_OPTION					="SELECT_RECORD";
		/// <summary>
		/// SELECT_FIELD equals MSG_COMMON_SELECT_FIELD; the record option on the line above holds
		/// SELECT_RECORD.
		/// </summary>
		public static String MSG_MYACCOUNTS_FIELDNAME_OPTION					="SELECT_FIELD";
		public static String MSG_MYACCOUNTS_NEWVALUE							="NEW_VALUE";
		public static String MSG_MYACCOUNTS_TERRITORY							="TERRITORY";
		public static String MSG_MYACCOUNTS_SCHEDULECALL						="SCHEDULE_CALL";
		public static String MSG_MYACCOUNTS_SELECTRECTYPE						="SELECT_RECTYPE";
		/// <summary>
		/// SELECT_ALL is also held by MSG_TABLET_SELECT_ALL and MSG_CLM_SELECT_ALL.
		/// </summary>
		public static String MSG_MYACCOUNTS_SELECTALL							="SELECT_ALL";
		public static String MSG_MYACCOUNTS_CLEARALL							="CLEAR_ALL";
		public static String MSG_MYACCOUNTS_MYPRIMARY							="MY_PRIMARY";
		public static String MSG_MYACCOUNTS_ALLADDRESSES						="ALL_ADDRESSES";
		public static String MSG_MYACCOUNTS_ALLACCOUNTS							="ALL_ACCOUNTS";
		public static String MSG_MYACCOUNTS_PICKLIST_TITLE						="SELECT_PICKLIST_TITLE";
		public static String MSG_MYACCOUNTS_PICKLISTS_TITLE						="SELECT_PICKLISTS_TITLE";
		public static String MSG_MYACCOUNTS_INSERT_BUTTON						="INSERT_BUTTON";
		/// <summary>
		/// These two MSG_COMMON_ fields are declared in the My Accounts group.
		/// </summary>
		public static String MSG_COMMON_VIEW_RELATED_ACCOUNTS = "VIEW_RELATED_ACCOUNTS";
		public static String MSG_COMMON_RELATED_ACCOUNTS = "RELATED_ACCOUNTS";
		public static String MSG_MYACCOUNTS_DISABLE_ALL_ACCOUNTS= "DISABLE_ALL_ACCOUNTS";

		// View Message constants;
		public static String MSG_VIEW											="VIEW";
		/// <summary>
		/// NAME equals MSG_COMMON_NAME and MSG_TABLET_NAME.
		/// </summary>
		public static String MSG_VIEW_NAME										="NAME";
		public static String MSG_VIEW_CREATE_NEW_VIEW							="CREATE_NEW_VIEW";
		public static String MSG_VIEW_NEXT										="NEXT";
		public static String MSG_VIEW_PREVIOUS									="PREVIOUS";
		public static String MSG_VIEW_ERROR										="ERROR";
		public static String MSG_VIEW_ERROR_MAXRECORDS							="ERROR_MAXRECORDS";
		public static String MSG_VIEW_OTHER										="OTHER";
		/// <summary>
		/// ALL equals MSG_COMMON_ALL and MSG_TABLET_ALL; OTHER on the line above has no twin.
		/// </summary>
		public static String MSG_VIEW_ALL										="ALL";
		public static String MSG_VIEW_DOWNLOADTOEXCEL							="DOWNLOAD_TO_EXCEL";
		public static String MSG_VIEW_EDIT										="EDIT_VIEW";
		/// <summary>
		/// STEP1 to STEP5 are five separate keys, and the step number is part of each key's text.
		/// </summary>
		public static String MSG_VIEW_STEP1										="STEP1";
		public static String MSG_VIEW_STEP2										="STEP2";
		public static String MSG_VIEW_STEP3										="STEP3";
		public static String MSG_VIEW_STEP4										="STEP4";
		public static String MSG_VIEW_STEP5										="STEP5";
		public static String MSG_VIEW_EDITNAME									="EDIT_NAME";
		public static String MSG_VIEW_RESTRICTSET								="RESTRICT_SET";
		public static String MSG_VIEW_SETSEARCHCONDITIONS						="SET_SEARCH_CONDITIONS";
		public static String MSG_VIEW_SELECTCOLUMN								="SELECT_COLUMN";
		public static String MSG_VIEW_VISIBILITYMSG								="VISIBILITY_MSG";
		public static String MSG_VIEW_HIDDEN									="HIDDEN_VIEW";
		public static String MSG_VIEW_PUBLIC									="PUBLIC_VIEW";
		public static String MSG_VIEW_RECORD									="RECORD";
		public static String MSG_VIEW_FIELD										="FIELD";
		public static String MSG_VIEW_OPERATOR									="OPERATOR";
		public static String MSG_VIEW_VALUE										="VALUE";
		public static String MSG_VIEW_MISSING_COL								="MISSING_COLUMNS";
		/// <summary>
		/// OPR_EQUALS equals MSG_OPR_EQUALS in the operator list further down.
		/// </summary>
		public static String MSG_VIEW_EQUALS									="OPR_EQUALS";
		public static String MSG_VIEW_BOOLEAN_TRUE								="BOOLEAN_TRUE";
		public static String MSG_VIEW_BOOLEAN_FALSE								="BOOLEAN_FALSE";
		
		// Tablet Messages
		public static String MSG_TABLET_DB_REFRESH_PROMPT				="DB_REFRESH_PROMPT";
		/// <summary>
		/// REFRESH_DB and REFRESH_DATABASE in the menu block are different keys.
		/// </summary>
		public static String MSG_TABLET_REFRESH_DB						="REFRESH_DB";
		/// <summary>
		/// Declared among the tablet keys without the TABLET part of the name.
		/// </summary>
		public static String MSG_FULL_DATABASE_REFRESH                  = "FULL_DATABASE_REFRESH";
		public static String MSG_TABLET_FIELD_REQUIRED					="FIELD_REQUIRED";
		public static String MSG_TABLET_ERROR_COMMENTS					="ERROR_COMMENTS";
		public static String MSG_TABLET_NO_ATTENDEE						="NO_ATTENDEE";
		/// <summary>
		/// INVALID_LICENSE1 and INVALID_LICENSE2 are separate keys.
		/// </summary>
		public static String MSG_TABLET_INVALID_LICENSE1				="INVALID_LICENSE1";
		public static String MSG_TABLET_INVALID_LICENSE2				="INVALID_LICENSE2";
		public static String MSG_TABLET_SIGNATURE_REQUIRED				="SIGNATURE_REQUIRED";
		/// <summary>
		/// Named MSG_SIGNATURE_REQUIRED_BRC, without TABLET, next to MSG_TABLET_SIGNATURE_REQUIRED.
		/// </summary>
		public static String MSG_SIGNATURE_REQUIRED_BRC					="SIGNATURE_REQUIRED_BRC";
		public static String MSG_TABLET_FUTURE_DATE						="FUTURE_DATE";
		public static String MSG_TABLET_VALUE_REQUIRED					="VALUE_REQUIRED";
		public static String MSG_TABLET_KM_REQUIRED						="KM_REQUIRED";
		public static String MSG_TABLET_EXPENSE_ATTENDEE				="EXPENSE_ATTENDEE";
		public static String MSG_TABLET_MISSING_LOT						="MISSING_LOT";		
		public static String MSG_TABLET_DUPLICATE_LOT					="DUPLICATE_LOT";	
		public static String MSG_TABLET_MISSING_QTY						="MISSING_QTY";		
		public static String MSG_TABLET_POSITIVE_QTY					="POSITIVE_QTY";		
		public static String MSG_TABLET_WHOLE_QTY						="WHOLE_QTY";		
		public static String MSG_TABLET_LARGE_QTY						="LARGE_QTY";		
		public static String MSG_TABLET_NO_ADDRESS						="NO_ADDRESS";
		public static String MSG_TABLET_CALL_REPORT						="CALL_REPORT";
		public static String MSG_TABLET_CONNECTING							="CONNECTING";
		public static String MSG_TABLET_SYNCING_METADATA					="SYNCING_METADATA";
		public static String MSG_TABLET_DOWNLOADING_DATA					="DOWNLOADING_DATA";
		public static String MSG_TABLET_SENDING_DATA						="SENDING_DATA";
		public static String MSG_TABLET_UPLOADING_DATA                      ="UPLOADING_DATA";
		public static String MSG_TABLET_DATA_SENT							="DATA_SENT";
		public static String MSG_TABLET_GETTING_UPDATES						="GETTING_UPDATES";
		public static String MSG_TABLET_UPLOAD_FAILED                       ="UPLOAD_FAILED";
		public static String MSG_TABLET_UPLOAD_SUCCESSFUL                   ="UPLOAD_SUCCESSFUL";
		public static String MSG_TABLET_UPLOAD_WITH_1ERROR                  ="UPLOAD_WITH_1ERROR";
		public static String MSG_TABLET_UPLOAD_WITH_ERRORS                  ="UPLOAD_WITH_ERRORS";
		public static String MSG_TABLET_NOTHING_TO_UPLOAD					="NOTHING_TO_UPLOAD";
		/// <summary>
		/// NO_CONNECTION, NO_CONNECTION3 and NO_CONNECTION2 are three distinct keys.
		/// </summary>
		public static String MSG_TABLET_NO_CONNECTION						="NO_CONNECTION";
		/// <summary>
		/// Same string as MSG_NO_CONNECTION3 in the sync group.
		/// </summary>
		public static String MSG_TABLET_NO_CONNECTION3						="NO_CONNECTION3";
		public static String MSG_TABLET_WAITING_FOR_RESPONSE				="WAITING_FOR_RESPONSE";
		public static String MSG_TABLET_SYNC_SUCCESSFUL						="SYNC_SUCCESSFUL";
		public static String MSG_TABLET_FAILED								="FAILED";
		public static String MSG_TABLET_UNABLE_TO_CONNECT					="UNABLE_TO_CONNECT";
		public static String MSG_TABLET_RECEIVING_DATA						="RECEIVING_DATA";
		/// <summary>
		/// RECEIVING_MEDIA and DOWNLOADING_MEDIA are distinct. The second field lacks the TABLET
		/// prefix.
		/// </summary>
		public static String MSG_TABLET_RECEIVING_MEDIA						= "RECEIVING_MEDIA";
		public static String MSG_DOWNLOADING_MEDIA                          = "DOWNLOADING_MEDIA";
		public static String MSG_TABLET_CONNECTED							="CONNECTED";
		public static String MSG_TABLET_SEARCH_RESULTS						="SEARCH_RESULTS";
		public static String MSG_TABLET_SEARCH_RESULTS_ACCOUNT				="SEARCH_RESULTS_ACCOUNT";
		public static String MSG_TABLET_NO_OBJECT							="NO_OBJECT";
		public static String MSG_TABLET_PROMPT_EXIT_CALL_REPORT				="PROMPT_EXIT_CALL_REPORT";
		public static String MSG_TABLET_NO_MED_EVENTS						="NO_MED_EVENTS";
		public static String MSG_TABLET_MEDICAL_EVENTS						="MEDICAL_EVENTS";
		public static String MSG_TABLET_RECENT_ITEMS						="RECENT_ITEMS";
		public static String MSG_TABLET_INVALID_CREDS						="INVALID_CREDS";
		public static String MSG_TABLET_CHANGE_USER_PROMPT					="CHANGE_USER_PROMPT";
		public static String MSG_TABLET_ENTER_2_CHARS						="ENTER_2_CHARS";
		public static String MSG_TABLET_NO_MATCHES							="NO_MATCHES";
		public static String MSG_TABLET_LICENSE								="LICENSE";
		public static String MSG_TABLET_ADD_ADDRESS							="ADD_ADDRESS";
		/// <summary>
		/// ALL also appears as MSG_COMMON_ALL and MSG_VIEW_ALL.
		/// </summary>
		public static String MSG_TABLET_ALL									="ALL";
		public static String MSG_TABLET_MA_RANGE							="MA_RANGE";
		public static String MSG_TABLET_ONE_ACTIVITY						="ONE_ACTIVITY";
		public static String MSG_TABLET_ACTIVITIES							="ACTIVITIES";
		public static String MSG_TABLET_RECORD_CALL							="RECORD_CALL";
		public static String MSG_TABLET_RL_RANGE							="RL_RANGE";
		public static String MSG_TABLET_SHOW_ALL							="SHOW_ALL";
		public static String MSG_TABLET_SHOW_SOME							="SHOW_SOME";
		public static String MSG_TABLET_NO_RECORDS							="NO_RECORDS";
		public static String MSG_TABLET_SYSTEM_MAINTENANCE					="SYSTEM_MAINTENANCE";
		public static String MSG_TABLET_SIGN								="SIGN";
		public static String MSG_TABLET_ERRORS								="ERRORS";
		/// <summary>
		/// CONFIRM_CLEAR is also held by MSG_CONFIRM_CLEAR in the signature block.
		/// </summary>
		public static String MSG_TABLET_CONFIRM_CLEAR						="CONFIRM_CLEAR";
		public static String MSG_TABLET_EXIT_PROMPT							="EXIT_PROMPT";
		public static String MSG_TABLET_MEDEVENT_RECORD_CALL				="MEDEVENT_RECORD_CALL";
		public static String MSG_TABLET_SEARCH_RECORD_CALL					="SEARCH_RECORD_CALL";
		/// <summary>
		/// SYNC_WITH_1_ERROR has an underscore before ERROR, while UPLOAD_WITH_1ERROR above does
		/// not. Each must be matched as written.
		/// </summary>
		public static String MSG_TABLET_SYNC_WITH_1_ERROR                   ="SYNC_WITH_1_ERROR";
		public static String MSG_TABLET_SYNC_WITH_ERRORS                    ="SYNC_WITH_ERRORS";
		// menus
		public static String MSG_TABLET_FILE								="FILE";
		/// <summary>
		/// Menu keys overlap other groups: VIEW equals MSG_VIEW and OPTIONS equals
		/// MSG_COMMON_OPTIONS.
		/// </summary>
		public static String MSG_TABLET_ACTIONS								="ACTIONS";
		public static String MSG_TABLET_ADVANCED							="ADVANCED";
		public static String MSG_TABLET_VIEW								="VIEW";
		public static String MSG_TABLET_EXIT								="EXIT";
		public static String MSG_TABLET_SEND_RECEIVE						="SEND_RECEIVE";
		public static String MSG_TABLET_VIEW_SYNC_LOG						="VIEW_SYNC_LOG";
		public static String MSG_TABLET_VIEW_PENDING_CHANGES				="VIEW_PENDING_CHANGES";
		public static String MSG_TABLET_LOGIN_INFO							="LOGIN_INFO";
		/// <summary>
		/// REFRESH_DATABASE is distinct from REFRESH_DB and FULL_DATABASE_REFRESH.
		/// </summary>
		public static String MSG_TABLET_REFRESH_DATABASE					="REFRESH_DATABASE";
		public static String MSG_TABLET_OPTIONS								="OPTIONS";
		public static String MSG_TABLET_STATUS_BAR							="STATUS_BAR";
		public static String MSG_TABLET_FULLSCREEN							="FULLSCREEN";
		public static String MSG_TABLET_FULLSCREEN_OFF						="FULLSCREEN_OFF";
		public static String MSG_TABLET_ABOUT_VMOBILE						="ABOUT_VMOBILE";
		public static String MSG_TABLET_VERSION								="VERSION";
		public static String MSG_TABLET_ALL_RIGHTS_RESERVED					="ALL_RIGHTS_RESERVED";
		// view log
		public static String MSG_TABLET_ACTIVITY_LOG_ELLIPSIS				="ACTIVITY_LOG_ELLIPSIS";
		/// <summary>
		/// ACTIVITY_LOG and ACTIVITY_LOG_ELLIPSIS are two keys. The ellipsis variant is a separate
		/// entry, not built by appending characters.
		/// </summary>
		public static String MSG_TABLET_ACTIVITY_LOG						="ACTIVITY_LOG";
		public static String MSG_TABLET_TIME								="TIME";
		public static String MSG_TABLET_PROCESS								="PROCESS";
		public static String MSG_TABLET_ID									="ID";
		public static String MSG_TABLET_DESCRIPTION							="DESCRIPTION";		
		// login info
		public static String MSG_TABLET_LOGGED_IN							="LOGGED_IN";		
		/// <summary>
		/// LAST_SYNC differs from MSG_COMMON_LAST_SYNCED, which holds LAST_SYNCED.
		/// </summary>
		public static String MSG_TABLET_LAST_SYNC							="LAST_SYNC";		
		public static String MSG_TABLET_OBJECT								="OBJECT";		
		public static String MSG_TABLET_STATUS								="STATUS";		
		public static String MSG_TABLET_MESSAGE								="MESSAGE";		
		public static String MSG_TABLET_PENDING_CHANGES						="PENDING_CHANGES";		
		// viewsynclog/pending changes
		public static String MSG_TABLET_SYNC_LOG							="SYNC_LOG";		
		/// <summary>
		/// CONFIRM equals MSG_COMMON_CONFIRM and MSG_CONSENTCAPTURE_CONFIRM; NAME on the next field
		/// equals MSG_COMMON_NAME.
		/// </summary>
		public static String MSG_TABLET_CONFIRM								="CONFIRM";		
		public static String MSG_TABLET_NAME								="NAME";		
		public static String MSG_TABLET_VIEW_LOG							="VIEW_LOG";		
		// login info/options		
		public static String MSG_TABLET_USER_NAME							="USER_NAME";		
		/// <summary>
		/// USER_NAME, VAULT_NAME and PASSWORD hold key names only; no credential values appear
		/// here.
		/// </summary>
		public static String MSG_TABLET_VAULT_NAME							="VAULT_NAME";		
		public static String MSG_TABLET_PASSWORD							="PASSWORD";		
		public static String MSG_TABLET_CHANGE_USER							="CHANGE_USER";		
		public static String MSG_TABLET_PROXY_HOST							="PROXY_HOST";		
		public static String MSG_TABLET_PROXY_PORT							="PROXY_PORT";		
		public static String MSG_TABLET_LOGIN_OPTIONS						="LOGIN_OPTIONS";
		/// <summary>
		/// LOGIN_INFO_ELLIPSIS is a separate key from LOGIN_INFO in the menu block.
		/// </summary>
		public static String MSG_TABLET_LOGIN_INFO_ELLIPSIS					="LOGIN_INFO_ELLIPSIS";
		public static String MSG_TABLET_LOG_LEVEL							="LOG_LEVEL";		
		public static String MSG_TABLET_KEEP_LOG_FILES						="KEEP_LOG_FILES";		
		public static String MSG_TABLET_SEND_LOGS							="SEND_LOGS";		
		/// <summary>
		/// NONE equals MSG_COMMON_NONE. EVENTS, WARNINGS and INFORMATIONAL are separate keys beside
		/// it.
		/// </summary>
		public static String MSG_TABLET_NONE								="NONE";		
		public static String MSG_TABLET_EVENTS								="EVENTS";		
		public static String MSG_TABLET_WARNINGS							="WARNINGS";			
		public static String MSG_TABLET_INFORMATIONAL						="INFORMATIONAL";			
		/// <summary>
		/// ONEDAY and DAYS are separate keys, and nothing here picks between them.
		/// </summary>
		public static String MSG_TABLET_ONEDAY								="ONEDAY";			
		public static String MSG_TABLET_DAYS								="DAYS";
		public static String MSG_TABLET_VMOBILE								="VMOBILE";			
		public static String MSG_TABLET_SENDING								="SENDING";			
		/// <summary>
		/// NOCHANGES, ONECHANGE and MANYCHANGES are three keys; any choice by count happens outside
		/// this type.
		/// </summary>
		public static String MSG_TABLET_NOCHANGES							="NOCHANGES";			
		public static String MSG_TABLET_ONECHANGE							="ONECHANGE";			
		public static String MSG_TABLET_MANYCHANGES							="MANYCHANGES";
		//obj info
		public static String MSG_TABLET_VIEW_OBJ_INFO						="VIEW_OBJ_INFO";			
		/// <summary>
		/// SELECT_RECORD_TYPE and SELECT_OBJ_RECORD_TYPE are distinct keys.
		/// </summary>
		public static String MSG_TABLET_OBJ_INFO							="OBJ_INFO";	
		public static String MSG_TABLET_NEW_OBJECT							="NEW_OBJECT";	
		public static String MSG_TABLET_SELECT_RECORD_TYPE					="SELECT_RECORD_TYPE";
		public static String MSG_TABLET_SELECT_OBJ_RECORD_TYPE				="SELECT_OBJ_RECORD_TYPE";	
		public static String MSG_TABLET_RECORD_TYPE_OF						="RECORD_TYPE_OF";	
		public static String MSG_TABLET_AVAIL_RECORD_TYPES					="AVAIL_RECORD_TYPES";	
		public static String MSG_TABLET_RECORD_TYPE_NAME					="RECORD_TYPE_NAME";	
		// activity signature		
		public static String MSG_TABLET_BACK_TO								="BACK_TO";
		/// <summary>
		/// FORWARD_TO pairs in naming with BACK_TO above. Both differ from MSG_COMMON_BACK and
		/// MSG_COMMON_FORWARD.
		/// </summary>
		public static String MSG_TABLET_FORWARD_TO							="FORWARD_TO";		
		public static String MSG_TABLET_SWAP_SIGNEE							="SWAP_SIGNEE";		
		public static String MSG_TABLET_FLIP								="FLIP";		
		public static String MSG_TABLET_ACCEPT								="ACCEPT";		
		public static String MSG_TABLET_CLEAR_SIGNATURE						="CLEAR_SIGNATURE";		
		/// <summary>
		/// Equal to MSG_TABLET_CONFIRM_CLEAR, but declared without the TABLET prefix.
		/// </summary>
		public static String MSG_CONFIRM_CLEAR								= "CONFIRM_CLEAR";
		public static String MSG_TABLET_SWAP_ACCOUNT						="SWAP_ACCOUNT";		
		public static String MSG_TABLET_SEARCH_ATTENDEE						="SEARCH_ATTENDEE";		
		public static String MSG_TABLET_START_DATE							="START_DATE";		
		public static String MSG_TABLET_TARGET_DATE							="TARGET_DATE";		
		public static String MSG_TABLET_DURATION							="DURATION";		
		public static String MSG_TABLET_SCHEDULE_ACTIVITY					="SCHEDULE_ACTIVITY";		
		public static String MSG_TABLET_ENTER_PROXY							="ENTER_PROXY";		
		public static String MSG_TABLET_PROXY_INVALID						="PROXY_INVALID";		
		public static String MSG_TABLET_VIEW_OFFICE_BEST_TIMES				="VIEW_OFFICE_BEST_TIMES";	
		public static String MSG_TABLET_SELECT								="SELECT";
		/// <summary>
		/// NUMBER_TOO_LARGE, INVALID_NUMBER and ENTER_NUMBER are separate keys.
		/// </summary>
		public static String MSG_TABLET_NUMBER_TOO_LARGE					="NUMBER_TOO_LARGE";		
		public static String MSG_TABLET_INVALID_NUMBER						="INVALID_NUMBER";		
		public static String MSG_TABLET_ONE_TIME_DROP_ERROR					="ONE_TIME_DROP_ERROR";		
		public static String MSG_TABLET_OBJECT_NOT_EXIST					="OBJECT_NOT_EXIST";		
		public static String MSG_TABLET_ENTER_NUMBER						="ENTER_NUMBER";		
		public static String MSG_TABLET_NO_CONNECTION2						="NO_CONNECTION2";		
		public static String MSG_TABLET_AUTH_FAILURE						="AUTH_FAILURE";		
		public static String MSG_TABLET_LOGIN_FAILED						="LOGIN_FAILED";		
		public static String MSG_TABLET_LOGIN_FAILED_SFDC					="LOGIN_FAILED_SFDC";		
		public static String MSG_TABLET_NO_CONTACTS							="NO_CONTACTS";		
		public static String MSG_TABLET_OPERATION							="OPERATION";		
		public static String MSG_TABLET_NO_ERRORS							="NO_ERRORS";		
		public static String MSG_TABLET_UNDELETE							="UNDELETE";		
		public static String MSG_TABLET_EMAIL_LOG_FILES						="EMAIL_LOG_FILES";		
		public static String MSG_TABLET_SEND_LOG_FILES						="SEND_LOG_FILES";		
		public static String MSG_TABLET_ERROR_SENDING_LOGS					="ERROR_SENDING_LOGS";		
		public static String MSG_TABLET_SUCCESS_SENT_LOGS					="SUCCESS_SENT_LOGS";	
		public static String MSG_TABLET_CANCELED_CALL_CANCEL				="CANCELED_CALL_CANCEL";
		public static String MSG_TABLET_POTENTIAL_MATCH						="POTENTIAL_MATCH";	
		/// <summary>
		/// SUBMITTED and SAVED differ from SUBMITTED_CALL and SAVED_CALL in the logging block;
		/// SAVED also equals MSG_CLM_SAVED.
		/// </summary>
		public static String MSG_TABLET_SUBMITTED						="SUBMITTED";
		public static String MSG_TABLET_SAVED						="SAVED";
		public static String MSG_TABLET_CANCELED_CALL_TAB					="CANCELED_CALL_TAB";		
		public static String MSG_TABLET_CANCELED_CALL_SEND					="CANCELED_CALL_SEND";	
		public static String MSG_TABLET_CANCELED_CALL_LINK					="CANCELED_CALL_LINK";	
		public static String MSG_TABLET_UNSAVED_CALL_WARNING				="UNSAVED_CALL_WARNING";
		public static String MSG_TABLET_CANCELED_CALL_REFRESH				="CANCELED_CALL_REFRESH";
		public static String MSG_TABLET_SEND_UNSYNCED_NOW					="SEND_UNSYNCED_NOW";
		public static String MSG_TABLET_SEND_DATA_NOW						="SEND_DATA_NOW";
		public static String MSG_TABLET_AUTHENTICATION_FAILED               = "AUTHENTICATION_FAILED";
		// Info/Error Logging Messages
		public static String MSG_TABLET_APPLICATION_STARTED				="APPLICATION_STARTED";
		/// <summary>
		/// The logging keys from here on share the tablet prefix with the display keys above; the
		/// values alone do not mark them as log text.
		/// </summary>
		public static String MSG_TABLET_ERROR_OCCURRED						="ERROR_OCCURRED";
		public static String MSG_TABLET_FATAL_ERROR							="FATAL_ERROR";
		public static String MSG_TABLET_APPLICATION_EXITED_ERROR			="APPLICATION_EXITED_ERROR";
		public static String MSG_TABLET_APPLICATION_EXITED					="APPLICATION_EXITED";
		public static String MSG_TABLET_DELETED								="DELETED";
		public static String MSG_TABLET_CAPTURED_SIGNATURE					="CAPTURED_SIGNATURE";
		public static String MSG_TABLET_CLEARED_SIGNATURE					="CLEARED_SIGNATURE";
		public static String MSG_TABLET_SAMPLE_CARD_VALUE_CHANGE			="SAMPLE_CARD_VALUE_CHANGE";
		public static String MSG_TABLET_SAMPLE_SEND_CARD_VALUE_CHANGE		="SAMPLE_SEND_CARD_VALUE_CHANGE";
		public static String MSG_TABLET_SUBMITTED_CALL						="SUBMITTED_CALL";
		public static String MSG_TABLET_SAVED_CALL							="SAVED_CALL";
		/// <summary>
		/// SYNC is a bare key, distinct from the MSG_CAT_SYNC category value Sync.
		/// </summary>
		public static String MSG_TABLET_SYNC								="SYNC";
		public static String MSG_TABLET_BEGINNING_REFRESH					="BEGINNING_REFRESH";
		public static String MSG_TABLET_REFRESH_COMPLETE					="REFRESH_COMPLETE";
		public static String MSG_TABLET_SERVER_MAINTENANCE					="SERVER_MAINTENANCE";
		public static String MSG_TABLET_DOWNLOAD_COMPLETE					="DOWNLOAD_COMPLETE";
		public static String MSG_TABLET_SYNC_UNABLE_CONNECT					="SYNC_UNABLE_CONNECT";
		public static String MSG_TABLET_BEGINNING_SEND_RECEIVE				="BEGINNING_SEND_RECEIVE";
		public static String MSG_TABLET_SEND_RECEIVE_COMPLETE				="SEND_RECEIVE_COMPLETE";
		public static String MSG_TABLET_CANCELED_SIGNATURE_CAPTURE			="CANCELED_SIGNATURE_CAPTURE";
		public static String MSG_TABLET_DELETED_CALL_CALL_REPORT			="DELETED_CALL_CALL_REPORT";
		public static String MSG_TABLET_DELETED_CALL_MY_SCHEDULE			="DELETED_CALL_MY_SCHEDULE";		
		public static String MSG_TABLET_LAST_UPDATE							="LAST_UPDATE";		
		public static String MSG_TABLET_NO_ACCOUNTS_SELECTED				="NO_ACCOUNTS_SELECTED";		
		public static String MSG_TABLET_OPTIONS_TITLE						="OPTIONS_TITLE";		
		public static String MSG_TABLET_CONTINUE							="CONTINUE";		
		public static String MSG_TABLET_REQUEST_RECEIPT						="REQUEST_RECEIPT";		
		/// <summary>
		/// CLEAR equals MSG_COMMON_CLEAR.
		/// </summary>
		public static String MSG_TABLET_CLEAR								="CLEAR";		
		public static String MSG_TABLET_TOO_MANY_ROWS						="TOO_MANY_ROWS";		
		public static String MSG_TABLET_MORE_25_MATCHES						="MORE_25_MATCHES";		
		/// <summary>
		/// UNDO equals MSG_CLM_UNDO.
		/// </summary>
		public static String MSG_TABLET_UNDO								="UNDO";		
		public static String MSG_TABLET_ACCOUNT_REQUIRED_INFO				="ACCOUNT_REQUIRED_INFO";		
		public static String MSG_TABLET_ADDRESS_REQUIRED_INFO				="ADDRESS_REQUIRED_INFO";		
		public static String MSG_TABLET_LICENSE_INFO						="LICENSE_INFO";		
		public static String MSG_TABLET_MAY_EXIST							="MAY_EXIST";		
		public static String MSG_TABLET_CHECKING_NEW						="CHECKING_NEW";		
		public static String MSG_TABLET_UPDATING_CONFIG						="UPDATING_CONFIG";		
		public static String MSG_TABLET_CALLS_PER_DAY						="CALLS_PER_DAY";		
		public static String MSG_TABLET_SCHEDULE							="SCHEDULE";		
		public static String MSG_TABLET_SCHEDULE_CALLS						="SCHEDULE_CALLS";		
		/// <summary>
		/// REFRESH equals MSG_SYNC_REFRESH.
		/// </summary>
		public static String MSG_TABLET_REFRESH								="REFRESH";		
		public static String MSG_TABLET_DOWNLOAD_ANALYTICS					="DOWNLOAD_ANALYTICS";		
		public static String MSG_TABLET_BEGINNING_ANALYTICS_DOWNLOAD		="BEGINNING_ANALYTICS_DOWNLOAD";		
		public static String MSG_TABLET_ANALYTICS_DOWNLOAD_COMPLETE			="ANALYTICS_DOWNLOAD_COMPLETE";		
		public static String MSG_TABLET_RECEIVING_ANALYTICS_DATA			="RECEIVING_ANALYTICS_DATA";		
		public static String MSG_TABLET_ACCOUNT_SUMMARY						="ACCOUNT_SUMMARY";		
		public static String MSG_TABLET_LINKS								="LINKS";		
		public static String MSG_TABLET_CONTENT_VIEW						="CONTENT_VIEW";		
		public static String MSG_TABLET_PRODUCTION_STATUS					="PRODUCTION_STATUS";		
		/// <summary>
		/// The field is named TRAINING_ONLY but holds TRAINING_ONLY_STATUS.
		/// </summary>
		public static String MSG_TABLET_TRAINING_ONLY						="TRAINING_ONLY_STATUS";		
		public static String MSG_TABLET_ACTIVATION_DATE						="ACTIVATION_DATE";		
		public static String MSG_TABLET_FILTER								="FILTER";	
		/// <summary>
		/// Accounts is a capitalized word, unlike the upper-case ACCOUNTS held by
		/// MSG_ALIGN_ACCOUNTS.
		/// </summary>
		public static String MSG_TABLET_ACCOUNTS							="Accounts";
		public static String MSG_TABLET_FIELD_NOT_EXIST						="FIELD_NOT_EXIST";		
		public static String MSG_TABLET_SCHEDULER							="SCHEDULER";		
		public static String MSG_TABLET_APPLY_FILTERS						="APPLY_FILTERS";		
		/// <summary>
		/// The field name is plural (ADD_FILTERS), but the value is ADD_FILTER.
		/// </summary>
		public static String MSG_TABLET_ADD_FILTERS							="ADD_FILTER";		
		/// <summary>
		/// SELECTED_FILTERS equals MSG_ALIGN_SELECTED_FILTERS.
		/// </summary>
		public static String MSG_TABLET_SELECTED_FILTERS					="SELECTED_FILTERS";		
		public static String MSG_CONFIRM_CHANGE                             = "CONFIRM_CHANGE";
		public static String MSG_TABLET_CANNOT_ADDFILTER					="CANNOT_ADD_FILTER";		
		public static String MSG_BB_CANNOT_DOWNLOAD_METADATA                ="DESCRIBE_DOWNLOAD_FAILED_PLEASE_TRY_AGAIN";
		public static String MSG_TABLET_SYNC_WARN							="SYNC_WARN_MESSAGE";	
		public static String MSG_MEDIA_SYNC_OVERDUE                         = "MEDIA_SYNC_OVERDUE";			//used in BB
		public static String MSG_TABLET_NOT_AUTHORIZED_TO_USE_APP           = "NOT_AUTHORIZED_TO_USE_APP";	//used in BB
		public static String MSG_TABLET_SETTINGS                            = "SETTINGS";					//used in BB
		public static String MSG_TABLET_SIGN_IN_FAILED                      = "SIGN_IN_FAILED";				//used in BB
		public static String MSG_TABLET_DELETED_TOT_MY_SCHEDULE				="DELETED_TOT_MY_SCHEDULE";		
		public static String MSG_TABLET_DELETED_EVENT_MY_SCHEDULE			="DELETED_EVENT_MY_SCHEDULE";
		public static String MSG_TABLET_DELETED_CYCLE_MY_SCHEDULE			="DELETED_CYCLE_MY_SCHEDULE";
		public static String MSG_TABLET_TIME_OFF_TERRITORY					="TIME_OFF_TERRITORY";		
		/// <summary>
		/// CALENDAR equals the category value MSG_CAT_CALENDAR, so a message key and a category
		/// name share the same text.
		/// </summary>
		public static String MSG_TABLET_CALENDAR							="CALENDAR";		
		public static String MSG_TABLET_ALL_DAY_EVENT						="ALL_DAY_EVENT";		
		/// <summary>
		/// ADD_LABEL equals MSG_ADD_LABEL.
		/// </summary>
		public static String MSG_TABLET_ADD_LABEL							="ADD_LABEL";		
		public static String MSG_TABLET_ALL_DAY								="ALL_DAY";		
		/// <summary>
		/// The report field names add REPORT_, but the values OFF_HOURS, PRINTED and COLOR do not.
		/// </summary>
		public static String MSG_TABLET_REPORT_OFF_HOURS					="OFF_HOURS";		
		public static String MSG_TABLET_REPORT_PRINTED						="PRINTED";		
		public static String MSG_TABLET_REPORT_STATUS						="REPORT_STATUS";		
		public static String MSG_TABLET_REPORT_COLOR						="COLOR";		
		public static String MSG_TABLET_REPORT_LICENSE_VALID_TO_SAMPLE		="LICENSE_VALID_TO_SAMPLE";		
		public static String MSG_TABLET_ADDRESS								="ADDRESS";		
		public static String MSG_TABLET_PLANNED								="PLANNED";		
		public static String MSG_TABLET_DOUBLE_CLICK_TO_ADD_EDIT_CALL_CYCLE = "DOUBLE_CLICK_TO_ADD_EDIT_CALL_CYCLE";		
		/// <summary>
		/// UNDEFINED and the UNDEFINIED value of MSG_TABLET_UNDEFINIED are two distinct strings,
		/// both declared.
		/// </summary>
		public static String MSG_TABLET_UNDEFINED							="UNDEFINED";		
		public static String MSG_TABLET_WEEK								="WEEK";		
		public static String MSG_TABLET_CYCLE								="CYCLE";		
		public static String MSG_TABLET_CYCLE_CALENDAR						="CYCLE_CALENDAR";		
		public static String MSG_TABLET_SELECT_DATE							="SELECT_DATE";		
		public static String MSG_TABLET_DELETE_FROM_0_1						="DELETE_FROM_0_1";		
		public static String MSG_TABLET_NO_CYCLE_TO_DELETE					="NO_CYCLE_TO_DELETE";			
		public static String MSG_TABLET_CLICK_OK_TO_DELETE_0_CYCLE			="CLICK_OK_TO_DELETE_0_CYCLE";		
		public static String MSG_TABLET_PROCESSING_DELETE_PLEASE_WAIT		="PROCESSING_DELETE_PLEASE_WAIT";		
		public static String MSG_TABLET_UNABLE_TO_DELETE_CERTAIN_CALENDAR_ITEMS	="UNABLE_TO_DELETE_CERTAIN_CALENDAR_ITEMS";		
		public static String MSG_TABLET_CALL_DATA_MAY_BE_LOST				="CALL_DATA_MAY_BE_LOST";	
		public static String MSG_TABLET_TOT_DATA_MAY_BE_LOST                ="TOT_DATA_MAY_BE_LOST";
		public static String MSG_TABLET_CLICK_OK_TO_DELETE_CALENDAR_APPOINTMENT	="CLICK_OK_TO_DELETE_CALENDAR_APPOINTMENT";		
		public static String MSG_TABLET_NO_DATA_TO_PRINT					="NO_DATA_TO_PRINT";		
		public static String MSG_TABLET_NO_PLANNED_CALLS_TO_DELETE			="NO_PLANNED_CALLS_TO_DELETE";		
		public static String MSG_TABLET_CLICK_OK_TO_DELETE_0_PLANNED_CALLS	="CLICK_OK_TO_DELETE_0_PLANNED_CALLS";		
		public static String MSG_TABLET_OPEN_CALL							="OPEN_CALL";
		public static String MSG_TABLET_OPEN_TOT							="OPEN_TOT";		
		public static String MSG_TABLET_OPEN_EVENT							="OPEN_EVENT";		
		public static String MSG_TABLET_OPEN_MEDICAL_EVENT 					="OPEN_MEDICAL_EVENT";
		public static String MSG_TABLET_MAIL_TO_CALL_3_PARAMS				="MAIL_TO_CALL_3_PARAMS";
		public static String MSG_TABLET_MAIL_TO_EVENT_4_PARAMS				="MAIL_TO_EVENT_4_PARAMS";		
		public static String MSG_TABLET_INVALID_CALENDAR_ITEM				="INVALID_CALENDAR_ITEM";		
		public static String MSG_TABLET_CALL								="CALL";		
		public static String MSG_TABLET_CALL_NOTES							="CALL_NOTES";		
		public static String MSG_TABLET_CALENDAR_EVENT						="CALENDAR_EVENT";		
		public static String MSG_TABLET_MEDICAL_EVENT						="MEDICAL_EVENT";		
		public static String MSG_TABLET_VIEW_OTHER_USERS_CALENDARS			="VIEW_OTHER_USERS_CALENDARS";		
		public static String MSG_TABLET_VIEW_OTHER_USERS_CALL_CYCLES		="VIEW_OTHER_USERS_CALL_CYCLES";		
		public static String MSG_TABLET_INFORMATION							="INFORMATION";		
		public static String MSG_TABLET_NO_CALL_SCHEDULED_1_PARAM			="NO_CALL_SCHEDULED_1_PARAM";		
		public static String MSG_TABLET_ADDING_DATA_PLEASE_WAIT				="ADDING_DATA_PLEASE_WAIT";		
		public static String MSG_TABLET_ADD_TO_WEEK							="ADD_TO_WEEK";		
		public static String MSG_TABLET_ADD_TO								="ADD_TO";		
		/// <summary>
		/// Unassigned is a capitalized word amid upper-case keys.
		/// </summary>
		public static String MSG_TABLET_UNASSIGNED							="Unassigned";		
		public static String MSG_TABLET_NOT_AVAILABLE						="NOT_AVAILABLE";		
		public static String MSG_TABLET_TOOLTIP_DELETE_CALL_CYCLE			="TOOLTIP_DELETE_CALL_CYCLE";		
		public static String MSG_TABLET_TOOLTIP_ADD_CALL_CYCLE				="TOOLTIP_ADD_CALL_CYCLE";		
		public static String MSG_TABLET_TOOLTIP_DELETE_ALL_PLANNED_CALLS	="TOOLTIP_DELETE_ALL_PLANNED_CALLS";		
		public static String MSG_TABLET_TOOLTIP_ADD_PLANNED_CALLS_OR_CYCLE	="TOOLTIP_ADD_PLANNED_CALLS_OR_CYCLE";		
		public static String MSG_TABLET_MENU_NEW_CALL						="MENU_NEW_CALL";		
		public static String MSG_TABLET_MENU_NEW_CALENDAR_ENTRY				="MENU_NEW_CALENDAR_ENTRY";		
		public static String MSG_TABLET_MENU_NEW_TOT				    	="MENU_NEW_TOT";		
		public static String MSG_TABLET_MENU_OPEN_CALL						="MENU_OPEN_CALL";		
		public static String MSG_TABLET_MENU_OPEN_ACCOUNT					="MENU_OPEN_ACCOUNT";	
		public static String MSG_TABLET_MENU_COLOR							="MENU_COLOR";
		public static String MSG_TABLET_MENU_COLOR_CLEAR					="MENU_COLOR_CLEAR";		
		public static String MSG_TABLET_MENU_COLOR_GRAY						="MENU_COLOR_GRAY";		
		public static String MSG_TABLET_MENU_COLOR_GREEN					="MENU_COLOR_GREEN";		
		public static String MSG_TABLET_MENU_COLOR_YELLOW					="MENU_COLOR_YELLOW";		
		public static String MSG_TABLET_MENU_DELETE							="MENU_DELETE";		
		public static String MSG_TABLET_MENU_DETAIL_PRIORITY				="MENU_DETAIL_PRIORITY";		
		public static String MSG_TABLET_MENU_FORWARD_AS_EMAIL				="MENU_FORWARD_AS_EMAIL";		
		public static String MSG_TABLET_MENU_MAP_THIS_ADDRESS				="MENU_MAP_THIS_ADDRESS";		
		public static String MSG_TABLET_MENU_MULTICHANNEL_CALENDAR			="MENU_MULTICHANNEL_CALENDAR";		
		/// <summary>
		/// The field is named MENU_ACCOUNT_SUMMARY but holds MENU_ACCOUNT_SUMMARY_CALENDAR.
		/// </summary>
		public static String MSG_TABLET_MENU_ACCOUNT_SUMMARY			    ="MENU_ACCOUNT_SUMMARY_CALENDAR";		
		public static String MSG_TABLET_MENU_CLONE_CALL						="MENU_CLONE_CALL";		
		public static String MSG_TABLET_MENU_NEW_CYCLE						="MENU_NEW_CYCLE";		
		public static String MSG_TABLET_MENU_EDIT_CYCLE_TITLE				="MENU_EDIT_CYCLE_TITLE";
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_ACTION			="DAY_VIEW_COL_HEADER_ACTION";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_ACCOUNT			="DAY_VIEW_COL_HEADER_ACCOUNT";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_ACCOUNT_ADDRESS	="DAY_VIEW_COL_HEADER_ACCOUNT_ADDRESS";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_TIME			="DAY_VIEW_COL_HEADER_TIME";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_ADDRESS			="DAY_VIEW_COL_HEADER_ADDRESS";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_PRE_CALL_NOTES	="DAY_VIEW_COL_HEADER_PRE_CALL_NOTES";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_SEGMENTS		="DAY_VIEW_COL_HEADER_SEGMENTS";		
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_PRESENTATIONS	="DAY_VIEW_COL_HEADER_PRESENTATIONS";		
		/// <summary>
		/// The field name ends in CONFLICT but the value ends in CONFLICT_STATUS.
		/// </summary>
		public static String MSG_TABLET_DAY_VIEW_COL_HEADER_CONFLICT		="DAY_VIEW_COL_HEADER_CONFLICT_STATUS";		
		public static String MSG_TABLET_DAY_VIEW_TOOLTIP_STATUS				="DAY_VIEW_TOOLTIP_STATUS";		
		public static String MSG_TABLET_DAY_VIEW_TOOLTIP_COLOR				="DAY_VIEW_TOOLTIP_COLOR";		
		public static String MSG_TABLET_DAY_VIEW_TOOLTIP_PRE_CALL_NOTES		="DAY_VIEW_TOOLTIP_PRE_CALL_NOTES";		
		public static String MSG_TABLET_DAY_VIEW_TOOLTIP_EXPLORIA_CHECKBOX	="DAY_VIEW_TOOLTIP_EXPLORIA_CHECKBOX";		
		public static String MSG_TABLET_DAY_VIEW_LINK_PRESENTATIONS_ADD_EDIT="DAY_VIEW_LINK_PRESENTATIONS_ADD_EDIT";		
		public static String MSG_TABLET_DAY_VIEW_LINK_PRESENTATIONS_PREVIEW ="DAY_VIEW_LINK_PRESENTATIONS_PREVIEW";		
		public static String MSG_TABLET_CALENDAR_SEARCH_TOOLTIP_ADD_AS_INDIVIDUAL ="CALENDAR_SEARCH_TOOLTIP_ADD_AS_INDIVIDUAL";		
		public static String MSG_TABLET_CALENDAR_SEARCH_TEXT_ADD_AS_INDIVIDUAL ="CALENDAR_SEARCH_TEXT_ADD_AS_INDIVIDUAL";		
		public static String MSG_TABLET_CALENDAR_MAP_OVER_LIMIT_WARNING 	 ="CALENDAR_MAP_OVER_LIMIT_WARNING";		
		public static String MSG_TABLET_CALENDAR_MAP_NO_ADDRESS_FOUND 		 ="CALENDAR_MAP_NO_ADDRESS_FOUND";		
		public static String MSG_TABLET_CALENDAR_CYCLE_TITLE 		 		 ="CALENDAR_CYCLE_TITLE";

		/// <summary>
		/// SELECT_ALL also belongs to MSG_MYACCOUNTS_SELECTALL and MSG_CLM_SELECT_ALL.
		/// </summary>
		public static String MSG_TABLET_SELECT_ALL = "SELECT_ALL";

		/// <summary>
		/// From here the tablet fields use the lower-case string keyword, which is the same type as
		/// String.
		/// </summary>
		public static string MSG_TABLET_LOGOUT_CONFIRM = "LOGOUT_CONFIRM";

		/// <summary>
		/// Holds UNDEFINIED, spelled as shown, and is not equal to MSG_TABLET_UNDEFINED.
		/// </summary>
		public static string MSG_TABLET_UNDEFINIED = "UNDEFINIED";

		/// <summary>
		/// INVALID_EMAIL and ERROR_INVALID_EMAIL on the next field are distinct keys.
		/// </summary>
		public static string MSG_TABLET_INVALID_EMAIL = "INVALID_EMAIL";
		/// <summary>
		/// Declared without the MSG_ prefix, next to MSG_TABLET_INVALID_EMAIL.
		/// </summary>
		public static string ERROR_INVALID_EMAIL = "ERROR_INVALID_EMAIL";

		public static string MSG_TABLET_SIGNED = "SIGNED";
		// Cycle Plan Messages
		public static String MSG_CYCLE_PLAN_APPLY_LIST							="ApplyList";
		/// <summary>
		/// Cycle plan keys start in PascalCase (ApplyList, MyCalls) and switch to upper snake case
		/// from CYCLE_PLAN_TAB_COLS on.
		/// </summary>
		public static String MSG_CYCLE_PLAN_APPLY_ACCOUNT_LIST					="ApplyAccountList";	
		public static String MSG_CYCLE_PLAN_MY_CALLS							="MyCalls";	
		/// <summary>
		/// The field is named TEAM_CALLS, but the value is TotalCalls.
		/// </summary>
		public static String MSG_CYCLE_PLAN_TEAM_CALLS                          ="TotalCalls";	
		public static String MSG_CYCLE_PLAN_TAB_COLS                            ="CYCLE_PLAN_TAB_COLS";	
		
		public static String MSG_CYCLE_PLAN_NO_DATA_DISPLAY                     ="CYCLE_PLAN_NO_DATA_DISPLAY";	
		public static String MSG_CYCLE_PLAN_NO_DATA_MESSAGE	                    ="CYCLE_PLAN_NO_DATA_MESSAGE";	
		/// <summary>
		/// CYCLE_PLAN_THRESHOLD is the key text. DEFAULT_CYCLE_PLAN_THRESHOLD in the home page
		/// block is a separate string of two comma-separated numbers.
		/// </summary>
		public static String MSG_CYCLE_PLAN_THRESHOLD	                        ="CYCLE_PLAN_THRESHOLD";	
		public static String MSG_CYCLE_PLAN_ACTUAL	                            ="CYCLE_PLAN_ACTUAL";	
		public static String MSG_CYCLE_PLAN_PLANNED		                        ="CYCLE_PLAN_PLANNED";
		public static String MSG_CYCLE_PLAN_PERCENT_ACHIEVED                    ="CYCLE_PLAN_PERCENT_ACHIEVED";
		
		//Order Management
		public static String MSG_OM_NO_UNIT_PRICE = "NO_UNIT_PRICE";
		/// <summary>
		/// Order management values mix styles: Kit_Components_Fixed, DefaultValueError and
		/// New_Order do not follow the upper snake case of their neighbours.
		/// </summary>
		public static String MSG_OM_KIT_COMPONENTS_FIXED = "Kit_Components_Fixed";
		public static String MSG_OM_ORDER_TYPE_CHANGE_WARNING = "ORDER_TYPE_CHANGE_WARNING";
		public static String MSG_OM_BRAND_QUANTITY_ERROR = "BRAND_QUANTITY_ERROR";
		/// <summary>
		/// The _DEF suffix marks literal text with three placeholders. String.Format(this, "X", 2,
		/// 10) gives "You have entered quantities outside the permitted range for brand X (min=2,
		/// max=10)." The parentheses and equals signs are literal.
		/// </summary>
		public static String MSG_OM_BRAND_QUANTITY_ERROR_DEF = "You have entered quantities outside the permitted range for brand {0} (min={1}, max={2}).";
		/// <summary>
		/// DefaultValueError is PascalCase, unlike the upper snake keys around it.
		/// </summary>
		public static String MSG_OM_DEFAULT_VALUE_ERROR = "DefaultValueError";
		public static String MSG_OM_ORDER_LINE_REQUIRED = "ORDER_LINE_REQUIRED";
		public static String MSG_OM_EMPTY_ORDER = "EMPTY_ORDER";
		// OM Change tracking
		public static String MSG_OM_OM2 = "order_management2__v";
		/// <summary>
		/// These two prompts hold English sentences rather than keys, although their names start
		/// with MSG_.
		/// </summary>
		public static String MSG_OM_DEL_PROMPT = "Changing it will delete any order lines you have added to this order. Continue?";
		public static String MSG_OM_RESET_PROMPT = "Changing type will reset all fields. Continue?";
		/// <summary>
		/// PRODUCT_SELECTOR_TITLE is the key and MSG_OM_SEL_PRODUCTS_DEF below holds the English
		/// title Product Selector.
		/// </summary>
		public static String MSG_OM_SEL_PRODUCTS = "PRODUCT_SELECTOR_TITLE";
		public static String MSG_OM_SEL_PRODUCTS_DEF = "Product Selector";
		
		/// <summary>
		/// The warning keys from here on are plain upper snake strings with no OM prefix in their
		/// values, except those that start OM_.
		/// </summary>
		public static String MSG_OM_DATE_CHANGE_WARNING = "ORDER_DATE_CHANGE_WARNING";
		public static String MSG_OM_CURRENCY_CHANGE_WARNING = "ORDER_CURRENCY_CHANGE_WARNING";
		public static String MSG_OM_PRODUCT_REMOVED_WARNING = "PRODUCT_REMOVED_WARNING";
		public static String MSG_OM_PRODUCT_ADDED_WARNING = "PRODUCT_ADDED_WARNING";
		public static String MSG_OM_DELIVERY_ORDERS_CHANGE_WARNING = "DELIVERY_ORDERS_CHANGE_WARNING";
		public static String MSG_OM_NEW_ORDER = "New_Order";
		public static String MSG_OM_MIN_DELIVERY_TIME_FRAME_WARNING = "MIN_DELIVERY_TIME_FRAME_WARNING";
		public static String MSG_OM_DELIVERY_PERIOD_WARNING = "DELIVERY_PERIOD_WARNING";
		public static String MSG_OM_NO_PRODUCTS = "NO_PRODUCTS";
		public static String MSG_OM_ADD_DELIVERY = "ADD_DELIVERY";
		public static String MSG_OM_FIRST_SPLIT_WARNING = "FIRST_SPLIT_WARNING";
		public static String MSG_OM_SPLIT_DISCREPANCY_ERROR = "SPLIT_DISCREPANCY_ERROR";
		public static String MSG_OM_DELETE_SPLIT_WARNING = "DELETE_SPLIT_WARNING";
		public static String MSG_OM_ORDER_TYPE_CHANGE_SPLIT_WARNING = "ORDER_TYPE_CHANGE_SPLIT_WARNING";
		public static String MSG_OM_UNSAVED_ORDER_WARNING = "UNSAVED_ORDER_WARNING";
		public static String MSG_OM_ORDER_LINE_COLUMN_WIDTH = "OM_ORDER_LINE_COLUMN_WIDTH";
		public static String MSG_OM_BUNDLE_PACK = "OM_BUNDLE_PACK";
		public static String MSG_OM_ADD_BUNDLE_PACK = "OM_ADD_BUNDLE_PACK";
		public static String MSG_OM_PRICE_BOOK_DELIVERY_ERROR = "PRICE_BOOK_DELIVERY_ERROR";
		public static String MSG_OM_ORDERS_REPORT = "ORDERS_REPORT";
		public static String MSG_OM_ORDERS_REPORT_ERROR = "ORDERS_REPORT_ERROR";
		public static String MSG_OM_PREVIOUSLY_ADDED = "PREVIOUSLY_ADDED";
		public static String MSG_OM_BELOW_PACK_QUANTITY = "OM_BELOW_PACK_QUANTITY";
		public static String MSG_OM_PRODUCT_SEPARATOR = "OM_PRODUCT_SEPARATOR";
		public static String MSG_OM_DELETE_FROM_BUNDLE = "OM_DELETE_FROM_BUNDLE";
		public static String MSG_OM_FIXED_UM_ERROR = "OM_FIXED_UM_ERROR";
		public static String MSG_OM_REVIEW_ORDER = "REVIEW_ORDER";
	
		/// <summary>
		/// The field names end in _vod, but the values do not.
		/// </summary>
		public static String MSG_OM_RELATED_IM_NOT_SUBMITTED_vod = "OM_RELATED_IM_NOT_SUBMITTED";
		public static String MSG_OM_IM_RELATED_OM_NOT_VOIDED_vod = "IM_RELATED_OM_NOT_VOIDED";
		public static String MSG_OM_IM_RELATED_OM_STAMPED = "IM_RELATED_OM_STAMPED";

		//Exploria Metrics
		public static String MSG_OM_OM_AUTO_CLOSE_ENTRY_PANEL        = "OM_AUTO_CLOSE_ENTRY_PANEL";
		/// <summary>
		/// Values here repeat the OM_ part once, while the field names repeat it twice
		/// (MSG_OM_OM_).
		/// </summary>
		public static String MSG_OM_OM_NEXT_PRODUCT					 = "OM_NEXT_PRODUCT";
		public static String MSG_OM_OM_PREVIOUS_PRODUCT				 = "OM_PREVIOUS_PRODUCT";

		// Inventory Management
		public static String MSG_IM_DELETE_IM_LINES = "DELETE_IM_LINES";
		/// <summary>
		/// DELETE_IM_LINES and CONFIRM_DELETE_IM_LINES form a title and confirmation pair of
		/// separate keys.
		/// </summary>
		public static String MSG_IM_CONFIRM_DELETE_IM_LINES = "CONFIRM_DELETE_IM_LINES";

   		//Additional Diagnostics
		public static String MSG_SYNC_VACUUM_FREECOUNT = "VACUUM_FREECOUNT";

		//Home Page
		public static String MSG_HOME_SALUTATION_TEXT = "HOME_SALUTATION_TEXT";
		/// <summary>
		/// Home page fields come in pairs: an MSG_ key and a DEFAULT_ field with English text under
		/// the same suffix. String.Format(this, "Admin") gives "Welcome, Admin."
		/// </summary>
		public static String DEFAULT_HOME_SALUTATION_TEXT = "Welcome, {0}.";
		public static String MSG_HOME_CALENDAR_MAP_LINK = "HOME_CALENDAR_MAP_LINK";
		public static String DEFAULT_HOME_CALENDAR_MAP_LINK = "Map";
		public static String MSG_HOME_CAL_NOTIFY_TOOLTIP_YES_1 = "HOME_CAL_NOTIFY_TOOLTIP_YES_1";
		/// <summary>
		/// The _1 and _M defaults carry singular and plural wording. Formatting this one with 1
		/// gives "1 overdue activity"; formatting the _M default below with 4 gives "4 overdue
		/// activities". The _NO default has no placeholder.
		/// </summary>
		public static String DEFAULT_HOME_CAL_NOTIFY_TOOLTIP_YES_1 = "{0} overdue activity";
		public static String MSG_HOME_CAL_NOTIFY_TOOLTIP_YES_M = "HOME_CAL_NOTIFY_TOOLTIP_YES_M";
		/// <summary>
		/// Plural counterpart of the _1 default above. Nothing here chooses between them.
		/// </summary>
		public static String DEFAULT_HOME_CAL_NOTIFY_TOOLTIP_YES_M = "{0} overdue activities";
		public static String MSG_HOME_CAL_NOTIFY_TOOLTIP_NO = "HOME_CAL_NOTIFY_TOOLTIP_NO";
		public static String DEFAULT_HOME_CAL_NOTIFY_TOOLTIP_NO = "No overdue activities";
		public static String MSG_HOME_CYCLE_PLAN_TITLE = "HOME_CYCLE_PLAN_TITLE";
		public static String DEFAULT_HOME_CYCLE_PLAN_TITLE = "My Cycle Plan";
		public static String MSG_HOME_CYCLE_PLAN_PLANNED_TEXT = "HOME_CYCLE_PLAN_PLANNED_TEXT";
		public static String DEFAULT_HOME_CYCLE_PLAN_PLANNED_TEXT = "Planned";
		public static String MSG_HOME_CYCLE_PLAN_ACTUAL_TEXT = "HOME_CYCLE_PLAN_ACTUAL_TEXT";
		public static String DEFAULT_HOME_CYCLE_PLAN_ACTUAL_TEXT = "Actual";
		public static String MSG_HOME_CYCLE_PLAN_REMAINING_TEXT = "HOME_CYCLE_PLAN_REMAINING_TEXT";
		public static String DEFAULT_HOME_CYCLE_PLAN_REMAINING_TEXT = "Remaining";
		/// <summary>
		/// A single string of two comma-separated numbers, not display text. It has no MSG_ key
		/// directly beside it.
		/// </summary>
		public static String DEFAULT_CYCLE_PLAN_THRESHOLD = "10,25";
		public static String MSG_HOME_CYCLE_PLAN_LINK = "HOME_CYCLE_PLAN_LINK";
		public static String DEFAULT_HOME_CYCLE_PLAN_LINK = "Go to My Plan";
		public static String MSG_HOME_TASKS_TITLE = "HOME_TASKS_TITLE";
		public static String DEFAULT_HOME_TASKS_TITLE = "My Tasks";
		public static String MSG_HOME_TASKS_COL_COMPLETE = "HOME_TASKS_COL_COMPLETE";
		public static String DEFAULT_HOME_TASKS_COL_COMPLETE = "Complete";
		public static String MSG_HOME_TASKS_COL_DUEDATE = "HOME_TASKS_COL_DUEDATE";
		public static String DEFAULT_HOME_TASKS_COL_DUEDATE = "Due Date";
		public static String MSG_HOME_TASKS_COL_SUBJECT = "HOME_TASKS_COL_SUBJECT";
		public static String DEFAULT_HOME_TASKS_COL_SUBJECT = "Subject";
		public static String MSG_HOME_TASKS_COL_NAME = "HOME_TASKS_COL_NAME";
		public static String DEFAULT_HOME_TASKS_COL_NAME = "Name";
		public static String MSG_HOME_TASKS_COL_RELATEDTO = "HOME_TASKS_COL_RELATEDTO";
		public static String DEFAULT_HOME_TASKS_COL_RELATEDTO = "Related To";
		public static String MSG_HOME_TASKS_NOTIFY_TOOLTIP_YES_1 = "HOME_TASKS_NOTIFY_TOOLTIP_YES_1";
		/// <summary>
		/// Same singular and plural scheme as the activity tooltips: with 1 this gives "1 overdue
		/// task", and the _M default with 2 gives "2 overdue tasks".
		/// </summary>
		public static String DEFAULT_HOME_TASKS_NOTIFY_TOOLTIP_YES_1 = "{0} overdue task";
		public static String MSG_HOME_TASKS_NOTIFY_TOOLTIP_YES_M = "HOME_TASKS_NOTIFY_TOOLTIP_YES_M";
		public static String DEFAULT_HOME_TASKS_NOTIFY_TOOLTIP_YES_M = "{0} overdue tasks";
		public static String MSG_HOME_TASKS_NOTIFY_TOOLTIP_NO = "HOME_TASKS_NOTIFY_TOOLTIP_NO";
		public static String DEFAULT_HOME_TASKS_NOTIFY_TOOLTIP_NO = "No overdue tasks";
		public static String MSG_HOME_TASKS_CONFIRM_COMPLETE = "HOME_TASKS_CONFIRM_COMPLETE";
		public static String DEFAULT_HOME_TASKS_CONFIRM_COMPLETE = "Do you want to complete the Task?";
		/// <summary>
		/// Holds HOME_TASKS_COL_COMPLETE, the same key as MSG_HOME_TASKS_COL_COMPLETE, and its
		/// default below is also Complete.
		/// </summary>
		public static String MSG_TABLET_HOME_TASKS_COMPLETE_COL = "HOME_TASKS_COL_COMPLETE";
		public static String DEFAULT_TABLET_HOME_TASKS_COMPLETE_COL = "Complete";
		public static String MSG_HOME_ALERTS_DISMISS_LINK = "HOME_ALERTS_DISMISS_LINK";
		public static String DEFAULT_HOME_ALERTS_DISMISS_LINK = "Dismiss";
		public static String MSG_HOME_ALERTS_MORE_LINK = "HOME_ALERTS_MORE_LINK";
		public static String DEFAULT_HOME_ALERTS_MORE_LINK = "More Alerts";
		public static String MSG_HOME_ALERTS_LESS_LINK = "HOME_ALERTS_LESS_LINK";
		public static String DEFAULT_HOME_ALERTS_LESS_LINK = "Less Alerts";
		public static String MSG_HOME_ALERTS_NO_ALERTS = "HOME_ALERTS_NO_ALERTS";
		public static String DEFAULT_HOME_ALERTS_NO_ALERTS = "No alerts";
		public static String MSG_HOME_ALERTS_NOTIFY_TOOLTIP_YES_1 = "HOME_ALERTS_NOTIFY_TOOLTIP_YES_1";
		/// <summary>
		/// "{0} new alert" and "{0} new alerts" below follow the same singular and plural pattern;
		/// formatting the _M default with 3 gives "3 new alerts".
		/// </summary>
		public static String DEFAULT_HOME_ALERTS_NOTIFY_TOOLTIP_YES_1 = "{0} new alert";
		public static String MSG_HOME_ALERTS_NOTIFY_TOOLTIP_YES_M = "HOME_ALERTS_NOTIFY_TOOLTIP_YES_M";
		public static String DEFAULT_HOME_ALERTS_NOTIFY_TOOLTIP_YES_M = "{0} new alerts";
		public static String MSG_HOME_ALERTS_NOTIFY_TOOLTIP_NO = "HOME_ALERTS_NOTIFY_TOOLTIP_NO";
		public static String DEFAULT_HOME_ALERTS_NOTIFY_TOOLTIP_NO = "No new alerts";
		public static String MSG_HOME_ALERTS_DISPLAY_ROWS = "HOME_ALERTS_DISPLAY_ROWS";
		/// <summary>
		/// An int, not a string, unlike almost every other field here, so it cannot be used where a
		/// string is expected without conversion.
		/// </summary>
		public static int DEFAULT_HOME_ALERTS_DISPLAY_ROWS = 5;
		public static String MSG_HOME_TERR_RPT_TITLE = "HOME_TERR_RPT_TITLE";
		public static String DEFAULT_HOME_TERR_RPT_TITLE = "Territory Sales Report";
		public static String MSG_HOME_TERR_DELTA_TITLE = "HOME_TERR_DELTA_TITLE";
		public static String DEFAULT_HOME_TERR_DELTA_TITLE = "Territory Adds & Drops";
		public static String MSG_HOME_TERR_DELTA_NOTIFY_TOOLTIP_YES_1 = "HOME_TERR_DELTA_NOTIFY_TOOLTIP_YES_1";
		/// <summary>
		/// Formatting with 1 gives "1 change", and the _M default with 6 gives "6 changes".
		/// </summary>
		public static String DEFAULT_HOME_TERR_DELTA_NOTIFY_TOOLTIP_YES_1 = "{0} change";
		public static String MSG_HOME_TERR_DELTA_NOTIFY_TOOLTIP_YES_M = "HOME_TERR_DELTA_NOTIFY_TOOLTIP_YES_M";
		public static String DEFAULT_HOME_TERR_DELTA_NOTIFY_TOOLTIP_YES_M = "{0} changes";
		public static String MSG_HOME_TERR_DELTA_NOTIFY_TOOLTIP_NO = "HOME_TERR_DELTA_NOTIFY_TOOLTIP_NO";
		public static String DEFAULT_HOME_TERR_DELTA_NOTIFY_TOOLTIP_NO = "No changes";
		public static String MSG_HOME_TERR_DELTA_SINCE_LABEL = "HOME_TERR_DELTA_SINCE_LABEL";
		public static String DEFAULT_HOME_TERR_DELTA_SINCE_LABEL = "Since";
		public static String MSG_HOME_TERR_DELTA_DATE_CHANGED_COL_LABEL = "HOME_TERR_DELTA_DATE_CHANGED_COL_LABEL";
		public static String DEFAULT_HOME_TERR_DELTA_DATE_CHANGED_COL_LABEL = "Date Changed";
		public static String MSG_HOME_TERR_DELTA_ACCOUNT_DIALOG_TITLE = "HOME_TERR_DELTA_ACCOUNT_DIALOG_TITLE";
		public static String DEFAULT_HOME_TERR_DELTA_ACCOUNT_DIALOG_TITLE = "Record Information";
		/// <summary>
		/// The key text itself starts with MSG_, unlike the other home page keys.
		/// </summary>
		public static String MSG_HOME_TERR_DELTA_NUM_DAYS = "MSG_HOME_TERR_DELTA_NUM_DAYS";
		/// <summary>
		/// Another int default, the second of two in this type.
		/// </summary>
		public static int DEFAULT_HOME_TERR_DELTA_NUM_DAYS = 7;
		public static String MSG_HOME_NUMBER_ROWS = "HOME_NUMBER_ROWS";
		/// <summary>
		/// Formatting with 12 gives "12 rows". The singular default on the next field gives "1 row"
		/// for an argument of 1.
		/// </summary>
		public static String DEFAULT_HOME_NUMBER_ROWS = "{0} rows";
		public static String MSG_HOME_NUMBER_ROW = "HOME_NUMBER_ROW";
		public static String DEFAULT_HOME_NUMBER_ROW = "{0} row";
		public static String MSG_HOME_NO_RECORDS = "HOME_NO_RECORDS";
		public static String DEFAULT_HOME_NO_RECORDS = "No records.";
		public static String MSG_HOME_CAL_GO_LINK = "HOME_CAL_GO_LINK";
		public static String DEFAULT_HOME_CAL_GO_LINK = "Go";
		public static String MSG_HOME_CAL_NOTES_DIALOG_TITLE = "HOME_CAL_NOTES_DIALOG_TITLE";
		public static String DEFAULT_HOME_CAL_NOTES_DIALOG_TITLE = "Enter Precall Notes";
		public static String MSG_HOME_ALERTS_POSTED = "HOME_ALERTS_POSTED";
		public static String DEFAULT_HOME_ALERTS_POSTED = "Posted";
		public static String MSG_HOME_TERRITORY = "HOME_TERRITORY";
		public static String DEFAULT_HOME_TERRITORY = "Territory";
		public static String MSG_HOME_TASK_STATUS_TOOLTIP_CURRENT = "HOME_TASK_STATUS_TOOLTIP_CURRENT";
		public static String DEFAULT_HOME_TASK_STATUS_TOOLTIP_CURRENT = "Current";
		public static String MSG_HOME_TASK_STATUS_TOOLTIP_OVERDUE = "HOME_TASK_STATUS_TOOLTIP_OVERDUE";
		public static String DEFAULT_HOME_TASK_STATUS_TOOLTIP_OVERDUE = "Overdue";
		public static String MSG_HOME_TASK_STATUS_TOOLTIP_COMPLETED = "HOME_TASK_STATUS_TOOLTIP_COMPLETED";
		public static String DEFAULT_HOME_TASK_STATUS_TOOLTIP_COMPLETED = "Completed";
		public static String MSG_HOME_TASK_STATUS_TOOLTIP_FUTURE = "HOME_TASK_STATUS_TOOLTIP_FUTURE";
		public static String DEFAULT_HOME_TASK_STATUS_TOOLTIP_FUTURE = "Future";
		public static String MSG_HOME_TASK_RELATED_TO_NOT_VAILABLE = "HOME_TASK_RELATED_TO_NOT_VAILABLE";
		public static String DEFAULT_HOME_TASK_RELATED_TO_NOT_VAILABLE = "Not available";
		public static String MSG_HOME_CAL_ENTER_PRECALL_NOTES = "HOME_CAL_ENTER_PRECALL_NOTES";
		public static String DEFAULT_HOME_CAL_ENTER_PRECALL_NOTES = "Click here to enter pre-call notes";
		/// <summary>
		/// HOME_HOMEPAGE has no DEFAULT_ partner.
		/// </summary>
		public static String MSG_HOMEPAGE = "HOME_HOMEPAGE";

		//Call Plan
		public static String MSG_NEW_CAMPAIGN_TARGET_BTN = "New_Campaign_Target";
		/// <summary>
		/// MSG_OM_COMPANY_FIELDS and MSG_OM_PRINT_BLOCKED_FIELDS below carry the OM prefix but are
		/// declared in the call plan block.
		/// </summary>
		public static String MSG_APPLY_ACCOUNT_LIST_BTN = "Apply_Account_List";
		/// <summary>
		/// The value names fields for print rather than a sentence. It is read like any other key
		/// here.
		/// </summary>
		public static String MSG_OM_COMPANY_FIELDS = "COMPANY_FIELDS_FOR_PRINT";
		public static String MSG_OM_PRINT_BLOCKED_FIELDS = "ORDER_LINE_PRINT_BLOCKED_FIELDS";

		//Call2 Legal Text
		public static String MSG_DISCLAIMER										= "DISCLAIMER";
		/// <summary>
		/// INVALID_SIGNATURE and INVALID_SIGNATURE2 are separate keys. Their English texts are the
		/// MSG_DEF_ fields below.
		/// </summary>
		public static String MSG_TABLET_INVALID_SIGNATURE					= "INVALID_SIGNATURE";
		public static String MSG_TABLET_INVALID_SIGNATURE2				= "INVALID_SIGNATURE2";
		/// <summary>
		/// Carries the MSG_CAT_ prefix but is declared here, and its value is lower case without a
		/// __v suffix.
		/// </summary>
		public static String MSG_CAT_FIELD_REQUIRED_CONSENT_TYPE    = "field_required_consent_type";

		public static String MSG_TITLE_DISCLAIMER						= "TITLE_DISCLAIMER";
		public static String MSG_TITLE_SWAP_DISCLAIMER_LANGUAGE			= "TITLE_SWAP_DISCLAIMER_LANGUAGE";

		/// <summary>
		/// MSG_DEF_ fields hold English text. Neither contains a placeholder, so they can be shown
		/// without formatting.
		/// </summary>
		public static String MSG_DEF_TABLET_INVALID_SIGNATURE	 ="Invalid Signature";
		public static String MSG_DEF_TABLET_INVALID_SIGNATURE2	 ="The captured signature is not valid. Please clear or reenter the signature.";

		// Order management
		public static String MSG_COMMON_SPLIT = "SPLIT";
		/// <summary>
		/// SPLIT and REMOVE are generic keys under the MSG_COMMON_ prefix.
		/// </summary>
		public static String MSG_COMMON_REMOVE = "REMOVE";

		//call2 lookup field dialog messages
		public static String MSG_ACCOUNT_LOOKUP_DIALOG_FIELDS = "Account_Lookup_Dialog_fields";
		/// <summary>
		/// These values use a Mixed_Case_with_underscores style and end in lower-case fields.
		/// </summary>
		public static String MSG_MEDICALEVENT_LOOKUP_DIALOG_FIELDS = "MedicalEvent_Lookup_Dialog_fields";
		public static String MSG_MYSCHEDULE_LOOKUP_DIALOG_FIELDS = "MySchedule_Lookup_Dialog_fields";

		/// <summary>
		/// REMAINING differs from REMAINING_SPLIT_QUANTITY on the next field.
		/// </summary>
		public static String MSG_COMMON_REMAINING = "REMAINING";
		public static String MSG_OM_REMAINING_QTY = "REMAINING_SPLIT_QUANTITY";
		public static String MSG_OM_EARLY_DELIVERY_DATE = "EARLY_DELIVERY_DATE";
		/// <summary>
		/// ORDER_HISTORY_WITH_COUNT is a single key. Nothing here supplies the count.
		/// </summary>
		public static string MSG_OM_ORDER_HISTORY_WITH_COUNT = "ORDER_HISTORY_WITH_COUNT";
		public static String MSG_OM_PRODUCT_DETAILS = "PRODUCT_DETAILS";

		// Medical Event
		public static String MSG_MA_BACK_TO_MEDICAL_EVENTS		= "BACK_TO_MEDICAL_EVENTS";
		/// <summary>
		/// EVENT_ATTENDEES_COUNT is a single key. Nothing here supplies the count.
		/// </summary>
		public static String MSG_MA_EVENT_ATTENDEES_COUNT		= "EVENT_ATTENDEES_COUNT";
		/// <summary>
		/// LOCATION equals MSG_COMMON_LOCATION.
		/// </summary>
		public static String MSG_MA_LOCATION					= "LOCATION";

		// Medical Event Attendee Selector/Account Selector
		public static String MSG_MA_ADD_SELECTED						= "ADD_SELECTED";
		/// <summary>
		/// The ADD_SELECTED key on the line above equals MSG_IPAD_ADD_SELECTED.
		/// </summary>
		public static String MSG_MA_MAXIMUM_TOGGLE_LIMIT		= "MAXIMUM_TOGGLE_LIMIT";

		/// <summary>
		/// RESULT and DONE are generic keys declared after the medical event block.
		/// </summary>
		public static string MSG_COMMON_RESULT = "RESULT";
		public static string MSG_COMMON_DONE = "DONE";
		/// <summary>
		/// MANAGE_ATTENDEES differs from the category value Manage_Attendees held by
		/// MSG_CAT_MANAGE_ATTENDEES.
		/// </summary>
		public static String MSG_CALLREPORT_MANAGE_ATTENDEES = "MANAGE_ATTENDEES";

		//Sphere of Influence
		public static String MSG_SPHEREOFINFLUENCENO_SEARCH_RESULTS           	 = "NO_SEARCH_RESULTS"; 	
		/// <summary>
		/// The no-results field just above holds NO_SEARCH_RESULTS, the same as
		/// MSG_COMMON_NO_SEARCH_RESULTS and MSG_CLM_NO_SEARCH_RESULTS.
		/// </summary>
		public static String MSG_SPHEREOFINFLUENCE                               = "SPHERE_OF_INFLUENCE";
		public static String MSG_SOI_TERRITORY_VIEW_INSIDE_TERRITORY             = "TERRITORY_VIEW_INSIDE_TERRITORY";
		public static String MSG_SOI_TERRITORY_VIEW_OUTSIDE_TERRITORY            = "TERRITORY_VIEW_OUTSIDE_TERRITORY"; 
		
		//Account Lookup Dialog Strings
		public static String MSG_ALL_ACCOUNTS_FILTER				= "ALL_ACCOUNTS_FILTER"; 
		/// <summary>
		/// The filter keys name one account or user kind each and are independent values.
		/// </summary>
		public static String MSG_ALL_PERSON_ACCOUNTS_FILTER         = "ALL_PERSON_ACCOUNTS_FILTER"; 
		public static String MSG_ALL_BUSINESS_ACCOUNTS_FILTER       = "ALL_BUSINESS_ACCOUNTS_FILTER";
		public static String MSG_ALL_USERS_FILTER                   = "ALL_USERS_FILTER"; 
		public static String MSG_ALL_CONTACTS_FILTER                = "ALL_CONTACTS_FILTER"; 
		public static String MSG_ATTENDEE_SELECTION                 = "ATTENDEE_SELECTION";
		public static String MSG_MULTIPLE_ATTENDEES                 = "MULTIPLE_ATTENDEES";
		/// <summary>
		/// English text paired by name with MSG_ATTENDEE_SELECTION. Neither default below contains
		/// a placeholder.
		/// </summary>
		public static String MSG_DEF_ATTENDEE_SELECTION             = "An Account, Contact, or User must be selected to save a record.";
		public static String MSG_DEF_MULTIPLE_ATTENDEES			    = "Please select only one Account, Contact, or User.";

		//Content Sync Confirm
		public static String MSG_MEDIA								= "MEDIA";
		/// <summary>
		/// MSG_MEDIA holds MEDIA, the same as MSG_IPAD_MEDIA, while MSG_MEDIA_CONFIRM holds
		/// CONTENT_SYNC_CONFIRM.
		/// </summary>
		public static String MSG_MEDIA_CONFIRM = "CONTENT_SYNC_CONFIRM";


		//Global Sample Metrics
		public static String ENABLE_SAMPLE_CARD_LICENSE_CHECK = "ENABLE_SAMPLE_CARD_LICENSE_CHECK";
		/// <summary>
		/// These values read as setting names rather than display messages, and some fields drop
		/// the MSG_ prefix.
		/// </summary>
		public static String ENABLE_LICENSE_EXP_DATE_BYPASS = "ENABLE_LICENSE_EXP_DATE_BYPASS";
		public static String DATE_DEFAULTED="DATE_DEFAULTED";
		public static string MSG_DOWNLOADED_RECORDS = "DOWNLOADED_RECORDS";
		/// <summary>
		/// The SETTING_ prefix marks these two values as setting names.
		/// </summary>
		public static string SETTING_ALLOWED_CALL_RECORD_TYPES = "ALLOWED_CALL_RECORD_TYPES";
		public static string SETTING_DEFAULT_CALL_RECORD_TYPE = "DEFAULT_CALL_RECORD_TYPE";
		
		//Approved Email
		public static String MSG_APPROVED_EMAIL_SEND_EMAIL_BUTTON = "SEND_EMAIL_BUTTON";
		/// <summary>
		/// SANDBOX_WARN and SANDBOX_TITLE_WARN are keys; the default warning below holds the
		/// English body text.
		/// </summary>
		public static string MSG_TABLET_SANDBOX_WARN = "SANDBOX_WARN";
		public static string MSG_TABLET_SANDBOX_TITLE_WARN = "SANDBOX_TITLE_WARN";
		/// <summary>
		/// The \n escape puts a line break inside the string, so the text shows as two lines
		/// wherever line breaks are honoured.
		/// </summary>
		public static string DEFAULT_TABLET_SANDBOX_WARN  = "You have logged into a sandbox environment used for testing and training.\nIf you would like to enter production data, please exit and login with your production user account.";
		/// <summary>
		/// HIDE is a common key declared in the approved email block.
		/// </summary>
		public static string MSG_COMMON_HIDE = "HIDE";

		//CLM.NET
		public static String MSG_CLM_CALL_SYNC_FAILED = "CALL_SYNC_FAILED";
		/// <summary>
		/// CLM keys include many generic words that equal keys in other groups, for example DELETE,
		/// COPY, UNDO and SELECT_ALL.
		/// </summary>
		public static String MSG_CLM_CALL_SYNC_FAILED_ALERT = "CALL_SYNC_FAILED_ALERT";
		public static String MSG_CLM_START_NEW_CALL = "START_NEW_CALL";
		public static String MSG_CLM_RESTRICTED_SEGMENT_PRESENTATION = "RESTRICTED_SEGMENT_PRESENTATION";
		public static String MSG_CLM_MY_PRESENTATIONS = "MY_PRESENTATIONS";
		public static String MSG_CLM_SLIDE_INFO_NOT_AVAILABLE = "SLIDE_INFO_NOT_AVAILABLE";
		public static String MSG_CLM_SLIDE_NO_DESCRIPTION = "SLIDE_NO_DESCRIPTION";
		public static String MSG_CLM_CHECKING_FOR_MEDIA = "CHECKING_FOR_MEDIA";
		public static String MSG_CLM_SEARCH_ALL_MEDIA = "CLM_SEARCH_ALL_MEDIA";
		public static String MSG_CLM_FIND_PRESENTATION = "CLM_FIND_PRESENTATION";
		public static String MSG_CLM_BACK_TO_SLIDES = "CLM_BACK_TO_SLIDES";
		public static String MSG_CLM_BACK_TO_PRESENTATIONS = "CLM_BACK_TO_PRESENTATIONS";
		public static String MSG_CLM_CANCELING_NOW = "CANCELING_NOW";
		public static String MSG_CLM_INITIATING_CALL = "INITIATING_CALL";
		public static String MSG_CLM_CALL_INITIATED = "CALL_INITIATED";
		public static String MSG_CLM_END_BUTTON = "END_BUTTON";
		public static String MSG_CLM_MEDIA_UNAVAILABLE = "MEDIA_UNAVAILABLE";
		public static String MSG_CLM_MEDIA_NOT_AVAILABLE = "MEDIA_NOT_AVAILABLE";
		public static String MSG_CLM_GO_BACK_TO_LIBRARY = "GO_BACK_TO_LIBRARY";
		public static String MSG_CLM_END_CALL_MODE_TITLE = "END_CALL_MODE_TITLE";
		public static String MSG_CLM_END_CALL_DIALOG = "END_CALL_DIALOG";
		public static String MSG_CLM_END_CALL_BUTTON = "END_CALL_BUTTON";
		public static String MSG_CLM_HIDE_CALL_BANNER = "HIDE_CALL_BANNER";
		public static String MSG_CLM_SHOW_CALL_BANNER = "SHOW_CALL_BANNER";
		public static String MSG_CLM_CALL_BANNER_TITLE = "CALL_BANNER_TITLE";
		public static String MSG_CLM_START_SECOND_CALL_ALERT = "START_SECOND_CALL_ALERT";
		public static String MSG_CLM_CONNECTION_LOST = "CONNECTION_LOST";
		public static String MSG_CLM_CONNECT_TRY_AGAIN = "CONNECT_TRY_AGAIN";
		/// <summary>
		/// DELETE equals MSG_COMMON_DELETE and MSG_CALLREPORT_DELETE_BTN.
		/// </summary>
		public static String MSG_CLM_DELETE = "DELETE";
		public static String MSG_CLM_PROPERTIES = "PROPERTIES";
		public static String MSG_CLM_DUPLICATE_PRESENTATION = "DUPLICATE";
		public static String MSG_CLM_RENAME_PRESENTATION = "RENAME";
		public static String MSG_CLM_CUT = "CUT";
		/// <summary>
		/// COPY equals MSG_ENGAGELINK_COPY. Cut, paste, undo and redo are plain upper-case words.
		/// </summary>
		public static String MSG_CLM_COPY = "COPY";
		public static String MSG_CLM_PASTE = "PASTE";
		public static String MSG_CLM_UNDO = "UNDO";
		public static string MSG_CLM_REDO = "REDO";
		public static String MSG_CLM_SELECT_ALL = "SELECT_ALL";
		public static String MSG_CLM_CONFIRM_DELETE_PRESENTATION = "CONFIRM_DELETE_PRESENTATION";
		public static String MSG_CLM_CANT_UNDO_DELETION = "CANT_UNDO_DELETION";
		public static String MSG_CLM_COPY_PRESENTATION = "COPY_PRESENTATION";
		public static String MSG_CLM_NEW_PRESENTATION = "NEW_PRESENTATION";
		/// <summary>
		/// Uses the MSC_ prefix like the common filter fields.
		/// </summary>
		public static String MSC_CLM_START_SLIDESHOW = "START_SLIDESHOW";
		public static String MSG_CLM_PREVIEW = "PREVIEW";
		public static String MSG_CLM_OFFLINE = "OFFLINE";
		public static String MSG_CLM_ADVANCED_TEXT_SEARCH_FAILED = "ADVANCED_TEXT_SEARCH_FAILED";
		public static String MSG_CLM_ADVANCED_TEXT_SEARCH_REQUIRES_INTERNET = "ADVANCED_TEXT_SEARCH_REQUIRES_INTERNET";
		public static String MSG_CLM_ADVANCED_TEXT_SEARCH_UNAVAILABLE = "ADVANCED_TEXT_SEARCH_UNAVAILABLE";
		public static String MSG_CLM_ADVANCED_TEXT_SEARCH_INVALID = "ADVANCED_TEXT_SEARCH_INVALID";
		public static String MSG_CLM_ADVANCED_TEXT_SEARCH_FILTERED_RESULTS = "ADVANCED_TEXT_SEARCH_FILTERED_RESULTS";
		/// <summary>
		/// NO_SEARCH_RESULTS equals MSG_COMMON_NO_SEARCH_RESULTS.
		/// </summary>
		public static String MSG_CLM_NO_SEARCH_RESULTS = "NO_SEARCH_RESULTS";
		public static String MSG_CLM_SLIDE_NAME = "SLIDE_NAME";
		public static String MSG_CLM_SLIDE_COUNT_N = "SLIDE_COUNT_N";
		public static String MSG_CLM_MEDIA_NAME = "MEDIA_NAME";
		public static String MSG_CLM_SAVE_CHANGES = "SAVE_CHANGES";
		public static String MSG_CLM_CONFIRM_SAVE_CHANGES = "CONFIRM_SAVE_CHANGES";
		public static String MSG_CLM_DONT_SAVE = "DONT_SAVE";
		public static String MSG_CLM_REVIEW_BEFORE_UPDATE = "REVIEW_BEFORE_UPDATE";
		public static String MSG_CLM_REVIEW_BEFORE_QUITTING = "REVIEW_BEFORE_QUITTING";
		public static String MSG_CLM_REVIEW_CHANGES_LOST = "REVIEW_CHANGES_LOST";
		public static String MSG_CLM_REVIEW_CHANGES = "REVIEW_CHANGES";
		public static String MSG_CLM_DISCARD_CHANGES = "DISCARD_CHANGES";
		public static String MSG_CLM_LABELS = "CLM_LABELS";
		public static String MSG_CLM_OPEN = "OPEN";
		public static String MSG_CLM_ADD_LABELS = "CLM_ADD_LABELS";
		public static String MSG_CLM_FAVORITE = "CLM_FAVORITE";
		public static String MSG_CLM_FAVORITES = "CLM_FAVORITES";
		public static String MSG_CLM_UNFAVORITE = "CLM_UNFAVORITE";
		public static String MSG_CLM_NO_SLIDES = "NO_SLIDES";
		public static string MSG_CLM_NORMAL = "NORMAL";
		public static string MSG_CLM_SLIDE_SORTER = "SLIDE_SORTER";
		public static String MSG_CLM_EDITED = "EDITED";
		public static String MSG_CLM_READ_ONLY = "READ_ONLY";
		public static String MSG_CLM_SAVED = "SAVED";
		public static String MSG_CLM_DOWNLOAD = "DOWNLOAD";
		/// <summary>
		/// SAVE_AS equals MSG_COMMON_SAVEAS.
		/// </summary>
		public static String MSG_CLM_SAVE_AS = "SAVE_AS";
		public static String MSG_CLM_PRESENT_IN_ENGAGE = "PRESENT_IN_ENGAGE";
		public static String MSG_CLM_SELECT_ACCOUNT = "SELECT_ACCOUNT";
		public static String MSG_CLM_NO_RECENT_SEARCHES = "NO_RECENT_SEARCHES";
		public static String MSG_CLM_NO_ACCOUNTS_TO_DISPLAY = "NO_ACCOUNTS_TO_DISPLAY";
		public static String MSG_CLM_INVALID_SEARCH_TITLE = "INVALID_SEARCH_TITLE";
		public static String MSG_CLM_INVALID_SEARCH_MESSAGE = "INVALID_SEARCH_MESSAGE";
		public static String MSG_CLM_NO_INTERNET_CONNECTION_TITLE = "NO_INTERNET_CONNECTION_TITLE";
		public static String MSG_CLM_NO_INTERNET_CONNECTION_MESSAGE = "NO_INTERNET_CONNECTION_MESSAGE";
		public static String MSG_CLM_UNEXPECTED_ERROR_TITLE = "UNEXPECTED_ERROR_TITLE";
		public static String MSG_CLM_UNEXPECTED_ERROR_MESSAGE = "UNEXPECTED_ERROR_MESSAGE";
		public static String MSG_CLM_LINK_ERROR_TITLE = "LINK_ERROR_TITLE";
		public static String MSG_CLM_LINK_ERROR_MESSAGE = "LINK_ERROR_MESSAGE";
		public static String MSG_CLM_PRESENTATION_NOT_APPROVED_TITLE = "PRESENTATION_NOT_APPROVED_TITLE";
		public static String MSG_CLM_PRESENTATION_NOT_APPROVED_MESSAGE = "PRESENTATION_NOT_APPROVED_MESSAGE";
		public static String MSG_CLM_CANNOT_SHARE_TITLE = "CANNOT_SHARE_TITLE";
		public static String MSG_CLM_CANNOT_SHARE_MESSAGE = "CANNOT_SHARE_MESSAGE";
		public static string MSG_CLM_CANNOT_SHARE_ALL_RESTRICTED = "CANNOT_SHARE_ALL_RESTRICTED";
		public static string MSG_CLM_CANNOT_SHARE_PARTIAL_RESTRICTED = "CANNOT_SHARE_PARTIAL_RESTRICTED";
		public static String MSG_CLM_CANNOT_SHARE_PARTIAL_ERROR = "CANNOT_SHARE_PARTIAL_ERROR";
		public static String MSG_CLM_CANNOT_SHARE_MODAL_HEADER = "CANNOT_SHARE_MODAL_HEADER";
		public static String MSG_CLM_CANNOT_SHARE_ERROR = "CANNOT_SHARE_ERROR";
		public static String MSG_CLM_SERVER_ERROR_TITLE = "SERVER_ERROR_TITLE";
		public static String MSG_CLM_SERVER_ERROR_MESAGE = "SERVER_ERROR_MESSAGE";
		public static String MSG_CLM_SERVER_ERROR_BODY = "SERVER_ERROR_BODY";
		public static String MSG_CLM_LINK_COPIED = "LINK_COPIED";
		public static String MSG_CLM_ZOOM_IN = "ZOOM_IN";
		public static String MSG_CLM_ZOOM_OUT = "ZOOM_OUT";
		/// <summary>
		/// The field is named ZOOM_ACTUAL_SIZE but holds ACTUAL_SIZE.
		/// </summary>
		public static String MSG_CLM_ZOOM_ACTUAL_SIZE = "ACTUAL_SIZE";
		public static String MSG_CLM_ROTATE_LEFT = "ROTATE_LEFT";
		public static String MSG_CLM_ROTATE_RIGHT = "ROTATE_RIGHT";
		public static String MSG_CLM_RECENTS = "CLM_RECENTS";
		public static String MSG_CLM_SELECT_ATTENDEES = "SELECT_ATTENDEES";
		public static String MSG_CLM_SELECT_LOCATION = "SELECT_LOCATION";
		public static String MSG_CLM_DRAGDROP_CREATE_PRESENTATION = "DRAGDROP_CREATE_PRESENTATION";
		public static String MSG_CLM_HIDE_SLIDE = "HIDE_SLIDE";
		public static String MSG_CLM_UNHIDE_SLIDE = "UNHIDE_SLIDE";
		public static String MSG_CLM_SETTINGS = "SETTINGS";
		public static String MSG_CLM_PLAY_SLIDE_SHOW = "PLAY_SLIDE_SHOW";
		public static String MSG_CLM_IN_FULL_SCREEN = "IN_FULL_SCREEN";
		public static String MSG_CLM_IN_WINDOW = "IN_WINDOW";
		public static String MSG_CLM_USE_SLIDE_SHOW_VIEW = "USE_SLIDE_SHOW_VIEW";
		public static String MSG_CLM_USE_WINDOW_VIEW = "USE_WINDOW_VIEW";
		public static string MSG_CLM_USE_HARDWARE_ACCELERATION = "USE_HARDWARE_ACCELERATION";
		public static String MSG_CLM_HARDWARE_ACCELERATION = "HARDWARE_ACCELERATION";
		public static String MSG_CLM_VIEWS = "VIEWS";
		public static String MSG_CLM_CLM_CREATE_NEW_LABEL = "CLM_CREATE_NEW_LABEL";
		public static string MSG_CLM_END_SESSION_TITLE = "END_SESSION_TITLE";
		public static string MSG_CLM_END_SESSION_BODY = "END_SESSION_BODY";
		/// <summary>
		/// END equals MSG_END and MSG_CALENDAR_END.
		/// </summary>
		public static String MSG_CLM_END = "END";
		public static String MSG_CLM_SAVE_FOR_LATER = "SAVE_FOR_LATER";
		public static String MSG_CLM_EXIT_CONFIRMATION_MESSAGE = "CLM_EXIT_CONFIRMATION_MESSAGE";
		public static String MSG_CLM_FILTER = "CLM_FILTER";
		public static String MSG_CLM_TRAINING = "CLM_TRAINING";
		public static String MSG_CLM_WEBSITES = "WEBSITES";
		public static string MSG_DOWNLOAD_ENGAGE								= "DOWNLOAD_ENGAGE";
		public static String MSG_UNTITLED = "UNTITLED";

		// Engage Link
		public static string	MSG_SHOW_SLIDES								= "SHOW_SLIDES";
		/// <summary>
		/// SHOW_SLIDES and SLIDES are separate keys.
		/// </summary>
		public static string	MSG_SLIDES								= "SLIDES";
		public static string	MSG_DEFAULT_ERROR_VAULT_CONTENT_ALERT								= "DEFAULT_ERROR_VAULT_CONTENT_ALERT";
		public static string	MSG_ASSOCIATED_REFERENCE_DOCUMENT_EXPIRED								= "ASSOCIATED_REFERENCE_DOCUMENT_EXPIRED";
		public static String	MSG_ENGAGELINK_ISI_PI_IS_MISSING_ALERT			= "ISI_PI_IS_MISSING_ALERT";
		public static string	MSG_EXPIRED_VAULT_CONTENT_ALERT				= "EXPIRED_VAULT_CONTENT_ALERT";
		
		// Call2 Alert
		public static string MSG_CALLREPORT_ALERT_CANNOT_SAVE_CALL = "ALERT_CANNOT_SAVE_CALL";
		/// <summary>
		/// The cannot-save alert is a title and message pair of separate keys.
		/// </summary>
		public static string MSG_CALLREPORT_ALERT_CANNOT_SAVE_CALL_MESSAGE = "ALERT_CANNOT_SAVE_CALL_MESSAGE";
		/// <summary>
		/// VIEW_ERRORS equals MSG_SYNC_VIEW_ERRORS.
		/// </summary>
		public static string MSG_CALLREPORT_VIEW_ERRORS = "VIEW_ERRORS";

		// Map Account
		public static String MSG_MATCH_LIST_TITLE = "MATCH_LIST_TITLE";
		public static String MSG_POSSIBLE_MATCH_MSG = "POSSIBLE_MATCH_MSG";

		// Child Accounts Section Title
		public static String MSG_CHILD_ACCOUNT_SECTION_TITLE = "CHILD_ACCOUNT_INFORMATION";

		// Order Management Delivery
		public static String MSG_COMMON_DESELECT_ALL = "DESELECT_ALL";
		/// <summary>
		/// These owner and modified-by keys drop any group prefix from their names.
		/// </summary>
		public static string MSG_DELIVERY_DETAILS = "DELIVERY_DETAILS";
		public static string MSG_OWNER = "OWNER";
		public static string MSG_LAST_MODIFIED_BY = "LAST_MODIFIED_BY";
		public static string MSG_RECORDTYPE = "RECORDTYPE";
		/// <summary>
		/// Holds LAST_MOD, while MSG_COMMON_LAST_MODIFIED holds LAST_MODIFIED; the two differ.
		/// </summary>
		public static string MSG_LAST_MODIFIED = "LAST_MOD";
		public static string MSG_CREATEDBY = "CREATEDBY";
		/// <summary>
		/// OPR_EQUALS equals MSG_VIEW_EQUALS. The other operator keys have no twins.
		/// </summary>
		public static string MSG_OPR_EQUALS = "OPR_EQUALS";
		public static string MSG_OPR_NOT_EQUALS = "OPR_NOT_EQUALS";
		public static string MSG_OPR_LESS_THAN = "OPR_LESS_THAN";
		public static string MSG_OPR_GREATER_THAN = "OPR_GREATER_THAN";
		public static string MSG_OPR_LESS_THAN_EQUAL = "OPR_LESS_THAN_EQUAL";
		public static string MSG_OPR_GREATER_THAN_EQUAL = "OPR_GREATER_THAN_EQUAL";
		public static string MSG_OPR_CONTAINS = "OPR_CONTAINS";
		public static string MSG_OPR_DOES_NOT_CONTAIN = "OPR_DOES_NOT_CONTAIN";
		public static string MSG_OPR_STARTS_WITH = "OPR_STARTS_WITH";

		// Contracts
		public static string MSG_CONTRACTS_CONTRACT_CHANGE_WARNING = "CONTRACT_CHANGE_WARNING";
		/// <summary>
		/// English text paired by name with MSG_CONTRACTS_CONTRACT_CHANGE_WARNING, with no
		/// placeholder.
		/// </summary>
		public static string MSG_DEF_CONTRACT_CHANGE_WARNING = "This change will clear the associated line items, do you wish to continue?";
		public static string MSG_CONTRACTS_TOTAL_ORDER = "TOTAL_ORDER";
		public static string MSG_DOCUMENT_NOT_DOWNLOADED = "DOCUMENT_NOT_DOWNLOADED";

		//global search
		public static string MSG_COMMON_DONOT_DISCONNECT = "DO_NOT_DISCONNECT";
		/// <summary>
		/// Global search keys mix several prefixes, and some values (NAS_ ones) carry a prefix the
		/// field names do not.
		/// </summary>
		public static string MSG_NETWORK_CHECKING_NETWORK = "CHECKING_NETWORK";
		public static string MSG_NETWORK_CONN_ERROR = "NETWORK_CONN_ERROR";
		public static string MSG_DOWNLOADING_ACCOUNT = "DOWNLOADING_ACCOUNT";
		public static string MSG_NETWORK_INCORRECT_USER_COUNTRYCODE = "NETWORK_INCORRECT_USER_COUNTRYCODE";
		public static string MSG_NETWORK_BEFORE_CREATE = "BEFORE_CREATE";
		/// <summary>
		/// NAS_PERSON_DETAILS and NAS_BUSINESS_DETAILS carry a NAS_ prefix that the field names
		/// lack.
		/// </summary>
		public static string MSG_NETWORK_PERSON_DETAILS = "NAS_PERSON_DETAILS";
		public static String MSG_NETWORK_BUSINESS_DETAILS = "NAS_BUSINESS_DETAILS";
		public static String MSG_NETWORK_SPECIALTIES = "SPECIALTIES";
		public static string MSG_NETWORK_ADD_ACCOUNT = "ADD_ACCOUNT";
		public static string MSG_NETWORK_SEARCH_WARNING_LIMIT = "SEARCH_WARNING_LIMIT";
		public static string MSG_NETWORK_SEACH_WARNING_REFINE = "SEARCH_WARNING_REFINE";
		public static string MSG_NETWORK_NO_NETWORK_RESULTS = "NO_NETWORK_RESULTS";
		public static string MSG_NETWORK_NO_LOCAL_RESULTS = "NO_LOCAL_RESULTS";
		public static string MSG_MINISYNC_FAILED = "MINISYNC_FAILED";
		public static string MSG_REFRESH_FAILED = "REFRESH_FAILED";
		public static string MSG_NETWORK_ASSIGN_TERRITORIES_HELP_TEXT = "ASSIGN_TERRITORIES_HELP_TEXT";
		public static string MSG_NETWORK_CONFIRM_ADD_ACCOUNT = "CONFIRM_ADD_ACCOUNT";
		public static string MSG_NETWORK_MAPPING_MISMATCH = "NETWORK_MAPPING_MISMATCH";
		public static string MSG_NETWORK_INSIDE_TERRITORY = "INSIDE_TERRITORY";
		public static string MSG_NETWORK_OUTSIDE_TERRITORY = "OUTSIDE_TERRITORY";
		public static string MSG_NETWORK_SEARCH_LOCATION_HINT = "NAS_SEARCH_LOCATION_HINT";
		/// <summary>
		/// The field name ends in HINT but the value is SEARCH_TERMS.
		/// </summary>
		public static string MSG_NETWORK_SEARCH_TERMS_HINT = "SEARCH_TERMS";
		public static string MSG_NETWORK_SEARCH_TERMS_CAPTION = "NAS_SEARCH_TERMS_CAPTION";
		public static string MSG_NETWORK_SEARCH_LOCATION_CAPTION = "NAS_SEARCH_LOCATION_CAPTION";
		public static string MSG_NETWORK_CURRENT_LOCATION = "CURRENT_LOCATION";
		public static string MSG_NETWORK_GPS_ACQUIRE_LOCATION = "GPS_ACQUIRE_LOCATION";
		public static string MSG_NETWORK_GPS_NO_LOCATION = "GPS_NO_LOCATION";
		/// <summary>
		/// An MSG_IPAD_ field declared inside the global search block.
		/// </summary>
		public static string MSG_IPAD_RECORD_TYPE_FILTER_TITLE = "RECORD_TYPE_FILTER_TITLE";
		/// <summary>
		/// HCP and HCO are used as written.
		/// </summary>
		public static string MSG_NETWORK_HCP = "HCP";
		public static string MSG_NETWORK_HCO = "HCO";
		public static string MSG_NETWORK_DCR_RESPONSE_TIME = "DCR_RESPONSE_TIME";

		// Account Overview
		public static string MSG_THIRD_PARTY_MANAGED_ACCOUNT_TYPES = "THIRD_PARTY_MANAGED_ACCOUNT_TYPES";
		public static string MSG_CRM_MANAGED_ACCOUNT_TYPES = "CRM_MANAGED_ACCOUNT_TYPES";
		public static string MSG_ADD_PARENTS_TO_TERRITORY = "ADD_PARENTS_TO_TERRITORY";
		/// <summary>
		/// This field name has a lower-case k in MSG_NETWORk_. C# identifiers are case-sensitive,
		/// so references must use it exactly.
		/// </summary>
		public static string MSG_NETWORk_ADD_PARENT_ACCOUNTS = "NETWORK_ADD_PARENT_ACCOUNTS";
		public static string MSG_UPDATE_LICENSE = "UPDATE_LICENSE";

		// Address Soft-Lock
		public static string MSG_ADDRESS_SLN_RETREIVING = "ADDRESS_SLN_RETREIVING";
		/// <summary>
		/// Address soft-lock keys share the ADDRESS_SLN_ prefix.
		/// </summary>
		public static string MSG_ADDRESS_SLN_VALID = "ADDRESS_SLN_VALID";
		public static string MSG_ADDRESS_SLN_DCR_PENDING = "ADDRESS_SLN_DCR_PENDING";
		public static string MSG_ADDRESS_SLN_UPDATE_HELP = "ADDRESS_SLN_UPDATE_HELP";
		public static string MSG_ADDRESS_SLN_NO_INTERNET = "ADDRESS_SLN_NO_INTERNET";
		public static string MSG_ADDRESS_SLN_NO_UPDATES = "ADDRESS_SLN_NO_UPDATES";
		/// <summary>
		/// ERROR_EXISTING_DATE and ERROR_EXPIRATION_DATE, and the GAS_ fields below, drop the MSG_
		/// prefix.
		/// </summary>
		public static string MSG_ERROR_EXISTING_DATE = "ERROR_EXISTING_DATE";
		public static string MSG_ERROR_EXPIRATION_DATE = "ERROR_EXPIRATION_DATE";
		public static string GAS_NO_OUTSIDE_RESULTS = "GAS_NO_OUTSIDE_RESULTS";
		public static string GAS_NO_INSIDE_RESULTS = "GAS_NO_INSIDE_RESULTS";
		public static string GAS_CONNECT_ERROR = "GAS_CONNECT_ERROR";
		public static string GAS_SYNC_ERROR = "GAS_SYNC_ERROR";
		public static string GAS_PARTIAL_SYNC = "GAS_PARTIAL_SYNC";
		public static string GAS_NO_TERRITORY_ALIGNED_ERROR = "GAS_NO_TERRITORY_ALIGNED_ERROR";
		// iPad Messages
		public static string MSG_IPAD_SEARCH_ACCOUNTS = "SEARCH_ACCOUNTS";
		/// <summary>
		/// SEARCH_RESULTS_WITH_COUNT is one key. Nothing here supplies the count.
		/// </summary>
		public static string MSG_IPAD_SEARCH_RESULTS_WITH_COUNT = "SEARCH_RESULTS_WITH_COUNT";
		public static string MSG_IPAD_ADD_SELECTED = "ADD_SELECTED";
		public static string MSG_IPAD_MEDIA = "MEDIA";
		public static string MSG_IPAD_LOG_OUT = "LOG_OUT";
		public static string MSG_IPAD_OBJECT_NAME = "OBJECT_NAME";

		//Approved Email
		public static string MSG_APPROVEDEMAIL_SEND_EMAIL_BUTTON = "SEND_EMAIL_BUTTON";
		public static string MSG_APPROVEDEMAIL_ADD_DOCUMENTS = "ADD_DOCUMENTS";
		public static string MSG_APPROVEDEMAIL_PREVIEW_EMAIL = "PREVIEW_EMAIL";
		public static string MSG_APPROVEDEMAIL_SLIDE_TO_SEND_TEXT = "SLIDE_TO_SEND";
		public static string MSG_APPROVEDEMAIL_EMAIL_TO = "EMAIL_TO";
		public static string MSG_APPROVEDEMAIL_EMAIL_SUBJECT = "EMAIL_SUBJECT";
		public static string MSG_APPROVEDEMAIL_FILTERS_LABEL = "FILTERS_LABEL";
		public static string MSG_APPROVEDEMAIL_RECIPIENTS = "RECIPIENTS";
		/// <summary>
		/// The field is named PAGE_TITLE but holds SEND_EMAIL_PAGE_TITLE.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_PAGE_TITLE = "SEND_EMAIL_PAGE_TITLE";
		public static string MSG_APPROVEDEMAIL_PAGE_SUBTITLE = "APPROVED_EMAIL_PAGE_SUBTITLE";
		public static string MSG_APPROVEDEMAIL_UNSENT_EMAIL_CONFIRM = "UNSENT_EMAIL_CONFIRM";
		public static string MSG_APPROVEDEMAIL_PREFERREDLANGUAGE = "APPROVED_EMAIL_PREFERRED_LANGUAGE";
		public static string MSG_APPROVEDEMAIL_EMAIL_TEMPLATES = "EMAIL_TEMPLATES";
		public static string MSG_APPROVEDEMAIL_EMAIL_TEMPLATE = "EMAIL_TEMPLATE";
		public static string MSG_APPROVEDEMAIL_LANGUAGE_FILTER = "LANGUAGE_FILTER";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR = "APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR_TITLE = "APPROVED_EMAIL_FRAGMENTS_LIMIT_ERROR_TITLE";
		public static string MSG_APPROVEDEMAIL_NULL_ACCOUNT_EMAIL_ADDRESS = "NULL_ACCOUNT_EMAIL_ADDRESS";
		public static string MSG_APPROVEDEMAIL_LIMITS_WARNING = "APPROVED_EMAIL_LIMITS_WARNING";
		public static string MSG_APPROVEDEMAIL_RESTRICTED_PRODUCT_WARNING = "APPROVED_EMAIL_RESTRICTED_PRODUCT_WARNING";
		public static string MSG_APPROVEDEMAIL_ACCOUNT_SEGMENT_ERROR = "ACCOUNT_SEGMENT_ERROR";
		public static string MSG_APPROVEDEMAIL_RECIPIENT_NOT_OPTED_WARNING = "RECIPIENT_NOT_OPTED_WARNING";
		public static string MSG_APPROVEDEMAIL_LANGUAGE_CONFLICT_WARNING = "LANGUAGE_CONFLICT_WARNING";
		public static string MSG_APPROVEDEMAIL_EMAIL_OPT_PAGE_TITLE = "EMAIL_OPT_PAGE_TITLE";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_CONSENT_TEXT = "APPROVED_EMAIL_CONSENT_TEXT";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_DISCLAIMER_TEXT = "APPROVED_EMAIL_DISCLAIMER_TEXT";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_SIGNATURE_REQUIRED = "APPROVED_EMAIL_SIGNATURE_REQUIRED";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_DISCLAIMER_REQUIRED = "APPROVED_EMAIL_DISCLAIMER_REQUIRED";
		public static string MSG_APPROVEDEMAIL_EMAIL_OPT_IN_VALIDATION_MSG = "EMAIL_OPT_IN_VALIDATION_MSG";
		public static string MSG_APPROVEDEMAIL_EMAIL_OPT_MENU = "EMAIL_OPT_MENU";
		public static string MSG_APPROVEDEMAIL_CHANGE_OPT_PREFERENCES = "CHANGE_OPT_PREFERENCES";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_NULL_SUBJECT = "APPROVED_EMAIL_NULL_SUBJECT";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_RESTRICTED_WORDS_WARNING = "APPROVED_EMAIL_RESTRICTED_WORDS_WARNING";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_MINIMUM_LIMIT_ERROR = "APPROVED_EMAIL_FRAGMENTS_MINIMUM_LIMIT_ERROR";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_INCLUDED_CONTENT_ERROR = "INCLUDED_CONTENT_ERROR";
		public static string MSG_APPROVEDEMAIL_INELIGIBLE_RECIPIENTS_WARNING = "INELIGIBLE_RECIPIENTS_WARNING";
		public static string MSG_APPROVEDEMAIL_ERROR_NO_ELIGIBLE_RECIPIENTS = "ERROR_NO_ELIGIBLE_RECIPIENTS";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_LIMIT = "APPROVED_EMAIL_LIMIT";
		public static string MSG_APPROVEDEMAIL_REQUIRED_TOKEN_ERROR = "APPROVED_EMAIL_REQUIRED_TOKEN_ERROR";
		public static string MSG_APPROVEDEMAIL_EMAIL_SENT_MESSAGE = "EMAIL_SENT_MESSAGE";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_FIELD_EXCLUSIONS = "APPROVED_EMAIL_FIELD_EXCLUSIONS";

		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_PREVENT_OPT_IN = "APPROVED_EMAIL_PREVENT_OPT_IN";
		public static string MSG_APPROVEDEMAIL_MANAGE_EMAIL_ADDRESSES = "MANAGE_EMAIL_ADDRESSES";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_FILTER_FIELDS = "APPROVED_EMAIL_FILTER_FIELDS";
		public static string MSG_APPROVEDEMAIL_GROUP_APPROVED_EMAIL_HEADER_TIMELINE_TITLE = "GROUP_APPROVED_EMAIL_HEADER_TIMELINE_TITLE";
		public static string MSG_APPROVEDEMAIL_URL_NOT_AVAILABLE = "APPROVED_EMAIL_URL_NOT_AVAILABLE";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_VIEWER_ACCESS_DENIED = "APPROVED_EMAIL_VIEWER_ACCESS_DENIED";
		public static string MSG_APPROVEDEMAIL_ACCOUNT_EMAIL_SUPPRESSED = "ACCOUNT_EMAIL_SUPPRESSED";
		public static string MSG_APPROVEDEMAIL_SCHEDULE_SEND = "SCHEDULE_SEND";
		public static string MSG_APPROVEDEMAIL_EMAIL_SCHEDULED_CONFIRM = "EMAIL_SCHEDULED_CONFIRM";
		public static string MSG_APPROVEDEMAIL_APPROVED_EMAIL_TEST_MODE_MSG = "APPROVED_EMAIL_TEST_MODE_MSG";
		public static string MSG_APPROVEDEMAIL_ERROR_SCHEDULE_PAST_DATE = "ERROR_SCHEDULE_PAST_DATE";
		public static string MSG_APPROVEDEMAIL_BCC_CHARACTER_LIMIT_REACHED_MESSAGE = "BCC_CHARACTER_LIMIT_REACHED_MESSAGE";

		// Engage Link
		public static string MSG_APPROVEDEMAIL_NULL_CONTENT_TYPE_UNSUBSCRIBE_PRODUCTS = "NULL_CONTENT_TYPE_UNSUBSCRIBE_PRODUCTS";
		/// <summary>
		/// Unsubscribe and consent keys are long upper snake strings and independent values.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_MISCONFIG_UNSUBSCRIBE_PRODUCT_RECORDTYPE = "MISCONFIG_UNSUBSCRIBE_PRODUCT_RECORDTYPE";
		public static string MSG_APPROVEDEMAIL_MISMATCH_CONTENT_TYPE_CONSENT_LEVEL_UNSUBSCRIBE = "MISMATCH_CONTENT_TYPE_CONSENT_LEVEL_UNSUBSCRIBE";
		public static string MSG_APPROVEDEMAIL_MISMATCH_PRODUCT_CONSENT_LEVEL_UNSUBSCRIBE = "MISMATCH_PRODUCT_CONSENT_LEVEL_UNSUBSCRIBE";
		public static string MSG_APPROVEDEMAIL_CONSENT_CAPTURE_HEADER_NOT_SETUP_APPROVED_EMAIL = "CONSENT_CAPTURE_HEADER_NOT_SETUP_APPROVED_EMAIL";
		public static string MSG_APPROVEDEMAIL_CONSENT_CAPTURE_CONSENT_TYPE_NOT_SETUP_APPROVED_EMAIL = "CONSENT_CAPTURE_CONSENT_TYPE_NOT_SETUP_APPROVED_EMAIL";
		public static string MSG_APPROVEDEMAIL_CONTENT_TYPE_FILTER = "CONTENT_TYPE_FILTER";
		public static string MSG_APPROVEDEMAIL_FREE_TEXT_REQUIRED = "FREE_TEXT_REQUIRED";
		public static string MSG_APPROVEDEMAIL_ADD_EMAIL_TEMPLATES_HELP_TEXT = "ADD_EMAIL_TEMPLATES_HELP_TEXT";

		/// <summary>
		/// DOCUMENTS, VALIDATION_RULE and DOUBLE_OPT_IN_HELP_EM are generic approved email keys.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_DOCUMENTS = "DOCUMENTS";
		public static string MSG_APPROVEDEMAIL_VALIDATION_RULE = "VALIDATION_RULE";
		public static string MSG_APPROVEDEMAIL_DOUBLE_OPT_IN_HELP_EM = "DOUBLE_OPT_IN_HELP_EM";
		//Tortenex Message Names
		public static string MSG_APPROVEDEMAIL_EMAIL = "EMAIL";
		/// <summary>
		/// email_templates__v differs from EMAIL_TEMPLATES held by
		/// MSG_APPROVEDEMAIL_EMAIL_TEMPLATES.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_EMAIL_TEMPLATES_V = "email_templates__v";

		//Schedule send on Approved Email - EngageLink
		public static string MSG_APPROVEDEMAIL_SCHEDULED_INFOBOX = "SCHEDULED_INFOBOX";
		/// <summary>
		/// reschedule__v and cancel_schedule__v use the __v style; SEND_NOW beside them does not.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_RESCHEDULE_V = "reschedule__v";
		public static string MSG_APPROVEDEMAIL_CANCEL_SCHEDULE_V = "cancel_schedule__v";
		public static string MSG_APPROVEDEMAIL_SEND_NOW = "SEND_NOW";

		//Personal drafts on Approved Email - EngageLink
		public static string MSG_SAVE_AS_DRAFT = "SAVE_AS_DRAFT";
		/// <summary>
		/// DISCARD is a bare key distinct from DISCARD_CHANGES on the next field.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_DISCARD = "DISCARD";
		/// <summary>
		/// DISCARD_CHANGES equals MSG_CLM_DISCARD_CHANGES.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_DISCARD_CHANGES = "DISCARD_CHANGES";
		public static string MSG_APPROVEDEMAIL_INELIGIBLE_RECIPIENTS_DRAFT_WARNING = "INELIGIBLE_RECIPIENTS_DRAFT_WARNING";
		public static string MSG_APPROVEDEMAIL_DRAFTS = "DRAFTS";
		public static string MSG_APPROVEDEMAIL_NO_SENT_EMAILS = "NO_SENT_EMAILS";
		public static string MSG_APPROVEDEMAIL_NO_SUBJECT = "NO_SUBJECT";
		public static string MSG_APPROVEDEMAIL_RECOMMENDED = "RECOMMENDED";
		public static string MSG_APPROVEDEMAIL_NO_SCHEDULED_EMAILS = "NO_SCHEDULED_EMAILS";
		public static string MSG_APPROVEDEMAIL_BOUNCED_SENT_EMAIL = "BOUNCED_SENT_EMAIL";
		public static string MSG_APPROVEDEMAIL_FAILED_SENT_EMAIL = "FAILED_SENT_EMAIL";
		public static string MSG_APPROVEDEMAIL_REJECTED_SENT_EMAIL = "REJECTED_SENT_EMAIL";
		/// <summary>
		/// A lower-case __v key among upper snake draft keys.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_DRAFT_REMOVE_SCHEDULED_DATETIME__V = "draft_remove_scheduled_datetime__v";
		public static string MSG_APPROVEDEMAIL_DISCARD_SCHEDULED_EMAIL = "DISCARD_SCHEDULED_EMAIL";
		public static string MSG_DISCARD_SCHEDULED_SINGLE_RECIPIENT_DESCRIPTION = "DISCARD_SCHEDULED_SINGLE_RECIPIENT_DESCRIPTION";
		public static string MSG_DISCARD_SCHEDULED_MULTIPLE_RECIPIENTS_DESCRIPTION = "DISCARD_SCHEDULED_MULTIPLE_RECIPIENTS_DESCRIPTION";
		/// <summary>
		/// UNSCHEDULED, UNSCHEDULE and the unscheduled__v value of MSG_UNSCHEDULED are three
		/// distinct strings.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_UNSCHEDULED = "UNSCHEDULED";
		public static string MSG_APPROVEDEMAIL_UNSCHEDULE = "UNSCHEDULE";
		public static string MSG_APPROVEDEMAIL_NO_DRAFTS = "NO_DRAFTS";
		public static string MSG_APPROVEDEMAIL_DISCARD_DRAFT = "DISCARD_DRAFT";
		public static string MSG_APPROVEDEMAIL_ERROR_DATETIME_FORMAT_TOKEN = "ERROR_DATETIME_FORMAT_TOKEN";
		public static string MSG_DISCARD_DRAFT_SINGLE_RECIPIENT_DESCRIPTION = "DISCARD_DRAFT_SINGLE_RECIPIENT_DESCRIPTION";
		public static string MSG_DISCARD_DRAFT_MULTIPLE_RECIPIENTS_DESCRIPTION = "DISCARD_DRAFT_MULTIPLE_RECIPIENTS_DESCRIPTION";

		/// <summary>
		/// Template and fragment expiry keys are separate values and do not refer to each other.
		/// </summary>
		public static string MSG_EMAIL_TEMPLATE_EXPIRED = "EMAIL_TEMPLATE_EXPIRED";
		public static string MSG_TEMPLATE_UPDATE = "TEMPLATE_UPDATE";
		public static string MSG_EMAIL_TEMPLATE_EXPIRED_NEW_VERSION_AVAIL = "EMAIL_TEMPLATE_EXPIRED_NEW_VERSION_AVAIL";
		public static string MSG_EMAIL_FRAGMENT_EXPIRED = "EMAIL_FRAGMENT_EXPIRED";
		public static string MSG_INELIGIBLE_FRAGMENT = "INELIGIBLE_FRAGMENT";
		public static string MSG_EMAIL_TEMPLATE_UNAVAILABLE = "EMAIL_TEMPLATE_UNAVAILABLE";

		/// <summary>
		/// SCHEDULED is a bare key declared on its own.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_SCHEDULED = "SCHEDULED";

		//Favorite templates and email fragments
		public static string MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_HEADER = "FAVORITE_LIMIT_REACHED_HEADER";
		/// <summary>
		/// The favorite-limit keys come as a header plus one key each for templates and fragments.
		/// </summary>
		public static string MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_TEMPLATE = "FAVORITE_LIMIT_REACHED_TEMPLATE";
		public static string MSG_APPROVEDEMAIL_FAVORITE_LIMIT_REACHED_FRAGMENT = "FAVORITE_LIMIT_REACHED_FRAGMENT";
		public static string MSG_APPROVEDEMAIL_ONLY_SHOW_FAVORITES = "ONLY_SHOW_FAVORITES";
		public static string MSG_APPROVEDEMAIL_NO_TEMPLATES_AVAILABLE = "NO_TEMPLATES_AVAILABLE";
		public static string MSG_APPROVEDEMAIL_NO_FRAGMENTS_AVAILABLE = "NO_FRAGMENTS_AVAILABLE";
		//Tortenex Message Names
		public static string MSG_APPROVED_EMAIL_EDIT_PHOTO								="edit_photo__v";
		/// <summary>
		/// recipient__v differs from RECIPIENT held by MSG_CALLREPORT_RECIPIENT.
		/// </summary>
		public static string MSG_RECIPIENT_V           = "recipient__v";

		//New Strings
		public static string MSG_TITLE_SINGLE_DRAFT_SAVED_V = "title_single_draft_saved__v";
		/// <summary>
		/// Singular and plural draft-saved keys come in separate title and body pairs; nothing here
		/// chooses between them.
		/// </summary>
		public static string MSG_TITLE_MULTIPLE_DRAFTS_SAVED_V = "title_multiple_drafts_saved__v";
		public static string MSG_BODY_SINGLE_DRAFT_SAVED_V = "body_single_draft_saved__v";
		public static string MSG_BODY_MULTIPLE_DRAFTS_SAVED_V = "body_multiple_drafts_saved__v";
		public static string MSG_UNSENT_EMAIL_CONFIRM_TITLE = "UNSENT_EMAIL_CONFIRM_TITLE";
		public static string MSG_UNSENT_EMAILS_CONFIRM_TITLE = "UNSENT_EMAILS_CONFIRM_TITLE";
		public static string MSG_UNSENT_EMAIL_CLOSE = "UNSENT_EMAIL_CLOSE";
		public static string MSG_UNSENT_EMAIL_CLOSE_MULTIPLE = "UNSENT_EMAIL_CLOSE_MULTIPLE";
		/// <summary>
		/// The field is named PAGE_TITLE but holds edit_scheduled__v. MSG_SCHEDULED_EMAIL_UPDATED
		/// below has no __v suffix.
		/// </summary>
		public static string MSG_EDIT_SCHEDULED_PAGE_TITLE = "edit_scheduled__v";
		public static string MSG_SCHEDULED_EMAIL_UPDATED = "scheduled_email_updated";
		public static string MSG_UNSCHEDULED = "unscheduled__v";
		public static string MSG_EDIT_DRAFT__V = "edit_draft__v";
		public static string MSG_NEW_TEMPLATE_VERSION__V = "new_template_version__v";

		// DCR
		public static string MSG_SEND_INVITATION = "SEND_INVITATION";
		/// <summary>
		/// DCR keys and the MSG_DEF_ texts below sit together. The texts contain no placeholders.
		/// </summary>
		public static string MSG_DCR_DCR_EXIST = "DCR_EXIST";
		public static string MSG_DCR_NEW_ACCOUNT_NOTES = "NEW_ACCOUNT_NOTES";
		public static string MSG_DCR_LOCK_ICON_MESSAGE = "LOCK_ICON_MESSAGE";
		public static string MSG_DCR_APPROVAL_REQUIRED = "DCR_APPROVAL_REQUIRED";
		/// <summary>
		/// English text with no placeholder, shown as written.
		/// </summary>
		public static string MSG_DEF_DCR_PENDING = "This field is part of a submitted data change request.";
		public static string MSG_DEF_DCR_MODIFY = "A Data Change Request must be made to modify this value.";
		public static string MSG_DEF_DCR_APPROVAL_REQUIRED = "Changes to the following fields are subject to approval. Please provide the reason for the changes and click Submit.";
		public static string MSG_DCR_NOTIFICATION_TITLE = "DCR_NOTIFICATION_TITLE";
		
		//Account Soundex
		public static String MSG_ACCTSOUNDEX_NEWACCT_SUBTITLE                          = "NEWACCT_SUBTITLE";

		//Medical Inquiry
		public static String MSG_ADD_SECTION_MPI = "ADD_SECTION_MPI";
		public static String MSG_MI_FULFILLMENT_TAB = "MI_FULFILLMENT_TAB";
		public static String MSG_MI_CREATE_RESPONSE = "CREATE_RESPONSE";
		public static String MSG_MI_EDIT_RESPONSE = "EDIT_RESPONSE";
		public static String MSG_MI_DELETE_RESPONSE = "DELETE_RESPONSE";
		public static String MSG_MI_ASSIGN_TO_ERROR = "ASSIGN_TO_ERROR";

		//Windows Modern
		public static string MSG_WINMODERN_INSTALL_LOAD_FAILED_MESSAGE = "INSTALL_LOAD_FAILED_MESSAGE";
		public static string MSG_WINMODERN_UPDATER_LAUNCH_FAILED = "UPDATER_LAUNCH_FAILED";
		public static string MSG_WINMODERN_APPLICATION_UPDATE_SUCCESSFUL = "APPLICATION_UPDATE_SUCCESSFUL";
		public static string MSG_WINMODERN_APP_NOT_IN_FULL_SCREEN = "APP_NOT_IN_FULL_SCREEN";
		public static string MSG_WINMODERN_INSTALLER_DOWNLOAD_ERROR = "INSTALLER_DOWNLOAD_ERROR";
		public static string MSG_WINMODERN_INSTALLER_UNZIP_FAILED = "INSTALLER_UNZIP_FAILED";
		public static string MSG_WINMODERN_VMI_INSTALL_FAILED = "VMI_INSTALL_FAILED";

			// Default Messages
		public static string DEF_COMMON_MAXIMUM_SELECTED_ITEMS = "You may only select {0} items for this field.";

		//Call Objectives
		public static string MSG_CALLOBJECTIVE_LAST_COMPLETED                   = "LAST_COMPLETED";
		/// <summary>
		/// Call objective keys mostly drop the CALLOBJECTIVE part from their values.
		/// </summary>
		public static string MSG_CALLOBJECTIVE_CANNOT_CHANGE_RECURRING          = "CANNOT_CHANGE_RECURRING";			
		public static string MSG_CALLOBJECTIVE_OBJECTIVE_DATE                   = "CALL_OBJECTIVE_DATE";        
		/// <summary>
		/// These three MSG_COMMON_ fields are declared in the call objectives block.
		/// </summary>
		public static string MSG_COMMON_HOME_OBJECTIVE_ALL                      = "HOME_OBJECTIVE_ALL";
		public static string MSG_COMMON_HOME_OBJECTIVE_ALERTS                   = "HOME_OBJECTIVE_ALERTS";
		public static string MSG_COMMON_NO_OBJECTIVES                           = "NO_OBJECTIVES";
		public static string MSG_CALLOBJECTIVE_OVERDUE                          = "OVERDUE";
		public static string MSG_CALLOBJECTIVE_AT_RISK                          = "AT_RISK";
		public static string MSG_CALLOBJECTIVE_ON_SCHEDULE                      = "ON_SCHEDULE";
		public static string MSG_CALLOBJECTIVE_DUE_TODAY                        = "DUE_TODAY";
		public static string MSG_CALLOBJECTIVE_DUE_TOMORROW                     = "DUE_TOMORROW";
		public static string MSG_CALLOBJECTIVE_DUE_IN_N_DAYS                    = "DUE_IN_N_DAYS";
		public static string MSG_CALLOBJECTIVE_EXPIRES_IN_N_DAYS                = "EXPIRES_IN_N_DAYS";
		public static string MSG_CALLOBJECTIVE_EXPIRES_TODAY                    = "EXPIRES_TODAY";
		public static string MSG_CALLOBJECTIVE_EXPIRES_TOMORROW                 = "EXPIRES_TOMORROW";
		/// <summary>
		/// DAYS_OVERDUE_N and DAYS_OVERDUE_1 here equal MSG_DAYS_OVERDUE_N and MSG_DAYS_OVERDUE_1.
		/// </summary>
		public static string MSG_CALLOBJECTIVE_DAYS_OVERDUE_N                   = "DAYS_OVERDUE_N";
		public static string MSG_CALLOBJECTIVE_DAYS_OVERDUE_1                   = "DAYS_OVERDUE_1";	
		public static string MSG_CALLOBJECTIVE_MARK_AS_COMPLETE                 = "MARK_AS_COMPLETE";
		public static string MSG_CALLOBJECTIVE_MARK_AS_INCOMPLETE               = "MARK_AS_INCOMPLETE";

		//Multichannel
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_CLICKED_NOTIFICATION_SUBTITLE  ="APPROVED_EMAIL_CLICKED_NOTIFICATION_SUBTITLE";
		/// <summary>
		/// Notification keys come as _SUBTITLE and _TITLE variants, each a separate key.
		/// </summary>
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_SUBTITLE ="APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_SUBTITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_OPENED_NOTIFICATION_SUBTITLE ="APPROVED_EMAIL_OPENED_NOTIFICATION_SUBTITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_UNSUBSCRIBED_NOTIFICATION_SUBTITLE ="APPROVED_EMAIL_UNSUBSCRIBED_NOTIFICATION_SUBTITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_UNSUBSCRIBED_ALL_NOTIFICATION_SUBTITLE ="APPROVED_EMAIL_UNSUBSCRIBED_ALL_NOTIFICATION_SUBTITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_VIEWED_NOTIFICATION_SUBTITLE ="APPROVED_EMAIL_VIEWED_NOTIFICATION_SUBTITLE";
		public static string MSG_MULTICHANNEL_ENGAGE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION ="ENGAGE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION";
		public static string MSG_MULTICHANNEL_COBROWSE_TIMELINE_TITLE ="COBROWSE_TIMELINE_TITLE";
		public static string MSG_MULTICHANNEL_COBROWSE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION ="COBROWSE_SLIDE_PRESENTATION_VIEWED_NOTIFICATION";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_CLICKED_NOTIFICATION_TITLE ="APPROVED_EMAIL_CLICKED_NOTIFICATION_TITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_TITLE ="APPROVED_EMAIL_DOWNLOADED_NOTIFICATION_TITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_OPENED_NOTIFICATION_TITLE ="APPROVED_EMAIL_OPENED_NOTIFICATION_TITLE";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_VIEWED_NOTIFICATION_TITLE ="APPROVED_EMAIL_VIEWED_NOTIFICATION_TITLE";

		/// <summary>
		/// DAYS_REMAINING_N equals MSG_DAYS_REMAINING_N in the MCCP block.
		/// </summary>
		public static string MSG_MULTICHANNEL_DAYS_REMAINING_N                   = "DAYS_REMAINING_N";
		public static string MSG_MULTICHANNEL_APPROVED_EMAIL_FILTER_LABEL        = "APPROVED_EMAIL_FILTER_LABEL";
		public static string MSG_MULTICHANNEL_ACTIVITY_TYPES                     = "ACTIVITY_TYPES";
		public static string MSG_MULTICHANNEL_ANY_PRODUCT                        = "ANY_PRODUCT";
		
		/// <summary>
		/// APPROVED_EMAIL_REJECTED_NOTIFICATION_TITLE and APPROVED_EMAIL_REVIEWED_NOTIFICATION are
		/// independent keys.
		/// </summary>
		public static string MSG_APPROVED_EMAIL_REJECTED_NOTIFICATION_TITLE = "APPROVED_EMAIL_REJECTED_NOTIFICATION_TITLE";
		public static string MSG_APPROVED_EMAIL_REVIEWED_NOTIFICATION = "APPROVED_EMAIL_REVIEWED_NOTIFICATION";

		public static string MSG_ENGAGE_COBROWSE_ZVOD_NEVER_HAPPENED = "COBROWSE_ZVOD_NEVER_HAPPENED";

		/// <summary>
		/// NO_MATCHES_FOUND differs from NO_MATCHES held by MSG_TABLET_NO_MATCHES. The value on the
		/// next field itself starts with MSG_.
		/// </summary>
		public static string MSG_LOOKUPSERVER_NO_MATCHES_FOUND = "NO_MATCHES_FOUND";
		public static string MSG_LOOKUPSERVER_MSG_MULTIPLE_FOUND = "MSG_MULTIPLE_FOUND";

		// View Callplan Suggestion
		public static string MSG_SUGGESTION_DISMISS								= "SUGGESTION_DISMISS";
		/// <summary>
		/// Suggestion keys mostly share the SUGGESTION_ prefix, with some exceptions such as
		/// INSUFF_PERMISSION.
		/// </summary>
		public static string MSG_SUGGESTION_MARK_COMPLETE								= "SUGGESTION_MARK_COMPLETE";
		public static string MSG_SUGGESTION_ACCOUNT_SCORE 								= "SUGGESTION_ACCOUNT_SCORE";
		public static string MSG_SUGGESTION_CONFIRM_MARK_COMPLETE								= "SUGGESTION_CONFIRM_MARK_COMPLETE";
		public static string MSG_SUGGESTION_DISMISS_HELP								= "SUGGESTION_DISMISS_HELP";
		/// <summary>
		/// INSUFF_PERMISSION differs from the INSUFFICIENT_PRIVILEGES keys in the common group.
		/// </summary>
		public static string MSG_SUGGESTION_INSUFF_PERMISSION								= "INSUFF_PERMISSION";
		public static string MSG_SUGGESTION_CONFIRM_CALL_OBJECTIVE								= "SUGGESTION_CONFIRM_CALL_OBJECTIVE";
		public static string MSG_SUGGESTION_CALL_OBJECTIVE_FAIL								= "SUGGESTION_CALL_OBJECTIVE_FAIL";
		public static string MSG_SUGGESTION_CONFIRM_CALL_OBJECTIVE_COMPLETE								= "SUGGESTION_CONFIRM_CALL_OBJECTIVE_COMPLETE";
		public static string MSG_SUGGESTION_CONFIRM_DISMISS								= "SUGGESTION_CONFIRM_DISMISS";
		public static string MSG_SUGGESTION_POSTED = "SUGGESTION_POSTED";
		public static string MSG_NO_PERMISSION_ERROR = "NO_PERMISSION_ERROR";
		public static string MSG_SUGGESTION_CONFIRM_SCHEDULE_OBJECTIVE = "SUGGESTION_CONFIRM_SCHEDULE_OBJECTIVE";
		public static string MSG_IPAD_ACCOUNT_DETAILS = "ACCOUNT_DETAILS";
		/// <summary>
		/// START and END; END also equals MSG_CLM_END and MSG_END.
		/// </summary>
		public static string MSG_CALENDAR_START = "START";
		public static string MSG_CALENDAR_END = "END";
		public static string MSG_MULTICHANNEL_SHOW_MORE								= "MULTICHANNEL_SHOW_MORE";
		public static string MSG_MULTICHANNEL_SHOW_LESS								= "MULTICHANNEL_SHOW_LESS";
		/// <summary>
		/// Same string as MSG_MULTICHANNEL_APPROVED_EMAIL_OPENED_NOTIFICATION_TITLE.
		/// </summary>
		public static string MSG_APPROVED_EMAIL_OPENED_NOTIFICATION_TITLE = "APPROVED_EMAIL_OPENED_NOTIFICATION_TITLE";
		public static string MSG_ENGAGE_VISIT_NOTIFICATION_TITLE = "ENGAGE_VISIT_NOTIFICATION_TITLE";
		public static string MSG_ENGAGE_VIEWED="ENGAGE_VIEWED";
		public static string MSG_ENGAGE_MEDIA_ITEMS_SELECTED="MEDIA_ITEMS_SELECTED";
		public static string MSG_APPROVED_EMAIL_BOUNCED_NOTIFICATION_TITLE="APPROVED_EMAIL_BOUNCED_NOTIFICATION_TITLE";
		public static string MSG_APPROVED_EMAIL_UNSUBSCRIBED_NOTIFICATION_TITLE="APPROVED_EMAIL_UNSUBSCRIBED_NOTIFICATION_TITLE";
		public static string MSG_APPROVED_EMAIL_UNSUBSCRIBED_ALL_NOTIFICATION_TITLE="APPROVED_EMAIL_UNSUBSCRIBED_ALL_NOTIFICATION_TITLE";
		public static string MSG_CUSTOM_MULTICHANNEL_NOTIFICATION_TITLE="CUSTOM_MULTICHANNEL_NOTIFICATION_TITLE";
		public static string MSG_CUSTOM_MULTICHANNEL_ENGAGE_VIEWED_ON="ENGAGE_VIEWED_ON";
		public static string  MSG_BOOKMARK_NEW="BOOKMARK_NEW";
		public static string  MSG_NO_GOALS="NO_GOALS";
		//Targets
		public static string MSG_TARGETS_TAB                     = "TARGETS_TAB";
		/// <summary>
		/// TARGET and TARGETS_TAB are separate keys.
		/// </summary>
		public static string MSG_TARGET                     = "TARGET";

		//MCCP 
		public static string MSG_MCCP_MY_ACTIVITY = "MCCP_MY_ACTIVITY";
		/// <summary>
		/// MCCP_MY_ACTIVITY and MCCP_TEAM_ACTIVITY are separate keys. DAYS_REMAINING_N and
		/// DAYS_REMAINING_1 follow as another _N and _1 pair.
		/// </summary>
		public static string MSG_MCCP_TEAM_ACTIVITY = "MCCP_TEAM_ACTIVITY";
		public static string MSG_DAYS_REMAINING_N = "DAYS_REMAINING_N";
		public static string MSG_DAYS_REMAINING_1 = "DAYS_REMAINING_1";

		//Create New List
		public static string MSG_COLUMNS = "COLUMNS";
		/// <summary>
		/// SAVE_AS_LIST and SEND_TO_SCHEDULER are separate keys, distinct from SAVE_AS.
		/// </summary>
		public static string MSG_SAVE_AS_LIST = "SAVE_AS_LIST";
		public static string MSG_SEND_TO_SCHEDULER = "SEND_TO_SCHEDULER";
	
		//Account Outbound
		public static string MSG_AOC_BUTTON							="AOC_BUTTON";
		/// <summary>
		/// DISCLAIMER equals MSG_DISCLAIMER in the call2 legal text block.
		/// </summary>
		public static string MSG_AOC_DISCLAIMER						= "DISCLAIMER";
		public static string MSG_AOC_REQUIRED_FIELDS				="AOC_REQUIRED_FIELDS";

		/// <summary>
		/// PARENT, CHILD and ALL_LOCATIONS are generic keys under the MSG_COMMON_ prefix.
		/// </summary>
		public static string MSG_COMMON_PARENT = "PARENT";
		public static string MSG_COMMON_CHILD = "CHILD";
		public static string MSG_COMMON_ALL_LOCATIONS = "ALL_LOCATIONS";
		//Analytics
		public static string MSG_ANALYTICS_CUSTOM_REPORTS = "CUSTOM_REPORTS";
		// MySetup
		public static String MSG_Mysetup_Product = "Product";

		/// <summary>
		/// ADD_ALL_ATTENDEE and REMOVE_ALL_ATTENDEE differ from ADD_ALL and REMOVE_ALL in the call
		/// report group.
		/// </summary>
		public static String MSG_ADD_ALL_ATTENDEE = "ADD_ALL_ATTENDEE";
		public static String MSG_REMOVE_ALL_ATTENDEE = "REMOVE_ALL_ATTENDEE";

		/// <summary>
		/// ACCOUNTS is upper case and differs from the Accounts value of MSG_TABLET_ACCOUNTS.
		/// </summary>
		public static String MSG_ALIGN_ACCOUNTS = "ACCOUNTS";
		public static String MSG_ALIGN_GEOGRAPHIES = "GEOGRAPHIES";
		/// <summary>
		/// Field names and values differ here: TERRITORY_ADD holds TERRITORY_ADDS and
		/// TERRITORY_DROP holds TERRITORY_DROPS, while the geography fields keep the singular.
		/// </summary>
		public static String MSG_ALIGN_TERRITORY_ADD = "TERRITORY_ADDS";
		public static String MSG_ALIGN_TERRITORY_DROP = "TERRITORY_DROPS";
		public static String MSG_ALIGN_GEOGRAPHY_ADD = "GEOGRAPHY_ADD";
		public static String MSG_ALIGN_GEOGRAPHY_DROP = "GEOGRAPHY_DROP";
		public static String MSG_ALIGN_NO_CHANGE = "NO_CHANGE";
		public static String MSG_ALIGN_CHALLENGE_ADD = "CHALLENGE_ADD";
		/// <summary>
		/// The field is named CHALLENGE_DROP but holds CHALLENGE_REMOVE.
		/// </summary>
		public static String MSG_ALIGN_CHALLENGE_DROP = "CHALLENGE_REMOVE";
		public static String MSG_ALIGN_CHALLENGE_HELP = "CHALLENGE_HELP";
		public static String MSG_ALIGN_CHALLENGE_OTHER_HELP = "CHALLENGE_OTHER_HELP";
		public static String MSG_ALIGN_ACCOUNT_NUM_CHALLENGES_N = "ACCOUNT_NUM_CHALLENGES_N";
		public static String MSG_ALIGN_ACCOUNT_NUM_CHALLENGES_1 = "ACCOUNT_NUM_CHALLENGES_1";
		public static String MSG_ALIGN_GEOGRAPHY_NUM_CHALLENGES_N = "GEOGRAPHIES_NUM_CHALLENGES_N";
		public static String MSG_ALIGN_GEOGRAPHY_NUM_CHALLENGES_1 = "GEOGRAPHIES_NUM_CHALLENGES_1";
		public static String MSG_ALIGN_CHALLENGE = "CHALLENGE";
		/// <summary>
		/// Email is a capitalized word, unlike the upper-case EMAIL held by
		/// MSG_APPROVEDEMAIL_EMAIL.
		/// </summary>
		public static String MSG_ALIGN_CHALLENGE_EMAIL = "Email";
		public static String MSG_ALIGN_CHALLENGE_ERASURE_WARNING = "CHALLENGE_ERASURE_WARNING";
		/// <summary>
		/// The field names end in ERROR, but the values end in _TITLE.
		/// </summary>
		public static String MSG_ALIGN_SAVE_ERROR = "SAVE_ERROR_TITLE";
		public static String MSG_ALIGN_SUBMIT_ERROR = "SUBMIT_ERROR_TITLE";
		/// <summary>
		/// SELECTED_FILTERS equals MSG_TABLET_SELECTED_FILTERS.
		/// </summary>
		public static String MSG_ALIGN_SELECTED_FILTERS = "SELECTED_FILTERS";
		public static String MSG_ALIGN_SAVING_CHALLENGES = "SAVING_CHALLENGES";
		public static String MSG_ALIGN_SAVING_CHALLENGES_BODY = "SAVING_CHALLENGES_BODY";
		public static String MSG_ALIGN_SUBMITTING_CHALLENGES = "SUBMITTING_CHALLENGES";
		public static String MSG_ALIGN_SUBMITTING_CHALLENGES_BODY = "SUBMITTING_CHALLENGES_BODY";
		public static String MSG_ALIGN_COMMUNICATION_ERROR = "COMMUNICATION_ERROR";
		public static String MSG_ALIGN_ACCT_FEEDBACK_SAVE_ERROR = "ACCT_FEEDBACK_SAVE_ERROR";
		public static String MSG_ALIGN_GEO_FEEDBACK_SAVE_ERROR = "GEO_FEEDBACK_SAVE_ERROR";
		public static String MSG_ALIGN_FEEDBACK_UNAVAILABLE = "FEEDBACK_UNAVAILABLE";
		public static String MSG_ALIGN_FUTURE_ALIGNMENTS = "FUTURE_ALIGNMENTS";

		/// <summary>
		/// UNABLE_TO_CHECK_ONLINE is declared on its own between groups.
		/// </summary>
		public static String MSG_UNABLE_TO_CHECK_ONLINE = "UNABLE_TO_CHECK_ONLINE";

		// Single Sign On
		public static String MSG_ENABLE_THIRD_PARTY_AUTHENTICATION = "ENABLE_THIRD_PARTY_AUTHENTICATION";
		/// <summary>
		/// These values name authentication settings and URLs only; no address is stored here.
		/// </summary>
		public static String MSG_THIRD_PARTY_AUTHENTICATION_URL = "THIRD_PARTY_AUTHENTICATION_URL";
		public static String MSG_THIRD_PARTY_AUTHENTICATION = "THIRD_PARTY_AUTHENTICATION";
		public static String MSG_THIRD_PARTY_AUTHENTICATION_APPLIESTO_URL = "THIRD_PARTY_AUTHENTICATION_APPLIESTO_URL";
		public static String MSG_MINIMUM_VERSION_FOR_SSO_WARNING = "MINIMUM_VERSION_FOR_SSO_WARNING";
		/// <summary>
		/// THIRD_PARTY_AUTH_URL and THIRD_PARTY_APPLIESTO_URL are shorter strings than the
		/// _AUTHENTICATION_ forms above, and they are distinct keys.
		/// </summary>
		public static String MSG_THIRD_PARTY_AUTH_URL = "THIRD_PARTY_AUTH_URL";
		public static String MSG_THIRD_PARTY_APPLIESTO_URL = "THIRD_PARTY_APPLIESTO_URL";

		// Consent Capture
		public static string MSG_CONSENTCAPTURE_ACTIVE_HEADER_UPDATE = "ACTIVE_HEADER_UPDATE";
		/// <summary>
		/// Consent capture keys carry no CONSENTCAPTURE part in their values, so several (FINISH,
		/// NO_CHANGES, CONFIRM) are generic words.
		/// </summary>
		public static string MSG_CONSENTCAPTURE_ADD_CHANNEL_SOURCE = "ADD_CHANNEL_SOURCE";
		public static string MSG_CONSENTCAPTURE_CHANNEL_SUBSCRIBE = "CHANNEL_SUBSCRIBE";
		public static string MSG_CONSENTCAPTURE_CHANNEL_UNSUBSCRIBE = "CHANNEL_UNSUBSCRIBE";
		public static string MSG_CONSENTCAPTURE_CONSENT_CAPTURE_TITLE = "CONSENT_CAPTURE_TITLE";
		public static string MSG_CONSENTCAPTURE_CONSENT_CHANGES = "CONSENT_CHANGES";
		public static string MSG_CONSENTCAPTURE_CONSENT_CHECK_REQUIRED = "CONSENT_CHECK_REQUIRED";
		public static string MSG_CONSENTCAPTURE_CONSENT_CONFIRMATION = "CONSENT_CONFIRMATION";
		public static string MSG_CONSENTCAPTURE_CONSENT_EXPIRATION_WARNING = "CONSENT_EXPIRATION_WARNING";
		public static string MSG_CONSENTCAPTURE_CONSENT_HEADER_TYPE_AE_PREFERENCE_MISMATCH = "CONSENT_HEADER_TYPE_AE_PREFERENCE_MISMATCH";
		public static string MSG_CONSENTCAPTURE_CONSENT_HEADER_UNIQUE_ERROR = "CONSENT_HEADER_UNIQUE_ERROR";
		public static string MSG_CONSENTCAPTURE_CONSENT_LINE_DIFFERENT_RECORDTYPE_ERROR = "CONSENT_LINE_DIFFERENT_RECORDTYPE_ERROR";
		public static string MSG_CONSENTCAPTURE_CONSENT_RENEW = "CONSENT_RENEW";
		public static string MSG_CONSENTCAPTURE_CONSENT_UNDO_RENEWAL = "CONSENT_UNDO_RENEWAL";
		public static string MSG_CONSENTCAPTURE_DIFFERENT_AE_CONSENT_LEVEL = "DIFFERENT_AE_CONSENT_LEVEL";
		public static string MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_HELP = "DOUBLE_OPT_IN_HELP";
		public static string MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_IMPLICIT_ERROR = "DOUBLE_OPT_IN_IMPLICIT_ERROR";
		public static string MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_NON_EMAIL_SOURCE_ERROR = "DOUBLE_OPT_IN_NON_EMAIL_SOURCE_ERROR";
		public static string MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_PENDING = "DOUBLE_OPT_IN_PENDING";
		public static string MSG_CONSENTCAPTURE_FINISH = "FINISH";
		public static string MSG_CONSENTCAPTURE_MANAGE_CONSENT = "MANAGE_CONSENT";
		public static string MSG_CONSENTCAPTURE_NO_CHANGES = "NO_CHANGES";
		public static string MSG_CONSENTCAPTURE_NULL_CONTENT_TYPE_CONSENT_LINE = "NULL_CONTENT_TYPE_CONSENT_LINE";
		public static string MSG_CONSENTCAPTURE_REVIEW_CONSENT = "REVIEW_CONSENT";
		public static string MSG_CONSENTCAPTURE_SIGNATURE_CAPTURE_REQUIRED = "SIGNATURE_CAPTURE_REQUIRED";
		public static string MSG_CONSENTCAPTURE_SUBSCRIBE_ALL = "SUBSCRIBE_ALL";
		public static string MSG_CONSENTCAPTURE_UNSUBSCRIBE_ALL = "UNSUBSCRIBE_ALL";
		public static String MSG_CONSENTCAPTURE_MAKE_CHANGES = "MAKE_CHANGES";
		public static String MSG_CONSENTCAPTURE_REQUIRED_FIELD_INDICATION = "REQUIRED_FIELD_INDICATION";
		public static String MSG_CONSENTCAPTURE_CONFIRM_CONSENT_CHANGES = "CONFIRM_CONSENT_CHANGES";
		/// <summary>
		/// CONFIRM equals MSG_COMMON_CONFIRM and MSG_TABLET_CONFIRM.
		/// </summary>
		public static String MSG_CONSENTCAPTURE_CONFIRM = "CONFIRM";
		public static String MSG_CONSENTCAPTURE_CONFIRM_CONSENT_CHANGES_SECTION_TITLE = "CONFIRM_CONSENT_CHANGES_SECTION_TITLE";
		public static String MSG_CONSENTCAPTURE_SIGN_AND_SUBMIT = "SIGN_AND_SUBMIT";
		public static String MSG_CONSENTCAPTURE_SIGNATURE_BOX_TITLE = "SIGNATURE_BOX_TITLE";
		public static string MSG_CONSENTCAPTURE_CONSENT_CHANGES_SUMMARY = "CONSENT_CHANGES_SUMMARY";
		public static String MSG_CONSENTCAPTURE_RETURN_TO_ACCOUNT = "RETURN_TO_ACCOUNT";
		public static String MSG_CONSENTCAPTURE_CONSENT_CHANGES_SAVED_HEADER = "CONSENT_CHANGES_SAVED_HEADER";
		public static String MSG_CONSENTCAPTURE_CONSENT_CHANGES_SAVED_MESSAGE = "CONSENT_CHANGES_SAVED_MESSAGE";
		public static String MSG_CONSENTCAPTURE_RESEND_CONFIRMATION = "RESEND_CONFIRMATION";
		public static String MSG_CONSENTCAPTURE_RESEND_CONFIRMATION_MESSAGE = "RESEND_CONFIRMATION_MESSAGE";
		public static String MSG_CONSENTCAPTURE_EDIT_CHANNEL_SOURCE_RESTRICTED = "EDIT_CHANNEL_SOURCE_RESTRICTED";
		public static String MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_INSTEAD_OF_SIGNATURE_TOGGLE_TITLE = "DOUBLE_OPT_IN_INSTEAD_OF_SIGNATURE_TOGGLE_TITLE";
		public static String MSG_CONSENTCAPTURE_DOUBLE_OPT_IN_INSTEAD_OF_SIGNATURE_TOGGLE_SUBTITLE = "DOUBLE_OPT_IN_INSTEAD_OF_SIGNATURE_TOGGLE_SUBTITLE";
		public static String MSG_CONSENT_CONFIRMATION_METHOD = "CONSENT_CONFIRMATION_METHOD";
		public static String MSG_FACE_TO_FACE_SIGNATURE_METHOD = "FACE_TO_FACE_SIGNATURE_METHOD";
		public static String MSG_CONSENT_CONFIRMATION_EMAIL = "CONSENT_CONFIRMATION_EMAIL";
		public static String MSG_CONSENT_CONFIRMATION_EMAIL_SENT_MESSAGE = "CONSENT_CONFIRMATION_EMAIL_SENT_MESSAGE";

		// Account Plan
		public static String MSG_ACCOUNTPLAN_DASHBOARD = "ACCOUNT_PLAN_DASHBOARD";
		/// <summary>
		/// VIEW_ACCOUNT_PLAN and VIEW_ACCOUNT_PLAN_DASHBOARD are separate keys.
		/// </summary>
		public static String MSG_ACCOUNTPLAN_VIEW_ACCOUNT_PLAN = "VIEW_ACCOUNT_PLAN";
		public static String MSG_ACCOUNTPLAN_VIEW_ACCOUNT_PLAN_DASHBOARD = "VIEW_ACCOUNT_PLAN_DASHBOARD";

		// Sample Management
		public static String MSG_SM_PERFORM_SEND_RECEIVE = "PERFORM_SEND_RECEIVE";
		/// <summary>
		/// The sample management fields pair NEG_SAMPLE_MSG with an English default below; the
		/// upload keys have none.
		/// </summary>
		public static string MSG_SM_SAMPLE_INVENTORY_NETWORK_ERROR = "SAMPLE_INVENTORY_NETWORK_ERROR";
		public static String MSG_SM_NEG_SAMPLE_MSG = "NEG_SAMPLE_MSG";
		/// <summary>
		/// Plain text with no placeholder, unlike DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR_MSG.
		/// </summary>
		public static string DEFAULT_SM_NEG_SAMPLE_MSG = "The selected Quantity of Samples will create a Negative balance of Inventory for the Sample Lot.";
		public static string MSG_SM_INVENTORY_UPLOAD = "INVENTORY_UPLOAD";
		public static string MSG_SM_INVENTORY_UPLOAD_MESSAGE = "INVENTORY_UPLOAD_MESSAGE";
		public static string MSG_SM_SENDING_SAMPLE_INVENTORY = "SENDING_SAMPLE_INVENTORY";
		public static string MSG_SM_UPLOAD_ERROR = "UPLOAD_ERROR";
		public static string MSG_SM_UPLOAD_ERROR_BODY = "UPLOAD_ERROR_BODY";


		// Medical Insights
		public static String MSG_NEW_MEDICAL_INSIGHT = "NEW_MEDICAL_INSIGHT";
		/// <summary>
		/// These two fields drop the MSG_ prefix.
		/// </summary>
		public static String MEDICAL_INSIGHTS_RESTRICTED_WORDS = "MEDICAL_INSIGHTS_RESTRICTED_WORDS";
		public static String MEDICAL_INSIGHTS_RESTRICTED_WORDS_ERROR = "MEDICAL_INSIGHTS_RESTRICTED_WORDS_ERROR";
		/// <summary>
		/// NEW_NOTE is declared under the MSG_COMMON_ prefix in the medical insights block.
		/// </summary>
		public static String MSG_COMMON_NEW_NOTE = "NEW_NOTE";

		// Samples
		public static String MSG_SAMPLES_MGMT_REC_TYPE_ERROR = "REC_TYPE_ERROR";

		// CLM
		public static String MSG_CLM_TARGET_MEDIA_FILE_NOT_FOUND = "CLM_TARGET_MEDIA_FILE_NOT_FOUND";
		
		// Model Update
		public static String MSG_MODELUPDATE_EMAILRECIPIENTS = "EMAIL_RECIPIENTS";

		// Exploria Splash Messages
		public static String MSG_MAKING_THINGS_FASTER = "MAKING_THINGS_FASTER";
		/// <summary>
		/// MAKING_THINGS_FASTER and PEEKING_UNDER_HOOD are independent keys.
		/// </summary>
		public static String MSG_PEEKING_UNDER_HOOD = "PEEKING_UNDER_HOOD";

		// Multiple Presentation Labels
		public static String MSG_ADD_LABELS = "ADD_LABELS";
		/// <summary>
		/// ADD_LABEL equals MSG_TABLET_ADD_LABEL; ADD_LABELS and the TO_SINGLE and TO_MANY keys are
		/// separate.
		/// </summary>
		public static String MSG_ADD_LABEL = "ADD_LABEL";
		public static String MSG_ADD_LABELS_TO_SINGLE = "ADD_LABELS_TO_SINGLE";
		public static String MSG_ADD_LABELS_TO_MANY = "ADD_LABELS_TO_MANY";
		public static String MSG_CLM_NEW_LABEL = "CLM_NEW_LABEL";
		public static String MSG_CLM_MY_LABELS = "CLM_MY_LABELS";
		public static String MSG_CLM_LABEL_NAME = "CLM_LABEL_NAME";
		public static String MSG_CLM_ADD_NEW_LABEL = "CLM_ADD_NEW_LABEL";

		/// <summary>
		/// Media availability keys are independent values.
		/// </summary>
		public static String MSG_PRESENTATION_UNAVAILABLE = "PRESENTATION_UNAVAILABLE";
		public static String MSG_MEDIA_UNAVAILABLE_INTERACTION = "MEDIA_UNAVAILABLE_INTERACTION";
		public static String MSG_MEDIA_HAS_BEEN_UPDATED = "MEDIA_HAS_BEEN_UPDATED";
		public static String MSG_REFRESH_TO_SEE_CHANGES = "REFRESH_TO_SEE_CHANGES";

		/// <summary>
		/// FILE_CLM is declared on its own.
		/// </summary>
		public static String MSG_FILE_CLM = "FILE_CLM";

		/// <summary>
		/// MEETING_LOCKED and CANNOT_JOIN_LOCKED_MEETING are separate keys.
		/// </summary>
		public static String MSG_MEETING_LOCKED = "MEETING_LOCKED";
		public static String MSG_CANNOT_JOIN_LOCKED_MEETING = "CANNOT_JOIN_LOCKED_MEETING";

		//Engage City
		public static string CALL_ALREADY_OPEN_TITLE = "CALL_ALREADY_OPEN_TITLE";
		/// <summary>
		/// The two call-already-open fields drop the MSG_ prefix.
		/// </summary>
		public static string CALL_ALREADY_OPEN_TEXT = "CALL_ALREADY_OPEN_TEXT";
		/// <summary>
		/// ENGAGELINK keys here mostly have no prefix in their values.
		/// </summary>
		public static String MSG_ENGAGELINK_SEND_PRESENTATION = "SEND_PRESENTATION";
		public static String MSG_ENGAGELINK_SHARE_LINK = "SHARE_LINK";
		public static String MSG_CLM_ALWAYS_START_PRESENTER_VIEW = "ALWAYS_START_PRESENTER_VIEW";
		public static String MSG_CLM_PRESENTER_VIEW = "PRESENTER_VIEW";
		public static String MSG_CLM_USE_PRESENTER_VIEW = "USE_PRESENTER_VIEW";
		public static String MSG_CLM_SLIDESHOW_VIEW = "SLIDE_SHOW_VIEW";
		public static String MSG_CLM_SWAP_DISPLAYS = "SWAP_DISPLAYS";
		public static String MSG_CLM_END_OF_SLIDE_SHOW = "END_OF_SLIDE_SHOW";
		/// <summary>
		/// X_OF_Y differs from SHOWING_X_OF_Y held by MSG_COMMON_SHOWING_X_OF_Y.
		/// </summary>
		public static String MSG_CLM_X_OF_Y = "X_OF_Y";
		public static String MSG_CLM_REQUIRED = "REQUIRED";
		public static String MSG_CLM_REQUIRED_SLIDE = "REQUIRED_SLIDE";
		public static String MSG_CLM_REQUIRED_SLIDES = "REQUIRED_SLIDES";
		public static String MSG_CLM_NEXT_SLIDE = "NEXT_SLIDE";
		public static String MSG_CLM_PREVIOUS_SLIDE = "PREVIOUS_SLIDE";
		public static String MSG_CLM_LAST_VIEWED_SLIDE = "LAST_VIEWED_SLIDE";
		public static String MSG_CLM_END_SHOW = "END_SHOW";
		public static String MSG_CLM_NOTES = "NOTES";
		public static String MSG_CLM_SLIDE_NOTES = "SLIDE_NOTES";
		public static String MSG_CLM_ATTENDEE_VIEW_MINIMIZED_WARNING = "ATTENDEE_VIEW_UNAVAILABLE";
		public static String MSG_ENGAGELINK_SEND_TO_TARGET_DISPLAY_NAME = "SEND_TO_TARGET_DISPLAY_NAME";
		public static String MSG_ENGAGELINK_ADD_A_MESSAGE = "ADD_A_MESSAGE";
		/// <summary>
		/// COPY equals MSG_CLM_COPY.
		/// </summary>
		public static String MSG_ENGAGELINK_COPY = "COPY";
		public static String MSG_ENGAGELINK_NO_MESSAGE = "NO_MESSAGE";
		public static String MSG_ENGAGELINK_SEND_VIA = "SEND_VIA";
		public static String MSG_ENGAGELINK_NO_MESSAGES = "NO_MESSAGES";
		public static String MSG_ENGAGELINK_TRY_CHECKING_OTHER_LANGUAGES = "TRY_CHECKING_OTHER_LANGUAGES";
		public static String MSG_ENGAGELINK_SHARE_MODAL_REMOTE_CLM_HEADER_TITLE = "SHARE_MODAL_REMOTE_CLM_HEADER_TITLE";
		public static String MSG_ENGAGELINK_SHARE_MODAL_REMOTE_CLM_SECTION_TITLE = "SHARE_MODAL_REMOTE_CLM_SECTION_TITLE";
		public static String MSG_ENGAGELINK_URL = "URL";
		/// <summary>
		/// ID equals MSG_TABLET_ID, and URL beside it is a bare key.
		/// </summary>
		public static String MSG_ENGAGELINK_ID = "ID";
		public static String MSG_CLM_SHARE_PRESENTATION = "SHARE_PRESENTATION";
		public static String MSG_CLM_PRESENT_REMOTELY = "PRESENT_REMOTELY";
		public static String MSG_PARTICIPANT_JOIN_NOTIFICATION = "PARTICIPANT_JOIN_NOTIFICATION";
		public static String MSG_PARTICIPANT_LEAVE_NOTIFICATION = "PARTICIPANT_LEAVE_NOTIFICATION";
		public static String MSG_INVITE = "INVITE";
		public static string MSG_CLM_REMOTE_CLM_WINDOW_NAME = "REMOTE_CLM_WINDOW_NAME";
		/// <summary>
		/// These vaultcrm common keys use the lower-case __v style.
		/// </summary>
		public static String MSG_VAULTCRM_COMMON_THIS_FIELD_IS_REQUIRED = "this_field_is_required__v";
		public static string MSG_VAULTCRM_COMMON_FILTER_IS_IN_THE_RANGE = "filter_is_in_the_range__v";
		public static string MSG_VAULTCRM_COMMON_FILTER_IS_BEFORE = "filter_is_before__v";
		public static string MSG_VAULTCRM_COMMON_FILTER_IS_AFTER = "filter_is_after__v";
		public static string MSG_IS_SPECIFIC_DATE = "IS_SPECIFIC_DATE";
		public static string MSG_CONNECTION_LOST_ENGAGE = "CONNECTION_LOST_ENGAGE";
		public static string MSG_SHARING_CONTENT_ENGAGE = "SHARING_CONTENT_ENGAGE";
		public static string MSG_REMOTE_CLM_SESSION_INACTIVITY_MODAL_HEADER = "REMOTE_CLM_SESSION_INACTIVITY_MODAL_HEADER";
		public static string MSG_REMOTE_CLM_SESSION_INACTIVITY_MODAL_DETAIL = "REMOTE_CLM_SESSION_INACTIVITY_MODAL_DETAIL";
		public static string MSG_KEEP_SHARING = "KEEP_SHARING";
		/// <summary>
		/// END equals MSG_CLM_END and MSG_CALENDAR_END.
		/// </summary>
		public static string MSG_END = "END";

		/// <summary>
		/// HOST_ME_ENGAGE differs from HOST and ME in the remote meeting group.
		/// </summary>
		public static string MSG_HOST_ME_ENGAGE = "HOST_ME_ENGAGE";

		//vodAdhoc
		public static string MSG_SYNC_ERROR_TITLE = "SYNC_ERROR_TITLE";
		/// <summary>
		/// SYNC_ERROR_TITLE and SYNC_ERROR_BODY form a title and body pair.
		/// </summary>
		public static string MSG_SYNC_ERROR_BODY = "SYNC_ERROR_BODY";
		public static string MSG_SYNC_IN_PROGRESS = "SYNC_IN_PROGRESS";
		/// <summary>
		/// English text with no placeholder, paired by name with MSG_SYNC_IN_PROGRESS.
		/// </summary>
		public static string DEFAULT_SYNC_IN_PROGRESS = "A synchronization is in progress. Please wait until it has completed before continuing with this action.";

		//Medical Inquiry
		public static string MSG_MED_INQ_ADDRESS_LINE_1 = "MED_INQ_ADDRESS_LINE_1";
		/// <summary>
		/// Medical inquiry address keys mix MED_INQ_ values with bare CITY, STATE_PROVINCE, ZIP and
		/// COUNTRY.
		/// </summary>
		public static string MSG_MED_INQ_ADDRESS_LINE_2 = "MED_INQ_ADDRESS_LINE_2";
		/// <summary>
		/// These two MSG_COMMON_ fields are declared inside the medical inquiry block.
		/// </summary>
		public static string MSG_COMMON_CITY = "CITY";
		public static string MSG_COMMON_STATE_PROVINCE = "STATE_PROVINCE";
		public static string MSG_MED_INQ_ZIP = "ZIP";
		public static string MSG_MED_INQ_COUNTRY = "COUNTRY";

		/// <summary>
		/// The DEF_ texts match the address keys above by suffix and contain no placeholders.
		/// State/Province includes a slash.
		/// </summary>
		public static string DEF_MED_INQ_ADDRESS_LINE_1 = "Address Line 1";
		public static string DEF_MED_INQ_ADDRESS_LINE_2 = "Address Line 2";
		public static string DEF_COMMON_CITY = "City";
		public static string DEF_COMMON_STATE_PROVINCE = "State/Province";
		public static string DEF_MED_INQ_ZIP = "Zip";
		public static string DEF_MED_INQ_COUNTRY = "Country";

		//Account Detail MDM
		public static string	MSG_CHECKING_VDS				=	"CHECKING_VDS";
		/// <summary>
		/// CHECKING_VDS and VDS_SYNC_CONFIRM are independent keys.
		/// </summary>
		public static string	MSG_VDS_SYNC_CONFIRM				=	"VDS_SYNC_CONFIRM";

		// PDA
		public static String MSG_PDA_CONFIRM_CLOSE_APP = "PDA_CONFIRM_CLOSE_APP";

		// Retrieve from server
		public static String MSG_UNABLE_RETRIEVE_DATA = "UNABLE_RETRIEVE_DATA";

		/// <summary>
		/// GAB_RESULTS_TRUNCATED is declared on its own.
		/// </summary>
		public static string MSG_GAB_RESULTS_TRUNCATED = "GAB_RESULTS_TRUNCATED";

		// Create Meeting Request for CVent
		public static String MSG_CVENT_CREATE_MEETING_REQUEST_SUCCESS = "CREATE_MEETING_REQUEST_SUCCESS";
		/// <summary>
		/// The meeting-request keys give a success value and a failure value with its own title.
		/// </summary>
		public static String MSG_CVENT_CREATE_MEETING_REQUEST_FAILURE = "CREATE_MEETING_REQUEST_FAILURE";
		public static String MSG_CVENT_CREATE_MEETING_REQUEST_FAILURE_TITLE = "CREATE_MEETING_REQUEST_FAILURE_TITLE";

		/// <summary>
		/// The three SUNRISE_BAR keys are separate values.
		/// </summary>
		public static string MSG_OVERVIEW_SUNRISE_BAR = "OVERVIEW_SUNRISE_BAR";
		public static string MSG_LIST_SUNRISE_BAR = "LIST_SUNRISE_BAR";
		public static string MSG_DETAIL_SUNRISE_BAR = "DETAIL_SUNRISE_BAR";

		//Stakeholder Navigator
		public static string MSG_STAKEHOLDER_NAVIGATOR_PAGE_NAME_SUNRISE_BAR = "STAKEHOLDER_NAVIGATOR_PAGE_NAME";
		/// <summary>
		/// The field name adds SUNRISE_BAR, but the page-name value does not.
		/// </summary>
		public static string MSG_STAKEHOLDER_NAVIGATOR_ACCT_TYPES = "STAKEHOLDER_NAVIGATOR_ACCT_TYPES";
		public static string MSG_STAKEHOLDER_NAVIGATOR_ACCT_PLAN_TYPES = "STAKEHOLDER_NAVIGATOR_ACCT_PLAN_TYPES";
		/// <summary>
		/// These four keys use the lower-case __v style.
		/// </summary>
		public static string MSG_REMOVE_KEY_STAKEHOLDER_NAME = "remove_key_stakeholder_name__v";
		public static string MSG_REMOVE_KEY_STAKEHOLDER = "remove_key_stakeholder__v";
		public static string MSG_EDIT_OBJECT = "edit_object__v";
		public static string MSG_ADD_OBJECT = "add_object__v";
		//MC - Email Bounced Error
		public static string MSG_MC_APPROVED_EMAIL_BOUNCED_ERROR = "APPROVED_EMAIL_BOUNCED_ERROR";
	}
}
