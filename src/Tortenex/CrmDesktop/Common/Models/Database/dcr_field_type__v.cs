/*
 * Holds one DCR field-type record as strings and exposes field_type__v as a DCRFieldType enum. The
 * debugger shows a one-line summary of its main fields.
 */
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.Models.Database;

/// <summary>
/// Generated class based off the 'dcr_field_type__v' record from Vault
/// </summary>
[DebuggerDisplay("DCR_FIELD_TYPE__V: {field_type__v}, Field: {field_api_name__v}, Obj: {object_api_name__v}, Record: {record_type__v}, country: {country__v}")]
public class dcr_field_type__v
{
    public string country__v { get; set; }
    public string field_api_name__v { get; set; }
    public string field_type__v { get; set; }
    public string object_api_name__v { get; set; }
    public string profile_id__v { get; set; }
    public string profile_name__v { get; set; }
    public string record_type__v { get; set; }
    public string id { get; set; } = string.Empty;
    public string name__v { get; set; } = string.Empty;

    /// <summary>
    /// Enum.TryParse is case-sensitive and also accepts numeric text. An exact member name parses,
    /// while null or unknown text gives None; "5" yields (DCRFieldType)5 even if no member has that
    /// value.
    /// </summary>
    public DCRFieldType DCRFieldType => Enum.TryParse<DCRFieldType>(this.field_type__v, out var result) ? result : DCRFieldType.None;
}
