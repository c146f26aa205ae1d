/*
 * Lists the scheduler's account views in a flyout, marks the chosen view, and tells the view model
 * when the user picks another one. On load it restores the last selected view by name and id, with
 * the selection handler detached so the restore itself triggers no view change. It then fetches a
 * row count for each view in turn, and stops when the control unloads. FlyoutContainer and
 * ViewModel must be set before the list loads or is used.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Navigation;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using MelneDor.Common;
using SeltaVo.Resources;

namespace SeltaVo.View.Controls.SchedulerSidebar
{
    public sealed partial class SchedulerAcctViewListCtrl : UserControl
    {
        /// <summary>
        /// A new source is made on each load and cancelled on unload.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Looked up again on each read, falling back to "Lists &amp; Views".
        /// </summary>
        public string LABEL_LISTVIEWS => MessageManager.getMessageCatalogWithDefault("LISTS_AND_VIEWS", MessageCatalogConstants.MSG_CAT_COMMON, "Lists & Views");

        public SchedulerAcctViewListCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hidden on every tap and on every view change, so it must not be null at those points.
        /// </summary>
        public FlyoutBase FlyoutContainer
        {
            get { return (FlyoutBase)GetValue(FlyoutContainerProperty); }
            set { SetValue(FlyoutContainerProperty, value); }
        }

        public static readonly DependencyProperty FlyoutContainerProperty =
            DependencyProperty.Register("FlyoutContainer", typeof(FlyoutBase), typeof(SchedulerAcctViewListCtrl),
            new PropertyMetadata(null));

        public VMSchedulerAccountsBase ViewModel
        {
            get { return (VMSchedulerAccountsBase)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(VMSchedulerAccountsBase), typeof(SchedulerAcctViewListCtrl),
            new PropertyMetadata(null));

        /// <summary>
        /// Only a change that adds exactly one view is handled.
        /// </summary>
        private async void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1)
            {
                var addedItem = e.AddedItems[0] as SchedulerViewSelectorItem;
                if (addedItem != null)
                {
                    var selectedItem = ViewModel.DataViews.FirstOrDefault(x => x.AccountView.IsSelected);
                    if (selectedItem != null)
                    {
                        selectedItem.AccountView.IsSelected = false;
                    }
                    addedItem.AccountView.IsSelected = true;
                    await OnAccountViewChangedAsync();
                }
            }
        }

        private void OnListItem_Tapped(object sender, TappedRoutedEventArgs e)
        {
            FlyoutContainer.Hide();
        }

        private async Task OnAccountViewChangedAsync()
        {
            FlyoutContainer.Hide();

            // With no views there is nothing to mark or report.
            if (ViewModel?.DataViews == null || ViewModel.DataViews.Count == 0)
                return;

            // Every view's IsSelected flag is cleared here, including the one SelectionChanged has
            // just set.
            foreach (var dataView in ViewModel.DataViews)
            {
                dataView.AccountView.IsSelected = false;
            }

            var selectedItem = AcctViewsListView.SelectedItem;
            var selectedView = selectedItem as SchedulerViewSelectorItem;
            if (selectedView != null)
            {
                // Runs on the UI thread after a 10 ms delay and is not awaited, so this method
                // returns before the view model has handled the change.
                ThreadingUtil.ForceOnUI(async () =>
                {
                    await Task.Delay(10);

                    await ViewModel.SelectedViewChangedAction(selectedView.AccountView);
                });
            }
        }

        private async void AcctViewsListView_Loaded(object sender, RoutedEventArgs e)
        {
            var lastSelectedSVI = ViewModel.LastSelectedViewProvider;
            foreach (var item in ViewModel.DataViews)
            {
                // A view counts as last selected only when both its name and its view id match.
                item.AccountView.IsSelected = lastSelectedSVI != null && lastSelectedSVI.ViewName == item.AccountView.ViewName && lastSelectedSVI.AccountView.ViewId == item.AccountView.ViewId;
            }
            var selItem = ViewModel.DataViews.FirstOrDefault(x => x.AccountView.IsSelected);
            if (selItem != null)
            {
                AcctViewsListView.ScrollIntoView(selItem);
            }
            // Detaching the handler keeps this restore from hiding the flyout or calling
            // SelectedViewChangedAction.
            AcctViewsListView.SelectionChanged -= SelectionChanged;
            AcctViewsListView.SelectedItem = selItem;
            AcctViewsListView.SelectionChanged += SelectionChanged;

            await GetAllViewsRowCountsAsync();
        }

        /// <summary>
        /// Counts are fetched one view at a time. Cancellation is checked after each await, so the
        /// count in progress still finishes before the loop stops.
        /// </summary>
        private async Task GetAllViewsRowCountsAsync()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            foreach (var svi in ViewModel.DataViews)
            {
                await svi.RefreshDataCountAsync(_cancellationTokenSource.Token);
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }
            }
        }

        private void AcctViewsListView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private void TitleText_Loaded(object sender, RoutedEventArgs e)
        {
            var tblock = sender as TextBlock;
            if (tblock != null)
            {
                // ContainerFromItem gives null when no row container exists for the item; in that
                // case nothing changes.
                var svi = tblock.DataContext as SchedulerViewSelectorItem;
                if (svi != null)
                {
                    // The row container is kept hit-testable; selection and the tap handler on
                    // the inner Grid rely on the Grid still receiving input.
                    var listContainer = AcctViewsListView.ContainerFromItem(svi) as ListViewItem;
                    if (listContainer != null)
                    {
                        listContainer.IsHitTestVisible = true;
                    }
                }
            }
        }
    }
}
