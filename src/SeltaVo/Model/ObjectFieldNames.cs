/*
 * Each field is a nested static class with one NAME constant, so the outer class scopes it:
 * PRICING_RULE.PRODUCT.NAME and PRICING_SUBRULE.PRODUCT.NAME both exist and here both hold
 * product__v. Only DCR_FIELD_TYPE, DATA_CHANGE_REQUEST, DATA_CHANGE_REQUEST_LINE and
 * NETWORK_FIELD_MAPPING declare an OBJECT_NAME class. C# forbids a member named like its enclosing
 * type, so a field class can never share the name of its own outer class.
 */
namespace SeltaVo.Model
{
    // Vault object and field names, one class per object: X.OBJECT_NAME.NAME is the object,
    // X.FIELD.NAME a field of it (the name the record's property carries and notifies).
    public static class PRICING_RULE
    {
        /// <summary>
        /// Most class names are the field name upper-cased without __v; PARENT_DCR and
        /// DATA_CHANGE_REQUEST.STATUS are the exceptions, so search by value, not by class name.
        /// </summary>
        public static class ACCOUNT { public const string NAME = "account__v"; }
        public static class ACCOUNT_GROUP { public const string NAME = "account_group__v"; }
        public static class COMPARISON_PRODUCT { public const string NAME = "comparison_product__v"; }
        public static class COMPARISON_TYPE { public const string NAME = "comparison_type__v"; }
        public static class CONTRACT { public const string NAME = "contract__v"; }
        public static class CROSS_PRODUCT_RULE { public const string NAME = "cross_product_rule__v"; }
        public static class END_DATE { public const string NAME = "end_date__v"; }
        public static class LIMIT_BOUND { public const string NAME = "limit_bound__v"; }
        public static class LIST_PRICE { public const string NAME = "list_price__v"; }
        public static class ORDER_CAMPAIGN { public const string NAME = "order_campaign__v"; }
        /// <summary>
        /// PAYMENT and PAYMENT_MAX, like FREE_GOODS_PERCENTAGE and FREE_GOODS_PERCENTAGE_MAX below,
        /// are two distinct fields, each with its own constant.
        /// </summary>
        public static class PAYMENT { public const string NAME = "payment__v"; }
        public static class PAYMENT_MAX { public const string NAME = "payment_max__v"; }
        public static class PRICING_GROUP { public const string NAME = "pricing_group__v"; }
        public static class PRODUCT { public const string NAME = "product__v"; }
        public static class RULE_DESCRIPTION { public const string NAME = "rule_description__v"; }
        public static class START_DATE { public const string NAME = "start_date__v"; }
        public static class SUGGESTION_TEXT { public const string NAME = "suggestion_text__v"; }
        public static class SUGGESTION_THRESHOLD { public const string NAME = "suggestion_threshold__v"; }
        /// <summary>
        /// The class is not sorted: the delivery, product limit and chain rule names follow
        /// SUGGESTION_THRESHOLD, so check the whole class for a name before adding it.
        /// </summary>
        public static class DELIVERY_ORDER { public const string NAME = "delivery_order__v"; }
        public static class MIN_DELIVERY_TIME_FRAME { public const string NAME = "min_delivery_time_frame__v"; }
        public static class DELIVERY_START_DATE { public const string NAME = "delivery_start_date__v"; }
        public static class DELIVERY_END_DATE { public const string NAME = "delivery_end_date__v"; }
        public static class PRODUCT_COMPARISON_TYPE { public const string NAME = "product_comparison_type__v"; }
        public static class PRODUCT_MINIMUM { public const string NAME = "product_minimum__v"; }
        public static class PRODUCT_MAXIMUM { public const string NAME = "product_maximum__v"; }
        public static class CHAIN_RULE { public const string NAME = "chain_rule__v"; }
        public static class CHAIN_RULE_OPERATOR { public const string NAME = "chain_rule_operator__v"; }
        public static class FREE_GOODS_PERCENTAGE { public const string NAME = "free_goods_percentage__v"; }
        /// <summary>
        /// Holds price_book__v, the same string as MSObject.FieldPriceBook.
        /// </summary>
        public static class PRICE_BOOK { public const string NAME = "price_book__v"; }
        public static class SUGGESTED_RETAIL_PRICE { public const string NAME = "suggested_retail_price__v"; }
        public static class FREE_GOODS_PERCENTAGE_MAX { public const string NAME = "free_goods_percentage_max__v"; }
    }
    public static class PRICING_SUBRULE
    {
        public static class PRODUCT { public const string NAME = "product__v"; }
        public static class COMPARISON_TYPE { public const string NAME = "comparison_type__v"; }
        /// <summary>
        /// Inside PRICING_SUBRULE an unqualified PRICING_RULE means this nested class, not the
        /// outer PRICING_RULE class; code in here that needs the outer class must write
        /// SeltaVo.Model.PRICING_RULE.
        /// </summary>
        public static class PRICING_RULE { public const string NAME = "pricing_rule__v"; }
        public static class MAX_QUANTITY { public const string NAME = "max_quantity__v"; }
        public static class MIN_QUANTITY { public const string NAME = "min_quantity__v"; }
        /// <summary>
        /// These two inventory monitoring names are declared on PRICING_SUBRULE and hold the field
        /// names as written; they differ from ModelConstants.INVENTORY_MONITORING_LINE, which is
        /// the object name.
        /// </summary>
        public static class INVENTORY_MONITORING_LINE_FIELD { public const string NAME = "inventory_monitoring_line_field__v"; }
        public static class INVENTORY_MONITORING_FIELD_VALUE { public const string NAME = "inventory_monitoring_field_value__v"; }
    }
    public static class PRODUCT_VIEW
    {
        public static class FILTER_CRITERIA { public const string NAME = "filter_criteria__v"; }
        public static class SHARING_GROUP { public const string NAME = "sharing_group__v"; }
        public static class ACTIVE { public const string NAME = "active__v"; }
    }
    public static class DCR_FIELD_TYPE
    {
        /// <summary>
        /// DCR_FIELD_TYPE and NETWORK_FIELD_MAPPING carry only their object name.
        /// </summary>
        public static class OBJECT_NAME { public const string NAME = "dcr_field_type__v"; }
    }
    public static class DATA_CHANGE_REQUEST
    {
        /// <summary>
        /// Its NAME equals DataChangeRequestConstants.ObjectName and
        /// DATA_CHANGE_REQUEST_LINE.DATA_CHANGE_REQUEST.NAME.
        /// </summary>
        public static class OBJECT_NAME { public const string NAME = "data_change_request__v"; }
        public static class ACCOUNT_EXTERNAL_ID { public const string NAME = "account_external_id__v"; }
        /// <summary>
        /// ACCOUNT, ADDRESS and CHILD_ACCOUNT each have an *_EXTERNAL_ID counterpart; the pairs are
        /// separate fields with separate constants.
        /// </summary>
        public static class ACCOUNT { public const string NAME = "account__v"; }
        public static class ADDRESS_EXTERNAL_ID { public const string NAME = "address_external_id__v"; }
        public static class ADDRESS { public const string NAME = "address__v"; }
        public static class CHILD_ACCOUNT { public const string NAME = "child_account__v"; }
        public static class CHILD_ACCOUNT_EXTERNAL_ID { public const string NAME = "child_account_external_id__v"; }
        public static class DCR_EXTERNAL_ID { public const string NAME = "dcr_external_id__v"; }
        public static class EXTERNAL_STATUS { public const string NAME = "external_status__v"; }
        public static class NOTES { public const string NAME = "notes__v"; }
        /// <summary>
        /// The class name shortens the value: PARENT_DCR holds parent_data_change_request__v.
        /// </summary>
        public static class PARENT_DCR { public const string NAME = "parent_data_change_request__v"; }
        public static class RESOLUTION_NOTE { public const string NAME = "resolution_note__v"; }
        public static class RESPONSE_DATETIME { public const string NAME = "response_datetime__v"; }
        public static class SENT_DATETIME { public const string NAME = "sent_datetime__v"; }
        /// <summary>
        /// STATUS holds data_change_request_status__v, not status__v, so it differs from
        /// ModelConstants.STATUS.
        /// </summary>
        public static class STATUS { public const string NAME = "data_change_request_status__v"; }
        public static class TYPE { public const string NAME = "type__v"; }
        public static class COUNTRY_MAPPING { public const string NAME = "country_mapping__v"; }
        /// <summary>
        /// ERROR, RESULT and RESOLUTION_NOTE hold the same strings as the like-named classes in
        /// DATA_CHANGE_REQUEST_LINE.
        /// </summary>
        public static class ERROR { public const string NAME = "error__v"; }
        public static class RESULT { public const string NAME = "result__v"; }
        /// <summary>
        /// The field the CRMModes values go into; CRMModes.NotUpdated is 0.
        /// </summary>
        public static class NETWORK_CUSTOMER_MASTER_MODE { public const string NAME = "network_customer_master_mode__v"; }
    }
    public static class DATA_CHANGE_REQUEST_LINE
    {
        public static class OBJECT_NAME { public const string NAME = "data_change_request_line__v"; }
        /// <summary>
        /// This nested DATA_CHANGE_REQUEST names the line's reference to its request and, inside
        /// this class, hides the outer DATA_CHANGE_REQUEST class.
        /// </summary>
        public static class DATA_CHANGE_REQUEST { public const string NAME = "data_change_request__v"; }
        public static class EXTERNAL_FIELD_API_NAME { public const string NAME = "external_field_api_name__v"; }
        public static class FIELD_API_NAME { public const string NAME = "field_api_name__v"; }
        public static class FIELD_NAME { public const string NAME = "field_name__v"; }
        public static class FINAL_VALUE { public const string NAME = "final_value__v"; }
        /// <summary>
        /// NEW_VALUE, OLD_VALUE and FINAL_VALUE each pair with a *_LOCALIZED_VALUE field further
        /// down; the pairs are separate strings.
        /// </summary>
        public static class NEW_VALUE { public const string NAME = "new_value__v"; }
        public static class OLD_VALUE { public const string NAME = "old_value__v"; }
        public static class RESOLUTION_NOTE { public const string NAME = "resolution_note__v"; }
        public static class RESULT { public const string NAME = "result__v"; }
        public static class ERROR { public const string NAME = "error__v"; }
        public static class NEW_LOCALIZED_VALUE { public const string NAME = "new_localized_value__v"; }
        public static class OLD_LOCALIZED_VALUE { public const string NAME = "old_localized_value__v"; }
        public static class FINAL_LOCALIZED_VALUE { public const string NAME = "final_localized_value__v"; }
    }
    public static class NETWORK_FIELD_MAPPING
    {
        public static class OBJECT_NAME { public const string NAME = "network_field_mapping__v"; }
    }
}
