/*
 * Code-behind for a picker of further call objectives: on activation it points its bindings at the
 * view model and hands that view model's save and cancel commands to the SaveCancel control. Each
 * list click then toggles an objective in and out of the view model's selection.
 */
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

public sealed partial class AddOtherCallObjectives : 
  AddOtherCallObjectivesViewBase
{
  private List<MCallObjective> _mcos;

  public AddOtherCallObjectives() => this.InitializeComponent();

  /// <summary>
  /// The base activation runs first. The SaveCancel control only gets its positive and negative
  /// commands here.
  /// </summary>
  protected override void Activated(CompositeDisposable disposable)
  {
    base.Activated(disposable);
    this.DataContext = this.ViewModel;
    this.SaveCancel.PositiveCmd = this.ViewModel.PositiveCmd;
    this.SaveCancel.NegativeCmd = this.ViewModel.NegativeCmd;
  }

  private void AddCallObjectivesList_OnItemClick(object sender, ItemClickEventArgs e)
  {
    if (!(e.ClickedItem is SearchCallObjective clickedItem))
      return;
    // The item's flag and the view model's list change together. A first click adds the objective,
    // and a second click on the same item removes it again. Clicks on items that are not
    // SearchCallObjective are ignored.
    clickedItem.IsSelected = !clickedItem.IsSelected;
    if (clickedItem.IsSelected)
      this.ViewModel.SelectedCallObjectives.Add(clickedItem.CallObjective);
    else
      this.ViewModel.SelectedCallObjectives.Remove(clickedItem.CallObjective);
  }
}
