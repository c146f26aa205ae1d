using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Attached properties that open and close a flyout from code or a binding: Parent is the element
    /// the flyout shows at, and setting IsOpen shows (true) or hides (false) it. Closing the flyout by
    /// other means (light dismiss) sets IsOpen back to false.
    /// </summary>
    public static class FlyoutHelper
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.RegisterAttached("IsOpen", typeof(bool), typeof(FlyoutHelper), new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty ParentProperty =
            DependencyProperty.RegisterAttached("Parent", typeof(FrameworkElement), typeof(FlyoutHelper), new PropertyMetadata(null));

        public static bool GetIsOpen(DependencyObject element) => (bool)element.GetValue(IsOpenProperty);

        public static void SetIsOpen(DependencyObject element, bool value) => element.SetValue(IsOpenProperty, value);

        public static FrameworkElement GetParent(DependencyObject element) => (FrameworkElement)element.GetValue(ParentProperty);

        public static void SetParent(DependencyObject element, FrameworkElement value) => element.SetValue(ParentProperty, value);

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FlyoutBase flyout)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                var parent = GetParent(flyout);
                if (parent == null)
                {
                    return;
                }

                flyout.Closed -= Flyout_Closed;
                flyout.Closed += Flyout_Closed;
                flyout.ShowAt(parent);
            }
            else
            {
                flyout.Hide();
            }
        }

        private static void Flyout_Closed(object sender, object e)
        {
            if (sender is FlyoutBase flyout)
            {
                flyout.Closed -= Flyout_Closed;
                SetIsOpen(flyout, false);
            }
        }
    }
}
