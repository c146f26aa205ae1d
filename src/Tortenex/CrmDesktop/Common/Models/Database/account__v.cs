/*
 * Holds one account record as settable properties named after its field names. Every field is a
 * string except one nullable date, so flags, codes and references stay as raw text for the callers
 * to interpret. The class does no parsing or validation, and a field that is never set stays null.
 */
namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// Generated class based off the 'account__v' record from Vault
/// </summary>
public class account__v
{
    public string id { get; set; }
    public string name__v { get; set; }
    public string object_type__v { get; set; }
    public string account_identifier__v { get; set; }
    public string account_search_business__v { get; set; }
    public string account_search_firstlast__v { get; set; }
    public string account_search_lastfirst__v { get; set; }
    public string alternate_name__v { get; set; }
    public string approved_email_opt_type__v { get; set; }
    public string call_reminder__v { get; set; }
    public string country__v { get; set; }
    public string credentials__v { get; set; }
    public string customer_master_status__v { get; set; }
    public string do_not_call__v { get; set; }
    public string email_cda__v { get; set; }
    public string external_id__v { get; set; }
    public string first_name_cda__v { get; set; }
    /// <summary>
    /// Separate from formatted_name__v below; nothing here keeps the two values in step.
    /// </summary>
    public string FormattedName { get; set; }
    public string formatted_name__v { get; set; }
    public string furigana__v { get; set; }
    public string gender__v { get; set; }
    public string ispersonaccount__v { get; set; }
    public string kol_cda__v { get; set; }
    public string language__v { get; set; }
    public string last_name_cda__v { get; set; }
    public string middle_name_cda__v { get; set; }
    public string office_phone_cda__v { get; set; }
    public string pdrp_opt_out__v { get; set; }
    /// <summary>
    /// The only non-string member; it stays null when the record carries no date.
    /// </summary>
    public DateTime? pdrp_opt_out_date__v { get; set; }
    public string preferred_name__v { get; set; }
    public string primary_parent__v { get; set; }
    public string restricted_products__v { get; set; }
    public string salutation__v { get; set; }
    public string sample_default__v { get; set; }
    public string segmentations__v { get; set; }
    public string signature_page_display_name__v { get; set; }
    public string specialty_1__v { get; set; }
    public string status__v { get; set; }
    public string suffix_cda__v { get; set; }
    public string territory__v { get; set; }
    /// <summary>
    /// Plain settable string like the rest; the class neither fills it nor checks it against
    /// territory__v.
    /// </summary>
    public string territoryName { get; set; }
    public string vcountry__v { get; set; }
}
