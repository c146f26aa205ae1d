/*
 * Shows a template id and the chosen account's email and name inside an email tab, with buttons
 * that send or clear alerts through the tab's mediator. The tab supplies both the account and the
 * mediator. UpdateUI copies account details into a private view model whose getters add a label in
 * front of each value. The three alert handlers stop with a message when the mediator or the
 * account is missing.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Collections.Generic;
using SeltaVo.DataAccess;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.EM;
using SeltaVo.View.Email;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using WinRT;


namespace SeltaVo.View.Controls.Email
{
    public sealed partial class ViewTemplate : UserControl
    {
        private EmailTabItem _parentTab;
        private VMViewTemplate _vm;
        private List<EmailPageAlert> testAlerts = new List<EmailPageAlert>();
        /// <summary>
        /// The view model must exist before UpdateUI, because the ShowAccount properties write
        /// straight into it; parentTab must not be null.
        /// </summary>
        public ViewTemplate(EmailTabItem parentTab, string templateId)
        {
            this._parentTab = parentTab;
            _vm = new VMViewTemplate();
            // A null id becomes empty, so the label reads "Template id = " with nothing after it.
            _vm.ShowId = templateId ?? string.Empty;
            UpdateUI(_parentTab.Account);
            this.DataContext = _vm;
            this.InitializeComponent();
        }

        public void UpdateUI(AccountEmailInfo acct)
        {
            // Both values are reset first, so a null account, or one with no Account, shows empty
            // values instead of the previous ones.
            this.ShowAccountEmail = string.Empty;
            this.ShowAccountName = string.Empty;
            if (acct != null)
            {
                this.ShowAccountEmail = acct.SelectedEmail?.Email ?? string.Empty;
                if (acct.Account != null)
                {
                    this.ShowAccountName = acct.Account.formatted_name__v;
                }
            }
        }

        /// <summary>
        /// Passes through to the view model, which raises the change notice that the bound text
        /// needs.
        /// </summary>
        public string ShowAccountEmail
        {
            set { _vm.ShowAccountEmail = value; }
            get { return _vm.ShowAccountEmail; }
        }

        public string ShowAccountName
        {
            set { _vm.ShowAccountName = value; }
            get { return _vm.ShowAccountName; }
        }

        private void SendErrorButton(object sender, TappedRoutedEventArgs e)
        {
            if (_parentTab.EmailMediator == null || _parentTab.Account == null)
            {
                TortenexMessageOK.ShowMessage("Probably there is no selected account in RecipientPanel", sender);
                return;
            }
            //send errors
            testAlerts =  new List<EmailPageAlert>();
            // Reads Account.Account.id, so it assumes the inner Account is set even though only
            // the outer one was checked.
            EmailPageAlert AP0 = new EmailPageAlert(_parentTab.Account.Account.id, "This is error 1234 - Need Admin to fix this problem." , EmailAlertLevel.Error);
            testAlerts.Add(AP0);
            AP0 = new EmailPageAlert(_parentTab.Account.Account.id, "This is just a warning. Take it easy (will be removed in ClearOneError)", EmailAlertLevel.Warning);
            testAlerts.Add(AP0);
            AP0 = new EmailPageAlert(_parentTab.Account.Account.id, "This is the 3rd test", EmailAlertLevel.Warning);
            testAlerts.Add(AP0);
            AP0 = new EmailPageAlert(_parentTab.Account.Account.id, "This is the 4th test (will be removed in ClearOneError)", EmailAlertLevel.Error);
            testAlerts.Add(AP0);
            _parentTab.EmailMediator.NotifyAlertOccurs(_parentTab, testAlerts);
        }

        private void ViewTemplateMainGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes the account details each time the grid loads; a tab that was not active
            // missed the updates made in RecipientChanged.
            UpdateUI(_parentTab.Account);
        }

        /// <summary>
        /// Like SendErrorButton, these two handlers stop with a message when the mediator or
        /// account is missing.
        /// </summary>
        private void ClearAllErrors(object sender, TappedRoutedEventArgs e)
        {
            if (_parentTab.EmailMediator == null || _parentTab.Account == null)
            {
                TortenexMessageOK.ShowMessage("Probably there is no selected account in RecipientPanel", sender);
                return;
            }
            // Asks the mediator to clear every alert filed under this account id.
            _parentTab.EmailMediator.NotifyClearAlertsByAccountId(_parentTab, _parentTab.Account.Account.id);
        }

        private void ClearOneError(object sender, TappedRoutedEventArgs e)
        {
            if (_parentTab.EmailMediator == null || _parentTab.Account == null)
            {
                TortenexMessageOK.ShowMessage("Probably there is no selected account in RecipientPanel", sender);
                return;
            }
            //send errors
            testAlerts = new List<EmailPageAlert>();
            EmailPageAlert AP0 = new EmailPageAlert(_parentTab.Account.Account.id, "This is just a warning. Take it easy (will be removed in ClearOneError)", EmailAlertLevel.Warning);
            testAlerts.Add(AP0);
            AP0 = new EmailPageAlert(_parentTab.Account.Account.id, "This is the 4th test (will be removed in ClearOneError)", EmailAlertLevel.Error);
            testAlerts.Add(AP0);
            _parentTab.EmailMediator.NotifyClearAlerts(_parentTab, testAlerts);
        }


        /// <summary>
        /// Holds the raw values; each getter puts a fixed label in front of its value and each
        /// setter raises the matching change notice.
        /// </summary>
        private class VMViewTemplate : TortenexObservableObject
        {
            private string _templateId;
            private string _selectedEmail;
            private string _accountName;

            public string ShowId
            { get { return "Template id = " + _templateId; } set { _templateId = value; RaisePropertyChanged("ShowId"); } }
            public string ShowAccountEmail
            { get { return "Email Address = " + _selectedEmail; } set { _selectedEmail = value; RaisePropertyChanged("ShowAccountEmail"); } }
            public string ShowAccountName
            { get { return "Account Name = " + _accountName; } set { _accountName = value; RaisePropertyChanged("ShowAccountName"); } }
        }
    }
}
