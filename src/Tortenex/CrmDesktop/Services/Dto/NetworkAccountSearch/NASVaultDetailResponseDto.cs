/*
 * Top level of the detail reply: the data object and the responseStatus text.
 */
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

namespace Tortenex.CrmDesktop.Services.Dto.NetworkAccountSearch;

public class NASVaultDetailResponseDto
{
	[JsonProperty("data")]
	public NASVaultDetailDataDto Data { get; set; }

	[JsonProperty("responseStatus")]
	public string ResponseStatus { get; set; }
}
