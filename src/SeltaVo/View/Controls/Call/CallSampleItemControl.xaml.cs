/*
 * Code-behind for the sample item wizard step. It forwards each clicked CallSample to the step
 * view model's OnWizardSampleItemTapped command.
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
using SeltaVo.ViewModel.Call;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallSampleItemControl : UserControl
{
  public CallSampleItemControl() => this.InitializeComponent();

  private void ItemsStepListView_OnItemClick(object sender, ItemClickEventArgs e)
  {
    // Both the data context and the clicked item must have the expected types; otherwise the click
    // does nothing.
    if (!(this.DataContext is VMWizardStepSampleItem dataContext) || !(e.ClickedItem is CallSample clickedItem))
      return;
    dataContext.OnWizardSampleItemTapped.Execute(clickedItem);
  }
}
