/*
 * A user control that sizes itself and its list from the app window when built, and on a title tap
 * sends a message naming the call-objectives section.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using static SeltaVo.Utils.AppMessage;

namespace SeltaVo.View.Controls.AccountOverview {
	public sealed partial class CallObjectivesSection : UserControl {
		public CallObjectivesSection() {
			this.InitializeComponent();
			// Window bounds are read once, so later resizes don't change these sizes.
			this.Width = App.Window.Bounds.Width - 48;
			this.colistview.MaxHeight = App.Window.Bounds.Height - 290;
		}

		private void TextBlock_Tapped(object sender, TappedRoutedEventArgs e) {
			AccountOverviewSectionTitleClickedMessage.Send(new AccountOverviewSectionsMessage(Utils.AccountOverviewSections.CallObjectives));
		}
	}
}
