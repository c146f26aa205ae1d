/*
 * One parent account row: display name, address, identifier and the external ids of the parent and
 * of the relationship.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASParentAccountDto
{
	[JsonProperty("address")]
	public string Address { get; set; }

	[JsonProperty("accountIdentifier")]
	public string AccountIdentifier { get; set; }

	[JsonProperty("parentAccountExternalId")]
	public string ParentAccountExternalId { get; set; }

	[JsonProperty("formattedName")]
	public string FormattedName { get; set; }

	[JsonProperty("parentRelExternalId")]
	public string ParentRelExternalId { get; set; }
}
