/*
 * Hosts a month's VMDetailsForMonth and flips its IsChecked flag on each tap. The view model comes
 * either from the second constructor, which sets it as DataContext right after
 * InitializeComponent, or from a DataContext a parent supplies. A nested automation peer exposes
 * the control to accessibility tools as a control element, under a name built from that month.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.Contacts;
using Windows.ApplicationModel.Email;
using Windows.Security.Cryptography;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using WinRT;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class AccountOverviewExpander : UserControl
    {
        public AccountOverviewExpander()
        {
            InitializeComponent();
        }

        public AccountOverviewExpander(ViewModel.Account.Overview.VMDetailsForMonth vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void AccountOverviewSummary_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The hard cast needs DataContext to be a VMDetailsForMonth; any other type throws
            // here, and a null DataContext fails on the next line.
            var vm = (ViewModel.Account.Overview.VMDetailsForMonth)DataContext;
            vm.IsChecked = !vm.IsChecked;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AccountOverviewExpanderAutomationPeer(this);
        }

        private class AccountOverviewExpanderAutomationPeer : FrameworkElementAutomationPeer
        {
            AccountOverviewExpander _expander;

            public AccountOverviewExpanderAutomationPeer(AccountOverviewExpander userControl) : base(userControl)
            {
                _expander = userControl;
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }

            protected override string GetItemTypeCore()
            {
                return "AccountOverviewExpander";
            }

            protected override string GetNameCore()
            {
                var vm = _expander.DataContext as ViewModel.Account.Overview.VMDetailsForMonth;
                string monthInfo = string.Empty;
                if(vm != null)
                {
                    // MonthInfo is formatted with the pattern MM-yyyy, a two-digit month then a
                    // four-digit year; without a view model the name ends after "Expander for "
                    // with nothing appended.
                    monthInfo = vm.MonthInfo.ToString("MM-yyyy");
                }
                return $"Expander for {monthInfo}";
            }
        }
    }
}
