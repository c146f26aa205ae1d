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

public sealed class CallRelatedOrderList : UserControl, IComponentConnector
{
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private TortenexListBox OrderList;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private bool _contentLoaded;

  public CallRelatedOrderList() => this.InitializeComponent();

  private void OrderList_OnTapped(object sender, TappedRoutedEventArgs e)
  {
    this.GetFirstAncestorOfType<Flyout>()?.Hide();
    if (!(this.OrderList.SelectedItem is VMCallRelatedOrder selectedItem))
      return;
    ((VMCallReport) this.DataContext).CommandOpenRelatedOrder.Execute(selectedItem);
  }

  /// <summary>InitializeComponent()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void InitializeComponent()
  {
    if (this._contentLoaded)
      return;
    this._contentLoaded = true;
    Application.LoadComponent((object) this, new Uri("ms-appx:///VelreVo/View/Controls/Call/CallRelatedOrderList.xaml"), ComponentResourceLocation.Nested);
  }

  /// <summary>Connect()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void Connect(int connectionId, object target)
  {
    if (connectionId == 3)
    {
      this.OrderList = target.As<TortenexListBox>();
      ((UIElement) this.OrderList).Tapped += new TappedEventHandler(this.OrderList_OnTapped);
    }
    this._contentLoaded = true;
  }

  /// <summary>GetBindingConnector(int connectionId, object target)</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public IComponentConnector GetBindingConnector(int connectionId, object target) => (IComponentConnector) null;
}
