/*
 * Shows a warning message with a header, filling the window when it loads. Clicking OK or losing
 * focus dismisses it in one of two ways: a bound view model has its ShowWarning flag cleared, and
 * otherwise a hosting Popup is closed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class WarningPopup : UserControl
    {
        /// <summary>
        /// Leaves DataContext unset; the view model comes from elsewhere.
        /// </summary>
        public WarningPopup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates its own view model from the message and header and binds it as the DataContext.
        /// </summary>
        public WarningPopup(string Message, string header)
        {
            this.InitializeComponent();
            VMWarningPopup vm = new VMWarningPopup
            {
                MainMessage = Message,
                Header = header
            };

            this.DataContext = vm;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // When the view model reports IsBound, it hides the warning through ShowWarning;
            // otherwise the Popup parent, if any, is closed directly.
            if (DataContext is VMWarningPopup vm && vm.IsBound)
            {
                vm.ShowWarning = false;
            }
            else if (Parent is Popup popup)
            {
                popup.IsOpen = false;
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Dismisses the warning the same way as the OK button, so clicking or tabbing
            // elsewhere also closes it.
            if (DataContext is VMWarningPopup vm && vm.IsBound)
            {
                vm.ShowWarning = false;
            }
            else if (Parent is Popup popup)
            {
                popup.IsOpen = false;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;
        }
    }
}
