/*
 * Code-behind for an accounts table list that forwards row clicks, row taps and checkbox changes
 * to the VMAccounts view model in DataContext, and lets a host save and restore the list's
 * vertical scroll offset. The scroll offset goes through a ScrollViewer found as the child of a
 * Border that is the list's first visual child, and that lookup is repeated on every get or set.
 * Hover state lives on each row's IAccountViewItem. While a More flyout is open, its item is held
 * in a field, and that suspends hover updates for all rows until the flyout closes and clears it.
 */
using System;
using System.Reactive.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.View.Controls.MyAccounts
{
    public sealed partial class MyAccountsTableView
    {
        /// <summary>
        /// Refreshed by every scroll get or set; it becomes null when the Border's child is not a
        /// ScrollViewer, and scroll calls then do nothing or report 0.
        /// </summary>
        private ScrollViewer _listViewScroll;
        /// <summary>
        /// Item whose More flyout is currently open; while it is non-null, pointer enter and exit
        /// no longer change any row's IsRowHovered, so exiting the row cannot clear the hover state
        /// while the flyout is still showing.
        /// </summary>
        private IAccountViewItem _moreButtonDataContext;

        public MyAccountsTableView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Re-reads the ScrollViewer first, then scrolls vertically only; passing null for the
        /// horizontal offset and zoom to ChangeView keeps their current values.
        /// </summary>
        public void SetLastScrollPosition(double verticalOffset)
        {
            this.GetListViewScrollViewer();

            if (this._listViewScroll != null)
            {
                this._listViewScroll.ChangeView(null, verticalOffset, null);
            }
        }

        /// <summary>
        /// Reports 0 when the lookup finds no ScrollViewer, so a caller restoring this value later
        /// lands at the top.
        /// </summary>
        public double GetLastScrollPosition()
        {
            this.GetListViewScrollViewer();
            return this._listViewScroll != null ? this._listViewScroll.VerticalOffset : 0;
        }

        public bool TableViewShownBefore { get; set; }

        /// <summary>
        /// Null targets are ignored, and any exception thrown by the list's ScrollIntoView is
        /// caught here, so a failed scroll never reaches the caller.
        /// </summary>
        public void ScrollIntoView(object target)
        {
            if (target != null)
            {
                try
                {
                    this.itemListView.ScrollIntoView(target, ScrollIntoViewAlignment.Leading);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Looks only one level down: if the first child is not a Border, the cached field keeps
        /// its previous value; if it is a Border without a ScrollViewer child, the field becomes
        /// null.
        /// </summary>
        private void GetListViewScrollViewer()
        {
            if (this.itemListView != null)
            {
                if (VisualTreeHelper.GetChild(this.itemListView, 0) is Border listViewBorder)
                {
                    this._listViewScroll = listViewBorder.Child as ScrollViewer;
                }
            }
        }

        /// <summary>
        /// On load, resets the horizontal scroll to 0 and sizes the expanding column from
        /// ParentGrid's width. It then recomputes that width on the UI thread each time HeaderData
        /// changes, since the callback reads ActualWidth from a UI element.
        /// </summary>
        private void ItemListView_Loaded(object sender, RoutedEventArgs e)
        {
            var listViewBorder = VisualTreeHelper.GetChild(this.itemListView, 0) as Border;
            if (listViewBorder != null)
            {
                (listViewBorder.Child as ScrollViewer)?.ChangeView(0, null, null);
            }

            if (this.DataContext is VMAccounts vm)
            {
                vm.CalculateColumnWidthToExpand(this.ParentGrid.ActualWidth);

                // WhenAnyValue also emits the current HeaderData on subscribe, so the column width
                // is calculated a second time straight away.
                vm.WhenAnyValue(viewmodel => viewmodel.HeaderData)
                  .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                  .Subscribe(_ =>
                  {
                      vm.CalculateColumnWidthToExpand(this.ParentGrid.ActualWidth);
                  });
            }
        }

        private void ItemListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            var vm = this.DataContext as VMAccounts;
            vm?.OnAccountItemClicked(e.ClickedItem);
        }

        /// <summary>
        /// Acts only outside mass-selection mode and while the table tab is checked. The IsSelected
        /// and Contains checks mean an account already in ItemListViewSelectedItems is not added
        /// twice, and the popup buttons' command states are refreshed only when the list actually
        /// changes.
        /// </summary>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as VMAccounts;

            if (vm?.ListViewMassSelectionMode == false && vm.IsTableTabChecked)
            {
                if (sender is CheckBox checkBox && checkBox.Tag is global::SeltaVo.ViewModel.MyAccounts.AccountDetail acc)
                {
                    if (acc.IsSelected && !vm.ItemListViewSelectedItems.Contains(acc))
                    {
                        vm.SelectAccount(acc);
                        vm.RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of the checked handler: removes the account only when it is no longer selected
        /// but is still in ItemListViewSelectedItems.
        /// </summary>
        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as VMAccounts;

            if (vm?.ListViewMassSelectionMode == false && vm.IsTableTabChecked)
            {
                if (sender is CheckBox checkBox && checkBox.Tag is global::SeltaVo.ViewModel.MyAccounts.AccountDetail acc)
                {
                    if (!acc.IsSelected && vm.ItemListViewSelectedItems.Contains(acc))
                    {
                        vm.DeSelectAccount(acc);
                        vm.RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Passes the tapped element's Tag as the clicked item; if the sender is not a
        /// FrameworkElement, null is passed.
        /// </summary>
        private void UIElement_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            var vm = this.DataContext as VMAccounts;

            if (vm != null)
            {
                vm.OnAccountItemClicked((sender as FrameworkElement)?.Tag);
            }
        }

        /// <summary>
        /// Recomputes the expanding column on every resize, using the new width reported by the
        /// event rather than ParentGrid.ActualWidth.
        /// </summary>
        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            (this.DataContext as VMAccounts)?.CalculateColumnWidthToExpand(e.NewSize.Width);
        }

        /// <summary>
        ///  CheckBox.Tapped Event Handle method. Used for setting the Handled Property to True.
        ///  Due to the issue of checkbox click, seldom, the select Property does not get set.
        /// </summary>
        private void CheckBox_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is CheckBox checkBox && checkBox.Tag is global::SeltaVo.ViewModel.MyAccounts.AccountDetail accountDetail)
            {
                // Seldom the checkbox.Checked event is not firing, try to forcely set the select property by Tapped event.
                accountDetail.IsSelected = accountDetail.IsSelected;
            }

            // Marking the tap handled stops it from routing on to ancestor elements, such as a row
            // tap handler, so ticking a checkbox does not also count as clicking the account.
            e.Handled = true;
        }

        /// <summary>
        /// Hover is tracked only while no More flyout is open; while one is, both enter and exit
        /// are ignored for every row.
        /// </summary>
        private void TableRow_OnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            if (this._moreButtonDataContext == null)
            {
                if ((sender as Grid)?.DataContext is IAccountViewItem accountViewItem)
                {
                    accountViewItem.IsRowHovered = true;
                }
            }
        }

        private void TableRow_OnPointerExited(object sender, PointerRoutedEventArgs e)
        {
            if (this._moreButtonDataContext == null)
            {
                if ((sender as Grid)?.DataContext is IAccountViewItem accountViewItem)
                {
                    accountViewItem.IsRowHovered = false;
                }
            }
        }

        /// <summary>
        /// Records the item behind a DSButton that opened the flyout; a flyout targeting any other
        /// element leaves the field as it was, so hover tracking carries on.
        /// </summary>
        private void MoreButtonFlyout_OnOpened(object sender, object e)
        {
            if (sender is Flyout flyout)
            {
                var target = flyout.Target;

                if (target is DSButton)
                {
                    // Save the DataContext for OnClosed
                    if (target.DataContext is IAccountViewItem accountViewItem)
                    {
                        this._moreButtonDataContext = accountViewItem;
                    }
                }
            }
        }

        private void MoreButtonFlyout_OnClosed(object sender, object e)
        {
            if (this._moreButtonDataContext != null)
            {
                // OnClosed we need change the MoreButton's visibility into Collapsed by set the IsRowHovered false.
                this._moreButtonDataContext.IsRowHovered = false;

                // Clear the saved DataContext
                this._moreButtonDataContext = null;
            }
        }

        /// <summary>
        /// Runs the button's command directly with its CommandParameter and marks the tap handled
        /// so it does not reach the row's tap handler; with a null Command, nothing runs but the
        /// tap is still handled.
        /// </summary>
        private void MoreButton_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            var btn = sender as DSButton;
            if (btn != null)
            {
                btn.Command?.Execute(btn.CommandParameter);
                e.Handled = true;
            }
        }
    }
}
