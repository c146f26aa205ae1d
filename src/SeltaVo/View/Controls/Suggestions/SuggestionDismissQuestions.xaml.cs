/*
 * A control that hosts a popup of dismissal questions; callers open and close it through Show and
 * Hide, and each time it opens the popup is stretched to cover the whole app window.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using ReactiveUI.Legacy;
using Tortenex.CrmDesktop.Views;
using SeltaVo.Common;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions {
    public sealed partial class SuggestionDismissQuestions : UserControl {
        public SuggestionDismissQuestions() {
            InitializeComponent();
            // In WinUI 3 a popup needs a XamlRoot before it can open, so the app's root is
            // attached here in the constructor.
            this.popup.XamlRoot = App.XamlRoot;
        }
        public void Show() {
            this.popup.IsOpen = true;
		}
		public void Hide() {
			this.popup.IsOpen = false;
		}

		private void popup_Opened(object sender, object e) {
            var parent = this.FindName("mainGrid");
            // The size is read on every open, so a window resized in between is still fully
            // covered.
            this.popup.Width = this.popupGrid.Width = App.Window.Bounds.Width;
			this.popup.Height = this.popupGrid.Height = App.Window.Bounds.Height;
		}
    }
}
