/*
 * Hosts a WinUI bottom bar whose logic lives in a view model obtained from GetInstance:
 * construction loads the markup, then calls Init, and opening refreshes tabs.
 */
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls;

public sealed partial class TortenexSunriseBottomBar : UserControl
{
    public VmTortenexSunriseBottomBar Vm = VmTortenexSunriseBottomBar.GetInstance();

    public TortenexSunriseBottomBar()
    {
        this.InitializeComponent();
        Vm.Init();
    }

    public async Task NotifyBottomBarOpenedAsync()
    {
        await Vm.RefreshTabsAsync();
    }

    /// <summary>
    /// Hands the raw click arguments to the view model, so no click handling happens in the control
    /// itself.
    /// </summary>
    private void OnItemClick(object sender, ItemClickEventArgs e)
    {
        Vm.OnItemClick(e);
    }
}
