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

public sealed class CallSampleProductControl : UserControl, IComponentConnector
{
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private ListView ProductStepListView;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private bool _contentLoaded;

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
    if (args == null || !(args.Item is MProduct product) || !(args.ItemContainer is ListViewItem itemContainer))
      return;
    itemContainer.IsEnabled = product.IsEnabled;
  }

  /// <summary>InitializeComponent()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void InitializeComponent()
  {
    if (this._contentLoaded)
      return;
    this._contentLoaded = true;
    Application.LoadComponent((object) this, new Uri("ms-appx:///VelreVo/View/Controls/Call/CallSample/CallSampleProductControl.xaml"), ComponentResourceLocation.Nested);
  }

  /// <summary>Connect()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void Connect(int connectionId, object target)
  {
    if (connectionId == 2)
    {
      this.ProductStepListView = target.As<ListView>();
      ((ListViewBase) this.ProductStepListView).ItemClick += new ItemClickEventHandler(this.ProductStepListView_OnItemClick);
      ((ListViewBase) this.ProductStepListView).ContainerContentChanging += new TypedEventHandler<ListViewBase, ContainerContentChangingEventArgs>(this.ProductStepListView_OnContainerContentChanging);
    }
    this._contentLoaded = true;
  }

  /// <summary>GetBindingConnector(int connectionId, object target)</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public IComponentConnector GetBindingConnector(int connectionId, object target) => (IComponentConnector) null;
}
