/*
 * Stretches this warning control over the whole app window and caps its inner grid at 60 percent
 * of the window width. Loaded applies the sizes and subscribes to window resizes, which reapply
 * them, and Unloaded unsubscribes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    public sealed partial class SmartEditWarningControl : UserControl
    {
        public SmartEditWarningControl()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // For example, in a window 1500 wide the grid is capped at 900.
            MainGrid.MaxWidth = App.Window.Bounds.Width * .6;
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;
            App.Window.SizeChanged += Window_SizeChanged;
        }

        private void Window_SizeChanged(object sender, Microsoft.UI.Xaml.WindowSizeChangedEventArgs args)
        {
            MainGrid.MaxWidth = App.Window.Bounds.Width * .6;
            Width = App.Window.Bounds.Width;
            Height = App.Window.Bounds.Height;
        }

        private void SmartEditWarningControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler stops the window from holding this control and resizing it
            // after it leaves the tree.
            App.Window.SizeChanged -= Window_SizeChanged;
        }
    }
}
