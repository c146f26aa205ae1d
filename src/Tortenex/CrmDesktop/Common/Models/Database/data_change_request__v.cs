/*
 * Holds one data change request record as settable properties named after its fields. Dates and
 * date-times are kept as strings, so any parsing happens in the code that reads them. Two fields
 * are nullable integers, and id and name__v start as empty strings, so a new instance never
 * returns null for those two.
 */
namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// Generated class based off the 'data_change_request__v' record from Vault
/// </summary>
public class data_change_request__v
{
    public string account__v { get; set; }
    public string account_external_id__v { get; set; }
    public string address__v { get; set; }
    public string address_external_id__v { get; set; }
    public string attachment_status__v { get; set; }
    public string challenge_reasons__v { get; set; }
    public string child_account__v { get; set; }
    public string child_account_external_id__v { get; set; }
    public string country_mapping__v { get; set; }
    public string created_by__v { get; set; }
    public string created_date__v { get; set; }
    public string data_change_request_status__v { get; set; }
    public string date_time__v { get; set; }
    public string dcr_external_id__v { get; set; }
    public string em_attendee__v { get; set; }
    public string error__v { get; set; }
    public string external_status__v { get; set; }
    public string global_id__sys { get; set; }
    public string legacy_crm_id__v { get; set; }
    public string link__sys { get; set; }
    public string long_notes__v { get; set; }
    public string mobile_created_datetime__v { get; set; }
    public string mobile_id__v { get; set; }
    public string mobile_last_modified_datetime__v { get; set; }
    public string modified_by__v { get; set; }
    public string modified_date__v { get; set; }
    /// <summary>
    /// One of two integer fields; null means no value was supplied.
    /// </summary>
    public int? network_create_unverified__v { get; set; }
    public int? network_customer_master_mode__v { get; set; }
    public string network_session_id__v { get; set; }
    public string notes__v { get; set; }
    public string object_type__v { get; set; }
    public string ownerid__v { get; set; }
    public string parent_data_change_request__v { get; set; }
    public string resolution_note__v { get; set; }
    public string response_datetime__v { get; set; }
    public string result__v { get; set; }
    public string sent_datetime__v { get; set; }
    public string status__v { get; set; }
    public string territory__v { get; set; }
    public string territory_label__v { get; set; }
    public string type__v { get; set; }

    /// <summary>
    /// Starts as "" rather than null, unlike the unassigned string fields above.
    /// </summary>
    public string id { get; set; } = string.Empty;
    public string name__v { get; set; } = string.Empty;
}
