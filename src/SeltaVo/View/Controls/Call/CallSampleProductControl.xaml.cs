/*
 * Code-behind for the product wizard step. Clicks on products go to the step view model's
 * OnWizardSampleProductTapped command. Each list container is enabled or disabled to match its
 * product as the container is prepared.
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
using Windows.Foundation;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallSampleProductControl : UserControl
{
  public CallSampleProductControl() => this.InitializeComponent();

  private void ProductStepListView_OnItemClick(object sender, ItemClickEventArgs e)
  {
    if (!(this.DataContext is VMWizardStepSampleProduct dataContext) || !(e.ClickedItem is MProduct clickedItem))
      return;
    dataContext.OnWizardSampleProductTapped.Execute(clickedItem);
  }

  private void ProductStepListView_OnContainerContentChanging(
    ListViewBase sender,
    ContainerContentChangingEventArgs args)
  {
    // Containers are reused as the list scrolls, so IsEnabled is reset from the current product
    // each time rather than kept from an earlier item. Other item or container types leave the
    // container unchanged.
    if (args == null || !(args.Item is MProduct product) || !(args.ItemContainer is ListViewItem itemContainer))
      return;
    itemContainer.IsEnabled = product.IsEnabled;
  }
}
