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

public sealed class CallSampleLotControl : UserControl, IComponentConnector
{
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private ListView SampleLotStepListView;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private bool _contentLoaded;

  public CallSampleLotControl() => this.InitializeComponent();

  private void SampleLotStepListView_OnItemClick(object sender, ItemClickEventArgs e)
  {
    if (!(this.DataContext is VMWizardStepSampleLot dataContext) || !(e.ClickedItem is MSampleLot clickedItem))
      return;
    dataContext.OnSampleLotTappedCommand.Execute(clickedItem);
  }

  /// <summary>InitializeComponent()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void InitializeComponent()
  {
    if (this._contentLoaded)
      return;
    this._contentLoaded = true;
    Application.LoadComponent((object) this, new Uri("ms-appx:///VelreVo/View/Controls/Call/CallSample/CallSampleLotControl.xaml"), ComponentResourceLocation.Nested);
  }

  /// <summary>Connect()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void Connect(int connectionId, object target)
  {
    if (connectionId == 2)
    {
      this.SampleLotStepListView = target.As<ListView>();
      ((ListViewBase) this.SampleLotStepListView).ItemClick += new ItemClickEventHandler(this.SampleLotStepListView_OnItemClick);
    }
    this._contentLoaded = true;
  }

  /// <summary>GetBindingConnector(int connectionId, object target)</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public IComponentConnector GetBindingConnector(int connectionId, object target) => (IComponentConnector) null;
}
