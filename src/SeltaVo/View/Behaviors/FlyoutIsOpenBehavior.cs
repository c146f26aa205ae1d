/*
 * Keeps a bindable IsOpen flag and a Flyout in step in both directions. Setting IsOpen to true
 * shows the flyout at its Target, and setting it to false hides it. The flyout's Opened and Closed
 * events write the flag back, so a binding sees openings and closings that happen elsewhere.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Xaml.Interactivity;

namespace SeltaVo.View.Behaviors
{
    public class FlyoutIsOpenBehavior : Behavior<Flyout>
    {
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(FlyoutIsOpenBehavior), new PropertyMetadata(false, OnIsOpenChanged));

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback runs only when the value actually changes, and it does nothing before
            // the behavior is attached.
            if (d is FlyoutIsOpenBehavior behavior && behavior.AssociatedObject != null)
            {
                if (behavior.IsOpen)
                {
                    // With no Target the request is ignored and the flyout stays closed, although
                    // the flag stays true.
                    if (behavior.AssociatedObject.Target != null)
                    {
                        behavior.AssociatedObject.ShowAt(behavior.AssociatedObject.Target);
                    }
                }
                else
                {
                    behavior.AssociatedObject.Hide();
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            if (AssociatedObject == null)
            {
                return;
            }

            // These handlers are removed again in OnDetaching.
            AssociatedObject.Opened += AssociatedObject_Opened;
            AssociatedObject.Closed += AssociatedObject_Closed;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (AssociatedObject == null)
            {
                return;
            }

            AssociatedObject.Opened -= AssociatedObject_Opened;
            AssociatedObject.Closed -= AssociatedObject_Closed;
        }

        private void AssociatedObject_Opened(object sender, object e)
        {
            IsOpen = true;
        }

        private void AssociatedObject_Closed(object sender, object e)
        {
            IsOpen = false;
        }
    }
}
