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
    public sealed class AccountOverviewSummary : UserControl, System.ComponentModel.INotifyPropertyChanged, IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.UserControl SummaryCtrl;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Grid OverViewMonthGrid;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.ItemsControl OverviewItemCtl;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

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
            UpdateMaxSummaryWidth();
        }

        private void UpdateMaxSummaryWidth()
        {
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

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/Controls/AccountOverview/AccountOverviewSummary.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 1:
                this.SummaryCtrl = (Microsoft.UI.Xaml.Controls.UserControl)((global::System.Object)target);
                break;
            case 3:
                this.OverViewMonthGrid = (Microsoft.UI.Xaml.Controls.Grid)((global::System.Object)target);
                break;
            case 4:
                this.OverviewItemCtl = (Microsoft.UI.Xaml.Controls.ItemsControl)((global::System.Object)target);
                ((global::Microsoft.UI.Xaml.FrameworkElement)target).SizeChanged += this.ItemsControl_SizeChanged;
                ((global::Microsoft.UI.Xaml.FrameworkElement)target).LayoutUpdated += this.ItemsControl_LayoutUpdated;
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
