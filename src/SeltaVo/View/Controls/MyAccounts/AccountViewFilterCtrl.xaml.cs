/*
 * Closes the territory list flyout once the user picks an item. The VMAccounts data context is
 * captured when the list loads, and the selection handler is attached on load and detached on
 * unload.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;


namespace SeltaVo.View.Controls.MyAccounts;

public sealed partial class AccountViewFilterCtrl
{
    private VMAccounts _viewModel;

    public AccountViewFilterCtrl()
    {
        this.InitializeComponent();
    }

    private void terrListView_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is VMAccounts viewModel)
        {
            _viewModel = viewModel;
        }
        terrListView.SelectionChanged += TerrListView_SelectionChanged;
    }

    private void terrListView_Unloaded(object sender, RoutedEventArgs e)
    {
        terrListView.SelectionChanged -= TerrListView_SelectionChanged;
    }

    private void TerrListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // This stays null if the DataContext was not a VMAccounts at load, and then a selection
        // leaves the flyout as it is.
        if (_viewModel != null)
        {
            _viewModel.IsTerritoryListFlyoutOpen = false;
        }
    }
}
