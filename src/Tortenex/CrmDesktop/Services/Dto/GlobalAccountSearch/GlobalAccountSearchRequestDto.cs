/*
 * Search request without JSON attributes, so the lowercase property names are serialized exactly
 * as written.
 */
namespace Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

public class GlobalAccountSearchRequestDto
{
	public string accountSearchTerm { get; set; }

	public string addressSearchTerm { get; set; }

	public string accountType { get; set; }
}
