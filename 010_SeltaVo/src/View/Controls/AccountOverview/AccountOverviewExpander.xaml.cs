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
    public sealed class AccountOverviewExpander : UserControl, IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Grid TopPanel;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.TextBlock Header;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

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
                    monthInfo = vm.MonthInfo.ToString("MM-yyyy");
                }
                return $"Expander for {monthInfo}";
            }
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/Controls/AccountOverview/AccountOverviewExpander.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                this.TopPanel = (Microsoft.UI.Xaml.Controls.Grid)((global::System.Object)target);
                break;
            case 3:
                ((global::Microsoft.UI.Xaml.UIElement)target).Tapped += this.AccountOverviewSummary_Tapped;
                break;
            case 4:
                this.Header = (Microsoft.UI.Xaml.Controls.TextBlock)((global::System.Object)target);
                break;
            default:
                break;
            }
            this._contentLoaded = true;
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}
