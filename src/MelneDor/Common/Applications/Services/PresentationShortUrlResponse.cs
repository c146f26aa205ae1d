/*
 * JSON shape of a short-URL reply (status, message and a free-form data map), plus a result
 * wrapper that pairs such a reply with its HTTP status code and the request's payload and URL.
 * LinkShortUrlResult is a flatter reply whose data is a single string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace MelneDor.Common.Applications.Services
{
	public class PresentationShortUrlResponse
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }

		/// <summary>
		/// Values are typed object, so on deserialization they arrive as Newtonsoft tokens or
		/// primitive values, and callers must cast them.
		/// </summary>
		[JsonProperty("data")]
		public Dictionary<string, object> Data { get; set; }
	}

	/// <summary>
	/// Has no JsonProperty attributes; it groups the parsed reply with transport details.
	/// </summary>
	public class PresentationShortUrlResult
	{
		public PresentationShortUrlResponse Response { get; set; }

		public HttpStatusCode HttpStatusCode { get; set; }

		public ShortUrlRequestInfo RequestInfo { get; set; }

		public class ShortUrlRequestInfo
		{
			public string Payload { get; set; }

			public string RequestUrl { get; set; }
		}
	}

	public class LinkShortUrlResult
	{
		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("data")]
		public string Data { get; set; }
	}
}
