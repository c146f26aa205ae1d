/*
 * Code-behind for the sample lot wizard step. Each clicked MSampleLot is passed to the step view
 * model's OnSampleLotTappedCommand.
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
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallSampleLotControl : UserControl
{
  public CallSampleLotControl() => this.InitializeComponent();

  private void SampleLotStepListView_OnItemClick(object sender, ItemClickEventArgs e)
  {
    // The click is dropped unless the data context is a VMWizardStepSampleLot and the clicked item
    // an MSampleLot.
    if (!(this.DataContext is VMWizardStepSampleLot dataContext) || !(e.ClickedItem is MSampleLot clickedItem))
      return;
    dataContext.OnSampleLotTappedCommand.Execute(clickedItem);
  }
}
