/*
 * Attached properties that tie a Flyout's open state to a bindable bool. Setting ParentButton
 * hooks the flyout's Opening and Closed events, so opening or dismissing the flyout in the UI
 * writes IsOpen back. Setting IsOpen to true shows the flyout at that button, and setting it to
 * false hides the flyout. IsOpen changes have no effect until ParentButton is set on the same
 * flyout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Utility
{
    public class ButtonFlyoutHelper
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.RegisterAttached("IsOpen", typeof(bool), typeof(ButtonFlyoutHelper),
                                                new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty ParentButtonProperty =
            DependencyProperty.RegisterAttached("ParentButton", typeof(Button), typeof(ButtonFlyoutHelper),
                                                new PropertyMetadata(null, OnParentButtonChanged));

        public static bool GetIsOpen(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsOpenProperty);
        }

        public static void SetIsOpen(DependencyObject obj, bool value)
        {
            obj.SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Acts only when the target is a Flyout whose ParentButton is set. Showing also needs the
        /// button to have a parent, since a button outside the visual tree cannot anchor the
        /// flyout.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Flyout flyout && d.GetValue(ParentButtonProperty) is Button parentButton)
            {

                if ((bool)e.NewValue)
                {
                    if (parentButton.Parent is not null)
                    {
                        flyout.ShowAt(parentButton);
                    }
                }
                else
                {
                    flyout.Hide();
                }
            }
        }
        public static Button GetParentButton(DependencyObject obj)
        {
            return (Button)obj.GetValue(ParentButtonProperty);
        }

        public static void SetParentButton(DependencyObject obj, Button value)
        {
            obj.SetValue(ParentButtonProperty, value);
        }

        /// <summary>
        /// Writes IsOpen from the flyout's own events, so light-dismiss and other closes outside
        /// the binding still update a two-way bound value.
        /// </summary>
        private static void OnParentButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Flyout flyout)
            {
                flyout.Opening += (s, args) => d.SetValue(IsOpenProperty, true);
                flyout.Closed += (s, args) => d.SetValue(IsOpenProperty, false);
            }
        }

    }
}
