/*
 * Turns locally stored records into MOBILE_TRANSACTION elements (each with an OBJECT element and
 * its FIELD elements) inside an XmlWriter the caller supplies. MTransaction holds one record's
 * field values, keyed by field name, for one object type. PurgeData compares it with an earlier
 * transaction for the same record and collects fields whose values are unchanged or empty on both
 * sides. The MobileXMLHelpers writers take such field dictionaries, or an UpdateObject carrying
 * original and new values. They filter fields against the insert and update lists that
 * MobileTransactionUtils reads through the SQLite connection, the metadata provider, IgnoreFields
 * and the purged set. WriteMobileCommObject adds the id of each inserted record to a caller-owned
 * substitutes set, and later fields whose values are in that set are written wrapped in @ markers,
 * so a record's insert must be written before anything that refers to it.
 */
using Metadata.SeltaVo.Metadata;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using SeltaVo.Model;
using SeltaVo.Repository;
using System.Linq;
using System.Collections.Frozen;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Service;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;

namespace SeltaVo.Sync
{
    /// <summary>
    /// Only SObjectType and Data are data members, so PurgedFields is not part of the serialized
    /// form. After DataContractSerializer deserialization, which runs neither constructors nor
    /// field initializers, _purgedFields is null; the null check at the top of PurgeData covers
    /// that case.
    /// </summary>
    [DataContract]
    public class MTransaction : MobileTransaction
    {
        /// <summary>
        /// The object type given here is the key PurgeData uses to look up MandatoryFields, so it
        /// must match that dictionary's keys exactly, including case.
        /// </summary>
        public MTransaction(string sObjectType)
        {
            this.sObjectType = sObjectType;
        }

        private string sObjectType;
        [DataMember]
        public string SObjectType
        {
            get { return sObjectType; }
            set { sObjectType = value; }
        }

        /// <summary>
        /// Field name to value, all as strings. A null value and an empty string are treated alike
        /// wherever this class tests for emptiness.
        /// </summary>
        private Dictionary<string, string> data = new Dictionary<string, string>();
        [DataMember]
        public Dictionary<string, string> Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Names of fields the writers skip when this transaction is written. The set is filled by
        /// PurgeData and passed to the writer methods as their purgedFields argument.
        /// </summary>
        private HashSet<string> _purgedFields = new HashSet<string>();
        public HashSet<string> PurgedFields
        {
            get { return _purgedFields; }
            set { _purgedFields = value; }
        }

        /// <summary>
        /// Only keys present in both this transaction and existingTransaction are examined, and
        /// keys are only ever added to PurgedFields, so repeated calls accumulate.
        /// existingTransaction and its Data must be non-null. Example: existing {note__v: "",
        /// rank__v: "2"} and new {note__v: null, rank__v: "2", extra__v: "x"} purge note__v and
        /// rank__v; extra__v is not examined because the existing transaction lacks it.
        /// </summary>
        public void PurgeData(MTransaction existingTransaction)
        {
            // Covers the null set left by deserialization or by a caller assigning null to
            // PurgedFields.
            if (this.PurgedFields == null)
            {
                PurgedFields = new HashSet<string>();
            }
            foreach (string key in existingTransaction.Data.Keys)
            {
                if (this.Data.ContainsKey(key))
                {
                    // These keys identify the record, its type and its new or changed state, so
                    // they are never purged here.
                    if (key == "id" ||
                        key == "object_type__v" ||
                        key == "mobile_id__v" ||
                        key == "IsNew_vod" ||
                        key == "IsChanged_vod")
                    {
                        continue;
                    }
                    // Object types with no entry in MandatoryFields have no protected fields
                    // beyond the five keys above.
                    if (MandatoryFields.ContainsKey(this.sObjectType))
                    {
                        if (MandatoryFields[this.sObjectType].Contains(key))
                        {
                            continue;
                        }
                    }
                    // Both sides empty: null and "" count the same, so a null in one and "" in the
                    // other still purges the field.
                    if (string.IsNullOrEmpty(this.Data[key]) && string.IsNullOrEmpty(existingTransaction.Data[key]))
                    {
                        //ok there's no data in the new transaction,  check for fields in the existing transaction that seem like defaults
                        PurgedFields.Add(key);
                    }
                    else if (this.Data[key] == existingTransaction.Data[key])
                    {
                        // Equal non-empty values are purged as unchanged. The == comparison on
                        // strings is ordinal and case-sensitive, so "Yes" against "yes" keeps the
                        // field.
                        PurgedFields.Add(key);
                    }
                }
            }
        }

        /// <summary>
        /// One static dictionary shared by every MTransaction and read by PurgeData. Keys are
        /// object type names and the lists are searched linearly with Contains. A field listed for
        /// an object type is kept even when its value is unchanged.
        /// </summary>
        public static Dictionary<string, List<string>> MandatoryFields = new Dictionary<string, List<string>>()
        {
            // These field are never to be purged
            {
                "call2__v",
                new List<string>()
                {
                    "account__v",
                    "account_plan__v",
                    "add_detail__v",
                    "address__v",
                    "address_line_1__v",
                    "address_line_2__v",
                    "allowed_products__v",
                    "assmca__v",
                    "attendees__v",
                    "attendee_type__v",
                    "call_type__v",
                    "cds__v",
                    "cds_expiration_date__v",
                    "child_account__v",
                    "child_account_id__v",
                    "city__v",
                    "clm__v",
                    "person__v",
                    "credentials__v",
                    "call_date__v",
                    "call_datetime__v",
                    "dea__v",
                    "dea_address__v",
                    "dea_address_line_1__v",
                    "dea_address_line_2__v",
                    "dea_city__v",
                    "dea_expiration_date__v",
                    "dea_state__v",
                    "dea_zip__v",
                    "dea_zip_4__v",
                    "disbursed_to__v",
                    "disclaimer__v",
                    "em_event__v",
                    "entity_reference_id__v",
                    "expense_amount__v",
                    "expense_attendee_type__v",
                    "incurred_expense__v",
                    "is_sampled_call__v",
                    "last_device__v",
                    "license__v",
                    "license_expiration_date__v",
                    "license_status__v",
                    "location_text__v",
                    "location_id__v",
                    "location_name__v",
                    "medical_event__v",
                    "medical_inquiry__v",
                    "mobile_created_datetime__v",
                    "mobile_last_modified_datetime__v",
                    "attendee_list__v",
                    "parent_address__v",
                    "parent_address_id__v",
                    "parent_call__v",
                    "parent_call_mobile_id__v",
                    "receipt_email__v",
                    "remote_meeting__v",
                    "request_receipt__v",
                    "salutation__v",
                    "sample_card__v",
                    "sample_limit_transaction_created__v",
                    "sample_send_card__v",
                    "ship_address_line_1__v",
                    "ship_address_line_2__v",
                    "ship_assmca__v",
                    "ship_cds__v",
                    "ship_cds_expiration_date__v",
                    "ship_city__v",
                    "ship_country__v",
                    "ship_dea__v",
                    "ship_dea_expiration_date__v",
                    "ship_license__v",
                    "ship_license_expiration_date__v",
                    "ship_license_status__v",
                    "ship_location__v",
                    "ship_location_id__v",
                    "ship_state__v",
                    "ship_state_distributor__v",
                    "ship_state_distributor_exp_date__v",
                    "ship_to_address__v",
                    "ship_to_location__v",
                    "ship_zip__v",
                    "ship_zip_4__v",
                    "signature__v",
                    "signature_date__v",
                    "signature_page_display_name__v",
                    "signature_page_image__v",
                    "signature_timestamp__v",
                    "state_province__v",
                    "state_distributor__v",
                    "state_distributor_address_id__v",
                    "state_distributor_address_line_1__v",
                    "state_distributor_address_line_2__v",
                    "state_distributor_city__v",
                    "state_distributor_expiration_date__v",
                    "state_distributor_state__v",
                    "state_distributor_zip__v",
                    "state_distributor_zip_4__v",
                    "call2_status__v",
                    "submitted_by_mobile__v",
                    "submit_timestamp__v",
                    "suggestion__v",
                    "supervising_physician__v",
                    "supervising_physician_credential__v",
                    "supervising_physician_license__v",
                    "supervising_physician_name__v",
                    "territory__v",
                    "total_expense_attendees_count__v",
                    "user__v",
                    "tortenex_remote_meeting_id__v",
                    "zip__v",
                    "zip_4__v",
                    "zvod_unique_group_activities__v"
                }
            },
            { "call2_detail__v", new List<string>() { "call2__v", "detail_group__v", "detail_priority__v", "detail_priority_text__v", "is_parent_call__v", "override_lock__v", "product__v", "type__v" } },
            { "call2_discussion__v", new List<string>() { "account__v", "account_tactic__v", "attendee_type__v", "call2__v", "call2_mobile_id__v", "person__v", "call_date__v", "detail_group__v", "entity_reference_id__v", "medical_event__v", "product__v", "product_strategy__v", "product_tactic__v", "user__v" } },
            { "call2_expense__v", new List<string>() { "account__v", "amount__v", "attendee_type__v", "call2__v", "person__v", "call_date__v", "entity_reference_id__v", "is_parent_call__v", "note__v", "type__v", "user__v" } },
            { "call2_key_message__v", new List<string>() { "account__v", "attendee_type__v", "call2__v", "category__v", "clm_id__v", "clm_presentation__v", "clm_presentation_name__v", "person__v", "call_date__v", "detail_group__v", "display_order__v", "duration__v", "entity_reference_id__v", "entity_reference_km_id__v", "is_parent_call__v", "key_message__v", "key_message_name__v", "override_lock__v", "presentation_id__v", "product__v", "reaction__v", "segment__v", "slide_version__v", "start_time__v", "user__v", "vehicle__v", "clm_presentation_version__v" } },
            { "call2_sample__v", new List<string>() { "amount__v", "apply_limit__v", "attendee_type__v", "call2__v", "call2_mobile_id__v", "cold_chain_status__v", "custom_text__v", "call_date__v", "distributor__v", "entity_reference_id__v", "lot__v", "manufacturer__v", "product__v", "product_value__v", "quantity__v", "tag_alert_number__v" } },
            { "call_clickstream__v", new List<string>() { "answer__v", "auxillaryid__v", "call__v", "clm_id__v", "key_message__v", "parentid__v", "popup_opened__v", "possible_answers__v", "presentation_id__v", "product__v", "range_value__v", "revision__v", "rollover_entered__v", "selected_items__v", "question__v", "survey_type__v", "text_entered__v", "toggle_button_on__v", "track_element_description__v", "track_element_id__v", "track_element_type__v", "usage_duration__v", "usage_start_time__v" } },
            { "call_objective__v", new List<string>() { "account__v", "account_plan__v", "account_tactic__v", "business_event__v", "business_event_target__v", "call2__v", "clm_presentation__v", "completed_flag__v", "contract__v", "contract_partner__v", "date__v", "delivery_method__v", "from_date__v", "inventory_monitoring__v", "inventory_monitoring_type__v", "name__v", "ncw_reason__v", "number_of_patients__v", "number_of_pis__v", "parent_objective__v", "plan_tactic__v", "product__v", "stakeholder__v", "suggestion__v", "to_date__v" } },
            { "content_acknowledgement__v", new List<string>() { "account__v", "call_reference__v", "call_text__v", "credentials__v", "delivery_date__v", "disclaimer__v", "not_received__v", "order_id__v", "received_by__v", "received_by_firstname__v", "received_by_lastname__v", "received_by_middle__v", "received_title__v", "request_receipt__v", "ship_address__v", "ship_address_line_1__v", "ship_address_line_2__v", "ship_assmca__v", "ship_cds__v", "ship_city__v", "ship_country__v", "ship_date__v", "ship_dea__v", "ship_license__v", "ship_location__v", "ship_state__v", "ship_state_distributor__v", "ship_zip__v", "ship_zip_4__c", "signature__v", "signature_date__v", "content_acknowledgement_status__v" } },
            { "content_acknowledgement_item__v", new List<string>() { "account__v", "content_acknowledgement__v", "distributor__v", "lot__v", "manufacturer__v", "product__v", "product_name__v", "received_quantity__v", "ship_quantity__v", "tracking__v", "u_m__v" } },
            { "data_change_request__v", new List<string>() { "account__v", "account_external_id__v", "address__v", "address_external_id__v", "child_account__v", "child_account_external_id__v", "country_mapping__v", "date_time__v", "dcr_external_id__v", "error__v", "external_status__v", "mobile_created_datetime__v", "mobile_last_modified_datetime__v", "network_customer_master_mode__v", "network_session_id__v", "notes__v", "parent_data_change_request__v", "resolution_note__v", "response_datetime__v", "result__v", "sent_datetime__v", "data_change_request_status__v", "type__v" } },
            { "data_change_request_line__v", new List<string>() { "data_change_request__v", "error__v", "external_field_api_name__v", "field_api_name__v", "field_name__v", "final_value__v", "final_localized_value__v", "mobile_created_datetime__v", "mobile_last_modified_datetime__v", "new_value__v", "new_localized_value__v", "old_value__v", "old_localized_value__v", "resolution_note__v", "result__v" } },
            { "inventory_monitoring__v", new List<string>() { "account__v", "account_id__v", "account_name__v", "assortment__v", "call2__v", "call_objective__v", "contract__v", "datetime__v", "entity_reference_id__v", "inventory_monitoring__v", "inventory_monitoring_date__v", "is_parent_inventory_monitoring__v", "mobile_created_datetime__v", "mobile_last_modified_datetime__v", "parent_inventory_monitoring_id__v", "photo_rank__v", "inventory_monitoring_status__v" } },
            { "inventory_monitoring_line__v", new List<string>() { "added_from_photo__v", "inventory_monitoring__v", "line_rank__v", "product__v", "product_identifier__v", "user_modified__v" } },
            { "medical_discussion__v", new List<string>() { "account__v", "account_tactic__v", "attendee_type__v", "call2_mobile_id__v", "person__v", "call_date__v", "detail_group__v", "discussion__v", "entity_reference_id__v", "interaction__v", "medical_event__v", "product__v", "product_strategy__v", "product_tactic__v", "user__v" } },
            { "medical_inquiry_fulfillment__v", new List<string>() { "account__v", "address_line_1__v", "address_line_2__v", "call__v", "city__v", "country__v", "delivery_method__v", "email__v", "entity_reference_id__v", "fax_number__v", "inquiry_text__v", "medical_inquiry__v", "mobile_created_datetime__v", "phone_number__v", "product__v", "rush_delivery__v", "state_province__v", "medical_inquiry_fulfillment_status__v", "zip__v" } },
            { "medical_inquiry_fulfillment_response__v", new List<string>() { "address_line_1__v", "address_line_2__v", "assign_to_comments__v", "assign_to_user__v", "city__v", "completed_by__v", "completed_datetime__v", "country__v", "email__v", "fax_number__v", "fulfillment_materials__v", "fulfillment_response__v", "interaction__v", "medical_inquiry_fulfillment__v", "method__v", "mobile_created_datetime__v", "phone_number__v", "reassign__v", "state_province__v", "medical_inquiry_fulfillment_respo_status__v", "zip__v" } },
            { "order__v", new List<string>() { "account__v", "account_group__v", "account_id__v", "account_name__v", "approval_status__v", "assortment__v", "best_discount_rule__v", "billing_address__v", "billing_address_line_1__v", "billing_address_line_2__v", "billing_city__v", "billing_contact__v", "billing_country__v", "billing_postal_code__v", "billing_postal_code_4__v", "billing_state__v", "call2__v", "contract__v", "datetime__v", "delivery_location__v", "delivery_order__v", "delivery_order_warning__v", "delivery_payment__v", "delivery_payment_rule__v", "delivery_rank__v", "disclaimer__v", "receipt_email__v", "entity_reference_id__v", "last_inventory_monitoring_date__v", "list_amount__v", "master_order__v", "mobile_created_datetime__v", "mobile_last_modified_datetime__v", "net_amount__v", "order_campaign__v", "order_date__v", "order_discount__v", "order_discount_rule__v", "order_free_goods__v", "order_list_amount__v", "order_net_amount__v", "order_net_amount_rule__v", "order_total_discount__v", "order_total_profit__v", "order_total_quantity__v", "parent_order__v", "payer__v", "payment__v", "payment_rule__v", "price_book__v", "request_receipt__v", "ship_address_line_1__v", "ship_address_line_2__v", "ship_city__v", "ship_country__v", "ship_postal_code__v", "ship_postal_code_4__v", "ship_state__v", "ship_to_address__v", "ship_to_address_text__v", "signature__v", "signature_date__v", "order_status__v", "total_discount__v", "warning__v", "wholesaler__v", "wholesaler_account_partner__v", "wholesaler_priority__v" } },
            { "order_line__v", new List<string>() { "added_from_pack__v", "brand_best_price_rule__v", "brand_discount__v", "brand_discount_rule__v", "brand_warning__v", "bundle_pack_name__v", "delivery_quantity__v", "discount_calculation_path__v", "final_net_price__v", "final_net_price_rule__v", "free_good_best_price_rule__v", "free_goods__v", "free_goods_rule__v", "group_discount__v", "group_discount_rule__v", "group_warning__v", "line_best_price_rule__v", "line_discount__v", "line_discount_rule__v", "line_warning__v", "list_amount__v", "list_price_rule__v", "net_amount__v", "net_amount_rule__v", "net_price__v", "net_price_rule__v", "order__v", "order_discount__v", "order_discount_rule__v", "payment__v", "payment_brand__v", "payment_brand_rule__v", "payment_group__v", "payment_group_rule__v", "payment_rule__v", "product__v", "product_group__v", "product_identifier__v", "profit__v", "quantity__v", "quantity_from_pack__v", "quantity_override__v", "rule__v", "suggested_retail_price__v", "suggested_retail_price_rule__v", "total_discount__v", "total_discount_rule__v", "total_payment__v", "total_payment_rule__v", "u_m__v" } },
            { "remote_meeting__v", new List<string>() { "attendance_report_process_status__v", "description__v", "latest_meeting_start_datetime__v", "meeting_id__v", "meeting_name__v", "scheduled_datetime__v", "scheduled__v" } },
            { "Task", new List<string>() { "ActivityDate", "Description", "ownerid__v", "Subject", "WhoId", "followup_activity_type__v" } },
            { "call_followup_task__v", new List<string>() { "name__v", "account__v", "description__v", "assigned_to__v", "product__v", "detail_group__v", "CustomFields" } },
            { "binder_node__sys", new List<string>() { "parent_binder_id__sys", "parent_binder_major_version__sys", "parent_binder_minor_version__sys", "content_id__sys", "content_major_version__sys", "content_minor_version__sys" } }
        };
    }

    /// <summary>
    /// Static writers share the metadata lookup, IgnoreFields and the mobile-id exclusion checks
    /// below. They hold no state of their own; the substitutes set that links one write to later
    /// ones belongs to the caller.
    /// </summary>
    public class MobileXMLHelpers
    {
        public enum CustomBinderTransactionTypes
        {
            I,
            U,
            VI,
            VU,
            // The names the binder upload uses: a new binder is inserted, a new version of an
            // existing one is a version insert, the approval of that version a version update,
            // and the expiry of a binder an update.
            Create = I,
            Update = VI,
            Transfer = VU,
            Delete = U
        }
        /// <summary>
        /// Resolved through the service locator on every access rather than cached, so
        /// ServiceLocator.Current must be configured before any writer that consults metadata is
        /// called.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Built once when the type is initialized. A FrozenSet with the default string comparer
        /// matches names ordinally and case-sensitively. Fields in this set are skipped by all
        /// three field-writing methods.
        /// </summary>
        public static FrozenSet<string> IgnoreFields = new List<string>()
        {
            "created_by__v",
            "created_date__v",
            "IsDeleted",
            "IsLocked",
            "modified_by__v",
            "modified_date__v",
            "MayEdit",
            "SystemModstamp",
            "IsNew_vod",
            "IsChanged_vod",
            "unlock__v"
        }.ToFrozenSet<string>();

        /// <summary>
        /// Values of these two fields are never wrapped in @ markers, even when they equal an id in
        /// the substitutes set.
        /// </summary>
        public static bool ExcludeMobileIdField(string fldName)
        {
            if ((fldName == "mobile_id__v") ||
                (fldName == "call2_mobile_id__v"))
            {
                return true;
            }
            return false;
        }

        public static string RemoveInvalidXmlChars(string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                {
                    return text;
                }
                // Replace Windows newline (<CR><LF>) with Unix newline (<LF>). SFx2 will not do <CR><LF> -> <LF>,
                // nor will it allow <CR><LF>. Desktop's XmlWriter will not do <CR><LF> -> &#10;, as only &#13;
                // is allowed https://www.w3.org/TR/2006/REC-xml-20060816/#sec-line-ends.
                text = text.Replace("\r\n", "\n");
                // LINQ filtering builds a new character array; characters above 0x1F are kept as
                // they are.
                return new string(text.Where(ch =>
                    ch > 0x1F ||
                    ch == '\t' ||
                    ch == '\n' ||
                    ch == '\r'
                ).ToArray());
            }
            catch (Exception ex)
            {
                // Returns text as it stood when the exception occurred, which may already have had
                // its CR LF pairs replaced.
                return text;
            }
        }

        // Custom objects write code V2
        public static void WriteMobileCustomBinderObject(SQLite.SQLiteConnection conn, XmlWriter xmlout, CustomBinderTransactionTypes transactionType, Dictionary<string, string> data, HashSet<string> purgedFields = null)
        {
            // A record without an "id" key produces no output at all.
            if (data.ContainsKey("id"))
            {
                var objectName = "documents";
                var id = data["id"];
                string objectTypeAPIName = null;
                // If object_type__v is absent, objectTypeAPIName stays null and the
                // default-formula lookup below runs without an object type.
                data.TryGetValue("object_type__v", out objectTypeAPIName);

                xmlout.WriteStartElement("MOBILE_TRANSACTION");

                xmlout.WriteAttributeString("id", id);
                var isInsert = false;
                string action = string.Empty;
                switch (transactionType)
                {
                    case CustomBinderTransactionTypes.I:
                        isInsert = true;
                        action = "I";
                        break;
                    case CustomBinderTransactionTypes.VI:
                        isInsert = true;
                        action = "VI";
                        break;
                    case CustomBinderTransactionTypes.U:
                        isInsert = false;
                        action = "U";
                        break;
                    case CustomBinderTransactionTypes.VU:
                        isInsert = false;
                        action = "VU";
                        break;
                    // Reached only for a value outside the four defined numbers, such as a cast
                    // integer. The method logs and returns without writing the action or any
                    // fields.
                    default:
                        Logger.Instance.Error($"wrong binder transaction type - {transactionType}");
                        return;
                }
                xmlout.WriteAttributeString("action", action);

                xmlout.WriteStartElement("OBJECT");
                xmlout.WriteAttributeString("name", objectName);

                // Both lists come from the local database for "documents". Inserts draw their
                // fields from the first list, updates from the second.
                var newObjectFieldsForSync = MobileTransactionUtils.getNewObjectFieldsForSync(conn, objectName);
                var fieldsForUpdateObject = MobileTransactionUtils.getFieldsForUpdateObject(conn, objectName);
                // status__v is added to the returned update list so an update can carry the binder
                // status whether or not the stored list includes it.
                fieldsForUpdateObject.Add("status__v");

                // Each field goes through the checks below in order, and the first one that
                // matches skips it. Fields are written in the dictionary's enumeration order.
                foreach (var fld in data)
                {
                    // For inserts skip Id for Update object
                    if (isInsert && fld.Key.Equals("id"))
                        continue;

                    // On insert, only fields named in the new-object list are sent.
                    if (isInsert && !newObjectFieldsForSync.Contains(fld.Key))
                        continue;

                    // On update, only fields named in the update list are sent; this includes id
                    // only if the list contains it.
                    if (!isInsert && !fieldsForUpdateObject.Contains(fld.Key))
                        continue;

                    // Binder Objects need to save default values as well as user values which aren't empty
                    if (isInsert)
                    {
                        // On insert, an empty value is still written, as an empty attribute, when
                        // the field has a default value formula for this object type. Without such
                        // a formula it is dropped.
                        if (string.IsNullOrEmpty(fld.Value))
                        {
                            // objectName is the literal "documents" here, so this check does not
                            // skip anything in this method.
                            if (string.IsNullOrEmpty(objectName))
                                continue;
                            Field vaultFieldDefn = MetadataProvider.GetFieldDefn(objectName, fld.Key);
                            // A field with no metadata definition counts as having no default
                            // formula and is skipped.
                            if (vaultFieldDefn == null || string.IsNullOrEmpty(MetadataProvider.GetDefaultValueFormula(objectName, vaultFieldDefn.Name, objectTypeAPIName)))
                                continue;
                        }
                    }

                    if (fld.Key == "object_type__v")
                    {
                        // object_type__v is skipped when it is empty or equal to this fixed
                        // literal.
                        if (string.IsNullOrEmpty(fld.Value) || fld.Value == "012000000000000AAA")
                            continue;
                    }

                    // Fields that PurgeData found unchanged for this record are left out.
                    if (purgedFields != null && purgedFields.Contains(fld.Key))
                        continue;

                    if (fld.Key.Equals("name__v"))
                    {
                        // name__v is sent only when metadata marks it creatable. The lookup result
                        // is used directly, so a definition for name__v must exist.
                        if (!MetadataProvider.GetFieldDefn(MetadataProvider.GetObjectNameFromSafeName(objectName), "name__v").Creatable)
                            continue;
                    }

                    // Fields in IgnoreFields are never written, whatever the action.
                    if ((isInsert || !fld.Key.Equals("id")) && IgnoreFields.Contains(fld.Key))
                        continue;

                    xmlout.WriteStartElement("FIELD");
                    xmlout.WriteAttributeString("name", fld.Key);
                    // Values are passed through RemoveInvalidXmlChars; XmlWriter then escapes
                    // markup characters in the attribute.
                    xmlout.WriteAttributeString("value", RemoveInvalidXmlChars(fld.Value));
                    xmlout.WriteEndElement();
                }
                // Closes OBJECT, then MOBILE_TRANSACTION, matching the two elements opened above.
                xmlout.WriteEndElement();
                xmlout.WriteEndElement();
            }
        }

        public static void WriteMobileCommObject(SQLite.SQLiteConnection conn, XmlWriter xmlout, string objectName, Dictionary<string, string> data, HashSet<string> substitutes, HashSet<string> purgedFields = null)
        {
            if (data.ContainsKey("id"))
            {
                var id = data["id"];
                string objectTypeAPIName = null;
                data.TryGetValue("object_type__v", out objectTypeAPIName);

                // Only the exact string "true" makes an insert. Any other value, including "True",
                // or a missing IsNew_vod key, makes an update.
                var isInsert = data.ContainsKey("IsNew_vod") ? data["IsNew_vod"].Equals("true") : false;

                // Ignore Task Updates on tasks that are not owned by the user and not owner updated in a Task layout
                if (!isInsert && objectName.Equals("Task"))
                {
                    // A Task update is dropped when its owner differs from the current user and
                    // IsChanged_vod is "false". IsChanged_vod must be present in that case,
                    // because the indexer is read directly.
                    if (data.ContainsKey("ownerid__v"))
                    {
                        // If no user info is available, currentUserId is null, so any non-null
                        // owner counts as different.
                        string currentUserId = MetadataProvider.GetUserInfo()?.userId;
                        if (data["ownerid__v"] != null &&
                            !data["ownerid__v"].Equals(currentUserId))
                        {
                            if (data["IsChanged_vod"].Equals("false"))
                            {
                                // Returns before anything is written, so nothing in the output
                                // refers to this Task.
                                return;
                            }
                        }
                    }
                }

                xmlout.WriteStartElement("MOBILE_TRANSACTION");

                xmlout.WriteAttributeString("id", id);
                if (isInsert)
                {
                    // Recording the insert's id here, before its fields are written, lets any
                    // later field in this batch whose value equals this id (and is longer than 20
                    // characters) be written as @id@. The HashSet ignores duplicates.
                    substitutes.Add(id);
                }

                if (isInsert)
                {
                    xmlout.WriteAttributeString("action", "I");
                }
                else
                {
                    xmlout.WriteAttributeString("action", "U");
                }

                xmlout.WriteStartElement("OBJECT");
                xmlout.WriteAttributeString("name", objectName);

                // True only when the object has an entity_reference_id__v field that is editable
                // or creatable. This flag gates the account-style field skipping further down.
                var entityReferenceIdField = MetadataProvider.GetFieldDefn(objectName, "entity_reference_id__v");
                bool hasEntityReferenceId = entityReferenceIdField != null && (entityReferenceIdField.Editable || entityReferenceIdField.Creatable);

                // Same split as in the binder writer: inserts use the new-object list and updates
                // use the update list, both read for objectName.
                var newObjectFieldsForSync = MobileTransactionUtils.getNewObjectFieldsForSync(conn, objectName);
                var fieldsForUpdateObject = MobileTransactionUtils.getFieldsForUpdateObject(conn, objectName);

                foreach (var fld in data)
                {
                    // For inserts skip fields other than newFields and for updates skip fields other than update fields
                    if (isInsert && fld.Key.Equals("id"))
                        continue;

                    if (isInsert && !newObjectFieldsForSync.Contains(fld.Key))
                        continue;

                    if (!isInsert && !fieldsForUpdateObject.Contains(fld.Key))
                        continue;

                    // Binder Objects need to save default values as well as user values which aren't empty
                    if (isInsert)
                    {
                        // An empty insert value is kept only when a default value formula exists
                        // for this field and object type.
                        if (string.IsNullOrEmpty(fld.Value))
                        {
                            // A null or empty objectName skips every empty-valued field on insert.
                            if (string.IsNullOrEmpty(objectName))
                                continue;
                            Field vaultFieldDefn = MetadataProvider.GetFieldDefn(objectName, fld.Key);
                            if (vaultFieldDefn == null || string.IsNullOrEmpty(MetadataProvider.GetDefaultValueFormula(objectName, vaultFieldDefn.Name, objectTypeAPIName)))
                                continue;
                        }
                    }

                    if (fld.Key == "object_type__v")
                    {
                        if (string.IsNullOrEmpty(fld.Value) || fld.Value == "012000000000000AAA")
                            continue;
                    }

                    // Ignore specified fields in mobile transaction
                    if (purgedFields != null && purgedFields.Contains(fld.Key))
                        continue;

                    // only Name in layout and creatable
                    if (fld.Key.Equals("name__v"))
                    {
                        if (!MetadataProvider.GetFieldDefn(MetadataProvider.GetObjectNameFromSafeName(objectName), "name__v").Creatable)
                            continue;
                    }

                    // If Outbound call exists and given mobile id does not exist on server or server side
                    // then call2__v is not to be sent in the transaction
                    if (fld.Key == "call2__v")
                    {
                        // For these three object types, a non-empty call2__v is sent only if it
                        // matches a row in the local call2__v table.
                        if (objectName == "order__v" || objectName == "inventory_monitoring__v" || objectName == "medical_inquiry__v")
                        {
                            if (!string.IsNullOrEmpty(fld.Value))
                            {
                                var cmdForCall2 = conn.CreateCommand();
                                // When call2__v has a mobile_id__v field, the value may be either
                                // a server id or a mobile id, so it is bound twice, once for each
                                // ? placeholder.
                                if (MetadataProvider.GetFieldDefn("call2__v", "mobile_id__v") != null)
                                {
                                    cmdForCall2.CommandText = "SELECT id FROM call2__v WHERE id = ? OR mobile_id__v = ?";
                                    cmdForCall2.Bind(fld.Value);
                                    cmdForCall2.Bind(fld.Value);
                                }
                                else
                                {
                                    cmdForCall2.CommandText = "SELECT id FROM call2__v WHERE id = ?";
                                    cmdForCall2.Bind(fld.Value);
                                }    
                                var call2Id = string.Empty;
                                // Any query error is swallowed, leaving call2Id empty. A null or
                                // empty scalar result has the same effect: the field is skipped.
                                try
                                {
                                    call2Id = cmdForCall2.ExecuteScalar<string>();
                                }
                                catch { }
                                // if Outbound call does not exists, do not send call2__v field in the transaction
                                if (string.IsNullOrEmpty(call2Id))
                                    continue;
                            }
                        }
                    }
                    // For account__v, name__v is left out whenever last_name_cda__v is present and
                    // non-empty.
                    if (objectName.Equals("account__v") && fld.Key.Equals("name__v") &&
                        data.ContainsKey("last_name_cda__v") && data["last_name_cda__v"].Length > 0)
                        continue;
                    // An update to call_objective__v never sends a non-empty ownerid__v; an empty
                    // one passes this check.
                    if (!isInsert && objectName.Equals("call_objective__v") && fld.Key.Equals("ownerid__v") && !string.IsNullOrEmpty(fld.Value))   // cannot change ownerid if one exists already
                        continue;
                    // child_affiliation__v is sent only when its value is in substitutes, that is,
                    // when it names a record inserted earlier in this batch.
                    if (objectName.Equals("affiliation__v") && fld.Key.Equals("child_affiliation__v"))
                    {
                        // Skip sending child_affiliation__v when the the child affiliation is in CREATES
                        if (!substitutes.Contains(fld.Value))
                        {
                            continue;
                        }
                    }
                    // When the object has a usable entity_reference_id__v, the account and person
                    // style fields below are left out for the listed object types.
                    if (hasEntityReferenceId)
                    {
                        // Skip sending account__v for medical_inquiry, address, order and survey_target,
                        // and account__v, child_account__v, person__v, user__v, location_name__v and ship_to_location__v
                        // for call2 types (user__v is still sent for call2__v)
                        if (objectName.Equals("medical_inquiry__v") || objectName.Equals("address__v") || objectName.Equals("order__v") || objectName.Equals("survey_target__v"))
                        {
                            if (fld.Key.Equals("account__v")) continue;
                        }
                        if (objectName.Equals("call2__v") || objectName.Equals("call2_sample__v") || objectName.Equals("call2_discussion__v") ||
                                    objectName.Equals("call2_expense__v") || objectName.Equals("call2_key_message__v"))
                        {
                            if (fld.Key.Equals("account__v") ||
                                fld.Key.Equals("child_account__v") ||
                                fld.Key.Equals("person__v") ||
                                fld.Key.Equals("user__v") ||
                                fld.Key.Equals("location_name__v") ||
                                fld.Key.Equals("ship_to_location__v"))
                            {
                                // The only exception in this group is user__v on call2__v, which
                                // is still sent; for the other four call types user__v is skipped.
                                if (!(objectName.Equals("call2__v") && fld.Key.Equals("user__v")))
                                {
                                    continue;
                                }
                            }
                        }
                        if (objectName.Equals("event_attendee__v"))
                        {
                            if (fld.Key.Equals("account__v"))
                                continue;
                        }
                    }
                    // DurationInMinutes and IsRecurrence are never sent for Event, on insert or
                    // update.
                    if (objectName.Equals("Event"))
                    {
                        if (fld.Key.Equals("DurationInMinutes") || fld.Key.Equals("IsRecurrence"))
                            continue;
                    }
                    // Do not send back child_affiliation__v=camp id if id is camp id * _2.
                    if (!isInsert && objectName.Equals("affiliation__v"))
                    {
                        // On an affiliation__v update, an id whose value ends in "_2" is not
                        // written. Example: "a0x1_2" is skipped. Substring throws for values
                        // shorter than two characters.
                        if (fld.Key.Equals("id"))
                        {
                            var childAffiliationId = fld.Value;
                            if (childAffiliationId.Substring(childAffiliationId.Length - 2) == "_2")
                            {
                                continue;
                            }                       
                        }
                    }

                    // Fields in IgnoreFields are never written.
                    if ((isInsert || !fld.Key.Equals("id")) && IgnoreFields.Contains(fld.Key))
                        continue;

                    xmlout.WriteStartElement("FIELD");
                    xmlout.WriteAttributeString("name", fld.Key);

                    // A value is wrapped as @value@ only when it is longer than 20 characters, is
                    // in substitutes, and its field is not one of the mobile-id fields excluded
                    // globally or for this object. Example: a 36-character id inserted earlier in
                    // the batch is written as "@id@", while an 18-character id is always written
                    // as is.
                    if (!ExcludeMobileIdField(fld.Key) && !ExcludeSObjectMobileIdField(objectName, fld.Key) && fld.Value != null && fld.Value.Length > 20 && ShouldSubstitute(fld.Value, substitutes))
                    {
                        xmlout.WriteAttributeString("value", "@" + fld.Value + "@");
                    }
                    else
                    {
                        // Values not substituted go through RemoveInvalidXmlChars; wrapped values
                        // skip that step.
                        xmlout.WriteAttributeString("value", RemoveInvalidXmlChars(fld.Value));
                    }
                    xmlout.WriteEndElement();
                }
                // Closes OBJECT, then MOBILE_TRANSACTION.
                xmlout.WriteEndElement();
                xmlout.WriteEndElement();
            }
        }

        /// <summary>
        /// Counts the Data keys that appear in the object's update field list and requires at least
        /// two. Example: keys {id, note__v, IsDeleted} against a list containing id and note__v
        /// gives 2, so the method returns true. A single matching key returns false.
        /// </summary>
        public static bool HasUpdatableFields(SQLite.SQLiteConnection conn, UpdateObject updatedObject)
        {
            var objectFields = MobileTransactionUtils.getFieldsForUpdateObject(conn, updatedObject.SObjectType);
            return updatedObject.Data.Keys.Count(objectFields.Contains) >= 2;
        }

        /// <summary>
        /// Writes one update transaction from original and new values and returns the id it wrote,
        /// or null when HasUpdatableFields rejects the object. Each field carries its new value,
        /// substituted when it names an id inserted earlier, and usually its old value as an
        /// oldValue attribute.
        /// </summary>
        public static string WriteUpdateObject(SQLite.SQLiteConnection conn, XmlWriter xmlout, UpdateObject updatedObject, HashSet<string> substitutes)
        {
            if (!MobileXMLHelpers.HasUpdatableFields(conn, updatedObject))
                return null;

            var objName = updatedObject.SObjectType;

            var objectFields = MobileTransactionUtils.getFieldsForUpdateObject(conn, objName);

            // Data must contain "id"; its original value is what gets written.
            var objId = updatedObject.Data["id"].OriginalValue;
            // For object types in NO_MOBILE_ID_OBJECTS, an id longer than 20 characters is looked
            // up by mobile id and replaced with the server id when a match is found. Otherwise the
            // mobile id is written unchanged.
            if (ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(objName) && objId.Length > 20)
            {
                var sObj = DataServiceUtils.GetObjectFromMobileId(objName, objId, new List<string>() { "id" });
                if (sObj != null)   // if the object wasn't found that's OK,  we're probably creating a doc or link object
                    objId = sObj.id;
            }
            xmlout.WriteStartElement("MOBILE_TRANSACTION");

            xmlout.WriteAttributeString("id", objId);
            xmlout.WriteAttributeString("action", "U");

            xmlout.WriteStartElement("OBJECT");
            xmlout.WriteAttributeString("name", objName);

            // The id FIELD is always written first and without @ markers, which is why the loop
            // below skips the "id" key.
            xmlout.WriteStartElement("FIELD");
            xmlout.WriteAttributeString("name", "id");
            xmlout.WriteAttributeString("value", objId);
            xmlout.WriteEndElement();

            foreach (var pair in updatedObject.Data)
            {
                if (pair.Key.Equals("id") || IgnoreFields.Contains(pair.Key))
                    continue;

                // Fields outside the update list are dropped even though they are in Data.
                if (!objectFields.Contains(pair.Key))
                    continue;

                xmlout.WriteStartElement("FIELD");
                xmlout.WriteAttributeString("name", pair.Key);
                var newVal = pair.Value.NewValue;
                // Substitution here checks substitutes and ExcludeMobileIdField only;
                // ExcludeSObjectMobileIdField is not consulted in this method.
                if (!string.IsNullOrEmpty(newVal) && newVal.Length > 20 && !ExcludeMobileIdField(pair.Key) && substitutes.Contains(newVal))
                {
                    newVal = "@" + newVal + "@";
                }
                xmlout.WriteAttributeString("value", RemoveInvalidXmlChars(newVal));

                // oldValue is omitted for mobile_id__v and for every field listed in
                // ExcludeOldValueFields; all other fields carry their original value.
                if (!pair.Key.Equals("mobile_id__v") && !updatedObject.ExcludeOldValueFields.Contains(pair.Key))
                    xmlout.WriteAttributeString("oldValue", RemoveInvalidXmlChars(pair.Value.OriginalValue));
                xmlout.WriteEndElement();
            }

            xmlout.WriteEndElement();
            xmlout.WriteEndElement();

            // The caller receives the server id when the lookup above found one, else the original
            // id.
            return objId;
        }

        /// <summary>
        /// Writes a fixed update that sets the object's associated status field to submitted__v. It
        /// ignores every other entry in data, and data must contain "id".
        /// </summary>
        public static void WriteSetSubmittedXmlTransaction(SQLite.SQLiteConnection conn, XmlWriter xmlOutMain, string objectName, Dictionary<string, string> data)
        {
            // write submit/approve transaction
            xmlOutMain.WriteStartElement("MOBILE_TRANSACTION");
            // The id attribute is written raw, while the id FIELD below is wrapped in @ markers
            // whenever the id is longer than 20 characters, without consulting any substitutes
            // set. Example: a 36-character mobile id appears raw in the attribute and as "@id@" in
            // the field.
            xmlOutMain.WriteAttributeString("id", data["id"]);

            xmlOutMain.WriteAttributeString("action", "U");

            xmlOutMain.WriteStartElement("OBJECT");
            xmlOutMain.WriteAttributeString("name", objectName);

            xmlOutMain.WriteStartElement("FIELD");
            var objId = data["id"].Length > 20 ? "@" + data["id"] + "@" : data["id"];
            xmlOutMain.WriteAttributeString("name", "id");
            xmlOutMain.WriteAttributeString("value", objId);
            xmlOutMain.WriteEndElement();

            xmlOutMain.WriteStartElement("FIELD");
            // SObject supplies the status field name for this object type.
            xmlOutMain.WriteAttributeString("name", SObject.GetAssociatedStatusName(objectName));
            xmlOutMain.WriteAttributeString("value", "submitted__v");

            // Three closes follow, for the status FIELD, OBJECT and MOBILE_TRANSACTION; the id
            // FIELD was already closed above.
            xmlOutMain.WriteEndElement();
           
            xmlOutMain.WriteEndElement();
            xmlOutMain.WriteEndElement();
        }

        /// <summary>
        /// Names, per object type, fields whose values are never wrapped in @ markers:
        /// related_order__v for inventory_monitoring__v, and document_id and _composite_upload__x
        /// for documents. Every other combination returns false.
        /// </summary>
        public static bool ExcludeSObjectMobileIdField(string SObjName, string fldName)
        {
            switch (SObjName)
            {
                case "inventory_monitoring__v":
                    if (fldName == "related_order__v")
                        return true;
                    break;
                case "documents":
                    if (fldName == "document_id" || fldName == "_composite_upload__x")
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Null or empty values are never substituted; otherwise this is a plain membership test,
        /// so substitutes must be non-null.
        /// </summary>
        private static bool ShouldSubstitute(string value, HashSet<string> substitutes)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            return substitutes.Contains(value);
        }
    }
}
