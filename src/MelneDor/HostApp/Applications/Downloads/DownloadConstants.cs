/*
 * Defines a lower and an upper integer threshold, 500 and 1000, as shared constants.
 */
namespace MelneDor.HostApp.Applications.Downloads
{
	public class DownloadConstants
	{
		public const int KEY_MESSAGE_DOWNLOAD_BOTTOM_THRESHOLD = 500;
		public const int KEY_MESSAGE_DOWNLOAD_TOP_THRESHOLD = 1000;
	}
}
