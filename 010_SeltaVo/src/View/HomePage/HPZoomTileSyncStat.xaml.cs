using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed class HPZoomTileSyncStat : UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private DataTemplate NoPendingChangesIcon;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private DataTemplate PendingChangesIcon;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private DataTemplate ErrorIcon;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private DataTemplate SyncWarnIcon;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Button btnSync;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Button btnSyncErrors;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

        public HPZoomTileSyncStat()
        {
            this.InitializeComponent();
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/HomePage/HPZoomTileSyncStat.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                this.NoPendingChangesIcon = target.As<global::Microsoft.UI.Xaml.DataTemplate>();
                break;
            case 3:
                this.PendingChangesIcon = target.As<global::Microsoft.UI.Xaml.DataTemplate>();
                break;
            case 4:
                this.ErrorIcon = target.As<global::Microsoft.UI.Xaml.DataTemplate>();
                break;
            case 5:
                this.SyncWarnIcon = target.As<global::Microsoft.UI.Xaml.DataTemplate>();
                break;
            case 10:
                this.btnSync = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                break;
            case 11:
                this.btnSyncErrors = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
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
