/*
 * Opens a borderless, transparent share-link window on the UI thread, connects a VMShareLinkWindow
 * view model to it, and starts sharing the supplied properties. ShowDialog resolves services from
 * the service locator and passes them to Create. Create builds the window, gives the view model
 * its container and data context, calls Share, then shortens the window when the view model
 * reports a link share. Prompts and errors go through the window provider and are parented to this
 * window or, when it has no handle, to the media library window. ShareLinkProperties carries a
 * link, user id and call id as link-type share properties with no presentation content.
 */
using Microsoft.Graphics.Display;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Windows;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using WinRT;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Features;

namespace Tortenex.CrmDesktop.Views.Windows
{
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Tortenex_CrmDesktop_ViewsVtableClasses.Tortenex_CrmDesktop_Views_Windows_DialogWindowWinRTTypeDetails))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
    public partial class ShareLinkWindow : WindowBase, ISendPresentationWindowContainer
    {
        /// <summary>
        /// Sizes the window to 450 by 382 and uses the overlapped presenter. It is attached to the
        /// parent only when one is given. With no frame and a transparent background, the XAML
        /// content draws all of the visible chrome.
        /// </summary>
        public ShareLinkWindow(WindowBase parentWindow) : base()
        {
            InitializeComponent();
            Width = 450;
            Height = 382;
            ChangePresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.Overlapped);

            if (parentWindow != null)
            {
                SetOwner(parentWindow, true, true);
            }

            SetWindowBackgroundTransparent();

            this.WindowStyle = Windows.WindowStyle.None;
        }

        public void SetDataContext(ISendPresentationVM dc)
        {
            MainBorder.DataContext = dc;
        }

        /// <summary>
        /// The flag is set inside the UI-thread delegate right after Show, so true means the window
        /// was created and shown, not that the share finished.
        /// </summary>
        public async static Task<bool> ShowDialog(IShareProperties shareLinkProps, WindowBase parentWindow)
        {
            var dialogResult = false;

            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
            {
                var sendPresentationWindow = Create(ServiceLocator.Current.GetInstance<IMessageService>(), ServiceLocator.Current.GetInstance<ILogWrapper>(),
                   ServiceLocator.Current.GetInstance<IFileSystemService>(), shareLinkProps, parentWindow);

                if (sendPresentationWindow != null)
                {
                    sendPresentationWindow.Show();
                    dialogResult = true;
                }
            });

            return dialogResult;
        }

        private static ShareLinkWindow Create(IMessageService messageService, ILogWrapper logger, IFileSystemService fileSystemService,
            IShareProperties presProps, WindowBase parentWindow)
        {
            var sendPresentationWindow = new ShareLinkWindow(parentWindow);

            // The order is container, then data context, then Share, so the view model already has
            // its window and is bound when sharing starts.
            var sendPresentationVMControl = new VMShareLinkWindow(messageService, ServiceLocator.Current.GetInstance<ISettingsService>(), logger, fileSystemService);
            sendPresentationVMControl.InitParentWindowContainer(sendPresentationWindow);

            sendPresentationWindow.SetDataContext(sendPresentationVMControl);

            sendPresentationVMControl.Share(presProps);

            // A link share uses the shorter 300-unit height instead of the 382 set in the
            // constructor.
            if (sendPresentationVMControl.SharePresentationControlVM.IsShareLink)
            {
                sendPresentationWindow.Height = 300;
            }

            return sendPresentationWindow;
        }

        public void CloseSendPresentationWindow(bool isCancelled)
        {
                Close();
        }

        /// <summary>
        /// After closing, focus returns to the media library window when the locator resolves one
        /// that is a XAML Window.
        /// </summary>
        protected override void AfterClosed()
        {
            base.AfterClosed();
           
            if((ServiceLocator.Current.GetInstance<IMediaLibraryWindow>() as Window) is Window mediaLibraryWindow)
            {
                mediaLibraryWindow.Activate();
            }
        }

        /// <summary>
        /// Pointer presses within 40 units of the top of the sender are marked handled so they stop
        /// routing further.
        /// </summary>
        private void MainGrid_MouseLeftButtonDown(object sender, PointerRoutedEventArgs pointerRoutedEventArgs)
        {
            if (sender is UIElement element)
            {
                if (pointerRoutedEventArgs.GetCurrentPoint(element).Position.Y < 40)
                {
                    try
                    {
                    }
                    finally
                    {
                        pointerRoutedEventArgs.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The prompt task is not awaited (warning 4014 is suppressed), so this returns before the
        /// user dismisses the error.
        /// </summary>
        public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Default)
        {
            UserPromptInfo userPromptInfo = new UserPromptInfo(title, message, okButton);
#pragma warning disable 4014
            ServiceLocator.Current.GetInstance<ICrmWindowProvider>().ShowUserPromptWindowDeprecated(userPromptInfo, PromptOrErrorParentWindow, dialogSize);
#pragma warning restore 4014
        }

        /// <summary>
        /// Returns true only for ContentDialogResult.Primary; any other result, including
        /// dismissal, gives false.
        /// </summary>
        public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Default)
        {
            UserPromptInfo userPromptInfo = new UserPromptInfo(title, message,
                                                                cancelButton, okButton,
                                                                null, null);

            var res = await ServiceLocator.Current.GetInstance<ICrmWindowProvider>().ShowUserPromptWindowDeprecated(userPromptInfo, PromptOrErrorParentWindow, dialogSize);
            return res == ContentDialogResult.Primary;
        }

        /// <summary>
        /// A WindowHandle of 0 means this window has no native handle, so prompts are parented to
        /// the media library window instead. That lookup yields null when the resolved service is
        /// not a WindowBase.
        /// </summary>
        private WindowBase PromptOrErrorParentWindow
        {
            get
            {
                if (WindowHandle == 0)
                    return ServiceLocator.Current.GetInstance<IMediaLibraryWindow>() as WindowBase;

                return this;
            }
        }
    }

    /// <summary>
    /// Link-only share properties: there is no presentation, slides or key messages, the thumbnail
    /// path is empty, and the send type is always Link.
    /// </summary>
    public class ShareLinkProperties : IShareProperties
    {
        string _shareLink;
        string _userId;
        string _callId;

        public ShareLinkProperties(string link, string userId, string callId)
        {
            _shareLink = link;
            _userId = userId;
            _callId = callId;
        }

        public LogicalPresentation Presentation => null;

        /// <summary>
        /// Each read returns a new empty list, so items a caller adds are not kept.
        /// </summary>
        public IList<LogicalKeyMessage> AllKeyMessages => new List<LogicalKeyMessage>();

        public IList<LogicalPresentationSlide> Slides => new List<LogicalPresentationSlide>();

        public string ThumbnailPath => string.Empty;

        public SendPresentationType SendType => SendPresentationType.Link;

        public bool IsWebsitePresentation => false;

        public string Link => _shareLink;
        public string CallId => _callId;
        public string UserId => _userId;
    }
}
