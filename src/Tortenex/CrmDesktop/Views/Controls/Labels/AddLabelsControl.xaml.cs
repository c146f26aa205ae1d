/*
 * Code-behind for a label-adding view bound to an AddLabelVM. When the control becomes visible it
 * takes keyboard focus. Pressing Enter while it is visible runs the view model's SaveAddLabels
 * command if CanSave allows it. On unload it detaches its own handlers and the visibility callback
 * so the control stops reacting.
 */
using Windows.UI.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Controls.Labels
{
    public sealed partial class AddLabelsControl
    {
        private long _callBackId;

        public AddLabelsControl()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The DataContext is used as the view model only when none has been assigned yet,
                // so a ViewModel that was set explicitly is kept.
                ViewModel ??= (AddLabelVM?)DataContext;
            });

            // The token is kept because the unload handler needs it to remove this same callback.
            _callBackId = RegisterPropertyChangedCallback(VisibilityProperty, VisibilityChanged);
        }

        private void VisibilityChanged(DependencyObject sender, DependencyProperty dp)
        {
            if (((UIElement)sender).Visibility == Visibility.Visible)
            {
                Focus(FocusState.Programmatic);
            }
        }

        private void AddLabelsControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= AddLabelsControl_OnUnloaded;
            PreviewKeyDown -= AddLabelsControl_OnPreviewKeyDown;
            UnregisterPropertyChangedCallback(VisibilityProperty, _callBackId);
        }

        private void AddLabelsControl_OnPreviewKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (Visibility == Visibility.Visible && e.Key == global::Windows.System.VirtualKey.Enter)
            {
                if (ViewModel != null && ViewModel.CanSave)
                {
                    ViewModel.SaveAddLabels.ExecuteSafe();
                }

                // Enter is consumed whenever the control is visible, even when CanSave is false,
                // so the key never reaches the focused child.
                e.Handled = true;
            }
        }
    }
}
