/*
 * Contract for opening the approved-email page for an account with presentation short links and a
 * call id.
 */
namespace MelneDor.Common.Applications.Interfaces
{
	using System.Collections.Generic;

	using MelneDor.Common.Applications.Services;

	public interface IApprovedEmailService
	{
		bool OpenAESendClmPage(
			Account account,
			IList<ShortLinkResult> presentationShortLinks,
			string callId);
	}
}
