/*
 * Publishes the current rendered width of the OverviewItemCtl element as MaxSummaryWidth. Both the
 * SizeChanged and LayoutUpdated handlers run UpdateMaxSummaryWidth, which copies that width across
 * once it is nonzero. The value lives in a dependency property with a default of 500, and the CLR
 * setter also raises PropertyChanged for INotifyPropertyChanged listeners. A nested automation
 * peer gives the control the fixed accessible name "Summary".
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
    public sealed partial class AccountOverviewSummary : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty MaxSummaryWidthProperty = DependencyProperty.Register("MaxSummaryWidth", typeof(double), typeof(AccountOverviewSummary), new PropertyMetadata(500d));

        public AccountOverviewSummary()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AccountOverviewSummaryAutomationPeer(this);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers PropertyChanged is null, so nothing is raised.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public double MaxSummaryWidth
        {
            get { return (double)GetValue(MaxSummaryWidthProperty); }
            set
            {
                // Only this setter raises PropertyChanged; a value written straight through
                // SetValue or by a binding updates the dependency property without that
                // notification.
                SetValue(MaxSummaryWidthProperty, value);
                NotifyPropertyChanged("MaxSummaryWidth");
            }
        }

        private void ItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMaxSummaryWidth();
        }

        private void ItemsControl_LayoutUpdated(object sender, object e)
        {
            // LayoutUpdated can fire after a layout pass in which this element's size did not
            // change, so the width is also picked up when SizeChanged does not fire.
            UpdateMaxSummaryWidth();
        }

        private void UpdateMaxSummaryWidth()
        {
            // Before the first layout pass ActualWidth is 0; skipping that keeps the 500 default
            // or the last real width instead of collapsing the value to zero.
            if(this.OverviewItemCtl.ActualWidth == 0)
            {
                return;
            }
            MaxSummaryWidth = this.OverviewItemCtl.ActualWidth;
        }

        private class AccountOverviewSummaryAutomationPeer : FrameworkElementAutomationPeer
        {
            AccountOverviewSummary _expander;

            public AccountOverviewSummaryAutomationPeer(AccountOverviewSummary userControl) : base(userControl)
            {
                _expander = userControl;
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }

            protected override string GetItemTypeCore()
            {
                return "AccountOverviewSummary";
            }

            protected override string GetNameCore()
            {
                return "Summary";
            }
        }
    }
}
