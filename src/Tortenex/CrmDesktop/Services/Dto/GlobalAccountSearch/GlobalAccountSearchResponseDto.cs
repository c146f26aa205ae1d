/*
 * Top level of a search reply: status text, an array of account hits, and an array of field
 * descriptors read from the fields key.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

[DebuggerDisplay("GlobalAccountSearchResponseDto: ResponseStatus: {ResponseStatus} AccountDetails Count: {AccountDetails?.Length}, Fields Count: {Fields?.Length})")]
public class GlobalAccountSearchResponseDto
{
	[JsonProperty("responseStatus")]
	public string ResponseStatus { get; set; }

	[JsonProperty("data")]
	public GASAccountDetailDto[] AccountDetails { get; set; }

	[JsonProperty("fields")]
	public GASFieldDto[] Fields { get; set; }
}
