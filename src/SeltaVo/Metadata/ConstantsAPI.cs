/*
 * Defines the string names this client works with: objects, fields, object types, picklist and
 * status values, actions, relationships, layout sections and local tables. It adds a few numeric
 * search weights, regex templates, and static sets and lists built from those names. Most members
 * are const, so the compiler embeds each value where it is used, and a changed value reaches
 * another assembly only after that assembly is rebuilt. Members declared plain static are ordinary
 * fields read at run time, and they cannot appear in switch case labels, attribute arguments or
 * other constant expressions. Many constants are defined from others, so changing the source
 * constant moves every alias with it, while equal values written as separate literals do not
 * follow each other. The single method, EndsWithRelationshipSuffix, tests a name against the three
 * relationship suffixes declared near the end.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;

namespace SeltaVo.Metadata
{
    // ONLY PUT CONSTANTS AND STATIC FUNCTIONS IN THIS CLASS
    public static class ConstantsAPI
    {
        /// <summary>
        /// A const may refer to a const declared later in the class. This one is therefore folded
        /// at compile time from BASE_TITLE further down into "Vault CRM - Remote", and editing
        /// BASE_TITLE changes this title as well.
        /// </summary>
        public const string PAGE_TITLE_ZOOM = BASE_TITLE + " - Remote";
        public const string OAUTH_CONNECTED_APP_KEY = "YOUR_CONNECTED_APP_KEY";
        /// <summary>
        /// The authorize, token and revoke addresses share one host prefix and the services/oauth2
        /// path, and differ only in their last segment. None of the three is built from another, so
        /// a change of host has to be made in each constant.
        /// </summary>
        public const string OAUTH_AUTH_URL_BASE = "HOSTURL/services/oauth2/authorize";
        public const string OAUTH_TOKEN_URL_BASE = "HOSTURL/services/oauth2/token";
        public const string OAUTH_REVOKE_URL_BASE = "HOSTURL/services/oauth2/revoke";
        /// <summary>
        /// The URL of the auth MVC app that vSession tokens for us.
        /// </summary>
        public const string VSESSION_URL = "https://auth-app.example/api/v1/auth/vsession";

        /// <summary>
        /// A display-style label with spaces and capitals rather than an API name with a suffix.
        /// String equality is exact, so a value that differs in case or spacing will not match it.
        /// </summary>
        public const string ACTIVITY_CLM_CONTENT_DL = "CLM Content Download";

        /// <summary>
        /// Not the same string as SYNC_DEVICE, which is the bare word winmodern. This one carries
        /// the __v suffix, so neither can stand in for the other in a comparison.
        /// </summary>
        public const string PLATFORM_CRM_WINDOWS = "winmodern__v";
        public const string LINKTRACKER_DEVICE_CRM_WINDOWS = "CRM_Windows";
        /// <summary>
        /// The link tracker device and source values are mixed-case words with no suffix, unlike
        /// the lower-case __v picklist values that fill most of this class.
        /// </summary>
        public const string LINKTRACKER_SOURCE_VAULTCRM = "VaultCRM";
        /// <summary>
        /// Lower-case text that contains a space, so anything compared against it must have exactly
        /// this spelling.
        /// </summary>
        public const string JOIN_DETAILS_NOT_FOUND = "not found";

        // sync statuses
        public const string STATUS_COMPLETE = "COMPLETE";
        /// <summary>
        /// The sync statuses are upper-case words without a suffix. They are distinct from the
        /// lower-case __v record statuses further down: STATUS_COMPLETE is "COMPLETE", while
        /// STATUS_COMPLETED is "completed__v", and the two must not be swapped.
        /// </summary>
        public const string STATUS_INCOMPLETE = "INCOMPLETE";
        /// <summary>
        /// The failure status is the four letters "FAIL", not "FAILURE". A check written against
        /// the longer word never matches it.
        /// </summary>
        public const string STATUS_FAILURE = "FAIL";

        /// <summary>
        /// The bare device word. PLATFORM_CRM_WINDOWS is winmodern__v, so picking the wrong one of
        /// the pair gives a value that never matches.
        /// </summary>
        public const string SYNC_DEVICE = "winmodern";

        // VaultData Values
        public const string SOBJNAME = "SObjName";
        /// <summary>
        /// Object API names in this block mostly end in __v. A few end in __sys, and a few are bare
        /// or mixed-case names such as "RecordType", "Task", "Folder" and "NoteAndAttachment".
        /// Comparisons are exact, so the suffix and the case are part of each name.
        /// </summary>
        public const string OBJ_ORDER = "order__v";
        /// <summary>
        /// product__v is also the text of FLD_PRODUCT, FLD_MI_PRODUCT, CONSENT_LEVEL_PRODUCT and
        /// several *_OBJTYPE_PRODUCT constants. Those are separate literals that happen to be
        /// equal, so searching for this constant's uses does not find every place the string
        /// appears.
        /// </summary>
        public const string OBJ_PRODUCT = "product__v";
        public const string OBJ_ORDER_CAMPAIGN = "order_campaign__v";
        public const string OBJ_PREFERENCES = "preferences__v";
        public const string OBJ_ORDER_LINE = "order_line__v";
        /// <summary>
        /// CALLOBJECTIVE_OBJTYPE_INVENTORY_MONITORING and FLD_INVENTORY_LINE_INVENTORY are defined
        /// from this constant and follow any change to it. PRODUCT_TYPE_IM repeats the same text as
        /// its own literal and would not follow.
        /// </summary>
        public const string OBJ_INVENTORY_MONITOR = "inventory_monitoring__v";
        public const string OBJ_INVENTORY_MONITOR_LINE = "inventory_monitoring_line__v";
        public const string OBJ_CYCLE_PLAN = "cycle_plan__v";
        public const string OBJ_PRICING_RULE = "pricing_rule__v";
        public const string OBJ_SUB_PRICING_RULE = "pricing_subrule__v";
        /// <summary>
        /// The call object is "call2__v", while OBJTYPE_CALL further down is "call__v". The first
        /// names the object and the second is an object-type value, so using one where the other is
        /// expected makes lookups miss. CALL2_OBJECT is an alias of this constant.
        /// </summary>
        public const string OBJ_CALL = "call2__v";
        /// <summary>
        /// "account__v" is also the text of OBJTYPE_ACCOUNT, ACCOUNT_TYPE_ACCOUNT, FLD_ACCOUNT,
        /// FIELD_ACCOUNT and several other account fields. One string therefore serves as object
        /// name, object type and lookup field name, and only the context tells which meaning
        /// applies. ACCOUNT_OBJECT is an alias of this constant.
        /// </summary>
        public const string OBJ_ACCOUNT = "account__v";
        /// <summary>
        /// OBJ_ACCT_LIST further down is a second literal with the same text, not an alias of this
        /// constant.
        /// </summary>
        public const string OBJ_ACCOUNT_LIST = "account_list__v";
        public const string OBJ_ACCOUNT_LIST_ITEM = "account_list_item__v";
        public const string OBJ_APPLICATION_PROFILE = "application_profile__v";
        public const string OBJ_PRODUCT_GROUP = "product_group__v";
        public const string OBJ_CYCLE_PLAN_TARGET = "cycle_plan_target__v";
        public const string OBJ_CYCLE_PLAN_DETAIL =  "cycle_plan_detail__v";
        public const string OBJ_CAMPAIGN = "campaign__v";
        public const string OBJ_CAMPAIGN_TARGET = "campaign_target__v";
        public const string OBJ_ADDRESS = "address__v";
        public const string OBJ_MEDICAL_INQUIRY = "medical_inquiry__v";
        public const string OBJ_MEDICAL_EVENT = "medical_event__v";
        /// <summary>
        /// The name says interaction, but the value is "medx__v". The medx_* constants that follow
        /// share its medx prefix.
        /// </summary>
        public const string OBJ_MEDICAL_INTERACTION = "medx__v";
        public const string OBJ_MEDX_ATTENDEE = "medx_attendee__v";
        public const string OBJ_MEDX_COMPONENT = "medx_component__v";
        public const string OBJ_MEDX_DISCUSSION_ATTENDEE = "medx_discussion_attendee__v";
        public const string OBJ_MEDX_DISCUSSION = "medx_discussion__v";
        public const string OBJ_MEDX_KEY_MESSAGE = "mex_key_message__v";
        public const string OBJ_MEDX_MEETING_MATERIAL = "medx_meeting_material__v";
        /// <summary>
        /// RL_EVENT_ATTENDEE is the same stem with the __vr suffix, the kind of name that
        /// EndsWithRelationshipSuffix recognises.
        /// </summary>
        public const string OBJ_EVENT_ATTENDEE = "event_attendee__v";
        public const string OBJ_CALL_CLICKSTREAM = "call_clickstream__v";
        /// <summary>
        /// clm_presentation__v is also the text of FLD_CALL_KEY_CLM_PRESENTATION and
        /// FLD_CONTENT_PREFERENCE_CLM_PRESENTATION, where it is used as a field name.
        /// </summary>
        public const string OBJ_CLM_PRESENTATION = "clm_presentation__v";
        public const string OBJ_CLM_PRESENTATION_SLIDE = "clm_presentation_slide__v";
        /// <summary>
        /// The object whose name TERRITORY_FIELD_OBJECT aliases near the end. REL_TSF is the same
        /// stem as a __vr relationship name.
        /// </summary>
        public const string OBJ_TSF = "tsf__v";
        public const string OBJ_KEY_MESSAGE = "key_message__v";
        public const string OBJ_KEY_STAKEHOLDER = "key_stakeholder__v";
        public const string OBJ_AGENT_RULE = "agent_rule__v";
        public const string OBJ_BENEFIT_DESIGN_LINE = "benefit_design_line__v";
        /// <summary>
        /// Same text as OBJ_ACCOUNT_LIST above, but declared as its own literal. Both compare equal
        /// to the same names today, and a change to one does not carry over to the other.
        /// </summary>
        public const string OBJ_ACCT_LIST = "account_list__v";
        /// <summary>
        /// call2_detail__v, call2_sample__v and call2_discussion__v below, and OBJ_CALL2_EXPENSE
        /// further on, are all members of ObjectsExcludedFromFroalaRichTextEditor.
        /// </summary>
        public const string OBJ_CALL2_DETAIL = "call2_detail__v";
        public const string OBJ_SAMPLE_LIMIT = "sample_limit__v";
        public const string OBJ_CONSENT_TEMPLATE = "consent_template__v";
        public const string OBJ_CALL_CYCLE_ENTRY = "call_cycle_entry__v";
        public const string OBJ_AFFILIATION = "affiliation__v";
        /// <summary>
        /// FLD_CHILD_ACCOUNT and DCR_OBJTYPE_CHILD_ACCOUNT are defined from this constant, so one
        /// edit changes the object name, the field name and the data change request object type
        /// together.
        /// </summary>
        public const string OBJ_CHILD_ACCOUNT = "child_account__v";
        /// <summary>
        /// Spelled childaccount with no underscore in the middle, unlike child_account__v on the
        /// line above. REL_CHILD_ACCOUNT_TSF is child_account_tsfs__vr, so each spelling has to be
        /// copied exactly.
        /// </summary>
        public const string OBJ_CHILD_ACCOUNT_TSF = "childaccount_tsf__v";
        public const string OBJ_CALL2_SAMPLE = "call2_sample__v";
        public const string OBJ_CALL2_DISCUSSION = "call2_discussion__v";
        /// <summary>
        /// A bare, mixed-case name with no suffix. The object_type__v constants (OBJ_OBJECT_TYPE,
        /// SYS_FLD_RECORDTYPE, FLD_OBJECT_TYPE) are a different string.
        /// </summary>
        public const string OBJ_RECORDTYPE = "RecordType";
        /// <summary>
        /// SYS_FLD_RECORDTYPE, FLD_OBJECT_TYPE and FLD_MCAL_RECORDTYPE hold the same text as
        /// separate literals, and REL_OBJECT_TYPE is its __vr form.
        /// </summary>
        public const string OBJ_OBJECT_TYPE = "object_type__v";
        public const string OBJ_PRODUCT_METRICS = "product_metrics__v";
        public const string OBJ_ACCOUNT_PLAN = "account_plan__v";
        public const string OBJ_MEDICAL_INSIGHT = "medical_insight__v";
        public const string OBJ_COMMERCIAL_INSIGHT = "commercial_insight__v";
        /// <summary>
        /// "person__sys" differs from ACCOUNT_TYPE_PERSON and ATTENDEE_TYPE_PERSON, which are
        /// "person__v". PERSON_OBJECT near the end aliases this constant.
        /// </summary>
        public const string OBJ_PERSON = "person__sys";
        public const string OBJ_USER = "user__sys";
        /// <summary>
        /// An alias, so TBL_USER and OBJ_USER are always the same string. ACCOUNT_TYPE_USER and
        /// FLD_DOC_ROLE_USER also hold "user__sys", but as independent literals. ATTENDEE_TYPE_USER
        /// is "user__v", which is different.
        /// </summary>
        public const string TBL_USER = OBJ_USER;
        /// <summary>
        /// A key of AdditionalSelectFieldsByObjectName, mapped there to the single extra field
        /// label__v.
        /// </summary>
        public const string OBJ_GROUP = "group__sys";

        //scheduling
        public const string OBJ_TIME_OFF_TERRITORY = "time_off_territory__v";
        public const string OBJ_EXTERNAL_CALENDAR_EVENT = "external_calendar_event__v";
        public const string OBJ_EXTERNAL_CALENDAR = "external_calendar__v";
        public const string OBJ_MICROSOFT_OUTLOOK = "microsoft_outlook__v";

        /// <summary>
        /// A member of ObjectsWithTransactionsLookingUpToCallChildren.
        /// </summary>
        public const string OBJ_SENT_EMAIL = "sent_email__v";
        public const string OBJ_METRIC_CONFIGURATION = "metric_configuration__v";
        /// <summary>
        /// A member of both NO_MOBILE_ID_OBJECTS and ATTACHMENT_LIKE_OBJECTS. FLD_ATTACHMENT and
        /// ATTACHMENT_OBJECT near the end are aliases of it.
        /// </summary>
        public const string OBJ_ATTACHMENT = "attachment__sys";
        public const string OBJ_CALL2_EXPENSE = "call2_expense__v";
        /// <summary>
        /// expense__v is the object that OBJ_EXPENSE right below aliases. OBJ_CALL2_EXPENSE is the
        /// separate call2_expense__v object, and both names are listed in
        /// ObjectsExcludedFromFroalaRichTextEditor.
        /// </summary>
        public const string OBJ_CALL_MULTI_EXPENSE = "expense__v";
        /// <summary>
        /// An alias, so it always equals OBJ_CALL_MULTI_EXPENSE, and editing that constant moves
        /// both.
        /// </summary>
        public const string OBJ_EXPENSE = OBJ_CALL_MULTI_EXPENSE;
        /// <summary>
        /// A bare, capitalised name. FLD_WhoId, FLD_WhatId, FLD_TASK_PRIORITY and FLD_TASK_STATUS
        /// are capitalised in the same way, with no suffix.
        /// </summary>
        public const string OBJ_TASK = "Task";
        /// <summary>
        /// REL_CALL_FOLLOWUP_TASKS is the plural __vr form of this stem.
        /// </summary>
        public const string OBJ_CALL_FOLLOWUP_TASK = "call_followup_task__v";
        /// <summary>
        /// A member of ObjectsExcludedFromFroalaRichTextEditor. OBJ_Call_Followup_Template further
        /// down repeats the same text.
        /// </summary>
        public const string OBJ_CALL_FOLLOWUP_TEMPLATE = "call_followup_template__v";
        /// <summary>
        /// contract__v is also the text of PICKLIST_Contract, CALLOBJECTIVE_OBJTYPE_CONTRACT and
        /// FLD_CONTRACT, each as its own literal.
        /// </summary>
        public const string OBJ_CONTRACT = "contract__v";
        public const string OBJ_CONTRACT_PARTNER = "contract_partner__v";
        public const string OBJ_CONTRACT_LINE = "contract_line__v";
        /// <summary>
        /// USER_DETAIL_OBJECT near the end aliases this constant.
        /// </summary>
        public const string OBJ_USER_DETAIL = "user_detail__v";
        public const string OBJ_SALES_TRANSACTION = "sales_transaction__v";
        public const string OBJ_ALERT = "alert__v";
        public const string OBJ_ALERT_USER_ACTION = "alert_user_action__v";

        /// <summary>
        /// Uses a _vod ending instead of a __v suffix, so tests that look for __v names do not
        /// match it.
        /// </summary>
        public const string OBJ_ACCOUNTDELTA = "AccountDelta_vod";

        public const string OBJ_COACHING_REPORT = "coaching_report__v";
        /// <summary>
        /// The same text appears as TABLE_CALL_OBJECTIVE, SUGGESTION_OBJTYPE_CALL_OBJECTIVE and
        /// ACTIVITY_EXECUTION_TYPE_CALL_OBJECTIVE. The object is a member of
        /// ObjectsExcludedFromFroalaRichTextEditor.
        /// </summary>
        public const string OBJ_CALL_OBJECTIVE = "call_objective__v";
        public const string OBJ_ATL = "account_territory_loader__v";
        public const string OBJ_DIRECTORY = "directory__v";
        /// <summary>
        /// Listed first in ObjectsWithTransactionsLookingUpToCall.
        /// </summary>
        public const string OBJ_CALL2_SAMPLE_CANCEL = "call2_sample_cancel__v";
        /// <summary>
        /// data_change_request__v is also the value of TRANSACTION_TYPE_DATA_CHANGE_REQUEST, where
        /// the object name doubles as a transaction type label.
        /// </summary>
        public const string OBJ_DATA_CHANGE_REQUEST = "data_change_request__v"; 
        public const string OBJ_DATA_CHANGE_REQUEST_LINE = "data_change_request_line__v";
        /// <summary>
        /// FLD_SAMPLEINVITEM_LIST_NAME is this stem with the __vr suffix.
        /// </summary>
        public const string OBJ_SAMPLE_INVENTORY = "sample_inventory__v";
        public const string OBJ_SAMPLE_INVENTORY_ITEM = "sample_inventory_item__v";
        /// <summary>
        /// Same text as OBJ_CALL_FOLLOWUP_TEMPLATE, but an independent literal rather than an
        /// alias. The two stay equal only as long as both are edited together.
        /// </summary>
        public const string OBJ_Call_Followup_Template = "call_followup_template__v";
        public const string OBJ_KEYWORD = "keyword__v";
        public const string OBJ_WEBSITE = "website__v"; 
        public const string OBJ_APPROVED_DOCUMENT = "approved_document__v";
        /// <summary>
        /// A bare, capitalised name with no suffix, matched with exactly this case.
        /// </summary>
        public const string OBJ_FOLDER = "Folder";
        public const string OBJ_Sample_State_Credential = "samples_state_credential_settings__v";
        public const string OBJ_Sample_State = "samples_state_settings__v";
        /// <summary>
        /// A bare, mixed-case name with no suffix.
        /// </summary>
        public const string OBJ_NOTEATTACHMENT = "NoteAndAttachment";
        public const string OBJ_SURVEY = "survey__v";
        /// <summary>
        /// A member of ObjectsWithTransactionsLookingUpToCall and
        /// ObjectsExcludedFromFroalaRichTextEditor. FLD_SURVEY_TARGET repeats the text as a field
        /// name.
        /// </summary>
        public const string OBJ_SURVEY_TARGET = "survey_target__v";
        public const string OBJ_SURVEY_QUESTION = "survey_question__v";
        public const string OBJ_QUESTION = "question__v";
        /// <summary>
        /// QUESTION_RESPONSE_OBJECT near the end aliases this constant. REL_QUESTION_RESPONSES is
        /// its plural __vr form.
        /// </summary>
        public const string OBJ_QUESTION_RESPONSE = "question_response__v";
        /// <summary>
        /// MCHANNEL_CONSENT_OBJECT aliases this constant. RECEIPT_ENTITY_TYPE_MULTICHANNEL_CONSENT
        /// holds the same text as its own literal. The object is a member of
        /// ObjectsWithTransactionsLookingUpToCallChildren.
        /// </summary>
        public const string OBJ_MULTICHANNEL_CONSENT = "multichannel_consent__v";
        public const string OBJ_CONSENT_TYPE = "consent_type__v";

        //ERM
        public const string OBJ_NETWORK_MAPPING = "network_mapping__v";
        public const string OBJ_NETWORK_OBJECT_MAPPING = "network_object_mapping__v";
        public const string OBJ_NETWORK_FIELD_MAPPING = "network_field_mapping__v";

        public const string OBJ_NETWORK_REFERENCE_MAPPING = "network_reference_mapping__v";
        /// <summary>
        /// A member of ObjectsExcludedFromFroalaRichTextEditor.
        /// </summary>
        public const string OBJ_DCR_Field_Type = "dcr_field_type__v";
        /// <summary>
        /// Its object-type value is ACCT_AUTHORIZATION_OBJTYPE_COLLABORATIVERELATIONSHIP, and its
        /// field names are the FLD_ACCTAUTH_* constants further down.
        /// </summary>
        public const string OBJ_ACCOUNT_AUTHORIZATION = "account_authorization__v";


        /// <summary>
        /// Its object-type values are the RULE_OBJ_HEADER_OBJTYPE_* constants, and those of
        /// rule_definition__v below are the RULE_DEF_OBJTYPE_* constants.
        /// </summary>
        public const string OBJ_RULE_OBJECT_HEADER = "rule_object_header__v";
        public const string OBJ_RULE_DEFINITION = "rule_definition__v";
        public const string OBJ_RULE_MESSAGE_TRANSLATION = "rule_message_translation__v";
        /// <summary>
        /// ACCOUNT_OVERVIEW_LAYOUT_STATUS_ACTIVE holds active__v, a value of this object's status.
        /// </summary>
        public const string OBJ_ACCOUNT_OVERVIEW_LAYOUT = "account_overview_layout__v";
        public const string OBJ_EMAIL_ACTIVITY = "email_activity__v";
        /// <summary>
        /// Its object types are the ACCOUNT_PARTNER_OBJTYPE_* constants.
        /// </summary>
        public const string OBJ_ACCOUNT_PARTNER = "account_partner__v";
        /// <summary>
        /// This object and its line object below are both members of
        /// ObjectsWithTransactionsLookingUpToCall. FLD_MCAL_MULTICHANNEL_ACTIVITY and
        /// FLD_SENT_MESSAGE_MULTICHANNEL_ACTIVITY repeat the text as field names.
        /// </summary>
        public const string OBJ_MULTICHANNEL_ACTIVITY = "multichannel_activity__v";
        public const string OBJ_MULTICHANNEL_ACTIVITY_LINE = "multichannel_activity_line__v";
        public const string OBJ_SITE = "site__v";
        public const string OBJ_MULTICHANNEL_CONTENT = "multichannel_content__v";
        public const string OBJ_MULTICHANNEL_CONTENT_ASSET = "multichannel_content_asset__v";
        public const string OBJ_CONTENT_DEPLOYMENT = "content_deployment__v";
        /// <summary>
        /// Ends in __sys like the other system objects, not __v.
        /// </summary>
        public const string OBJ_USER_ROLE = "user_role__sys";
        // ESIG
        public const string OBJ_SIGNATURE_PAGE = "signature_page__v";

        // Engage
        public const string OBJ_SUGGESTION = "suggestion__v";
        /// <summary>
        /// "email__v" is also the text of MIFR_OBJTYPE_EMAIL, SUGGESTION_OBJTYPE_EMAIL,
        /// CALLCHANNEL_Email, CASE_CONVERSATION_TYPE_EMAIL, ACTIVITY_EXECUTION_TYPE_EMAIL and
        /// FLD_MIFR_EMAIL. Each is a separate literal.
        /// </summary>
        public const string OBJ_EMAIL = "email__v";
        public const string OBJ_SUGGESTION_TAG = "suggestion_tag__v";
        /// <summary>
        /// A member of ObjectsWithTransactionsLookingUpToCall. Its object types are the
        /// SUGGESTION_FEEDBACK_OBJTYPE_* constants.
        /// </summary>
        public const string OBJ_SUGGESTION_FEEDBACK = "suggestion_feedback__v";
        public const string OBJ_STAKEHOLDER_PREFERENCE = "stakeholder_preference__v";
        /// <summary>
        /// A different object from OBJ_CYCLE_PLAN; the mc_ prefix is part of the name.
        /// </summary>
        public const string OBJ_MC_CYCLE_PLAN = "mc_cycle_plan__v";

        // Bookmark
        public const string OBJ_BOOKMARK = "bookmark__v";
        /// <summary>
        /// These two are object-type values kept beside the bookmark object, not object names.
        /// </summary>
        public const string AE_BOOKMARK_OBJTYPE_TEMPLATE_FAVORITES = "approved_email_template_favorites__v";
        public const string AE_BOOKMARK_OBJTYPE_FRAGMENT_FAVORITES = "approved_email_fragment_favorites__v";

        // MCCP
        public const string OBJ_MCCP_TARGETLIST = "MCCP_TargetList_vod__C";
        /// <summary>
        /// Its object type is MC_CYCLE_CHANNEL_OBJTYPE_CHANNEL_PRODUCT. REL_MCCP_CHANNEL is
        /// cycle_channel__vr, which drops the mc_ prefix.
        /// </summary>
        public const string OBJ_MC_CYCLE_CHANNEL = "mc_cycle_channel__v";
        public const string OBJ_MC_CYCLE_PLAN_CHANNEL = "mc_cycle_plan_channel__v";
        public const string OBJ_MC_CYCLE_PLAN_PRODUCT = "mc_cycle_plan_product__v";
        public const string OBJ_MC_CYCLE_PLAN_SUMMARY = "mc_cycle_plan_summary__v";
        /// <summary>
        /// Differs from OBJ_CYCLE_PLAN_TARGET only by the mc_ prefix, so the two are easy to
        /// confuse.
        /// </summary>
        public const string OBJ_MC_CYCLE_PLAN_TARGET = "mc_cycle_plan_target__v";
        public const string OBJ_MC_CYCLE_PRODUCT = "mc_cycle_product__v";
        public const string OBJ_MC_CYCLE = "mc_cycle__v";

        //iPPM
        public const string OBJ_EM_COUNTRY = "country__v";
        public const string OBJ_PRODUCT_INFORMATION = "product_information__v";
        public const string OBJ_CLINICAL_TRIAL = "clinical_trial__v";
        public const string OBJ_COMPANY_COLLABORATION = "company_collaboration__v";
        public const string OBJ_FOCUS_AREA = "focus_area__v";
        public const string OBJ_POSITION = "position__v";
        /// <summary>
        /// Same text as ACCT_OBJTYPE_PUBLICATION, which is used as an account object type rather
        /// than an object name.
        /// </summary>
        public const string OBJ_PUBLICATION = "publication__v";
        public const string OBJ_STAKEHOLDER_CLINICAL_TRIAL = "stakeholder_clinical_trial__v";
        public const string OBJ_STAKEHOLDER_PUBLICATION = "stakeholder_publication__v";

        //Omnichannel
        public const string OBJ_CASE_V = "case__v";
        /// <summary>
        /// Its type value CASE_TIMELINE_TYPE_STATE_CHANGE is defined further down. The case object
        /// itself is "case__v", while OBJ_CASE near the end is the capitalised "Case".
        /// </summary>
        public const string OBJ_CASE_TIMELINE = "case_timeline__v";
        public const string OBJ_CASE_COMMENT = "case_comment__v";
        /// <summary>
        /// Its type values are the CASE_CONVERSATION_TYPE_* constants, and
        /// CASE_CONVERSATION_DIRECTION_OUTBOUND is one of its direction values.
        /// </summary>
        public const string OBJ_CASE_CONVERSATION = "case_conversation__v";
        public const string OBJ_OUTBOUND_TARGET_ACTIVITY = "outbound_target_activity__v";
        public const string OBJ_OUTBOUND_TARGET = "outbound_target__v";
        public const string OBJ_OUTBOUND_TARGET_LIST = "outbound_target_list__v";
        public const string OBJ_STAKEHOLDER_LAYOUT = "stakeholder_layout__v";

        public const string OBJ_INDEX = "index__v";



        /// <summary>
        /// Same text as FLD_Incurred_Expense, which uses it as a field name.
        /// </summary>
        public const string OBJ_INCURRED_EXPENSE = "incurred_expense__v";
        public const string OBJ_PAYEE = "payee__v";

        //data visualization
        public const string OBJ_HTML_REPORT = "html_report__v";

        //MultiChannel
        public const string OBJ_MULTICHANNEL_ROUTING = "multichannel_route__v";

        //Medical Discussion
        public const string OBJ_MEDICAL_DISCUSSION = "medical_discussion__v";

        //assortment
        public const string OBJ_ASSORTMENT = "assortment__v";
        /// <summary>
        /// The assortment line object types are the ASSORT_LINE_OBJTYPE_* constants.
        /// </summary>
        public const string OBJ_ASSORTMENT_LINE = "assortment_line__v";
        public const string OBJ_ASSORTMENT_LINK = "assortment_link__v";

        //Medical Inquiry Fulfillment
        public const string OBJ_MEDICAL_INQUIRY_FULFILLMENT = "medical_inquiry_fulfillment__v";
        /// <summary>
        /// A member of ObjectsWithTransactionsLookingUpToCall and
        /// ObjectsExcludedFromFroalaRichTextEditor.
        /// </summary>
        public const string OBJ_MEDICAL_INQUIRY_FULFILLMENT_RESPONSE = "medical_inquiry_fulfillment_response__v";
        /// <summary>
        /// Same text as OBJ_MEDICAL_INQUIRY_FULFILLMENT_RESPONSE on the line above, written again
        /// as its own literal rather than as an alias.
        /// </summary>
        public const string OBJ_MI_FULFILLMENT_RESPONSE = "medical_inquiry_fulfillment_response__v";

        //RemoteMeetingSchedule
        public const string OBJ_REMOTE_MEETING = "remote_meeting__v";
        /// <summary>
        /// The call's Teams meeting reference (call2__v.ms_teams_remote_meeting__v), opened without a lookup like OBJ_REMOTE_MEETING.
        /// </summary>
        public const string OBJ_MS_TEAMS_REMOTE_MEETING = "ms_teams_remote_meeting__v";

        //mcmetadata
        public const string OBJ_METADATA_DEFINITION = "metadata_definition__v";
        public const string OBJ_CONSENT_HEADER = "consent_header__v";
        public const string OBJ_CONSENT_LINE = "consent_line__v";
        public const string OBJ_CONTENT_TYPE = "content_type__v";
        /// <summary>
        /// A mixed-case name with no suffix. Its field names are the
        /// FLD_AccountSalesSummaryInsights_* constants near the end.
        /// </summary>
        public const string OBJ_ACCOUNT_SALES_SUMMARY_INSIGHTS = "Account_Sales_Summary_Insights";

        // Analytics
        public const string OBJ_ANALYTICS_FILES = "analytics_files__v";
        /// <summary>
        /// Its field names are the FLD_DATAMAPTEMPLATE_* constants. The analytics files object
        /// above uses FLD_ANALYTICSFILES_*, and OBJ_ANALYTIC_FILES near the end aliases it.
        /// </summary>
        public const string OBJ_DATA_MAP_TEMPLATE = "data_map_template__v";
        public const string OBJ_ANALYTICS_MARKETS = "analytics_markets__v";
        public const string OBJ_ANALYTICS_PRODUCT_GROUP = "analytics_product_group__v";

        public const string OBJ_PLAN_TACTIC = "plan_tactic__v";
        /// <summary>
        /// These three names end in _vtl or _Table and carry no __v suffix.
        /// </summary>
        public const string OBJ_FTS_VTABLE = "Account_Address_vtl";
        public const string OBJ_FTS_VTABLE_LOOKUP = "Account_Address_Lookup_vtl";
        public const string OBJ_FTS_TABLE_COUNTRY_NAME_LOOKUP = "Country_Name_Ref_Table";

        /// <summary>
        /// Listed first in ObjectsExcludedFromFroalaRichTextEditor. REL_ACTION_ITEMS is its plural
        /// __vr form.
        /// </summary>
        public const string OBJ_ACTION_ITEM = "action_item__v";

        // DAC
        public const string OBJ_DYNAMIC_ATTRIBUTE_CONFIGURATION = "dynamic_attribute_configuration__v";
        /// <summary>
        /// DYNAMIC_ATTRIBUTE_OBJTYPE_DYNAMIC_ATTRIBUTE holds the same text as its own literal, and
        /// DYNAMIC_ATTRIBUTES_OBJECT aliases this constant.
        /// </summary>
        public const string OBJ_DYNAMIC_ATTRIBUTE = "dynamic_attribute__v";

        public const string OBJ_SWOT = "swot__v";
        public const string OBJ_GOAL = "goal__v";
        public const string OBJ_MYINSIGHTS_DATA = "myinsights_data__v";
        public const string OBJ_PRODUCT_VIEW = "product_view__v";

        // Sample Order Transaction
        public const string OBJ_SAMPLE_ORDER_TRANSACTION = "sample_order_transaction__v";
        public const string OBJ_SAMPLE_ORDER_TRANSACTION_AUDIT = "sample_order_transaction_audit__v";

        /// <summary>
        /// REMOTE_SIGNATURE_TRANSACTION_TYPE_CALL_SIGN_ASYNC and the signature request uuid field
        /// on calls are kept elsewhere in this class.
        /// </summary>
        public const string OBJ_SIGNATURE_REQUEST = "signature_request__v";

        /// <summary>
        /// A member of ObjectsWithTransactionsLookingUpToCall. Its record types and picklist values
        /// are the *_SENT_MESSAGE_* constants near the end.
        /// </summary>
        public const string OBJ_SENT_MESSAGE = "sent_message__v";

        public const string OBJ_LANGUAGE = "language__sys";
        /// <summary>
        /// Same text as CALLCHANNEL_Message, which is a channel value rather than an object name.
        /// </summary>
        public const string OBJ_MESSAGE = "message__v";

        /// <summary>
        /// A key of AdditionalSelectFieldsByObjectName, mapped to country_name__v. Its alpha-2 code
        /// field is FLD_VCOUNTRY_ALPHA_2_CODE.
        /// </summary>
        public const string OBJ_VCOUNTRY = "vcountry__v";
        public const string OBJ_ATTACHMENT_FIELD = "attachment_field__sys";
        public const string OBJ_CURRENCY = "currency__sys";

        /// <summary>
        /// A member of ObjectsWithTransactionsLookingUpToCall. OBJ_CALL_DOCUMENTED_INTEREST is the
        /// separate call2_documented_interest__v object.
        /// </summary>
        public const string OBJ_DOCUMENTED_INTEREST = "documented_interest__v";
        /// <summary>
        /// Same text as FLD_DI_SCIENTIFIC_INTEREST, the documented-interest field that refers to
        /// this object.
        /// </summary>
        public const string OBJ_SCIENTIFIC_INTEREST = "scientific_interest__v";
        public const string OBJ_CONTENT_PREFERENCE = "content_preference__v";

        /// <summary>
        /// Same text as OBJ_EM_COUNTRY, also written as its own literal, and equal to
        /// FLD_ADDR_COUNTRY and FLD_MIFR_COUNTRY as field names.
        /// </summary>
        public const string OBJ_COUNTRY = "country__v";
        /// <summary>
        /// A system-suffixed field (__sys) on the country object, beside the __v country_cda field.
        /// </summary>
        public const string COUNTRY_FLD_COUNTRY_CODE = "code__sys";
        public const string COUNTRY_FLD_COUNTRY_CDA = "country_cda__v";

        /// <summary>
        /// Despite the shared ACT_ prefix, these two are field-style names and not entries in the
        /// ACTIVITIES list of actions further down.
        /// </summary>
        public const string ACT_FLD_COUNTRY_CODE = "country_code__v";
        public const string ACT_FLD_PRIMARY_COUNTRY = "primary_country__v";

        public const string OBJ_MESSAGE_TEMPLATE = "message_template__v";
        public const string OBJ_MESSAGE_TEMPLATE_CONTENT = "message_template_content__v";
        public const string OBJ_CHANNEL_METRICS = "channel_metrics__v";

        public const string OBJ_PROFILING_ATTRIBUTE = "profiling_attribute__v";
        public const string OBJ_PROFILING_SHEET = "profiling_sheet__v";
        public const string OBJ_PROFILING_TEMPLATE = "profiling_template__v";

        /// <summary>
        /// A plain lower-case name with no suffix.
        /// </summary>
        public const string OBJ_ATTACHMENT_VAULT_ID_LOOKUP = "attachment_vault_id_lookup";

        // Documents

        public const string OBJ_DOCUMENTS = "documents";
        /// <summary>
        /// A plain lower-case word with no suffix, like "documents" above it.
        /// </summary>
        public const string OBJ_RELATIONSHIPS = "relationships";
        /// <summary>
        /// A member of NO_MOBILE_ID_OBJECTS and ATTACHMENT_LIKE_OBJECTS, together with
        /// attachment__sys.
        /// </summary>
        public const string OBJ_BINDER_NODE = "binder_node__sys";
        /// <summary>
        /// Its fields are FLD_DOC_ROLE_NAME, FLD_DOC_ROLE_DOCUMENT_ID and FLD_DOC_ROLE_USER, and
        /// its role values are VAL_DOC_ROLE_NAME_OWNER and VAL_DOC_ROLE_NAME_VIEWER.
        /// </summary>
        public const string OBJ_DOC_ROLE = "doc_role__sys";

        // Document Transaction
        public const string DOC_TRANSACTION_TYPE_BINDER = "binder";
        public const string DOC_TRANSACTION_TYPE_SLIDE = "document";
        /// <summary>
        /// The transaction type values mix cases: "binder" and "document" are lower case,
        /// "Composite" is capitalised and the expire value is PascalCase. Each must be matched as
        /// written.
        /// </summary>
        public const string DOC_TRANSACTION_TYPE_COMPOSITE = "Composite";
        public const string DOC_TRANSACTION_TYPE_EXPIRE = "DocumentBinderExpire";


        // Engage Content
        public const string OBJ_CHILD_EVENT_RULE_CONFIG = "child_event_rule_config__v";

        // Event Budget Management
        public const string OBJ_EM_ATTENDEE = "em_attendee__v";
        public const string OBJ_EM_BUDGET = "em_budget__v";
        public const string OBJ_EM_BUSINESS_RULE = "em_business_rule__v";
        public const string OBJ_EM_BUSINESS_RULE_CONFIGURATION = "em_business_rule_configuration__v";
        public const string OBJ_EM_CATALOG = "em_catalog__v";
        /// <summary>
        /// Most em_* objects in this block are listed in ObjectsExcludedFromFroalaRichTextEditor;
        /// the speaker, speaker cap, nomination, qualification, topic material, vendor, venue and
        /// expense estimate objects are not. FLD_ME_EVENT aliases this constant.
        /// </summary>
        public const string OBJ_EM_EVENT = "em_event__v";
        public const string OBJ_EM_EVENT_ACTION = "em_event_action__v";
        /// <summary>
        /// A key of AdditionalSelectFieldsByObjectName, mapped to budget_name__v. The catalog,
        /// attendee, speaker, material and expense estimate objects are keys there too.
        /// </summary>
        public const string OBJ_EM_EVENT_BUDGET = "em_event_budget__v";
        public const string OBJ_EM_EVENT_CONFIGURATION = "em_event_configuration__v";
        public const string OBJ_EM_EVENT_CONFIGURATION_COUNTRY = "em_event_configuration_country__v";
        public const string OBJ_EM_EVENT_HISTORY = "em_event_history__v";
        public const string OBJ_EM_EVENT_LAYOUT = "em_event_layout__v";
        public const string OBJ_EM_EVENT_MATERIAL = "em_event_material__v";
        public const string OBJ_EM_EVENT_NOTE = "em_event_note__v";
        public const string OBJ_EM_EVENT_OVERRIDE = "em_event_override__v";
        public const string OBJ_EM_EVENT_PRODUCT = "em_event_product__v";
        public const string OBJ_EM_EVENT_RULE = "em_event_rule__v";
        public const string OBJ_EM_EVENT_SESSION = "em_event_session__v";
        public const string OBJ_EM_EVENT_SESSION_ATTENDEE = "em_event_session_attendee__v";
        public const string OBJ_EM_EVENT_SPEAKER = "em_event_speaker__v";
        public const string OBJ_EM_EVENT_TASK = "em_event_task__v";
        public const string OBJ_EM_EVENT_TEAM_MEMBER = "em_event_team_member__v";
        public const string OBJ_EM_EXPENSE_ESTIMATE = "em_expense_estimate__v";
        public const string OBJ_EM_SPEAKER = "em_speaker__v";
        public const string OBJ_EM_SPEAKER_CAP = "em_speaker_cap__v";
        public const string OBJ_EM_SPEAKER_NOMINATION = "em_speaker_nomination__v";
        public const string OBJ_EM_SPEAKER_QUALIFICATION = "em_speaker_qualification__v";
        public const string OBJ_EM_STAGE_CONFIGURATION = "em_stage_configuration__v";
        public const string OBJ_EM_TOPIC_MATERIAL = "em_topic_material__v";
        public const string OBJ_EM_VENDOR = "em_vendor__v";
        public const string OBJ_EM_VENUE = "em_venue__v";
        public const string OBJ_EVENTS_MANAGEMENT_SETTINGS = "events_management_settings__v";
        public const string OBJ_EXPENSE_ATTRIBUTION = "expense_attribution__v";
        public const string OBJ_EXPENSE_HEADER = "expense_header__v";
        public const string OBJ_EXPENSE_LINE = "expense_line__v";
        /// <summary>
        /// expense_type__v is also the text of FLD_EXPENSE_TYPE, the field that refers to this
        /// object.
        /// </summary>
        public const string OBJ_EXPENSE_TYPE = "expense_type__v";

        // Trigger Names
        public const string TRIG_ADDRESS_DELETE = "Address_Delete_Trigger";
        /// <summary>
        /// Trigger names are mixed-case words joined by underscores, one for each pair of object
        /// (address, account, TSF) and operation (delete, insert, update).
        /// </summary>
        public const string TRIG_ADDRESS_INSERT = "Address_Insert_Trigger";
        public const string TRIG_ADDRESS_UPDATE = "Address_Update_Trigger";
        public const string TRIG_ACCOUNT_DELETE = "Account_Delete_Trigger";
        public const string TRIG_ACCOUNT_INSERT = "Account_Insert_Trigger";
        public const string TRIG_ACCOUNT_UPDATE = "Account_Update_Trigger";
        public const string TRIG_TSF_DELETE = "TSF_Delete_Trigger";
        public const string TRIG_TSF_INSERT = "TSF_Insert_Trigger";
        public const string TRIG_TSF_UPDATE = "TSF_Update_Trigger";

        // Object Type Constants

        public const string OBJTYPE_ACCOUNT = "account__v"; // Can be used for both person and non-person account

        /// <summary>
        /// The object-type values in this block are lower-case __v names like object API names.
        /// OBJTYPE_ACCOUNT, for one, has the same text as OBJ_ACCOUNT.
        /// </summary>
        public const string OBJTYPE_APPROVED_EMAIL = "approved_email__v";

        /// <summary>
        /// SOURCE_CALL and RECEIPT_ENTITY_TYPE_CALL are defined from this constant.
        /// ACTIVITY_EXECUTION_TYPE_CALL repeats "call__v" as a separate literal.
        /// </summary>
        public const string OBJTYPE_CALL = "call__v";

        /// <summary>
        /// Same text as FLD_CALL_CLM, which is used as a field name.
        /// </summary>
        public const string OBJTYPE_CLM = "clm__v";

        /// <summary>
        /// Same text as QUESTION_RESPONSE_OBJTYPE_CRM, written as its own literal.
        /// </summary>
        public const string OBJTYPE_CRM = "crm__v";

        public const string OBJTYPE_ENGAGE = "engage__v"; // used for dcr

        /// <summary>
        /// "order__v" is also OBJ_ORDER, PRODUCT_TYPE_ORDER and RECEIPT_ENTITY_TYPE_ORDER.
        /// FLD_ORDER_LINE_ORDER and ORDER_OBJECT are aliases of OBJ_ORDER.
        /// </summary>
        public const string OBJTYPE_ORDER = "order__v";

        public const string OBJTYPE_BASE = "base__v";

        public const string OBJTYPE_MICROSOFT_TEAMS_MEETING_INVITE = "microsoft_teams_meeting_invite__v";

        #region MC_CONSENT
        /// <summary>
        /// sample_consent__v.
        /// </summary>
        public const string MC_CONSENT_OBJTYPE_SAMPLE_CONSENT = "sample_consent__v";
        #endregion MC_CONSENT

        #region MC_CYCLE_CHANNEL
        /// <summary>
        /// channel_product__v.
        /// </summary>
        public const string MC_CYCLE_CHANNEL_OBJTYPE_CHANNEL_PRODUCT = "channel_product__v";
        #endregion MC_CYCLE_CHANNEL

        #region MC_ROUTING
        /// <summary>
        /// double_opt_in_confirmation__v.
        /// </summary>
        public const string MC_ROUTING_OBJTYPE_DOUBLE_OPT_IN_CONFIRMATION = "double_opt_in_confirmation__v";

        /// <summary>
        /// consent_confirmation__v.
        /// </summary>
        public const string MC_ROUTING_OBJTYPE_CONSENT_CONFIRMATION = "consent_confirmation__v";

        /// <summary>
        /// email_receipt__v.
        /// </summary>
        public const string MC_ROUTING_OBJTYPE_EMAIL_RECEIPT = "email_receipt__v";
        #endregion MC_ROUTING

        #region METADATA_DEFINITION
        /// <summary>
        /// lookup_search_layout__v.
        /// </summary>
        public const string METADATA_DEF_OBJTYPE_LOOKUP_SEARCH_LAYOUT = "lookup_search_layout__v";
        #endregion METADATA_DEFINITION

        #region MULTICHANNEL_ACTIVITY
        /// <summary>
        /// cobrowse__v.
        /// </summary>
        public const string MULTICHANNEL_ACTIVITY_OBJTYPE_COBROWSE = "cobrowse__v";
        #endregion MULTICHANNEL_ACTIVITY

        #region SENT_MESSAGE
        /// <summary>
        /// call_sample__v.
        /// </summary>
        public const string SENT_MESSAGE_OBJTYPE_CALL_SAMPLE = "call_sample__v";
        #endregion SENT_MESSAGE

        #region HTML_REPORT
        /// <summary>
        /// top_level__v.
        /// </summary>
        public const string HTML_REPORT_OBJTYPE_TOP_LEVEL = "top_level__v";
        #endregion HTML_REPORT

        #region ACCOUNT
        /// <summary>
        /// board__v.
        /// </summary>
        public const string ACCT_OBJTYPE_BOARD = "board__v";

        /// <summary>
        /// business_professional__v.
        /// </summary>
        public const string ACCT_OBJTYPE_BUSINESS_PROFESSIONAL = "business_professional__v";

        /// <summary>
        /// distributor__v.
        /// </summary>
        public const string ACCT_OBJTYPE_DISTRIBUTOR = "distributor__v";

		/// <summary>
		/// Uses the same lower-case __v form as the rest of the ACCT_OBJTYPE_ group.
		/// ACCOUNT_PARTNER_OBJTYPE_WHOLESALER repeats the wholesaler__v text of
		/// ACCT_OBJTYPE_WHOLESALER as its own literal.
		/// </summary>
		public const string ACCT_OBJTYPE_DISTRIBUTOR_BRANCH = "distributor_branch__v";

		/// <summary>
		/// employer__v.
		/// </summary>
		public const string ACCT_OBJTYPE_EMPLOYER = "employer__v";

        /// <summary>
        /// extendedcare__v.
        /// </summary>
        public const string ACCT_OBJTYPE_EXTENDEDCARE = "extendedcare__v";

        /// <summary>
        /// government_agency__v.
        /// </summary>
        public const string ACCT_OBJTYPE_GOVERNMENT_AGENCY = "government_agency__v";

        /// <summary>
        /// health_system__v.
        /// </summary>
        public const string ACCT_OBJTYPE_HEALTH_SYSTEM = "health_system__v";

        /// <summary>
        /// hospital__v.
        /// </summary>
        public const string ACCT_OBJTYPE_HOSPITAL = "hospital__v";

        /// <summary>
        /// hospitaldepartment__v.
        /// </summary>
        public const string ACCT_OBJTYPE_HOSPITALDEPARTMENT = "hospitaldepartment__v";

        /// <summary>
        /// institution__v.
        /// </summary>
        public const string ACCT_OBJTYPE_INSTITUTION = "institution__v";

        /// <summary>
        /// kol__v.
        /// </summary>
        public const string ACCT_OBJTYPE_KOL = "kol__v";

        /// <summary>
        /// laboratory__v.
        /// </summary>
        public const string ACCT_OBJTYPE_LABORATORY = "laboratory__v";

        /// <summary>
        /// mco__v.
        /// </summary>
        public const string ACCT_OBJTYPE_MCO = "mco__v";

        /// <summary>
        /// mcoplan__v.
        /// </summary>
        public const string ACCT_OBJTYPE_MCOPLAN = "mcoplan__v";

        /// <summary>
        /// organization__v.
        /// </summary>
        public const string ACCT_OBJTYPE_ORGANIZATION = "organization__v";

        /// <summary>
        /// PersonAccount__v
        /// </summary>
        public const string ACCT_OBJTYPE_PERSONACCOUNT = "personaccount__v";

        /// <summary>
        /// pharmacy__v.
        /// </summary>
        public const string ACCT_OBJTYPE_PHARMACY = "pharmacy__v";

        /// <summary>
        /// practice__v.
        /// </summary>
        public const string ACCT_OBJTYPE_PRACTICE = "practice__v";

        /// <summary>
        /// professional__v.
        /// </summary>
        public const string ACCT_OBJTYPE_PROFESSIONAL = "professional__v";

        /// <summary>
        /// publication__v.
        /// </summary>
        public const string ACCT_OBJTYPE_PUBLICATION = "publication__v";

        /// <summary>
        /// Wholesaler__v.
        /// </summary>
        public const string ACCT_OBJTYPE_WHOLESALER = "wholesaler__v";

        /// <summary>
        ///  collaborativerelationship__v.
        /// </summary>
        public const string ACCT_AUTHORIZATION_OBJTYPE_COLLABORATIVERELATIONSHIP = "collaborativerelationship__v";
        #endregion ACCOUNT

        #region APPROVED_DOCUMENT
        /// <summary>
        /// approved_document__v.
        /// </summary>
        public const string APPROVED_DOC_OBJTYPE_EMAIL_FRAGMENT = "email_fragment__v";
        public const string APPROVED_DOC_OBJTYPE_EMAIL_TEMPLATE = "email_template__v";
        /// <summary>
        /// Same text as SENT_EMAIL_OBJTYPE_EVENTS_MANAGEMENT, written again rather than referenced.
        /// </summary>
        public const string APPROVED_DOC_OBJTYPE_EVENTS_MANAGEMENT = "events_management__v";
        #endregion APPROVED_DOCUMENT

        #region ASSORT_LINE
        /// <summary>
        ///  im_assortment__v.
        /// </summary>
        public const string ASSORT_LINE_OBJTYPE_IM_ASSORTMENT = "im_assortment__v";

        /// <summary>
        ///  im_assortment_product__v
        /// </summary>
        public const string ASSORT_LINE_OBJTYPE_IM_ASSORTMENT_PRODUCT = "im_assortment_product__v";

        /// <summary>
        ///  im_assortment_section__v.
        /// </summary>
        public const string ASSORT_LINE_OBJTYPE_IM_ASSORTMENT_SECTION = "im_assortment_section__v";

        /// <summary>
        ///  om_assortment__v.
        /// </summary>
        public const string ASSORT_LINE_OBJTYPE_OM_ASSORTMENT = "om_assortment__v";

        /// <summary>
        ///  om_assortment_product__v.
        /// </summary>
        public const string ASSORT_LINE_OBJTYPE_OM_ASSORTMENT_PRODUCT = "om_assortment_product__v";

        /// <summary>
        ///  om_assortment_section__v.
        /// </summary>
        public const string ASSORT_LINE_OBJTYPE_OM_ASSORTMENT_SECTION = "om_assortment_section__v";
        #endregion ASSORT_LINE

        #region CALL
        /// <summary>
        /// medical_inquiry_fulfillment__v.
        /// </summary>
        public const string CALL_OBJTYPE_MEDICAL_INQUIRY_FULFILLMENT = "medical_inquiry_fulfillment__v";
        #endregion CALL

        #region CALLOBJECTIVE
        /// <summary>
        /// contract__v.
        /// </summary>
        public const string CALLOBJECTIVE_OBJTYPE_CONTRACT = "contract__v";

        /// <summary>
        /// contract_partner__v.
        /// </summary>
        public const string CALLOBJECTIVE_OBJTYPE_CONTRACT_PARTNER = "contract_partner__v";

        /// <summary>
        /// inventory_monitoring__v.
        /// </summary>
        public const string CALLOBJECTIVE_OBJTYPE_INVENTORY_MONITORING = OBJ_INVENTORY_MONITOR;

        /// <summary>
        /// suggestion__v.
        /// </summary>
        public const string CALLOBJECTIVE_OBJTYPE_SUGGESTION = "suggestion__v";
        #endregion CALLOBJECTIVE

        #region CONSENT_LINE

        /// <summary>
        /// content_type__v
        /// </summary>
        public const string CONSENT_LINE_OBJTYPE_CONTENT_TYPE = "content_type__v";

        /// <summary>
        /// product__v
        /// </summary>
        public const string CONSENT_LINE_OBJTYPE_PRODUCT = "product__v";

        /// <summary>
        /// sub_channel__v
        /// </summary>
        public const string CONSENT_LINE_OBJTYPE_SUB_CHANNEL = "sub_channel__v";

        #endregion CONSENT_LINE

        #region CONTRACT
        /// <summary>
        ///  em_speaker_contract__v.
        /// </summary>
        public const string CONTRACT_OBJTYPE_EM_SPEAKER_CONTRACT = "em_speaker_contract__v";

        /// <summary>
        /// listing__v.
        /// </summary>
        public const string CONTRACT_OBJTYPE_LISTING = "listing__v";

        /// <summary>
        /// sales__v.
        /// </summary>
        public const string CONTRACT_OBJTYPE_SALES = "sales__v";
        #endregion CONTRACT

        #region DCR
        /// <summary>
        /// address__v.
        /// </summary>
        public const string DCR_OBJTYPE_ADDRESS = OBJ_ADDRESS;

        /// <summary>
        /// child_account__v.
        /// </summary>
        public const string DCR_OBJTYPE_CHILD_ACCOUNT = OBJ_CHILD_ACCOUNT;

        /// <summary>
        /// DCR Account Country Code
        /// </summary>
        public const string DCR_FLD_COUNTRY_CODE = "DCRCountryCode";
        #endregion DCR

        #region DYNAMIC_ATTRIBUTE
        /// <summary>
        /// Same text as OBJ_DYNAMIC_ATTRIBUTE. The DAC_OBJTYPE_ values that follow share their text
        /// with SURVEY_QUESTION_OBJTYPE_ and METRIC_TYPE_ constants, for example "checkbox__v" and
        /// "number__v".
        /// </summary>
        public const string DYNAMIC_ATTRIBUTE_OBJTYPE_DYNAMIC_ATTRIBUTE = "dynamic_attribute__v";

        /// <summary>
        /// checkbox__v.
        /// </summary>
        public const string DAC_OBJTYPE_CHECKBOX = "checkbox__v";

        /// <summary>
        /// date__v.
        /// </summary>
        public const string DAC_OBJTYPE_DATE = "date__v";

        /// <summary>
        /// datetime__v.
        /// </summary>
        public const string DAC_OBJTYPE_DATETIME = "datetime__v";

        /// <summary>
        /// multi_select_picklist__v.
        /// </summary>
        public const string DAC_OBJTYPE_MULTI_SELECT_PICKLIST = "multi_select_picklist__v";

        /// <summary>
        /// number__v.
        /// </summary>
        public const string DAC_OBJTYPE_NUMBER = "number__v";

        /// <summary>
        /// picklist__v.
        /// </summary>
        public const string DAC_OBJTYPE_PICKLIST = "picklist__v";

        /// <summary>
        /// text__v.
        /// </summary>
        public const string DAC_OBJTYPE_TEXT = "text__v";

        /// <summary>
        /// text_area__v.
        /// </summary>
        public const string DAC_OBJTYPE_TEXT_AREA = "text_area__v";
        #endregion DYNAMIC_ATTRIBUTE

        #region EM_CATALOG
        /// <summary>
        ///  event_topic__v.
        /// </summary>
        public const string EM_CATALOG_OBJTYPE_EVENT_TOPIC = "event_topic__v";

        /// <summary>
        /// registration_form__v
        /// </summary>
        public const string EM_CATALOG_OBJTYPE_REGISTRATION_FORM = "registration_form__v";
        #endregion EM_CATALOG

        #region MC_CYCLE_PLAN_SUMMARY
        /// <summary>
        /// channel__v.
        /// </summary>
        public const string MC_CYCLE_PLAN_SUMMARY_OBJTYPE_CHANNEL = "channel__v";

        /// <summary>
        /// product__v.
        /// </summary>
        public const string MC_CYCLE_PLAN_SUMMARY_OBJTYPE_PRODUCT = "product__v";
        #endregion MC_CYCLE_PLAN_SUMMARY

        #region MICAL_INQUIRY_FULFILLMENT_RESPONSE (MIFR)
       
        /// <summary>
        /// assign_mifr__v
        /// </summary>
        public const string MIFR_OBJTYPE_ASSIGN_MIFR = "assign_mifr__v";

        /// <summary>
        /// email__v.
        /// </summary>
        public const string MIFR_OBJTYPE_EMAIL = "email__v";

        /// <summary>
        /// fax__v.
        /// </summary>
        public const string MIFR_OBJTYPE_FAX = "fax__v";

        /// <summary>
        /// mail__v.
        /// </summary>
        public const string MIFR_OBJTYPE_MAIL = "mail__v";

        /// <summary>
        /// phone__v.
        /// </summary>
        public const string MIFR_OBJTYPE_PHONE = "phone__v";
		#endregion MICAL_INQUIRY_FULFILLMENT_RESPONSE (MIFR)

		#region ORDER
		/// <summary>
		/// direct__v.
		/// </summary>
		public const string ORDER_OBJTYPE_DIRECT = "direct__v";

		/// <summary>
		/// transfer__v.
		/// </summary>
		public const string ORDER_OBJTYPE_TRANSFER = "transfer__v";
        #endregion ORDER

        #region ACCOUNT_PARTNER
        /// <summary>
        /// delivery_location__v.
        /// </summary>
        public const string ACCOUNT_PARTNER_OBJTYPE_DELIVERY_LOCATION = "delivery_location__v";

        /// <summary>
        ///  payer__v.
        /// </summary>
        public const string ACCOUNT_PARTNER_OBJTYPE_PAYER = "payer__v";

        /// <summary>
        ///  price_book__v.
        /// </summary>
        public const string ACCOUNT_PARTNER_OBJTYPE_PRICE_BOOK = "price_book__v";

        /// <summary>
        ///  wholesaler__v.
        /// </summary>
        public const string ACCOUNT_PARTNER_OBJTYPE_WHOLESALER = "wholesaler__v";
        #endregion ACCOUNT_PARTNER
        #region ACCOUNTOVERVIEWLAYOUT
        /// <summary>
        /// active__v
        /// </summary>
        public const string ACCOUNT_OVERVIEW_LAYOUT_STATUS_ACTIVE = "active__v";
        #endregion ACCOUNTOVERVIEWLAYOUT
        #region PRICING_RULE
        /// <summary>
        /// delivery_discount_rule__v.
        /// </summary>
        public const string PRICING_RULE_OBJTYPE_DELIVERY_DISCOUNT_RULE = "delivery_discount_rule__v";
        #endregion PRICING_RULE

        #region REMOTE_MEETING
        /// <summary>
        /// ms_teams_call_meeting__v.
        /// </summary>
        public const string REMOTE_MEETING_OBJTYPE_MS_TEAMS_CALL_MEETING = "ms_teams_call_meeting__v";
        #endregion REMOTE_MEETING

        #region RULE_DEFINITION
        /// <summary>
        /// sfdc_lookup_filter_line__v.
        /// </summary>
        public const string RULE_DEF_OBJTYPE_SFDC_LOOKUP_FILTER_LINE = "sfdc_lookup_filter_line__v";

        /// <summary>
        ///  sfdc_rule__v.
        /// </summary>
        public const string RULE_DEF_OBJTYPE_SFDC_RULE = "sfdc_rule__v";
        #endregion RULE_DEFINITION

        #region RULE_OBJECT_HEADER
        /// <summary>
        /// sfdc_lookup_filter_header__v.
        /// </summary>
        public const string RULE_OBJ_HEADER_OBJTYPE_SFDC_LOOKUP_FILTER_HEADER = "sfdc_lookup_filter_header__v";

        /// <summary>
        /// sfdc_rule_object_header__v.
        /// </summary>
        public const string RULE_OBJ_HEADER_OBJTYPE_SFDC_RULE_OBJECT_HEADER = "sfdc_rule_object_header__v";
        #endregion RULE_OBJECT_HEADER

        #region SENT_EMAIL
        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_CAMPAIGN = "campaign__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_CASE = "case__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_DOUBLE_OPT_IN = "double_opt_in__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_EMAIL_RECEIPT = "email_receipt__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_EVENTS_MANAGEMENT = "events_management__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_MEDICAL_EVENT = "medical_event__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_MEDICAL_INQUIRY = "medical_inquiry__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_MYINSIGHTS = "myinsights__v";

        /// <summary>
        /// sent_email__v
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_REMOTE_MEETING = "remote_meeting__v";

        /// <summary>
        /// sent_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_SUGGESTION = "suggestion__v";
        
        /// <summary>
        /// cm_field_email__v.
        /// </summary>
        public const string SENT_EMAIL_OBJTYPE_CAMPAIGN_MANAGER_FIELD_EMAIL = "cm_field_email__v";
        #endregion SENT_EMAIL

        #region SIGNATURE_PAGE
        /// <summary>
        /// consent__v.
        /// </summary>
        public const string SIGNATURE_PAGE_OBJTYPE_CONSENT = "consent__v";

        /// <summary>
        /// disclaimer__v.
        /// </summary>
        public const string SIGNATURE_PAGE_OBJTYPE_DISCLAIMER = "disclaimer__v";
        #endregion SIGNATURE_PAGE

        #region SUGGESTION
        /// <summary>
        /// call_objective__v.
        /// </summary>
        public const string SUGGESTION_OBJTYPE_CALL_OBJECTIVE = "call_objective__v";

        /// <summary>
        /// email__v.
        /// </summary>
        public const string SUGGESTION_OBJTYPE_EMAIL = "email__v";

        /// <summary>
        /// insight__v.
        /// </summary>
        public const string SUGGESTION_OBJTYPE_INSIGHT = "insight__v";
        #endregion SUGGESTION

        #region SUGGESTION_FEEDBACK
        /// <summary>
        /// activity_execution__v.
        /// </summary>
        public const string SUGGESTION_FEEDBACK_OBJTYPE_ACTIVITY_EXECUTION = "activity_execution__v";

        /// <summary>
        /// dismiss__v.
        /// </summary>
        public const string SUGGESTION_FEEDBACK_OBJTYPE_DISMISS = "dismiss__v";

        /// <summary>
        ///  mark_as_complete__v.
        /// </summary>
        public const string SUGGESTION_FEEDBACK_OBJTYPE_MARK_AS_COMPLETE = "mark_as_complete__v";
        #endregion SUGGESTION_FEEDBACK

        #region SUGGESTION_TAG
        /// <summary>
        /// driver__v.
        /// </summary>
        public const string SUGGESTION_TAG_OBJTYPE_DRIVER = "driver__v";

        /// <summary>
        /// email_fragment__v
        /// </summary>
        public const string SUGGESTION_TAG_OBJTYPE_EMAIL_FRAGMENT = "email_fragment__v";

        /// <summary>
        /// product__v.
        /// </summary>
        public const string SUGGESTION_TAG_OBJTYPE_PRODUCT = "product__v";

        #endregion SUGGESTION_TAG
        #region QUESTION_RESPONSE
        /// <summary>
        /// CRM__v.
        /// </summary>
        public const string QUESTION_RESPONSE_OBJTYPE_CRM = "crm__v";

        /// <summary>
        /// CRM_Coaching__v.
        /// </summary>
        public const string QUESTION_RESPONSE_OBJTYPE_CRM_COACHING = "crm_coaching__v";

        /// <summary>
        /// Suggestions__v.
        /// </summary>
        public const string QUESTION_RESPONSE_OBJTYPE_SUGGESTIONS = "suggestions__v";

        #endregion QUESTION_RESPONSE
        #region SURVEY
        /// <summary>
        /// coaching_report__v.
        /// </summary>
        public const string SURVEY_OBJTYPE_COACHING_REPORT = "coaching_report__v";

        /// <summary>
        /// one_time__v.
        /// </summary>
        public const string SURVEY_OBJTYPE_ONE_TIME = "one_time__v";

        /// <summary>
        /// recurring__v.
        /// </summary>
        public const string SURVEY_OBJTYPE_RECURRING = "recurring__v";

        /// <summary>
        /// suggestion_survey__v.
        /// </summary>
        public const string SURVEY_OBJTYPE_SUGGESTION_SURVEY = "suggestion_survey__v";

        /// <summary>
        /// user_survey__v.
        /// </summary>
        public const string SURVEY_OBJTYPE_USER_SURVEY = "user_survey__v";
        #endregion SURVEY

        #region SURVEY_QUESTION
        /// <summary>
        /// date__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_DATE = "date__v";

        /// <summary>
        /// datetime__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_DATETIME = "datetime__v";

        /// <summary>
        /// decimal__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_DECIMAL = "decimal__v";

        /// <summary>
        /// description__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_DESCRIPTION = "description__v";

        /// <summary>
        /// long_text__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_LONG_TEXT = "long_text__v";

        /// <summary>
        /// multiselect__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_MULTISELECT = "multiselect__v";

        /// <summary>
        /// number__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_NUMBER = "number__v";

        /// <summary>
        /// picklist__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_PICKLIST = "picklist__v";

        /// <summary>
        /// radio__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_RADIO = "radio__v";

        /// <summary>
        /// text__v.
        /// </summary>
        public const string SURVEY_QUESTION_OBJTYPE_TEXT = "text__v";
        #endregion SURVEY_QUESTION
        #region TSF

        /// <summary>
        /// Holds product__v, a string shared with CONSENT_LINE_OBJTYPE_PRODUCT,
        /// SUGGESTION_TAG_OBJTYPE_PRODUCT, FLD_PRODUCT and others. Only the constant's name records
        /// the role it plays here.
        /// </summary>
        public const string SURVEY_ASSIGNMENT_TYPE_PRODUCT = "product__v";

        #endregion TSF
        #region FLD_SURVEY_STATUS

        /// <summary>
        /// Its values are among the STATUS_* constants further down, such as in_progress__v and
        /// completed__v.
        /// </summary>
        public const string FLD_SURVEY_STATUS = "survey_status__v";

        #endregion FLD_SURVEY_STATUS
        #region FLD_SURVEY_TARGET_STATUS

        public const string FLD_SURVEY_TARGET_STATUS = "survey_target_status__v";

        #endregion FLD_SURVEY_TARGET_STATUS
        #region FLD_DATA_CHANGE_REQUEST_STATUS

        public const string FLD_DATA_CHANGE_REQUEST_STATUS = "data_change_request_status__v";

        #endregion FLD_DATA_CHANGE_REQUEST_STATUS
        #region FLD_MEDICAL_INQUIRY_STATUS

        public const string FLD_MEDICAL_INQUIRY_STATUS = "medical_inquiry_status__v";

        #endregion FLD_DATA_CHANGE_REQUEST_STATUS
        #region FLD_CALL_STATUS

        /// <summary>
        /// Keeps the call2 prefix of the call object name, unlike OBJTYPE_CALL.
        /// </summary>
        public const string FLD_CALL_STATUS = "call2_status__v";

        #endregion FLD_CALL_STATUS
        #region FLD_SENT_EMAIL_STATUS

        public const string FLD_SENT_EMAIL_STATUS = "sent_email_status__v";

        #endregion FLD_SENT_EMAIL_STATUS
        #region FLD_ORDER_STATUS

        public const string FLD_ORDER_STATUS = "order_status__v";

        #endregion FLD_ORDER_STATUS
        #region FLD_CONTRACT
        /// <summary>
        /// The contract status field and the contract partner status field below both follow the
        /// &lt;object&gt;_status__v pattern.
        /// </summary>
        public const string FLD_CONTRACT_STATUS = "contract_status__v";
        #endregion FLD_CONTRACT
        #region FLD_CONTRACT_PARTNER
        public const string FLD_CONTRACT_PARTNER_STATUS = "contract_partner_status__v";
        #endregion FLD_CONTRACT_PARTNER
        #region FLD_REPORT_STATUS

        public const string FLD_REPORT_STATUS = "report_status__v";

        #endregion FLD_REPORT_STATUS
        #region FLD_CLM_PRESENTATION_STATUS

        /// <summary>
        /// FLD_CLM_STATUS further down is defined from this constant.
        /// </summary>
        public const string FLD_CLM_PRESENTATION_STATUS = "clm_presentation_status__v";

        #endregion FLD_CLM_PRESENTATION_STATUS

        /// <summary>
        /// transaction_type__c value for inventory monitoring transaction records
        /// </summary>
        public const string TRANSACTION_TYPE_INVENTORY_MONITORING = "Inventory Monitoring";
		/// <summary>
		/// transaction_type__c value for order transaction records
		/// </summary>
		public const string TRANSACTION_TYPE_ORDER = "Order";
        /// <summary>
        /// transaction_type__c value for DCR transaction records
        /// </summary>
        public const string TRANSACTION_TYPE_DATA_CHANGE_REQUEST = "data_change_request__v";
        /// <summary>
        /// transaction_type__c value for Call transaction records
        /// </summary>
        public const string TRANSACTION_TYPE_CALL = "call";
        /// <summary>
        /// transaction_type__c value for activity log records
        /// </summary>
        public const string TRANSACTION_TYPE_ACTIVITYLOG = "ACTIVITYLOG";
        /// <summary>
        /// transaction_type__c value for territory field samples records
        /// </summary>
        public const string TRANSACTION_TYPE_NEWPROF = "newprof";
        /// <summary>
        /// transaction_type__c value for territory field samples records
        /// </summary>
        public const string TRANSACTION_TYPE_TERRITORY_FIELD = "Territory Field";
        /// <summary>
        /// transaction_type__c value for Sample Lot Update
        /// </summary>
        public const string TRANSACTION_TYPE_UPDATE = "Update";
        /// <summary>
        /// transaction_type__c value for Bulk sample lot update
        /// </summary>
        public const string TRANSACTION_TYPE_BULK = "bulk";

        /// <summary>
        /// transaction_type__c value for online signature transaction
        /// </summary>
        public const string REMOTE_SIGNATURE_TRANSACTION_TYPE_CALL_SIGN_ASYNC = "call_sign_async__v";

        /// <summary>
        /// An alias, so it always holds the same "call__v" as OBJTYPE_CALL.
        /// </summary>
        public const string SOURCE_CALL = OBJTYPE_CALL;

        // Account Tiering
        public const string ACCOUNT_TYPE_ACCOUNT = "account__v";
        /// <summary>
        /// "person__v" here differs from OBJ_PERSON ("person__sys"), and ACCOUNT_TYPE_USER below is
        /// "user__sys" with a system suffix.
        /// </summary>
        public const string ACCOUNT_TYPE_PERSON = "person__v";
        public const string ACCOUNT_TYPE_USER = "user__sys";

        /// <summary>
        /// An alias of ACCOUNT_TYPE_ACCOUNT, so both read "account__v". The location source beside
        /// it is a separate value.
        /// </summary>
        public const string VIEW_SOURCE_ACCOUNT = ACCOUNT_TYPE_ACCOUNT;
        public const string VIEW_SOURCE_ACCOUNT_LOCATION = "account_location__v";

        // Event Attendee
        public const string ATTENDEE_TYPE_EVENT = "event__v";
        public const string ATTENDEE_TYPE_GROUP_ACCOUNT = "group_account__v";
        public const string ATTENDEE_TYPE_PERSON = "person__v";
        public const string ATTENDEE_TYPE_PERSON_ACCOUNT = "person_account__v";
        /// <summary>
        /// "user__v" differs from ACCOUNT_TYPE_USER and OBJ_USER, which are "user__sys", so an
        /// attendee type never compares equal to the user object name.
        /// </summary>
        public const string ATTENDEE_TYPE_USER = "user__v";

        // Consent
        public const string CONSENT_LEVEL_CONTENT_TYPE = "content_type__v";
        public const string CONSENT_LEVEL_PRODUCT = "product__v";
        /// <summary>
        /// The four expiry choices are custom_duration__v, end_of_calendar_year__v,
        /// end_of_next_calendar_year__v and one_year__v. Matching is exact, so a new choice needs a
        /// new constant.
        /// </summary>
        public const string CONSENT_TYPE_EXPIRES_IN_CUSTOM_DURATION = "custom_duration__v";
        public const string CONSENT_TYPE_EXPIRES_IN_END_OF_CALENDAR_YEAR = "end_of_calendar_year__v";
        public const string CONSENT_TYPE_EXPIRES_IN_END_OF_NEXT_CALENDAR_YEAR = "end_of_next_calendar_year__v";
        public const string CONSENT_TYPE_EXPIRES_IN_ONE_YEAR = "one_year__v";
        public const string CONSENT_TYPE_DISCLAIMER_TEXT_FILE = "disclaimer_text_file__v";

        // geo status
        public const string GEOSTATUS_DISABLED = "disabled__v"; // gps disabled
        public const string GEOSTATUS_ENABLED = "enabled__v";   // enabled to get location
        public const string GEOSTATUS_NO_CONNECTION = "no_connection__v"; // no network connection

        //Opt_Type
        public const string OPT_TYPE_EXPLICIT = "explicit__v";
        /// <summary>
        /// The explicit and implicit pairs differ only by the _opt_in ending: explicit__v and
        /// explicit_opt_in__v are separate values.
        /// </summary>
        public const string OPT_TYPE_EXPLICIT_OPT_IN = "explicit_opt_in__v";
        public const string OPT_TYPE_IMPLICIT = "implicit__v";
        public const string OPT_TYPE_IMPLICIT_OPT_IN = "implicit_opt_in__v";
        public const string OPT_TYPE_NEVER = "never__v";
        public const string OPT_TYPE_OPT_IN = "opt_in__v";
        public const string OPT_TYPE_OPT_IN_PENDING = "opt_in_pending__v";
        public const string OPT_TYPE_OPT_OUT = "opt_out__v";

        //OptOut type
        public const string OPTOUT_TYPE_BOUNCED = "bounced__v";
        public const string OPTOUT_TYPE_CONSENT_CAPTURE = "consent_capture__v";
        public const string OPTOUT_TYPE_MARKED_SPAM = "marked_spam__v";

        // Order Campaign records
        public const string ORDER_CAMPAIGN_ORDER_RECORD_TYPE_ALL = "all__v";

        //Picklist Values
        public const string PICKLIST_Campaign_With_Contract = "campaign_with_contract__v";
        /// <summary>
        /// Same text as OBJ_ORDER_CAMPAIGN and FLD_ORDER_CAMPAIGN, while PICKLIST_Contract below
        /// matches OBJ_CONTRACT. These picklist values reuse object names as literals.
        /// </summary>
        public const string PICKLIST_Order_Campaign = "order_campaign__v";
        public const string PICKLIST_Contract = "contract__v";
        public const string PICKLIST_Standard = "standard__v";
        public const string PICKLIST_Combined = "combined__v";

        //Channel
        /// <summary>
        /// face_to_face__v
        /// </summary>
        public const string CALLCHANNEL_FaceToFace = "face_to_face__v";
        /// <summary>
        /// video__v
        /// </summary>
        public const string CALLCHANNEL_Video = "video__v";
        /// <summary>
        /// phone__v
        /// </summary>
        public const string CALLCHANNEL_Phone = "phone__v";
        /// <summary>
        /// message__v
        /// </summary>
        public const string CALLCHANNEL_Message = "message__v";
        /// <summary>
        /// email__v
        /// </summary>
        public const string CALLCHANNEL_Email = "email__v";
        /// <summary>
        /// other__v
        /// </summary>
        public const string CALLCHANNEL_Other = "other__v";
        
        /// <summary>
        /// engage_meeting__v
        /// </summary>
        public const string REMOTEMEETING_Engage = "engage_meeting__v";
        /// <summary>
        /// ms_teams_meeting__v
        /// </summary>
        public const string REMOTEMEETING_MsTeams = "ms_teams_meeting__v";

        // Chain Rule and Comparison Types
        public const string CHAIN_RULE_OPERATOR_AND = "and__v";
        public const string COMPARISON_TYPE_INVENTORY_MONITORING_VALUE = "inventory_monitoring_value__v";
        public const string COMPARISON_TYPE_LIST_VALUE = "list_value__v";
        public const string COMPARISON_TYPE_NET_VALUE = "net_value__v";
        public const string COMPARISON_TYPE_PRODUCT_QUANTITY = "product_quantity__v";
        public const string COMPARISON_TYPE_QUANTITY = "quantity__v";
        public const string COMPARISON_TYPE_SKU_COUNT = "sku_count__v";
        /// <summary>
        /// The two PRODUCT_COMPARISON_TYPE_ values repeat the text of COMPARISON_TYPE_LIST_VALUE
        /// and COMPARISON_TYPE_PRODUCT_QUANTITY as independent literals.
        /// </summary>
        public const string PRODUCT_COMPARISON_TYPE_LIST_VALUE = "list_value__v";
        public const string PRODUCT_COMPARISON_TYPE_PRODUCT_QUANTITY = "product_quantity__v";

        //Scheduler
        public const string SCHEDULER_LAYOUT_DAY = "day__v";
       
        /// <summary>
        /// "week__v" is also FLD_WEEK, used there as a field name.
        /// </summary>
        public const string SCHEDULER_LAYOUT_WEEK = "week__v";
        
        public const string SCHEDULER_LAYOUT_MONTH = "month__v";
        
        public const string SCHEDULER_LAYOUT_SCHEDULER = "scheduler__v";

        //mccp
        public const string MCCP_ACTIVITY_TYPE_MY_ACTIVITY = "my_activity__v";
        public const string MCCP_ACTIVITY_TYPE_TEAM_ACTIVITY = "team_activity__v";

        public const string PRIORITY_URGENT = "urgent__v";
        public const string PRIORITY_IMPORTANT = "important__v";
        public const string PRIORITY_NORMAL = "normal__v";
        /// <summary>
        /// "all__v" is also ORDER_CAMPAIGN_ORDER_RECORD_TYPE_ALL. ALL ("All"), ALL_VOD ("All_vod")
        /// and TERR_ALL ("all") are different strings.
        /// </summary>
        public const string APPLIES_TO_ALL = "all__v";

        // Metric Type
        public const string METRIC_TYPE_ARROWS = "arrows__v";
        public const string METRIC_TYPE_BOX = "box__v";
        /// <summary>
        /// The checkbox, number and text metric values are the same strings as the DAC_OBJTYPE_ and
        /// SURVEY_QUESTION_OBJTYPE_ values of those names.
        /// </summary>
        public const string METRIC_TYPE_CHECKBOX = "checkbox__v";
        public const string METRIC_TYPE_NUMBER = "number__v";
        public const string METRIC_TYPE_TEXT = "text__v";

        // Product Preference
        public const string PRODUCT_PREF_ALL_CONTENT_TYPES = "all_content_types__v";
        public const string PRODUCT_PREF_ALL_LINES = "all_lines__v";
        public const string PRODUCT_PREF_ALL_PRODUCTS = "all_products__v";
        public const string PRODUCT_PREF_MY_SETUP = "my_setup__v";
        public const string PRODUCT_PREF_RESTRICTIVE_MY_SETUP = "restrictive_my_setup__v";

        // Product Type
        public const string PRODUCT_TYPE_ALTSAMPLE = "alternative_sample__v";
        public const string PRODUCT_TYPE_BRC = "brc__v";
        public const string PRODUCT_TYPE_DETAIL = "detail__v";
        public const string PRODUCT_TYPE_DETAIL_GROUP = "detail_group__v";
        public const string PRODUCT_TYPE_DETAIL_TOPIC = "detail_topic__v";
        public const string PRODUCT_TYPE_HVPROMOTIONAL = "high_value_promotional__v";
        /// <summary>
        /// Same text as OBJ_INVENTORY_MONITOR, written as a separate literal.
        /// </summary>
        public const string PRODUCT_TYPE_IM = "inventory_monitoring__v";
        public const string PRODUCT_TYPE_KIT_ITEM = "kit_item__v";
        public const string PRODUCT_TYPE_MARKET = "market__v";
        public const string PRODUCT_TYPE_ORDER = "order__v";
        /// <summary>
        /// "Other" is capitalised and has no suffix, unlike every other product type here.
        /// </summary>
        public const string PRODUCT_TYPE_OTHER = "Other";
        public const string PRODUCT_TYPE_PRODUCT_GROUP = "product_group__v";
        public const string PRODUCT_TYPE_PROMOTIONAL = "promotional__v";
        public const string PRODUCT_TYPE_REPRINT = "reprint__v";
        public const string PRODUCT_TYPE_SAMPLE = "sample__v";
        public const string PRODUCT_TYPE_SAMPLE_PRODUCT_GROUP = "sample_product_group__v";
        public const string PRODUCT_TYPE_SUBMARKET = "submarket__v";

        // Receipt Entity Type
        public const string RECEIPT_ENTITY_TYPE_CALL = OBJTYPE_CALL;

        public const string RECEIPT_ENTITY_TYPE_MEDICAL_INQUIRY = "medical_inquiry__v";

        public const string RECEIPT_ENTITY_TYPE_MULTICHANNEL_CONSENT = "multichannel_consent__v";

        public const string RECEIPT_ENTITY_TYPE_ORDER = "order__v";

        // Sample Limit Types
        public const string SAMPLE_LIMIT_TYPE_ACCOUNT_USER_PER_CALL = "01__v";
        /// <summary>
        /// The per-call limit types use two-digit codes ("01__v" to "04__v") and the plain ones use
        /// one digit ("1__v" to "4__v"). String comparison is exact, so "01__v" never equals
        /// "1__v".
        /// </summary>
        public const string SAMPLE_LIMIT_TYPE_ACCOUNT_PER_CALL = "02__v";
        public const string SAMPLE_LIMIT_TYPE_USER_PER_CALL = "03__v";
        public const string SAMPLE_LIMIT_TYPE_ACCOUNT_SAMPLE_PRODUCT_GROUP_PER_CALL = "04__v";
        public const string SAMPLE_LIMIT_TYPE_ACCOUNT_USER = "1__v";
        public const string SAMPLE_LIMIT_TYPE_ACCOUNT = "2__v";
        public const string SAMPLE_LIMIT_TYPE_USER = "3__v";
        public const string SAMPLE_LIMIT_TYPE_ACCOUNT_SAMPLE_PRODUCT_GROUP = "4__v";

        /// <summary>
        /// signature_captured__v
        /// </summary>
        public const string SIGNATURE_STATUS_CAPTURED = "signature_captured__v";
        /// <summary>
        /// signature__v
        /// </summary>
        public const string FLD_SIGNATURE = "signature__v";
        /// <summary>
        /// disclaimer__v
        /// </summary>
        public const string FLD_DISCLAIMER = "disclaimer__v";

        // Affiliation
        public const string AFFIL_INFLUENCE_NO_INFLUENCE = "no_influence__v";
        public const string AFFIL_INFLUENCE_HAS_INFLUENCE = "has_influence__v";
        public const string AFFIL_INFLUENCE_IS_INFLUENCED = "is_influenced__v";

        /// <summary>
        /// The strengths are "0__v", "1__v" and "2__v" as text, compared as strings and not parsed
        /// as numbers.
        /// </summary>
        public const string AFFIL_REL_STRENGTH_WEAK = "0__v";
        public const string AFFIL_REL_STRENGTH_MEDIUM = "1__v";
        public const string AFFIL_REL_STRENGTH_STRONG = "2__v";

        // Others
        public const string FORMULA_STATUS_INVALID = "Invalid";
        /// <summary>
        /// Formula statuses are capitalised words without a suffix, unlike the __v STATUS_ values
        /// below.
        /// </summary>
        public const string FORMULA_STATUS_PENDING = "Pending";
        public const string FORMULA_STATUS_VALID = "Valid";

        // Status
        public const string STATUS_ACTIVATED = "activated__v";
        /// <summary>
        /// "active__v" is also FLD_ACTIVE, FLD_STATUS_ACTIVE,
        /// ACCOUNT_OVERVIEW_LAYOUT_STATUS_ACTIVE, TERRITORY_STATUS_ACTIVE and the active__v
        /// layout-section constant, each a separate literal.
        /// </summary>
        public const string STATUS_ACTIVE = "active__v";
        /// <summary>
        /// CLM_PRESENTATION_STATUS_APPROVED is defined from this constant. The approved document,
        /// catalog and event approved values hold the same text as separate literals.
        /// </summary>
        public const string STATUS_APPROVED = "approved__v";
        public const string STATUS_CANCELLED = "voided__v";
        public const string STATUS_COMPLETED = "completed__v";
        public const string STATUS_DELIVERED = "delivered__v";
        public const string STATUS_DEVELOPMENT = "development__v";
        public const string STATUS_DRAFT = "draft__v";
        public const string STATUS_SUPERSEDED = "superseded__v";
        public const string STATUS_EXPIRED = "expired__v";
        public const string STATUS_GROUP = "group__v";
        public const string STATUS_IN_PROGRESS = "in_progress__v";
        public const string STATUS_INVALID = "invalid__v";
        public const string STATUS_LATE_SUBMISSION = "late_submission__v";
        public const string STATUS_PENDING = "pending__v";
        public const string STATUS_PENDING_APPROVAL = "pending_approval__v";
        public const string STATUS_PLANNED = "planned__v";
        public const string STATUS_PUBLISHED = "published__v";
        public const string STATUS_REJECTED = "rejected__v";
        /// <summary>
        /// SAVED_TERR_STATUS near the end aliases this constant, and SUBMITTED_TERR_STATUS aliases
        /// STATUS_SUBMITTED.
        /// </summary>
        public const string STATUS_SAVED = "saved__v";
        public const string STATUS_SCHEDULED = "scheduled__v";
        public const string STATUS_SENT = "sent__v";
        public const string STATUS_SIGNED = "signed__v";
        /// <summary>
        /// CLM_PRESENTATION_STATUS_STAGED aliases this constant. APPROVED_DOCUMENT_STATUS_STAGED
        /// repeats the text.
        /// </summary>
        public const string STATUS_STAGED = "staged__v";
        public const string STATUS_SUBMITTED = "submitted__v";
        public const string STATUS_RECALLED = "recalled__v";
        public const string STATUS_UNDER_EMPLOYEE_REVIEW = "under_employee_review__v";
        public const string STATUS_VALID = "valid__v";
        public const string STATUS_VOIDED = "voided__v";

        // Case Status
        public const string CASE_STATE_NEW          = "new_state__v";
        /// <summary>
        /// Case states all end in _state__v, so "new_state__v" is a case state while
        /// STATUS_PENDING's "pending__v" is not one.
        /// </summary>
        public const string CASE_STATE_CLOSED       = "closed_state__v";
        public const string CASE_STATE_SOLVED       = "solved_state__v";
        public const string CASE_STATE_ONHOLD       = "onhold_state__v";
        public const string CASE_STATE_PENDING      = "pending_state__v";
        public const string CASE_STATE_OPEN         = "open_state__v";
        public const string CASE_STATE_ESCALTED     = "escalated_state__v";

        // Case Timeline
        public const string CASE_TIMELINE_TYPE_STATE_CHANGE = "state_change__v";

        // Case Conversation
        public const string CASE_CONVERSATION_TYPE_COLLABORATION = "collaboration__v";
        /// <summary>
        /// The phone and email conversation types share their text with CALLCHANNEL_Phone,
        /// MIFR_OBJTYPE_PHONE and the email constants.
        /// </summary>
        public const string CASE_CONVERSATION_TYPE_PHONE = "phone__v";
        public const string CASE_CONVERSATION_TYPE_EMAIL = "email__v";
        public const string CASE_CONVERSATION_DIRECTION_OUTBOUND = "outbound__v";

        // Outbound Target Activity
        public const string OUTBOUND_TARGET_ACTIVITY_TYPE_PHONE_CALL = "phone_call__v";

        // Activity Execution Type 
        public const string ACTIVITY_EXECUTION_TYPE_CALL = "call__v";
        /// <summary>
        /// ACTIVITY_EXECUTION_TYPE_CALL reuses "call__v" (OBJTYPE_CALL's text), and this one reuses
        /// call_objective__v (OBJ_CALL_OBJECTIVE's text), each as a separate literal.
        /// </summary>
        public const string ACTIVITY_EXECUTION_TYPE_CALL_OBJECTIVE = "call_objective__v";
        public const string ACTIVITY_EXECUTION_TYPE_EMAIL = "email__v";
        public const string ACTIVITY_EXECUTION_TYPE_EM_ATTENDEE = "em_attendee__v";

        //I/NOT TO TACTOC PICK LIST OPTIONS
        public const string PICKLIST_DISABLED = "disabled__v";
        /// <summary>
        /// Comment option values, with PICKLIST_DISABLED ("disabled__v") sharing its text with
        /// GEOSTATUS_DISABLED.
        /// </summary>
        public const string PICKLIST_COMMENT_OPTIONAL = "comment_optional__v";
        public const string PICKLIST_COMMENT_REQUIRED = "comment_required__v";

        // special values for yes and no
        public const string YES__V = "yes__v";
        /// <summary>
        /// REQUIRE_DISCUSSION_YES and REQUIRE_DISCUSSION_NO near the end hold these same two
        /// strings.
        /// </summary>
        public const string NO__V = "no__v";

        //Data portal Field Names
        public const string FLD_DISPLAY_ORDER = "display_order__v";
        public const string FLD_DETAIL_PRIORITY = "detail_priority__v";
        public const string FLD_LIMIT_QUANTITY = "limit_quantity__v";
        public const string FLD_WEEK = "week__v";
        public const string FLD_COMPANY_PRODUCT = "company_product__v";
        public const string FLD_LANGUAGE_VOD = "language__v";
        public const string FLD_OBJECT_TYPE = "object_type__v";
        public const string FLD_API_NAME = "api_name__v";
        public const string FLD_OBJECT_NAME = "object_name__v";

        //Messages
        public const string FLD_MSG_USER_LANG = "user_language_code__v";
        public const string FLD_MSG_LABEL_SET = "label_set__v";
        /// <summary>
        /// An alias of FLD_MSG_LABEL_SET ("label_set__v"). FLD_USER_LABEL_SET further down is
        /// "label_set__sys", a different name.
        /// </summary>
        public const string FLD_LABEL_SET = FLD_MSG_LABEL_SET;

        //Product
        public const string FLD_PRODUCT_U_M = "sample_u_m__v";
        public const string FLD_PRODUCT_QTY_PER_CASE = "quantity_per_case__v";
        public const string FLD_PRODUCT_QUANTITY_BOUND = "pricing_rule_quantity_bound__v";
        public const string FLD_PRODUCT_NO_DETAILS = "no_details__v";
        public const string FLD_PRODUCT_PARENT_ID = "parent_product__v";
        public const string FLD_PRODUCT_TYPE = "product_type__v";
        /// <summary>
        /// Same text as FLD_COMPANY_PRODUCT, declared again under the product group.
        /// </summary>
        public const string FLD_PRODUCT_COMPANY = "company_product__v";
        public const string FLD_PRODUCT_SORT = "sort_code__v";
        public const string FLD_PRICING_BOUND = "pricing_bound__v";
        public const string FLD_PRODUCT_IDENTIFIER = "product_identifier__v";
        public const string FLD_PRODUCT_BUNDLE = "bundle_pack__v";
        public const string FLD_PRODUCT_REQUIRE_DISCUSSION = "require_discussion__v";

        //Product Map Fields
        public const string FLD_PRODUCT_MAP = "product_map__v";
        public const string FLD_PROD_MAP_OBJECT = "object__v";
        public const string FLD_PROD_MAP_AVAILABLE_PICKLIST_VALUES = "available_picklist_values__v";
        public const string FLD_PROD_MAP_CONTROLLING_DETAIL_GROUP = "controlling_detail_group__v";
        public const string FLD_PROD_MAP_CONTROLLING_DETAIL_PRODUCT = "controlling_detail_product__v";
        public const string FLD_PROD_MAP_DEPENDENT_FIELD__V = "dependent_field__v";

        //Product Metrics
        public const string FLD_PRODUCT_METRICS_PRODUCTS = "products__v";

        // Documents       
        public const string FLD_DOCUMENTS_KEYWORD = "keyword__v";
        public const string FLD_DOCUMENTS_URL = "url__v";
        public const string FLD_DOCUMENTS_DETAIL_PRODUCT = "detail_product__v";
        public const string FLD_DOCUMENTS_TITLE = "title__v";
        public const string FLD_DOCUMENTS_TYPE = "type__v";
        /// <summary>
        /// A system field name with no suffix. FLD_DOC_ROLE_DOCUMENT_ID holds the same
        /// "document_id".
        /// </summary>
        public const string FLD_DOCUMENTS_DOCUMENT_ID = "document_id"; // This field is defined by the system
        public const string FLD_DOCUMENTS_PRESENTATION_TYPE = "presentation_type__v";
        public const string FLD_DOCUMENTS_STATUS = "status__v";
        public const string FLD_DOCUMENTS_BINDER = "binder__v";
        /// <summary>
        /// Starts with an underscore and ends in __x. FLD_COMPOSITEUPLOAD near the end aliases it.
        /// </summary>
        public const string FLD_COMPOSITE_UPLOAD = "_composite_upload__x";

        // Doc Role
        public const string FLD_DOC_ROLE_NAME = "role_name__sys";

        public const string VAL_DOC_ROLE_NAME_OWNER = "owner__v";
        public const string VAL_DOC_ROLE_NAME_VIEWER = "viewer__v";

        public const string FLD_DOC_ROLE_DOCUMENT_ID = "document_id"; // This field is defined by the system
        public const string FLD_DOC_ROLE_USER = "user__sys";

        // Orders
        public const string FLD_ORDER_DATETIME = "datetime__v";
        public const string FLD_ORDER_ORDER_NET_AMOUNT = "order_net_amount__v";
        public const string FLD_ORDER_ORDER_LIST_AMOUNT = "order_list_amount__v";
        public const string FLD_ORDER_Total_Discount =  "order_total_discount__v";
        public const string FLD_ORDER_ACCOUNT = "account__v";
        /// <summary>
        /// Same text as OBJ_ORDER_CAMPAIGN and FLD_PRICERULE_CAMPAIGN; the lookup field carries the
        /// name of the object it points to.
        /// </summary>
        public const string FLD_ORDER_CAMPAIGN = "order_campaign__v";
        public const string FLD_ORDER_DISCOUNT = "order_discount__v";
        public const string FLD_ORDER_DISCOUNT_RULE = "order_discount_rule__v";
        public const string FLD_ORDER_DATE = "order_date__v";
        public const string FLD_ORDER_ACCOUNT_ID = "account_id__v";
        public const string FLD_SHIP_TO_ADDRESS = "ship_to_address__v";
        public const string FLD_ORDER_BILL = "billing_address__v";
        public const string FLD_ORDER_TOTAL_QUANTITY = "order_total_quantity__v";
        public const string FLD_ORDER_ACCOUNT_GROUP = "account_group__v";
        public const string FLD_ORDER_WHOLE_SALER = "wholesaler__v";
        public const string FLD_ORDER_WARN = "warning__v";
        public const string FLD_ORDER_DELIV_WARN = "delivery_order_warning__v";
        public const string FLD_Order_Net_Amount_Rule = "order_net_amount_rule__v";
        public const string FLD_Best_Discount_Rule = "best_discount_rule__v";
        public const string FLD_Order_Total_Profit = "order_total_profit__v";
        public const string FLD_ORDER_DELIVERY_LOCATION = "delivery_location__v";
        public const string FLD_ORDER_WHOLESALER_PARTNER = "wholesaler_account_partner__v";
        public const string FLD_ORDER_PAYER = "payer__v";
        public const string FLD_ORDER_TOTAL_FREE = "order_free_goods__v";
        public const string FLD_ORDER_DELIVERY_RANK = "delivery_rank__v";
        public const string FLD_ORDER_PRICE_BOOK = "price_book__v";
        public const string FLD_ORDER_ASSORTMENT = "assortment__v";
        public const string FLD_ORDER_DELIVERY_PAYMENT = "delivery_payment__v";
        public const string FLD_ORDER_DELIVERY_PAYMENT_RULE = "delivery_payment_rule__v";
        public const string FLD_ORDER_LAST_IM = "last_inventory_monitoring__v";

        // Order Line
        public const string FLD_ORDER_LINE_NET_AMOUNT = "net_amount__v";
        public const string FLD_ORDER_LINE_LIST_AMOUNT = "list_amount__v";
        /// <summary>
        /// An alias of OBJ_ORDER, so the order line's lookup field is named "order__v" exactly like
        /// the order object.
        /// </summary>
        public const string FLD_ORDER_LINE_ORDER = OBJ_ORDER;
        public const string FLD_ORDER_LINE_PRODUCT = "product__v";
        public const string FLD_ORDER_LINE_QUANTITY = "quantity__v";
        public const string FLD_ORDER_LINE_UM = "u_m__v";
        public const string FLD_ORDER_LINE_FREE_GOODS = "free_goods__v";
        public const string FLD_ORDER_LINE_FREE_GOODS_RULE = "free_goods_rule__v";
        public const string FLD_ORDER_LINE_DISCOUNT = "line_discount__v";
        public const string FLD_ORDER_LINE_DISCOUNT_RULE = "line_discount_rule__v";
        public const string FLD_ORDER_LINE_LIST_PRICE_RULE = "list_price_rule__v";
        public const string FLD_ORDER_LINE_NET_PRICE_RULE = "net_price_rule__v";
        public const string FLD_ORDER_LINE_NET_PRICE = "net_price__v";
        public const string FLD_ORDER_LINE_BRAND_RULE = "brand_discount_rule__v";
        public const string FLD_ORDER_LINE_PRODUCT_GROUP_RULE = "group_discount_rule__v";
        public const string FLD_ORDER_LINE_ORDER_DISCOUNT_RULE = "order_discount_rule__v";
        public const string FLD_ORDER_LINE_ORDER_DISCOUNT = "order_discount__v";
        public const string FLD_ORDER_LINE_TOTAL_DISCOUNT = "total_discount__v";
        public const string FLD_ORDER_LINE_TOTAL_DISCOUNT_RULE = "total_discount_rule__v";
        public const string FLD_ORDER_LINE_RULE = "rule__v";
        public const string FLD_ORDER_LINE_WARN_LINE = "line_warning__v";
        public const string FLD_ORDER_LINE_WARN_BRAND = "brand_warning__v";
        public const string FLD_ORDER_LINE_WARN_GROUP = "group_warning__v";
        /// <summary>
        /// Follows a zvod_..._vod__c pattern rather than __v. The zvod_ prefixes near the end are a
        /// separate set.
        /// </summary>
        public const string FLD_ZVOD_PRODUCT_GROUP = "zvod_Product_Grouping_vod__c";
        public const string FLD_PRODUCT_GROUP = "product_group__v";
        public const string FLD_ORDER_LINE_BRAND_DISCOUNT = "brand_discount__v";
        public const string FLD_ORDER_LINE_GROUP_DISCOUNT = "group_discount__v";
        public const string FLD_PAYMENT = "payment__v";
        public const string FLD_Payment_Max = "payment_max__v";
        public const string FLD_Payment_Rule = "payment_rule__v";
        public const string FLD_ORDER_LINE_PAYMENT_GROUP = "payment_group__v";
        public const string FLD_Payment_Group_Rule = "payment_group_rule__v";
        public const string FLD_ORDER_LINE_PAYMENT_BRAND = "payment_brand__v";
        public const string FLD_Payment_Brand_Rule = "payment_brand_rule__v";
        public const string FLD_Total_Payment_Rule = "total_payment_rule__v";
        public const string FLD_Total_Payment = "total_payment__v";
        public const string FLD_Net_Amount_Rule = "net_amount_rule__v";
        public const string FLD_Final_Net_Price = "final_net_price__v";
        public const string FLD_Final_Net_Price_Rule = "final_net_price_rule__v";
        public const string FLD_Discount_Calculation_Path = "discount_calculation_path__v";
        /// <summary>
        /// PascalCase markers with no suffix, unlike the order line field names around them.
        /// </summary>
        public const string ORDER_LINE_NEW_SPLIT_SECTION = "NewSplitSection";
        public const string ORDER_LINE_NEW_SPLIT_FREE_GOODS = "NewSplitFreeGoods";
        public const string FLD_ORDER_LINE_BUNDLE_PACK_NAME = "bundle_pack_name__v";
        public const string FLD_ORDER_LINE_QTY_FROM_PACK = "quantity_from_pack__v";
        public const string FLD_ORDER_LINE_QTY_OVERRIDE = "quantity_override__v";
        public const string FLD_ORDER_LINE_SUGG_RETAIL = "suggested_retail_price__v";
        public const string FLD_Line_Best_Price_Rule = "line_best_price_rule__v";
        public const string FLD_Brand_Best_Price_Rule = "brand_best_price_rule__v";
        public const string FLD_Free_Good_Best_Price_Rule = "free_good_best_price_rule__v";
        public const string FLD_Suggested_Retail_Price_Rule = "suggested_retail_price_rule__v";
        public const string FLD_Suggested_Retail_Price = "suggested_retail_price__v";
        public const string FLD_Profit = "profit__v";


        // Order Campaign
        public const string FLD_ORDER_CAMPAIGN_BOUND = "order_campaign_bound__v";
        public const string FLD_ORDER_CAMPAIGN_ORDER_TYPE = "order_record_type__v";
        public const string FLD_ORDER_CAMPAIGN_ACCOUNT_TYPE = "account_type__v";
        public const string FLD_ORDER_CAMPAIGN_ACCOUNT_GROUP = "account_group__v";

        // Inventory Monitoring
        public const string FLD_INVENTORY_LINE_QTY = "inventory__v";
        public const string FLD_U_M = "u_m__v";
        public const string FLD_DATETIME = "datetime__v";
        /// <summary>
        /// An alias of OBJ_INVENTORY_MONITOR, so the inventory line's lookup field is named like
        /// the inventory monitoring object.
        /// </summary>
        public const string FLD_INVENTORY_LINE_INVENTORY = OBJ_INVENTORY_MONITOR;
        public const string FLD_Inventory_Monitoring_Date = "inventory_monitoring_date__v";
        public const string FLD_IM_LINE_RANK = "line_rank__v";
        public const string FLD_IM_RELATED_ORDER = "related_order__v";
        public const string FLD_INVENTORY_MONITORING_STATUS = "inventory_monitoring_status__v";

        // Pricing Rule
        public const string FLD_PRICERULE_PRODUCT = "product__v";
        public const string FLD_PRICERULE_ACCOUNT = "account__v";
        public const string FLD_PRICERULE_ACCOUNTGRP = "account_group__v";
        public const string FLD_PRICERULE_MINQTY = "quantity_min__v";
        public const string FLD_PRICERULE_MAXQTY = "quantity_max__v";
        public const string FLD_PRICERULE_THRESHOLD = "suggestion_threshold__v";
        public const string FLD_SUGGESTION_TEXT = "suggestion_text__v";
        public const string FLD_PRICERULE_DESCRIPTION = "rule_description__v";
        public const string FLD_PRICERULE_LISTPRICE = "list_price__v";
        public const string FLD_PRICERULE_NETPRICE = "net_price__v";
        public const string FLD_PRICERULE_NETPRICE_MIN = "net_price_min__v";
        public const string FLD_PRICERULE_DISCOUNT_OVERRIDE = "discount_override__v";
        public const string FLD_PRICERULE_DISCOUNT_OVERRIDE_MAX = "discount_override_max__v";
        public const string FLD_PRICERULE_CAMPAIGN = "order_campaign__v";
        public const string FLD_PRICERULE_FREEGOODS = "free_goods__v";
        public const string FLD_PRICERULE_FREEGOODS_MAX = "free_goods_max__v";
        public const string FLD_PRICERULE_COMPARISON = "comparison_type__v";
        public const string FLD_PRICERULE_LIMIT_BOUND = "limit_bound__v";
        public const string FLD_ACTIVE = "active__v";
        public const string FLD_PRICERULE_COMPARISON_PRODUCT = "comparison_product__v";
        public const string FLD_PRICERULE_CROSS_PRODUCT_RULE = "cross_product_rule__v";

        // Order Full Control Item
        public const string FLD_CONTRACT = "contract__v";
        public const string FLD_PRICE_BOOK = "price_book__v";

        //Call 2/ call2_product preferences
        public const string FLD_CALL_PRODUCT_PREFER_1 = "product_priority_1__v";
        /// <summary>
        /// Five numbered fields, product_priority_1__v to product_priority_5__v. Adding a sixth
        /// priority needs a new constant, since none is built from a counter.
        /// </summary>
        public const string FLD_CALL_PRODUCT_PREFER_2 = "product_priority_2__v";
        public const string FLD_CALL_PRODUCT_PREFER_3 = "product_priority_3__v";
        public const string FLD_CALL_PRODUCT_PREFER_4 = "product_priority_4__v";
        public const string FLD_CALL_PRODUCT_PREFER_5 = "product_priority_5__v";

        // Call 2 Fields
        public const string FLD_CALL_PARENT_CALL = "parent_call__v";
        public const string FLD_PRE_CALL_NOTES = "pre_call_notes__v";
        public const string FLD_CALL_TYPE = "call_type__v";
        public const string FLD_SAMPLE_CARD = "sample_card__v";
        public const string FLD_SAMPLE_SEND_CARD = "sample_send_card__v";
        public const string FLD_SAMPLE_CARD_RESAON = "sample_card_reason__v";
        public const string FLD_NOTE = "note__v";       
        public const string FLD_CALL_REMOTE_MEETING = "remote_meeting__v";
        /// <summary>
        /// Same text as OBJ_MS_TEAMS_REMOTE_MEETING, whose comment describes this call field.
        /// </summary>
        public const string FLD_CALL_MS_TEAMS_REMOTE_MEETING = "ms_teams_remote_meeting__v";
        public const string FLD_CALL_REMOTE_MEETING_TYPE = "remote_meeting_type__v";
        public const string FLD_CALL_COBROWSE_URL_PARTICIPANT = "cobrowse_url_participant__v";
        public const string FLD_CALL_TORTENEX_REMOTE_MEETING_ID = "tortenex_remote_meeting_id__v";
        public const string FLD_CALL_ZVOD_MEDICAL_DISCUSSION = "zvod_Medical_Discussion_vod__c";
        /// <summary>
        /// Ends in __vr, so EndsWithRelationshipSuffix returns true for it.
        /// </summary>
        public const string RL_CALL_REMOTE_MEETING = "remote_meeting__vr";
        public const string FLD_CALL_STATE_DISTRIBUTOR_ADDRESS_Id = "state_distributor_address_id__v";
        public const string FLD_CALL_SUBMITTED_BY_MOBILE = "submitted_by_mobile__v";
        public const string FLD_NEXT_CALL_NOTES = "next_call_notes__v";
        public const string FLD_CALL_MARK_COMPLETE_DATETIME = "call_mark_complete_datetime__v";

        //Call 2 Product Fields
        public const string FLD_PRODUCT = "product__v";
        public const string FLD_PRODUCT_CATALOG = "product_catalog__v";

        //Call 2 Target Fields
        public const string FLD_TARGET_CAMPAIGN = "campaign__v";
        public const string FLD_TARGET_ACCOUNT = "target_account__v";
        /// <summary>
        /// "Name" is capitalised with no suffix, unlike FLD_NAME ("name__v").
        /// </summary>
        public const string FLD_TARGET_NAME = "Name";

        //CAMPAIGN FIELDS
        public const string FLD_EXTERNAL_ID = "external_id__v";
        public const string FLD_DESCRIPTION = "description__v";
        public const string FLD_CAMPAIGN_END_DATE = "end_date__v";
        public const string FLD_CAMPAIGN_NAME = "name__v";
        public const string FLD_CAMPAIGN_START_DATE = "start_date__v";
        public const string FLD_KEYWORDS = "keywords__v";

        //Presentation Group Fields
        public const string ALL = "All";
        /// <summary>
        /// Display words; ALL_VOD ("All_vod"), TERR_ALL ("all") and APPLIES_TO_ALL ("all__v") are
        /// all different strings.
        /// </summary>
        public const string UNASSIGNED = "Unassigned";

        //SIGNATURE PAGE
        public const string FLD_SIGNATURE_PAGE_DISPLAY_NAME = "signature_page_display_name__v";
        public const string FLD_SHIP_TO_LOCATION = "ship_to_location__v";

        //Suggestions
        public const string FLD_SUGGESTION = "suggestion__v";
        public const string FLD_SUGGESTION_TITLE = "suggestion_title__v";
        public const string FLD_SUGGESTION_REASON = "suggestion_reason__v";

        // Create - EXTERNAL ATTENDEE
        public const string FLD_MOBILE_LAST_MODIFIED_DATETIME = "mobile_last_modified_datetime__v";

        //EXPENSE TYPE
        public const string FLD_EXPENSE_TYPE = "expense_type__v";
        /// <summary>
        /// Date of a call expense (expense__v.transaction_date__v).
        /// </summary>
        public const string FLD_TRANSACTION_DATE = "transaction_date__v";

        //EXPENSE
        public const string FLD_EXPENSE_TRANSACTION_DATE = "transaction_date__v";

        //CALL2 EM EVENT
        public const string ATTENDEE_SPECIFIC_FIELD_SECTION_NAME = "attendee_specific_fields__c";

        //Call2Discussion
        public const string DEFAULT_CALL_DISCUSSION_ACCOUNT_TACTIC_PARAM = "DEFAULT_CALL_DISCUSSION_ACCOUNT_TACTIC";
        public const string FLD_CALL_CLM = "clm__v";
        /// <summary>
        /// These call fields end in _vod__x, a different suffix from __v.
        /// </summary>
        public const string FLD_CALL_RESTRICTED_PRODUCT = "Restricted_Product_Names_vod__x";
        public const string FLD_CALL_SEGMENTATIONS = "Segmentations_vod__x";
        public const string FLD_CALL_TSF_ALLOWED_PROD = "Tsf_Allowed_Products_vod__x";
        public const string FLD_CALL_REMOTE_CLM_PARTICIPANT_URL = "remote_clm_participant_url__v";
        public const string FLD_CALL_REMOTE_CLM_PRESENTER_URL = "remote_clm_presenter_url__v";
        public const string FLD_CALL_REMOTE_CLM_ID = "remote_clm_id__v";
        public const string FLD_CALL_REMOTE_CLM_UUID = "remote_clm_uuid__v";

        // Account
        public const string FLD_ASSIGNED_TO = "assigned_to__v";
        public const string FLD_ACCOUNT_GENDER = "gender__v";
        public const string FLD_ACCOUNT_GROUP = "account_group__v";
        public const string FLD_ACCOUNT_ORDER_TYPE = "order_type__v";
        public const string FLD_ACCOUNT_DEF_ORDER_TYPE = "default_order_type__v";
        public const string FLD_ACCOUNT_NO_ORDER = "no_orders__v";
        public const string FLD_ACCOUNT_FORMATTED_NAME = "formatted_name__v";
        public const string FLD_ACCOUNT_FURIGANA = "furigana__v";
        public const string FLD_ACCOUNT_IDENTIFIER = "account_identifier__v";
        public const string FLD_ACCOUNT_NPI = "npi__v";
        public const string FLD_PREFERRED_NAME = "preferred_name__v";
        public const string FLD_CREDENTIALS = "credentials__v";
        public const string FLD_SALUTATION = "salutation__v";
        public const string FLD_CALL_REMINDER = "call_reminder__v";
        public const string FLD_SEGMENTATIONS = "segmentations__v";
        public const string FLD_SPECIALTY_1 = "specialty_1__v";
        public const string FLD_DO_NOT_CALL = "do_not_call__v";
        public const string FLD_ACCOUNT_ISPERSON = "ispersonaccount__v";
        public const string FLD_ACCOUNT_EMAIL_OPT_TYPE = "approved_email_opt_type__v";
        public const string FLD_ACCOUNT_SEARCH_LASTFIRST = "account_search_lastfirst__v";
        public const string FLD_ACCOUNT_SEARCH_FIRSTLAST = "account_search_firstlast__v";
        public const string FLD_ACCOUNT_IM_TYPE = "inventory_monitoring_type__v";
        public const string FLD_ACCOUNT_DEF_IM_TYPE = "default_inventory_monitoring_type__v";
        public const string FLD_ACCOUNT_PDRP_Opt_Out = "pdrp_opt_out__v";
        public const string FLD_ACCOUNT_PDRP_Opt_Out_Date = "pdrp_opt_out_date__v";
        public const string FLD_ACCOUNT_RESTRICTED_PRODUCTS = "restricted_products__v";
        public const string FLD_ACCOUNT_CREDENTIALS = "account_credentials__v";
        /// <summary>
        /// Same text as FLD_SALUTATION. FLD_ACCOUNT_SPECIALTY_1 likewise repeats FLD_SPECIALTY_1.
        /// </summary>
        public const string FLD_ACCOUNT_SALUTATION = "salutation__v";
        public const string FLD_ACCOUNT_OVERVIEW_LAYOUT_STATUS = "overview_layout_status__v";
        public const string FLD_ACCOUNT_PERSON_EMAIL = "email_cda__v";
        public const string FLD_ACCOUNT_SPECIALTY_1 = "specialty_1__v";
        public const string FLD_ACCOUNT_GROUP_SPECIALTY_2 = "group_specialty_2__v";
        public const string FLD_ACCOUNT_GROUP_SPECIALTY_1 = "group_specialty_1__v";
        public const string FLD_ACCOUNT_SPECIALTY_2 = "specialty_2__v";


        /// <summary>
        /// Lower-case "all", which differs from ALL ("All") and ALL_VOD ("All_vod") under exact
        /// comparison.
        /// </summary>
        public const string TERR_ALL = "all"; //for Able config purpose

        //Approved Document
        public const string FLD_APPROVED_DOCUMENT_STATUS = "approved_document_status__v";
        public const string APPROVED_DOCUMENT_STATUS_APPROVED = "approved__v";
        public const string APPROVED_DOCUMENT_STATUS_STAGED = "staged__v";

        // Affiliation

        public const string FLD_CHILD_AFFILIATION = "child_affiliation__v";
        public const string FLD_FROM_ACCOUNT = "from_account__v";
        public const string FLD_TO_ACCOUNT = "to_account__v";

        // Flds
        public const string FLD_AFFILIATION_ROLE = "role__v";
        public const string FLD_AFFILIATION_INFLUENCE = "influence__v";
        public const string FLD_AFFILIATION_PARENT = "parent__v";
        public const string FLD_AFFILIATION_COMMENTS = "comments__v";
        public const string FLD_AFFILIATION_DISABLE_TRIGGER = "disable_trigger__v";

        public const string FLD_TO_ACCOUNT_AFFILIATION_COUNT = "to_account_affiliation_count__v";
        public const string FLD_FROM_PERSON = "from_person__v";
        public const string FLD_TO_PERSON = "to_person__v";
        public const string FLD_THERAPEUTIC_AREA = "therapeutic_area__v";
        public const string FLD_RELATIONSHIP_STRENGTH = "relationship_strength__v";
        public const string FLD_AFFILIATION_ACCOUNT = "account__v";
        public const string FLD_AFFILIATION_CONTACT = "contact__v";
        /// <summary>
        /// Ends in __vr, so EndsWithRelationshipSuffix treats it as a relationship name.
        /// </summary>
        public const string REL_KEY_STAKEHOLDERS = "key_stakeholder__vr";
        /// <summary>
        /// A member of ACCOUNT_PHONE_FIELDS, the only entry there given through a constant.
        /// </summary>
        public const string FLD_OFFICE_PHONE_CDA = "office_phone_cda__v";
        public const string FLD_TO_ACCOUNT_NAME = "to_account_name__v"; // Formula Field
        public const string FLD_TO_ACCOUNT_RECORD_TYPE = "to_account_record_type__v"; // Formula Field

        //Key Message
        public const string FLD_KEY_MESSAGE_STATUS = "key_message_status__v";
        public const string FLD_KEY_MSG_DISPLAY_ORDER = "display_order__v";
        public const string FLD_KEY_MSG_MEDIA_FILE_NAME = "media_file_name__v";
        public const string FLD_KEY_MSG_SHARED_RESOURCE = "shared_resource__v";
        public const string FLD_KEY_MSG_IS_SHARED_RESOURCE = "is_shared_resource__v";
        public const string FLD_KEY_MSG_Vault_External_Id = "vault_external_id__v";

        //Call Key Message
        public const string FLD_CALL_KEY_CLM_PRESENTATION = "clm_presentation__v";
        /// <summary>
        /// FLD_MCAL_PRESENTATION_BINDER and FLD_CALLOBJECTIVE_PRESENTATION_BINDER alias this
        /// constant, and the MCAL and slide fields alias its neighbours. A change here renames the
        /// field for all of them.
        /// </summary>
        public const string FLD_CALL_KEY_PRESENTATION_BINDER = "presentation_binder__v";
        public const string FLD_CALL_KEY_KEYMESSAGE = "key_message__v";
        public const string FLD_CALL_KEY_SLIDE_DOCUMENT = "slide_document__v";
        public const string FLD_CALL_KEY_MSG_SHARE_CHANNEL = "share_channel__v";

        //Picklist values
        public const string PICKLIST_KEYMESSAGE_TARGET_PLATFORM_SALESFORCE = "salesforce__v";
        /// <summary>
        /// HTML_REPORT_TARGET_PLATFORM_SALESFORCE and HTML_REPORT_TARGET_PLATFORM_VAULT hold these
        /// same two strings.
        /// </summary>
        public const string PICKLIST_KEYMESSAGE_TARGET_PLATFORM_VAULT = "vault__v";

        // Tortenex system Fields
        public const string SYS_FLD_CURRENCY = "CurrencyIsoCode";
        public const string SYS_FLD_RECORDTYPE = "object_type__v";
        /// <summary>
        /// "id" is also the text of FLD_ID and ALIGN_ID, and this constant is the first entry of
        /// AccountFields.
        /// </summary>
        public const string SYS_FLD_ID = "id";
        /// <summary>
        /// PascalCase with no suffix, so it is matched exactly as written.
        /// </summary>
        public const string SYS_FLD_MAYEDIT = "MayEdit";
        public const string SYS_FLD_LOCAL_CURRENCY = "local_currency__sys";

        //Engage Field
        public const string FLD_LOCK = "lock__v";
        /// <summary>
        /// The only member of HiddenFields. FLD_DOCUMENTS_STATUS holds the same text.
        /// </summary>
        public const string FLD_STATUSV = "status__v";
        public const string FLD_ENTITY_REFERENCE_ID = "entity_reference_id__v";
        public const string FLD_ACCOUNT = "account__v";
        public const string FLD_ACCOUNT_NAME = "account_name__v";

        public const string FLD_COLOR = "color__v";
        public const string FLD_DEFAULT = "default__v";
        public const string FLD_START_DATE = "start_date__v";
        public const string FLD_START_DATE_TIME = "start_datetime__v";
        public const string FLD_END_DATE = "end_date__v";
        public const string FLD_SUBMITTED_BY_MOBILE = "submitted_by_mobile__v";
        /// <summary>
        /// A member of AccountFields. The address, campaign, coaching report and account plan name
        /// fields repeat "name__v" as separate literals.
        /// </summary>
        public const string FLD_NAME = "name__v";
        public const string FLD_STATUS_ACTIVE = "active__v";
        public const string FLD_STATUS_INACTIVE = "inactive__v";

        //Documents
        public const string FLD_LIFECYCLE = "lifecycle__v";
        public const string FLD_VAL_LIFECYCLE_CRM_CONTENT = "crm_content_lifecycle__v"; // Not currently used
        public const string FLD_VAL_LIFECYCLE_CUSTOM_PRESENTATION = "custom_presentation__v";  // Used to filter custom presentation
        public const string FLD_LIFECYCLE_STATE = "state__v";
        /// <summary>
        /// A member of DataFeedDefaultValueFields only, not of SkipRequiredCheckFields.
        /// </summary>
        public const string FLD_GLOBAL_ID = "global_id__sys";

        //Address
        public const string FLD_ADDR_NAME = "name__v";
        public const string FLD_ADDR_MAP = "map__v";
        public const string FLD_ADDR_ZIP_4 = "zip_4__v";
        /// <summary>
        /// A member of ADDR_PHONE_FIELDS together with phone_cda__v.
        /// </summary>
        public const string FLD_ADDR_PHONE_2 = "phone_2__v";
        public const string FLD_ADDR_FAX_2 = "fax_2__v";
        public const string FLD_ADDR_COUNTRY = "country__v";
        public const string FLD_ADDR_STATE = "state_province__v";
        public const string FLD_ADDR_SAMPLE_SEND = "sample_send_status__v";
        public const string FLD_ADDR_INACTIVE = "inactive__v";
        public const string FLD_ADDR_LICENSE = "license__v";
        public const string FLD_ADDR_LICENSE_STATUS = "license_status__v";
        public const string FLD_ADDR_EXPIRATION_DATE = "license_expiration_date__v";
        public const string FLD_ADDR_License_Valid_To_Sample = "license_valid_to_sample__v";
        public const string FLD_ADDR_MAILING = "mailing__v";
        public const string FLD_ADDR_CONTROLLED = "controlled_address__v";
        public const string FLD_ADDR_CONTROLLING = "controlling_address__v";
        public const string FLD_ADDR_CDS = "cds__v";
        public const string FLD_ADDR_CDS_EXPIRATION_DATE = "cds_expiration_date__v";
        public const string FLD_ADDR_CDS_Status = "cds_status__v";
        public const string FLD_ADDR_Network_License_Entity_ID_vod__c = "network_license_entity_id__v";
        public const string FLD_ADDR_Network_DEA_Entity_ID_vod__c = "network_dea_entity_id__v";
        public const string FLD_ADDR_ACCOUNT = "account__v";
        // call_clickStream
        public const string FLD_CLICKSTREAM_VERSION = "version__v";
        public const string FLD_CLICKSTREAM_PARENTID = "parentid__v";
        public const string FLD_CLICKSTREAM_AUXILLARYID = "auxillaryid__v";
        public const string FLD_CLICKSTREAM_REVISION = "revision__v";
        public const string FLD_CLICKSTREAM_KEY_MESSAGE = "key_message__v";
        public const string FLD_CLICKSTREAM_SLIDE_DOCUMENT = "slide_document__v";

        //Multichannel Activity Detail Fields
        public const string FLD_MCAL_CLM_PRESENTATION = FLD_CALL_KEY_CLM_PRESENTATION;
        public const string FLD_MCAL_PRESENTATION_BINDER = FLD_CALL_KEY_PRESENTATION_BINDER;
        public const string FLD_MCAL_DETAIL_GROUP_VEXTERNAL_ID = "detail_group_vexternal_id__v";
        public const string FLD_MCAL_DETAIL_GROUP = "detail_group__v";
        public const string FLD_MCAL_ENTITY_REFERENCE_KM_ID = "entity_reference_km_id__v";
        public const string FLD_MCAL_EVENT_TYPE = "event_type__v";
        public const string FLD_MCAL_KEY_MESSAGE_VEXTERNAL_ID = "key_message_vexternal_id__v";
        public const string FLD_MCAL_KEY_MESSAGE_VERSION = "key_message_version__v";
        public const string FLD_MCAL_KEY_MESSAGE = "key_message__v";
        public const string FLD_MCAL_SLIDE_DOCUMENT = FLD_CALL_KEY_SLIDE_DOCUMENT;
        public const string FLD_MCAL_MOBILE_ID = "mobile_id__v";
        public const string FLD_MCAL_MULTICHANNEL_ACTIVITY = "multichannel_activity__v";
        public const string FLD_MCAL_PRODUCT_VEXTERNAL_ID = "product_vexternal_id__v";
        public const string FLD_MCAL_PRODUCT = "product__v";
        public const string FLD_MCAL_RECORDTYPE = "object_type__v";
        public const string FLD_MCAL_SHARE_CHANNEL = FLD_CALL_KEY_MSG_SHARE_CHANNEL;

        // Multichannel Activity
        public const string FLD_MCA_REMOTE_CLM_PARTICIPANT_URL = FLD_CALL_REMOTE_CLM_PARTICIPANT_URL;
        public const string FLD_MCA_REMOTE_CLM_PRESENTER_URL = FLD_CALL_REMOTE_CLM_PRESENTER_URL;
        public const string FLD_MCA_REMOTE_CLM_ID = FLD_CALL_REMOTE_CLM_ID;
        public const string FLD_MCA_REMOTE_CLM_UUID = FLD_CALL_REMOTE_CLM_UUID;

        public const string FLD_MC_CONSENT_RESTRICTED_TO__V = "consent_restricted_to__v";

        //CLM
        public const string FLD_CLM_TRAINING = "training__v";
        public const string FLD_CLM_HIDDEN = "hidden__v";
        public const string FLD_CLM_PARENTID = "parentid__v";
        public const string FLD_CLM_MEDIA_FILE_NAME = "media_file_name__v";
        public const string FLD_CLM_START_DATE = "start_date__v";
        public const string FLD_CLM_END_DATE = "end_date__v";
        public const string FLD_CLM_DIRECTORY = "directory__v";
        /// <summary>
        /// These two end in _vod__c, a different suffix from the __v CLM fields around them.
        /// </summary>
        public const string FLD_CLM_IS_VALID_FILE_STRUCTURE = "IsValidFileStructure_vod__c";
        public const string FLD_CLM_MEDIA_TYPE = "MediaContentType_vod__c";
        public const string FLD_CLM_TYPE = "type__v";
        /// <summary>
        /// An alias of FLD_CLM_PRESENTATION_STATUS.
        /// </summary>
        public const string FLD_CLM_STATUS = FLD_CLM_PRESENTATION_STATUS;
        public const string FLD_CLM_PRODUCT = "product__v";
        public const string FLD_CLM_PRESENTATION_ID = "presentation_id__v";
        public const string FLD_CLM_DESCRIPTION = "description__v";
        public const string FLD_CLM_CDN_PATH = "cdn_path__v";
        public const string FLD_CLM_ID = "clm_id__v";
        public const string FLD_CLM_TARGET_PLATFORM = "target_platform__v";
        public const string FLD_CLM_CUSTOM_REACTION = "custom_reaction__v";
        public const string FLD_CLM_DISABLE_ACTIONS = "disable_actions__v";
        public const string FLD_CLM_IOS_RESOLUTION = "ios_resolution__v";
        public const string FLD_CLM_IOS_VIEWER = "ios_viewer__v";
        public const string FLD_CLM_IS_SHARED_RESOURCE = "is_shared_resource__v";
        public const string FLD_CLM_ISI_DOCUMENT = "isi_document__v";
        public const string FLD_CLM_PI_DOCUMENT = "pi_document__v";
        /// <summary>
        /// An alias of FLD_KEYWORDS ("keywords__v").
        /// </summary>
        public const string FLD_CLM_KEYWORDS = FLD_KEYWORDS;
        public const string FLD_CLM_MEDIA_FILE_CRC = "media_file_crc__v";
        public const string FLD_CLM_MEDIA_FILE_SIZE = "media_file_size__v";
        public const string FLD_CLM_MEDIA_TYPE_V = "media_type__v";
        public const string FLD_CLM_RENDITION_MD5 = "rendition_md5__v";
        public const string FLD_CLM_SHARED_RESOURCE = "shared_resource__v";
        public const string FLD_CLM_HQ_SLIDE_NOTES = "hq_slide_notes__v";
        public const string FLD_CLM_SLIDE_NOTES_VERSION = "slide_notes_version__v";
        /// <summary>
        /// An object name kept among the CLM field names, beside the slide notes fields.
        /// </summary>
        public const string OBJ_SLIDE_NOTES = "slide_notes__v";
        public const string FLD_CLM_SLIDE_VERSION = "slide_version__v";
        public const string FLD_CLM_URL = "url__v";
        public const string FLD_CLM_VAULT_DNS = "vault_dns__v";
        public const string FLD_CLM_VAULT_DOC_ID = "vault_doc_id__v";
        public const string FLD_CLM_VAULT_EXTERNAL_ID = "vault_external_id__v";
        public const string FLD_CLM_VAULT_GUID = "vault_guid__v";
        public const string FLD_CLM_VAULT_LAST_MODIFIED_DATE_TIME = "vault_last_modified_date_time__v";

        //presentation
        public const string CLM_FOLDER = @"vod\Media\";
        public const string CLM_SHOW_KEY_MESSAGE_INFO_PAGE_TYPE = "KeyMsgInfo";

        // CLM Presentation
        public const string FLD_CLM_PRESENTATION_TYPE = "type__v";
        public const string VAL_CLM_PRESENTATION_TYPE_HQ = "hq__v";
        public const string VAL_CLM_PRESENTATION_TYPE_CUSTOM = "custom__v";
        public const string VAL_CLM_PRESENTATION_TYPE_TRANSACTIONAL = "transactional__v";

        public const string DOC_TYPE_SLIDE = "slide__v";
        public const string DOC_TYPE_PRESENTATION = "presentation__v";
        public const string DOC_TYPE_SHARED_RESOURCE = "shared_resource__v";

        public const string REL_TYPE_SHARED_RESOURCE = "related_shared_resource__v";
        public const string REL_TYPE_SUB_PRESENTATION = "related_sub_presentation__v";

        public const string FLD_CLM_PRESENTATION_PRODUCT_NAME = "Product_Name_vod__x";
        public const string FLD_CLM_PRESENTATION_NAME = "name__v";
        public const string FLD_CLM_PRESENTATION_DESCRIPTION = "description__v";
        public const string FLD_CLM_PRESENTATION_KEYWORDS = "keywords__v";
        public const string FLD_CLM_PRESENTATION_CONTENT_CHANNEL = "content_channel__v";

        public const string FLD_PRESENTATION_TOTAL_SLIDES = "total_slides__v";
        /// <summary>
        /// Same text as SYS_FLD_LOCAL_CURRENCY, declared again.
        /// </summary>
        public const string FLD_LOCAL_CURRENCY = "local_currency__sys";

        /// <summary>
        /// These two alias STATUS_APPROVED and STATUS_STAGED, so a CLM presentation status change
        /// follows the general status values.
        /// </summary>
        public const string CLM_PRESENTATION_STATUS_APPROVED = STATUS_APPROVED;
        public const string CLM_PRESENTATION_STATUS_STAGED = STATUS_STAGED;

        //CLM Slides
        public const string FLD_CLM_SLIDE_PRESENTATION_ID = FLD_CALL_KEY_CLM_PRESENTATION;
        public const string FLD_CLM_SLIDE_KEYMESSAGE_ID = "key_message__v";
        public const string FLD_CLM_SLIDE_DISPLAY_ORDER = "display_order__v";
        public const string FLD_CLM_SLIDE_SUBPRESENTATION_ID = "sub_presentation__v";
        public const string FLD_CLM_SLIDE_MANDATORY_SLIDES = "mandatory_slides__v";

        //CLM Slide Media Type
        public const string CLM_SLIDE_MEDIA_TYPE_POWERPOINT = "pptx";
        /// <summary>
        /// Slide media types are short lower-case tokens with no suffix, not __v values.
        /// </summary>
        public const string CLM_SLIDE_MEDIA_TYPE_PDF = "pdf";
        public const string CLM_SLIDE_MEDIA_TYPE_HTML = "html";
        public const string CLM_SLIDE_MEDIA_TYPE_IMG = "img";
        public const string CLM_SLIDE_MEDIA_TYPE_VIDEO = "video";

        //CLM Key Message Media Type
        public const string CLM_KEY_MESSAGE_MEDIA_TYPE_WEBSITE = "website__v";

        // CLM Preferences
        public const string FLD_LABEL = "label__v";
        public const string FLD_CONTENT_PREFERENCE_CLM_PRESENTATION = "clm_presentation__v";
        public const string FLD_External_Id = "external_id__v";

        /// <summary>
        /// The label, favourite and hidden-slide record type values are all content_preference__v
        /// object types, each with its own pair of bound and unbound fields.
        /// </summary>
        public const string VAL_CONTENT_PREFERENCE_RECORD_TYPE_CLM_PRESENTATION_LABELS = "clm_presentation_label__v";
        public const string VAL_CONTENT_PREFERENCE_RECORD_TYPE_CLM_PRESENTATION_FAVORITES = "clm_presentation_favorite__v";
        public const string FLD_CONTENT_PREFERENCE_PRESENTATION_VEXTERNAL_ID = "presentation_vexternal_id__v";
        public const string FLD_CONTENT_PREFERENCE_PREFERENCE_DOCUMENT = "preference_document__v";
        public const string FLD_CONTENT_PREFERENCE_PREFERENCE_DOCUMENT_UNBOUND = "preference_document_unbound__v";

        public const string VAL_CONTENT_PREFERENCE_RECORD_TYPE_CLM_HIDDEN_SLIDE = "clm_hidden_slide__v";
        public const string FLD_CONTENT_PREFERENCE_HIDDEN_SLIDE = "hidden_slide__v";
        public const string FLD_CONTENT_PREFERENCE_HIDDEN_SLIDE_UNBOUND = "hidden_slide_unbound__v";

        //Directory
        public const string FLD_DIRECTORY_LEVEL = "level__v";
        public const string FLD_DIRECTORY_PARENT_DIRECTORY = "parent_directory__v";
        public const string FLD_DIRECTORY_DISPLAY_ORDER = "display_order__v";

        //Medical Inquiry
        public const string FLD_MI_GROUPIDENTIFIER = "group_identifier__v";
        public const string FLD_MI_DELIVERYMETHOD = "delivery_method__v";
        public const string FLD_MI_INQUIRY_TEXT = "inquiry_text__v";
        public const string FLD_MI_PRODUCT = "product__v";
        public const string FLD_MI_DISCLAIMER = "disclaimer__v";
        public const string FLD_MI_STATE_PROVINCE = "state_province__v";

        //Medical Inquiry Fulfillment
        public const string FLD_MIFR_ADDRESS_LINE_1 = "address_line_1__v";
        /// <summary>
        /// Together with the city, state, zip and country fields below, these make up
        /// MIFR_ADDRESS_FIELDS. FLD_MIFR_ADDRESS, the phone, fax and email fields and the
        /// interaction field are not in that list.
        /// </summary>
        public const string FLD_MIFR_ADDRESS_LINE_2 = "address_line_2__v";
        public const string FLD_MIFR_ADDRESS = "address__v";
        public const string FLD_MIFR_CITY = "city__v";
        public const string FLD_MIFR_STATE = "state_province__v";
        public const string FLD_MIFR_ZIP = "zip__v";
        public const string FLD_MIFR_COUNTRY = "country__v";
        public const string FLD_MIFR_EMAIL = "email__v";
        public const string FLD_MIFR_PHONE_NUMBER = "phone_number__v";
        public const string FLD_MIFR_FAX_NUMBER = "fax_number__v";
        public const string FLD_MIFR_INTERACTION = "interaction__v";

        public const string FLD_MI_DELIVERY_METHOD_FLD_CONTROL = "delivery_method_field_control__v";
        public const string FLD_MI_MULTI_PRODUCT_INQUIRIES_FLD_CONTROL = "multiple_product_inquiries_field_control__v";
        public const string FLD_MI_SAVE_FLD_CONTROL = "medical_inquiry_save__v";

        public const string FLD_MIFR_DELIVERYMETHOD = "mifr_delivery_method__v";

        //Documented Interest
        public const string FLD_DI_SCIENTIFIC_INTEREST = "scientific_interest__v";
        public const string FLD_DI_DOCUMENTED_INTEREST_TEXT = "documented_interest_text__v";
        public const string FLD_DI_CALCULATED_EXPIRATION_DATE = "calculated_expiration__v";
        public const string FLD_DI_INTEREST_CATEGORY = "interest_category__v";
        public const string FLD_DI_DOCUMENTED_INTEREST_STATUS = "documented_interest_status__v";
        /// <summary>
        /// "new__v" differs from CASE_STATE_NEW ("new_state__v").
        /// </summary>
        public const string DI_STATUS_NEW = "new__v";

        //Scientific Interest
        public const string FLD_SI_DI_EXPIRATION_DURATION = "di_expiration_duration__v";
        public const string FLD_SI_INTEREST_CATEGORY = "interest_category__v";

        //Coaching Report
        public const string FLD_COACH_RPT_MANAGER = "manager__v";
        public const string FLD_COACH_RPT_EMPLOYEE = "employee__v";
        public const string FLD_COACH_RPT_STATUS = "coaching_report_status__v";
        public const string FLD_COACH_RPT_REVIEWDATE = "review_date__v";
        public const string FLD_COACH_RPT_NAME = "name__v";
        public const string FLD_PRODUCT_BOUND = "product_bound__v";
        public const string FLD_TEMPLATE_NAME = "template_name__v";

        //contract
        public const string FLD_CONTRACT_AGREEMENT = "agreement__v";
        //contract Line
        public const string FLD_CONTRACT_LINE_OM_LIST_AMT_ACH_ = "om_list_amount_achieved__v";
        /// <summary>
        /// Each measure (list amount, net amount, quantity) has achieved, remaining and target
        /// fields, giving nine names in all.
        /// </summary>
        public const string FLD_CONTRACT_LINE_OM_LIST_AMT_REM = "om_list_amount_remaining__v";
        public const string FLD_CONTRACT_LINE_OM_LIST_AMT_TAR = "om_list_amount_target__v";
        public const string FLD_CONTRACT_LINE_OM_NET_AMT_ACH = "om_net_amount_achieved__v";
        public const string FLD_CONTRACT_LINE_OM_NET_AMT_REM = "om_net_amount_remaining__v";
        public const string FLD_CONTRACT_LINE_OM_NET_AMT_TAR = "om_net_amount_target__v";
        public const string FLD_CONTRACT_LINE_OM_QTY_ACH = "om_quantity_achieved__v";
        public const string FLD_CONTRACT_LINE_OM_QTY_REM = "om_quantity_remaining__v";
        public const string FLD_CONTRACT_LINE_OM_QTY_TAR = "om_quantity_target__v";

        public const string MASTER_RECTYPE = "012000000000000AAA";

        public const string EVENT_SELECTION_CHANGED = "SelectionChanged";
        public const string EVENT_CLICKED = "Click";

        public const string ALL_VOD = "All_vod";

        /// <summary>
        /// Folds at compile time to "; ", a semicolon followed by one space.
        /// </summary>
        public const string MSG_SEPERATOR = ";" + " ";

        public const string FLD_SIGNATURE_DATE = "signature_date__v";

        public const string FLD_MOBILE_ID = "mobile_id__v";
        public const string FLD_REQUEST_RECEIPT = "request_receipt__v";
        public const string FLD_REQUEST_EMAIL = "receipt_email__v";
        /// <summary>
        /// Same text as OBJ_CALL_OBJECTIVE, declared under another name.
        /// </summary>
        public const string TABLE_CALL_OBJECTIVE = "call_objective__v";

        public const string FLD_ORDER_DELIVERY_DATE = "delivery_date__v";
        /// <summary>
        /// FLD_CALL2 near the end aliases this constant, and its value is the call object name
        /// OBJ_CALL repeated.
        /// </summary>
        public const string FLD_CALL = "call2__v";
        public const string FLD_CO_NAME = "name__v";
        public const string FLD_CO_DATE = "date__v";
        public const string FLD_DELIVERY_METHOD = "delivery_method__v";
        public const string FLD_CO_COMPLETED = "completed_flag__v";
        public const string FLD_CO_ACCOUNT = "account__v";
        public const string FLD_CO_FROM_DATE = "from_date__v";
        public const string FLD_CO_TO_DATE = "to_date__v";
        public const string FLD_ORDER_PARENT_ORDER = "parent_order__v";
        public const string FLD_ORDER_IS_MASTER_ORDER = "master_order__v";
        public const string FLD_ORDER_IS_DELIVERY_ORDER = "delivery_order__v";
        /// <summary>
        /// The seven FLD_ORDER_SHIP_ names form SHIP_ADDRESSES. FLD_SHIP_Zip and FLD_SHIP_Zip4
        /// further down are ship_zip__v and ship_zip_4__v, which differ from the
        /// ship_postal_code__v pair here.
        /// </summary>
        public const string FLD_ORDER_SHIP_LINE_1 = "ship_address_line_1__v";
        public const string FLD_ORDER_SHIP_LINE_2 = "ship_address_line_2__v";
        public const string FLD_ORDER_SHIP_CITY = "ship_city__v";
        public const string FLD_ORDER_SHIP_STATE = "ship_state__v";
        public const string FLD_ORDER_SHIP_COUNTRY = "ship_country__v";
        public const string FLD_ORDER_SHIP_POSTAL = "ship_postal_code__v";
        public const string FLD_ORDER_SHIP_POSTAL_4 = "ship_postal_code_4__v";
        /// <summary>
        /// The seven FLD_ORDER_BILLING_ names form BILL_ADDRESSES, mirroring the ship fields one
        /// for one.
        /// </summary>
        public const string FLD_ORDER_BILLING_LINE_1 = "billing_address_line_1__v";
        public const string FLD_ORDER_BILLING_LINE_2 = "billing_address_line_2__v";
        public const string FLD_ORDER_BILLING_CITY = "billing_city__v";
        public const string FLD_ORDER_BILLING_STATE = "billing_state__v";
        public const string FLD_ORDER_BILLING_COUNTRY = "billing_country__v";
        public const string FLD_ORDER_BILLING_POSTAL = "billing_postal_code__v";
        public const string FLD_ORDER_BILLING_POSTAL_4 = "billing_postal_code_4__v";

        //event attendee
        /// <summary>
        /// total_expense_attendees_count__v
        /// </summary>
        public const string FLD_Total_Expense_Attendees_Count = "total_expense_attendees_count__v";
        /// <summary>
        /// incurred_expense__v
        /// </summary>
        public const string FLD_Incurred_Expense = "incurred_expense__v";
        /// <summary>
        /// expense_attendee_type__v
        /// </summary>
        public const string FLD_Expense_Attendee_Type = "expense_attendee_type__v";
        /// <summary>
        /// expense_amount__v
        /// </summary>
        public const string FLD_Expense_Amount = "expense_amount__v";
        /// <summary>
        /// amount__v
        /// </summary>
        public const string FLD_Amount = "amount__v";
        /// <summary>
        /// prerequisite__v
        /// </summary>
        public const string FLD_PREREQUISITE = "prerequisite__v";
        /// <summary>
        /// non_executable__v
        /// </summary>
        public const string FLD_NON_EXECUTABLE = "non_executable__v";
        /// <summary>
        /// delivery_quantity__v
        /// </summary>
        public const string FLD_ORDER_LINE_DELIVERY_QUANTITY = "delivery_quantity__v";

        /// <summary>
        /// A class name rather than a field or object name.
        /// </summary>
        public const string VMBASECLASS = "VMBase";
      
        //Andriod Deprecated Content
        public const string OBJ_MY_SETUP_PRODUCTS = "my_setup_products__v";

        //My Setup products
        public const string FLD_FAVORITE = "favorite__v";
        public const string FLD_DETAIL_GROUP = "detail_group__v";
        public const string FLD_DETAIL_PRODUCT = "detail_product__v";
        public const string FLD_TYPE = "type__v";

        //call2_key_message
        public const string OBJ_CALL2_KEY_MESSAGE = "call2_key_message__v";

        //call2_documented_interest
        public const string OBJ_CALL_DOCUMENTED_INTEREST = "call2_documented_interest__v";

        // system
        public const string COMMON_STRING = "Common";

        //call_objective
        public const string FLD_ADD_DETAIL = "add_detail__v";

        //Call Objective
        public const string FLD_DETAILED_PRODUCTS = "detailed_products__v";
        public const string FLD_QUANTITY = "quantity__v";
        public const string FLD_LOT = "lot__v";

        //Call2
        public const string FLD_CALL_DATE = "call_date__v";
        public const string FLD_CALL_DATETIME = "call_datetime__v";
        public const string FLD_USER = "user__v";
        public const string FLD_PERSON = "person__v";
        public const string FLD_Attendee_list = "attendee_list__v";
        public const string FLD_Attendees = "attendees__v";
        public const string FLD_ATTENDEE_TYPE = "attendee_type__v";
        public const string FLD_SHIP_TO_ADDRESS_TEXT = "ship_to_address_text__v";

        //Call Follow-up Template
        public const string FLD_SHIP_Address_Line1 = "ship_address_line_1__v";
        public const string FLD_SHIP_Address_Line2 = "ship_address_line_2__v";
        public const string FLD_SHIP_City = "ship_city__v";
        public const string FLD_SHIP_State = "ship_state__v";
        public const string FLD_SHIP_Zip = "ship_zip__v";
        public const string FLD_SHIP_Zip4 = "ship_zip_4__v";
        public const string FLD_SHIP_Country = "ship_country__v";

        public const string FLD_Manufacturer = "manufacturer__v";
        /// <summary>
        /// Ends in _vod with no __v suffix.
        /// </summary>
        public const string VIRTUAL_LOT_NAME = "No_Lot_vod";
        public const string FLD_CALL_SUPERVISING_PHYSICIAN = "supervising_physician__v";
        public const string FLD_CALL_SUPERVISING_PHYSICIAN_NAME = "supervising_physician_name__v";
        public const string FLD_CALL_SUPERVISING_PHYSICIAN_LICENSE = "supervising_physician_license__v";
        public const string FLD_CALL_SUPERVISING_PHYSICIAN_CREDENTIAL = "supervising_physician_credential__v";

        // Medical Inquiry Fullfillment
        public const string FLD_MEDICAL_INQUIRY = "medical_inquiry__v";

        // Documents
        public const string FLD_ATTACHMENT_ID = "attachment_id__sys";

        // call unique person filed
        public const string CALL_UNIQUE_PERSON_FIELDS_VOD = "unique_person_fields_vod__c";
        /// <summary>
        /// Ends in _vod__c, like CALL_UNIQUE_PERSON_FIELDS_VOD above.
        /// </summary>
        public const string CALL_DISCUSSION_SECTION_NAME = "information_vod__c";

        //Medical Event
        public const string FLD_MEDEVENT_STARTDATE = "start_date__v";
        public const string FLD_MEDEVENT_ENDDATE = "end_date__v";
        public const string FLD_MEDEVENT_DESCRIPTION = "description__v";
        public const string FLD_MEDEVENT_NAME = "name__v";
        public const string FLD_MEDEVENT_LOCATION = "location__v";
        public const string FLD_MEDEVENT_EVENT_TYPE = "event_type__v";
        /// <summary>
        /// Ends in __vr, so EndsWithRelationshipSuffix returns true for it.
        /// </summary>
        public const string RL_EVENT_ATTENDEE = "event_attendee__vr";

        //RemoteMeetingSchedule
        public const string FLD_CVENT_MEETING_REQUEST_ID = "cvent_meeting_request_id__v";

        //Events Management Settings
        public const string FLD_EVENTS_MANAGEMENT_SETTINGS_STATUS_ICON_MAP = "status_icon_map__v";
		public const string FLD_EVENTS_MANAGEMENT_SETTINGS_EXCLUDE_TEAM_MEMBER_ROLES = "exclude_team_member_roles__v";

		//EM CATALOG
		public const string FLD_EM_CATALOG_NAME = "em_catalog_name__v";
		public const string FLD_EM_CATALOG_STATUS = "em_catalog_status__v";
		/// <summary>
		/// Same text as STATUS_APPROVED, declared separately for the catalog status.
		/// </summary>
		public const string EM_CATALOG_STATUS_APPROVED = "approved__v";

		//EM Event Budget
		public const string FLD_EM_EVENT_BUDGET_BUDGET = "budget__v";
		public const string FLD_EM_EVENT_BUDGET_NAME = "budget_name__v";

		//EM BUDGET
		public const string FLD_EM_BUDGET_STATUS = "em_budget_status__v";
		public const string EM_BUDGET_STATUS_AVAILABLE_FOR_USE = "available_for_use__v";
		/// <summary>
		/// Same text as STATUS_DRAFT.
		/// </summary>
		public const string EM_BUDGET_STATUS_DRAFT = "draft__v";

		//EM EXPENSE TYPE
		public const string FLD_EM_EXPENSE_TYPE_NAME = "expense_type_name__v";

		//EM ATTENDEE
		public const string FLD_EM_ATTENDEE_EVENT = "event__v";
		public const string FLD_EM_ATTENDEE_USER = "user__v";
		/// <summary>
		/// The extra select field that AdditionalSelectFieldsByObjectName lists for the
		/// em_attendee__v object.
		/// </summary>
		public const string FLD_EM_ATTENDEE_NAME = "attendee_name__v";

		//EM Event Team Member
		public const string FLD_EM_EVENT_TEAM_MEMBER_EVENT = "event__v";
		public const string FLD_EM_EVENT_TEAM_MEMBER_GROUP_NAME = "group_name__v";
		public const string FLD_EM_EVENT_TEAM_MEMBER_ROLE = "role__v";
		public const string FLD_EM_EVENT_TEAM_MEMBER_TYPE = "team_member_type__v";
		public const string FLD_EM_EVENT_TEAM_MEMBER_TEAM_MEMBER = "team_member__v";
		/// <summary>
		/// "user__v" matches ATTENDEE_TYPE_USER and FLD_USER, not the "user__sys" object name.
		/// </summary>
		public const string EM_EVENT_TEAM_MEMBER_TYPE_USER = "user__v";

		//EM Speaker
		public const string FLD_EM_SPEAKER_STATUS = "em_speaker_status__v";
		public const string FLD_EM_SPEAKER_EVENT = "event__v";
		public const string FLD_EM_SPEAKER_IDENTIFIER = "speaker_identifier__v";
		/// <summary>
		/// EM_VENUE_STATUS_ELIGIBLE and EM_VENDOR_STATUS_ELIGIBLE repeat "eligible__v".
		/// </summary>
		public const string EM_SPEAKER_STATUS_ELIGIBLE = "eligible__v";

		//EM EVENT SPEAKER 
		public const string FLD_EM_EVENT_SPEAKER_STATUS = "em_event_speaker_status__v";
		public const string FLD_EM_EVENT_SPEAKER_EVENT = "event__v";
		public const string FLD_EM_EVENT_SPEAKER_SPEAKER = "speaker__v";
		public const string FLD_EM_EVENT_SPEAKER_NAME = "speaker_name__v";
		/// <summary>
		/// FLD_EM_EVENT_SPEAKER_NAME on the line above is the extra select field mapped to
		/// em_event_speaker__v in AdditionalSelectFieldsByObjectName.
		/// </summary>
		public const string FLD_EM_EVENT_SPEAKER_SPEAKER_FORMATTED_NAME = "speaker_formatted_name__v";
		public const string EM_EVENT_SPEAKER_STATUS_REJECTED = "rejected__v";

		// EM EVENT
		public const string FLD_EM_EVENT_STATUS = "em_event_status__v";
		public const string FLD_EM_EVENT_DESCRIPTION = "description__v";
		public const string FLD_EM_EVENT_LOCATION = "location__v";
		public const string FLD_EM_EVENT_CITY = "city__v";
		public const string FLD_EM_EVENT_STATE_PROVINCE = "state_province__v";
		public const string FLD_EM_EVENT_ADDRESS = "address__v";
		public const string FLD_EM_EVENT_START_DATE = "start_date__v";
		public const string FLD_EM_EVENT_END_DATE = "end_date__v";
		public const string FLD_EM_EVENT_START_TIME_LOCAL = "start_time_local__v";
		public const string FLD_EM_EVENT_END_TIME_LOCAL = "end_time_local__v";
		public const string FLD_EM_EVENT_ACCOUNT = "account__v";
		public const string FLD_EM_EVENT_EM_EVENT = "em_event__v";
		public const string FLD_EM_EVENT_START_TIME = "start_time__v";
		public const string FLD_EM_EVENT_PRODUCT = "product__v";
		public const string FLD_EM_EVENT_TOPIC = "topic__v";
		public const string FLD_EM_EVENT_END_TIME = "end_time__v";
		public const string FLD_EM_EVENT_IS_LOCKED = "islocked__v";
		public const string FLD_EM_EVENT_FAILED_EXPENSE = "failed_expense__v";
		public const string FLD_EM_EVENT_FORMAT = "event_format__v";
		public const string FLD_EM_EVENT_PROGRAM_TYPE = "program_type__v";
		public const string FLD_EM_EVENT_WEBINAR_STATUS = "webinar_status__v";
		public const string FLD_EM_EVENT_EVENT_IDENTIFIER = "event_identifier__v";
		public const string FLD_EM_EVENT_TIME_ZONE = "time_zone__v";
		public const string FLD_EM_EVENT_PARENT_EVENT = "parent_event__v";
		public const string FLD_EM_EVENT_EVENT_CONFIGURATION = "event_configuration__v";
		/// <summary>
		/// Most event field names in this group are also used on other objects, such as account__v,
		/// start_date__v and country__v.
		/// </summary>
		public const string FLD_EM_EVENT_COUNTRY = "country__v";

		public const string EM_EVENT_STATUS_APPROVED = "approved__v";
		public const string EM_EVENT_STATUS_CLOSED = "closed__v";
		public const string EM_EVENT_STATUS_REQUESTED = "requested__v";
		public const string EM_EVENT_STATUS_REJECTED = "rejected__v";
		public const string EM_EVENT_STATUS_PENDING_APPROVAL = "pending_approval__v";
		/// <summary>
		/// Spelled canceled with one l and ending in __v. STATUS_CANCELLED is a different constant
		/// with a different value.
		/// </summary>
		public const string EM_EVENT_STATUS_CANCELED = "canceled__v";

		public const string WEBINAR_STATUS_FAILED = "failed__v";
		public const string WEBINAR_STATUS_OFF = "off__v";
		public const string WEBINAR_STATUS_ON = "on__v";
		/// <summary>
		/// The webinar statuses failed, off, on and sending are compared as exact strings.
		/// </summary>
		public const string WEBINAR_STATUS_SENDING = "sending__v";

		public const string EVENT_FORMAT_HYBRID = "hybrid__v";
		public const string EVENT_FORMAT_IN_PERSON = "in_person__v";
		/// <summary>
		/// The event formats hybrid, in person and virtual.
		/// </summary>
		public const string EVENT_FORMAT_VIRTUAL = "virtual__v";

		//Preferences
		public const string FLD_PREFERENCES_USER = "user__v";
		public const string FLD_PREFERENCES_EVENT_COUNTRY_CONFIG = "event_country_config__v";

		//EM EVENT MATERIAL
		public const string FLD_EM_EVENT_MATERIAL_NAME = "event_material_name__v";

		//EM EVENT RULE
		public const string FLD_EM_EVENT_RELATED_OBJECT_EVENT = "event__v";

		//EM EVENT CONFIGURATION
		public const string FLD_EM_EVENT_CONFIGURATION_EVENT_TYPE = "event_type__v";
		public const string FLD_EM_EVENT_CONFIGURATION_START_DATE = "start_date__v";
		public const string FLD_EM_EVENT_CONFIGURATION_END_DATE = "end_date__v";

		//EM EVENT CONFIGURATION COUNTRY
		public const string FLD_EM_EVENT_CONFIGURATION_COUNTRY_EVENT_CONFIGURATION = "event_configuration__v";
		public const string FLD_EM_EVENT_CONFIGURATION_COUNTRY_COUNTRY = "country__v";

		//EM_VENUE
		public const string FLD_EM_VENUE_STATUS = "em_venue_status__v";
		public const string EM_VENUE_STATUS_ELIGIBLE = "eligible__v";
		public const string EM_VENUE_STATUS_INACTIVE = "inactive__v";

		//EM_VENDOR
		public const string FLD_EM_VENDOR_STATUS = "em_vendor_status__v";
		public const string EM_VENDOR_STATUS_ELIGIBLE = "eligible__v";
		public const string EM_VENDOR_STATUS_INACTIVE = "inactive__v";

		//RELATIONSHIPS
		public const string REL_EM_EVENT_TEAM_MEMBER = "em_event_team_member__vr";
		/// <summary>
		/// A plural relationship name, while the team member relationship above it is singular.
		/// Both end in __vr.
		/// </summary>
		public const string REL_EM_EVENT_MATERIAL = "event_materials__vr";

		//VCOUNTRY
		public const string FLD_VCOUNTRY_COUNTRY_NAME = "country_name__v";
		public const string FLD_VCOUNTRY_ALPHA_2_CODE = "alpha_2_code__v";//current assumption: not nullable and unique

		//EVENT_ATTENDEE
		public const string FLD_EVENTATTENDEE_SIGNATURE_DATETIME = "signature_datetime__v";

		// iPPM
		public const string FLD_ACCPLAN_NAME = "name__v";
		public const string FLD_ACCPLAN_DESCRIPTION = "description__v";
		public const string FLD_ACCPLAN_STATUS = "account_plan_status__v";
		public const string FLD_ACCPLAN_ACTIVE = "active__v";

		public const string FLD_ACCPLAN_COMPLETE = "percent_complete__v";
		public const string FLD_ACCPLAN_PLAN_TACTIC_PROGRESS = "plan_tactic_progress__v";
		public const string FLD_ACCPLAN_PROGRESS = "progress__v";
		public const string FLD_ACCPLAN_ACCOUNT = "account__v";

		public const string FLD_MEDICAL_INSIGHT_DATE = "date__v";
		public const string FLD_MEDICAL_INSIGHT_SUMMARY = "summary__v";
		public const string FLD_MEDICAL_INSIGHT_ACCOUNT = "account__v";
		public const string FLD_MEDICAL_INSIGHT_MEDICAL_EVENT = "medical_event__v";
		public const string FLD_MEDICAL_INSIGHT_ACCOUNT_PLAN = "account_plan__v";
		public const string FLD_MEDICAL_INSIGHT_INTERACTION = "interaction__v";
        /// <summary>
        /// Same text as FLD_MEDICAL_INSIGHT_INTERACTION and FLD_MIFR_INTERACTION.
        /// </summary>
        public const string FLD_INTERACTION = "interaction__v";
        
        /// <summary>
        /// These five audit field names are the building blocks of SYS_UPDFLDS and SYS_INSFLDS near
        /// the end.
        /// </summary>
        public const string FLD_LastModifiedBy = "modified_by__v";
		public const string FLD_LastModifiedDate = "modified_date__v";
		public const string FLD_CreatedBy = "created_by__v";
		public const string FLD_CreatedDateTime = "created_date__v";
		public const string FLD_OwnerId = "ownerid__v";

		/// <summary>
		/// PascalCase system names with no suffix; FLD_IsNew and FLD_IsChanged end in _vod.
		/// </summary>
		public const string FLD_SystemModstamp = "SystemModstamp";
		public const string FLD_UploadTimeStamp = "UploadTimeStamp";
		public const string FLD_IsNew = "IsNew_vod";
		public const string FLD_IsChanged = "IsChanged_vod";
		public const string FLD_IsDeleted = "IsDeleted";
		public const string FLD_IsLocked = "IsLocked";
        /// <summary>
        /// Same text as ACT_Unlock, where it is used as an action name.
        /// </summary>
        public const string FLD_Unlock = "unlock__v";

        public const string FLD_MobileCreatedDateTime = "mobile_created_datetime__v";
		/// <summary>
		/// Same text as FLD_MOBILE_LAST_MODIFIED_DATETIME. It belongs to both SYS_UPDFLDS and
		/// SYS_INSFLDS, while FLD_MobileCreatedDateTime is only in SYS_INSFLDS.
		/// </summary>
		public const string FLD_MobileLastModifiedDateTime = "mobile_last_modified_datetime__v";
		public const string FLD_LastDevice = "last_device__v";

        public const string PICKLIST_CONSENT_RESTRICTED_FIELD = "field__v";
        public const string PICKLIST_CONSENT_RESTRICTED_MARKETING = "marketing__v";
        public const string FLD_PARENT_ADDRESS = "parent_address__v";
        public const string FLD_KEY_MESSAGE = "key_message__v";
        public const string FLD_CATEGORY = "category__v";
        public const string FLD_ADDRESS = "address__v";

        //Consents
        public const string FLD_EXPIRATION_DATE = "expiration_date__v";
        public const string FLD_TERRITORY = "territory__v";

        // Medical Inquiry
        public const string FLD_MEDICAL_EVENT = OBJ_MEDICAL_EVENT;

        /// <summary>
        /// An alias of OBJ_EM_EVENT, so the field that refers to an event is named "em_event__v".
        /// </summary>
        public const string FLD_ME_EVENT = OBJ_EM_EVENT;

        //address
        public const string FLD_SAMPLE_STATUS = "sample_status__v";
        /// <summary>
        /// DEA fields come in account-address and ship-to forms. The ship forms carry a ship_
        /// prefix, for example dea__v and ship_dea__v.
        /// </summary>
        public const string FLD_DEA_STATUS = "dea_status__v";
        public const string FLD_DEA = "dea__v";
        public const string FLD_DEA_Address = "dea_address__v";
        public const string FLD_DEA_Expiration = "dea_expiration_date__v";
        public const string FLD_DEA_License_Address = "dea_license_address__v";
        public const string FLD_DEA_Schedule = "dea_schedule__v";
        public const string FLD_ASSMCA = "assmca__v";
        public const string FLD_DEA_Address_Line1 = "dea_address_line_1__v";
        public const string FLD_DEA_Address_Line2 = "dea_address_line_2__v";
        public const string FLD_DEA_CITY = "dea_city__v";
        public const string FLD_DEA_STATE = "dea_state__v";
        public const string FLD_DEA_ZIP = "dea_zip__v";
        public const string FLD_DEA_ZIP_4 = "dea_zip_4__v";
        public const string FLD_CDS = "cds__v";
        public const string FLD_CDS_Expiration = "cds_expiration_date__v";
        public const string FLD_SHIP_ASSMCA = "ship_assmca__v";
        public const string FLD_SHIP_DEA = "ship_dea__v";
        public const string FLD_SHIP_DEA_EXPIRATION = "ship_dea_expiration_date__v";

        //MCAL
        public const string FLD_SHARE_CHANNEL = "share_channel__v";

        //audience
        public const string FLD_SEGMENT = "segment__v";

        //Territory Off Time
        public const string FLD_TOT_TIME = "time__v";
        public const string FLD_TOT_START_TIME = "start_time__v";
        public const string FLD_TOT_HOURS_OFF = "hours_off__v";

        //Territory Off Time
        public const string FLD_TERRITORY_NAME = "name__v";
        public const string FLD_TERRITORY_STATUS = "territory_status__v";
        /// <summary>
        /// Same text as STATUS_ACTIVE and FLD_STATUS_ACTIVE.
        /// </summary>
        public const string TERRITORY_STATUS_ACTIVE = "active__v";
        public const string TERRITORY_STATUS_INACTIVE = "inactive__v";

        //Account Overview RecordType
        public const string ACT_AccountOverView = "account_overview__v";

        //Account Summary
        public const string ACT_AccountSummary = "account_summary__v";

        //Account Territory
        public const string ACT_AccountTerritory = "account_territory_info__v";

        // ACTIVITIES
        public const string ACT_Activate = "activate__v"; 
        /// <summary>
        /// Action names are lower-case __v values. ACT_ForceQuestionReset, ACT_ResendWelcomeEmail
        /// and ACT_ResetPassword end in __sys instead.
        /// </summary>
        public const string ACT_AddAttachment = "addattachment__v";
        public const string ACT_AddSelected = "addselected__v";
        public const string ACT_AddMyAttendee = "add_my_attendance__v";
        public const string ACT_Approve = "approve__v";
        public const string ACT_Assign = "assign__v";
        public const string ACT_AttachFromCamera = "attachfromcamera__v";
        public const string ACT_AttachFromPhotoLibrary = "attachfromphotolibrary__v";
        public const string ACT_AttendeeReconciliation = "attendee_reconciliation__v";
        public const string ACT_Cancel = "cancel__v";
        public const string ACT_CancelEvent = "cancel_event__v";
        public const string ACT_Copy = "copy__v";
        public const string ACT_Clone = "clone__v";
        public const string ACT_Close = "close__v";
        public const string ACT_CloseLinePanel = "closelinepanel__v";
        public const string ACT_Complete = "complete__v";
        public const string ACT_ConsentCapture = "consent_capture_action__v";
        public const string ACT_Custom_Reports = "custom_reports__v";
        public const string ACT_CreateOrder = "create_order__v";
        public const string ACT_CreateMedicalInquiry = "create_medical_inquiry__v";
        public const string ACT_CreateCommercialInsight = "create_commercial_insight__v";
        public const string ACT_CreateMedicalInsight = "create_medical_insight__v";
        public const string ACT_CreateResponse = "create_response__v";
        public const string ACT_CustomAction = "custom_action__v";
        public const string ACT_Delete = "delete__v";
        public const string ACT_DeleteLine = "deleteline__v";
        public const string ACT_DeselectAll = "deselectall__v";
        public const string ACT_Edit = "edit__v";
        public const string ACT_EditAccount = "edit_account__v";
        public const string ACT_EditResponse = "edit_response__v";
        public const string ACT_EmailOptIn = "email_opt_in_action__v";
        public const string ACT_ForceQuestionReset = "force_question_reset__sys";
        public const string ACT_GenerateInvitations = "generate_invitations__v";
        public const string ACT_GenerateSignIn = "generate_sign_in__v";
        public const string ACT_GoOnline = "go_online__v";
        public const string ACT_Header = "header__v";
        public const string ACT_InvMonReport = "invmonreport__v";
        public const string ACT_KOLProfile = "kolprofile__v";
        public const string ACT_LaunchMedia = "launch_media__v";
        public const string ACT_Lines = "lines__v";
        public const string ACT_ManageAttendee = "manage_attendees__v";
        public const string ACT_ManageAttendeeHub = "manage_attendees_hub__v";
        public const string ACT_ManageContracts = "manage_contracts__v";
        public const string ACT_Map = "map__v";
        public const string ACT_MoreActions = "moreactions__v";
        public const string ACT_MultiCalendar = "multichannel_calendar__v";
        public const string ACT_NewContract = "new_contract__v";
        public const string ACT_NewInventoryMonitoring = "new_inventory_monitoring__v";
        public const string ACT_NewKeyMedicalInsight = "new_key_medical_insight__v";
        public const string ACT_NewMedicalInquiry = "new_medical_inquiry__v";
        public const string ACT_NewOrder = "new_order__v";
        public const string ACT_New_Account = "new_account__v";
        public const string ACT_OrderHeader = "orderheader__v";
        public const string ACT_OrderLines = "orderlines__v";
        public const string ACT_OrderReport = "orderreport__v";
        public const string ACT_Partner = "partner__v";
        public const string ACT_PreviewEventQRCode = "preview_event_qr_code__v";
        public const string ACT_Ratings = "ratings__v";
        public const string ACT_Recall = "recall__v";
        public const string ACT_Record_Call = "record_call__v";
        public const string ACT_Record_A_Call = "record_a_call__v";
        public const string ACT_Reject = "reject__v";
        public const string ACT_Request_Removal = "request_removal__v";
        public const string ACT_Reschedule = "reschedule__v";
        public const string ACT_ResendWelcomeEmail = "resend_welcome_email__sys";
        public const string ACT_ResetPassword = "reset_password__sys";
        public const string ACT_RightPanelMore = "rightpanelmore-_v";
        public const string ACT_RunAssignmentRules = "run_assignment_rules__v";
        public const string ACT_Sample_Opt_In = "sample_opt_in__v";
        public const string ACT_Save = "save__v";
        public const string ACT_SaveAndCreate = "save_and_create__v";
        public const string ACT_SavePrimary = "save_primary__v";
        public const string ACT_SaveAndNewCall = "save_and_new_call__v";
        public const string ACT_SendToEmployee = "send_to_employee__v";
        public const string ACT_SelectAll = "selectall__v";
        public const string ACT_SendApprovedEmail = "send_approved_email__v";
        public const string ACT_SendEmail = "send_email__v";
        public const string ACT_SendEmailAction = "sent_email_action__v";
        public const string ACT_Sign = "sign__v";
        public const string ACT_SignIn = "signin__v";
        public const string ACT_SignInSheet = "sign_in_sheet__v";
        public const string ACT_Sign_AOC = "sign_aoc__v";
        public const string ACT_SOI = "sphereofinfluence__v";
        public const string ACT_Split = "split__v";
        public const string ACT_StakeHolderNavigator = "stakeholder_navigator__v";
        public const string ACT_StartWebinar = "start_webinar__v";
        public const string ACT_Submit = "submit__v";
        public const string ACT_SubmitCall = "submit_call__v";
        public const string ACT_SubmitForApproval = "submit_for_approval__v";
        public const string ACT_SubmitToConcur = "submit_to_concur__v";
        public const string ACT_SubmitToCvent = "sumbit_to_cvent__v"; 
        /// <summary>
        /// Same text as FLD_Unlock, where it is a field name.
        /// </summary>
        public const string ACT_Unlock = "unlock__v";
        public const string ACT_UnSubmit = "unsubmit__v";
        public const string ACT_UnSubmitCall = "unsubmit_call__v";
        public const string ACT_View = "view__v";
        public const string ACT_ViewAccountDetail = "view_account_detail__v";
        public const string ACT_ViewAccountProfileOverride = "viewaccountprofileoverride__v";
        public const string ACT_ViewHierarchy = "view_hierarchy__v";
        public const string ACT_ViewModeSign = "viewmodesign__v";
        public const string ACT_ViewSign = "viewsign__v";
        public const string ACT_ViewSignature = "view_signatures__v";
        public const string ACT_ViewTimeline = "view_timeline__v";
        public const string ACT_Void = "void__v";
        
        // RELATIONSHIPS
        public const string REL_CALL_OBJECTIVE = "call_objectives__vr";
        /// <summary>
        /// Every relationship in this list ends in __vr, so EndsWithRelationshipSuffix returns true
        /// for each of them.
        /// </summary>
        public const string REL_CALL = "call2__vr";
        public const string REL_PERSON = "person__vr";
        public const string REL_ACCOUNT = "account__vr";
        public const string REL_CHILD_ACCOUNT = "child_account__vr";
        public const string REL_USER = "user__vr";
        public const string REL_EM_EVENT = "em_event__vr";
        public const string REL_MEDICAL_EVENT = "medical_event__vr";
        public const string REL_SUPERVISING_PHYSICIAN = "supervising_physician__vr";
        public const string REL_CALL_CLICKSTREAM = "call_clickstreams__vr";
        public const string REL_CALL_DOCUMENTED_INTEREST = "call_documented_interests__vr";
        public const string REL_TSF = "tsf__vr";
        public const string REL_QUESTION_RESPONSES = "question_responses__vr";
        public const string REL_SURVEY_TARGET = "survey_target__vr";
        public const string REL_PRODUCT = "product__vr";
        public const string REL_DETAIL_GROUP = "detail_group__vr";
        public const string REL_ORDER_LINES = "order_lines__vr";
        public const string REL_CONTRACT = "contract__vr";
        public const string REL_CONTRACT_LINES = "contract_lines__vr";
        public const string REL_TO_PERSON = "to_person__vr";
        public const string REL_FROM_PERSON = "from_person__vr";
        public const string REL_TO_ACCOUNT = "to_account__vr";
        public const string REL_FROM_ACCOUNT = "from_account__vr";
        public const string REL_ACCOUNT_PLAN = "account_plan__vr";
        public const string REL_ORDER_CAMPAIGN = "order_campaign__vr";
        public const string REL_INVENTORY_MONITORING_LINES = "inventory_monitoring_lines__vr";
        public const string REL_PRODUCT_GROUPS1 = "product_groups1__vr";
        public const string REL_OBJECT_TYPE = "object_type__vr";
        public const string REL_CHILD_ACCOUNT_TSF = "child_account_tsfs__vr";
        public const string REL_DYNAMIC_ATTRIBUTES = "dynamic_attributes__vr";
        public const string REL_CONTENT_ACKNOWLEDGEMENT_ITEMS = "content_acknowledgement_items__vr";
        public const string REL_CONTENT_ACKNOWLEDGEMENTS = "content_acknowledgements__vr";
        public const string REL_ALERT_USER_ACTIONS = "alert_user_actions__vr";
        public const string REL_CALL_FOLLOWUP_TASKS = "call_followup_tasks__vr";
        public const string REL_PARENT_ACCOUNT = "parent_account__vr";
        public const string REL_ADDRESS = "address__vr";
        public const string REL_ASSIGN_TO_USER = "assign_to_user__vr";
        public const string REL_MEDICAL_INQUIRY = "medical_inquiry__vr";
        public const string REL_MEDICAL_INQUIRY_FULFILLMENT = "medical_inquiry_fulfillment__vr";
        public const string REL_ACTION_ITEMS = "action_items__vr";
        public const string REL_COMMERCIAL_INSIGHTS = "commercial_insights__vr";

        // RELATIONSHIPS mccp
        public const string REL_MCCP_CHANNEL_PRODUCTS = "mc_cycle_plan_products__vr";
        /// <summary>
        /// REL_MCCP_CHANNEL below is cycle_channel__vr, without the mc_ prefix of
        /// OBJ_MC_CYCLE_CHANNEL.
        /// </summary>
        public const string REL_MCCP_CHANNEL_CYCLE_PLAN = "mc_cycle_plan__vr";
        public const string REL_MCCP_CHANNEL = "cycle_channel__vr";

        public const string REL_PROFILING_SHEETS = "profiling_sheets__vr";
        public const string REL_PROFILING_ATTRIBUTES = "profiling_attributes__vr";

        //data visualization
        public const string REL_HTML_REPORT = "html_report__vr";
        public const string REL_EVENT = "event__vr";
        public const string REL_ACCOUNT_TACTIC = "account_tactic__vr";

        // Licensing and Controlling Fields
        public const string FLD_LICENSE = "license__v";
        public const string FLD_LICENSE_STATUS = "license_status__v";
        public const string FLD_SHIP_LICENSE = "ship_license__v";
        public const string FLD_SHIP_LICENSE_STATUS = "ship_license_status__v";
        public const string FLD_SHIP_LICENSE_EXPIRATION = "ship_license_expiration_date__v";
        public const string FLD_SHIP_CDS = "ship_cds__v";
        public const string FLD_SHIP_CDS_EXPIRATION = "ship_cds_expiration_date__v";

        // Address Types
        public const string FLD_PREFERRED_ACCOUNT = "preferred_account__v";

        // Detail types
        public const string DETAIL_TYPE_EDETAIL = "edetail__v";
        public const string DETAIL_TYPE_PAPER = "paper_detail__v";

        //Account
        public const string FLD_ACCOUNT_PRIMARY_PARENT = "primary_parent__v";

        /// <summary>
        /// "ParentId" with no suffix, the same text as FLD_ATTACHMENT_PARENTID.
        /// </summary>
        public const string FLD_ACCOUNT_PARENT_ACCOUNT = "ParentId";

        /// <summary>
        /// Same text as FLD_ADDR_EXPIRATION_DATE.
        /// </summary>
        public const string FLD_License_Expiration_Date = "license_expiration_date__v";

        public const string OBJ_PRODUCT_PLAN = "product_plan__v";
        public const string OBJ_PRODUCT_STRATEGY = "product_strategy__v";
        public const string OBJ_PRODUCT_TACTIC = "product_tactic__v";
        public const string OBJ_PRODUCT_MAP = "product_map__v";
        public const string OBJ_ACCOUNT_TACTIC = "account_tactic__v";

        // Follow-up Tasks
        public const string FLD_Followup_Activity_Type = "followup_activity_type__v";

        // TASK
        public const string FLD_WhoId = "WhoId";
        /// <summary>
        /// WhoId and WhatId are capitalised names without a suffix, used with the Task object.
        /// </summary>
        public const string FLD_WhatId = "WhatId";

        // Sample Inventory
        public const string FLD_CS_APPLY_LIMIT = "apply_limit__v";
        public const string FLD_CS_LIMIT_APPLIED = "limit_applied__v";
        public const string FLD_SL_LIMIT_AMOUNT = "limit_amount__v";
        public const string FLD_SAMPLE_STATE_CDS_FOR_NON_CONTROLLED = "cds_for_non_controlled__v";

        //DOCUMENT
        public const string FLD_DOCU_FOLDERID = "FolderId";
        /// <summary>
        /// The document field names are bare, capitalised words such as "Name", "Body" and "Url".
        /// </summary>
        public const string FLD_DOCU_NAME = "Name";
        public const string FLD_DOCU_BODYLENGTH = "BodyLength";
        public const string FLD_DOCU_CONTENTTYPE = "ContentType";
        public const string FLD_DOCU_FILETYPE = "Type";
        public const string FLD_DOCU_ISPUBLIC = "IsPublic";
        public const string FLD_DOCU_URL = "Url";
        public const string FLD_DOCU_DESCRIPTION = "Description";
        public const string FLD_DOCU_KEYWORDS = "Keywords";
        public const string FLD_DOCU_BODY = "Body";


        // ACCOUNT AUTHORIZATION
        public const string FLD_ACCTAUTH_ACCOUNT = "account__v";
        /// <summary>
        /// The supervising account field and its name field differ by the _name ending.
        /// </summary>
        public const string FLD_ACCTAUTH_SUPERVISING_ACCOUNT = "supervising_account__v";
        public const string FLD_ACCTAUTH_SUPERVISING_ACCOUNT_NAME = "supervising_account_name__v";
        public const string FLD_ACCTAUTH_COLL_RELATIONSHIP_STATE = "collaborative_relationship_state__v";
        public const string FLD_ACCTAUTH_COLL_RELATIONSHIP_INACTIVE = "collaborative_relationship_inactive__v";

        public const string VOD_OPTION_DocumentsFolder = "DocumentsFolder";

        //merge string delimiter
        public const string To_LABEL = "toLabel(";

        //Rule Definition
        public const string FLD_Allowed_Schedules = "allowed_schedules__v";

        //Rule Object Header
        public const string FLD_Collaborative_Relationship_Required = "collaborative_relationship_required__v";

        /// <summary>
        ///  ai settings.
        /// </summary>
        public const string OBJ_AI_SETTINGS = "ai_settings__v";
        /// <summary>
        /// agentic_call_enabled__v.
        /// </summary>
        public const string FLD_AGENTIC_CALL_ENABLED = "agentic_call_enabled__v";

        /// <summary>
        /// Tortenex Settings
        /// </summary>
        public const string OBJ_TORTENEX_SETTING = "tortenex_settings__v";
        public const string OBJ_NETWORK_SETTING = "network_settings__v";
        public const string OBJ_GAS_SETTINGS = "global_account_search_settings__v";
        public const string OBJ_APPROVED_EMAIL_SETTING = "approved_email_settings__v";
        public const string OBJ_MULTICHANNEL_SETTING = "multichannel_settings__v";
        public const string OBJ_ALIGN_SETTING = "align_settings__v";
        public const string OBJ_TERRITORY_SETTING = "territory_settings__v";
        public const string OBJ_ENGAGE_LINK_SETTING = "engage_link_settings__v";
        /// <summary>
        /// The text "1" rather than a __v picklist value. It compares equal only to that exact
        /// one-character string.
        /// </summary>
        public const string VAL_ENGAGE_LINK_SETTING_SKIP_ACCOUNT_SELECTOR = "1";
        public const string FLD_SECURITY_PROFILE = "security_profile__v";
        /// <summary>
        /// Same text as OBJ_APPLICATION_PROFILE.
        /// </summary>
        public const string FLD_APPLICATION_PROFILE = "application_profile__v";

        public const string FLD_SETUPOWNERID = "setupownerid__v";

        /// <summary>
        /// Network level settings.
        /// </summary>
        public const string NETWORK_SPECIALTIES = "Specialties";
        /// <summary>
        /// PascalCase words without a suffix.
        /// </summary>
        public const string NETWORK_PRIMARYPARENT = "PrimaryParent";

        //Medical Insights
        public const string MEDICAL_INSIGHTS_COLUMNS = "medical_insights_columns__v";
        public const string MEDICAL_INSIGHTS_RESTRICTED_WORDS_SETTING = "medical_insights_restricted_words__v";

        // CLM Settings
        public const string SETTING_CLM_ENABLE_AUTO_LAUNCH = "clm_enable_auto_launch__v";
        public const string SETTING_CLM_VIDEO_AUTOPLAY = "clm_video_autoplay__v";
        public const string SETTING_CLM_NAV_BAR_HIDE_CONTENT = "clm_nav_bar_hide_content__v";
        public const string SETTING_CLM_WATERMARK_TRAINING = "watermark_training__v";
        /// <summary>
        /// Starts with MC_SETTING_ although it sits with the CLM settings. The value follows the
        /// __v form.
        /// </summary>
        public const string MC_SETTING_ACCESS_CLM_FROM_ONLINE_CALL_VOD = "access_clm_from_online_call__v";
        public const string SETTING_CLM_PRESENTATION_GROUPING = "clm_presentation_grouping__v";


        public const string SETTING_SEND_CLM_WEB_LINKS = "allow_sending_of_clm_web_links__v";
        public const string FLD_ENHANCED_SUB_PRESENTATIONS__v = "enhanced_sub_presentations__v";
        public const string FLD_DEFAULT_DIRECTORY__v = "default_directory__v";

        public const string FLD_MEDIA_SEARCH = "media_search__v";
        public const string FLD_CLM_CONTENT_SEARCH = "clm_content_search__v";

        /// <summary>
        /// Switch to MVP
        /// </summary>
        public const string FLD_ENABLE_CRM_DESKTOP = "enable_crm_desktop__v";

        // Parent-child account fields
        public const string FLD_CHILD_ACCOUNT = OBJ_CHILD_ACCOUNT;
        /// <summary>
        /// FLD_CHILD_ACCOUNT on the line above aliases OBJ_CHILD_ACCOUNT, and this parent field is
        /// a literal.
        /// </summary>
        public const string FLD_PARENT_ACCOUNT = "parent_account__v";
        public const string FLD_PARENT_CHILD_NAME = "parent_child_name__v";
        public const string FLD_PARENT_CHILD_ACCOUNT_FURIGANA = "parent_child_furigana__v";

        // Default Location
        public const string DEF_LOCATION_ACCOUNT = "Default_Location_Account";
        /// <summary>
        /// PascalCase words joined by underscores, with no suffix.
        /// </summary>
        public const string DEF_LOCATION_FROM_LOCATION_SELECTOR = "Call_Location_Selected";

        // Online Survey Assignment
        public const string FLD_SURVEY_ACCOUNT_TYPES_VOD = "account_types__v";
        public const string FLD_SURVEY = "survey__v";
        public const string FLD_SURVEY_TARGET = "survey_target__v";
        public const string FLD_CHANNELS = "channels__v";

        // Survey Target
        public const string FLD_SURVEY_TARGET_SUBMITTED_DATETIME = "submitted_datetime__v";
        public const string FLD_SURVEY_TARGET_COMPLETED_DATETIME = "completed_datetime__v";
        public const string FLD_SURVEY_TARGET_EMPLOYEE_COMMENT = "employee_comment__v";
        public const string FLD_SURVEY_TARGET_ENABLE_EMPLOYEE_COMMENT = "enable_employee_comment__v";

        //call objectives
        public const string FLD_CALLOBJECTIVE_RECURRING_VOD = "recurring__v";
        public const string FLD_CALLOBJECTIVE_PARENT_OBJECTIVE_VOD = "parent_objective__v";
        public const string FLD_CALLOBJECTIVE_CLM_PRESENTATION = FLD_CALL_KEY_CLM_PRESENTATION;
        /// <summary>
        /// These two alias the call key message presentation and binder fields, so call objectives
        /// use the same field names as call key messages.
        /// </summary>
        public const string FLD_CALLOBJECTIVE_PRESENTATION_BINDER = FLD_CALL_KEY_PRESENTATION_BINDER;

        /// <summary>
        /// A PascalCase key with no suffix.
        /// </summary>
        public const string ONLY_SHOW_THESE_PRESENTATION_IDS = "OnlyShowThesePresentationIds";

        // Account
        public const string FLD_Account_IS_PERSONAL_ACCOUNT = "IsPersonalAccount"; // Formula Field

        public const string FLD_USER_REMOTE_MEETING_HOST_ID = "remote_meeting_host_id__v";
        public const string FLD_USER_REMOTE_MEETING_HOST_TOKEN = "remote_meeting_host_token__v";
        /// <summary>
        /// The trailing comment marks this as a formula field. The value still follows the __sys
        /// form.
        /// </summary>
        public const string FLD_SYSTEM_OWNED_USER = "system_owned_user__sys"; // Formula Field

        // iPPM
        public const string FLD_STAKEHOLDER_LAYOUT_PUB_CHART = "zvod_PUB_Chart_vod__c";
        /// <summary>
        /// Stakeholder layout chart fields use the zvod_..._vod__c pattern, one per chart kind.
        /// </summary>
        public const string FLD_STAKEHOLDER_LAYOUT_CLINICAL_TRIALS_CHART = "zvod_CT_Chart_vod__c";
        public const string FLD_STAKEHOLDER_LAYOUT_MEDEVENT_CHART = "zvod_MEDEVENT_Chart_vod__c";
        public const string FLD_STAKEHOLDER_LAYOUT_FOCUSAREA_CHART = "zvod_FOCUSAREA_Chart_vod__c";
        public const string FLD_STAKEHOLDER_LAYOUT_POSITION_CHART = "zvod_POSITION_Chart_vod__c";
        public const string FLD_STAKEHOLDER_LAYOUT_COMPANY_COLLABORATION_CHART = "zvod_CCLB_Chart_vod__c";
        public const string FLD_KEY_STAKEHOLDER = "key_stakeholder__v";

        // Approved Email
        public const string FLD_APPROVEDEMAIL_EMAIL_TEMPLATE = "approved_email_template__v";
        public const string FLD_APPROVEDEMAIL_CONFIG_VALUES = "email_config_values__v";
        public const string FLD_APPROVEDEMAIL_CONFIG_VALUES_FILE = "email_config_values_file__v";
        public const string FLD_APPROVEDEMAIL_EMAIL_FRAGMENTS = "email_fragments__v";
        public const string FLD_APPROVEDDOCUMENT_EMAIL_HTML_FILE = "email_html_file__v";
        public const string FLD_APPROVEDDOCUMENT_EMAIL_FRAGMENT_HTML_FILE = "email_fragment_html_file__v";

        // Content Acknowledgement
        public const string FLD_NOT_RECEIVED = "not_received__v";
        /// <summary>
        /// The content acknowledgement object names sit here among the field names of the same
        /// feature.
        /// </summary>
        public const string OBJ_CONTENT_ACKNOWLEDGEMENT_ITEM = "content_acknowledgement_item__v";
        public const string OBJ_CONTENT_ACKNOWLEDGEMENT = "content_acknowledgement__v";
        public const string FLD_RECEIVED_QUANTITY = "received_quantity__v";
        public const string FLD_RECEIVED_BY = "received_by__v";
        public const string FLD_RECEIVED_BY_FIRSTNAME = "received_by_firstname__v";
        public const string FLD_RECEIVED_BY_MIDDLE = "received_by_middle__v";
        public const string FLD_RECEIVED_BY_LASTNAME = "received_by_lastname__v";
        public const string FLD_CONTENT_ACKNOWLEDGEMENT = "content_acknowledgement__v";
        public const string FLD_DELIVERY_DATE = "delivery_date__v";

        // User
        public const string FLD_UNAVAILABLE_FOR_ENGAGE_SCHEDULING = "unavailable_for_engage_scheduling__v";

        //remote meeting
        public const string FLD_REMOTE_MEETING_MEETING_ID = "meeting_id__v";
        public const string FLD_REMOTE_MEETING_MEETING_NAME = "meeting_name__v";
        public const string FLD_REMOTE_MEETING_SCHEDULED = "scheduled__v";
        public const string FLD_REMOTE_MEETING_SCHEDULED_DATETIME = "scheduled_datetime__v";
        /// <summary>
        /// An alias of FLD_DESCRIPTION ("description__v").
        /// </summary>
        public const string FLD_REMOTE_MEETING_DESCRIPTION = FLD_DESCRIPTION;
        public const string FLD_REMOTE_MEETING_MEETING_PASSWORD = "meeting_password__v";
        public const string FLD_REMOTE_MEETING_MS_TEAMS_MEETING_EXTERNAL_ID = "ms_teams_meeting_external_id__v";
        public const string FLD_REMOTE_MEETING_MS_TEAMS_MEETING_LINK = "ms_teams_meeting_link__v";
        public const string FLD_REMOTE_MEETING_VEXTERNAL_ID = "vexternal_id__v";

        // import remote Meeting Users task
        public const string FLD_REMOTE_MEETING_DIAL_IN_NUMBERS = "dial_in_numbers__v";
        public const string FLD_USER_DETAILS_REMOTE_MEETING_NAME = "remote_meeting_name__v";

        //teams attendance import
        public const string FLD_ATTENDANCE_REPORT_PROCESS_STATUS = "attendance_report_process_status__v";
        public const string FLD_LATEST_MEETING_START_DATETIME = "latest_meeting_start_datetime__v";

        // ALIGN Constants
        public const string ALIGN_OTHER = "other__aln";
        /// <summary>
        /// ALIGN values end in __aln instead of __v. ALIGN_IS_PERSON_ACCOUNT contains __aln twice,
        /// and ALIGN_ID is plain "id".
        /// </summary>
        public const string ALIGN_IS_CHALLENGED = "challenged__aln";
        public const string ALIGN_IS_APPROVED = "approved__aln";
        public const string ALIGN_IS_REJECTED = "rejected__aln";
        public const string ALIGN_CHALLENGE_TYPE = "challenge_type__aln";
        public const string ALIGN_CHALLENGE_STATUS = "challenge_status__aln";
        public const string ALIGN_CHALLENGE_REASON = "challenge_reason__aln";
        public const string ALIGN_CHALLENGE_NOTE = "challenge_note__aln";
        public const string ALIGN_IS_PERSON_ACCOUNT = "account__aln_is_person__aln";
        public const string ALIGN_ENTITY_NAME = "account__aln_name__v";
        public const string ALIGN_ACCOUNT_ID = "account__aln_id";
        public const string ALIGN_ID = "id";
        public const string ALIGN_GEOGRAPHY = "geography__aln";
        public const string ALIGN_REQUEST_TO_REMOVE = "request_to_remove__aln";
        public const string ALIGN_REQUEST_TO_KEEP = "request_to_keep__aln";
        public const string ALIGN_FEEDBACK_COMPLETE = "feedback_complete__aln";

        /// <summary>
        /// A table name and two PascalCase column names with no suffix.
        /// </summary>
        public const string PRESENTATION_DATA_TABLE = "Presentation_data";
        public const string FLD_IS_FAVORITE_PRESENTATION_DATA = "IsFavorite";
        public const string FLD_LAST_OPENED_PRESENTATION_DATA = "LastOpened";

        /// <summary>
        /// The three search weights are 10000, 100 and 10, so an exact-phrase score is 100 times an
        /// exact-word score and 1000 times a partial score.
        /// </summary>
        public const int SEARCH_EXACT_MATCH_POINTS = 10000;
        public const int SEARCH_EXACT_WORD_MATCH_POINTS = 100;
        public const int SEARCH_PARTIAL_MATCH_POINTS = 10;
        /// <summary>
        /// A composite format template: {0} is replaced by string.Format, and the result is read as
        /// a regex. Formatting with aspirin gives ^\s*aspirin\s*$, which matches "  aspirin ". Any
        /// regex characters in the inserted text, such as '.' or '(', change the pattern unless
        /// they are escaped first.
        /// </summary>
        public const string SEARCH_EXACT_PHRASE_PATTERN = @"^\s*{0}\s*$";
        /// <summary>
        /// The four alternatives match the word with whitespace on both sides, as the whole string,
        /// at the start followed by whitespace, or at the end preceded by whitespace. With aspirin,
        /// "aspirin tablets" matches the third, while "aspirins" matches none.
        /// </summary>
        public const string SEARCH_EXACT_WORD_PATTERN = @"(\s{0}\s)|(^{0}$)|(^{0}\s)|(\s{0}$)";
        public const string CJK_REGEX = @"[\u1100-\u11ff\u3040-\ud7ff\uf900-\ufa2d]";

        /// <summary>
        /// A two-entry List, so a Contains check is a linear scan. ATTACHMENT_LIKE_OBJECTS below
        /// holds the same two names in a separate List instance.
        /// </summary>
        public static List<string> NO_MOBILE_ID_OBJECTS = new List<string> { OBJ_ATTACHMENT, OBJ_BINDER_NODE };
        public static List<string> ATTACHMENT_LIKE_OBJECTS = new List<string> { OBJ_ATTACHMENT, OBJ_BINDER_NODE };
        /// <summary>
        /// Built with the default string comparer, so membership is ordinal and case-sensitive.
        /// Only office_phone_cda__v comes from a constant; the other four names are literals.
        /// </summary>
        public static readonly IReadOnlySet<string> ACCOUNT_PHONE_FIELDS = new HashSet<string> { FLD_OFFICE_PHONE_CDA, "mobile_phone_cda__v", "personassistantphone__v", "personhomephone__v", "personotherphone__v" };
        public static readonly IReadOnlySet<string> ADDR_PHONE_FIELDS = new HashSet<string> { "phone_cda__v", FLD_ADDR_PHONE_2 };
        /// <summary>
        /// These three are static fields, not const, so they are read at run time and cannot be
        /// used in constant expressions. The two lengths are doubles, and an int compared with them
        /// is widened to double.
        /// </summary>
        public static int MINIMUM_SIGNATURE_POINTS = 3;
        public static double MINIMUM_SIGNATURE_LENGTH = 100.0;
        public static double MAXIMUM_SIGNATURE_STRING_LENGTH = 32000.0;

        /// <summary>
        /// Starts with a slash. Resolving it with new Uri(baseUri, path) therefore replaces any
        /// path the base URI already has rather than appending to it.
        /// </summary>
        public const string SF_PARAM_SEARCH_URL = "/api/v1/gateway-webapi/vaultcrm/clm-search";

        public static List<string> SHIP_ADDRESSES = new List<string>
        {
            FLD_ORDER_SHIP_LINE_1,
            FLD_ORDER_SHIP_LINE_2,
            FLD_ORDER_SHIP_CITY,
            FLD_ORDER_SHIP_STATE,
            FLD_ORDER_SHIP_COUNTRY,
            FLD_ORDER_SHIP_POSTAL,
            FLD_ORDER_SHIP_POSTAL_4
        };
        /// <summary>
        /// Mirrors SHIP_ADDRESSES entry for entry with the billing field names, in the same order.
        /// </summary>
        public static List<string> BILL_ADDRESSES = new List<string>
        {
            FLD_ORDER_BILLING_LINE_1,
            FLD_ORDER_BILLING_LINE_2,
            FLD_ORDER_BILLING_CITY,
            FLD_ORDER_BILLING_STATE,
            FLD_ORDER_BILLING_COUNTRY,
            FLD_ORDER_BILLING_POSTAL,
            FLD_ORDER_BILLING_POSTAL_4
        };

        /// <summary>
        /// Six fields, with zip before country and no zip+4 entry. The address lookup field
        /// FLD_MIFR_ADDRESS is not included.
        /// </summary>
        public static List<string> MIFR_ADDRESS_FIELDS = new List<string>
        {
            FLD_MIFR_ADDRESS_LINE_1,
            FLD_MIFR_ADDRESS_LINE_2,
            FLD_MIFR_CITY,
            FLD_MIFR_STATE,
            FLD_MIFR_ZIP,
            FLD_MIFR_COUNTRY
        };

        /// <summary>
        /// A dotted resource name. It must match the name the resource carries in the assembly
        /// exactly, including case.
        /// </summary>
        public const string HCP_TRANSLATIONS_RESOURCE_PATH = "MelneDor.Common.Assets.HCPTranslation.csv";

        // Engage Link
        public const string FLD_Engage_Link_Apps = "engage_link_apps__v";
        public const string FLD_Engage_Link_Account_Selection = "engage_link_account_selection__v";
        /// <summary>
        /// The app names "CopyURL" and "WhatsApp" are mixed-case words. The sent-message picklist
        /// value for the same app is "whatsapp__v", a different string.
        /// </summary>
        public const string FLD_Engage_Link_Apps_CopyUrl = "CopyURL";
        public const string FLD_Engage_Link_Apps_WhatsApp = "WhatsApp";
        public const string FLD_Engage_Link_Allow_Sending_Of_Custom_Presentation = "allow_sending_of_custom_presentation__v";

        // Sent Message
        public const string VAL_SENT_MESSAGE_RECORD_TYPE_CONTENT = "content__v";
        public const string VAL_SENT_MESSAGE_RECORD_TYPE_REMOTE_MEETING_INVITE_LINK = "remote_meeting_invite_link__v";
        public const string PICKLIST_SENT_MESSAGE_SENT_VIA_WHATSAPP = "whatsapp__v";
        public const string PICKLIST_SENT_MESSAGE_SENT_VIA_LINE_WORKS = "line_works__v";
        public const string PICKLIST_SENT_MESSAGE_TRANSACTION_TYPE_VAULT_CONTENT = "vault_content__v";
        public const string PICKLIST_SENT_MESSAGE_TRANSACTION_TYPE_CUSTOM_CONTENT = "custom_content__v";
        public const string PICKLIST_SENT_MESSAGE_TRANSACTION_TYPE_WEBSITE_CONTENT = "website_content__v";
        public const string PICKLIST_SENT_MESSAGE_TRANSACTION_TYPE_MSTEAMS_JOIN_URL = "ms_teams_join_url__v";
        public const string PICKLIST_SENT_MESSAGE_TRANSACTION_TYPE_REMOTE_CLM = "remote_clm_link__v";
        /// <summary>
        /// The message value keys are camelCase and have no suffix, unlike the field names beside
        /// them.
        /// </summary>
        public const string KEY_SENT_MESSAGE_MESSAGE_VALUES_CLM_PRESENTATION = "clmPresentation";
        public const string KEY_SENT_MESSAGE_MESSAGE_VALUES_INCLUDE_FOOTER = "includeFooter";
        public const string KEY_SENT_MESSAGE_MESSAGE_VALUES_ISI_TORTENEX_MESSAGE = "isiTortenexMessage";
        public const string KEY_SENT_MESSAGE_MESSAGE_VALUES_PI_TORTENEX_MESSAGE = "piTortenexMessage";
        public const string FLD_SENT_MESSAGE_MULTICHANNEL_ACTIVITY = "multichannel_activity__v";
        public const string FLD_SENT_MESSAGE_SENT_FROM_PLATFORM = "sent_from_platform__v";

        // CLM Disable Actions
        public const string PICKLIST_DISABLE_ACTIONS_ZOOM = "zoom__v";
        /// <summary>
        /// The disable-action values zoom, swipe, pinch to exit, rotation lock, navigation bar and
        /// history buttons are compared as exact strings.
        /// </summary>
        public const string PICKLIST_DISABLE_ACTIONS_SWIPE = "swipe__v";
        public const string PICKLIST_DISABLE_ACTIONS_PINCH_TO_EXIT = "pinch_to_exit__v";
        public const string PICKLIST_DISABLE_ACTIONS_ROTATION_LOCK = "rotation_lock__v";
        public const string PICKLIST_DISABLE_ACTIONS_NAVIGATION_BAR = "navigation_bar__v";
        public const string PICKLIST_DISABLE_ACTIONS_HISTORY_BUTTONS = "history_buttons__v";

        // Message Template
        public const string VAL_MESSAGE_TEMPLATE_RECORD_TYPE_UNIVERSAL = "universal_content_template__v";
        public const string VAL_MESSAGE_TEMPLATE_RECORD_TYPE_MANUAL_ASSIGN = "manual_assign_content_template__v";
        public const string VAL_MESSAGE_TEMPLATE_CONTENT_RECORD_TYPE = "message_template_content__v";
        public const string FLD_TEXT = "text__v";
        public const string FLD_USER_LANGUAGE_CODE = "user_language_code__v";
        public const string FLD_ABBREVIATION = "abbreviation__sys";
        public const string FLD_CC_DOUBLE_OPT_IN = "double_opt_in__v";
        public const string FLD_MC_CONSENT_RELATED_TRANS_ID = "related_transaction_id__v";
        public const string REQUIRE_DISCUSSION_YES = "yes__v";
        public const string REQUIRE_DISCUSSION_NO = "no__v";

        // Sample Inventory Item
        public const string FLD_SAMPLEINVITEM_SAMPLE = "sample__v";
        public const string FLD_SAMPLEINVITEM_LOT = "lot__v";
        public const string FLD_SAMPLEINVITEM_EXPIRATION_DATE = "expiration_date__v";
        public const string FLD_SAMPLEINVITEM_UM = "u_m__v";
        public const string FLD_SAMPLEINVITEM_COUNT = "count__v";
        public const string FLD_SAMPLEINVITEM_EXPECTED_QTY = "expected_quantity__v";
        public const string FLD_SAMPLEINVITEM_DIFFERENCE = "difference__v";
        public const string FLD_SAMPLEINV_NO_SAMPLE_LOT = "no_sample_lots__v";
        public const string FLD_SAMPLEINVITEM_LIST_NAME = "sample_inventory__vr";
        /// <summary>
        /// A PascalCase marker with underscores, not a field name.
        /// </summary>
        public const string NoEventHandling = "No_Event_Handling";

        // Analytics
        public const string FLD_DATAMAPTEMPLATE_Scale = "scale__v";
        public const string FLD_DATAMAPTEMPLATE_ColumnLabel = "column_label__v";
        public const string FLD_DATAMAPTEMPLATE_SecondColumnLabel = "second_column_label__v";
        public const string FLD_DATAMAPTEMPLATE_ContainsGoals = "contains_goals__v";
        public const string FLD_DATAMAPTEMPLATE_Payer_Plan_Mapped = "payer_plan_mapped__v";
        public const string FLD_ANALYTICSFILES_DataMapTemplateId = "data_map_template_id__v";
        public const string FLD_ANALYTICSFILES_DataDate = "data_date__v";
        public const string FLD_ANALYTICSFILES_Scale = "scale__v";
        public const string FLD_ANALYTICSFILES_Buckets = "buckets__v";
        public const string FLD_ANALYTICSFILES_ColumnLabel = "column_label__v";
        public const string FLD_ANALYTICSFILES_SecondColumnLabel = "second_column_label__v";
        public const string FLD_ANALYTICSFILES_Status = "analytics_files_status__v";
        public const string FLD_ANALYTICSFILES_Market = "market__v";
        public const string FLD_AccountSalesSummaryInsights_AccountId = "account_id__v";
        /// <summary>
        /// The id fields of the insights object use the _vod__c pattern, while their paired names
        /// (market__v, product_group__v) use __v.
        /// </summary>
        public const string FLD_AccountSalesSummaryInsights_MarketId = "Market_Id_vod__c";
        public const string FLD_AccountSalesSummaryInsights_Market = "market__v";
        public const string FLD_AccountSalesSummaryInsights_ProductGroupId = "Product_Group_Id_vod__c";
        public const string FLD_AccountSalesSummaryInsights_ProductGroup = "product_group__v";
        public const string FLD_AccountSalesSummaryInsights_SalesDate = "sales_date__v";
        public const string FLD_AccountSalesSummaryInsights_SalesData = "Sales_Data_vod__c";
        public const string LABEL_CONNECT_SOBJECT_MODEL = "InitConnectedSObjectModel";
        public const string FLD_LOCATION = "location__v";

        // State Distributor
        public const string FLD_STATE_DISTRIBUTOR_REQUIRED_VOD = "state_distributor_required__v";
        public const string FLD_STATE_DISTRIBUTOR_VOD = "state_distributor__v";
        public const string FLD_STATE_DISTRIBUTOR_EXPIRATION_DATE_VOD = "state_distributor_expiration_date__v";
        public const string FLD_STATE_DISTRIBUTOR_STATUS_VOD = "state_distributor_status__v";
        public const string FLD_STATE_DISTRIBUTOR_CATEGORY_VOD = "state_distributor_category__v";
        public const string FLD_STATE_DISTRIBUTOR_LICENSE_EXEMPT_VOD = "state_distributor_license_exempt__v";
        public const string FLD_SHIP_STATE_DISTRIBUTOR_VOD = "ship_state_distributor__v";
        public const string FLD_SHIP_STATE_DISTRIBUTOR_EXPIRATION_DATE_VOD = "ship_state_distributor_exp_date__v";

        // Relationship suffixes
        public const string SUFFIX_RELATIONSHIP = "__vr";
        /// <summary>
        /// EndsWithRelationshipSuffix checks this and the two suffixes below. "__sysr" does not end
        /// with "__vr", so each suffix needs its own test.
        /// </summary>
        public const string SUFFIX_CUSTOM_RELATIONSHIP = "__cr";
        public const string SUFFIX_SYSTEM_RELATIONSHIP = "__sysr";
        /// <summary>
        /// Each prefix ends in an underscore, so appending a field name needs no separator:
        /// zvod_acc_ followed by name__v gives zvod_acc_name__v.
        /// </summary>
        public const string zvod_ACC_PREFIX = "zvod_acc_";
        public const string zvod_PARENTADDR_PREFIX = "zvod_adp_";
        public const string zvod_SHIPADDR_PREFIX = "zvod_ads_";
        public const string zvod_TSF_PREFIX = "zvod_tsf_";
        /// <summary>
        /// A PascalCase value despite the lower-case constant name.
        /// </summary>
        public const string versionData = "VersionData";
        public const string LABEL_EVENT_ATTENDEE_CHILD_ACCOUNT_TYPE = "Child Account";
        public const string LABEL_MEDICAL_INQ_FF = "Medical Inquiry Fulfillment";
        public const string EM_SIGN_IN_SHEET = "SIGN_IN_SHEET";
        public const string RATINGS_NO_PRODUCT_METRICS = "NO_PRODUCT_METRICS";
        public const string PARAMETER_DEFER_ATTENDEE_INIT = "Defer_Attendee_Init";

        // Territory
        public const string OBJ_TERRITORY = "territory__v";
        public const string OBJ_USERTERRITORY = "user_territory__v";
        public const string OBJ_ACCOUNTTERRITORY = "account_territory__v";
        /// <summary>
        /// These end in _b after the __v suffix, so "user_territory__v_b" does not end with __v.
        /// </summary>
        public const string USERTERRITORY_B = "user_territory__v_b";
        public const string ACCOUNTTERRITORY_B = "account_territory__v_b";
        /// <summary>
        /// Same text as OBJ_TERRITORY, used as a field name.
        /// </summary>
        public const string FLD_TERRITORYID = "territory__v";
        public const string FLD_TSF_ALLOWED_PRODUCTS = "allowed_products__v";
        /// <summary>
        /// Capitalised names with no suffix, matched with exactly this case.
        /// </summary>
        public const string FLD_TASK_PRIORITY = "Priority";
        public const string FLD_TASK_STATUS = "Status";
        public const string FLD_MYINSIGHTS_DATA_HTML_REPORT = "html_report__v";
        /// <summary>
        /// The same two strings as the key message target platform picklist values.
        /// </summary>
        public const string HTML_REPORT_TARGET_PLATFORM_SALESFORCE = "salesforce__v";
        public const string HTML_REPORT_TARGET_PLATFORM_VAULT = "vault__v";
        public const string PICKLIST_ENTRY_READONLY = "read_only__v";

        // Application
        public const string BASE_TITLE = "Vault CRM";
        public const string SANDBOX = "Sandbox";
        public const string PRODUCTION = "Production";
        public const string PLACEMENT_TARGET_BUTTON = "PlacementTargetButton";
        public const string ACTION_ITEM_PARENT_BUTTON = "ActionItemParentButton";
        public const string COMMAND_PROPERTY_NEW = "CommandNew";
        public const string PARENT_CALL_PARAM = "ParentCallReport";
        public const string NAVIGATION_STATE_PARAM = "NavigationState";
        public const string LOGO_ENGAGE_SVG = "ms-appx:///CRMDesktopResources/Logos/Engage.svg";
        public const string LOGO_MICROSOFT_TEAMS_SVG = "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.svg";
        public const string LOGO_ENGAGE_PNG = "ms-appx:///CRMDesktopResources/Logos/Engage.png";
        public const string LOGO_MICROSOFT_TEAMS_PNG = "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.png";
        public const string REMOTE_MEETING_BLUE_ICON = "ms-appx:///CRMDesktopResources/Assets/RemoteMeetingBlue.svg";

        // Remote signature
        public const string FLD_CALL_Signature_Captured_Remotely = "signature_captured_remotely__v";
        public const string FLD_CALL_Remote_Signature_Attendee_Name = "remote_signature_attendee_name__v";
        /// <summary>
        /// This and the audit field below hold the same text as
        /// FLD_CALL_Signature_Captured_Remotely, each as its own literal.
        /// </summary>
        public const string FLD_SamplesOrderTransaction_SignatureCapturedRemotely = "signature_captured_remotely__v";
        public const string FLD_SamplesOrderTransactionAudit_SignatureCapturedRemotely = "signature_captured_remotely__v";
        public const string FLD_CALL_SIGNATURE_CAPTURED_SHARE_LINK = "signature_captured_share_link__v";
        public const string FLD_CALL_SIGNATURE_REQUEST_UUID_VOD = "signature_request_uuid__v";

        // Layout section names
        public const string active__v = "active__v";
        /// <summary>
        /// The layout section constants are named after their values, so each name reads the same
        /// as its text.
        /// </summary>
        public const string buttons__c = "buttons__c";
        public const string zvod_consent_activity_tracking__v = "zvod_consent_activity_tracking__v";
        public const string address__c = "address__c";
        public const string details__c = "details__c";
        public const string sysinfo__c = "sysinfo__c";

        public const string PICKLIST_SENT_MESSAGE_SENT_VIA_COPY_URL = "copy_url__v";
        public const string PICKLIST_SENT_MESSAGE_SENT_VIA_QR_CODE = "qr_code__v";

        // Drag and drop
        public const string DRAGDROP_SLIDES_FORMAT = "AA2282AA-30FF-46B8-83C1-BEB38BBEBA52";
        public const string DRAGDROP_PRESENTATION_FORMAT = "CC80A0CB-05BC-4BC5-92E8-CE61CD8D60EE";

        public const string GenericPersonOotSvg = "ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericperson-oot.svg";
        public const string GenericBusinessOotSvg = "ms-appx:///CRMDesktopResources/Assets/crm-win-avatar-genericbusiness-oot.svg";
        /// <summary>
        /// Lower-case "true" and "false". bool.ToString() returns "True" and "False", so an ordinal
        /// comparison with that output fails unless it ignores case.
        /// </summary>
        public const string STRING_TRUE = "true";
        public const string STRING_FALSE = "false";
        public const string FLD_CONTROLLING_SHIP_TO_ADDRESS_ACCOUNT = "controlling_ship_to_address_account__v";
        public const string FLD_CONTROLLING_PARENT_ACCOUNT = "controlling_parent_account__v";
        /// <summary>
        /// PascalCase names with no suffix.
        /// </summary>
        public const string ActivePresentations = "ActivePresentations";
        public const string ActiveSlides = "ActiveSlides";
        public const string ActiveDocuments = "ActiveDocuments";
        public const string ActiveBinderNodes = "ActiveBinderNodes";

        /// <summary>
        /// Returns true when the name passes IsSomething(true) and ends in one of the three
        /// relationship suffixes. For example, account__vr, owner__sysr and x__cr give true, while
        /// account__v gives false.
        /// </summary>
        public static bool EndsWithRelationshipSuffix(string symbol)
        {
            // && short-circuits, so EndsWith runs only after IsSomething(true) returns true.
            // EndsWith(string) with no comparison argument is culture-sensitive and
            // case-sensitive, so "ACCOUNT__VR" returns false.
            return symbol.IsSomething(true)
                && (symbol.EndsWith(SUFFIX_RELATIONSHIP) || symbol.EndsWith(SUFFIX_SYSTEM_RELATIONSHIP) || symbol.EndsWith(SUFFIX_CUSTOM_RELATIONSHIP));
        }

        /// <summary>
        /// A static field, not const, so it is read at run time and cannot be used in a switch case
        /// label.
        /// </summary>
        public static string OBJ_SAMPLE_LOT = "sample_lot__v";

        /// <summary>
        /// Holds the four audit fields named in this set. SYS_INSFLDS below holds the same four
        /// plus created by, created date, mobile created time and owner.
        /// </summary>
        public static ISet<string> SYS_UPDFLDS = new HashSet<string>
        {
            FLD_LastModifiedBy,
            FLD_LastModifiedDate,
            FLD_LastDevice,
            FLD_MobileLastModifiedDateTime
        };

        /// <summary>
        /// A superset of SYS_UPDFLDS with eight names. Both use the default case-sensitive string
        /// comparer.
        /// </summary>
        public static ISet<string> SYS_INSFLDS = new HashSet<string>
        {
            FLD_LastModifiedBy,
            FLD_LastModifiedDate,
            FLD_LastDevice,
            FLD_MobileLastModifiedDateTime,
            FLD_CreatedBy,
            FLD_CreatedDateTime,
            FLD_MobileCreatedDateTime,
            FLD_OwnerId
        };

        /// <summary>
        /// These are static fields, not const, so they cannot appear in switch case labels or
        /// attribute arguments.
        /// </summary>
        public static string FLD_REACTION = "reaction__v";
        public static string PICKLIST_REACTION_POSITIVE = "positive__v";
        public static string PICKLIST_REACTION_NEUTRAL = "neutral__v";
        public static string PICKLIST_REACTION_NEGATIVE = "negative__v";
        public static string FLD_VEHICLE = "vehicle__v";
        public static string FLD_TOT_DATE = "date__v";
        public static string FLD_ATTACHMENT_PARENT_OBJECT = "ParentObject";
        public static string FLD_ATTACHMENT_PARENTID = "ParentId";
        public static string FLD_ATTACHMENT_BODY = "Body";
        /// <summary>
        /// Upper-case keys with underscores, not API field names.
        /// </summary>
        public static string SIGN_IN = "SIGN_IN";
        public static string FORGOT_PASSWORD = "FORGOT_PASSWORD";
        public static string FORGOT_PASSWORD_URL = "FORGOT_PASSWORD_URL";
        public static string WELCOME_TEXT = "WELCOME_TEXT";

        /// <summary>
        /// Three button names ending in _vod, stored in a HashSet with the default case-sensitive
        /// comparer.
        /// </summary>
        public static HashSet<string> DCREditButtonNames = new HashSet<string>
        {
            "Edit_DCR_vod",
            "Edit_Child_Account_DCR_vod",
            "Edit_Address_DCR_vod"
        };

        /// <summary>
        /// User settings fields held as static fields rather than const. FLD_USER_LABEL_SET is
        /// "label_set__sys", unlike FLD_LABEL_SET ("label_set__v").
        /// </summary>
        public static string FLD_USER_FORCE_REFRESH = "force_full_refresh__v";
        public static string FLD_USER_LOAD_VTRANS = "upload_vtrans__v";
        public static string FLD_CLEAR_CLIENT_SYNC_ERRORS = "clear_client_sync_errors__v";
        public static string FLD_USER_ENABLE_MS_TEAMS = "enable_ms_teams__v";
        public static string FLD_MS_GRAPH_API_AUTHORIZED = "ms_graph_api_authorized__v";
        public static string FLD_USER_ALTERNATE_CDN = "alternate_cdn__v";
        public static string FLD_USER_ENABLE_CLM_TESTING_FEATURES = "enable_clm_testing_features__v";
        public static string FLD_USER_CUSTOM_APPLICATION = "custom_application__v";
        public static string FLD_USER_LABEL_SET = "label_set__sys";
        /// <summary>
        /// The capitalised "Case", a different string from OBJ_CASE_V ("case__v").
        /// </summary>
        public static string OBJ_CASE = "Case";

        /// <summary>
        /// Holds two controlling fields and product_map__v. Membership is ordinal and
        /// case-sensitive.
        /// </summary>
        public static readonly IReadOnlySet<string> HiddenControllingFields = new HashSet<string>
        {
            FLD_CONTROLLING_SHIP_TO_ADDRESS_ACCOUNT,
            FLD_CONTROLLING_PARENT_ACCOUNT,
            FLD_PRODUCT_MAP
        };

        /// <summary>
        /// List of object fields that cannot be modified by user.
        /// </summary>
        public static readonly IReadOnlySet<string> HiddenFields = new HashSet<string>
        {
            FLD_STATUSV,
        };

        /// <summary>
        /// Holds the lifecycle and lifecycle state fields. DataFeedDefaultValueFields below holds
        /// the same two plus global_id__sys.
        /// </summary>
        public static readonly IReadOnlySet<string> SkipRequiredCheckFields = new HashSet<string>
        {
            FLD_LIFECYCLE_STATE,
            FLD_LIFECYCLE
        };

        /// <summary>
        /// A superset of SkipRequiredCheckFields that adds global_id__sys.
        /// </summary>
        public static readonly IReadOnlySet<string> DataFeedDefaultValueFields = new HashSet<string>
        {
            FLD_GLOBAL_ID,
            FLD_LIFECYCLE_STATE,
            FLD_LIFECYCLE
        };

        // objects that have transaction objects looking up to CALL2
        public static readonly IReadOnlySet<string> ObjectsWithTransactionsLookingUpToCall = new HashSet<string>
        {
            OBJ_CALL2_SAMPLE_CANCEL,
            OBJ_MEDICAL_INQUIRY_FULFILLMENT_RESPONSE,
            OBJ_MEDICAL_INSIGHT,
            OBJ_SURVEY_TARGET,
            OBJ_SUGGESTION_FEEDBACK,
            OBJ_SENT_MESSAGE,
            OBJ_MULTICHANNEL_ACTIVITY_LINE,
            OBJ_MULTICHANNEL_ACTIVITY,
            OBJ_COMMERCIAL_INSIGHT,
            OBJ_DOCUMENTED_INTEREST,
        };
        /// <summary>
        /// Holds four names. None of them is also in ObjectsWithTransactionsLookingUpToCall above,
        /// so a check against both sets covers fourteen object names.
        /// </summary>
        public static readonly IReadOnlySet<string> ObjectsWithTransactionsLookingUpToCallChildren = new HashSet<string>
        {
            OBJ_CALL_DOCUMENTED_INTEREST,
            OBJ_MEDICAL_INQUIRY_FULFILLMENT,
            OBJ_MULTICHANNEL_CONSENT,
            OBJ_SENT_EMAIL,
        };

        /// <summary>
        /// A name listed more than once is stored once, because HashSet.Add ignores a value that is
        /// already present and raises no exception. Removing one copy of a repeated name does not
        /// take that object out of the set.
        /// </summary>
        public static readonly IReadOnlySet<string> ObjectsExcludedFromFroalaRichTextEditor = new HashSet<string>
        {
            OBJ_ACTION_ITEM,
            OBJ_EM_ATTENDEE,
            OBJ_EM_BUDGET,
            OBJ_CALL_CLICKSTREAM,
            OBJ_CALL2_DETAIL,
            OBJ_CALL2_DISCUSSION,
            OBJ_CALL2_EXPENSE,
            OBJ_CALL_FOLLOWUP_TASK,
            OBJ_CALL_FOLLOWUP_TEMPLATE,
            OBJ_CALL2_KEY_MESSAGE,
            OBJ_CALL_OBJECTIVE,
            OBJ_CALL2_SAMPLE,
            OBJ_CALL,
            OBJ_COMMERCIAL_INSIGHT,
            OBJ_DCR_Field_Type,
            OBJ_EM_EVENT,
            OBJ_EM_CATALOG,
            OBJ_EM_EVENT_ACTION,
            OBJ_EM_EVENT_BUDGET,
            OBJ_EM_BUSINESS_RULE_CONFIGURATION,
            OBJ_EM_BUSINESS_RULE,
            OBJ_EM_EVENT_CONFIGURATION_COUNTRY,
            OBJ_EM_EVENT_CONFIGURATION,
            OBJ_EM_EVENT_HISTORY,
            OBJ_EM_EVENT_LAYOUT,
            OBJ_EM_EVENT_MATERIAL,
            OBJ_EM_EVENT_NOTE,
            OBJ_EM_EVENT_OVERRIDE,
            OBJ_EM_EVENT_PRODUCT,
            OBJ_EM_EVENT_RULE,
            OBJ_EM_EVENT_SESSION_ATTENDEE,
            OBJ_EM_EVENT_SESSION,
            OBJ_EM_EVENT_SPEAKER,
            OBJ_EM_STAGE_CONFIGURATION,
            OBJ_EM_EVENT_TASK,
            OBJ_EM_EVENT_TEAM_MEMBER,
            OBJ_CALL_MULTI_EXPENSE,           
            OBJ_CALL2_EXPENSE,
            OBJ_INVENTORY_MONITOR_LINE,
            OBJ_INVENTORY_MONITOR,
            OBJ_MEDICAL_DISCUSSION,
            OBJ_MEDICAL_EVENT,
            OBJ_MEDICAL_EVENT,
            OBJ_MEDICAL_INQUIRY_FULFILLMENT_RESPONSE,
            OBJ_MEDICAL_INQUIRY_FULFILLMENT,
            OBJ_MEDICAL_INQUIRY,
            OBJ_MEDICAL_INTERACTION,
            OBJ_MEDICAL_INSIGHT,
            OBJ_MEDX_ATTENDEE,
            OBJ_MEDX_COMPONENT,
            OBJ_MEDX_DISCUSSION_ATTENDEE,
            OBJ_MEDX_DISCUSSION,
            OBJ_MEDX_KEY_MESSAGE,
            OBJ_MEDX_MEETING_MATERIAL,
            OBJ_ORDER_LINE,
            OBJ_ORDER,
            OBJ_QUESTION_RESPONSE,
            OBJ_SURVEY_QUESTION,
            OBJ_SURVEY,
            OBJ_SURVEY_TARGET,
        };


        /// <summary>
        /// Holds thirty account field names. Some come from constants such as SYS_FLD_ID, FLD_NAME
        /// and FLD_OBJECT_TYPE, and some are literals such as first_name_cda__v and
        /// sample_default__v.
        /// </summary>
        public static readonly ISet<string> AccountFields = new HashSet<string>
        {
            SYS_FLD_ID,
            "suffix_cda__v",
            "middle_name_cda__v",
            FLD_PREFERRED_NAME,
            FLD_CREDENTIALS,
            FLD_SALUTATION,
            "first_name_cda__v",
            "last_name_cda__v",
            FLD_NAME,
            FLD_ACCOUNT_ISPERSON,
            "personcontactid__v",
            FLD_ACCOUNT_RESTRICTED_PRODUCTS,
            FLD_DO_NOT_CALL,
            FLD_CALL_REMINDER,
            FLD_SEGMENTATIONS,
            FLD_ACCOUNT_EMAIL_OPT_TYPE,
            FLD_OBJECT_TYPE,
            FLD_ACCOUNT_FORMATTED_NAME,
            FLD_ACCOUNT_PRIMARY_PARENT,
            "sample_default__v",
            FLD_ACCOUNT_IDENTIFIER,
            FLD_SIGNATURE_PAGE_DISPLAY_NAME,
            FLD_ACCOUNT_GROUP,
            FLD_ACCOUNT_ORDER_TYPE,
            FLD_ACCOUNT_DEF_ORDER_TYPE,
            FLD_ACCOUNT_NO_ORDER,
            FLD_ACCOUNT_SEARCH_LASTFIRST,
            FLD_ACCOUNT_SEARCH_FIRSTLAST,
            FLD_ACCOUNT_IM_TYPE,
            FLD_ACCOUNT_DEF_IM_TYPE
        };

        /// <summary>
        /// Maps an object name to a set of extra field names; for example, OBJ_ACCOUNT maps to {
        /// formatted_name__v }. Keys use the default case-sensitive comparer. A key added twice
        /// would make Dictionary.Add throw during type initialization, which surfaces as a
        /// TypeInitializationException on first use of the class. Looking up an absent object with
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<string, HashSet<string>> AdditionalSelectFieldsByObjectName = new Dictionary<string, HashSet<string>>
        {
            { OBJ_GROUP, new HashSet<string> { FLD_LABEL } },
            { OBJ_VCOUNTRY, new HashSet<string> { FLD_VCOUNTRY_COUNTRY_NAME } },
            { OBJ_EM_CATALOG, new HashSet<string> { FLD_EM_CATALOG_NAME } },
            { OBJ_EM_ATTENDEE, new HashSet<string> { FLD_EM_ATTENDEE_NAME } },
            { OBJ_EM_EVENT_BUDGET, new HashSet<string> { FLD_EM_EVENT_BUDGET_NAME } },
            { OBJ_EM_EXPENSE_ESTIMATE, new HashSet<string> { FLD_EM_EXPENSE_TYPE_NAME } },
            { OBJ_EM_EVENT_SPEAKER, new HashSet<string> { FLD_EM_EVENT_SPEAKER_NAME } },
            { OBJ_EM_EVENT_MATERIAL, new HashSet<string> { FLD_EM_EVENT_MATERIAL_NAME } },
            { OBJ_ACCOUNT, new HashSet<string> { FLD_ACCOUNT_FORMATTED_NAME } }
        };

        // Table and column names of the local database that DatabaseFunc uses.
        public const string FLD_ID = "id";
        /// <summary>
        /// Same text as FLD_MOBILE_ID and FLD_MCAL_MOBILE_ID, each written as its own literal.
        /// </summary>
        public const string FLD_MOBILEID = "mobile_id__v";
        public const string FLD_ISDELETED = "IsDeleted";
        public const string FLD_ISCLEARED = "IsCleared";
        public const string FLD_SERVERTIMESTAMP = "ServerTimeStamp";
        /// <summary>
        /// An alias of FLD_COMPOSITE_UPLOAD, so it carries the leading underscore and the __x
        /// ending.
        /// </summary>
        public const string FLD_COMPOSITEUPLOAD = FLD_COMPOSITE_UPLOAD;
        public const string FLD_ANALYTICS_TIMESTAMP = "AnalyticsTimestamp";
        public const string FLD_OBJNAME = "ObjectName";
        public const string FLD_CRC = "CRC";
        public const string FLD_DATA = "Data";
        /// <summary>
        /// An alias of OBJ_ATTACHMENT, so the column is named "attachment__sys".
        /// </summary>
        public const string FLD_ATTACHMENT = OBJ_ATTACHMENT;
        public const string FLD_ATTACHMENTID__SYS = "attachment_id__sys";
        /// <summary>
        /// FLD_CALL2 aliases FLD_CALL ("call2__v"), and FLD_CALLDATE aliases FLD_CALL_DATE.
        /// </summary>
        public const string FLD_CALL2 = FLD_CALL;
        public const string FLD_CALLDATE = FLD_CALL_DATE;
        public const string FLD_PARENTCALL = "parent_call__v";
        /// <summary>
        /// These three alias the settings, user territory and analytics files object names, so the
        /// local names change together with the object names.
        /// </summary>
        public const string OBJ_TORTENEX_SETTINGS = OBJ_TORTENEX_SETTING;
        public const string OBJ_USER_TERRITORY = OBJ_USERTERRITORY;
        public const string OBJ_ANALYTIC_FILES = OBJ_ANALYTICS_FILES;
        /// <summary>
        /// Local table names such as LastSync_vod and DescribeObject are PascalCase and carry no
        /// __v suffix. The _NEW variants differ only by the New ending.
        /// </summary>
        public const string TBL_LASTSYNC = "LastSync_vod";
        public const string TBL_USER_INFO = "UserInfo";
        public const string TBL_DESCRIBEOBJECT = "DescribeObject";
        public const string TBL_DESCRIBEOBJECT_NEW = "DescribeObjectNew";
        public const string TBL_DESCRIBELAYOUT = "DescribeLayout";
        public const string TBL_DESCRIBELAYOUT_NEW = "DescribeLayoutNew";
        public const string TBL_CONTENTDOCUMENT = "contentdocument__v";
        public const string TBL_DOCUMENT_CAP = "Document";

        // Names the transaction builder (CommFunc) uses for the objects above.
        public const string ACCOUNT_OBJECT = OBJ_ACCOUNT;
        /// <summary>
        /// Each of these names is an alias of an OBJ_ or FLD_ constant, so it always equals the
        /// object or field name it is built from.
        /// </summary>
        public const string ACCOUNT_LIST_ITEM_OBJECT = OBJ_ACCOUNT_LIST_ITEM;
        public const string AFFILIATION_OBJECT = OBJ_AFFILIATION;
        public const string ATTACHMENT_OBJECT = OBJ_ATTACHMENT;
        public const string CALL2_OBJECT = OBJ_CALL;
        public const string CHILD_AFFILIATION_FIELD = FLD_CHILD_AFFILIATION;
        public const string CYCLE_PLAN_OBJECT = OBJ_CYCLE_PLAN;
        public const string DYNAMIC_ATTRIBUTES_OBJECT = OBJ_DYNAMIC_ATTRIBUTE;
        public const string MCHANNEL_CONSENT_OBJECT = OBJ_MULTICHANNEL_CONSENT;
        public const string MEDICAL_INQUIRY_OBJECT = OBJ_MEDICAL_INQUIRY;
        public const string ORDER_OBJECT = OBJ_ORDER;
        public const string ORDER_LINE_OBJECT = OBJ_ORDER_LINE;
        public const string PERSON_OBJECT = OBJ_PERSON;
        public const string QUESTION_RESPONSE_OBJECT = OBJ_QUESTION_RESPONSE;
        public const string USER_DETAIL_OBJECT = OBJ_USER_DETAIL;
        /// <summary>
        /// Territory specific fields: sent under the type label TRANSACTION_TYPE_TERRITORY_FIELD.
        /// </summary>
        public const string TERRITORY_FIELD_OBJECT = OBJ_TSF;
        /// <summary>
        /// These two alias STATUS_SUBMITTED and STATUS_SAVED.
        /// </summary>
        public const string SUBMITTED_TERR_STATUS = STATUS_SUBMITTED;
        public const string SAVED_TERR_STATUS = STATUS_SAVED;
        /// <summary>
        /// The account object of a multichannel activity; its deletes are sent in bulk batches.
        /// </summary>
        public const string MchannelActivityAccountObjectName = "multichannel_activity_account__v";
        /// <summary>
        /// Type of the transaction group that carries the deletes of a send.
        /// </summary>
        public const string DELETE_TRANS = "DELETE";
        /// <summary>
        /// The account reference field (e.g. event_attendee__v.account__v).
        /// </summary>
        public const string FIELD_ACCOUNT = "account__v";
    }
}
