/*
 * Declares the entry-point value and two URL builders for the approved-email send page.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	using System.Collections.Generic;

	/// <summary>
	/// clm is the only value, and its ToString text becomes the entryPoint query value.
	/// </summary>
	public enum ApprovedEmailLocation
	{
		clm
	}

	public interface IApprovedEmailComposer
	{
		string ComposeApprovedEmail_ShareClmPresentations(
			string accountId,
			IList<string> presentationIds,
			string parentCallId,
			ApprovedEmailLocation location);

		string ComposeApprovedEmail_JSApi(
			string parentCallId,
			string templateId,
			List<string> fragmentIds,
			ApprovedEmailLocation location);
	}
}
