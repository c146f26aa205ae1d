namespace SeltaVo.View
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Linq;
    using CommonServiceLocator;
    using SeltaVo.Service;
    using SeltaVo.Utils;
    using static SeltaVo.Utils.AppMessage;
    using SeltaVo.ViewModel.RelatedAccounts;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Navigation;
    using NavigationMode = Microsoft.UI.Xaml.Navigation.NavigationMode;
    using Tortenex.CrmDesktop.ValroNor;

    public sealed partial class RelatedAccountsPage : Page, IModalPage
    {
        VMRelatedAccounts _vm = null;
        ScrollViewer _listViewScroll = null;

        public string GetTitle(object parameter)
        {
            switch (parameter)
            {
                case VMRelatedAccounts vMRelatedAccounts:
                    return vMRelatedAccounts.Account?.AccountDisplayName ?? string.Empty;
                case Dictionary<string, object> paramsDict when paramsDict.Keys.Contains("PreviousVM"):
                    return (paramsDict["PreviousVM"] as VMRelatedAccounts)?.Account?.AccountDisplayName ??
                           string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Starts at zero so a first visit never scrolls; only a positive offset handed back from
        /// OnNavigatedFrom triggers a restore.
        /// </summary>
        private double? _lastScollPosition = 0d;

        public RelatedAccountsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Back navigation keeps this instance's state, so neither the view model nor the
            // scroll offset is touched.
            if (e.NavigationMode == NavigationMode.Back)
            {
                // We don't need to load the model on back navigation - the page should retain it's state from before
                return;
            }

            if (e.Parameter is not null)
            {
                if (e.Parameter is VMRelatedAccounts viewModel)
                {
                    this.DataContext = _vm = viewModel;
                }
                else if (e.Parameter is Dictionary<string, object> parameters &&
                         (e.Parameter as Dictionary<string, object>).Keys.Contains("PreviousVM"))
                {
                    // Returning via a dictionary reuses the earlier view model but reloads it, so
                    // a restored page reflects changes made while away.
                    DataContext = _vm = (e.Parameter as Dictionary<string, object>)["PreviousVM"] as VMRelatedAccounts;
                    _vm.LoadData();

                    if ((e.Parameter as Dictionary<string, object>).Keys.Contains("ScrollPosition"))
                    {
                        // A missing or non-double value makes this null, and Page_Loaded then
                        // skips restoring the scroll.
                        _lastScollPosition = (e.Parameter as Dictionary<string, object>)["ScrollPosition"] as double?;
                    }
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            if (_vm != null)
            {
                _vm.MyAccountsVM?.CleanupCallChannelVM();
                
                var navInstance = ServiceLocator.Current.GetInstance<INavigationService>();
                var navigationState = navInstance.Peek();
                if (navigationState != null)
                {
                    // If the user searches they would not see the summary titles after
                    // they navigate back.  We need to clear the search text.
                    if (_vm != null && _vm.MyAccountsVM != null && !string.IsNullOrEmpty(_vm.MyAccountsVM.SearchText))
                    {
                        // Cleared before the view model is handed on, so the returning page shows
                        // the full grouped list with its titles.
                        _vm.MyAccountsVM.SearchText = string.Empty;
                    }

                    // The page on top of the navigation stack receives this view model and offset,
                    // so the keys must match those read in OnNavigatedTo.
                    navigationState.AddParameter("PreviousVM", _vm);
                    navigationState.AddParameter("ScrollPosition", GetLastScrollPosition());
                }
            }
        }

        private double GetLastScrollPosition()
        {
            GetListViewScrollViewer();
            return _listViewScroll is not null ? _listViewScroll.VerticalOffset : 0d;
        }

        private void SetLastScrollPosition(double verticalOffset)
        {
            GetListViewScrollViewer();
            if (_listViewScroll is not null)
            {
                _listViewScroll.ChangeView(null, verticalOffset, null);
            }
        }

        private void GetListViewScrollViewer()
        {
            if (itemListView is not null)
            {
                // The list's ScrollViewer is reached through its template: the first visual child
                // is taken as a Border wrapping the ScrollViewer. If the template differs,
                // _listViewScroll keeps its earlier value and the offset falls back to 0.
                if (VisualTreeHelper.GetChild(itemListView, 0) is Border listViewBorder)
                {
                    _listViewScroll = listViewBorder.Child as ScrollViewer;
                }
            }
        }

        private void GroupButton_Click(object sender, RoutedEventArgs e)
        {
            // The group header's DataContext is its title string; anything else yields null and
            // the click is ignored.
            var titleText = (sender as Button).DataContext as string;
            if (!string.IsNullOrEmpty(titleText) && _vm != null)
            {
                // But it is a grouped list, so we need to scroll to the first account item
                // that starts with the group title.
                object obj = _vm.MyAccountsVM.FindFirstMatchingItemInList(titleText);
                if (obj != null)
                {
                    // Leading alignment puts the first account of the group at the top of the
                    // view.
                    itemListView.ScrollIntoView(obj, ScrollIntoViewAlignment.Leading);
                }
            }
        }
        
        /// <summary>
        /// IMPORTANT: we currently have the view model track when a mini sync update happens
        /// but when viewing a persons detail page and navigating back here, it won't go
        /// through the mini sync handler code in this page.
        /// If we ever have a problem with the list not updating possibly move the message
        /// back into this page.
        /// </summary>
         private void Page_Loaded(object sender, RoutedEventArgs e)     
         {     
             // Registration is paired with Page_Unloaded so a page off screen does not reload on a
             // sync message.
             AppMessage.TerritoryAddMiniSyncCompletedMessage.Register(this, OnTerritoryAddMiniSyncCompletedMessage);     
       
             // Check if this page was loaded from a navigation back
             if (_lastScollPosition.HasValue && _lastScollPosition.Value > 0)     
             {     
                 // Set scroll position to previous (from navigation source page)     
                 SetLastScrollPosition(_lastScollPosition.Value);     
             }     
         }     
       
         private void Page_Unloaded(object sender, RoutedEventArgs e)     
         {     
             AppMessage.TerritoryAddMiniSyncCompletedMessage.UnRegister(this, OnTerritoryAddMiniSyncCompletedMessage);     
         }

        private void OnTerritoryAddMiniSyncCompletedMessage(bool success)
        {
            try
            {
                if (success)
                {
                    // Here we must call LoadData() and not our AccountVM.Reload() version of the command.
                    // We want the existing accounts that we've already loaded in VMMyAccountsList to remain
                    _vm.LoadData();
                }
            }
            catch
            {
                // swallow errors for now
            }
        }

        private void ItemListView_OnItemClick(object sender, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
        {
            this._vm.MyAccountsVM.OnAccountItemClickCommand.Execute(e);
        }
    }
}
