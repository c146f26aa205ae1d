namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System.Text;
	using global::MelneDor.Common.Wrappers;

	public class WhatsAppLinkShare : IWhatsAppLinkShare
	{
		private ILogWrapper _logger;
		private IProcessWrapper _processLauncher;
		public WhatsAppLinkShare(ILogWrapper logger, IProcessWrapper processLauncher)
		{
			_logger = logger;
			_processLauncher = processLauncher;
		}
		public bool ShareLink(string shortLink, string accountNumber)
		{
			// Without a link there is nothing to send, so no process is started.
			if (string.IsNullOrWhiteSpace(shortLink))
			{
				_logger.Error("shortLink is empty");
				return false;
			}

			StringBuilder sbUri = new StringBuilder();
			sbUri.Append("https://wa.me/");

			//Since adding a starting "+" is causing resolution issue,
			//instead just pass the phone number without the "+".
			//The whatsapp web will validate based on the specified country code.
			if (!string.IsNullOrWhiteSpace(accountNumber))
			{
				sbUri.Append(accountNumber);
			}

			// Without a number the text query follows the base address directly.
			sbUri.Append(
				$"?text={System.Web.HttpUtility.UrlEncode(shortLink)}");

			return _processLauncher.Run(sbUri.ToString());
		}
	}
}
