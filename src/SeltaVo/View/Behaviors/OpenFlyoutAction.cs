/*
 * Opens the flyout attached to a control through FlyoutBase.AttachedFlyout when triggered from a
 * XAML interaction.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Xaml.Interactivity;

namespace SeltaVo.View.Behaviors
{
    public class OpenFlyoutAction : DependencyObject, IAction
    {
        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            nameof(TargetObject), typeof(Control), typeof(OpenFlyoutAction), new PropertyMetadata(null));

        public object Execute(object sender, object parameter)
        {
            // TargetObject is used when set; otherwise the sender must be a FrameworkElement, or
            // the cast throws.
            FlyoutBase.ShowAttachedFlyout(TargetObject ?? (FrameworkElement)sender);
            return null;
        }

        public Control TargetObject
        {
            get { return (Control)GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }
    }
}
