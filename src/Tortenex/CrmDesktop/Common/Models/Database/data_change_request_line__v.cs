/*
 * Holds one line of a data change request as settable string properties: the field it concerns,
 * its old and new values in raw and localized form, and its status. data_change_request__v holds
 * the parent request's id, and id, name__v and that parent reference start as empty strings
 * instead of null.
 */
namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// Generated class based off the 'data_change_request_line__v' record from Vault
/// </summary>
public class data_change_request_line__v
{
    public string created__v { get; set; }
    public string created_date__v { get; set; }
    public string error__v { get; set; }
    public string external_api_name__v { get; set; }
    public string field_api_name__v { get; set; }
    public string field_name__v { get; set; }
    public string final__v { get; set; }
    public string final_localized_value__v { get; set; }
    public string global_id__v { get; set; }
    public string modified_by__v { get; set; }
    public string modified_date__v { get; set; }
    public string legacy_crm_id__v { get; set; }
    public string link__sys { get; set; }
    public string mobile_created_datetime__v { get; set; }
    public string mobile_id__v { get; set; }
    public string mobile_last_modified_datetime__v { get; set; }
    public string new_value__v { get; set; }
    public string new_localized_value__v { get; set; }
    public string old_value__v { get; set; }
    public string old_localized_value__v { get; set; }
    public string ownerid__v { get; set; }
    public string resolution__v { get; set; }
    public string result__v { get; set; }
    public string status__v { get; set; }
    public string id { get; set; } = string.Empty;
    public string name__v { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to "" rather than null; it holds the parent request's id as text.
    /// </summary>
    public string data_change_request__v { get; set; } = string.Empty;
}
