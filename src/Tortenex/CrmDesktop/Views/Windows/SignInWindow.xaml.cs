/*
 * Hosts the sign-in view model in a fixed-size, non-resizable window that is centered on first
 * activation. It registers the tray icon against this window's handle. AppWindow changes are
 * forwarded to the view model's WindowMoved command. On close it cleans up the tray, app-init and
 * update services, and terminates the process when the close came through AppWindow.Closing.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using System;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Features;
using WinRT;
using WinUIEx;
using CommonServiceLocator;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Views.Windows
{
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Tortenex_CrmDesktop_ViewsVtableClasses.Tortenex_CrmDesktop_Views_Windows_DialogWindowWinRTTypeDetails))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
    public sealed partial class SignInWindow : WindowBase
    {
        private ILogInVM _DataContext;
        /// <summary>
        /// Set only by AppWindow.Closing; AfterClosed kills the process when it is true, after
        /// cleanup has run.
        /// </summary>
        private bool _forceExit = false;

        public SignInWindow(ILogInVM logInVM)
        {
            InitializeComponent();

           
            _DataContext = logInVM;

            this.IsMaximizable = false;
            this.IsResizable = false;
            SetMicaOrAcrylicBackdrop(isSet: true);
            Width = 400;
            Height = 516;

            this.SetIcon("VaultLogo.ico");

            this.Title = global::Tortenex.CrmDesktop.Common.Features.Universal.AppTitle;

            AppWindow.Closing += AppWindow_Closing;
        }

        private void AppWindow_Closing(AppWindow sender, AppWindowClosingEventArgs args)
        {
            _forceExit = true;
        }

        protected override void AfterWindowChanged(AppWindowChangedEventArgs appWindowChangedEventArgs)
        {
            base.AfterWindowChanged(appWindowChangedEventArgs);

            // Both the view model and its command may be null. ExecuteSafe runs on every AppWindow
            // change, not only on moves.
            _DataContext?.WindowMoved?.ExecuteSafe();
        }

        protected override void AfterFirstActivation()
        {
            base.AfterFirstActivation();
            this.CenterOnScreen();
            MainContent.DataContext = _DataContext; //We can't bind the window's DataContext in Windows.  That throws the set property may not be called from another thread Exception.  Even when no other thread is executing code.

            var trayService = ServiceLocator.Current.GetInstance<IWindowsTrayService>();
            // A missing tray service and a failed Initialize are both only logged, and the window
            // stays open without a tray icon. The bring-to-front command resolves the window
            // provider each time it runs, not at setup.
            if (trayService is null || !trayService.Initialize(WindowHandle, global::Tortenex.CrmDesktop.Common.Features.Universal.TrayIconStandardPathRelative, 
                    bringToFrontCmd: ReactiveCommand.Create(() => ServiceLocator.Current.GetInstance<ICrmWindowProvider>().BringRootToFront())))
            {
                ServiceLocator.Current.GetInstance<ILogWrapper> ().Error($"Failed to locate or initialize {nameof(IWindowsTrayService)}.");
            }
        }

        protected override void AfterClosed()
        {
            base.AfterClosed();
            // A failure while disposing services is logged and does not stop the process kill that
            // follows.
            try
            {
                ServiceLocator.Current.GetInstance<IWindowsTrayService>()?.Cleanup();
                ServiceLocator.Current.GetInstance<IAppInitService>()?.Dispose();
                ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.IUpdateService>()?.Dispose();
            }
            catch (Exception e)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>()?.Error(e);
            }
            
           if (_forceExit)
           {
               // Kill ends the process at once, so nothing after this point runs.
               System.Diagnostics.Process.GetCurrentProcess().Kill();
           }
        }
    }
}
