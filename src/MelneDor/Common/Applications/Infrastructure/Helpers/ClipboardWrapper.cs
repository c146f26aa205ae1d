/*
 * Puts text on the Windows clipboard by handing the call to DispatcherHelper.CheckBeginInvokeOnUi,
 * since WPF clipboard access needs an STA thread.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using Tortenex.CrmDesktop.Common.Utilities;
	using MelneDor.Common.Wrappers.Interfaces;

	public class ClipboardWrapper : IClipboardWrapper
	{
		public void SetText(string text)
		{
			DispatcherHelper.CheckBeginInvokeOnUi(() =>
					{
						System.Windows.Clipboard.SetText(text);
					});
		}
	}
}
