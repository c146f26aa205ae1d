/*
 * Declares an attached bool property, IsInvalid, that any DependencyObject can carry, with the
 * Get/Set pair XAML uses to read and write it; it defaults to false.
 */
namespace SeltaVo.View.Utility
{
    using Microsoft.UI.Xaml;

    public static class ValidationStateManager
    {
        public static readonly DependencyProperty IsInvalidProperty =
            DependencyProperty.RegisterAttached(
                "IsInvalid",
                typeof(bool),
                typeof(ValidationStateManager),
                new PropertyMetadata(default(bool)));

        public static bool GetIsInvalid(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInvalidProperty);
        }

        public static void SetIsInvalid(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInvalidProperty, value);
        }
    }
}
