using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using SeltaVo.View.HomePage.WidgetTypes;
using SeltaVo.View.Utility;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed class HPZoomTileAlert : UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private CancellationTokenSource _cts;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private HPRecordCountWidget HPCntWidget;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private ProgressRing PrgRing;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;
        
        public HPZoomTileAlert()
        {
            this.InitializeComponent();
        }
        public void StartProgressRing()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            _ = StartProgressRingAfterDelayAsync(TimeSpan.FromSeconds(3.2), _cts.Token);
        }
        private async Task StartProgressRingAfterDelayAsync(TimeSpan delay, CancellationToken token)
        {
            try
            {
                await Task.Delay(delay, token);

                this.HPCntWidget.Visibility = Visibility.Visible;
                this.PrgRing.Visibility = Visibility.Visible;
                this.PrgRing.IsActive = true;
            }
            catch (TaskCanceledException)
            {
            }
        }
        public void StopProgressRing()
        {
            _cts?.Cancel();

            this.PrgRing.IsActive = false;
            this.PrgRing.Visibility = Visibility.Collapsed;
            this.HPCntWidget.Visibility = Visibility.Visible;
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/HomePage/HPZoomTileAlert.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                this.HPCntWidget = target.As<global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget>();
                break;
            case 3:
                this.PrgRing = target.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>();
                break;
            default:
                break;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }
    }
}
