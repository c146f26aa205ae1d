/*
 * Holds the static base URL returned inside a CDN authorization reply.
 */
namespace MelneDor.Common.Applications.CommunicationContracts
{
	using Newtonsoft.Json;

	public class UrlParamMap
	{
		[JsonProperty("staticBaseURL")]
		public string StaticBaseURL { get; set; }
	}
}
