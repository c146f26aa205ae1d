/*
 * Plain data holders for account, address and child-account records, every property a string
 * auto-property. None of them derives from SObject or raises change notifications, so they carry
 * values with no tracking. Property names keep the record's field names as they stand, in mixed
 * styles such as Id, FirstName and dea__v.
 */
using SeltaVo.Model.MCCP;

namespace SeltaVo.Model.Network;

/// <summary>
/// Account fields come in as raw strings; flags such as pdrp_opt_out__v are not parsed into bool
/// here.
/// </summary>
public class MNetworkImportAccount
{
    // Labels
    public string customer_master_status__v { get; set; }
    public string name { get; set; }
    // For Healthcare Professional
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string formatted_name__v { get; set; }
    public string OwnerId { get; set; }
    public string CreatedById { get; set; }
    public string LastModifiedById { get; set; }
    public string pdrp_opt_out__v { get; set; }
    public string RecordTypeId { get; set; }
    /// <summary>
    /// The leading underscore is part of the property name, so any serializer that maps by name
    /// must see "_url" exactly.
    /// </summary>
    public string _url { get; set; }
    public string external_id__v { get; set; }
    public string Id { get; set; }
    public string gender__v { get; set; }
    public string middle__v { get; set; }
    public string specialty_1__v { get; set; }
    public string PersonEmail { get; set; }
    public string Specialties_Multiselect_vod__c { get; set; }
    public string npi__v { get; set; }
}

/// <summary>
/// Address record; dates and statuses such as dea_expiration_date__v stay strings, so callers must
/// parse them themselves.
/// </summary>
public class MNetworkImportAddress
{
    public string Name { get; set; }
    public string state_province__v { get; set; }
    public string zip__v { get; set; }
    public string country__v { get; set; }
    public string _url { get; set; }
    public string external_id__v { get; set; }

    // STANDARD FIELDS
    public string Id { get; set; }
    public string CreatedById { get; set; }
    public string LastModifiedById { get; set; }

    // CUSTOM FIELDS
    public string account__v { get; set; }
    public string city__v { get; set; }
    public string primary__v { get; set; }
    public string RecordTypeId { get; set; }
    public string dea_address__v { get; set; }
    /// <summary>
    /// The existing note marks this value as a picklist, yet it is still held as a single plain
    /// string.
    /// </summary>
    public string dea_schedule__v { get; set; } // Picklist
    public string dea_expiration_date__v { get; set; }
    public string dea_status__v { get; set; } // Labels
    public string dea__v { get; set; }
    public string license_expiration_date__v { get; set; }
    public string license__v { get; set; }
    public string license_status__v { get; set; } // Labels
    public string license_valid_to_sample__v { get; set; }
    public string network_license_entity_id__v { get; set; }
    public string network_sample_eligibility__v { get; set; }
    public string network_dea_entity_id__v { get; set; }
}

/// <summary>
/// Child-account record that carries both parent_account__v and child_account__v as string ids,
/// with no typed link between them.
/// </summary>
public class MNetworkImportChildAccount
{
    public string child_account__v { get; set; }
    public string External_ID_NTW__c { get; set; }
    public string Id { get; set; }
    public string OwnerId { get; set; }
    public string CreatedById { get; set; }
    public string LastModifiedById { get; set; }
    public string parent_account__v { get; set; }
    public string network_primary__v { get; set; }
    public string external_key__v { get; set; }
    public string Name { get; set; }
    public string RecordTypeId { get; set; }
    public string customer_master_status__v { get; set; }
    public string _url { get; set; }
}
