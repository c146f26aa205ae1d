/*
 * Three SObject subclasses, each setting its own SObjName in the constructor. Their properties are
 * plain auto-properties, so unlike MMCCycle, assigning a value raises no change notification.
 */
namespace SeltaVo.Model.Network;

public class MNetworkMapping : SObject
{
    public MNetworkMapping()
    {
        this.SObjName = "network_mapping__v";
    }

    /// <summary>
    /// An unset flag reads false, which cannot be told apart from an explicit false.
    /// </summary>
    public bool active__v { get; set; }
    public string country__v { get; set; }
    public string unique_key__v { get; set; }
    public string validation_status__v { get; set; }
    public string external_id__v { get; set; }
}

public class MNetworkObjectMapping : SObject
{
    public MNetworkObjectMapping()
    {
        this.SObjName = "network_object_mapping__v";
    }

    public string crm_object_api_name__v { get; set; }
    public string external_id__v { get; set; }
    public string external_id_api_name__v { get; set; }
    /// <summary>
    /// Held as a plain string; nothing here ties it to an MNetworkMapping instance.
    /// </summary>
    public string network_mapping__v { get; set; }
    public string network_object_api_name__v { get; set; }
    /// <summary>
    /// Defaults to false when no value is assigned.
    /// </summary>
    public bool person_account__v { get; set; }
    public string validation_status__v { get; set; }
}

public class MNetworkReferenceMapping : SObject
{
    public MNetworkReferenceMapping()
    {
        this.SObjName = "network_reference_mapping__v";
    }

    public string network_field_mapping__v { get; set; }
    public string crm_lookup_id__v { get; set; }
    public string crm_picklist_value__v { get; set; }
    public string crm_record_type_name__v { get; set; }
    /// <summary>
    /// Free string; no set of allowed values is checked here.
    /// </summary>
    public string direction__v { get; set; }
    public string network_reference_code__v { get; set; }
    public string unique_key__v { get; set; }
    public string validation_notes__v { get; set; }
    public string validation_status__v { get; set; }
    public string external_id__v { get; set; }
}
