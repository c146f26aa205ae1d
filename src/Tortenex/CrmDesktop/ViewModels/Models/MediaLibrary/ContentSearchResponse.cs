/*
 * JSON shape of a content search reply. Only responseStatus and data (total, type, ids) are bound
 * by the serializer. SearchTerm, ShouldBeLogged and Slides are ignored and exist only on the
 * object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;

public class ContentSearchResponse
{
	[JsonIgnore]
	public string SearchTerm { get; set; }

	[JsonProperty("responseStatus")]
	public string ResponseStatus { get; set; }

	[JsonIgnore]
	public bool ShouldBeLogged { get; set; } = true;

	[JsonIgnore]
	public List<PresentationSlide> Slides { get; set; } = new List<PresentationSlide>();

	/// <summary>
	/// Data starts as an empty object, so it is non-null unless the JSON sets it to null.
	/// </summary>
	[JsonProperty("data")]
	public ContentSearchData Data { get; set; } = new ContentSearchData();

	public ContentSearchResponse(string searchTerm = null)
	{
		SearchTerm = searchTerm;
	}
}

public class ContentSearchData
{
	[JsonProperty("total")]
	public int Total { get; set; }

	[JsonProperty("type")]
	public string Type { get; set; }

	[JsonProperty("ids")]
	public List<string> MatchIds { get; set; }
}
