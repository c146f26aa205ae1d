/*
 * Describes an account's object type with id, name and singular and plural labels; IsDefault and
 * Status are kept as strings, so callers compare text rather than test a bool.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASVaultAccountDetailsObjectTypeDto
{
	[JsonProperty("isDefault")]
	public string IsDefault { get; set; }

	[JsonProperty("objectTypeId")]
	public string ObjectTypeId { get; set; }

	[JsonProperty("objectTypeName")]
	public string ObjectTypeName { get; set; }

	[JsonProperty("objectTypeLabel")]
	public string ObjectTypeLabel { get; set; }

	[JsonProperty("objectTypeLabelPlural")]
	public string ObjectTypeLabelPlural { get; set; }

	[JsonProperty("status")]
	public string Status { get; set; }
}
