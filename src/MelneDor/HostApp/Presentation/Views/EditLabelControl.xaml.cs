/*
 * Edits labels in place: the control takes keyboard focus whenever it becomes visible, so typing
 * goes straight to it. Enter saves the edits through a MediaLibraryFiltersViewModel data context
 * when the view model allows saving.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Presentation.Views
{
    public sealed partial class EditLabelControl : UserControl
    {
        long _callBackId;

        public EditLabelControl()
        {
            InitializeComponent();
            // The callback fires on every Visibility change; VisibilityChanged acts only when the
            // new value is Visible.
            _callBackId = this.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, VisibilityChanged);
        }

        private void VisibilityChanged(DependencyObject sender, DependencyProperty dp)
        {
            if (((UIElement)sender).Visibility == Visibility.Visible)
            {
                Focus(FocusState.Programmatic);
            }
        }

        private void EditLabelControl_OnPreviewKeyDown(object sender, KeyRoutedEventArgs e)
        {
            var vm = this.DataContext as MediaLibraryFiltersViewModel;
            if (vm != null && this.Visibility == Visibility.Visible && e.Key == Windows.System.VirtualKey.Enter)
            {
                if (vm != null && vm.CanSaveEditLabels())
                {
                    vm.SaveEditCommand.Execute(null);
                }

                // Enter is marked handled even when saving is not allowed, so it never reaches
                // outer handlers while the control is visible.
                e.Handled = true;
            }
        }
    }
}
