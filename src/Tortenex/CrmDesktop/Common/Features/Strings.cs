/*
 * Holds shared string constants: the Salesforce sign-in hosts, the custom URL protocol names, the
 * Squirrel update launch switches, an offline-mode flag, custom action keys, and __v object and
 * field names.
 */
namespace Tortenex.CrmDesktop.Common.Features
{
    public static class Strings
    {
        // Salesforce Oauth endpoints
        public const string SALESFORCE_PRODUCTION_URL = "https://login.salesforce.com";
        /// <summary>
        /// Production and test hosts are kept as separate constants, so a caller picks one for each
        /// sign-in.
        /// </summary>
        public const string SALESFORCE_TEST_URL = "https://test.salesforce.com";

        // Custom Protocols (Legacy and Vault)
        public const string CUSTOM_PROTOCOL_LEGACY_NAME = "tortenex";
        public const string CUSTOM_PROTOCOL_VAULT_NAME = "com.tortenex.vaultcrm";
        /// <summary>
        /// This is CUSTOM_PROTOCOL_VAULT_NAME followed by ://authorize; change the two together so
        /// they still agree.
        /// </summary>
        public const string CUSTOM_PROTOCOL_VAULT_URL = "com.tortenex.vaultcrm://authorize";

        // Check if launched by Squirrel (automatic updates)
        public const string SQUIRREL_ARGUMENT = "--squirrel";
        /// <summary>
        /// Both of these begin with SQUIRREL_ARGUMENT, so a prefix check on that constant would
        /// also match the first-run and updated switches.
        /// </summary>
        public const string SQUIRREL_FIRST_RUN = "--squirrel-firstrun";
        public const string SQUIRREL_UPDATED = "--squirrel-updated";
        public const string OFFLINE_MODE = "Offline_Mode";
        public const string ACCESS_TOKEN = "access_token";

        // custom actions
        public const string CUSTOM_ACTION_ACTION = "Action";
        /// <summary>
        /// Each id key here is a StartCallReportIdType member name followed by Id, one key for
        /// every member except Unknown; for example, MedicalInquiryFF pairs with
        /// MedicalInquiryFFId.
        /// </summary>
        public const string CUSTOM_ACTION_ACCOUNTID = "AccountId";
        public const string CUSTOM_ACTION_ADDRESSID = "AddressId";
        public const string CUSTOM_ACTION_CALL = "Call";
        public const string CUSTOM_ACTION_CALLID = "CallId";
        public const string CUSTOM_ACTION_CALLOBJECTIVEID = "CallObjectiveId";
        public const string CUSTOM_ACTION_CALLREPORT = "CallReport";
        public const string CUSTOM_ACTION_CHILDACCOUNTID = "ChildAccountId";
        public const string CUSTOM_ACTION_EMEVENTID = "EMEventId";
        public const string CUSTOM_ACTION_MEDICALEVENTID = "MedicalEventId";
        public const string CUSTOM_ACTION_MEDICALINQUIRYID = "MedicalInquiryId";
        public const string CUSTOM_ACTION_MEDICALINQUIRYFFID = "MedicalInquiryFFId";
        public const string CUSTOM_ACTION_ACCOUNTPLANID = "AccountPlanId";
        public const string CUSTOM_ACTION_CALLDISCUSSION_ACCOUNTTACTICID = "CallDiscussionAccountTacticId";
        /// <summary>
        /// MediaLibrary, Slide and Engage have the same spelling as the CustomAppActionTarget
        /// members of those names.
        /// </summary>
        public const string CUSTOM_ACTION_MEDIALIBRARY = "MediaLibrary";
        public const string CUSTOM_ACTION_DATA_LOADER = "DataLoader";
        public const string CUSTOM_ACTION_SLIDE = "Slide";
        public const string CUSTOM_ACTION_ENGAGE = "Engage";
        public const string account__v = "account__v";
        /// <summary>
        /// Same value as FieldNameConstants.ADDRESS__V.
        /// </summary>
        public const string address__v = "address__v";
        public const string child_account__v = "child_account__v";
        public const string data_change_request__v = "data_change_request__v";
        public const string data_change_request_line__v = "data_change_request_line__v";
        public const string data_change_request_mode__v = "data_change_request_mode__v";
        public const string edit__v = "edit__v";
        public const string mobile_id__v = "mobile_id__v";
        public const string new__v = "new__v";
        public const string pending__v = "pending__v";
        public const string submitted__v = "submitted__v";
        public const string tortenex_settings__v = "tortenex_settings__v";
        /// <summary>
        /// The two influence picklist values of an affiliation; a mirrored affiliation gets the
        /// other one (VMAffiliation).
        /// </summary>
        public const string AffiliationHasInfluenceFieldKey = "has_influence__v";
        public const string AffiliationIsInfluencedByFieldKey = "is_influenced__v";
    }
}
