/*
 * Code-behind for a password update dialog that runs on the main window's XamlRoot. The OK
 * button's command does the work, and Result records how the user closed the dialog. Pressing
 * Enter in the box runs the same command, passing the PasswordBox as the parameter, and each
 * password change refreshes that command's enabled state.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.MySchedule;

using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

using Windows.System;

namespace SeltaVo.View.HomePage
{
    public sealed partial class UpdatePasswordDialog
    {
        public DialogResult Result { get; set; }

        public UpdatePasswordDialog()
        {
            InitializeComponent();
            this.XamlRoot = App.XamlRoot;//for dialog to work ON the main view
        }

        private void TextBoxKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key.Equals(VirtualKey.Enter))
            {
                // Enter mirrors the OK button, but the command runs only if CanExecute allows it
                // for this PasswordBox.
                if (this.OkButton.Command.CanExecute(this.PasswordBox))
                {
                    this.OkButton.Command.Execute(this.PasswordBox);
                }

                this.Result = DialogResult.Yes;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = DialogResult.Cancel;
            this.Hide();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = DialogResult.Yes;
        }

        /// <summary>
        /// The command's CanExecute depends on the typed password, so the OK button's enabled state
        /// is refreshed on each change. Nothing happens unless the DataContext is a
        /// VMUpdatePasswordDialog.
        /// </summary>
        private void PasswordBox_PasswordChanging(Microsoft.UI.Xaml.Controls.PasswordBox sender, Microsoft.UI.Xaml.Controls.PasswordBoxPasswordChangingEventArgs args)
        {
            (DataContext as VMUpdatePasswordDialog)?.OKAuthCommand.NotifyCanExecuteChanged();
        }
    }
}
