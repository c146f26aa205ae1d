/*
 * Details of one account; the address, parent and field arrays start empty, so an object built
 * without those keys has empty rather than null arrays.
 */
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASVaultAccountDetailsDto
{
	[JsonProperty("id")]
	public string Id { get; set; }

	[JsonProperty("formattedName")]
	public string FormattedName { get; set; }

	[JsonProperty("addressLabel")]
	public string AddressLabel { get; set; }

	[JsonProperty("addresses")]
	public string[] Addresses { get; set; } = [];


	[JsonProperty("objectType")]
	public NASVaultAccountDetailsObjectTypeDto ObjectType { get; set; }

	[JsonProperty("parentAccounts")]
	public string[] ParentAccounts { get; set; } = [];

	[JsonProperty("fields")]
	public NASVaultAccountDetailsFieldDto[] Fields { get; set; } = [];
}
