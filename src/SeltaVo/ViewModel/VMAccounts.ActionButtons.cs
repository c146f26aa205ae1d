/*
 * Drives the action buttons shown for a selection of accounts: removing them from a list,
 * scheduling calls, sending approved email, email opt-in, adding an account and exporting. It also
 * keeps the selection bookkeeping that decides when those buttons are enabled. Each button is a
 * lazily created RelayCommand whose handler reads ItemListViewSelectedItems or SelectedAccount.
 * Several can-execute predicates also return false while _createNewListCreateBtnClicked is set.
 * SelectAccount, DeSelectAccount and the select-all methods change the selection, then
 * RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged refreshes can-execute states and the
 * three-state select-all value. ListViewMassSelectionMode and SelectAllCodeChange are raised
 * around programmatic selection changes and lowered afterwards.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.UI.ViewManagement;
using ReactiveUI;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.ViewModel.MyAccounts;
using WinRT.Interop;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Infrastructure;
using Tortenex.CrmDesktop.Views.Controls;

namespace SeltaVo.ViewModel
{
    public partial class VMAccounts : ViewModelBase
    {
        /// <summary>
        /// Handles the RemoveFromListButtonCommand. Asks for confirmation and removes the selected accounts
        /// from the current account list.
        /// </summary>
        /// <param name="btn">the Remove From List button the confirmation is shown for</param>
        private async void OnRemoveFromListButtonClicked(Button btn)
        {
            // Does nothing at all when there is no selection collection, no navigation service or
            // no button to anchor the dialogs to.
            if (ItemListViewSelectedItems != null)
            {
                if (_navigationService != null && btn != null)
                {
                    // Ids are copied out before the dialog opens, so the removal delegate works on
                    // the selection as it was when the button was pressed.
                    var acctIds = new List<string>();
                    // An empty selection only shows a message and stops, so no confirmation is
                    // ever shown for zero accounts.
                    if (ItemListViewSelectedItems.Count == 0)
                    {
                        await SeltaVo.View.Controls.TortenexMessageOK.ShowMessage(
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_ACCOUNTS_SELECTED,
                        MessageCatalogConstants.MSG_CAT_TABLET, "No accounts are selected."), btn);
                        return;
                    }
                    foreach (AccountDetail account in ItemListViewSelectedItems)
                    {
                        acctIds.Add(account.Account.id);
                    }
                    // The delegate passed here carries out the removal; nothing is changed until
                    // it runs.
                    View.Controls.TortenexWarning wwc = new View.Controls.TortenexWarning(
                        MessageManager.getMessageCatalogWithDefault("CONFIRM_DELETE", "Common", "Are you sure?"),
                        MessageManager.getMessageCatalogWithDefault("REMOVE_FROM_LIST", "TABLET", "Remove from List"),
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                    async delegate
                    {
                        // The steps run in order: remove the ids from the stored list, reload the
                        // account data, re-notify and reapply the view filter, then recount
                        // RowCount from the list's current membership. Done in this order, the
                        // count reflects the removal.
                        await AccountList.removeAccounts(SelectedDataView.ViewId, acctIds);
                        InitAccountData(true);
                        this.RaisePropertyChanged("SelectedDataView");
                        _navigationService.ApplyFilter("View", SelectedDataView);
                        OnCancelCommand();
                        SelectedDataView.RowCount = GetAcctIdsInAcctList(SelectedDataView.ViewId).Count;
                        DisplayAddToListCtrl = false;
                    },
                     null);
                    await wwc.Show(btn);                    
                }
            }
        }

        public RelayCommand<Button> ScheduleCallButtonCommand
        {
            // Created once on first access; ScheduleCallEnabled is its can-execute check,
            // re-evaluated when RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged calls
            // NotifyCanExecuteChanged.
            get { return _scheduleCallButtonCommand ?? (_scheduleCallButtonCommand = new RelayCommand<Button>(OnScheduleCallButtonClicked, ScheduleCallEnabled)); }
        }

        private void OnScheduleCallButtonClicked(Button btn)
        {
            if (btn == null || ItemListViewSelectedItems == null)
            {
                return;
            }

            var lookupList = new List<AccountDetail>();
            var dontCallList = new List<string>();
            var noCallTypeList = new List<string>();
            var validatedAcctIds = new List<AccountDetail>();

            // Must use a copy instead of ItemListViewSelectedItems.  ItemListViewSelectedItems.Clear()  would clear both list.
            foreach (AccountDetail acctDtl in ItemListViewSelectedItems)
            {
                lookupList.Add(acctDtl);
            }

            // Gets a list containing the account name that have Do_not_call checked
            foreach (AccountDetail acctDtl in lookupList)
            {
                // Each account is tested against both conditions independently, so one account can
                // land in both dontCallList and noCallTypeList. Only accounts that fail neither
                // test reach validatedAcctIds.
                bool hasErrors = false;

                if (acctDtl.Account.DoNotCall())
                {
                    dontCallList.Add(acctDtl.Account.name__v);
                    hasErrors = true;
                }
                if (MetadataProvider.GetDefaultCallObjectTypeId(acctDtl.Account.object_type__v) == null)
                {
                    noCallTypeList.Add(acctDtl.Account.name__v);
                    hasErrors = true;
                }
                if (!hasErrors)
                {
                    validatedAcctIds.Add(acctDtl);
                }
            }

            // If some accounts have Do Not Call checked AND some accounts have no call type
            if (dontCallList.Count > 0 && noCallTypeList.Count > 0)
            {
                // Distinct removes names that failed both checks. Example: A is do-not-call, B has
                // no call type, C passes. The message lists "A, B", and confirming opens the
                // scheduler with [C] only.
                var allInvalidAccounts = new List<string>();
                allInvalidAccounts.AddRange(dontCallList.ToArray());
                allInvalidAccounts.AddRange(noCallTypeList.ToArray());
                var warning = new View.Controls.TortenexWarningOKCancel(
                    MessageManager.getMessageCatalogWithDefault("CALL_ACCOUNT_RESTRICTION_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Account(s) {0} can not have calls saved or submitted due to configured restrictions by the account types.")
                        .Replace("{0}", String.Join(", ", allInvalidAccounts.Distinct())),
                    delegate { showCallScheduler(btn, validatedAcctIds); },
                    null
                );
                warning.Show(btn);
            }
            else if (dontCallList.Count > 1)
            {
                // With several do-not-call accounts, the user may still confirm to schedule calls
                // for the accounts that passed.
                String restrictedDontCallAccounts = String.Join(", ", dontCallList.ToArray());
                var warning = new View.Controls.TortenexWarningOKCancel(
                    MessageManager.getMessageCatalogWithDefault("CALL_ACCOUNT_RESTRICTION_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Account(s) {0} can not have calls saved or submitted due to configured restrictions by the account types.").Replace("{0}", restrictedDontCallAccounts),
                    delegate { showCallScheduler(btn, validatedAcctIds); },
                    null
                );
                warning.Show(btn);
            }
            else if (dontCallList.Count == 1 && ItemListViewSelectedItems.Count > 1)
            {
                // One do-not-call account among several selected: an OK/Cancel warning is shown,
                // so the remaining accounts can still be scheduled.
                var warning = new View.Controls.TortenexWarningOKCancel(
                    MessageManager.getMessageCatalogWithDefault("CALL_ACCOUNT_RESTRICTION_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Account(s) {0} can not have calls saved or submitted due to configured restrictions by the account types.").Replace("{0}", dontCallList.First().ToString()),
                    delegate { showCallScheduler(btn, validatedAcctIds); },
                    null
                );
                warning.Show(btn);
            }
            else if (dontCallList.Count == 1)
            {
                // A single selected account that is do-not-call leaves nothing to schedule, so
                // only an OK message is shown and the scheduler is never opened.
                var warningOKOnly = new View.Controls.TortenexMessageOK(
                   MessageManager.getMessageCatalogWithDefault("CALL_ACCOUNT_RESTRICTION_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Account(s) {0} can not have calls saved or submitted due to configured restrictions by the account types.").Replace("{0}", dontCallList.First().ToString())
               );
                warningOKOnly.Show(btn);
            }
            else if (noCallTypeList.Count > 0)
            {
                // Only call-type failures remain here. If every selected account failed,
                // validatedAcctIds is empty and confirming opens nothing, because
                // showCallScheduler ignores an empty list.
                String restrictedNoCallTypes = String.Join(", ", noCallTypeList.ToArray());
                var warning = new View.Controls.TortenexWarningOKCancel(
                    MessageManager.getMessageCatalogWithDefault("CALL_ACCOUNT_RESTRICTION_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "The Account(s) {0} can not have calls saved or submitted due to configured restrictions by the account types.").Replace("{0}", restrictedNoCallTypes),
                    delegate { showCallScheduler(btn, validatedAcctIds); },
                    null
                );
                warning.Show(btn);
            }
            else
            {
                // Reached only when no account failed either check, so the scheduler opens with
                // every selected account and no prompt.
                showCallScheduler(btn, validatedAcctIds);
            }
        }

        private bool ScheduleCallEnabled(Button arg)
        {
            // Returns false while a new list is being created, before any selection is inspected.
            if (_createNewListCreateBtnClicked)
            {
                return false;
            }
            bool retVal = false;
            int noCallTypeAccountsCnt = 0;
            int callTypeAccts = 0;

            if (ItemListViewSelectedItems == null || ItemListViewSelectedItems.Count == 0)
            {
                return retVal;
            }

            // Counts accounts with and without a default call object type. Do-not-call is not
            // checked here; the click handler filters those out.
            foreach (AccountDetail item in ItemListViewSelectedItems)
            {
                MAccount mAcct = item.Account;
                if (MetadataProvider.GetDefaultCallObjectTypeId(mAcct.object_type__v) == null)
                {
                    noCallTypeAccountsCnt++;
                }
                else
                {
                    callTypeAccts++;
                }
            }

            // If all accounts do not have call objects then schedule call button is disabled.
            if (noCallTypeAccountsCnt > 0 && callTypeAccts == 0)
            {
                retVal = false;
            }
            else
            {
                // If all accounts can schedule calls, but the call object is not creatable (hidden), then we can't schedule a call.
                bool isCallObjectCreatable = MetadataProvider.GetDescribeObjectResult("call2__v", null)?.Creatable ?? false;
                retVal = IsMyScheduleTab() && isCallObjectCreatable;
            }

            return retVal;
        }

        private bool IsMyScheduleTab()
        {
            // With no tab metadata the method returns true, so the button is not blocked for lack
            // of metadata.
            DescribeTabSetResult tabsMetadata = MetadataProvider.GetDescribeTabs();

            if (tabsMetadata != null)
            {
                var mySchdLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLPLAN_MYCALLS, MessageCatalogConstants.MSG_CAT_CALLPLAN, "My Schedule");
                // The tab is matched by its label against the localized "My Schedule" text, using
                // an ordinal, case-sensitive comparison rather than an id. Tabs with empty labels
                // are skipped.
                return tabsMetadata.tabs.Any(x => !string.IsNullOrEmpty(x.label) && x.label.Equals(mySchdLabel));
            }

            return true;
        }

        private void showCallScheduler(Object sender, List<AccountDetail> validatedAcctIds)
        {
            // An empty list opens nothing, which covers the warning paths where every account
            // failed validation.
            if (validatedAcctIds.Count > 0)
            {
                var bottomPopup = new Popup
                {
                    XamlRoot = App.XamlRoot
                };
                // The scheduler receives its own popup. Its ScheduleButtonClicked callback moves
                // the bottom bar to the My Schedule view.
                var child = new CallScheduler(validatedAcctIds, bottomPopup);
                child.ScheduleButtonClicked = OnScheduleButtonClicked;
                bottomPopup.Child = child;
                bottomPopup.IsOpen = true;
            }
        }

        private void OnScheduleButtonClicked()
        {
            // Switches the shared bottom bar selection to the My Schedule view after calls are
            // scheduled.
            VmTortenexSunriseBottomBar.GetInstance().UpdateSelectedItem(typeof(SeltaVo.View.MySchedule.MyScheduleView));
        }

        public RelayCommand<Button> SendEmailButtonCommand
        {
            get { return _sendEmailButtonCommand ?? (_sendEmailButtonCommand = new RelayCommand<Button>(OnSendEmailButtonClicked, CanSendEmailButtonEnabled)); }
        }

        private bool CanSendEmailButtonEnabled(Button arg)
        {
            if (_createNewListCreateBtnClicked)
            {
                return false;
            }
            // Enabled only when the My Accounts entry point is allowed, sending is possible, and
            // there is either a single SelectedAccount or a non-empty selection. A null selection
            // makes the lifted comparison false.
            return ApprovedEmailUtils.IsEntryPointAllowed(ApprovedEmailEntryPoint.MyAccounts) &&
                   ApprovedEmailUtils.IsAbleToSendEmail() &&
                   (SelectedAccount != null || ItemListViewSelectedItems?.Count > 0);
        }

        private void OnSendEmailButtonClicked(Button sender)
        {
            AccountDetail account = null;
            // A single SelectedAccount takes precedence: only it is emailed and the
            // multi-selection is ignored. The method returns even when the account cannot be
            // resolved.
            if (SelectedAccount != null)
            {
                if (SelectedAccount is AccountDetail)
                {
                    account = SelectedAccount as AccountDetail;
                }
                else if (SelectedAccount is ChildAccountDetail)
                {
                    // A ChildAccountDetail is unwrapped to its child_account__vr before emailing.
                    account = (SelectedAccount as ChildAccountDetail).child_account__vr;
                }
                if (account != null && account.Account != null)
                {
                    new AccountsSendEmail(new List<MAccount> { account.Account }).ToApprovedEmailPage();
                }
                return;
            }

            if (ItemListViewSelectedItems?.Count > 0)
            {
                // Over MaxNumberEmailClients the user only sees the limit message and no email
                // page opens. The count is never trimmed.
                if (ItemListViewSelectedItems.Count > ApprovedEmailUtils.MaxNumberEmailClients)
                {
                    new TortenexMessageOK(
                        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_LIMIT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email can be sent to no more than 50 Accounts.")
                    ).Show(sender);
                    return;
                }

                List<MAccount> accounts = new List<MAccount>();
                foreach (AccountDetail selected in ItemListViewSelectedItems)
                {
                    accounts.Add(selected.Account);
                }
                new AccountsSendEmail(accounts).ToApprovedEmailPage();
            }
        }

        public RelayCommand EmailOptInButtonCommand
        {
            get { return _emailOptInButtonCommand ?? (_emailOptInButtonCommand = new RelayCommand(OnEmailOptInButtonClicked)); }
        }

        private void OnEmailOptInButtonClicked()
        {
            // Only a plain AccountDetail selection starts the opt-in page; any other selected type
            // makes the click do nothing.
            if (SelectedAccount is AccountDetail account)
            {
                var optinModel = new VMOptInSignature(account.Account, false, null, true, null);
                _navigationService.Navigate("EmailOptinSignaturePage", new OptInSignature(optinModel, null));
            }
        }

        public RelayCommand<Button> AddAccountButtonCommand
        {
            get { return _addAccountButtonCommand ?? (_addAccountButtonCommand = new RelayCommand<Button>(OnAddAccountButtonClicked)); }
        }

        private void OnAddAccountButtonClicked(Button btn)
        {
            if (btn == null)
            {
                return;
            }

            // The setting chooses between an in-place record type picker flyout and a modal
            // account search screen.
            if(!TortenexSettingsProvider.IsRedirectToAccountSearchRequired)
            {
                var flyout = new TortenexFlyout() { IsOpen = false, VerticalOffset = 2, HorizontalOffset = -12, Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom, PlacementTarget = btn };
                var bounds = App.Window.Bounds;
                // The flyout is capped 110 units below the window height; for example, a 900-high
                // window gives a MaxHeight of 790.
                flyout.MaxHeight = bounds.Height - 110;

                // Launch the record type selector
                var properties = new Dictionary<string, object>();
                // The selector is told to offer account__v record types, filtered by the
                // configured account object type filter.
                properties.Add("SObjName", "account__v");
                flyout.Content = new RecordTypeSelector(flyout, properties, TortenexSettingsProvider.AccountObjectTypeFilter);
            }
            else
            {
                var tabletVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Network.VMNASResults>();
                // Closes the modal when the search view model sets IsCloseRequested to true, on
                // the UI thread. The subscription disposes itself, so each opening handles one
                // close.
                _modalSubscription = tabletVM
                    .WhenAnyValue(vm => vm.IsCloseRequested)
                    .WhenTrue()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        _modalSubscription?.Dispose();
                        _modalSubscription = null;
                        IsShowingModalContent = false;
                        ModalContent = null;
                    });

                // ModalContent is assigned before the flag is raised, so anything reacting to
                // IsShowingModalContent already sees the content.
                ModalContent = tabletVM;
                IsShowingModalContent = true;
            }
        }

        public RelayCommand ExportAccountListButtonCommand
        {
            get { return _exportAccountListButtonCommand ?? (_exportAccountListButtonCommand = new RelayCommand(OnExportAccountListButtonClicked)); }
        }

        private void OnExportAccountListButtonClicked()
        {
            // The whole view model is handed to the exporter, which reads the list from it.
            ExportToCSV.ExportListViewToCSV(this);
        }

        /// <summary>
        /// Set true while UpdateCurrentSelectAllState writes CurrentSelectAllState, and false once
        /// it is done.
        /// </summary>
        public bool SelectAllCodeChange { get; set; }

        /// <summary>
        /// Three states: true means every listed account is selected, false means none, and null
        /// means some.
        /// </summary>
        public Boolean? CurrentSelectAllState
        {
            get { return _currentSelectAllState; }
            set { this.RaiseAndSetIfChangedTS(ref _currentSelectAllState, value); }
        }
        
        private void InitSunrisebar()
        {
            // Headers are cleared before re-adding, so repeated initialization never duplicates
            // them.
            VMSunrisebar.ParentVM = this;
            VMSunrisebar.SunrisebarHeaders.Clear();
            // The two tab flags are set as opposites from IsClassicTabLastSelected, so exactly one
            // tab starts checked.
            IsClassicTabChecked = IsClassicTabLastSelected;
            IsTableTabChecked = !IsClassicTabLastSelected;
            var classicBarItem = new VMSunrisebarItem
            {
                Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_LIST_SUNRISE_BAR, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "List"),
                IsSelected = IsClassicTabChecked,
                CommandPath = "SelectClassicTabCommand"
            };
            VMSunrisebar.SunrisebarHeaders.Add(classicBarItem);

            var tableBarItem = new VMSunrisebarItem()
            {
                Header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_TABLE, MessageCatalogConstants.MSG_CAT_COMMON, "Table"),
                IsSelected = IsTableTabChecked,
                CommandPath = "SelectTableTabCommand"
            };
            VMSunrisebar.SunrisebarHeaders.Add(tableBarItem);
        }

        /// <summary>
        /// Computed on each read; RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged raises its
        /// change notification explicitly.
        /// </summary>
        public bool HasAccountSelected => ItemListViewSelectedItems.Count > 0;
        public bool ListViewMassSelectionMode { get; set; }

        public bool IsShowingModalContent
        {
            get => _isShowingModalContent;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isShowingModalContent = value;
                this.RaisePropertyChanged(nameof(IsShowingModalContent));
            }
        }

        public IViewModel ModalContent
        {
            get => _modalContent;
            set
            {
                _modalContent = value;
                this.RaisePropertyChanged(nameof(ModalContent));
            }
        }

        public void SelectAccount(AccountDetail account)
        {
            // The account is added to the selection collection before its IsSelected flag is set.
            ItemListViewSelectedItems.Add(account);
            account.IsSelected = true;

            // When the view shows addresses across all scopes, rows in DataAccounts that share
            // this account id are marked selected too. Those extra rows are flagged but not added
            // to ItemListViewSelectedItems.
            if (_viewDefn != null && _viewDefn.AddressScopeAll && _viewDefn.HasColumnAddress)
            {
                // The previous mode is restored rather than set to false, so a call made from
                // SelectAllAccountsInSearch keeps mass mode on.
                bool prevSelectionMode = ListViewMassSelectionMode;
                ListViewMassSelectionMode = true;

                DataAccounts.Where(x => x.Account.id.Equals(account.Account.id)).ForEach(x => x.IsSelected = true);

                ListViewMassSelectionMode = prevSelectionMode;
            }
        }

        public void DeSelectAccount(AccountDetail account)
        {
            // Mirrors SelectAccount: removes the account and clears its flag, including rows that
            // share its id under the same view conditions.
            ItemListViewSelectedItems.Remove(account);
            account.IsSelected = false;
            if (_viewDefn != null && _viewDefn.AddressScopeAll && _viewDefn.HasColumnAddress)
            {
                bool prevSelectionMode = ListViewMassSelectionMode;
                ListViewMassSelectionMode = true;

                DataAccounts.Where(x => x.Account.id.Equals(account.Account.id)).ForEach(x => x.IsSelected = false);

                ListViewMassSelectionMode = prevSelectionMode;
            }
        }

        public void SelectAllAccountsInSearch()
        {
            ListViewMassSelectionMode = true;
            // Except leaves out accounts that are already selected, so none is added twice. ToList
            // materializes the result first, because SelectAccount changes
            // ItemListViewSelectedItems while the loop runs.
            var accountsSelectedThisSearch = Accounts.OfType<AccountDetail>().Except(ItemListViewSelectedItems).ToList();
            foreach (var acct in accountsSelectedThisSearch)
            {
                SelectAccount(acct);
            }
            // Buttons and select-all state are refreshed once after the whole batch, not once per
            // account.
            RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
            ListViewMassSelectionMode = false;
        }

        public void DeselectAllAccountsInSearch()
        {
            ListViewMassSelectionMode = true;
            // Intersect limits deselection to accounts in the current search, so selections
            // outside it are kept.
            var accountsDeSelectedThisSearch = ItemListViewSelectedItems.Intersect(Accounts.OfType<AccountDetail>()).ToList();
            if(accountsDeSelectedThisSearch.Count > 0){
                foreach(var acct in accountsDeSelectedThisSearch){
                    DeSelectAccount(acct);
                }
                // The refresh runs only when something was actually deselected.
                RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged();
            }
            ListViewMassSelectionMode = false;           
        }

        public void RaiseMultiSelectAcctsPopupButtonsCanExecutedChanged()
        {
            this.RaisePropertyChanged("HasAccountSelected");
            this.RaisePropertyChanged("HasAccountsSelectedTitle");
            // Every selection-dependent command re-queries its can-execute check here; commands
            // without one stay enabled.
            ScheduleCallButtonCommand.NotifyCanExecuteChanged();
            SendEmailButtonCommand.NotifyCanExecuteChanged();
            AddToListButtonCommand.NotifyCanExecuteChanged();
            this.CreateAccountListCommand.NotifyCanExecuteChanged();
            RemoveFromListButtonCommand.NotifyCanExecuteChanged();
            // Runs last, after the buttons are refreshed, so the select-all checkbox matches the
            // final selection.
            UpdateCurrentSelectAllState();
        }

        public void UpdateCurrentSelectAllState()
        {
            SelectAllCodeChange = true;
            // With no accounts, the state is false and the flag is lowered before the early
            // return.
            if (Accounts.Count == 0)
            {
                CurrentSelectAllState = false;
                SelectAllCodeChange = false;
                return;
            }

            // Except yields distinct accounts, so "none selected" is tested against the distinct
            // count rather than Accounts.Count. Example with 10 accounts: 10 selected gives 0
            // (true), none gives 10 (false), and 4 selected gives 6 (null).
            int subsetDiff = Accounts.Except(ItemListViewSelectedItems).Count();
            if (subsetDiff == 0)
            {
                CurrentSelectAllState = true;
            }
            else if (subsetDiff == Accounts.ToHashSet().Count)
            {
                CurrentSelectAllState = false;
            }
            else
            {
                CurrentSelectAllState = null;
            }
            
            SelectAllCodeChange = false;
        }
    }
}
