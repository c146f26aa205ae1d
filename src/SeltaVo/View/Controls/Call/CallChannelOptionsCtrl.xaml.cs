/*
 * Code-behind for the call channel options control. It only loads its XAML, so any behaviour comes
 * from the markup and its bindings.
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
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed partial class CallChannelOptionsCtrl : UserControl
{
  public CallChannelOptionsCtrl() => this.InitializeComponent();
}
