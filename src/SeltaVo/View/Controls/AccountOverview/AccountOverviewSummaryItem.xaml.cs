/*
 * A user control for one VMMonthSummaryItem whose nested automation peer builds its accessible
 * name from the item in DataContext each time the accessibility tree asks for it.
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
    public sealed partial class AccountOverviewSummaryItem : UserControl
    {
        public AccountOverviewSummaryItem()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AccountOverviewSummaryItemAutomationPeer(this);
        }

        private class AccountOverviewSummaryItemAutomationPeer : FrameworkElementAutomationPeer
        {
            AccountOverviewSummaryItem _expander;

            public AccountOverviewSummaryItemAutomationPeer(AccountOverviewSummaryItem userControl) : base(userControl)
            {
                _expander = userControl;
            }

            protected override bool IsControlElementCore()
            {
                // Returning true keeps the control in the control view of the automation tree, so
                // screen readers list it as an element.
                return true;
            }

            protected override string GetItemTypeCore()
            {
                return "AccountOverviewSummaryItem";
            }

            protected override string GetNameCore()
            {
                // A soft cast is used, so a missing or different DataContext falls back to the
                // base name instead of throwing. With AutomationType X and Count 3 the name reads
                // "Summary Item: X - 3".
                var vm = _expander.DataContext as ViewModel.Account.Overview.VMMonthSummaryItem;
                if (vm == null)
                {
                    return base.GetNameCore();
                }
                return $"Summary Item: {vm.AutomationType} - {vm.Count}";
            }
        }
    }
}
