/*
 * Code-behind for the classic accounts list. It reads and restores the list's vertical scroll
 * offset through the ScrollViewer found inside the list, and scrolls a given item into view. It
 * also forwards item clicks and checkbox toggles to the VMAccounts in DataContext. The checkbox
 * handlers keep the view model's selected items in step with each AccountDetail's IsSelected flag.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.View.Controls.MyAccounts
{
    public sealed partial class MyAccountsClassicView : UserControl
    {
        private VMAccounts _vm;
        /// <summary>
        /// Set by GetListViewScrollViewer; stays null until a lookup finds the ScrollViewer.
        /// </summary>
        private ScrollViewer _listViewScroll;

        public MyAccountsClassicView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Looks up the scroll viewer again on each call and returns its vertical offset, or 0 when
        /// none has been found.
        /// </summary>
        public double GetLastScrollPosition()
        {
            GetListViewScrollViewer();
            return _listViewScroll != null ? _listViewScroll.VerticalOffset : 0;
        }

        /// <summary>
        /// Meant to take an offset from GetLastScrollPosition. ChangeView gets null for horizontal
        /// offset and zoom, so only the vertical position moves. Nothing happens when no scroll
        /// viewer has been found.
        /// </summary>
        public void SetLastScrollPosition(double verticalOffset)
        {
            GetListViewScrollViewer();
            if (_listViewScroll != null)
            {
                _listViewScroll.ChangeView(null, verticalOffset, null);
            }
        }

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
        /// Expects the list's first visual child to be a Border wrapping the ScrollViewer. When it
        /// isn't, the field keeps whatever value it held before.
        /// </summary>
        private void GetListViewScrollViewer()
        {
            if (itemListView != null)
            {
                if (VisualTreeHelper.GetChild(this.itemListView, 0) is Border border)
                {
                    _listViewScroll = border.Child as ScrollViewer;
                }
            }
        }

        /// <summary>
        /// Clicks reach the view model only when DataContext is a VMAccounts.
        /// </summary>
        private void itemListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.DataContext is VMAccounts vmAccounts)
            {
                vmAccounts.OnAccountItemClicked(e.ClickedItem);
            }
        }
        
        /// <summary>
        /// Acts only outside mass-selection mode and while the classic tab is checked, and only
        /// when the CheckBox's Tag carries an AccountDetail.
        /// </summary>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VMAccounts viewModel)
            {
                if (!viewModel.ListViewMassSelectionMode && viewModel.IsClassicTabChecked)
                {
                    if (sender is CheckBox item)
                    {
                        if (item.Tag is SeltaVo.ViewModel.MyAccounts.AccountDetail accountDetail)
                        {
                            // Adds the account only if its IsSelected flag is true and it is not
                            // already selected. A repeated Checked event for the same account
                            // therefore adds nothing.
                            if (accountDetail.IsSelected && !viewModel.ItemListViewSelectedItems.Contains(accountDetail))
                            {
                                viewModel.SelectAccount(accountDetail);
                                viewModel.RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
                            }
                        }
                    }
                }
            }
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is VMAccounts viewModel)
            {
                if (!viewModel.ListViewMassSelectionMode && viewModel.IsClassicTabChecked)
                {
                    if (sender is CheckBox item)
                    {
                        if (item.Tag is SeltaVo.ViewModel.MyAccounts.AccountDetail accountDetail)
                        {
                            // Mirrors the Checked path: it removes the account only when its flag
                            // is false and it is still in the selection. For example, a second
                            // Unchecked finds it absent and does nothing.
                            if (!accountDetail.IsSelected && viewModel.ItemListViewSelectedItems.Contains(accountDetail))
                            {
                                viewModel.DeSelectAccount(accountDetail);
                                viewModel.RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
                            }
                            
                        }
                    }
                }
            }
        }
    }
}
