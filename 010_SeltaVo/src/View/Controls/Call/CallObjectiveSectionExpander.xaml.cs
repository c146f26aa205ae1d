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

public sealed class CallObjectiveSectionExpander : UserControl, IComponentConnector
{
  private VMCallObjectiveInCallReport _vm;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private Border ContentBorder;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private DSButton callObjectiveRemoveBtn;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private TextBlock Header;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private bool _contentLoaded;

  public CallObjectiveSectionExpander(UIElement content, VMCallObjectiveInCallReport vmco)
  {
    this.InitializeComponent();
    this.Header.Text = vmco?.NameVod;
    this.ContentBorder.Child = content;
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
    this._vm.Selected = false;
    this._vm.LaunchAction.SelectionChangedAction(false);
  }

  /// <summary>InitializeComponent()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void InitializeComponent()
  {
    if (this._contentLoaded)
      return;
    this._contentLoaded = true;
    Application.LoadComponent((object) this, new Uri("ms-appx:///VelreVo/View/Controls/Call/CallObjectiveSectionExpander.xaml"), ComponentResourceLocation.Nested);
  }

  /// <summary>Connect()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void Connect(int connectionId, object target)
  {
    switch (connectionId)
    {
      case 2:
        this.ContentBorder = target.As<Border>();
        break;
      case 3:
        this.callObjectiveRemoveBtn = target.As<DSButton>();
        ((UIElement) this.callObjectiveRemoveBtn).Tapped += new TappedEventHandler(this.CallObjectiveTitleRemoveImage_Tapped);
        break;
      case 4:
        this.Header = target.As<TextBlock>();
        break;
    }
    this._contentLoaded = true;
  }

  /// <summary>GetBindingConnector(int connectionId, object target)</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public IComponentConnector GetBindingConnector(int connectionId, object target) => (IComponentConnector) null;
}
