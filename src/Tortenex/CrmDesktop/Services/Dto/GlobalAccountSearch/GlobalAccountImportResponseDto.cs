/*
 * Shape of an import reply: status text, an optional includedAllRecords flag, the imported records
 * and an error object.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

[DebuggerDisplay("GlobalAccountImportResponseDto - ResponseStatus: {ResponseStatus}, Data Count: {Data?.Count}, Error: {Error?.Message}")]
public class GlobalAccountImportResponseDto
{
    [JsonProperty("responseStatus")]
    public string ResponseStatus { get; set; }

    /// <summary>
    /// Nullable so a reply without this key reads as null rather than false.
    /// </summary>
    [JsonProperty("includedAllRecords")]
    public bool? IncludedAllRecords { get; set; }

    [JsonProperty("data")]
    public List<ImportedRecordDto> Data { get; set; }

    [JsonProperty("error")]
    public VaultApiError Error { get; set; }
}

/// <summary>
/// One imported record, its values kept in a loose map whose entries may be JSON tokens or
/// primitives.
/// </summary>
public class ImportedRecordDto
{
    [JsonProperty("objectName")]
    public string ObjectName { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("fieldValueMap")]
    public Dictionary<string, object> FieldValueMap { get; set; }
}

/// <summary>
/// Error detail from the reply; every field, status included, is held as text.
/// </summary>
public class VaultApiError
{
    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("translatedError")]
    public string TranslatedError { get; set; }
}
