/*
 * Holds the string keys that name configuration settings, grouped by feature area under comment
 * headings, plus a few DEF_ entries that are plain default texts rather than keys. Every member is
 * a public const string, so callers reach it through the class name without an instance, and the
 * compiler copies each value into the calling code at build time. Most keys are lower-case words
 * joined by underscores and ending in "__v". The validation-rule keys and the DEF_ entries have
 * other shapes, so code that picks out keys by pattern must not assume a single form.
 */
namespace SeltaVo.Settings;

/// <summary>
/// Because every member is const, its value is baked into each assembly that references it when
/// that assembly is built. Changing a key string here has no effect on callers that are already
/// built until they are recompiled, and renaming a constant breaks every reference to it. The class
/// declares no instance state, so nothing depends on creating an object of it.
/// </summary>
public class TortenexSettingConstants
{
    //TORTENEX_ACCOUNT
    public const string DISABLE_SEARCH_TERMS = "disable_search_terms__v";
    /// <summary>
    /// The keys in this group follow the common form: lower-case words joined by underscores, with
    /// a __v suffix. A new key added anywhere in the class should keep that form unless it must
    /// match one of the differently shaped keys further down.
    /// </summary>
    public const string ACCOUNT_RECORD_TYPE_ICON_MAP = "account_record_type_icon_map__v";
    public const string ENABLE_CUSTOM_RELATIONSHIP_FIELDS = "enable_custom_relationship_fields__v";
    public const string GO_ONLINE_URL_REDIRECT = "go_online_url_redirect__v";
    public const string DISABLE_RELATED_LIST_NEW_BUTTON = "disable_related_list_new_button__v";
    public const string ENABLE_ACCOUNT_PARENT_DISPLAY = "enable_account_parent_display__v";
    public const string ADVANCED_SEARCH = "advanced_search__v";
    public const string ENABLE_SIMPLE_HIERARCHY = "enable_simple_hierarchy__v";
    public const string DISABLE_VALIDATION_RULES = "disable_validation_rules__v";
    public const string ENABLE_USER_ASSIGNED_TERRITORY = "enable_user_assigned_territory__v";
    public const string ENABLE_OFFLINE_VINSIGHTS = "enable_offline_vinsights__v";
    public const string ENABLE_LOCATION_SERVICES = "enable_location_services__v";
    public const string ENHANCED_LOOKUPS = "enhanced_lookups__v";
    public const string SYNC_WARN_INTERVAL = "sync_warn_interval__v";
    public const string DEFAULT_ACCOUNT_PROFILE = "default_account_profile__v";
    public const string DEFAULT_KOL_PROFILE = "default_kol_profile__v";
    public const string ANALYTIC_ACCOUNT_CAP = "analytic_account_cap__v";
    public const string CONTENT_ALERT_MSG_NUM_DAYS = "content_alert_msg_num_days__v";
    public const string MULTICHANNEL_ACTIVITY_ALERT_NUM_DAYS = "multichannel_activity_alert_num_days__v";
    public const string TIME_ZONE_DISPLAY = "time_zone_display__v";

    //CALL
    public const string RESTRICTED_CALL_CHANNELS = "restricted_call_channels__v";
    /// <summary>
    /// Headings such as CALL only group the source visually. They create no nested type or prefix,
    /// so a key's section cannot be told from its value or from the path used to reach it.
    /// </summary>
    public const string OBJECTIVE_CALL_RECORD_TYPE = "objective_call_record_type__v";
    public const string CALL_OBJECTIVES_ALERT_THRESHOLD_DAYS = "call_objectives_alert_threshold_days__v";
    public const string CALL_SUBMISSION_MONTHLY_WINDOW = "call_submission_monthly_window__v";
    public const string ALLOWED_CALL_RECORD_TYPES = "allowed_call_record_types__v";
    public const string DEFAULT_CALL_RECORD_TYPE = "default_call_record_type__v";
    public const string DISABLE_SIGN_BUTTON = "disable_sign_button__v";
    public const string PRODUCT_DETAIL_DISCUSSION_DEFAULT = "product_detail_discussion_default__v";
    public const string DEFAULT_CALL_ADDRESS_NONE = "default_call_address_none__v";
    /// <summary>
    /// This key and ENABLE_CHILD_ACCOUNT_IN_WIZARDS under the events heading share the text
    /// enable_child_account. A lookup that matches keys by prefix would catch both.
    /// </summary>
    public const string ENABLE_CHILD_ACCOUNT = "enable_child_account__v";
    public const string ENABLE_ACCOUNT_METRIC_DETAIL_FILTER = "enable_account_metric_detail_filter__v";
    public const string DISABLE_CALL_LOCATION_NONE = "disable_call_location_none__v";
    public const string DISABLE_CALL_DATETIME_OVERWRITE = "disable_call_datetime_overwrite__v";
    public const string REQUIRE_MEDICAL_DISCUSSIONS = "require_medical_discussions__v";
    public const string CALL_BACKDATE_LIMIT = "call_backdate_limit__v";
    public const string MEDICAL_INSIGHTS_COLUMNS = "medical_insights_columns__v";
    public const string KMI_RESTRICTED_WORDS_MESSAGES = "kmi_restricted_words_messages__v";
    public const string COMMERCIAL_INSIGHTS_COLUMNS = "commercial_insights_columns__v";
    public const string DISCLAIMER_MI = "disclaimer_mi__v";
    public const string DISABLE_MI_SIGN_BUTTON = "disable_mi_sign_button__v";
    /// <summary>
    /// Unlike its neighbours, this value has a space, capitals and no __v suffix, so it is ordinary
    /// text rather than a key name. Code that treats every constant in the class as a setting key
    /// would handle it wrongly.
    /// </summary>
    public const string DEF_DISCLAIMER_MI = "Disclaimer Text";
    /// <summary>
    /// These two SAMPLE_LOT keys sit under the CALL heading rather than SAMPLE. Since headings
    /// carry no meaning in code, moving them between sections changes nothing for callers.
    /// </summary>
    public const string SAMPLE_LOT_QTY_WARNING_THRESHOLD = "sample_lot_qty_warning_threshold__v";
    public const string SAMPLE_LOT_EXP_WARNING_THRESHOLD = "sample_lot_exp_warning_threshold__v";

    //SAMPLE
    public const string ENABLE_SAMPLE_CARD_LICENSE_CHECK = "enable_sample_card_license_check__v";
    public const string SAMPLE_MANAGEMENT_PRODUCT_TYPES = "sample_management_product_types__v";
    public const string ENABLE_NEG_SAMPLE_INDICATOR = "enable_neg_sample_indicator__v";
    public const string PREVENT_NEG_SAMPLE = "prevent_neg_sample__v";
    /// <summary>
    /// This key differs from SAMPLE_CARD_REG_EXPRESS on the next line only by the word send, so the
    /// two are easy to swap when editing.
    /// </summary>
    public const string SAMPLE_SEND_CARD_REG_EXPRESS = "sample_send_card_reg_express__v";
    public const string SAMPLE_CARD_REG_EXPRESS = "sample_card_reg_express__v";
    public const string DISCLAIMER = "disclaimer__v";
    public const string DISCLAIMER_DETAIL_ONLY = "disclaimer_detail_only__v";
    public const string DISCLAIMER_CALL_ACK = "disclaimer_call_ack__v";
    public const string ENABLE_LICENSE_EXP_DATE_BYPASS = "enable_license_exp_date_bypass__v";
    public const string ENABLE_EXPIRATION_FILTER = "enable_expiration_filter__v";
    public const string ENABLE_DUAL_LICENSE_CHECK = "enable_dual_license_check__v";
    public const string ENABLE_SAMPLES_ON_SAVE = "enable_samples_on_save__v";
    public const string ENABLE_SAMPLES_ON_SIGN_SAVE = "enable_samples_on_sign_save__v";
    public const string MAXIMUM_SAMPLES = "maximum_samples__v";
    public const string ENABLE_SAMPLE_DISTRIBUTED_BY_SIG = "enable_sample_distributed_by_sig__v";
    public const string ENABLE_SAMPLE_LIMIT_MONITOR = "enable_sample_limit_monitor__v";
    public const string ENABLE_IPAD_MYSAMPLES = "enable_ipad_mysamples__v";
    public const string LAST_INVENTORY_MONITORING_TYPE = "last_inventory_monitoring_type__v";

    //ORDERS
    public const string ENABLE_SIMPLE_REBATE_ADDITION = "enable_simple_rebate_addition__v";
    public const string DISABLE_REBATE_MIXING = "disable_rebate_mixing__v";
    public const string PAYMENT_PRIORITY_BOTTOMTOTOP = "payment_priority_bottomtotop__v";
    public const string PAYMENT_VALUES = "payment_values__v";
    public const string OM_PRINT_BLOCKED_FIELDS = "om_print_blocked_fields__v";
    public const string OM_ORDER_LINE_COLUMN_WIDTH = "om_order_line_column_width__v";
    public const string ORDER_DISCLAIMER = "order_disclaimer__v";
    public const string KIT_COMPONENTS_FIXED = "kit_components_fixed__v";
    public const string RESTRICTIVE_ADDRESS_SELECTOR = "restrictive_address_selector__v";
    /// <summary>
    /// The key text spells delivery_dates while the constant name says DELIVER_DATES. Searching the
    /// codebase for the stored key by the constant's wording will not find it, so refer to the key
    /// through this constant.
    /// </summary>
    public const string NUMBER_DELIVER_DATES = "number_delivery_dates__v";
    public const string OM_DELIVERY_SPLIT_MODE = "om_delivery_split_mode__v";
    public const string ORDER_SUBMIT_MODE = "order_submit_mode__v";
    public const string REBATE_INLEVEL_ADDITION = "rebate_inlevel_addition__v";
    public const string OM_ENABLE_ENHANCED_BUNDLE_PACKS = "om_enable_enhanced_bundle_packs__v";
    public const string ORDER_TOUCH_ENTRY_MODE = "order_touch_entry_mode__v";
    public const string IM_TOUCH_ENTRY_MODE = "im_touch_entry_mode__v";
    public const string DISABLE_ORDER_LINE_TOTAL_ROUND = "disable_order_line_total_round__v";
    /// <summary>
    /// Like DEF_DISCLAIMER_MI, this is plain text with a space and no __v suffix, not a key name.
    /// </summary>
    public const string DEF_ORDER_DISCLAIMER = "Order Disclaimer";
    public const string CONTRACT_DISCLAIMER = "contract_disclaimer__v";

    //CLM SETTINGS
    public const string CLM_ENABLE_AUTO_LAUNCH = "clm_enable_auto_launch__v";
    public const string CLM_VIDEO_AUTOPLAY = "clm_video_autoplay__v";
    public const string CLM_SELECT_ACCOUNT_PREVIEW_MODE = "clm_select_account_preview_mode__v";
    public const string CLM_PRESENTATION_GROUPING = "clm_presentation_grouping__v";
    public const string SELECT_CLM_CALL_RECORD_TYPE = "select_clm_call_record_type__v";
    public const string CLM_NAV_BAR_HIDE_CONTENT = "clm_nav_bar_hide_content__v";
    public const string RETURN_TO_CLM_AFTER_SIGN = "return_to_clm_after_sign__v";
    public const string CLM_EXIT_CONFIRMATION = "clm_exit_confirmation__v";
    public const string CLM_HIGHLIGHTER_PEN = "clm_highlighter_pen__v";
    public const string CLM_LASER_POINTER = "clm_laser_pointer__v";
    public const string MULTI_PROD_USER_DEFINED_PRESENTATION = "multi_prod_user_defined_presentation__v";
    public const string CONTENT_SYNC_INTERVAL = "content_sync_interval__v";
    public const string CAMERA_ROLL = "camera_roll__v";
    public const string PHOTO_QUALITY = "photo_quality__v";
    public const string ENABLE_SIGNATURE_GRAPHIC_PICKLIST = "enable_signature_graphic_picklist__v";
    public const string ENHANCED_COACHING_COLS = "enhanced_coaching_cols__v";
    public const string SURVEY_ALERT_THRESHOLD = "survey_alert_threshold__v";
    public const string KAM_ENABLE = "kam_enable__v";
    public const string ENHANCED_COACHING_MODE = "enhanced_coaching_mode__v";
    public const string RESTRICT_OPEN_SURVEYS_BY_PRODUCT = "restrict_open_surveys_by_product__v";
    public const string DATA_CHANGE_REQUEST_MODE = "data_change_request_mode__v";
    public const string DCR_ALERT_MSG_NUM_DAYS = "dcr_alert_msg_num_days__v";

    //EVENTS SETTINGS
    public const string ADVANCED_ATTENDEE_MANAGEMENT = "advanced_attendee_management__v";
    public const string DISABLE_PARENT_WIZARD_ACCT_TYPES = "disable_parent_wizard_acct_types__v";
    public const string ENABLE_PARENT_WIZARD_OPT_ACCT_TYPES = "enable_parent_wizard_opt_acct_types__v";
    public const string NEW_ACC_TYPES_DISABLE_LICENSE_INFO = "new_acc_types_disable_license_info__v";
    public const string BUSINESS_ACCOUNT_ATTENDEE_MODE = "business_account_attendee_mode__v";
    public const string DEFAULT_ATTENDEE_RECORD_TYPE = "default_attendee_record_type__v";
    public const string ACCOUNT_LIST_COLS = "account_list_cols__v";
    public const string ENABLE_CHILD_ACCOUNT_IN_WIZARDS = "enable_child_account_in_wizards__v";
    public const string ENABLE_PARENT_ACCOUNT_WIZARD = "enable_parent_account_wizard__v";
    public const string DISABLE_FIRST_NAME_REQUIRED = "disable_first_name_required__v";
    public const string DISABLE_AFFILIATION_AUTOCREATE = "disable_affiliation_autocreate__v";
    public const string DISABLE_HIERARCHY_AUTOCREATE = "disable_hierarchy_autocreate__v";
    public const string ENABLE_PARENT_ACCOUNT_ADDRESS_COPY = "enable_parent_account_address_copy__v";
    public const string ENABLE_CALENDAR_AGENDA_VIEW = "enable_calendar_agenda_view__v";
    public const string ENABLE_CALENDAR_WEEK_VIEW = "enable_calendar_week_view__v";
    public const string ENABLE_CALENDAR_MONTH_VIEW = "enable_calendar_month_view__v";
    public const string SCHEDULER_FILTER = "scheduler_filter__v";
    public const string DISABLE_ALL_ACCOUNTS = "disable_all_accounts__v";
    public const string TERRITORY_LINK_ON_ACCOUNT = "territory_link_on_account__v";
    public const string DISABLE_EDIT_ACCOUNT_METRICS_TAB = "disable_edit_account_metrics_tab__v";
    public const string TIMELINE_FILTER = "timeline_filter__v";
    public const string DISABLE_TOT_WEEKENDS = "disable_tot_weekends__v";
    public const string DISABLE_ACCOUNT_DOWNLOAD_CSV_EXCEL = "disable_account_download_csv_excel__v";
    public const string ENABLE_MYSCHEDULE_CALL_LOCATION = "enable_myschedule_call_location__v";
    public const string ENABLE_GROUP_CALL_ATTENDEE_DISPLAY = "enable_group_call_attendee_display__v";
    public const string ENABLE_LIST_SCHEDULER = "enable_list_scheduler__v";
    public const string ENABLE_SCHEDULE_MEDICAL_EVENT = "enable_schedule_medical_event__v";
    public const string ENABLE_COPY_TO_CALL_CYCLE_BUTTON = "enable_copy_to_call_cycle_button__v";
    public const string CALL_SCHEDULECONFLICT_THRESHOLD = "call_scheduleconflict_threshold__v";
    public const string ENABLE_AGENTIC_CALL = "enable_agentic_call__v";
    /// <summary>
    /// This is a comma-separated list of three entries, each an object name and a field name joined
    /// by a dot, for example account__v.formatted_name__v. A parser must split on commas first and
    /// then on the dot. Splitting on the dot alone would give six pieces instead of three pairs.
    /// </summary>
    public const string DEF_ACCOUNT_LIST_COLS = "account__v.formatted_name__v,address__v.street_address_1_cda__v,address__v.city_cda__v";

    //APPROVED_EMAIL
    public const string DISABLE_APPROVED_EMAIL_ENTRYPOINTS = "disabled_approved_email_entrypoints__v";
    public const string ADD_RECIPIENTS = "add_recipients__v";
    public const string APPROVED_EMAIL_TEST_ADDRESS = "approved_email_test_address__v";
    public const string APPROVED_EMAIL_DOMAIN = "approved_email_domain__v";
    public const string APPROVED_EMAIL_CONSENT_TEXT = "approved_email_consent_text__v";
    public const string APPROVED_EMAIL_DISCLAIMER_TEXT = "approved_email_disclaimer_text__v";
    public const string RECIPIENT_SPECIFIC_FIELDS = "recipient_specific_fields__v";
    public const string APPROVED_EMAIL_FILTER_FIELDS = "approved_email_filter_fields__v";
    public const string APPROVED_EMAIL_RESTRICTED_WORDS = "approved_email_restricted_words__v";
    public const string MULTICHANNEL_EXPLICIT_OPT_IN = "multichannel_explicit_opt_in__v";
    public const string APPROVED_EMAIL_CONSENT_MODE = "approved_email_consent_mode__v";
    public const string TIMELINE_VIEW_EMAIL_LINK = "timeline_view_email_link__v";
    public const string ENABLE_APPROVED_EMAIL_RECEIPTS = "enable_approved_email_receipts__v";
    public const string APPROVED_EMAIL_DURATION_LIMIT = "approved_email_duration_limit__v";
    public const string APPROVED_EMAIL_COUNT_LIMIT = "approved_email_count_limit__v";
    public const string ENABLE_DRAFTS_FOLDER = "enable_drafts_folder__v";

    //MCCP_SETTINGS
    public const string MCCP_ENABLE_DETAIL_PRIORITY = "mccp_enable_detail_priority__v";
    public const string MCCP_ENABLE_GOALS_REM = "mccp_enable_goals_rem__v";
    public const string MCCP_DISABLE_CALL_WIDGET = "mccp_disable_call_widget__v";
    public const string MEDICAL_INQUIRY_OVERLAY = "medical_inquiry_overlay__v";
    public const string MCCP_ENABLE_ACTIONS_MY_PLAN = "mccp_enable_actions_my_plan__v";
    public const string MCCP_SEND_TO_SCHED_TYPE = "mccp_send_to_sched_type__v";

    //MEDIA LIBRARY SETTINGS
    public const string TRACK_CLM_MEDIA_PREVIEW = "track_clm_media_preview__v";
    public const string DEFAULT_DIRECTORY = "default_directory__v";
    /// <summary>
    /// This key differs from MULTICHANNEL_EXPLICIT_OPT_IN under the approved-email heading only in
    /// its first word. Both end in explicit_opt_in__v, so a lookup that matches on the end of the
    /// key would catch both.
    /// </summary>
    public const string CLM_EXPLICIT_OPT_IN = "clm_explicit_opt_in__v";
    public const string HIDE_CLM_THUMBNAILS_IN_ALL_DIR_VIEW = "hide_clm_thumbnails_in_all_dir_view__v";
    public const string MEDIA_SEARCH = "media_search__v";
    public const string SWIPE_SENSITIVITY = "swipe_sensitivity__v";

    //BINDER SETTINGS
    public const string CLM_FILTER_FIELDS_SETTING = "clm_filter_fields__v";
    public const string ENABLE_BINDERS_DOCS = "enable_binders_docs__v";
    public const string MCCP_POPUP_FIELDS = "mccp_popup_fields__v";

    //ALIGN NETWORK
    public const string THIRD_PARTY_MANAGED_ACCOUNT_TYPES = "third_party_managed_account_types__v";
    public const string CRM_MANAGED_ACCOUNT_TYPES = "crm_managed_account_types__v";
    public const string NETWORK_NAW_ASSIGN_ALL_TERR = "network_naw_assign_all_terr__v";
    public const string SUPPORT_NETWORK_ADDRESS_INHERITANCE = "support_network_address_inheritance__v";
    public const string ADD_PARENTS_TO_TERRITORY = "add_parents_to_territory__v";
    public const string ACCT_PREVIEW_DURING_CREATION = "acct_preview_during_creation__v";
    public const string NAS_LOCATION_AUTO_POPULATION = "nas_location_auto_population__v";
    /// <summary>
    /// The key text reads display_parent_hco_names_in_nas__v, with its words in a different order
    /// from the constant name. The name is therefore not a reliable guide to the stored key.
    /// </summary>
    public const string NAS_DISPLAY_PARENT_HCO_NAMES = "display_parent_hco_names_in_nas__v";
    public const string NAS_BUSINESS_RESULT_FIELDS = "nas_business_result_fields__v";
    public const string NAS_PERSON_RESULT_FIELDS = "nas_person_result_fields__v";
    public const string GAS_PREVIEW_FIELDS = "gas_preview_fields__v";
    /// <summary>
    /// This list uses semicolons, not the commas of DEF_ACCOUNT_LIST_COLS. Splitting on ';' gives
    /// three entries: credentials__v, Specialties and PrimaryParent. Only the first has the __v
    /// suffix, and the other two are capitalised words, so code that checks entries for __v would
    /// reject two of the three.
    /// </summary>
    public const string DEF_NAS_PERSON_RESULT_FIELDS = "credentials__v;Specialties;PrimaryParent";
    /// <summary>
    /// There is no semicolon here, so splitting on ';' gives a single entry, PrimaryParent, which
    /// is also the last entry of DEF_NAS_PERSON_RESULT_FIELDS.
    /// </summary>
    public const string DEF_NAS_BUSINESS_RESULT_FIELDS = "PrimaryParent";

    //ALIGN_SETTINGS
    public const string ATTENDEE_ROLLUP_STATUS_FILTER = "attendee_rollup_status_filter__v";

    //ACCOUNT GROUP SETTINGS
    public const string MASS_UPDATE_ATTENDEE_FIELDS = "mass_update_attendee_fields__v";
    public const string BULK_ADD_ATTENDEE = "bulk_add_attendee__v";

    //ALIGN
    public const string ALIGN_VAULT_INTEGRATION_ID = "align_vault_integration_id__v";
    public const string ALIGN_TERRITORY_FEEDBACK_MODE = "align_territory_feedback_mode__v";
    public const string ALIGN_SERVER = "align_server__v";
    public const string ALIGN_VERSION = "align_version__v";

    //SIGNATURE CAPTURE
    public const string CALL_SIGN_REQUEST_EXPIRY_PERIOD = "call_sign_request_expiry_period__v";

    //VALIDATION_RULES
    public const string DISABLE_REQUIRE_CALL_CHANNEL = "DISABLE_CALL_CHANNEL_REQUIRED_vod__c";
    /// <summary>
    /// The constant name mentions user metrics while the key text names user type and country.
    /// Neither can be derived from the other, so keep using the constant.
    /// </summary>
    public const string DISABLE_USER_METRICS = "DISABLE_USER_TYPE_COUNTRY_REQUIRED_vod__c";

    //STAKEHOLDER_NAVIGATOR_SETTINGS
    public const string Stakeholder_Navigator_Account_Types = "sn_acct_types__v";
    public const string Stakeholder_Navigator_Account_Plan_Types = "sn_acct_plan_types__v";
}
