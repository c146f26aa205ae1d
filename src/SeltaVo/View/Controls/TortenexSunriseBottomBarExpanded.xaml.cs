/*
 * Code-behind for the expanded bottom bar control, which exposes the window size for binding and
 * hands item clicks to the assigned view model.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public sealed partial class TortenexSunriseBottomBarExpanded : UserControl
    {
        public VmTortenexSunriseBottomBar Vm;

        public double AppWidth => App.Window.Bounds.Width;
        public double AppHeight => App.Window.Bounds.Height;

        public TortenexSunriseBottomBarExpanded()
        {
            this.InitializeComponent();
        }

        void OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Vm must be set before any click, and the click is handled before the popup closes.
            Vm.OnItemClick(e);
            Vm.CloseExpandedPopup();
        }
    }
}
