#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using WinRT;

#nullable enable
namespace SeltaVo.View.Controls.Call;

public sealed class AddOtherCallObjectives : 
  AddOtherCallObjectivesViewBase,
  IComponentConnector
{
  private List<MCallObjective> _mcos;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private Grid AddOtherCallObjectivesGridMain;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private DialogTwoButtonControl SaveCancel;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private SearchCtrl SearchBox;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private ListView AddCallObjectivesList;
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  private bool _contentLoaded;

  public AddOtherCallObjectives() => this.InitializeComponent();

  protected override void Activated(CompositeDisposable disposable)
  {
    base.Activated(disposable);
    this.SaveCancel.PositiveCmd = this.ViewModel.PositiveCmd;
    this.SaveCancel.NegativeCmd = this.ViewModel.NegativeCmd;
  }

  private void AddCallObjectivesList_OnItemClick(object sender, ItemClickEventArgs e)
  {
    if (!(e.ClickedItem is SearchCallObjective clickedItem))
      return;
    clickedItem.IsSelected = !clickedItem.IsSelected;
    if (clickedItem.IsSelected)
      this.ViewModel.SelectedCallObjectives.Add(clickedItem.CallObjective);
    else
      this.ViewModel.SelectedCallObjectives.Remove(clickedItem.CallObjective);
  }

  /// <summary>InitializeComponent()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void InitializeComponent()
  {
    if (this._contentLoaded)
      return;
    this._contentLoaded = true;
    Application.LoadComponent((object) this, new Uri("ms-appx:///VelreVo/View/Controls/Call/AddOtherCallObjectives.xaml"), ComponentResourceLocation.Nested);
  }

  /// <summary>Connect()</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public void Connect(int connectionId, object target)
  {
    switch (connectionId)
    {
      case 2:
        this.AddOtherCallObjectivesGridMain = target.As<Grid>();
        break;
      case 3:
        this.SaveCancel = target.As<DialogTwoButtonControl>();
        break;
      case 4:
        this.SearchBox = target.As<SearchCtrl>();
        break;
      case 5:
        this.AddCallObjectivesList = target.As<ListView>();
        ((ListViewBase) this.AddCallObjectivesList).ItemClick += new ItemClickEventHandler(this.AddCallObjectivesList_OnItemClick);
        break;
    }
    this._contentLoaded = true;
  }

  /// <summary>GetBindingConnector(int connectionId, object target)</summary>
  [DebuggerNonUserCode]
  [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
  public IComponentConnector GetBindingConnector(int connectionId, object target) => (IComponentConnector) null;
}
