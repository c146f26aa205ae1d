/*
 * Contract for sharing a short link via WhatsApp to an optional account number.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	public interface IWhatsAppLinkShare
	{
		bool ShareLink(string shortLink, string accountNumber);
	}
}
