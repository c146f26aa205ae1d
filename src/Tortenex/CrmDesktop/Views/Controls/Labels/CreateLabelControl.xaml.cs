/*
 * Code-behind for a label-creation view. Whenever the control becomes visible, focus moves to
 * LabelBox. Releasing Enter in that box runs SaveCommand on the CreateLabelVM, but only if
 * IsSaveEnabled is true. The view model is read from DataContext at key time, and unloading
 * removes the key handler and the visibility callback.
 */
using Microsoft.UI.Xaml;
using Windows.UI.Core;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;

namespace Tortenex.CrmDesktop.Views.Controls.Labels
{
    public partial class CreateLabelControl : UserControl
    {
        private long _callBackId;

        public CreateLabelControl()
        {
            InitializeComponent();
            _callBackId = RegisterPropertyChangedCallback(VisibilityProperty, VisibilityChanged);
        }

        private void TortenexTextBox_KeyUp(object sender, KeyRoutedEventArgs e)
        {
            // Nothing happens when DataContext is not a CreateLabelVM, and the key event is never
            // marked handled.
            if (DataContext is CreateLabelVM createLabelVM && e.Key == global::Windows.System.VirtualKey.Enter && createLabelVM.IsSaveEnabled)
            {
                createLabelVM.SaveCommand.Execute(null);
            }
        }

        private void CreateLabelControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= CreateLabelControl_OnUnloaded;
            LabelBox.KeyUp -= TortenexTextBox_KeyUp;
            UnregisterPropertyChangedCallback(VisibilityProperty, _callBackId);
        }

        private void VisibilityChanged(DependencyObject sender, DependencyProperty dp)
        {
            if (((UIElement)sender).Visibility == Visibility.Visible)
            {
                LabelBox.Focus(FocusState.Programmatic);
            }
        }
    }
}
