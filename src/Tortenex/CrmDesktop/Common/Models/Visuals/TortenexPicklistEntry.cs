using System.Runtime.Serialization;

namespace Tortenex.CrmDesktop.Common.Models.Visuals;

/// <summary>
/// Class representing a picklist value
/// </summary>
[DataContract]
public class TortenexPicklistEntry
{
    public TortenexPicklistEntry() { }

    public TortenexPicklistEntry(string label, string value = "", bool defaultValue = false)
    {
        this.Label = label;
        this.Value = value;
        this.DefaultValue = defaultValue;
    }
    /// <summary>
    /// Label of the picklist value
    /// </summary>
    [DataMember]
    public string Label { get; set; }
    /// <summary>
    /// API Name of the picklist value
    /// </summary>
    [DataMember]
    public string Value { get; set; }
    /// <summary>
    /// If the picklist value is the default value for the picklist
    /// </summary>
    [DataMember]
    public bool DefaultValue { get; set; }

    public override bool Equals(object obj)
    {
        if (obj is not TortenexPicklistEntry tortenexPicklistMasterNamed)
        {
            return false;
        }

        return tortenexPicklistMasterNamed.Label.Equals(this.Label)
            && tortenexPicklistMasterNamed.Value.Equals(this.Value);
    }

    public override string ToString()
    {
        return this.Label;
    }
}
