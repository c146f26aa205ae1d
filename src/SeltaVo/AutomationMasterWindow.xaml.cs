/*
 * Provides a XAML window whose shared copy is created on first use. It also satisfies
 * IMediaLibraryWindow by passing that interface's Close on to the window's own Close.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo
{
    public sealed partial class AutomationMasterWindow : Window, IMediaLibraryWindow
    {
        public bool AllowClose { get; set; } = true;

        public AutomationMasterWindow()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Lazy builds the window only when Instance is first read, and by default does so
        /// thread-safely so callers get the same window.
        /// </summary>
        private static readonly Lazy<AutomationMasterWindow> _lazy = new Lazy<AutomationMasterWindow>(() =>
        {
            return new AutomationMasterWindow();
        });
        public static AutomationMasterWindow Instance => _lazy.Value;
        public async Task<bool> CloseAppAsync()
        {
            return true;
        }
        void IMediaLibraryWindow.Close()
        {
            Close();
        }

    }
}
