/*
 * Attached properties that let XAML bind an ICommand to element events. Setting LoadedCommand or
 * LayoutUpdatedCommand on a FrameworkElement subscribes a handler, and that handler calls the
 * command's Execute with a null parameter whenever the event fires. CanExecute is never consulted.
 * Each property has a static Get/Set pair that reads and writes the stored value on the target
 * object.
 */
using Microsoft.UI.Xaml;
using System.Windows.Input;

namespace MelneDor.HostApp.Presentation.Behaviors
{
    public static class WindowEventAttachedBehaviors
    {
        public static readonly DependencyProperty LoadedCommandProperty = DependencyProperty.RegisterAttached(
            "LoadedCommand",
            typeof(ICommand),
            typeof(WindowEventAttachedBehaviors),
            new PropertyMetadata(null, OnLoadedCommandChanged));

        private static void OnLoadedCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements, and new values that are not ICommands (null
            // included), subscribe nothing.
            if (depObj is FrameworkElement window && e.NewValue is ICommand)
            {
                // The lambda captures this change's event args, so it runs the command assigned by
                // this particular change; handlers added by earlier changes remain attached.
                window.Loaded += (object o, RoutedEventArgs args) => (e.NewValue as ICommand).Execute(null);

            }
        }

        public static ICommand GetLoadedCommand(DependencyObject depObj)
        {
            return (ICommand)depObj.GetValue(LoadedCommandProperty);
        }

        public static void SetLoadedCommand(DependencyObject depObj, ICommand value)
        {
            depObj.SetValue(LoadedCommandProperty, value);
        }

        public static readonly DependencyProperty LayoutUpdatedCommandProperty = DependencyProperty.RegisterAttached(
            "LayoutUpdatedCommand",
            typeof(ICommand),
            typeof(WindowEventAttachedBehaviors),
            new PropertyMetadata(null, OnLayoutUpdatedCommandChanged));

        private static void OnLayoutUpdatedCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is FrameworkElement window && e.NewValue is ICommand)
            {
                // LayoutUpdated fires after every layout pass, so the bound command can run many
                // times, for example on each resize.
                window.LayoutUpdated += (object o, object args) => (e.NewValue as ICommand).Execute(null);
            }
        }

        public static ICommand GetLayoutUpdatedCommand(DependencyObject depObj)
        {
            return (ICommand)depObj.GetValue(LayoutUpdatedCommandProperty);
        }

        public static void SetLayoutUpdatedCommand(DependencyObject depObj, ICommand value)
        {
            depObj.SetValue(LayoutUpdatedCommandProperty, value);
        }

        public static readonly DependencyProperty ClosedCommandProperty = DependencyProperty.RegisterAttached(
            "ClosedCommand",
            typeof(ICommand),
            typeof(WindowEventAttachedBehaviors),
            new PropertyMetadata(null, OnClosedCommandChanged));

        private static void OnClosedCommandChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
        }

        public static ICommand GetClosedCommand(DependencyObject depObj)
        {
            return (ICommand)depObj.GetValue(ClosedCommandProperty);
        }

        public static void SetClosedCommand(DependencyObject depObj, ICommand value)
        {
            depObj.SetValue(ClosedCommandProperty, value);
        }
    }
}
