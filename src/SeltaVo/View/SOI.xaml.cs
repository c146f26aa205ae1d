/*
 * Shows the affiliations around one account in the mySOI control and lets the user move from
 * account to account inside the page, with its own back stack. OnNavigatedTo reads the account id
 * from a VMAccountDetail parameter. SetupPage then initializes the VMSOI view model, after which
 * the title bar, sunrise bar and bookmark popup are attached. Button_Click handles the page
 * buttons and the action items built by buildVMActionFlyout; it opens edit or view flyouts,
 * navigates to other records, or switches the page to another account. Moving to an in-territory
 * account reloads locally, while an out-of-territory one goes through FetchGlobalAccountDataAsync.
 * _currentAcct, _originalAcctID and _internalNavigationHistory together decide what GoBack
 * restores and whether the view model shows the back button.
 */
using Windows.UI.Popups;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.GlobalAccounts;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.SphereOfInfluence;
using SeltaVo.View.Utility;
using SeltaVo.Service;
using SeltaVo.Settings;
using static SeltaVo.Utils.AppMessage;
using Tortenex.CrmDesktop.ValroNor;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData.Binding;
using WinRT;
using SeltaVo.ViewModel.SphereOfInfluence;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace SeltaVo.View
{
    public sealed partial class SOI : Page, IModalPage
    {
        /// <summary>
        /// Shown when a global account fetch reports FailureServiceError. It is resolved from the
        /// message catalog when the page is constructed, and the English text is used when the
        /// catalog has no entry.
        /// </summary>
        private String _unableToRetrieveDataMessage =
            MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_UNABLE_RETRIEVE_DATA,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Unable to retrieve data.");

        /// <summary>
        /// Format string whose {0} is filled with the view model's GAB_MAX_AFFILIATION_COUNT when a
        /// global account fetch returns SuccessTruncated.
        /// </summary>
        private String _gabResultTruncatedMessage =
            MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_GAB_RESULTS_TRUNCATED,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Results truncated. More than {0} records related to this account.");
        /// <summary>
        /// Supplies object labels, field-existence checks, deletability and default call object
        /// types for the handlers below.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        INavigationService _navigationService;
        VMSOI _viewModel;
        /// <summary>
        /// Replaced by InitPopups on every fresh navigation; its visibility and name come from
        /// bindings to the view model.
        /// </summary>
        NewBookmarkPopup _bookmarkPopup;
        /// <summary>
        /// Holds either a String account id (set by SetupPage) or a SOI_Affiliation (set by
        /// SetupGlobalAccountPage). This value is what gets pushed onto the history stack, so
        /// GoBack tells the two cases apart by type.
        /// </summary>
        private object _currentAcct;
        /// <summary>
        /// Account id from the navigation parameter; the back button is hidden whenever the page
        /// shows this account again.
        /// </summary>
        private string _originalAcctID = string.Empty;
        /// <summary>
        /// Entries are the earlier values of _currentAcct, newest on top; the stack is cleared on
        /// each fresh navigation to the page.
        /// </summary>
        private Stack<object> _internalNavigationHistory = new Stack<object>();

        public SOI()
        {
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

            this.InitializeComponent();

            // pagingCtrl and mySOI are named XAML elements that InitializeComponent assigns, so
            // the view model can only be built after that call.
            _viewModel = new VMSOI(pagingCtrl.VM, mySOI);
            // Subscribed here and again on load; removed when the page unloads.
            App.Window.Activated += Current_Activated;
        }

        /// <summary>
        /// Runs at the end of every fresh navigation, so the previous popup instance is unhooked
        /// before a new one replaces it; only the current popup then raises into this page's
        /// handlers.
        /// </summary>
        private void InitPopups()
        {
            // First, remove the handlers from the existing popup instances
            if (_bookmarkPopup != null)
            {
                _bookmarkPopup.CancelButtonClicked -= newBookmarkPopup_CancelButtonClicked;
                _bookmarkPopup.SaveButtonClicked -= newBookmarkPopup_SaveButtonClicked;
            }

            _bookmarkPopup = new NewBookmarkPopup
            {
                DataContext = _viewModel
            };
            _bookmarkPopup.CancelButtonClicked += newBookmarkPopup_CancelButtonClicked;
            _bookmarkPopup.SaveButtonClicked += newBookmarkPopup_SaveButtonClicked;

            // The binding has no Source, so it resolves against the popup's DataContext, which is
            // the view model. The cancel and save handlers close the popup by setting
            // DisplayBookmarkPopup to false, and that change reaches the popup through this
            // binding.
            var visibilityBinding = new Microsoft.UI.Xaml.Data.Binding
            {
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay,
                Path = new PropertyPath(nameof(VMSOI.DisplayBookmarkPopup))
            };
            _bookmarkPopup.SetBinding(NewBookmarkPopup.DisplayPopupProperty, visibilityBinding);

            var nameBinding = new Microsoft.UI.Xaml.Data.Binding
            {
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay, //one way because NewBookmarkPopup doesn't have a two-way binding.
                Path = new PropertyPath(nameof(VMSOI.NewBookmarkName))
            };
            _bookmarkPopup.SetBinding(NewBookmarkPopup.BookmarkNameProperty, nameBinding);
        }

        /// <summary>
        /// A null or empty id falls back to the main account of the view model; if that is also
        /// missing, nothing reloads. Past the first page, only the affiliations are reloaded and
        /// the current page is kept. Otherwise the whole view model is re-initialized and the
        /// control is repainted.
        /// </summary>
        private void ReloadData(String acctId)
        {
            if (String.IsNullOrEmpty(acctId))
            {
                acctId = _viewModel.GetMainAccountPersonLocation()?.Account.id;
            }
            if (String.IsNullOrEmpty(acctId))
            {
                return;
            }
            var pageIndex = (_viewModel != null && _viewModel.PagingCtrlVM != null) ? _viewModel.PagingCtrlVM.PageIndex : 0;
            // Page size is taken as 8 here. Example: on page index 2 after a delete leaves 16
            // items, 16 <= 2*8 so the index drops to 1; with 17 items it stays at 2. The index
            // steps back at most one page.
            if (pageIndex > 0)
            {
                _viewModel.LoadAffiliations(acctId);

                if (_viewModel.PagingCtrlVM != null && (_viewModel.PagingCtrlVM.TotalItemCount <= (pageIndex * 8)))
                {
                    pageIndex--;
                }

                _viewModel.PagingCtrlVM.PageIndex = pageIndex;
                
                return;
            }

            _viewModel.Initialize(acctId);
            
            mySOI.RefreshPage();
        }

        /// <summary>
        /// Exposes the XAML filter button to other classes in the assembly.
        /// </summary>
        internal Button FilterButton => btnFilter;

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // On back navigation the view model is only cleaned up and nothing is re-initialized
            // or re-attached.
            if (e.NavigationMode == Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
            {
                _viewModel.Cleanup();
                return;
            }

            // Picklists load before the account check, so they are filled even when the method
            // returns early below.
            _viewModel.InitPicklistValues();
            String acctId = "";

            if (e.Parameter != null)
            {
                // Any other parameter type leaves acctId empty, and the page then returns without
                // setup.
                VMAccountDetail acctPassed = e.Parameter as VMAccountDetail;
                if (acctPassed != null)
                {
                    acctId = acctPassed.Model?.id;
                }
            }

            // An unknown or missing account stops here, before the history is reset and before the
            // title bar, sunrise bar and popup are added.
            if (String.IsNullOrEmpty(acctId) || !AccountUtils.AccountExist(acctId))
            {
                return;
            }
            
            // Clear navigation history on fresh start
            _internalNavigationHistory.Clear();
            
            // Store the original account ID to track HQ account
            _originalAcctID = acctId;
            
            SetupPage(acctId);
            _viewModel?.SetOriginalMainAccount(); //set after setup page so that I have the vmbase

            // Both bar lookups key on OriginalMainAccount, so they have to run after
            // SetOriginalMainAccount.
            AddTitlebar();
            AddSunrisebar();
            InitPopups();
        }

        /// <summary>
        /// Used for the first load, for switching to an in-territory affiliated account, and for
        /// restoring a String entry from history. It records the id as the current state so a later
        /// push saves it.
        /// </summary>
        private void SetupPage(String acctId)
        {
            _currentAcct = acctId;
            
            _viewModel.Initialize(acctId);
            // The same view model instance is reassigned each time. This also covers the case
            // where OnNavigatedFrom set the context to null.
            this.DataContext = _viewModel;
            
            UpdateInternalBackButtonVisibility(acctId);
        }

        /// <summary>
        /// A null affiliation or a missing to_account__v leaves the page unchanged. The whole
        /// affiliation is stored as the current state so that GoBack can fetch its global data
        /// again. The back button is judged by the target account id.
        /// </summary>
        private void SetupGlobalAccountPage(SOI_Affiliation? affiliation)
        {
            var accountId = affiliation?.Affiliation?.to_account__v;
            if (accountId == null)
            {
                return;
            }
            
            _currentAcct = affiliation;

            _viewModel.InitializeGlobalAccountData(affiliation);
            this.DataContext = _viewModel;
            
            UpdateInternalBackButtonVisibility(accountId);
        }

        private void AddSunrisebar()
        {
            // RemoveSunrisebar repeats this lookup with the same arguments, so it finds the bar
            // added here as long as OriginalMainAccount has not changed in between.
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _viewModel?.OriginalMainAccount?.RecordTypeId, _viewModel?.OriginalMainAccount?.Account?.id, _viewModel?.OriginalMainAccount?.Account?.kol_cda__v);
            sunrisebar?.AddSunrisebar(_viewModel, SunriseBarHolder);
            // Marks this page's entry as selected in the sunrise bar.
            sunrisebar?.SelectHeaderByName("SphereOfInfluence_vod");
        }

        private void RemoveSunrisebar()
        {
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(CachedSunrisebarType.AccountDetail, _viewModel?.OriginalMainAccount?.RecordTypeId, _viewModel?.OriginalMainAccount?.Account?.id, _viewModel?.OriginalMainAccount?.Account?.kol_cda__v);
            sunrisebar?.RemoveSunrisebar(SunriseBarHolder);
        }

        private void AddTitlebar()
        {
            // Built from the same account id that RemoveTitlebar uses, so the pair adds and
            // removes the same bar.
            TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _viewModel?.OriginalMainAccount?.Account?.id);
            titlebar?.AddTitlebar(_viewModel, TitleBarHolder);
        }

        private void RemoveTitlebar()
        {
            TortenexTitlebar titlebar = TitlebarUtils.GetTitlebar(CachedTitlebarType.AccountDetail, _viewModel?.OriginalMainAccount?.Account?.id);
            titlebar?.RemoveTitlebar(TitleBarHolder);
        }

        protected override void OnNavigatingFrom(Microsoft.UI.Xaml.Navigation.NavigatingCancelEventArgs e)
        {
            // The toggle flag is reset only when the view model shows the territory toggle.
            if (_viewModel.ShowTerritoryToggle)
            {
                _viewModel.IsTerritoryToggleChanged = false;
            }
            // Both bars are detached before the page is left, while OriginalMainAccount is still
            // set for the lookups.
            RemoveTitlebar();
            RemoveSunrisebar();
        }

        protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            _viewModel.Cleanup();
            // The data context is dropped before the lists below are emptied, so the page's
            // bindings are already off the view model when the collections change.
            this.DataContext = null;

            // Clear collections to clean up memory as well
            _viewModel.DataAffiliationRoleWithAll.Clear();
            _viewModel.DataAffiliationInfluenceWithAll.Clear();
            _viewModel.DataAccountRecordTypeWithAll.Clear();
            _viewModel.DataAffiliationCommentsPicklist.Clear();
            
            _viewModel.DataAffiliationRole.Clear();
            _viewModel.DataAffiliationInfluence.Clear();
            _viewModel.DataAccountRecordType.Clear();
        }

        /// <summary>
        /// Pops one state per tap; with an empty history nothing happens. Example: from HQ "A",
        /// View Sphere on in-territory B pushes "A". Opening out-of-territory C from B pushes "B".
        /// Back pops "B" and reloads B with "A" left, so the button stays visible; back again pops
        /// "A", empty history hides it.
        /// </summary>
        private async void GoBack(object sender, TappedRoutedEventArgs e)
        {
            // Check internal navigation history first
            if (_internalNavigationHistory.Count > 0)
            {
                var previousState = _internalNavigationHistory.Pop();
                
                if (previousState is SOI_Affiliation affiliation)
                {
                    // We were on a global account public view, navigate directly back to it
                    await NavigateBackToGlobalAccountAsync(affiliation);
                }
                else if (previousState is String acctId)
                {
                    // We were on HQ account, return to it (no API calls needed)
                    SetupPage(acctId);
                    mySOI.RefreshPage();
                    
                    UpdateInternalBackButtonVisibility(acctId);
                }
                return;
            }
        }
        /// <summary>
        /// A new flyout holding a SOI_Filter, which shares the view model and the mySOI control, is
        /// assigned on every Loaded event and replaces any earlier one.
        /// </summary>
        private void BtnFilter_OnLoaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (sender is DSButton filterBtn)
            {
                filterBtn.Flyout = new Flyout()
                {
                    Content = new SOI_Filter(_viewModel, mySOI),
                    Placement = FlyoutPlacementMode.BottomEdgeAlignedRight,
                    AreOpenCloseAnimationsEnabled = false,
                    FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Microsoft.UI.Xaml.Style,
                };
            }
        }

        /// <summary>
        /// RunSOI_Edit creates a new flyout for each edit, so this handler unhooks itself from the
        /// closing flyout. The editor's saved flag decides whether the page reloads.
        /// </summary>
        private void FlyoutForEditSOI_Closed(object? sender, object e)
        {
            if (sender is Flyout flyout)
            {
                flyout.Closed -= FlyoutForEditSOI_Closed;

                if (flyout.Content is SOI_Edit editSOI)
                {
                    // Read before the editor is cleaned up and removed from the flyout.
                    var isSaved = editSOI.IsSaved;
                    editSOI.Cleanup();
                    flyout.Content = null;

                    // A null id makes ReloadData fall back to the main account, keeping the
                    // current page when one is past the first.
                    if (isSaved) ReloadData(null);
                }
            }
        }

        private void SOI_Holder_Grid_Tapped(object sender, PointerRoutedEventArgs e)
        {
            // Tapping the holder grid clears whatever affiliation is selected inside the control.
            mySOI.ClearChildSelection();
        }

        /// <summary>
        /// The title joins the localized "New" with the affiliation object label; if the object has
        /// no describe result, the label part concatenates as empty. A new Lookup is created and
        /// hooked on every call, and the chosen account arrives in lookup_SearchCompleted.
        /// </summary>
        private void LookupAccountAndCreateAffiliation()
        {
            // Find out the Affiliation label
            var label = MessageManager.getMessageCatalogWithDefault(
                                    MessageCatalogConstants.MSG_COMMON_NEW,
                                    MessageCatalogConstants.MSG_CAT_COMMON,
                                    "New") + " " +
                        _metadataProvider.GetDescribeObjectResult("affiliation__v")?.Label;
            var lookup = new Lookup(label, "account__v", false);
            lookup.SearchCompleted += lookup_SearchCompleted;
            lookup.VMLinkLabel = new VMLinkLabel("account__v", false, false, null, false, null);
            lookup.open();
        }

        /// <summary>
        /// Only the first selected item is used. The method stops silently if that item is not a
        /// GenericObjectSummary, if the view model creates no affiliation, or if the account query
        /// does not return exactly one record. Otherwise it fills the new affiliation's account and
        /// opens the editor next to the main account control.
        /// </summary>
        private void lookup_SearchCompleted(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            GenericObjectSummary go = e.AddedItems[0] as GenericObjectSummary;
            if (go == null)
            {
                return;
            }

            SOI_Affiliation affiliation = _viewModel.CreateSOI_Affiliaiton(go.Id);
            if (affiliation == null)
            {
                return;
            }

            MAccount account = GetAccountFromAccountId(go.Id);
            if (account == null)
            {
                return;
            }

            affiliation.AccountPersonLocation = new SOI_AccountPersonLocation();
            affiliation.AccountPersonLocation.Account = account;
            affiliation.IsNew = true;
            // Passing false leaves the editor's read-only state to the main account's territory
            // flag alone.
            RunSOI_Edit(affiliation, mySOI.UserControlForMainAccount, false);
        }

        /// <summary>
        /// Shared by the page's buttons and by every action item from buildVMActionFlyout. btnNew,
        /// btnEdit and btnMore are matched on Name; the other actions are matched on Tag against
        /// the ActionTag strings set in buildVMActionFlyout.
        /// </summary>
        public async void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;

            var mainAccountPersonLocation = _viewModel?.GetMainAccountPersonLocation();

            if ((button != null) && button.Name.Equals("btnNew"))
            {
                // New affiliations can only be started when the main entry is an account, not a
                // person.
                if (mainAccountPersonLocation != null && mainAccountPersonLocation.IsAccount)
                {
                    LookupAccountAndCreateAffiliation();
                }
            }
            else
            {
                // The selection in the control wins; the button's own DataContext is used only
                // when nothing is selected.
                SOI_Affiliation affiliation = mySOI.GetSelectedDataContext();
                if (affiliation == null)
                {
                    affiliation = (button as FrameworkElement)?.DataContext as SOI_Affiliation;
                }

                if (button != null && affiliation != null)
                {
                    if (button.Name.Equals("btnEdit"))
                    {
                        // Editing is offered only for in-territory affiliations. The view branch
                        // below opens the same editor with the read-only flag set, whatever the
                        // territory.
                        if (!affiliation.IsOutofTerritory)
                        {
                            RunSOI_Edit(affiliation, button);
                        }
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnView"))
                    {
                        RunSOI_Edit(affiliation, button, true);
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnDelete"))
                    {
                        if (!affiliation.IsOutofTerritory)
                        {
                            // processDelete runs on confirmation and re-reads the selected
                            // affiliation from the control rather than using the one resolved
                            // here.
                            await new TortenexWarning(MessageManager.getMessageCatalog(
                                                                                 MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE,
                                                                                 MessageCatalogConstants.MSG_CAT_COMMON),
                                                   MessageManager.getMessageCatalogWithDefault(
                                                                                               MessageCatalogConstants.MSG_COMMON_DELETE,
                                                                                               MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                               "Delete"),
                                                   MessageManager.getMessageCatalogWithDefault(
                                                                                               MessageCatalogConstants.MSG_COMMON_CANCEL,
                                                                                               MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                               "Cancel"),
                                                   processDelete).Show(button);
                        }
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnSOI"))
                    {
                        // In territory, only account affiliations switch the page; a person
                        // affiliation does nothing here. The current state is pushed first so
                        // GoBack can return to it.
                        if (!affiliation.IsOutofTerritory 
                            && affiliation.AccountPersonLocation != null)
                        {
                            if (affiliation.IsAccount)
                            {
                                // Save current state to history before navigating
                                _internalNavigationHistory.Push(_currentAcct);
                                
                                // In Territory - show SOI view for account or person
                                SetupPage(affiliation.AccountPersonLocation.Id);
                                mySOI.RefreshPage();
                            }
                        }
                        else if (affiliation.IsOutofTerritory 
                                 && affiliation.Affiliation != null)
                        {
                            // Out of Territory - Navigate to public account view
                            await NavigateToGlobalAccountAsync(affiliation);
                        }
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnViewAccount"))
                    {
                        if (!affiliation.IsOutofTerritory)
                        {
                            if (affiliation.IsAccount)
                            {
                                // Opens the full detail view of the affiliated account or person
                                // through the navigation service.
                                _navigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(affiliation.AccountPersonLocation.Account.id, "account__v", affiliation.AccountPersonLocation.Account.object_type__v, eObjectState.Details, null));
                            }
                            else if (affiliation.IsPerson)
                            {
                                _navigationService.Navigate("person__sys", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(affiliation.AccountPersonLocation.Person.id, "person__sys", affiliation.AccountPersonLocation.Person.object_type__v, eObjectState.Details, null));
                            }
                        }
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnRecordCall"))
                    {
                        if (!affiliation.IsOutofTerritory)
                        {
                            if (affiliation.IsAccount && affiliation.AccountPersonLocation != null && affiliation.AccountPersonLocation.Account != null)
                            {
                                // A null dialog means the account may be called. A new call2__v
                                // record is then created with account__v prefilled and the default
                                // call type for the account's object type.
                                MessageDialog msgDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(affiliation.AccountPersonLocation.Id);
                                if (msgDialog == null)
                                {
                                    var accountFields = new Dictionary<string, object>();
                                    accountFields.Add("account__v", affiliation.AccountPersonLocation.Id);
                                    var call2ObjectTypeId = _metadataProvider.GetDefaultCallObjectTypeId(affiliation.AccountPersonLocation.Account.object_type__v);
                                    VMBase vmCall = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", call2ObjectTypeId, eObjectState.Create, accountFields);
                                    _navigationService.Navigate("call2__v", vmCall);
                                }
                                else
                                {
                                    AccountUtils.ShowDoNotCallMessageDialog(msgDialog);
                                }
                            }
                        }
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnMedia"))
                    {
                        if (!affiliation.IsOutofTerritory)
                        {
                            if (affiliation.IsAccount && affiliation.AccountPersonLocation != null && affiliation.AccountPersonLocation.Account != null)
                            {
                                var accountFields = new Dictionary<string, object>();
                                accountFields.Add("account__v", affiliation.AccountPersonLocation.Id);
                                VMCallReport crVM = null;
                                try
                                {
                                    // A failure while building the call report is logged and
                                    // leaves crVM null; it is then passed as is to CanLaunchCLM.
                                    crVM = VMCLM.CreateCallReport(_metadataProvider.GetDefaultCallObjectTypeId(affiliation.AccountPersonLocation.Account.object_type__v) ?? string.Empty, accountFields);
                                }
                                catch (Exception ex)
                                {
                                    SeltaVo.Service.Logger.WriteException(nameof(Button_Click), ex);
                                }
                            
                                if (VMCLM.CanLaunchCLM(crVM))
                                {
                                    var call2ObjectTypeId = _metadataProvider.GetDefaultCallObjectTypeId(affiliation.AccountPersonLocation.Account.object_type__v);
                                }
                                else
                                {
                                    // When media cannot be launched for this account, the error is
                                    // shown for that account.
                                    VMCLM.ShowCannotLaunchMediaError(affiliation.AccountPersonLocation.Account);
                                }
                            }
                        }
                    }
                    else if (button.Tag != null && button.Tag.ToString().Equals("btnNewOrder"))
                    {
                        // A new order requires an in-territory account that has a default order
                        // type; otherwise the click does nothing.
                        if (!affiliation.IsOutofTerritory
                            && affiliation.AccountPersonLocation != null
                            && affiliation.AccountPersonLocation.Account != null
                            && affiliation.AccountPersonLocation.Account.DefaultOrderType != null)
                        {
                            VMBase vmOrder = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "order__v", affiliation.AccountPersonLocation.Account.DefaultOrderType.id, eObjectState.Create, affiliation.AccountPersonLocation.Account.GetNewOrderParameters());
                            // Records the navigation service's current top entry on the new
                            // order's view model before navigating.
                            vmOrder.ReturnState = _navigationService.Peek();
                            _navigationService.Navigate("order__v", vmOrder);
                        }
                    }

                    else if (button.Name == "btnMore")
                    {
                        // The action list is attached to the pressed button as its flyout rather
                        // than shown with ShowAt. The Left placement and the unconstrained bounds
                        // let it open beside the button, outside the page.
                        Flyout myFlyout = new Flyout();

                        ActionItemListCtrl actionItems = new ActionItemListCtrl();
                        actionItems.PlacementTargetButton = button;
                        actionItems.DataContext = buildVMActionFlyout();

                        myFlyout.FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Microsoft.UI.Xaml.Style;

                        myFlyout.Placement = FlyoutPlacementMode.Left;
                        myFlyout.Content = actionItems;
                        myFlyout.ShouldConstrainToRootBounds = false;

                        button.Flyout = myFlyout;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the global accounts feature flag is off. On a success status the
        /// current state is pushed only after the fetch, so a failed fetch leaves the history
        /// untouched. A truncation notice is shown after the page has been repainted;
        /// FailureServiceError shows the retrieval message, and any other status does nothing.
        /// </summary>
        private async Task NavigateToGlobalAccountAsync(SOI_Affiliation affiliation)
        {
            if (!GlobalAccountsFeatureFlag.IsEnabled)
            {
                return;
            }
            
            var status = await _viewModel.FetchGlobalAccountDataAsync(affiliation?.Affiliation?.to_account__v);
            switch (status)
            {
                case DataFetchStatus.Success:
                case DataFetchStatus.SuccessTruncated:
                    _internalNavigationHistory.Push(_currentAcct);
                    SetupGlobalAccountPage(affiliation);
                    mySOI.RefreshPage();
                    
                    if (status == DataFetchStatus.SuccessTruncated)
                    {
                        await TortenexMessageOK.ShowMessage(string.Format(_gabResultTruncatedMessage, _viewModel.GAB_MAX_AFFILIATION_COUNT), this);
                    }

                    break;
                case DataFetchStatus.FailureServiceError:
                    await TortenexMessageOK.ShowMessage(_unableToRetrieveDataMessage, this);
                    break;
            }
        }

        /// <summary>
        /// Same fetch as the forward path, but nothing is pushed, because GoBack has already popped
        /// this entry. No message is shown for truncation or failure.
        /// </summary>
        private async Task NavigateBackToGlobalAccountAsync(SOI_Affiliation affiliation)
        {
            if (!GlobalAccountsFeatureFlag.IsEnabled)
            {
                return;
            }
            
            var status = await _viewModel.FetchGlobalAccountDataAsync(affiliation?.Affiliation?.to_account__v);
            switch (status)
            {
                case DataFetchStatus.Success:
                case DataFetchStatus.SuccessTruncated:
                    SetupGlobalAccountPage(affiliation);
                    mySOI.RefreshPage();
                    UpdateInternalBackButtonVisibility(affiliation.Affiliation.to_account__v);

                    break;
            }
        }
        
        /// <summary>
        /// Actions appear in this order: record call, start media, new order when CanCreateOrder,
        /// view account, view sphere, and delete when affiliations are deletable and the main
        /// account is in territory. Every item calls Button_Click, and its ActionTag must match one
        /// of the Tag strings tested there.
        /// </summary>
        private VMActionItems buildVMActionFlyout()
        {
            List<ActionItem> actionItems = new List<ActionItem>();

            ActionItem recordCall = new ActionItem(null)
            {
                Key = "record_call__v",
            
                DisplayName = MessageManager.getMessageCatalogWithDefault(
                                                                          MessageCatalogConstants.MSG_TABLET_RECORD_CALL,
                                                                          MessageCatalogConstants.MSG_CAT_TABLET,
                                                                          "Record a Call"),
            
                ActionItemClick = Button_Click,
                ActionTag = "btnRecordCall",
            
                DSButtonStyle = DSButtonStyle.Accent,
                DSButtonType = DSButtonType.Primary,
                DSIconType = DSIconType.CallRecord,
            };
            actionItems.Add(recordCall);
            
            ActionItem startMedia = new ActionItem(null)
            {
                Key = "launch_media__v",
            
                DisplayName = MessageManager.getMessageCatalogWithDefault(
                                                                          MessageCatalogConstants.MSG_START_MEDIA,
                                                                          MessageCatalogConstants.MSG_CAT_COMMON,
                                                                          "Start Media"),
            
                ActionItemClick = Button_Click,
                ActionTag = "btnMedia",
            
                DSButtonStyle = DSButtonStyle.Accent,
                DSButtonType = DSButtonType.Primary,
                DSIconType = DSIconType.LaunchMedia,
            };
            actionItems.Add(startMedia);
            
            // The order action is offered from the view model's permission; Button_Click still
            // checks the account's default order type.
            if (_viewModel.CanCreateOrder)
            {
                ActionItem newOrder = new ActionItem(null)
                {
                    Key = "order__v",
                
                    DisplayName = MessageManager.getMessageCatalog(
                                                                   MessageCatalogConstants.MSG_COMMON_CREATE_RECORD,
                                                                   MessageCatalogConstants.MSG_CAT_COMMON,
                                                                   _metadataProvider.GetDescribeObjectResult("order__v")?.Label ??
                                                                   String.Empty),
                
                    ActionItemClick = Button_Click,
                    ActionTag = "btnNewOrder",
                
                    DSButtonStyle = DSButtonStyle.Accent,
                    DSButtonType = DSButtonType.Primary,
                    DSIconType = DSIconType.Order,
                };
                actionItems.Add(newOrder);
            }
            
            ActionItem viewAccount = new ActionItem(null)
            {
                DisplayName = MessageManager.getMessageCatalogWithDefault(
                                                                          "VIEW_ACCOUNT",
                                                                          MessageCatalogConstants.MSG_CAT_IPAD,
                                                                          "View Account"),
            
                ActionItemClick = Button_Click,
                ActionTag = "btnViewAccount",
            
                DSButtonStyle = DSButtonStyle.Accent,
                DSButtonType = DSButtonType.Secondary,
            };
            actionItems.Add(viewAccount);
            
            ActionItem viewSpehere = new ActionItem(null)
            {
                DisplayName = MessageManager.getMessageCatalogWithDefault(
                                                                          "VIEW_SPHERE",
                                                                          MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE,
                                                                          "View Sphere"),
            
                ActionItemClick = Button_Click,
                ActionTag = "btnSOI",
            
                DSButtonStyle = DSButtonStyle.Accent,
                DSButtonType = DSButtonType.Secondary,
            };
            actionItems.Add(viewSpehere);
            
            var isAffiliationDeletable = _metadataProvider.GetDescribeObjectResult("affiliation__v").Deletable;
            // Deletion is offered based on the main account's territory, while the delete branch
            // of Button_Click also requires the affiliation itself to be in territory.
            if (isAffiliationDeletable && _viewModel != null && _viewModel.MainAccount != null && !_viewModel.MainAccount.IsOutofTerritory)
            {
                ActionItem delete = new ActionItem(null)
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(
                                                                              MessageCatalogConstants.MSG_COMMON_DELETE,
                                                                              MessageCatalogConstants.MSG_CAT_COMMON,
                                                                              "Delete"),
                
                    ActionItemClick = Button_Click,
                    ActionTag = "btnDelete",
                
                    IsRedColor = true,
                
                    DSButtonStyle = DSButtonStyle.Accent,
                    DSButtonType = DSButtonType.Secondary,
                };
                actionItems.Add(delete);
            }

            // Passes the page as the action object along with the view model and the built list.
            return new VMActionItems(_viewModel, actionItems) { ActionObject = this };
        }

        /// <summary>
        /// Returns null for an empty id and for any result other than exactly one record that is an
        /// MAccount. Single quotes in the id are doubled before it is placed in the where clause.
        /// </summary>
        private MAccount GetAccountFromAccountId(String accountId)
        {
            MAccount account = null;

            if (!String.IsNullOrEmpty(accountId))
            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "account__v";
                var escapedAccountId = accountId.Replace("'", "''");
                // Included account__v.mobile_id__v so that both Id and MobileId search from Lookup is working
                if (!String.IsNullOrEmpty(accountId) && accountId.Length > 20 && _metadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
                {
                    dataService.WhereClause = $"id = '{escapedAccountId}' or mobile_id__v = '{escapedAccountId}'";
                }
                else
                {
                    dataService.WhereClause = "id = '" + escapedAccountId + "'";
                }
                // Only these account fields are requested for the returned record.
                dataService.SelectFields = new HashSet<String> { "object_type__v", "formatted_name__v", "name__v", "no_orders__v", "order_type__v", "default_order_type__v", "do_not_call__v" }; 
                dataService.Execute(true);

                if (dataService.GetSObjects().Count == 1)
                {
                    account = dataService.GetSObjects()[0] as MAccount;
                }
            }

            return account;
        }

        /// <summary>
        /// Works on the selected affiliation in the control; with no selection nothing is deleted.
        /// After deleting the affiliation record, ReloadData keeps the current page or steps back
        /// one page if it would now be empty.
        /// </summary>
        private void processDelete(object sender, RoutedEventArgs e)
        {
            SOI_Affiliation affiliation = mySOI.GetSelectedDataContext();
            if (affiliation != null)
            {
                var _viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                VMBase vmBase = _viewModelBuilder.CreateInstance(affiliation.Affiliation.id, "affiliation__v");
                vmBase.Delete(false);
                ReloadData(null);
            }
        }

        /// <summary>
        /// The flyout opens on the side opposite the label: text on the right gives Left, top gives
        /// Bottom, bottom gives Top, and the default is Right. The checks run in that order, so
        /// ShowTextRight wins when several are set.
        /// </summary>
        internal void RunSOI_Edit(SOI_Affiliation affiliation, FrameworkElement element, bool isOutOfTerritory = false)
        {
            if (affiliation == null) { return; }

            var flyoutPlacementMode = FlyoutPlacementMode.Right;
            if (affiliation.ShowTextRight) { flyoutPlacementMode = FlyoutPlacementMode.Left; }
            else if (affiliation.ShowTextTop) { flyoutPlacementMode = FlyoutPlacementMode.Bottom; }
            else if (affiliation.ShowTextBottom) { flyoutPlacementMode = FlyoutPlacementMode.Top; }


            var myFlyout = new Flyout() 
            { 
                AreOpenCloseAnimationsEnabled = false,
                FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["NoScrollDropShadowFlyoutStyle"] as Microsoft.UI.Xaml.Style,
                Placement = flyoutPlacementMode,
                ShouldConstrainToRootBounds = false 
            };
            // The editor is read-only when either the main account is out of territory or the
            // caller asked for a read-only view.
            myFlyout.Content = new SOI_Edit(myFlyout, _viewModel.MainAccount, affiliation, _viewModel, this, _viewModel.MainAccount.IsOutofTerritory || isOutOfTerritory);
            myFlyout.Closed += FlyoutForEditSOI_Closed;

            // A DSButton gets the flyout attached to it; any other element shows it at once.
            if (element as DSButton is { } dsButton)
            {
                dsButton.Flyout = myFlyout;
            }
            else
            {
                myFlyout.ShowAt(element);
            }
        }

        private void pageRoot_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            territoryToggle.InsideTerritoryCheckChanged += TerritoryToggle_InsideTerritoryCheckChanged;
            territoryToggle.OutsideTerritoryCheckChanged += TerritoryToggle_OutsideTerritoryCheckChanged;
            // Removing before adding keeps the handler that the constructor attached from being
            // registered twice.
            App.Window.Activated -= Current_Activated;
            App.Window.Activated += Current_Activated;
            
            // A completed territory mini sync reloads the data for the main account.
            SeltaVo.Utils.AppMessage.TerritoryAddMiniSyncCompletedMessage.Register(this, (_) => ReloadData(null));
        }

        private void TerritoryToggle_OutsideTerritoryCheckChanged(object sender, EventArgs e)
        {
            // Reset to first page
            _viewModel.LoadDisplayData(0);
            mySOI.RefreshPage();
        }

        private void TerritoryToggle_InsideTerritoryCheckChanged(object sender, EventArgs e)
        {
            // Reset to first page
            _viewModel.LoadDisplayData(0);
            mySOI.RefreshPage();
        }

        /// <summary>
        /// Pairs with pageRoot_Loaded, which attaches these handlers again if the page is loaded
        /// again.
        /// </summary>
        private void pageRoot_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            territoryToggle.InsideTerritoryCheckChanged -= TerritoryToggle_InsideTerritoryCheckChanged;
            territoryToggle.OutsideTerritoryCheckChanged -= TerritoryToggle_OutsideTerritoryCheckChanged;
            App.Window.Activated -= Current_Activated;
        }

        /// <summary>
        /// Clears the typed name so the next open starts empty, then closes the popup through the
        /// view model.
        /// </summary>
        private void newBookmarkPopup_CancelButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel != null && sender is NewBookmarkPopup)
            {
                (sender as NewBookmarkPopup).BookmarkName = string.Empty;
                _viewModel.DisplayBookmarkPopup = false;
            }
        }

        /// <summary>
        /// A bookmark is created only for a non-empty name; the popup closes whether or not one was
        /// saved.
        /// </summary>
        private void newBookmarkPopup_SaveButtonClicked(object sender, EventArgs e)
        {
            if (_viewModel != null && sender is NewBookmarkPopup)
            {
                NewBookmarkPopup bm = sender as NewBookmarkPopup;
                if ((bm != null) && (!String.IsNullOrEmpty(bm.BookmarkName)))
                {
                    _viewModel.CreateNewBookmark(bm.BookmarkName);
                    bm.BookmarkName = String.Empty;
                }
                _viewModel.DisplayBookmarkPopup = false;
            }
        }

        /// <summary>
        /// A resize returns display to the first page. The control is repainted even when no view
        /// model is set.
        /// </summary>
        private void pageRoot_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                // Reset to first page
                _viewModel.LoadDisplayData(0);
            }
            mySOI.RefreshPage(); // Controlling the affiliations
        }

        private void Current_Activated(Object sender, Microsoft.UI.Xaml.WindowActivatedEventArgs windowActivatedEventArgs)
        {
            // Only code activation repaints the control; activation by pointer and deactivation
            // are ignored.
            if (windowActivatedEventArgs.WindowActivationState == Microsoft.UI.Xaml.WindowActivationState.CodeActivated)
            {
                mySOI.RefreshPage(); // Controlling the affiliations
            }
        }
        
        /// <summary>
        /// Example: original "A", history ["A"], now on "B" gives true. After popping back to "A"
        /// the history is empty and the ids match, so the button is hidden.
        /// </summary>
        private void UpdateInternalBackButtonVisibility(String? acctId)
        {
            // Show back button if we have history AND we're not on the original HQ account
            _viewModel.ShowBackButton = _internalNavigationHistory.Count > 0 
                                        && _originalAcctID != null 
                                        && acctId != null
                                        && _originalAcctID != acctId;
        }
    }
}
