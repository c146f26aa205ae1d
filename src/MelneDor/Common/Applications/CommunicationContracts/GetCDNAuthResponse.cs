/*
 * JSON reply to a CDN authorization request: a status and message, a string-to-string data map,
 * and a base-URL parameter map.
 */
namespace MelneDor.Common.Applications.CommunicationContracts
{
	using Newtonsoft.Json;
	using System.Collections.Generic;

	public class GetCDNAuthResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; }
		[JsonProperty("message")]
		public string Message { get; set; }
		[JsonProperty("data")]
		public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
		[JsonProperty("baseURLParamMap")]
		public UrlParamMap BaseUrlParamMap { get; set; }
	}
}
