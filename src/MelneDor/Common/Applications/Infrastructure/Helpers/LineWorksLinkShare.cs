/*
 * Shares a short link by launching a LINE WORKS send-message URL through the process wrapper; a
 * blank link is logged and returns false, otherwise the launcher's result is returned.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System.Text;
	using System.Web;
	using MelneDor.Common.Wrappers;

	public class LineWorksLinkShare: ILineWorksLinkShare
	{
		private ILogWrapper _logger;
		private IProcessWrapper _processLauncher;
		private const string LINE_WORKS_VERSION = "26";

		public LineWorksLinkShare(ILogWrapper logger, IProcessWrapper processLauncher)
		{
			_logger = logger;
			_processLauncher = processLauncher;
		}

		public bool ShareLink(string shortLink)
		{
			if (string.IsNullOrWhiteSpace(shortLink))
			{
				_logger.Error("shortLink is empty");
				return false;
			}

			StringBuilder sbUri = new StringBuilder();
			sbUri.Append("https://line.worksmobile.com/message/send?");
			sbUri.Append($"version={LINE_WORKS_VERSION}");
			// Encoding keeps the link's own ?, & and = characters inside the message value instead
			// of splitting the query.
			sbUri.Append($"&message={HttpUtility.UrlEncode(shortLink)}");

			return _processLauncher.Run(sbUri.ToString());
		}
	}
}
