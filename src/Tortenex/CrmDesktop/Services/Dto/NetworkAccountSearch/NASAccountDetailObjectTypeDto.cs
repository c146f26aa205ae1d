/*
 * Object type of an account, given as a name and a display label.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASAccountDetailObjectTypeDto
{
	[JsonProperty("objectTypeName")]
	public string ObjectTypeName { get; set; }

	[JsonProperty("objectTypeLabel")]
	public string ObjectTypeLabel { get; set; }
}
