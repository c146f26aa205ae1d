/*
 * Code-behind for the list of orders related to a call. A tap closes the surrounding flyout and
 * opens the selected order through the call report's command.
 */
#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallRelatedOrderList : UserControl
{
  public CallRelatedOrderList() => this.InitializeComponent();

  private void OrderList_OnTapped(object sender, TappedRoutedEventArgs e)
  {
    // The enclosing flyout, if any, closes on every tap, even when nothing is selected.
    this.GetFirstAncestorOfType<Flyout>()?.Hide();
    // Opening the order needs DataContext to be a VMCallReport, because the explicit cast below
    // throws otherwise.
    if (!(this.OrderList.SelectedItem is VMCallRelatedOrder selectedItem))
      return;
    ((VMCallReport) this.DataContext).CommandOpenRelatedOrder.Execute(selectedItem);
  }
}
