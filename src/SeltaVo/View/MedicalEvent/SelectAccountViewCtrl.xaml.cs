/*
 * Fills a flyout with the account views offered by a VMManageAttendees and highlights the one
 * currently in use. Picking a single view closes the flyout, sets DifferentView and writes the
 * choice back to the view model's SelectedDataView. While loaded, the grid is sized from the app
 * window and resized on each window size change. Both event handlers are removed again on unload.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Collections.Generic;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.View.MedicalEvent;

public sealed partial class SelectAccountViewCtrl : UserControl
{
    public SelectAccountViewCtrl(object vm, TortenexFlyout flyout)
    {
        _vm = vm as VMManageAttendees;
        _flyout = flyout;
        // The views are held in a separate list built at construction, so the ListView shows the
        // set as it was when this control was created.
        _availableViews = new List<ViewModel.MyAccountsView>();
        _availableViews.AddRange(_vm.Views);
        _selected = _vm.SelectedDataView;
        DataContext = _vm;
        this.InitializeComponent();
    }
    private TortenexFlyout _flyout { get; set; }
    private readonly VMManageAttendees _vm;
    private readonly ViewModel.MyAccountsView _selected;
    public bool DifferentView { get; private set; }
    private readonly List<ViewModel.MyAccountsView> _availableViews;
    private void CancelButtonTapped(object sender, TappedRoutedEventArgs e)
    {
        CloseFlyout();
    }

    private void ListView_Loaded(object sender, RoutedEventArgs e)
    {
        TheListView.ItemsSource = _availableViews;
        TheListView.SelectedItem = _selected;
        if (_selected != null)
            TheListView.ScrollIntoView(_selected);
    }

    private void TheListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a selection change that adds exactly one item counts as a pick; clearing the
        // selection or other changes leave the view model alone.
        if (e.AddedItems.Count == 1)
        {
            CloseFlyout();
            //Set the flag that this is a different view than the one already in use
            DifferentView = true;
            _vm.SelectedDataView = e.AddedItems[0] as ViewModel.MyAccountsView;
        }
    }

    private void CloseFlyout()
    {
        if (_flyout != null)
        {
            _flyout.IsOpen = false;
        }
    }

    private void PrepareSize()
    {
        var windowWidth = App.Window.Bounds.Width;
        var windowHeight = App.Window.Bounds.Height;

        // For a 1000 by 800 window this gives a grid 400 wide, capped at 560 high.
        SelectAcctViewCtrlMainGrid.Width = windowWidth* 0.4;
        SelectAcctViewCtrlMainGrid.MaxHeight = windowHeight * 0.7;
    }

    private void MainGrid_Loaded(object sender, RoutedEventArgs e)
    {
        PrepareSize();
        // Removing before adding keeps one subscription each if Loaded fires more than once.
        TheListView.SelectionChanged -= TheListView_SelectionChanged;  //Just in case
        TheListView.SelectionChanged += TheListView_SelectionChanged;
        App.Window.SizeChanged -= Current_SizeChanged; //just in case
        App.Window.SizeChanged += Current_SizeChanged;
    }

    private void MainGrid_Unloaded(object sender, RoutedEventArgs e)
    {
        App.Window.SizeChanged -= Current_SizeChanged;
        TheListView.SelectionChanged -= TheListView_SelectionChanged;
    }
    private void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args)
    {
        PrepareSize();
    }
}
