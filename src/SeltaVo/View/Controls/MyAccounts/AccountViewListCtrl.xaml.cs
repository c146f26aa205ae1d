using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Linq;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel;


namespace SeltaVo.View.Controls.MyAccounts;

public sealed partial class AccountViewListCtrl
{
    private VMAccounts _viewModel;

    public AccountViewListCtrl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Ensures that VMAccounts view model doesn't get overwritten by subviews (similar to iPad Accounts.cs).
    /// </summary>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is VMAccounts viewModel)
        {
            _viewModel = viewModel;
        }
    }

    /// <summary>
    /// Checks for view title and makes it non-clickable
    /// </summary>
    private void TitleText_Loaded(object sender, RoutedEventArgs e)
    {
        // Only title rows whose container already exists are disabled; if ContainerFromItem
        // returns null the title stays clickable.
        if (sender is TextBlock titleTextBlock && titleTextBlock.DataContext is MyAccountsView myView && myView.IsTitle
             && viewListView.ContainerFromItem(myView) is ListViewItem item)
        {
            item.IsHitTestVisible = false;
        }
    }

    /// <summary>
    /// The separator line above a title is hidden for the first view so the list does not begin
    /// with a divider.
    /// </summary>
    private void TitleLine_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Microsoft.UI.Xaml.Shapes.Line titleLine && titleLine.DataContext is MyAccountsView myView)
        {
            if (_viewModel?.DataViews?.FirstOrDefault() == myView)
            {
                titleLine.Visibility = Visibility.Collapsed;
            }
        }
    }

    private void AccountListGrid_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        //The grid click is handled here because the grid has a unnescessarily large event area. It was not possible to decrease the height of the grid though, because the data template can not be seen when the 
        //height is decreased instead the flyout area is set instead.
        if (sender is FrameworkElement clickedElement)
        {
            // Hides the nearest enclosing Flyout; outside a flyout nothing happens.
            Flyout ownerFlyout = clickedElement.GetAncestorsOfType<Flyout>().FirstOrDefault();
            ownerFlyout?.Hide();
        }
    }
}
