#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed class CallChannelOptionsCtrl : UserControl, IComponentConnector
{
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private ScrollViewer optionsListView;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private bool _contentLoaded;

  public CallChannelOptionsCtrl() => this.InitializeComponent();

  /// <summary>InitializeComponent()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void InitializeComponent()
  {
    if (this._contentLoaded)
      return;
    this._contentLoaded = true;
    Application.LoadComponent((object) this, new Uri("ms-appx:///VelreVo/View/Controls/Call/CallChannelOptionsCtrl.xaml"), ComponentResourceLocation.Nested);
  }

  /// <summary>Connect()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void Connect(int connectionId, object target)
  {
    if (connectionId == 2)
      this.optionsListView = target.As<ScrollViewer>();
    this._contentLoaded = true;
  }

  /// <summary>GetBindingConnector(int connectionId, object target)</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public IComponentConnector GetBindingConnector(int connectionId, object target) => (IComponentConnector) null;
}
