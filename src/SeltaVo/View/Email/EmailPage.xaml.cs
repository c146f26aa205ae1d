/*
 * Shows a list of sent emails. Selecting a row builds a PreviewEmailTabItem from that row's
 * account, recipients, template and fragments, then shows its control in ContentArea, with one tab
 * active at a time. The page registers itself as a client of its own EmailPageMediator. Through
 * that mediator it removes discarded emails from the view model and shows messages that close on a
 * timer. The file also defines a converter between EmailSelectorBarMode and bool, and the mediator
 * itself, which passes each notification to every registered client except the sender.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.TabCtrl;
using SeltaVo.ViewModel.Email;
using SeltaVo.Service;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.ViewModel.Common;
using SeltaVo.Model;
using Tortenex.CrmDesktop.ValroNor;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Email
{
    public sealed partial class EmailPage : Page, IEmailMediatorClient
    {
        /// <summary>
        /// Each preview tab gets this instance, so a tab's notifications reach this page through
        /// it.
        /// </summary>
        private IEmailPageMediator _mediator = new EmailPageMediator();

        private VMEmail _vm;
        private TortenexTabItem _activeTab; // Currently active tab
        /// <summary>
        /// Replaced on each NotifyUser call; cancelling the previous one stops an older timer from
        /// closing a newer message early.
        /// </summary>
        private CancellationTokenSource _cts;

        public EmailPage()
        {
            this.InitializeComponent();
            _vm = new VMEmail();
            DataContext = _vm;
            _mediator.AddClient(this);
            this.Loaded += EmailPage_Loaded;
            this.Unloaded += EmailPage_Unloaded;
        }

        /// <summary>
        /// Paired with the removal in Unloaded, so the handler is attached only while the page is
        /// loaded.
        /// </summary>
        private void EmailPage_Loaded(object sender, RoutedEventArgs e)
        {
            _vm.SelectionRestored += OnSelectionRestored;
        }

        private void EmailPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _vm.SelectionRestored -= OnSelectionRestored;
        }

        private void OnSelectionRestored()
        {
            // ScrollIntoView touches the list control, so it runs on the UI thread, and
            // SelectedEmail is read when the callback runs, not when the event fired.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                if (_vm.SelectedEmail != null)
                {
                    EmailListView.ScrollIntoView(_vm.SelectedEmail, ScrollIntoViewAlignment.Leading);
                }
            });
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var model = DataContext as VMEmail;
            if (model != default)
            {
                // Data is reloaded on every navigation to the page, then the current selection is
                // scrolled to the top of the list.
                model.LoadAllData();
                if (model.SelectedEmail != default)
                {
                    EmailListView.ScrollIntoView(model.SelectedEmail, ScrollIntoViewAlignment.Leading);
                }
            }
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared selection, or an item that is not a MSentEmailRowViewModel, hides the
            // current preview and leaves ContentArea empty.
            var row = EmailListView.SelectedItem as MSentEmailRowViewModel;
            if (row == null)
            {
                Deactivate();
                return;
            }
            
            // Create PreviewEmailTabItem with all necessary parameters
            var accountEmailInfo = ApprovedEmailUtils.AccountIdToAccountEmailInfo(row.account__v);
            // Recipients whose account cannot be resolved (null) are dropped, and duplicates by
            // Account.id are removed; recipients A, B, A give [A, B].
            var recipients = row.Recipients.Select(r => ApprovedEmailUtils.AccountIdToAccountEmailInfo(r.AccountId)).Where(a=> a != null).DistinctBy(a=> a.Account.id).ToList();
            // Comma list to trimmed names: "f1, f2,,f3" splits to "f1", " f2", "f3" (the empty
            // entry is removed), which trims to ["f1", "f2", "f3"]; a null or empty field gives
            // null, not an empty list.
            var selectedFragments = !string.IsNullOrEmpty(row.email_fragments__v) 
                ? row.email_fragments__v.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList()
                : null;
            
            // A new tab is built on every selection change, so nothing from an earlier preview is
            // reused.
            var tabItem = new PreviewEmailTabItem(
                accountEmailInfo,
                recipients,
                row.approved_email_template__v,
                _mediator,
                null,
                selectedFragments,
                new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.Email),
                new ViewEmailContext(row),
                null);
            
            SetActive(tabItem);
        }

        public void SetActive(TortenexTabItem item)
        {
            // A null item leaves the current tab active and displayed.
            if (item == null) return;

            // Deactivate the current active tab
            Deactivate();

            _activeTab = item;
            // Activate the new tab
            item.BecomeActive();
            item.IsActiveTab = true;
            item.RefreshRenderDisplayTab();
            // ContentArea shows only the active tab's control; Deactivate sets it back to null.
            ContentArea.Content = item.ItemCtrl;

        }

        public void Deactivate()
        {
            if (_activeTab == null)
            {
                return;
            }

            _activeTab.BecomeInActive();
            _activeTab.IsActiveTab = false;
            _activeTab.RefreshRenderDisplayTab();
            ContentArea.Content = null;
        }

        public async Task NotifyUser(string message, string title)
        {

            // With an empty title, the message is shown as the title with no body; ("Saved", "")
            // shows Title "Saved", Message "". Cancelling the earlier token makes that call's
            // Task.Delay throw TaskCanceledException, which skips its close step, so the new
            // message stays open for the full 3 s.
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
           {
               _cts?.Cancel();
               _cts = new CancellationTokenSource();
               try
               {
                   userInfoBar.Title = String.IsNullOrEmpty(title) ? message : title;
                   userInfoBar.Message = String.IsNullOrEmpty(title) ? string.Empty : message;
                   userInfoBar.IsOpen = true;
                   await Task.Delay(3000, _cts.Token);  // Auto close after 3 s
                   userInfoBar.Title = string.Empty;
                   userInfoBar.Message = string.Empty;
                   userInfoBar.IsOpen = false;
               }
               catch (TaskCanceledException)
               {
               }
           });
        }

        /// <summary>
        /// Kept empty because IEmailMediatorClient requires it; this page ignores recipient, alert
        /// and template notifications.
        /// </summary>
        public void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
        }

        public void AlertOccurs(IEnumerable<EmailPageAlert> alerts)
        {
        }

        public void EmailTemplateListChanged(string templateId, bool add)
        {
        }

        public void SelectedTemplateChanged(string templateId)
        {
        }

        /// <summary>
        /// Only a discard changes the list here; other edits leave it as it is.
        /// </summary>
        public void EmailEdited(string emailId, bool isDiscarded)
        {
            if (isDiscarded)
            {
                var model = DataContext as VMEmail;
                if (model != default)
                {
                    model.RemoveEmailFromList(emailId);
                }
            }
        }

        /// <summary>
        /// Hover colour is applied only to unselected rows, so selected styling is not overwritten;
        /// if the row template has no LabelBorder, or the resource is missing, nothing changes.
        /// </summary>
        private void ListViewItem_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                var vm = grid.DataContext as MSentEmailRowViewModel;
                if (vm != null && !vm.IsSelected)
                {
                    var labelBorder = grid.FindName("LabelBorder") as Border;
                    if (labelBorder != null)
                    {
                        var hoverBrush = Application.Current.Resources["TextOnAccentFillColorSecondaryBrush"] as Microsoft.UI.Xaml.Media.Brush;
                        if (hoverBrush != null)
                        {
                            labelBorder.Background = hoverBrush;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts back the normal label background on exit, again skipping selected rows.
        /// </summary>
        private void ListViewItem_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid != null)
            {
                var vm = grid.DataContext as MSentEmailRowViewModel;
                if (vm != null && !vm.IsSelected)
                {
                    var labelBorder = grid.FindName("LabelBorder") as Border;
                    if (labelBorder != null)
                    {
                        var normalBrush = Application.Current.Resources["ControlFillColorQuarternaryBrush"] as Microsoft.UI.Xaml.Media.Brush;
                        if (normalBrush != null)
                        {
                            labelBorder.Background = normalBrush;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the enum's name matches the converter parameter exactly; for example, a
    /// mode named X with parameter "X" gives true, and a non-string parameter gives false.
    /// </summary>
    public class ModeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is EmailSelectorBarMode mode)
            {
                var str = parameter as string;
                if (str != null)
                {
                    return mode.ToString() == str;
                }
            }
            return false; // fallback
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only true maps back to a mode (Enum.TryParse, case-sensitive by default); false or a
            // name that does not parse returns UnsetValue instead of a mode.
            if (value is bool b && b)
            {
                var str = parameter as string;
                if (str != null && Enum.TryParse<EmailSelectorBarMode>(str, out var mode))
                {
                    return mode;
                }
            }
            return Microsoft.UI.Xaml.DependencyProperty.UnsetValue;
        }
    }

    public class EmailPageMediator : IEmailPageMediator
    {
        public List<IEmailMediatorClient> Clients => _clients;
        /// <summary>
        /// Clients are held by reference in order of registration; AddClient ignores null and
        /// duplicates.
        /// </summary>
        private List<IEmailMediatorClient> _clients = new List<IEmailMediatorClient>();

        public void AddClient(IEmailMediatorClient item)
        {
            if (item == null) return;
            if (!AlreadyExist(item))
            {
                _clients.Add(item);
            }
        }

        public void RemoveClient(IEmailMediatorClient item)
        {
            if (item == null) return;
            if (AlreadyExist(item))
            {
                _clients.Remove(item);
            }
        }

        public void RemoveAllClients()
        {
            _clients.Clear();
        }

        private bool AlreadyExist(IEmailMediatorClient item)
        {
            // Identity comparison, so an Equals override on a client cannot merge two distinct
            // clients.
            return _clients.Any(x => ReferenceEquals(x, item));
        }

        public void NotifyRecipientChanged(IEmailMediatorClient sender, IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
        {
            // Iterates a ToList copy, so a client that adds or removes clients while handling a
            // call does not change the list being enumerated; the sender never receives its own
            // notification.
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    child.RecipientChanged(accounts, selected);
                }
            }
        }

        public void NotifyAlertOccurs(IEmailMediatorClient sender, IEnumerable<EmailPageAlert> alerts)
        {
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    child.AlertOccurs(alerts);
                }
            }
        }

        public void NotifyClearAlerts(IEmailMediatorClient sender, IEnumerable<EmailPageAlert> alerts)
        {
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    // Only clients that also implement IEmailMediatorClientWithClearAlerts receive
                    // clear requests; the rest are skipped.
                    if (child is IEmailMediatorClientWithClearAlerts)
                    {
                        (child as IEmailMediatorClientWithClearAlerts).ClearAlerts(alerts);
                    }
                }
            }
        }

        public void NotifySelectedTemplateChanged(IEmailMediatorClient sender, string templateId)
        {
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    // Unlike the other Notify methods, this one reaches only clients that
                    // implement IEmailMediatorClientWithClearAlerts, even though
                    // SelectedTemplateChanged is part of IEmailMediatorClient.
                    if (child is IEmailMediatorClientWithClearAlerts)
                    {
                        child.SelectedTemplateChanged(templateId);
                    }
                }
            }
        }

        public void NotifyClearAlertsByAccountId(IEmailMediatorClient sender, string accountId)
        {
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    if (child is IEmailMediatorClientWithClearAlerts)
                    {
                        (child as IEmailMediatorClientWithClearAlerts).ClearAlertsByAccountId(accountId);
                    }
                }
            }
        }

        public void NotifyEmailTemplateListChanged(IEmailMediatorClient sender, string templateId, bool add)
        {
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    child.EmailTemplateListChanged(templateId, add);
                }
            }
        }

        public void NotifyEmailEdited(IEmailMediatorClient sender, string emailId, bool isDiscarded)
        {
            foreach (var child in _clients.ToList())
            {
                if (!ReferenceEquals(child, sender))
                {
                    // EmailPage handles this by removing the email from its list when isDiscarded
                    // is true.
                    child.EmailEdited(emailId, isDiscarded);
                }
            }
        }
    }
}
