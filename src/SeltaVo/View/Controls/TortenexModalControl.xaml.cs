/*
 * Code-behind for a modal popup that attaches the popup to the app's XAML root, stretches its
 * background grid over the window when loaded, and on Teardown closes the popup and drops the
 * bound data.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using System.Reactive;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexModalControl : UserControl
    {
        public TortenexModalControl()
        {
            this.InitializeComponent();
            // A WinUI popup has to be given a XamlRoot before it is opened.
            this.popup.XamlRoot = App.XamlRoot;
        }

        private void ModalBackgroundGrid_Loaded(object sender, RoutedEventArgs e) {
            // The size is taken once, when the grid loads.
            this.ModalBackgroundGrid.Width = App.Window.Bounds.Width;
            this.ModalBackgroundGrid.Height = App.Window.Bounds.Height;
        }

        public void Teardown()
        {
            this.popup.IsOpen = false;
            this.DataContext = null;
        }
    }
}
