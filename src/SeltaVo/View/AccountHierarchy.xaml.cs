/*
 * Shows an account hierarchy around one centered account, with paged grids of children and
 * parents, a search filter and in/out-of-territory toggles. OnNavigatedTo builds
 * VMAccountHierarchy from the navigation parameter and the two paging controls' view models,
 * centers the passed account, then adds the title bar and sunrise bar. Tiles call back through the
 * static HierarchyTile.CenterAccountAsync and NavigateToPage hooks, which are set in OnNavigatedTo
 * and cleared in OnNavigatedFrom. Each recentering pushes the previously centered account onto an
 * internal history stack that NavigateBack pops, and _isNavigatingBack stops both the push and the
 * truncation warning while a popped entry is replayed.
 */
using AutoMapper;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.SphereOfInfluence;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using Windows.UI.Popups;
using WinRT;
using SeltaVo.ViewModel.SphereOfInfluence;

namespace SeltaVo.View
{
    public sealed partial class AccountHierarchy : Page, IModalPage
    {
        /// <summary>
        /// Resolved when the field is initialized; decides whether the record-call button is shown
        /// and which call object type a new call uses.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        /// <summary>
        /// Resolved in the constructor and used for every page navigation started from here.
        /// </summary>
        private INavigationService? _navigationService;
        /// <summary>
        /// The account currently at the center; compared with _mainAccountVM by Model.id to decide
        /// the view-account and internal back button visibility.
        /// </summary>
        VMBase _centeredAccountVM;
        /// <summary>
        /// The account the page was opened with; set in OnNavigatedTo and cleared in
        /// OnNavigatedFrom.
        /// </summary>
        VMBase _mainAccountVM;

        // This stack is not for navigation, but for "child account hierarchy navigation" back history 
        Stack<(VMBase VM, bool IsOutsideTerritory, string OutsideTerritoryID)> _internalNavigationHistory = new Stack<(VMBase VM, bool IsOutsideTerritory, string OutsideTerritoryID)>();
        /// <summary>
        /// Created on each forward navigation that carries a VMBase; most members dereference it,
        /// so they rely on that navigation having happened first.
        /// </summary>
        VMAccountHierarchy _viewModel;

        /// <summary>
        /// Every filter call from the search box and the territory toggles goes through this
        /// wrapper's Execute.
        /// </summary>
        SynchronizedAsync _synchronizedAsync = new SynchronizedAsync();
        /// <summary>
        /// True only while NavigateBack replays a popped entry.
        /// </summary>
        bool _isNavigatingBack;

        public AccountHierarchy()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            this.InitializeComponent();
        }

        /// <summary>
        /// Subscriptions made here are undone one for one in Page_Unloaded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SearchBox.HubSearchTextChanged += SearchBox_HubSearchTextChanged;
            Utils.AppMessage.TerritoryAddMiniSyncCompletedMessage.Register(this, OnTerritoryAddMiniSyncCompletedMessage);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            SearchBox.HubSearchTextChanged -= SearchBox_HubSearchTextChanged;
            Utils.AppMessage.TerritoryAddMiniSyncCompletedMessage.UnRegister(this, OnTerritoryAddMiniSyncCompletedMessage);

            _viewModel.Cleanup();
        }

        /// <summary>
        /// Reloads the hierarchy only for a successful sync, and only once a view model exists; any
        /// exception from the reload is swallowed here.
        /// </summary>
        private void OnTerritoryAddMiniSyncCompletedMessage(bool success)
        {
            try
            {
                if (success && _viewModel != null)
                {
                    // Reload the page
                    _viewModel.ReloadPage(false);
                }
            }
            catch
            {
                // isolate fault domain
            }
        }

        /// <summary>
        /// Receives the page name and view model raised by a tile and passes both to the navigation
        /// service.
        /// </summary>
        private void NavigateToPage((string pageName, VMBase vm) actionParam)
        {
            _navigationService.Navigate(actionParam.pageName, actionParam.vm);
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            //
            // "Navigated from Modal" is when this gets called again when a modal closes.  In that case we don't want to reload the page.
            //
            if (e.NavigationMode == Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
                return;

            // These hooks are static on HierarchyTile, so only the page most recently navigated to
            // receives tile callbacks until OnNavigatedFrom detaches them.
            HierarchyTile.NavigateToPage += NavigateToPage;
            HierarchyTile.CenterAccountAsync = CenterAccountAsync;

            if (e.Parameter is VMBase newVm)
            {
                _mainAccountVM = newVm;

                // Three tiles per row; a 360-high grid gives (360 + 16) / 90 = 4.17, floored to 4
                // rows, so 12 items per page, set before the paging VM is handed to the view
                // model.
                childrenPagingCtrl.VM.NumberOfItemsPerPage = CalculateNumberOfRows(ChildrenGrid.Height) * 3;

                _viewModel =
                    new VMAccountHierarchy(newVm, childrenPagingCtrl.VM, parentPagingCtrl.VM);

                // On a new page _centeredAccountVM is still null, so centering the opening account
                // pushes nothing onto the history.
                CenterAccount(newVm, false, null);
                this.DataContext = _viewModel;
            }

            // Runs even when the parameter is not a VMBase, using whatever view model already
            // exists.
            buildPage();
        }

        protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            HierarchyTile.NavigateToPage -= NavigateToPage;
            HierarchyTile.CenterAccountAsync = null;

            // Clearing the history and updating the button leaves no stale back entries for the
            // next visit.
            _internalNavigationHistory.Clear();
            UpdateInternalBackButtonVisibility();

            RemoveTitlebar();
            RemoveSunrisebar();

            _mainAccountVM = null;

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// For an out-of-territory account the global data is fetched first: Error shows a message
        /// and stops, MissingId and Cancelled stop silently, Truncated warns (except during back
        /// navigation) and still centers, and Success centers.
        /// </summary>
        async Task CenterAccountAsync((VMBase vm, bool isOutsideTerritory, string outsideTerritoryId) actionParam)
        {
            if (actionParam.isOutsideTerritory)
            {
                switch (await _viewModel.FetchGlobalAccountDataAsync(actionParam.vm, actionParam.outsideTerritoryId))
                {
                    case Model.GlobalAccounts.DataFetchStatus.Success:
                        break;
                    case Model.GlobalAccounts.DataFetchStatus.Error:
                        await TortenexMessageOK.ShowMessage(_viewModel.DataFetchError, this);
                        return;
                    case Model.GlobalAccounts.DataFetchStatus.Truncated:

                        if (!_isNavigatingBack)
                        {
                            await TortenexMessageOK.ShowMessage(string.Format(_viewModel.DataTruncatedWarning, _viewModel.GLOBAL_ACCOUNTS_MAX_HIERARCHY_COUNT), this);
                        }
                        break;
                    case Model.GlobalAccounts.DataFetchStatus.MissingId:
                    case Model.GlobalAccounts.DataFetchStatus.Cancelled:
                        return;
                }
            }

            CenterAccount(actionParam.vm, actionParam.isOutsideTerritory, actionParam.outsideTerritoryId);

            // A non-blank search box is emptied after recentering.
            if (!string.IsNullOrWhiteSpace(SearchBox.SearchText))
                SearchBox.SearchText = string.Empty;
        }

        void CenterAccount(VMBase vm, bool isOutsideTerritoryAccount, string outsideTerritoryAccountID)
        {
            // The outgoing state is read from the view model before _viewModel.CenterAccount below
            // changes it, so the pushed entry describes the previous center.
            if (_centeredAccountVM != null && !_isNavigatingBack)
                _internalNavigationHistory.Push((_centeredAccountVM, _viewModel.IsCenterAccountOutsideTerritory, _viewModel.CenteredOutsideTerritoryAccountID));

            _centeredAccountVM = vm;

            if (_centeredAccountVM != null && _mainAccountVM != null)
            {
                // Hidden for out-of-territory accounts and when the centered account has the same
                // id as the main account.
                btnViewAccount.Visibility = isOutsideTerritoryAccount ? Visibility.Collapsed : (_centeredAccountVM.Model.id != _mainAccountVM.Model.id ? Visibility.Visible : Visibility.Collapsed);
            }

            UpdateInternalBackButtonVisibility();

            _viewModel.CenterAccount(_centeredAccountVM, isOutsideTerritoryAccount, outsideTerritoryAccountID);

            // The toggle is restored from static flags on VMAccountHierarchy, which the toggle
            // handlers write.
            territoryToggle.Initialize(VMAccountHierarchy.IsInTerritoryToggleChecked, VMAccountHierarchy.IsOutOfTerritoryToggleChecked);

            // Called after _viewModel.CenterAccount because it reads
            // IsCenterAccountOutsideTerritory for the new center.
            UpdateVisibilityForCenteredAccountActions();
        }

        public void buildPage()
        {
            AddTitlebar();
            AddSunrisebar();
        }

        // Triggered once user stops typing in the search bar
        private async void SearchBox_HubSearchTextChanged(object sender, EventArgs e)
        {
            await _synchronizedAsync.Execute(() => _viewModel.filter(SearchBox.SearchText));
        }

        /// <summary>
        /// Stores the new state in the static flag, reloads, then reapplies a non-blank search so
        /// the reloaded list is filtered again.
        /// </summary>
        private async void TerritoryToggle_OutsideTerritoryCheckChanged(object sender, EventArgs e)
        {
            VMAccountHierarchy.IsOutOfTerritoryToggleChecked = territoryToggle.IsOutsideTerritoryChecked;

            _viewModel.ReloadPage(false);

            // After toggle changes and loads, check the search bar for a valid label filter
            if (!string.IsNullOrWhiteSpace(SearchBox.SearchText))
                await _synchronizedAsync.Execute(() => _viewModel.filter(SearchBox.SearchText));
        }

        /// <summary>
        /// Same sequence as the outside-territory handler, for the inside-territory flag.
        /// </summary>
        private async void TerritoryToggle_InsideTerritoryCheckChanged(object sender, EventArgs e)
        {
            VMAccountHierarchy.IsInTerritoryToggleChecked = territoryToggle.IsInsideTerritoryChecked;

            _viewModel.ReloadPage(false);

            // After toggle changes and loads, check the search bar for a valid label filter
            if (!string.IsNullOrWhiteSpace(SearchBox.SearchText))
                await _synchronizedAsync.Execute(() => _viewModel.filter(SearchBox.SearchText));
        }

        private void AddSunrisebar()
        {
            // The sunrise bar may be null, in which case nothing is added or selected.
            TortenexSunrisebar sunrisebar = GetSunrisebar();
            sunrisebar?.AddSunrisebar(_viewModel, SunriseBarHolder, 0);
            sunrisebar?.SelectHeaderByName("View_Hierarchy_vod");
        }

        private void RemoveSunrisebar()
        {
            GetSunrisebar()?.RemoveSunrisebar(SunriseBarHolder);
        }

        TortenexSunrisebar? GetSunrisebar()
        {
            // A VMChildAccount main account selects the child account variant; the lookup also
            // keys on record type, main account id and KOL_vod.
            CachedSunrisebarType sunriseType = _viewModel.MainAccount is VMChildAccount ? CachedSunrisebarType.ChildAccountDetail : CachedSunrisebarType.AccountDetail;
            return SunrisebarUtils.GetSunrisebar(sunriseType, _viewModel.RecordTypeID, _viewModel.MainAccount.Model.id, _viewModel.KOL_vod);
        }

        void AddTitlebar()
        {
            GetTitlebar()?.AddTitlebar(_viewModel, TitleBarHolder, 0);
        }

        void RemoveTitlebar()
        {
            GetTitlebar()?.RemoveTitlebar(TitleBarHolder);
        }

        TortenexTitlebar GetTitlebar()
        {
            // Chosen the same way as the sunrise bar type, keyed only on the main account id.
            CachedTitlebarType titleBarType = _viewModel.MainAccount is VMChildAccount ? CachedTitlebarType.ChildAccountDetail : CachedTitlebarType.AccountDetail;
            return TitlebarUtils.GetTitlebar(titleBarType, _viewModel.MainAccount.Model.id);
        }

        private void OnHierarchyTile_MoreActionsTapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is HierarchyTile tile)
            {
                // Marking the tap handled keeps it from routing further up the visual tree.
                e.Handled = true;
                tile.DisplayActionsFlyout(button);
            }
        }

        private async void OnHierarchyTile_AddAccountTapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is HierarchyTile tile)
            {
                e.Handled = true;

                // Builds an out-of-territory view model from the tile's id and adds that account
                // to the territory; the page reload happens in
                // OnTerritoryAddMiniSyncCompletedMessage when a successful sync message arrives.
                var outOfTerritoryVmAccount = new VMOutOfTerritoryAccount(tile.OutOfTerritoryAccountId);
                await outOfTerritoryVmAccount.AddAccountToTerritoryAsync();
            }
        }

        private void UpdateVisibilityForCenteredAccountActions()
        {
            // Out-of-territory centers get no record, so the record-call button is collapsed for
            // them.
            SOI_AccountPersonLocation record = _viewModel.IsCenterAccountOutsideTerritory ? null : _viewModel.GetAccountRecordForCenteredAccount();

            if (record != null && record.Account != null)
            {
                //check if layout action exists and enable it using layout actions method
                string objectType = _metadataProvider.GetDefaultCallObjectTypeId(record.Account.object_type__v);
                if (objectType != null)
                {
                    // Shown only when the account's object type has a default call object type and
                    // its layout includes the record_call__v action.
                    btnRecordCall.Visibility = _metadataProvider.GetDescribeLayoutAction("account__v", record.Account.object_type__v, "record_call__v")
                        == null ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    btnRecordCall.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                btnRecordCall.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Child account records go to VMChildAccount.Record_A_Call; otherwise a Do Not Call check
        /// runs first, and only without a dialog is a new call2__v view model created and opened.
        /// </summary>
        private void CenteredAccount_RecordACall()
        {
            var record = _viewModel.GetAccountRecordForCenteredAccount();

            if (record.ChildAccount != null)
            {
                VMChildAccount.Record_A_Call(record.ChildAccount);
            }
            else if (record != null && record.Account != null)
            {
                // Tortenex Network - check if the account is a DNC and if so show the SFA Do Not Call onscreen alert
                MessageDialog? dncDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(record.Account.id);
                if (dncDialog == null)
                {
                    var args = new Dictionary<string, dynamic>();
                    // The new call is prefilled with the record's id as its account__v value.
                    args.Add("account__v", record.Id);

                    string objectTypeId = _metadataProvider.GetDefaultCallObjectTypeId(record.Account.object_type__v);
                    var callVm = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(null, "call2__v",
                        objectTypeId, eObjectState.Created, args);
                    _navigationService.Navigate("call2__v", callVm);
                }
                else
                {
                    AccountUtils.ShowDoNotCallMessageDialog(dncDialog);
                }
            }

        }

        private void CenteredAccount_ViewAccount()
        {
            // A child account opens as child_account__v, any other account as account__v, each
            // built from the centered model's id and object type.
            if (_centeredAccountVM is VMChildAccount childAccount)
            {
                _navigationService.Navigate("child_account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(childAccount.Model.id, "child_account__v", childAccount.Model.object_type__v));
            }
            else
            {
                _navigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(_centeredAccountVM.Model.id, "account__v", _centeredAccountVM.Model.object_type__v));
            }
        }

        async Task NavigateBack()
        {
            if (_internalNavigationHistory.Count > 0)
            {
                // The flag stops CenterAccount from pushing the current center back onto the stack
                // and stops the truncation warning while the popped entry is replayed.
                _isNavigatingBack = true;
                (VMBase VM, bool IsOutsideTerritory, string OutsideTerritoryID) = _internalNavigationHistory.Pop();
                await CenterAccountAsync((VM, IsOutsideTerritory, OutsideTerritoryID));
                _isNavigatingBack = false;
            }

            UpdateInternalBackButtonVisibility();
        }

        void UpdateInternalBackButtonVisibility()
        {
            // Visible only with history and when the center is outside territory or differs from
            // the main account by id.
            if (_internalNavigationHistory.Count > 0)
            {
                if (_viewModel.IsCenterAccountOutsideTerritory || (_mainAccountVM != null && _centeredAccountVM != null && _mainAccountVM.Model.id != _centeredAccountVM.Model.id))
                {
                    InternalBackButton.Visibility = Visibility.Visible;
                }
                else
                {
                    InternalBackButton.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                InternalBackButton.Visibility = Visibility.Collapsed;
            }
        }

        private void ChildrenGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = e.NewSize.Height;
            int newNumberOfItemsPerPage = CalculateNumberOfRows(newHeight) * 3;

            // Page index is only recomputed when the items-per-page count actually changes.
            if (newNumberOfItemsPerPage != childrenPagingCtrl.VM.NumberOfItemsPerPage)
            {
                int oldStartIndex = childrenPagingCtrl.VM.StartIndex;
                childrenPagingCtrl.VM.NumberOfItemsPerPage = newNumberOfItemsPerPage;
                // Keeps the first previously visible child on screen: StartIndex 24 with 9 items
                // per page gives page 24 / 9 = 2, covering items 18 to 26, clamped between 0 and
                // LastIndex.
                int newPageIndex = Math.Min(childrenPagingCtrl.VM.LastIndex, Math.Max(0, oldStartIndex / newNumberOfItemsPerPage));

                if (newPageIndex != childrenPagingCtrl.VM.PageIndex)
                    childrenPagingCtrl.VM.PageIndex = newPageIndex;
            }
        }

        private int CalculateNumberOfRows(double verticalSpaceAvailable)
        {
            // Each row takes 90 units after adding 16, so heights 164 and 163 give 2 and 1 rows;
            // any height yields at least one row.
            return int.Max(1, (int)double.Floor((verticalSpaceAvailable + 16d) / 90d));
        }
    }
}
