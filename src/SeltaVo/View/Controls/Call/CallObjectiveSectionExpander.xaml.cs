/*
 * Wraps a call objective's content under a header showing its name. The constructor decides once
 * whether a remove button is shown. Tapping that button deselects the objective and passes the
 * change to its launch action.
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
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.ViewModel.Call;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallObjectiveSectionExpander : UserControl
{
  private VMCallObjectiveInCallReport _vm;

  public CallObjectiveSectionExpander(UIElement content, VMCallObjectiveInCallReport vmco)
  {
    this.InitializeComponent();
    this.Header.Text = vmco?.NameVod;
    this.ContentBorder.Child = content;
    // The button stays visible by default, including when vmco is null. It is collapsed when the
    // call is submitted or the objective is not standard; for example, an unsubmitted call with
    // IsStandard false hides it.
    bool flag = true;
    if (vmco != null && vmco.CallReport != null && vmco.CallReport.Call != null && vmco.CallReport.Call.IsSubmitted())
      flag = false;
    else if (vmco != null && !vmco.IsStandard)
      flag = false;
    this.callObjectiveRemoveBtn.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
    this._vm = vmco;
  }

  private void CallObjectiveTitleRemoveImage_Tapped(object sender, TappedRoutedEventArgs e)
  {
    if (this._vm == null)
      return;
    // Selected is cleared first, then SelectionChangedAction is called with the same false value.
    this._vm.Selected = false;
    this._vm.LaunchAction.SelectionChangedAction(false);
  }
}
