/*
 * Code-behind for an accounts list page that gets its view model from VAccountListInitializer on
 * each forward navigation. It dims the list, rebuilds state, applies saved account-type filters,
 * and wires the flyout and the add-to-list popup. On leaving, it writes the filters back as
 * options, records the scroll position, and hands the result back to the initializer. Page_Loaded
 * later restores that scroll position. Back navigation skips setup and keeps the previous view
 * model and result.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Reactive.Linq;
using ReactiveUI;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Service.InitializationHelpers;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.MyAccounts;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Events;
using Tortenex.CrmDesktop.ViewModels.Modals;

namespace SeltaVo.View {
  public sealed partial class MyAccounts : Microsoft.UI.Xaml.Controls.Page {

    private VMAccounts _vm;
    private VAccountListResult _vAccountListResult;
    private AddToListCtrl _addToListCtrl;
    public MyAccounts()       {
      this.InitializeComponent();
    }
    protected override async void OnNavigatedTo(NavigationEventArgs e) {
      // Returning by back navigation keeps the existing view model and result untouched, so
      // Page_Loaded can restore the saved scroll position.
      if (e.NavigationMode == NavigationMode.Back) {
        return;
      }
      if (_vm != null) {
        _vm.AccountListOpacity = 0.1;
        await SpinnerModalVM.WaitForWinUIRenderAsync();
      }

      // The initializer receives the previous view model, which is null on the first visit.
      VAccountListInitializer vAccountListInit = new VAccountListInitializer(_vm);
      _vAccountListResult = await vAccountListInit.NavigateToPage(e.SourcePageType, e.Parameter) as VAccountListResult;
      // If the result is not a VAccountListResult, setup stops here and _vm keeps its earlier
      // value.
      if (_vAccountListResult == null) {
        return;
      }
      _vm = _vAccountListResult.VMAccounts;
      this.DataContext = _vm;

      // Cached page state is restored only when the navigation context carries a "PageStateCache"
      // entry.
      if (e.Parameter is TortenexNavigationContext context && context.Parameters != null && context.Parameters.ContainsKey("PageStateCache")) {
        _vm.RestorePageStateFromCache(context.Parameters["PageStateCache"] as PageStateCache);
      }

      _vm.IsSearchBoxVisible = TortenexSettings.IsAdvancedSearchEnabled;
      // An unset option counts as true; otherwise the stored text such as "False" is parsed, so
      // "False" turns the person filter off.
      _vm.PersonAcctFilter = string.IsNullOrEmpty(TortenexOptions.getVodOption(TortenexOptions.PERSONACCTFILTER)) || Convert.ToBoolean(TortenexOptions.getVodOption(TortenexOptions.PERSONACCTFILTER));
      _vm.BusinessAcctFilter = string.IsNullOrEmpty(TortenexOptions.getVodOption(TortenexOptions.BUSINESSACCTFILTER)) || Convert.ToBoolean(TortenexOptions.getVodOption(TortenexOptions.BUSINESSACCTFILTER));
      // Runs after both flags are set so the filter uses the values just read.
      _vm.ApplyAcctTypeFilterCommand.Execute(null);
      // WhenAnyValue emits the current value on subscribe, and Skip(1) drops the first false that
      // passes the filter. If the flag starts false, only a later change back to false hides the
      // flyout.
      _vm.WhenAnyValue(vm => vm.IsAccountsViewFlyoutOpen).Where(x => !x).Skip(1).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => {
        AccountListFlyout.Hide();
      });
      // Called after DataContext is assigned so the popup control binds to the current view model.
      this.InitPopups();

      await SpinnerModalVM.WaitForWinUIRenderAsync();
      _vm.AccountListOpacity = 1;
    }

    private void InitPopups() {
      this._addToListCtrl = new AddToListCtrl {
        DataContext = _vm
      };
      // Each call replaces the host's child with a new control.
      addToListHost.Child = this._addToListCtrl;
    }

    protected override async void OnNavigatingFrom(NavigatingCancelEventArgs e) {
      // Save setting back to vod_option
      if (_vm != null) {
        // bool.ToString writes "True" or "False", which Convert.ToBoolean in OnNavigatedTo reads
        // back.
        TortenexOptions.updateVodOption(TortenexOptions.BUSINESSACCTFILTER, _vm.BusinessAcctFilter.ToString());
        TortenexOptions.updateVodOption(TortenexOptions.PERSONACCTFILTER, _vm.PersonAcctFilter.ToString());
      }
      if (_vAccountListResult != null) {
        _vAccountListResult.LastScrollPosition = viewAccountsCtrl.GetLastScrollPosition();
        // The scroll position is kept on the result for Page_Loaded and also passed to the
        // navigation service under "ScrollPosition".
        CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.INavigationService>().ApplyFilter("ScrollPosition", _vAccountListResult.LastScrollPosition);
      }

      // Teardown needs no view model, so the initializer is built with null.
      VAccountListInitializer vAccountListInit = new VAccountListInitializer(null);
      await vAccountListInit.NavigateFromPage(_vAccountListResult);

      GC.Collect();
    }


    private void Page_Loaded(object sender, RoutedEventArgs e) {
      // A position of zero is the top of the list, so nothing is restored then.
      if (_vAccountListResult != null && _vAccountListResult.LastScrollPosition > 0) {
        viewAccountsCtrl.SetLastScrollPosition(_vAccountListResult.LastScrollPosition);
      }
      // Keep header Select-all checkbox state in sync with per-row selections.
      _vm?.UpdateCurrentSelectAllState();
    }

    private void AccountListFlyout_Opened(object sender, object e) {
      // Setting this true lets a later false from the view model trigger the Hide subscription set
      // up in OnNavigatedTo.
      _vm.IsAccountsViewFlyoutOpen = true;
    }
  }

}
