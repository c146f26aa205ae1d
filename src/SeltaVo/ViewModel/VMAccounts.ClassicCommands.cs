/*
 * Handles the classic account list's commands in the accounts view model: adding selected accounts
 * to an account list, clearing multi-selection, opening the More menu, starting calls or media
 * sessions, opening related accounts, switching between the classic and table tabs, and navigating
 * from a clicked item. Many handlers take an AccountDetail or ChildAccountDetail, usually from a
 * button's Tag, and pass it through GetAccountDetailFromObject, which checks that the records
 * still exist locally before anything proceeds. The call handlers share _selectedItem, _moreBtn,
 * _callChannelFlyout and _callChannelVM. When a call channel must be picked first, they attach a
 * picker flyout and return, and OnCallChannelOptionSelected later reads that shared state to
 * finish navigating to a new call. Most commands are created on first read and cached in backing
 * fields.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using RecordAccessRead.SeltaVo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ServiceProvider;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.Cache;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.Common;
using SeltaVo.Service.Entities;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.ChatterGroups;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.RelatedAccounts;
using SeltaVo.Sync;
using SeltaVo.Utils;
using Windows.UI.Popups;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.Common.Applications.Services;
using SeltaVo.Common;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.ViewModel
{
    public partial class VMAccounts : ViewModelBase
    {
        /// <summary>
        /// Creates one account_list_item__v per selected account that is not yet in the chosen
        /// list, saves them, and then clears the selection. For example, if accounts A, B and C are
        /// selected and the list already holds B, items are created for A and C only, and RowCount
        /// is then recounted from the database.
        /// </summary>
        private void OnAddToListCtrlAddCommand()
        {
            // Nothing happens without at least one selected row and a target list chosen in the
            // add-to-list control.
            if (ItemListViewSelectedItems != null && ItemListViewSelectedItems.Count > 0 && SelectedAcctListInAddToListCtrl != null)
            {
                var accountIds = ItemListViewSelectedItems.Select(x => x.Account.id).ToList();
                if (accountIds != null && accountIds.Count > 0)
                {
                    //remove accounts already existing in account list
                    foreach (var account in GetAcctIdsInAcctList(SelectedAcctListInAddToListCtrl.ViewId))
                    {
                        // RemoveAll removes every copy of an id that is already in the list, not
                        // just the first, so a doubly selected account is also dropped.
                        if(accountIds.Contains(account))
                        {
                            accountIds.RemoveAll(x => x == account);
                        }
                    }

                    List<SObject> resList= new List<SObject>();
                    // Distinct stops the same account from getting two list items when it appears
                    // twice in the selection.
                    foreach(var id in accountIds.Distinct())
                    {
                        // The builder's result is cast with "as", so the code relies on it
                        // returning an MAccountListItem for this object name.
                        MAccountListItem newItem = SObjectBuilder.CreateNewInstance("account_list_item__v") as MAccountListItem;
                        newItem.account__v = id;
                        newItem.account_list__v = SelectedAcctListInAddToListCtrl.ViewId;
                        resList.Add(newItem);
                    }
                    // Merging is switched off for the duration of the save and the auto-send. The
                    // next call turns it back on only if the current navigation's merge check
                    // allows it.
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                    IDataService dataService = DataServiceFactory.GetInstance();
                    dataService.ObjectName = "account_list_item__v";
                    dataService.SelectFields = new HashSet<string>() { "account__v", "account_list__v" };
                    // Only account__v and account_list__v are listed as fields to save for the new
                    // items.
                    dataService.Save(resList, null);

                    // Queues the new records for sending before merge status is restored on the
                    // next line.
                    RealTimeSyncUtils.TriggerAutoSend();
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>() .CheckCurrentNavMergeStatus());

                    // The count is queried again rather than incremented, so it reflects what the
                    // database now holds for this list, including ids matched through
                    // mobile_id__v.
                    SelectedAcctListInAddToListCtrl.RowCount = GetAcctIdsInAcctList(SelectedAcctListInAddToListCtrl.ViewId).Count;
                    DisplayAddToListCtrl = false;

                    // Resets the multi-selection so the list leaves selection mode once the
                    // accounts have been added.
                    this.OnCancelCommand();
                }                
            } 
        }

        #region CancelCommand
        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(OnCancelCommand);

        /// <summary>
        /// Clears the multi-selection. Mass-selection mode is turned on while rows are deselected
        /// and always turned off at the end, even when nothing was selected.
        /// </summary>
        private void OnCancelCommand()
        {
            ListViewMassSelectionMode = true;
            if (ItemListViewSelectedItems?.Count > 0)
            {
                // The explicit cast in foreach means every selected item must be an AccountDetail;
                // any other type would throw InvalidCastException.
                foreach (SeltaVo.ViewModel.MyAccounts.AccountDetail item in ItemListViewSelectedItems)
                {
                    item.IsSelected = false;
                }
                ItemListViewSelectedItems.Clear();
                // Lets the multi-select popup buttons re-evaluate whether they can run now that
                // the selection is empty.
                RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
            }
            ListViewMassSelectionMode = false;
        }

        #endregion

        /// <summary>
        /// Returns the ids of accounts that have an account_list_item__v pointing at the given
        /// list. On any exception the catch swallows it and returns whatever was collected, which
        /// may be an empty list.
        /// </summary>
        private List<string> GetAcctIdsInAcctList(string accountListId)
        {
            List<string> res = new List<string>();
            try
            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "account__v";
                dataService.SelectFields = new HashSet<string>() { "id" };
                // Doubles any single quotes so the id can be placed inside the quoted literals of
                // the where clause; a null id stays null.
                string safeAccountListId = accountListId?.Replace("'", "''");
                // Ids longer than 20 characters are matched against either the list's id or its
                // mobile_id__v, but only when the metadata shows that mobile_id__v exists on
                // account_list__v. Otherwise only an exact match on account_list__v is used.
                if (!string.IsNullOrEmpty(accountListId) &&
                    accountListId.Length > 20 &&
                    this._metadataProvider.DoesFieldExist("account_list__v", "mobile_id__v"))
                {
                    dataService.WhereClause = "id in (select account__v from account_list_item__v where account_list__v in (select id from account_list__v where id ='" + safeAccountListId + "' or mobile_id__v ='" + safeAccountListId + "'))";
                }
                else
                {
                    dataService.WhereClause = "id in (select account__v from account_list_item__v where account_list__v ='" + safeAccountListId + "')";
                }

                // The query has to run before GetSObjects can return the matching accounts.
                dataService.Execute(true);
                var accts = dataService.GetSObjects();
                foreach (var acct in accts)
                {
                    res.Add(acct.id);
                }
            }
            catch
            {

            }

            return res;
        }

        /// <summary>
        /// Hides the add-to-list control without saving anything. A new command object is built
        /// each time this property is read.
        /// </summary>
        public RelayCommand AddToListCtrlCancelCommand => new(() =>
            {
                this.DisplayAddToListCtrl = false;
            }
        );

        /// <summary>
        /// Clears the flag for the create-new-list button.
        /// </summary>
        public RelayCommand SelectAcctsPopupCancelCommand => new(() =>
            {
                _createNewListCreateBtnClicked = false;
            }
        );


        #region RegisterCallButtonClassicOnMoreBtnCommand

        /// <summary>
        /// CanExecute check for RegisterCallButtonClassicOnMoreBtnCommand. A call is allowed only
        /// for an account with calling enabled and not marked do-not-call. If the account has an
        /// object type, a default call object type must also exist for it.
        /// </summary>
        private bool IsCallEnabled(Microsoft.UI.Xaml.Controls.Button button)
        {
            if (button == null || button.Tag == null)
            {
                return false;
            }

            MyAccounts.AccountDetail account = null;

            // The Tag may hold the account directly or a child-account row. For a child-account
            // row, the referenced account in child_account__vr is checked instead.
            if (button.Tag is MyAccounts.AccountDetail acctDetail)
            {
                account = acctDetail;
            }
            else if (button.Tag is ChildAccountDetail childAccountDetail)
            {
                account = childAccountDetail.child_account__vr;
            }

            if (account != null && account.EnableCall && !account.DoNotCall)
            {
                // An account with no object type skips the default-call-type check and is allowed.
                if (account.Account?.object_type__v != null)
                {
                    if (_metadataProvider.GetDefaultCallObjectTypeId(account.Account?.object_type__v) == null)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts an offline account-mode call report (the "Launch Media" action) after confirming
        /// the row's records still exist. Tags of any other type, or a null tag, are ignored.
        /// </summary>
        private void OnCLMButtonClassicClicked(object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (!(obj is MyAccounts.AccountDetail) && !(obj is ChildAccountDetail))
            {
                return;
            }

            // A null result means a record was deleted and a refresh message was already shown, so
            // the session does not start.
            var account = GetAccountDetailFromObject(obj, "Launch Media");

            if (account == null)
            {
                return;
            }

            if (obj is MyAccounts.AccountDetail accountDetail)
            {
                var contextVariables = new Dictionary<string, object>();
                contextVariables.Add("account__v", accountDetail.Account.id);
                // The call object type is derived from the account's record type, not from the
                // AccountType used by the register-call handlers.
                var recordTypeId = AccountUtils.getRecordTypeId(accountDetail.Account.id);
                var objectTypeId = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDefaultCallObjectTypeId(recordTypeId);
                ServiceLocator.Current.GetInstance<ICallReportService>().StartAccountModeOffline(accountDetail.Account.id, recordTypeId, objectTypeId, contextVariables);
                return;
            }
            else if (obj is ChildAccountDetail childAccountDetail)
            {
                var contextVariables = new Dictionary<string, object>();
                // For a child-account row, the account id comes from the child_account__v record.
                // Its parent account becomes the default location passed to the call report.
                var childAccountId = childAccountDetail.child_account__v.child_account__v;
                contextVariables.Add("account__v", childAccountId);
                contextVariables.Add("Default_Location_Account", childAccountDetail.child_account__v.parent_account__v);
                var recordTypeId = AccountUtils.getRecordTypeId(childAccountId);
                var objectTypeId = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDefaultCallObjectTypeId(recordTypeId);
                ServiceLocator.Current.GetInstance<ICallReportService>().StartAccountModeOffline(childAccountId, recordTypeId, objectTypeId, contextVariables);
                return;
            }
        }

        /// <summary>
        /// Gets the AccountDetail instance from the AccountDetail or the ChildAccountDetail instance
        /// For ChildAccountDetail instance, also verifies the corresponding child_account__v record still exist
        /// </summary>
        private AccountDetail GetAccountDetailFromObject(object obj, string actionName)
        {
            // Returns the AccountDetail only if its records are still in the local database.
            // Otherwise it shows a refresh-needed message naming actionName and returns null, so
            // callers must stop when they get null.
            AccountDetail account = null;
            bool shouldRefreshPage = false;

            // Any other object type, including null, falls through both branches and is returned
            // as null without a message.
            if (obj is AccountDetail)
            {
                account = obj as AccountDetail;
                //Check if still on this page:
                //possible situation - user double clicks on reference link (new tab opens),
                //then clicks on some item again before the page in the new tab fully loads
                //the item is deleted when the new page is loaded
                if (DataServiceUtils.GetObjectFromId("account__v", account.Account?.id, new List<string> { "id" }) == null)
                {
                    shouldRefreshPage = true;
                }
            }
            else if (obj is ChildAccountDetail)
            {
                account = (obj as ChildAccountDetail).child_account__vr;

                //Check if still on this page:
                //possible situation - user hits 'Add'/'Edit'/'Delete' on the Child Account Management page
                //while the user still has this account lit page, also within the child account mode
                //the page contains the deleted item, until the package user is not switched to standard detail page
                //in this case the item (the whole package, including the referenced account too) still might get selected
                if (DataServiceUtils.GetObjectFromId("child_account__v", (obj as ChildAccountDetail).child_account__v?.id, new List<string> { "id" }) == null)
                {
                    // A missing child_account__v record is checked first. The referenced account
                    // is queried only when that record still exists.
                    shouldRefreshPage = true;
                }
                else // Device side hard delete could result Child_Account__v record still exists in device database, but the account actually has been deleted
                    if (DataServiceUtils.GetObjectFromId("account__v", account?.Account?.id, new List<string> { "id" }) == null)
                {
                    shouldRefreshPage = true;
                }
            }

            if (shouldRefreshPage)
            {
                //The item has been deleted: refresh the page
                MessageUtils.DisplayPageRefreshNeeded(actionName);
                account = null;
            }

            return account;
        }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public RelayCommand<Button> MoreButtonClassicCommand =>
            _moreButtonClassicCommand ??= new RelayCommand<Button>(OnMoreButtonClassicClicked);

        /// <summary>
        /// Prepares the More menu for the clicked row. It records the button and its Tag in
        /// _moreBtn and _selectedItem for later call-channel handling, rebuilds VMActionFlyout for
        /// the tag, and places an ActionItemListCtrl bound to it inside the button's flyout.
        /// </summary>
        private void OnMoreButtonClassicClicked(Button btn)
        {
            var isAccountPageOpen = false;

            _moreBtn = btn;

            // When the button has no Tag, VMActionFlyout is not rebuilt, isAccountPageOpen stays
            // false and the menu is placed below the button.
            if (btn.Tag != null)
            {
                _selectedItem = btn.Tag;
                // Stops before touching the flyout if the row's records no longer exist; the
                // refresh message has already been shown.
                if (GetAccountDetailFromObject(_selectedItem, "More... menu") == null)
                {
                    return;
                }

                // should use new dropdown menu if
                // (1) not on Related Account page
                // (2) and not clicking 'More...' in detail column when in table mode
                if(btn.Name == "relatedAcctPageHeaderMoreBtn")
                {
                    isAccountPageOpen = false;
                }
                else
                {
                    isAccountPageOpen = true;
                }

                InitVMActionFlyout(btn.Tag, isAccountPageOpen);
            }

            //If the button has a flyout associated with it, we do not need to add the on_demand_menu__v smart actions as a flyout
            //since it is already been wired up previously.
            Flyout flyout = btn.Flyout as Flyout;
            // When the button has no Flyout, a new one is built with animations off and the
            // drop-shadow style.
            if (flyout == null)
            {
                flyout = new Flyout();
                flyout.AreOpenCloseAnimationsEnabled = false;

                flyout.FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style;
            }

            // Should open the ActionFlyout to the right of the button if it's account page, otherwise below the button.
            // So set up correct placement
            flyout.Placement = isAccountPageOpen ?
                FlyoutPlacementMode.Right
                : FlyoutPlacementMode.Bottom;

            // A new action list control is created on every click and bound to the VMActionFlyout
            // prepared above.
            ActionItemListCtrl actionsFlyout = new ActionItemListCtrl();
            actionsFlyout.PlacementTargetButton = btn;
            actionsFlyout.DataContext = VMActionFlyout;
            flyout.Content = actionsFlyout;           
        }

        /// <summary>
        /// Uses IsCallEnabled as CanExecute, so the button is disabled for accounts that cannot
        /// have a call recorded.
        /// </summary>
        public RelayCommand<Button> RegisterCallButtonClassicOnMoreBtnCommand => _registerCallButtonClassicOnMoreBtnCommand ??= new RelayCommand<Button>(OnRegisterCallButtonClassicOnMoreBtnClicked, IsCallEnabled);

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public RelayCommand<object> CLMButtonClassicCommand =>
            _CLMButtonClassicCommand ??= new RelayCommand<object>(OnCLMButtonClassicClicked);

        /// <summary>
        /// Starts recording a call from the More menu. The account is checked for deletion and
        /// do-not-call. Then either a call-channel picker flyout is attached to the button, or the
        /// handler goes straight to a new call2__v record prefilled with the account.
        /// </summary>
        private void OnRegisterCallButtonClassicOnMoreBtnClicked(Button button)
        {
            var detailAccountDetail = GetAccountDetailFromObject(button.Tag, "Record a Call");

            if (detailAccountDetail == null)
            {
                return;
            }

            // Stored so OnCallChannelOptionSelected can find the account after the user picks a
            // channel.
            _selectedItem = detailAccountDetail;

            // Without a navigation service nothing further happens, not even the do-not-call
            // message.
            if (_navigationService != null)
            {
                // A non-null dialog means the account must not be called. It is shown instead of
                // starting the call.
                MessageDialog messageDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(detailAccountDetail.Account.id);
                if (messageDialog == null)
                {
                    // A required channel picker without a formula means the user must choose a
                    // channel before the call is created. Here the flyout is only attached to the
                    // button and navigation waits for the CallChannelOptionSelected event.
                    if (CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled)
                    {
                        _callChannelFlyout = new Flyout
                        {
                            FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
                        };
                        _callChannelFlyout.Placement = FlyoutPlacementMode.RightEdgeAlignedTop;
                        // Placed against the right edge and allowed past the window bounds, unlike
                        // the Left-placed flyout in OnRegisterCallButtonClassicClicked.
                        _callChannelFlyout.ShouldConstrainToRootBounds = false;
                        _callChannelFlyout.AreOpenCloseAnimationsEnabled = false;

                        var callChannelView = new CallChannelOptionsCtrl();
                        // Runs on the previous _callChannelVM before the field is replaced with a
                        // new instance that subscribes OnCallChannelOptionSelected.
                        CleanupCallChannelVM();
                        _callChannelVM = new CallChannelActionItem();
                        _callChannelVM.CallChannelOptionSelected += OnCallChannelOptionSelected;

                        callChannelView.DataContext = CallChannelVM;
                        _callChannelFlyout.Content = callChannelView;

                        button.Flyout = _callChannelFlyout;
                        return;
                    }

                    this._navigationService.AddParameter("Selected Account", detailAccountDetail);

                    Dictionary<string, object> contextVariables = new Dictionary<string, object>();
                    contextVariables.Add("account__v", detailAccountDetail.Account.id);
                    if (detailAccountDetail.ChildAccount != null)
                    {
                        // For a child-account row, the parent account is passed as the call's
                        // default location.
                        contextVariables.Add("Default_Location_Account", detailAccountDetail.ChildAccount.parent_account__v);
                    }
                    // Resolves the account type's object type id in the current division, then the
                    // default call object type for it. This lookup differs from the
                    // GetObjectTypeByApiName path used by the other call handlers.
                    string objectTypeId = _metadataProvider.GetObjectTypeIdByApi(detailAccountDetail.Account.AccountType, "account__v", ObjectTypeFilter.CurrentDivision);
                    string defaultcallObjectTypeId = _metadataProvider.GetDefaultCallObjectTypeId(objectTypeId);
                    VMBase vmCall = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", defaultcallObjectTypeId, eObjectState.AddNew, contextVariables);

                    this._navigationService.Navigate("call2__v", vmCall);
                }
                else
                {
                    AccountUtils.ShowDoNotCallMessageDialog(messageDialog);
                }
            }             
        }
        /// <summary>
        /// Finishes a call that waited for a channel choice. It needs _selectedItem to still be an
        /// AccountDetail, closes both the channel flyout and the More menu flyout, then navigates
        /// to a new call2__v with the chosen channel in the context.
        /// </summary>
        private void OnCallChannelOptionSelected(object sender, object e)
        {
            if (!(_selectedItem is AccountDetail detailAccountDetail))
            {
                return;
            }

            _callChannelFlyout?.Hide();
            _moreBtn?.Flyout?.Hide();
            this._navigationService.AddParameter("Selected Account", detailAccountDetail);

            Dictionary<string, object> contextVariables = new Dictionary<string, object>();
            contextVariables.Add("account__v", detailAccountDetail.Account.id);
            if (_callChannelVM.SelectedOption != null)
            {
                // The chosen value is passed as call_channel__v. The selection is then cleared so
                // the next opening of the picker starts empty.
                contextVariables.Add("call_channel__v", _callChannelVM.SelectedOption.Value);
                _callChannelVM.SelectedOption = null;
            }

            if (detailAccountDetail.ChildAccount != null)
            {
                contextVariables.Add("Default_Location_Account", detailAccountDetail.ChildAccount.parent_account__v);
            }

            ObjectType objectTypeAccount = _metadataProvider.GetObjectTypeByApiName(detailAccountDetail.Account.AccountType, "account__v", ObjectTypeFilter.CurrentDivision);
            // An unknown account type passes an empty string rather than null to the
            // default-call-type lookup.
            string defaultcallObjectTypeId = _metadataProvider.GetDefaultCallObjectTypeId(objectTypeAccount?.id ?? string.Empty);
            VMBase vmCall = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                null, "call2__v", defaultcallObjectTypeId, eObjectState.AddNew, contextVariables);

            this._navigationService.Navigate("call2__v", vmCall);
        }

        #endregion

        #region RegisterCallButtonClassicCommand
        /// <summary>
        /// Created on first read and reused afterwards; it has no CanExecute check.
        /// </summary>
        public RelayCommand<Button> RegisterCallButtonClassicCommand =>
            _registerCallButtonClassicCommand ??= new RelayCommand<Button>(OnRegisterCallButtonClassicClicked);

        //To have access to the CallChannelOptionsCtrl within the flyout
        public CallChannelActionItem CallChannelVM => _callChannelVM;

        /// <summary>
        /// Same flow as the More menu call handler, but for the row's own call button. It ignores a
        /// missing button or Tag, and places the channel picker to the left of the button.
        /// </summary>
        private void OnRegisterCallButtonClassicClicked(Button btn)
        {
            if (btn == null || btn.Tag == null)
            {
                return;
            }

            var detailAccountDetail = GetAccountDetailFromObject(btn.Tag, "Record a Call");

            if (detailAccountDetail == null)
            {
                return;
            }

            _selectedItem = detailAccountDetail;

            if (_navigationService != null)
            {
                MessageDialog messageDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(detailAccountDetail.Account.id);
                if (messageDialog == null)
                {
                    if (CallChannelUtils.IsRequiredCallChannelPickerEnabled && !CallChannelUtils.IsCallChannelFormulaEnabled)
                    {
                        _callChannelFlyout = new Flyout
                        {
                            FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
                        };
                        _callChannelFlyout.Placement = FlyoutPlacementMode.Left;
                        _callChannelFlyout.AreOpenCloseAnimationsEnabled = false;

                        var callChannelView = new CallChannelOptionsCtrl();
                        CleanupCallChannelVM();
                        _callChannelVM = new CallChannelActionItem();
                        _callChannelVM.CallChannelOptionSelected += OnCallChannelOptionSelected;

                        callChannelView.DataContext = CallChannelVM;
                        _callChannelFlyout.Content = callChannelView;

                        btn.Flyout = _callChannelFlyout;
                        return;
                    }

                    this._navigationService.AddParameter("Selected Account", detailAccountDetail);

                    Dictionary<string, object> contextVariables = new Dictionary<string, object>();
                    contextVariables.Add("account__v", detailAccountDetail.Account.id);
                    if (detailAccountDetail.ChildAccount != null)
                    {
                        contextVariables.Add("Default_Location_Account", detailAccountDetail.ChildAccount.parent_account__v);
                    }

                    ObjectType objectTypeAccount = _metadataProvider.GetObjectTypeByApiName(detailAccountDetail.Account.AccountType, "account__v", ObjectTypeFilter.CurrentDivision);
                    string defaultcallObjectTypeId = _metadataProvider.GetDefaultCallObjectTypeId(objectTypeAccount?.id ?? string.Empty);
                    VMBase vmCall = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                        null, "call2__v", defaultcallObjectTypeId, eObjectState.AddNew, contextVariables);

                    this._navigationService.Navigate("call2__v", vmCall);
                }
                else
                {
                    AccountUtils.ShowDoNotCallMessageDialog(messageDialog);
                }
            }
        }
        #endregion

        #region ViewRelatedAccountsCommand

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public RelayCommand<object> ViewRelatedAccountsCommand => _viewRelatedAccountsCommand ??=
            new RelayCommand<object>(OnViewRelatedAccounts);

        /// <summary>
        /// Navigates to the related accounts page of the given account.
        /// </summary>
        /// <param name="obj">Can be AccountDetail or ChildAccountDetail</param>
        private void OnViewRelatedAccounts(object obj)
        {
            // For a child-account row, the related accounts shown are those of the referenced
            // account. A null or unrecognised argument does nothing.
            MyAccounts.AccountDetail account = null;

            //getting selected item via obj which could mean this is called in table mode
            if (obj != null)
            {
                if (obj is MyAccounts.AccountDetail)
                {
                    account = obj as MyAccounts.AccountDetail;
                }
                else if (obj is ChildAccountDetail)
                {
                    account = (obj as ChildAccountDetail).child_account__vr;
                }
            }

            if (account != null)
            {
                // Passes this view model to VMRelatedAccounts.
                var viewModel = new VMRelatedAccounts(account, this);
                _navigationService.Navigate("RelatedAccounts", viewModel);
            }
        }
        #endregion
        #region ApplyAcctTypeFilterCommand
        /// <summary>
        /// Applying the account type filter just reloads the list through Refresh.
        /// </summary>
        public RelayCommand ApplyAcctTypeFilterCommand => _applyAcctTypeFilterCommand ??= new RelayCommand(OnApplyAcctTypeFiltered);

        private void OnApplyAcctTypeFiltered()
        {
            Refresh();
        }

        #endregion

        #region Select classic tab and Table tab commands
        /// <summary>
        /// The two tab flags are always set as opposites. IsClassicTabLastSelected records the last
        /// choice, and the static ClearCache resets it.
        /// </summary>
        public RelayCommand SelectClassicTabCommand => _selectClassicTabCommand ??= new RelayCommand(OnClassicTabSelected);
        private void OnClassicTabSelected()
        {
            IsClassicTabChecked = true;
            IsTableTabChecked = false;
            IsClassicTabLastSelected = true;
        }

        /// <summary>
        /// Create command to pass to RelayCommand
        /// </summary>
        public RelayCommand SelectTableTabCommand => _selectTableTabCommand ??= new RelayCommand(OnTableTabSelected);
        // Method is called when the Table tab is selected
        private void OnTableTabSelected()
        {
            IsTableTabChecked = true;
            IsClassicTabChecked = false;
            IsClassicTabLastSelected = false;
        }
        // Clears tab ids. Used when logging out
        public static void ClearCache()
        {
            // Resets the remembered tab to classic on logout, so the next session starts on the
            // classic tab.
            IsClassicTabLastSelected = true;
        }
        #endregion

        #region OnAccountItemClickCommand

        /// <summary>
        /// Created on first read and reused afterwards; it forwards only clicks that carry an item.
        /// </summary>
        public RelayCommand<ItemClickEventArgs> OnAccountItemClickCommand =>
            _onAccountItemClickCommand ??= new RelayCommand<ItemClickEventArgs>(OnAccountItemClick);

        private void OnAccountItemClick(ItemClickEventArgs args)
        {
            if (args != null && args.ClickedItem != null)
            {
                OnAccountItemClicked(args.ClickedItem);
            }
        }

        /// <summary>
        /// While any account is selected, a click toggles the row's selection instead of opening
        /// it. Otherwise it navigates to a child account or account detail page depending on the
        /// row type and mode.
        /// </summary>
        public void OnAccountItemClicked(object obj)
        {
            if (obj is MyAccounts.AccountDetail account)
            {
                if (HasAccountSelected)
                {
                    account.IsSelected = !account.IsSelected;
                }
                else if (_navigationService != null)
                {
                    VMBase viewmodel;
                    // In child-account mode, rows that carry a child account open the
                    // child_account__v record. Other rows open the account with its object type.
                    if (IsChildAccount && account.ChildAccount != null)
                    {
                        
                        viewmodel = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(account.ChildAccount.id, "child_account__v");
                        _navigationService.Navigate("child_account__v", viewmodel);
                    }
                    else
                    {
                        
                        viewmodel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(account.Account.id, "account__v", account.Account.object_type__v);
                        // Saving the opened account clears the cached account view counts through
                        // AccountsDataChanged.
                        viewmodel.OnSaveSucceeded = AccountsDataChanged;
                        _navigationService.Navigate("account__v", viewmodel);
                    }
                }
            }
            else if (obj is ChildAccountDetail childAccount)
            {
                if (childAccount.child_account__v != null && _navigationService != null)
                {
                    // Clicks on ChildAccountDetail rows do nothing unless IsChildAccount is set.
                    if (IsChildAccount)
                    {
                        /**

                        If child account mode is off, and it's related account page(IsForRelatedAccountsPage  == true), in this condition
                        ChildAccountDetail should be nested inside AccountDetail. In these condition the child account will be either -
                        (a) record_type child__v reference to account
                        (b) record_type parent type email address account which is treated as parent account
                         * **/

                        if (!TortenexSettings.EnableChildAccount && IsForRelatedAccountsPage)
                        {
                            //No navigation for accounts that you don't have access rights.
                            if (!childAccount.IsInTerritory)
                            {
                                // Rows outside the user's territory are not opened.
                                return;
                            }

                            VMBase viewmodelAccount;
                            //the condition where the record_type child__v reference to account (a)
                            if (childAccount.child_account__vr != null)
                            {
                                viewmodelAccount = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                                    childAccount.child_account__vr.Account.id, "account__v", childAccount.child_account__vr.Account.object_type__v);
                                _navigationService.Navigate("account__v", viewmodelAccount);
                            }
                            // in this condition the child account will be parent is email address account (b)
                            // the childAccount.child_account__v.child_account__v is hold of parent account id in this case.
                            else if (childAccount.child_account__v != null)
                            {
                                // In this case child_account__v.child_account__v holds the id of
                                // the account to open, and no object type is passed.
                                viewmodelAccount = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(childAccount.child_account__v.child_account__v, "account__v", null);
                                _navigationService.Navigate("account__v", viewmodelAccount);
                            }
                        }
                        else
                        {
                            var viewmodel = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(childAccount.child_account__v.id, "child_account__v");
                            _navigationService.Navigate("child_account__v", viewmodel);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drops all cached account view counts after an account opened from this list is saved.
        /// </summary>
        private void AccountsDataChanged(SObject sobject)
        {
            ServiceLocator.Current.GetInstance<IAccountViewCountCache>().Clear();
        }
        #endregion

        #region EditListsCommand
        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public RelayCommand EditListsCommand => _editListsCommand ?? (_editListsCommand = new RelayCommand(OnEditListsClicked));        
        #endregion

    }
}
