/*
 * A XAML behavior for any FrameworkElement that holds two string dependency properties, a
 * controlling value and a controlled value, so both can be set by binding. Only a change to the
 * controlling value raises a callback, and the static handler routes it to the behavior instance
 * that owns the property.
 */
using Microsoft.Xaml.Interactivity;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Metadata;

public class ControlledFieldBehavior : Behavior<FrameworkElement>
{
    public string ControllingFieldValue
    {
        get => GetValue(ControllingFieldValueProperty) as string;
        set => SetValue(ControllingFieldValueProperty, value);
    }

    public string ControlledFieldValue
    {
        get => GetValue(ControlledFieldValueProperty) as string;
        set => SetValue(ControlledFieldValueProperty, value);
    }

    public static readonly DependencyProperty ControllingFieldValueProperty =
        DependencyProperty.Register("ControllingFieldValue", typeof(string), typeof(ControlledFieldBehavior),
            new PropertyMetadata(default(string), OnControllingFieldValueChanged));

    public static readonly DependencyProperty ControlledFieldValueProperty =
        DependencyProperty.Register("ControlledFieldValue", typeof(string), typeof(ControlledFieldBehavior),
            new PropertyMetadata(default(string)));

    /// <summary>
    /// Dependency property callbacks must be static, so the type test finds the owning behavior and
    /// hands it the new value as a string, or null when the value is not a string.
    /// </summary>
    private static void OnControllingFieldValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ControlledFieldBehavior behavior) behavior.OnControllingFieldValueChanged(e.NewValue as string);
    }

    private void OnControllingFieldValueChanged(string newValue)
    {
    }
}
