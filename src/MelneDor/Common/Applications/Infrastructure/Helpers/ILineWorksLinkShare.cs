/*
 * Contract for sharing a short link through LINE WORKS, reporting whether it worked.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	public interface ILineWorksLinkShare
	{
		bool ShareLink(string shortLink);
	}
}
