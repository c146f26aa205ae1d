/*
 * Wraps one account's details with an integer display setting; a reply without
 * displayParentHcoNamesInNasMode leaves it at 0.
 */
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASVaultDetailDataDto
{
	[JsonProperty("displayParentHcoNamesInNasMode")]
	public int DisplayParentHcoNamesInNasMode { get; set; }

	[JsonProperty("accountDetails")]
	public NASVaultAccountDetailsDto AccountDetails { get; set; }
}
