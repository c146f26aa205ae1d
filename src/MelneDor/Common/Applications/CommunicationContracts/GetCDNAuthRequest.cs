/*
 * JSON request body asking for CDN authorization of a list of paths, with an optional alternate
 * CDN and an optional lifetime in seconds.
 */
namespace MelneDor.Common.Applications.CommunicationContracts
{
	using Newtonsoft.Json;
	using System.Collections.Generic;

	public class GetCDNAuthRequest
	{
		[JsonProperty("paths")]
		public List<string> Paths { get; set; } = new List<string>();
		[JsonProperty("alternateCDN")]
		public string AlternateCDN { get; set; }
		[JsonProperty("ttlSeconds")]
		public int? TtlSeconds { get; set; }
	}
}
