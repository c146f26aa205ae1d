/*
 * Holds object API names as string constants, so code names objects by one shared literal; every
 * object name here ends in __v except the user and group objects.
 */
namespace SeltaVo.Utils
{
    /// <summary>
    /// Object (table) names, and the few names page scripts use with them.
    /// </summary>
    public static class TortenexObject
    {
        /// <summary>
        /// Account, ACCOUNT and account__v hold the same value, so comparing against any of them
        /// matches the same object.
        /// </summary>
        public const string Account = "account__v";
        public const string ACCOUNT = "account__v";
        public const string account__v = "account__v";
        public const string ChildAccount = "child_account__v";
        public const string ADDRESS = "address__v";
        /// <summary>
        /// UtilsMethods and eSubType also use this call2__v name.
        /// </summary>
        public const string CALL_OLD = "call2__v";
        public const string CALL_OBJECTIVE = "call_objective__v";
        public const string ACCOUNT_PLAN = "account_plan__v";
        public const string TSF = "tsf__v";
        public const string KEYMESSAGE = "key_message__v";
        public const string PRESENTATION = "clm_presentation__v";
        public const string HTMLREPORT = "html_report__v";
        public const string ORDER = "order__v";
        public const string INVENTORY_MONITORING = "inventory_monitoring__v";
        /// <summary>
        /// UtilsMethods reads user__sys fields for its USERNAME and USEREMAILADDRESS tokens.
        /// </summary>
        public const string USER = "user__sys";
        public const string GROUP = "group__sys";
        public const string OBJECT_TYPE = "object_type__v";
        /// <summary>
        /// From here on each constant is named exactly after its value.
        /// </summary>
        public const string product__v = "product__v";
        /// <summary>
        /// These seven names share the mc_cycle prefix.
        /// </summary>
        public const string mc_cycle__v = "mc_cycle__v";
        public const string mc_cycle_channel__v = "mc_cycle_channel__v";
        public const string mc_cycle_product__v = "mc_cycle_product__v";
        public const string mc_cycle_plan__v = "mc_cycle_plan__v";
        public const string mc_cycle_plan_channel__v = "mc_cycle_plan_channel__v";
        public const string mc_cycle_plan_product__v = "mc_cycle_plan_product__v";
        public const string mc_cycle_plan_target__v = "mc_cycle_plan_target__v";

        /// <summary>Field name as page scripts write it for a record's currency.</summary>
        public const string CURRENCY_ISO_CODE = "CurrencyIsoCode";

        /// <summary>JSON key of the number of records in a query response.</summary>
        public const string RECORD_COUNT = "record_count";
    }
}
