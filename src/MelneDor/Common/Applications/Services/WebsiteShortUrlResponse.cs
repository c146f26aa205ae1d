/*
 * Extends the presentation request with a URL, a transaction type and two nested objects that each
 * hold one URL, each serialized under the key shown.
 */
using Newtonsoft.Json;

namespace MelneDor.Common.Applications.Services
{
	public class WebsiteShortUrlRequest : PresentationShortUrlRequest
	{
		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("transactionType")]
		public string TransactionType { get; set; }

		[JsonProperty("isi")]
		public Isi Isi { get; set; }

		[JsonProperty("pi")]
		public Pi Pi { get; set; }

		/// <summary>
		/// Returns an empty string when PresentationData or its Name is null, so callers never
		/// receive null.
		/// </summary>
		public string GetPresentationDataName() =>
			PresentationData?.Name ?? string.Empty;
	}

	public class Isi
	{
		[JsonProperty("url")]
		public string Url { get; set; }
	}

	public class Pi
	{
		[JsonProperty("url")]
		public string Url { get; set; }
	}
}
