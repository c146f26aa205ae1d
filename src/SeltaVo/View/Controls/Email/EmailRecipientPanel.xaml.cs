/*
 * Shows the email recipients of an approved-email page as a selectable list, each entry carrying
 * its own validation alerts, and keeps the page mediator told which accounts are listed and which
 * one is selected. AssignParent copies the page's entry-point module and recipient-specific-field
 * settings into the nested view model, so it should come before AssignRecipients: alert checks
 * read the entry module from the page and get null without it. AssignRecipients rebuilds the
 * shared recipient collection with fresh alerts, and UpdateUI rebinds the list to it. Selection
 * changes, removals, account searches and alert updates all end in RefreshAndNotifyIfNeeded or
 * NotifyMediator. Address-management popups can call back into RefreshActionAfterResolve, which
 * reloads recipients from the page while keeping the selected index, the template id and the
 * scroll position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Email;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using Windows.ApplicationModel;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class EmailRecipientPanel : UserControl,
        IEmailMediatorClientWithClearAlerts
    {
        /// <summary>
        /// Created in the constructor and set as DataContext; owns the recipient collection that
        /// every member here reads and changes.
        /// </summary>
        private VMRecipientPanel _vm;

        /// <summary>
        /// Stays null until AssignMediator is called; while null, NotifyMediator returns without
        /// doing anything.
        /// </summary>
        private IEmailPageMediator _mediatorAction;

        /// <summary>
        /// Set by AssignParent. While it is null, alert checks run with no entry module, and
        /// OpenOptIn and RefreshActionAfterResolve return early.
        /// </summary>
        private ApprovedEmailPage _approvedEmailPage;
        /// <summary>
        /// -1 means no scroll restore is pending. A value of 0 or more is the vertical offset saved
        /// in RefreshActionAfterResolve, which is applied again after the next layout pass.
        /// </summary>
        private double _pendingScrollOffset = -1;

        public EmailRecipientPanel()
        {
            this.InitializeComponent();
            // The view model gets this control so it can reach RecipientPanelList, CheckForAlerts
            // and NotifyMediator.
            _vm = new VMRecipientPanel(this);
            this.DataContext = _vm;
        }

        // IEmailMediatorClient
        public void AssignParent(ApprovedEmailPage approvedEmailPage)
        {
            _approvedEmailPage = approvedEmailPage;
            // The EntryPointModule setter also recomputes IsLanguageFieldOnPageLayout and raises
            // ShowAddNewButton, so the add button reacts to the entry point.
            _vm.EntryPointModule = approvedEmailPage.EntryPointModule;
            // The mappings and required fields are later passed into the VMRecipientSpecificField
            // of every account added through the search popup.
            _vm.RSFMappings = approvedEmailPage.RSFMappings;
            _vm.RSFRequiredFields = approvedEmailPage.RSFRequiredFields;
        }

        public void AssignRecipients(IEnumerable<AccountEmailInfo> infos)
        {
            // The same collection instance is cleared instead of replaced, so its
            // CollectionChanged hook stays attached and EntryCount follows the count. A null input
            // leaves the list empty.
            _vm.RecpientWithAlert.Clear();
            if (infos != null)
            {
                foreach (AccountEmailInfo info in infos)
                {
                    RecipientItemInfo recipientInfo = new RecipientItemInfo(info, null);
                    // Alerts are computed before the item is added, so each item enters the list
                    // already carrying its alerts.
                    CheckForAlerts(recipientInfo);
                    _vm.RecpientWithAlert.Add(recipientInfo);
                }
            }
        }

        public void AssignMediator(IEmailPageMediator mediator)
        {
            _mediatorAction=mediator;
        }

        public void UpdateUI()
        {
            // ItemsSource is reset to null before the same collection is assigned again, so the
            // list reloads its items instead of keeping the old binding.
            RecipientPanelList.ItemsSource = null;
            RecipientPanelList.ItemsSource = _vm.RecpientWithAlert;
            // The EntryCount setter also raises TitleAndCount, RemoveAccountButtonVisibility and
            // ShowAddNewButton.
            _vm.EntryCount = _vm.RecpientWithAlert.Count;
        }

        public void SubscribeRecipientPanelList_Changed(bool subscribe)
        {
            if (RecipientPanelList == null)
                return;

            // The handler is always removed first, so repeated calls with true never attach it
            // twice. Removing a handler that is not attached has no effect.
            RecipientPanelList.SelectionChanged -= RecipientPanelList_Changed;

            if (subscribe)
            {
                RecipientPanelList.SelectionChanged += RecipientPanelList_Changed;
            }
        }

        private void RecipientPanelList_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Styling only happens when exactly one item is added or removed. Other selection
            // changes skip styling but still notify the mediator.
            if (e.AddedItems.Count == 1)
            {
                SelectedItemStyle(e.AddedItems[0] as RecipientItemInfo);
            }

            if(e.RemovedItems.Count == 1)
            {
                UnselectedItemStyle(e.RemovedItems[0] as RecipientItemInfo);
            }

            NotifyMediator();
        }

        private void SelectedItemStyle(RecipientItemInfo recipient)
        {
            recipient.SetStyle(true);
        }

        private void UnselectedItemStyle(RecipientItemInfo recipient)
        {
            recipient.SetStyle(false);
        }

        /// <summary>
        /// Each email combo box carries its RecipientItemInfo in Tag. Alerts are recomputed only
        /// when the chosen address differs from the removed one.
        /// </summary>
        private void EmailComboBox_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox cb = sender as ComboBox;
                RecipientItemInfo tag = cb.Tag as RecipientItemInfo;
                if (tag != null && cb.SelectedItem != null)
                {
                    // Need to check whether the value really changed or not because we
                    // may get notification when the control loads to indicate a selection change,
                    // and ranging from the empty string (which was already the value) to the
                    // first value in the list, which still doesn't indicate anything changed.
                    // If we do anything (like re-check for alerts), it enters a vicious loop
                    // with alerts like "Email field is not set".
                    EmailInfo oldEmail = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] as EmailInfo ?? new EmailInfo(String.Empty) : new EmailInfo(String.Empty);
                    EmailInfo newEmail = (e.AddedItems.Count > 0) ? e.AddedItems[0] as EmailInfo ?? new EmailInfo(String.Empty) : new EmailInfo(String.Empty);
                    EmailInfo email = newEmail;

                    // The change is only acted on while the list has a selection. It then rebuilds
                    // this recipient's alerts, and the refresh with true sends the mediator the
                    // updated list.
                    if (oldEmail != email && this.RecipientPanelList.SelectedIndex >= 0)
                    {
                        tag.ClearAlerts();
                        CheckForAlerts(tag);

                        _vm.RefreshAndNotifyIfNeeded(true);
                    }
                }
            }
        }

        private void ManageEmailMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuFlyoutItem)
            {
                // The flyout item inherits the row's data context, which is the RecipientItemInfo
                // of that row.
                RecipientItemInfo recipientInfo = ((MenuFlyoutItem)sender).DataContext as RecipientItemInfo;
                if (recipientInfo != null)
                {
                    LaunchManageEmailAddressPopup(recipientInfo.EmailInfo);
                }
            }
        }

        private void LaunchManageEmailAddressPopup(AccountEmailInfo accountInfo)
        {
            SeltaVo.Model.MAccount acct = accountInfo.Account;
            string title = ApprovedEmailUtils.ManageEmailAddressesText;
            // An attendee id is passed only for the MedicalEvent entry point when the account has
            // an event attendee; otherwise it is null.
            string eventAtendeeId = _vm.EntryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalEvent && accountInfo.EventAttendee != null
                ? accountInfo.EventAttendee.id
                : null;

            Popup newPopUp = ApprovedEmailUtils.ManageEmailAddressesPopup(acct, false, eventAtendeeId);
            ActionWithParameters refreshAction = null;

            // For explicit opt-in accounts, the refresh action targets OpenOptIn on this control
            // with the account and the popup's ManageEmailAddresses child, so it can see whether
            // addresses were changed. Other accounts use the account-id refresh action from
            // ApprovedEmailUtils.
            if (EmailValidation.IsExplictOptin(acct))
            {
                // The method is named here as a string together with its two arguments in order,
                // matching the signature of OpenOptIn below.
                refreshAction = new ActionWithParameters(this, "OpenOptIn",
                    new object[] { accountInfo, newPopUp.Child as ManageEmailAddresses });
            }
            else
            {
                refreshAction = ApprovedEmailUtils.ApprovedEmailRecipientPanel_RefreshActionAfterResolved(acct.id);
            }

            EmaiPageAlertResolveWithPopup action = new EmaiPageAlertResolveWithPopup(title, newPopUp, refreshAction, true);
            // The popup action is resolved at once instead of being stored on an alert, so the
            // popup opens as soon as the menu item is clicked.
            action.Resolve();
        }

        /// <summary>
        /// Clears first and then revalidates, so calling it again on the same item replaces its
        /// alerts instead of adding duplicates.
        /// </summary>
        private void CheckForAlerts(RecipientItemInfo recipientInfo)
        {
            if (recipientInfo == null)
                return;

            recipientInfo.ClearAlerts();

            ApprovedEmailEntryModule entryPointModule = null;
            if (_approvedEmailPage != null)
            {
                entryPointModule = this._approvedEmailPage.EntryPointModule;
            }
            // The entry module is null until AssignParent has run, and validation then runs
            // without entry-point context.
            ValidattionsForRecipientPanel checker = new ValidattionsForRecipientPanel(recipientInfo.EmailInfo, entryPointModule);

            var alerts = checker.Alerts();

            // A null result from the checker is treated as no alerts.
            if (alerts != null)
            {
                foreach (EmailPageAlert alert in alerts)
                {
                    recipientInfo.AddAlert(alert);
                }
            }
        }

        private void NotifyMediator()
        {
            if (_mediatorAction == null)
                return;

            // The mediator gets every listed account in display order, plus the selected account
            // or null when nothing is selected.
            List<AccountEmailInfo> infos = _vm.RecpientWithAlert.Select(x => x.EmailInfo).ToList();
            AccountEmailInfo selected = null;
            RecipientItemInfo recpientInfo = RecipientPanelList.SelectedItem as RecipientItemInfo;
            if (recpientInfo != null)
            {
                selected = recpientInfo.EmailInfo;
            }
            _mediatorAction.NotifyRecipientChanged(this, infos, selected);
        }

        // Event handler
        private void RecipientPanelList_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped in the designer, so no selection or mediator call happens there.
            if (DesignMode.DesignModeEnabled) return;

            // Select the first element
            if (this.RecipientPanelList.Items.Count > 0)
            {
                // Selecting index 0 fires RecipientPanelList_Changed if it is subscribed, which
                // styles the row and notifies the mediator.
                this.RecipientPanelList.SelectedIndex = 0;
            }
        }

        private void RecipientPanelList_Unloaded(object sender, RoutedEventArgs e)
        {
            _vm.Unloaded();
        }

        private void RemoveAcct_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button) || !((sender as Button).Tag is RecipientItemInfo))
                return;

            RecipientItemInfo recipientInfo = (sender as Button).Tag as RecipientItemInfo;

            // Checked before removal, because once the item leaves the collection it can no longer
            // be compared with the selection.
            bool isCurrentSelected = RecipientPanelList.SelectedItem == recipientInfo;

            _vm.RecpientWithAlert.Remove(recipientInfo);

            // Example: with three recipients and the second one selected, removing it selects the
            // former first item, and the selection handler sends the notice if it is subscribed.
            // Removing an unselected item, or the last one left, notifies the mediator directly;
            // an empty list then goes out with a null selection.
            if (_vm.RecpientWithAlert.Count > 0 && isCurrentSelected)
            {
                RecipientPanelList.SelectedItem = _vm.RecpientWithAlert[0];
            }
            else
            {
                NotifyMediator();
            }
        }

        private void ResolverButton_Click(object sender, RoutedEventArgs e)
        {
            // A resolver button carries its alert in Tag, and clicking it runs that alert's
            // ActionToSolve.
            if (sender is Button && (sender as Button).Tag is EmailPageAlert)
            {
                ((sender as Button).Tag as EmailPageAlert).ActionToSolve.Resolve();
            }
        }

        public ActionWithParameters ActionWithParameters_RefreshActionAfterResolve(string acctId)
        {
            // An empty or null account id gives no action at all, so callers must handle null.
            if (string.IsNullOrEmpty(acctId))
            {
                return null;
            }

            // The action names RefreshActionAfterResolve as a string and passes the account id as
            // its only argument.
            return new ActionWithParameters(this, "RefreshActionAfterResolve", new object[] {acctId});
        }

        private void OpenOptIn(AccountEmailInfo accountInfo, ManageEmailAddresses ManageEmailAddresses)
        {
            if (accountInfo == null || accountInfo.Account == null || this._approvedEmailPage is null)
            {
                return;
            }

            // When a valid opt-in resolver exists and the address popup reports changes, that
            // resolver runs instead of the refresh. In every other case, including a null resolver
            // or no changes, the account is refreshed.
            IEmaiPageAlertResolveAction validOptinAction = EmailValidation.GetOptinResolver(accountInfo, this._approvedEmailPage.EntryPointModule);
            if (validOptinAction != null && validOptinAction.IsValid && ManageEmailAddresses != null && ManageEmailAddresses.IsChanged)
            {
                validOptinAction.Resolve();
                return;
            }

            RefreshActionAfterResolve(accountInfo.Account.id);
        }

        private void RefreshActionAfterResolve(string accountId)
        {
            if (string.IsNullOrEmpty(accountId) || this._approvedEmailPage is null)
            {
                return;
            }

            // The page rebuilds the whole recipient list. The refresh only runs when the page
            // returns both a list and the updated account.
            var updatedRecipients = this._approvedEmailPage.UpdateEmailRecipients(accountId, out AccountEmailInfo updatedAccount);

            if(updatedAccount is not null && updatedRecipients is not null)
            {
                //Save the selection
                int prevSelectionIndex = RecipientPanelList.SelectedIndex;
                // The template id is read from the first item, because SelectedTemplateChanged
                // gives every item the same id and the new items lose it.
                var recipientTemplateId = _vm.RecpientWithAlert[0].CurrentTemplateId;
                // -1 is stored when no ScrollViewer is found in the list's visual tree, and no
                // scroll restore is then queued.
                _pendingScrollOffset = GetScrollViewer(RecipientPanelList)?.VerticalOffset ?? -1;

                // AssignRecipients recomputes alerts for every rebuilt item; the template id is
                // copied onto them afterwards.
                AssignRecipients(updatedRecipients);
                foreach (var recipient in _vm.RecpientWithAlert)
                {
                    recipient.CurrentTemplateId = recipientTemplateId;
                }
                UpdateUI();
                // The same position is reselected, not the same account. If the page returns the
                // recipients in a different order, another row may end up selected.
                RecipientPanelList.SelectedIndex = prevSelectionIndex;

                if (_pendingScrollOffset >= 0)
                {
                    // Rebinding in UpdateUI resets the scroll position, so the saved offset is
                    // applied again from the first LayoutUpdated after the rebind.
                    RecipientPanelList.LayoutUpdated += OnRecipientListLayoutUpdated;
                }
            }


            ////Reset the alerts of the account
            foreach (var recpientInfo in _vm.RecpientWithAlert)
            {
                // Only the first recipient that shows an alert for this account id gets its alerts
                // recomputed and the list refreshed; the loop then stops. Later matching items
                // keep their old alerts.
                var alert = recpientInfo.DisplayAlerts.Where(x => x.AlertAcctId == accountId).FirstOrDefault();
                if (alert != null)
                {
                    CheckForAlerts(recpientInfo);
                    _vm.RefreshAndNotifyIfNeeded(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Recipient notices from the mediator are ignored, because this panel's list is the one
        /// those notices are built from.
        /// </summary>
        public void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
            //do nothing
        }

        public void AlertOccurs(IEnumerable<EmailPageAlert> alerts)
        {
            if (alerts == null)
                return;

            bool updated = false;
            foreach (EmailPageAlert alert in alerts)
            {
                foreach (RecipientItemInfo info in _vm.RecpientWithAlert)
                {
                    // Each alert is offered to every recipient. AddAlert returns true when it was
                    // taken, and the list is refreshed only if at least one item took any alert.
                    if (info.AddAlert(alert))
                    {
                        updated = true;
                    }
                }
            }

            if (updated)
                _vm.RefreshAndNotifyIfNeeded(false);
        }

        public void ClearAlerts(IEnumerable<EmailPageAlert> alerts)
        {
            // Count() enumerates the sequence, so a lazy sequence is walked once here and again in
            // the loops below.
            if (alerts == null || alerts.Count() == 0)
                return;

            bool updated = false;
            foreach (RecipientItemInfo info in _vm.RecpientWithAlert)
            {
                foreach (EmailPageAlert alert in alerts)
                {
                    // ClearAlert is written first, so it runs for every pair even after updated
                    // has become true; with the operands swapped, || would skip the call.
                    updated = info.ClearAlert(alert) || updated;
                }
            }
            if(updated)
                _vm.RefreshAndNotifyIfNeeded(false);
        }

        public void ClearAlertsByAccountId(string accountId)
        {
            if (string.IsNullOrEmpty(accountId))
                return;

            foreach (RecipientItemInfo accountInfo in _vm.RecpientWithAlert)
            {
                // Every matching item is cleared and refreshed without notifying the mediator. An
                // account listed twice is refreshed twice.
                if (accountInfo.EmailInfo.Account.id == accountId)
                {
                    accountInfo.ClearAlerts();
                    _vm.RefreshAndNotifyIfNeeded(false);
                }
            }
        }

        // IEmailMediatorClient
        public void EmailTemplateListChanged(string templateId, bool add)
        {
            // Added templates need nothing. For a removed template, only the alerts tied to that
            // template id are dropped from each recipient.
            if (add)
                return;

            // template removed
            foreach (RecipientItemInfo info in _vm.RecpientWithAlert)
            {
                info.ClearAlerts(templateId);
            }
            _vm.RefreshAndNotifyIfNeeded(false);
        }

        public void SelectedTemplateChanged(string templateId)
        {
            foreach (RecipientItemInfo info in _vm.RecpientWithAlert)
            {
                // All recipients share the current template id, and the selected row is styled
                // again so its look follows the new template.
                info.CurrentTemplateId = templateId;
            }

            RecipientItemInfo selectedItem = this.RecipientPanelList.SelectedItem as RecipientItemInfo;
            if (selectedItem != null)
            {
                selectedItem.SetStyle(true);
            }

        }

        public void EmailEdited(string emailId, bool isDiscarded)
        {
            // do nothing
        }

        private void OnRecipientListLayoutUpdated(object sender, object e)
        {
            // Detached at once, so the saved offset is applied on a single layout pass only.
            RecipientPanelList.LayoutUpdated -= OnRecipientListLayoutUpdated;
            if (_pendingScrollOffset >= 0)
            {
                // Passing null keeps the horizontal offset and the zoom, and animation is turned
                // off so the list jumps straight back to the saved position.
                GetScrollViewer(RecipientPanelList)?.ChangeView(null, _pendingScrollOffset, null, true /* disableAnimation */);
                _pendingScrollOffset = -1;
            }
        }

        /// <summary>
        /// Depth-first search that returns the element itself if it is a ScrollViewer, otherwise
        /// the first one found among its descendants in child order, or null if there is none.
        /// </summary>
        private static ScrollViewer GetScrollViewer(DependencyObject element)
        {
            if (element is ScrollViewer sv) return sv;
            for (int i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var result = GetScrollViewer(Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(element, i));
                if (result != null) return result;
            }
            return null;
        }

        private void RecipientSpecificFields_Loaded(object sender, RoutedEventArgs e)
        {
            var view = sender as RecipientSpecificFields;
            var vm = this.DataContext as VMRecipientPanel;

            var dataContext = view?.DataContext as VMRecipientSpecificField;
            // Setup needs both the field view model and the entry module; without either of them
            // the fields stay uninitialized.
            if (dataContext == null || vm?.EntryPointModule == null) return;

            var sendemailtype = ApprovedEmailUtils.GetSendEmailRecordType(vm.EntryPointModule.EntryPoint);

            // For Call Report, use the VMRecipientSpecificField already built by the Call Report model
            if (vm.EntryPointModule.EntryPoint == ApprovedEmailEntryPoint.CALL)
            {
                // Null unless the pre-save action's target is a CallReportSendEmail.
                dataContext.CallReportSendEmail =
                    (vm.EntryPointModule.SpecificPreSaveAction?.Target as CallReportSendEmail)?.CallReportVM;
            }

            // NotifyMediator is handed in as the callback, so edits in the recipient-specific
            // fields reach the mediator the same way selection changes do.
            view.InitializeFields(NotifyMediator, sendemailtype);
        }

        /// <summary>
        /// View model bound as the panel's DataContext. It owns the recipient collection, the
        /// counts and flags bound in the view, and the add-accounts search flow.
        /// </summary>
        private class VMRecipientPanel: TortenexObservableObject
        {
            private EmailRecipientPanel _panel;

            private ApprovedEmailEntryModule _EntryPointModule;
            private ObservableCollection<RecipientItemInfo> _recpientWithAlert;
            private int _entryCount;
            private bool _isLanguageFieldOnPageLayout;

            /// <summary>
            /// Public fields filled by AssignParent; a new VMRecipientSpecificField is built from
            /// them for each account added through search.
            /// </summary>
            public List<KeyValuePair<string, string>> RSFMappings = new();
            public List<string> RSFRequiredFields = new();

            public VMRecipientPanel(EmailRecipientPanel panel)
            {
                _panel = panel;
                _AddAccountssCommand = new RelayCommand(AddAccounts);
                this.RecpientWithAlert = new ObservableCollection<RecipientItemInfo>();
                SetupCollectionChanged(true);
                // EntryPointModule is still null at this point, so the flag is computed again when
                // AssignParent sets the module.
                IsLanguageFieldOnPageLayout = ApprovedEmailUtils.IsLanguageFieldOnPageLayout(EntryPointModule);
            }
            public ApprovedEmailEntryModule EntryPointModule
            {
                get { return _EntryPointModule; }
                set 
                {
                    _EntryPointModule = value; 
                    IsLanguageFieldOnPageLayout = ApprovedEmailUtils.IsLanguageFieldOnPageLayout(value);
                    RaisePropertyChanged("ShowAddNewButton");
                }
            }
            public ObservableCollection<RecipientItemInfo> RecpientWithAlert
            {
                get { return _recpientWithAlert; }
                set
                {
                    // The old collection is unhooked before it is replaced, so a dropped
                    // collection no longer updates EntryCount.
                    SetupCollectionChanged(false);
                    _recpientWithAlert = value;
                    SetupCollectionChanged(true);
                    RaisePropertyChanged("RecpientWithAlert");
                    // A null collection counts as zero entries.
                    EntryCount = _recpientWithAlert==null?0: _recpientWithAlert.Count;
                }
            }

            private void SetupCollectionChanged(bool hooked)
            {
                if (_recpientWithAlert == null)
                    return;

                if (hooked)
                {
                    _recpientWithAlert.CollectionChanged += _recpientWithAlert_CollectionChanged;
                }
                else
                {
                    RaisePropertyChanged("RecpientWithAlert");
                    _recpientWithAlert.CollectionChanged -= _recpientWithAlert_CollectionChanged;
                }
            }

            private void _recpientWithAlert_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Keeps EntryCount equal to the collection size on every add, remove or clear.
                EntryCount = _recpientWithAlert == null ? 0 : _recpientWithAlert.Count;
            }

            public int EntryCount
            {
                get { return _entryCount; }
                set 
                { 
                    _entryCount = value;
                    RaisePropertyChanged("TitleAndCount");
                    RaisePropertyChanged("RemoveAccountButtonVisibility");
                    RaisePropertyChanged("ShowAddNewButton");
                    RaisePropertyChanged("EntryCount");
                }
            }

            public string TitleAndCount
            {
                get {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MODELUPDATE_EMAILRECIPIENTS,
                        MessageCatalogConstants.MSG_CAT_MODELUPDATE, "Email Recipients");
                }
            }
            
            public Visibility RemoveAccountButtonVisibility
            {
                get
                {
                    // Example: with one recipient the remove button is hidden, so the last
                    // recipient can never be removed; with two recipients it is shown.
                    return EntryCount <= 1 ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            /// <summary>
            /// False for the MedicalEvent, MedicalInquiry, RemoteMeeting and MSTeams entry points,
            /// when the add_recipients__v setting is anything other than "1", or above 50 entries.
            /// For example, 50 entries still allows adding and 51 does not.
            /// </summary>
            public bool ShowAddNewButton
            {
                get
                {
                    /*current no scenario in pre-call mode for add new, 
                     when move forward, we should remove this check since it brow through mode 
                     support adding accounts*/
                    if (EntryPointModule != null &&
                        (
                            EntryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalEvent ||
                            EntryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry ||
                            EntryPointModule.EntryPoint == ApprovedEmailEntryPoint.RemoteMeeting ||
                            EntryPointModule.EntryPoint == ApprovedEmailEntryPoint.MSTeams
                        )
                    )
                        return false;

                    if(TortenexSettings.GetSetting("add_recipients__v", "approved_email_settings__v") != "1")
                           return false;

                    if (_entryCount > 50)
                        return false;

                    return true;
                }
            }

            private RelayCommand _AddAccountssCommand;
            public RelayCommand AddAccountsCommand
            {
                get
                {
                    return _AddAccountssCommand;
                }
            }
            private void AddAccounts()
            {
                // The search view model gets the ids of accounts already listed, so it knows which
                // accounts are already recipients.
                EmailSearchAccountPopup EmailsearchUC = new EmailSearchAccountPopup(new VMAccountSearch(RecpientWithAlert.Select(x => x.EmailInfo.Account.id).ToList()));
                Popup popup = new Popup
                {
                    XamlRoot = App.XamlRoot,
                    IsLightDismissEnabled = false,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalOffset = 0,
                    HorizontalOffset = 0,
                };
                // The search control is sized to the window bounds, so the popup covers the whole
                // window.
                EmailsearchUC.Width = App.Window.Bounds.Width;
                EmailsearchUC.Height = App.Window.Bounds.Height;
                EmailsearchUC.SearchCompleted += AccSearch_SearchCompleted;
                EmailsearchUC.Tag = popup;
                popup.Child = EmailsearchUC;
                popup.IsOpen = true;

                // Hooks popup closing, so a search handler that never fired is still detached when
                // the user closes the popup.
                HandleSearchAccountPopupClosed(popup, EmailsearchUC);
            }

            private void HandleSearchAccountPopupClosed(Popup popup, EmailSearchAccountPopup control)
            {
                // Declared before it is assigned, so the lambda can refer to itself to
                // unsubscribe.
                EventHandler<object> popupClosedHandler = null;
                popupClosedHandler = (s, args) =>
                {
                    popup.Closed -= popupClosedHandler; // Unsubscribe to prevent memory leaks
                    control.SearchCompleted -= AccSearch_SearchCompleted;
                };

                popup.Closed += popupClosedHandler;
            }

            /// <summary>
            /// When the search completes, it detaches itself, closes the popup, and adds each
            /// selected account that the repository can load as a new recipient with a fresh field
            /// view model. It then checks the new recipient's alerts and refreshes with a mediator
            /// notice.
            /// </summary>
            private void AccSearch_SearchCompleted(object sender, EventArgs e)
            {
                var control = sender as EmailSearchAccountPopup;

                if(control == null)
                    return;

                control.SearchCompleted -= AccSearch_SearchCompleted;

                var vm = control.DataContext as VMAccountSearch;
                var popup = control.Tag as Popup;
                popup.Tag = null;
                if (popup != null)
                {
                    popup.IsOpen = false;
                }
                // Position where the new items start. Example: with 3 existing recipients, none
                // selected, and 2 added, index 3 (the first new one) gets selected.
                int index = RecpientWithAlert.Count;

                foreach (var item in vm.SelectedAccounts())
                {
                    // Selected accounts the repository cannot return as an MAccount are skipped.
                    var acc = Repository.DataServiceUtils.GetObjectFromId("account__v", item.Id) as Model.MAccount;
                    if (acc != null)
                    {
                        RecipientItemInfo recInfo =
                            new RecipientItemInfo(
                                new AccountEmailInfo(acc, true)
                                {
                                    RSFvm = new VMRecipientSpecificField(acc, RSFMappings, RSFRequiredFields)
                                }
                            );
                        if (RecpientWithAlert.Count > 0)
                        {
                            // New recipients take the template id of the first existing one; into
                            // an empty list they are added without one.
                            recInfo.CurrentTemplateId = RecpientWithAlert[0].CurrentTemplateId;
                        }
                        RecpientWithAlert.Add(recInfo);
                        _panel.CheckForAlerts(recInfo);
                    }
                }

                if (_panel.RecipientPanelList.SelectedIndex < 0 && RecpientWithAlert.Count > index)
                {
                    _panel.RecipientPanelList.SelectedIndex = index;
                }

                control.CleanUp();

                // A refresh with notify true, so the mediator learns of the added accounts.
                RefreshAndNotifyIfNeeded(true);
            }

            public string RemoveAccountWording
            {
                get
                {
                    return MessageManager.getMessageCatalogWithDefault("REMOVE", MessageCatalogConstants.MSG_CAT_COMMON, "Remove");
                }
            }

            public bool IsLanguageFieldOnPageLayout
            {
                get { return _isLanguageFieldOnPageLayout; }
                set
                {
                    _isLanguageFieldOnPageLayout = value;
                    RaisePropertyChanged(nameof(IsLanguageFieldOnPageLayout));
                }
            }

            public void Unloaded()
            {
                // Called when the list unloads; it detaches the collection hook, after which
                // EntryCount no longer follows the collection.
                SetupCollectionChanged(false);
            }

            public async void RefreshAndNotifyIfNeeded(bool notify = false)
            {
                // The PropertyChanged event doesn't seem to fire
                // correctly on ListView or the viewmodel if an update isn't done
                // to the viewmodel (vs the object added to the list).
                _panel.SubscribeRecipientPanelList_Changed(false);

                int selectedIndex = _panel.RecipientPanelList.SelectedIndex;
                if (_panel.RecipientPanelList.ItemsSource == null)
                {
                    _panel.RecipientPanelList.ItemsSource = RecpientWithAlert;
                }

                // The old index is restored only while it is still within the collection;
                // otherwise the selection is left as it is.
                if (selectedIndex >= 0 && selectedIndex < RecpientWithAlert.Count)
                {
                    _panel.RecipientPanelList.SelectedIndex = selectedIndex;
                }

                _panel.SubscribeRecipientPanelList_Changed(true);

                // The mediator notice, when requested, is sent 150 ms after the handler is
                // attached again.
                await Task.Delay(150);

                if (notify)
                {
                    _panel.NotifyMediator();
                }
            }
        }
    }
}
