/*
 * Switches a control between the "Invalid" and "Valid" visual states whenever the attached
 * IsInvalid flag changes. The change callback tries the state at once; if that fails before the
 * control has loaded, it waits for Loaded, which unhooks itself and tries again.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Utility
{
    public class ValidationStateManager
    {
        /// <summary>
        /// Defaults to false, and the callback fires only on a change, so no visual state is
        /// applied until the value first differs from false.
        /// </summary>
        public static readonly DependencyProperty IsInvalidProperty =
            DependencyProperty.RegisterAttached(
                "IsInvalid",
                typeof(bool),
                typeof(ValidationStateManager),
                new PropertyMetadata(false, OnIsInvalidChanged));

        public static void SetIsInvalid(DependencyObject element, bool value)
        {
            element.SetValue(IsInvalidProperty, value);
        }

        public static bool GetIsInvalid(DependencyObject element)
        {
            return (bool)element.GetValue(IsInvalidProperty);
        }

        private static void OnIsInvalidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Control control)
            {
                return;
            }

            UpdateVisualState(control);
        }

        private static void UpdateVisualState(Control control)
        {
            var state = GetIsInvalid(control) ? "Invalid" : "Valid";

            // First attempt. Can succeed if template is already applied.
            if (VisualStateManager.GoToState(control, state, useTransitions: true))
            {
                return;
            }

            // Template not applied yet — defer until Loaded
            if (!control.IsLoaded)
            {
                // Removing first keeps a single subscription when the flag flips several times
                // before loading.
                control.Loaded -= OnControlLoaded;
                control.Loaded += OnControlLoaded;
            }
        }

        private static void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Control control)
            {
                // Unhooking first makes each wait one-shot; once the control is loaded,
                // UpdateVisualState never subscribes again.
                control.Loaded -= OnControlLoaded;
                UpdateVisualState(control);
            }
        }
    }
}
