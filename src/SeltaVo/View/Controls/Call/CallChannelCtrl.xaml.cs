/*
 * Code-behind for the call channel control. After loading, it decides whether to open the channel
 * flyout and subscribes to channel validation messages. Each message marks the view model valid or
 * invalid and reopens the flyout on failure. Unloading ends the subscription.
 */
#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using WinRT;
using static SeltaVo.Utils.AppMessage;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallChannelCtrl : UserControl
{
  public CallChannelCtrl() => this.InitializeComponent();

  private async void UserControl_Loaded(object sender, RoutedEventArgs e)
  {
    // Waits half a second before reading DataContext, so the checks below use whatever data
    // context is set by then.
    await Task.Delay(500);
    if (!(this.DataContext is CallChannelActionItem vm))
      return;
    // Without the HasCallChannelFLS flag, any selected channel is cleared, so the flyout opens
    // below unless the item is read-only.
    if (!CallChannelUtils.HasCallChannelFLS)
      vm.SelectedOption = null;
    if (vm.SelectedOption == null && !vm.ReadOnly)
      vm.IsCallChannelCtrlFlyoutOpen = true;
    // Registration happens only when the data context is a CallChannelActionItem. The early return
    // above leaves the control unsubscribed.
    CallChannelValidateMessage.Register(this, new Action<bool>(this.OnCallChannelValidateMessage));
  }

  private void UserControl_Unloaded(object sender, RoutedEventArgs e)
  {
    CallChannelValidateMessage.UnRegister(this, new Action<bool>(this.OnCallChannelValidateMessage));
  }

  private void OnCallChannelValidateMessage(bool valid)
  {
    try
    {
      if (!(this.DataContext is CallChannelActionItem dataContext))
        return;
      dataContext.IsValid = valid;
      // A valid result, or a missing HasCallChannelFLS flag, stops after storing IsValid. Only an
      // invalid result with the flag set forces the flyout open.
      if (valid || !CallChannelUtils.HasCallChannelFLS)
        return;
      dataContext.IsCallChannelCtrlFlyoutOpen = true;
    }
    catch (Exception)
    {
    }
  }
}
