/*
 * Closes the flyout that contains a Selector once that Selector's selection moves away from an
 * item.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Xaml.Interactivity;

namespace SeltaVo.View.Behaviors
{
    [TypeConstraint(typeof(Selector))]
    public class SelectorCloseFlyoutBehavior : DependencyObject, IBehavior
    {
        public DependencyObject AssociatedObject { get; set; } = null;

        public void Attach(DependencyObject obj)
        {
            AssociatedObject = obj;

            // A null object is still stored as AssociatedObject, so Detach then does nothing.
            if (obj == null) return;

            Selector selector = obj as Selector;
            if (selector != null)
            {
                selector.SelectionChanged += SelectorFlyoutBehavior_SelectionChanged;
            }
        }

        public void Detach()
        {
            if (AssociatedObject == null) return;

            Selector selector = AssociatedObject as Selector;
            if (selector != null)
            {
                selector.SelectionChanged -= SelectorFlyoutBehavior_SelectionChanged;
            }
        }

        private void SelectorFlyoutBehavior_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // A change that removes no item, such as the first selection, leaves the flyout open.
            if (e.RemovedItems == null || e.RemovedItems.Count == 0) return;

            // Walks up the visual tree from the Selector to the nearest FlyoutPresenter and closes
            // the Popup that hosts it.
            for (DependencyObject dp = AssociatedObject; dp != null; dp = VisualTreeHelper.GetParent(dp))
            {
                if (dp is FlyoutPresenter)
                {
                    var popup = ((FlyoutPresenter)dp).Parent as Popup;
                    popup.IsOpen = false;
                    break;
                }
            }
        }
    }
}
