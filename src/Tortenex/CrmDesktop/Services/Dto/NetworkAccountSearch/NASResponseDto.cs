/*
 * Json.NET data shapes for searching network accounts, importing a chosen account and reading the
 * import and cache-invalidation replies. A search reply is read as NASSearchResultDto, whose data
 * holds the result rows plus an accountDetails object keyed by id. NASAccountDetailsConverter
 * flattens that object into an array, and MapDetails then attaches each detail to the result row
 * that shares its external id. NASAccountImportDto and NASParentAccountImportDto form the outgoing
 * import request body, and NASImportResultDto brings back the created records as raw field maps.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASAccountDetailsConverter : JsonConverter<NASAccountDetailDto[]>
{
    /// <summary>
    /// Turns the accountDetails object, whose property names are ids, into an array of its values
    /// in document order. The names are dropped because each detail repeats its id in its own "id"
    /// field, so {"A1":{...},"B2":{...}} gives a two-element array. The path check means this only
    /// works when the search reply is the root being read, which gives the path
    /// data.accountDetails; any other token or path yields an empty array.
    /// </summary>
    public override NASAccountDetailDto[] ReadJson(JsonReader reader, Type objectType, NASAccountDetailDto[] existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var accountDetails = new List<NASAccountDetailDto>();

        if (reader.TokenType == JsonToken.StartObject && reader.Path == "data.accountDetails")
        {
            // Step from the opening brace to the first property name. An empty object lands on the
            // closing brace, so the loop never runs.
            reader.Read();
            while (reader.TokenType == JsonToken.PropertyName && reader.Value is not null)
            {
                // Move onto the value so the serializer starts at its opening token.
                reader.Read();
                accountDetails.Add(serializer.Deserialize<NASAccountDetailDto>(reader));
                // Deserialize leaves the reader on the value's last token. This read moves to the
                // next property name or to the container's closing brace, which ends the loop and
                // leaves the reader where Json.NET expects a converter to stop.
                reader.Read();
            }
        }

        return accountDetails.ToArray();
    }

    public override void WriteJson(JsonWriter writer, NASAccountDetailDto[] value, JsonSerializer serializer)
    {
    }
}

[DebuggerDisplay("NASAccountDto({Id} - {FormattedName})")]
public class NASAccountDto
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("externalId")]
    public string ExternalId{ get; set; }

    [JsonProperty("formattedName")]
    public string FormattedName { get; set; }

    [JsonProperty("accountIdentifier")]
    public string AccountIdentifier { get; set; }

    [JsonProperty("isPersonAccount")]
    public bool IsPersonAccount { get; set; }

    [JsonProperty("address")]
    public string Address { get; set; }

    [JsonProperty("primaryParent")]
    public string PrimaryParent { get; set; }

    [JsonProperty("source")]
    public string Source { get; set; }
    /// <summary>
    /// Worked out on each read from ObjectTypeId, which is not filled from JSON, so it reflects
    /// whatever the caller assigned later.
    /// </summary>
    public Uri IconUri => MAccount.GetOutOfTerritoryAccountIconUri(ObjectTypeId, false);
    /// <summary>
    /// Filled by NASSearchResultDataDto.MapDetails, not by deserialization.
    /// </summary>
    [JsonIgnore]
    public NASAccountDetailDto Details { get; set; }
    [JsonIgnore]
    public string ObjectTypeId { get; set; }
}

public class NASAccountImportDto
{
    [JsonProperty("selectedAccountExternalId")]
    public string SelectedAccountExternalId { get; set; }
    [JsonProperty("parentAccounts")]
    public NASParentAccountImportDto[] ParentAccounts { get; set; } = Array.Empty<NASParentAccountImportDto>();
    [JsonProperty("territoryApiNames")]
    public string[] TerritoryApiNames { get; set; } = Array.Empty<string>();
    [JsonProperty("searchTerm")]
    public string SearchTerm { get; set; }
    [JsonProperty("location")]
    public string Location { get; set; }
    [JsonProperty("maxRows")]
    public int? MaxRows { get; set; }

    /// <summary>
    /// The array properties start empty, but this constructor assigns the given arrays as passed,
    /// so a null argument leaves the property null.
    /// </summary>
    public NASAccountImportDto(string selectedAccountExternalId, NASParentAccountImportDto[] parentAccounts, string[] territoryApiNames, string searchTerm = null, string location = null, int? maxRows = null)
    {
        SelectedAccountExternalId = selectedAccountExternalId;
        ParentAccounts = parentAccounts;
        TerritoryApiNames = territoryApiNames;
        SearchTerm = searchTerm;
        Location = location;
        MaxRows = maxRows;
    }
}

public class NASParentAccountImportDto
{
    [JsonProperty("parentAccountExternalId")]
    public string ParentAccountExternalId { get; set; }
    [JsonProperty("parentRelExternalId")]
    public string ParentRelExternalId { get; set; }

    public NASParentAccountImportDto(string parentAccountExternalId, string parentRelExternalId)
    {
        ParentAccountExternalId = parentAccountExternalId;
        ParentRelExternalId = parentRelExternalId;
    }
}

public class NASLocalResponseDto
{
    [JsonProperty("responseStatus")]
    public string ResponseStatus { get; set; }
    [JsonProperty("data")]
    public NASDataDto Data { get; set; }
}

public class NASCacheInvalidationResponseDto
{
    [JsonProperty("responseStatus")]
    public string ResponseStatus { get; set; }
    [JsonProperty("data")]
    public bool? Data { get; set; }
}

public class NASDataDto
{
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }
    [JsonProperty("searchResults")]
    public NASAccountDto[] SearchResults { get; set; } = Array.Empty<NASAccountDto>();
}

public class NASImportResultDto
{
    [JsonProperty("responseStatus")]
    public string ResponseStatus { get; set; }
    [JsonProperty("includeAllRecords")]
    public bool? IncludeAllRecords { get; set; }
    [JsonProperty("data")]
    public NASImportResultDataDto[] NASImportResultDataDto { get; set; }
}

[DebuggerDisplay("NASImportResultDataDto - ObjectName: {ObjectName}, Id: {Id}")]
public class NASImportResultDataDto
{
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("objectName")]
    public string ObjectName { get; set; }
    [JsonProperty("fieldValueMap")]
    public JObject FieldValueMap { get; set; }
}

public class NASSearchResultDto
{
    [JsonProperty("data")]
    public NASSearchResultDataDto Data { get; set; }
    [JsonProperty("responseStatus")]
    public string ResponseStatus { get; set; }
}

public class NASSearchResultDataDto
{
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }
    [JsonProperty("addParentsToTerritoryMode")]
    public int AddParentsToTerritoryMode { get; set; }
    [JsonProperty("canAssignTerritory")]
    public bool CanAssignTerritory { get; set; }
    [JsonProperty("displayParentHcoNamesInNasMode")]
    public int DisplayParentHcoNamesInNasMode { get; set; }
    [JsonProperty("searchResults")]
    public NASAccountDto[] SearchResults { get; set; } = Array.Empty<NASAccountDto>();
    [JsonProperty("accountDetails")]
    [JsonConverter(typeof(NASAccountDetailsConverter))]
    public NASAccountDetailDto[] AccountDetails { get; set; }
    
    /// <summary>
    /// Call after deserialization. Each result with a usable ExternalId gets the first detail whose
    /// id matches, or null when none does, replacing any earlier value. Rows that fail the
    /// ExternalId check are left unchanged, and so are all rows when AccountDetails is null or
    /// empty. Example: results X and Y with details for Y only leave X.Details null and give Y its
    /// detail.
    /// </summary>
    public void MapDetails()
    {
        if (AccountDetails is { Length: > 0 })
        {
            foreach (var searchResult in SearchResults
                         .Where(x => x.ExternalId != null && x.ExternalId.IsSomething(true)))
            {
                searchResult.Details = AccountDetails.FirstOrDefault(x => x.ExternalId == searchResult.ExternalId);
            }
        }
    }
}

public class NASAccountDetailDto
{
    [JsonProperty("id")]
    public string ExternalId { get; set; }
    [JsonProperty("objectType")]
    public NASAccountDetailObjectTypeDto ObjectType { get; set; }
    [JsonProperty("formattedName")]
    public string FormattedName { get; set; }
    [JsonProperty("addressLabel")]
    public string AddressLabel { get; set; }
    [JsonProperty("addresses")]
    public string[] Addresses { get; set; }
    [JsonProperty("parentAccounts")]
    public NASParentAccountDto[] ParentAccounts { get; set; }
    [JsonProperty("fields")]
    public NASAccountDetailFieldDto[] Fields { get; set; }
}
