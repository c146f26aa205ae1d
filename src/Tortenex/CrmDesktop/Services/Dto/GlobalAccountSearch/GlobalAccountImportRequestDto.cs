/*
 * AccountId starts as an empty string and both lists start empty, so a new request serializes
 * empty values rather than nulls.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

public class GlobalAccountImportRequestDto
{
    [JsonProperty("accountId")]
    public string AccountId { get; set; } = string.Empty;

    [JsonProperty("parentAccountIds")]
    public List<string> ParentAccountIds { get; set; } = [];

    [JsonProperty("territoryToAdd")]
    public List<string> TerritoryToAdd { get; set; } = [];
}
