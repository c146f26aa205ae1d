/*
 * Plain data classes whose properties Newtonsoft.Json maps to fixed JSON keys through JsonProperty
 * attributes. PresentationShortUrlRequest is the root object: it nests one
 * ShortUrlPresentationData, which in turn holds a ShortUrlPresentation and a list of
 * ShortUrlSlide, plus one FallbackParameters block. LinkShortUrlRequest is separate and carries
 * only a full URL, an org id and a transaction type. None of the classes validate or set defaults,
 * so an unset property stays null, or 0 for DisplayOrder.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelneDor.Common.Applications.Services
{
	public class PresentationShortUrlRequest
	{
		[JsonProperty("device")]
		public string Device { get; set; }

		[JsonProperty("sentMessageMobileId")]
		public string SentMessageMobileId { get; set; }

		/// <summary>
		/// Kept as a string with no date parsing, so the text format is whatever the caller puts
		/// here.
		/// </summary>
		[JsonProperty("sentDateTime")]
		public string SentDateTime { get; set; }

		[JsonProperty("presentationType")]
		public string PresentationType { get; set; }

		[JsonProperty("presentationData")]
		public ShortUrlPresentationData PresentationData { get; set; }

		[JsonProperty("fallbackParameters")]
		public FallbackParameters FallbackParameters { get; set; }

	}

	public class LinkShortUrlRequest
	{
		/// <summary>
		/// Serialized under the key "fullURL" with uppercase URL, unlike the camelCase keys
		/// elsewhere in this file.
		/// </summary>
		[JsonProperty("fullURL")]
		public string FullURL { get; set; }

		[JsonProperty("orgId")]
		public string OrgId { get; set; }

		[JsonProperty("transactionType")]
		public string TransactionType { get; set; }
	}

	public class FallbackParameters
	{
		[JsonProperty("vaultDNS")]
		public string VaultDNS { get; set; }

		[JsonProperty("vaultDocId")]
		public string VaultDocId { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }
	}

	public class ShortUrlPresentationData
	{
		[JsonProperty("presentationId")]
		public string PresentationId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("externalDisplayName")]
		public string ExternalDisplayName { get; set; }

		[JsonProperty("presentation")]
		public ShortUrlPresentation Presentation { get; set; }

		/// <summary>
		/// Null unless the caller or the deserializer assigns a list; when reading JSON, Newtonsoft
		/// fills this interface-typed property with a List.
		/// </summary>
		[JsonProperty("slides")]
		public IList<ShortUrlSlide> Slides { get; set; }
	}

	public class ShortUrlPresentation
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("externalDisplayName")]
		public string ExternalDisplayName { get; set; }

		[JsonProperty("product")]
		public string Product { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("keywords")]
		public string Keywords { get; set; }

		[JsonProperty("language")]
		public string Language { get; set; }
	}

	public class ShortUrlSlide
	{
		[JsonProperty("keyMessage")]
		public string KeyMessage { get; set; }

		/// <summary>
		/// An int, so a missing "displayOrder" key leaves it at 0 rather than null.
		/// </summary>
		[JsonProperty("displayOrder")]
		public int DisplayOrder { get; set; }

		[JsonProperty("subPresentation")]
		public string SubPresentation { get; set; }
	}
}
