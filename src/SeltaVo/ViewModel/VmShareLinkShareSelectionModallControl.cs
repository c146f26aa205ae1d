/*
 * Modal that lets the user share a link, either by copying it to the clipboard or by opening a QR
 * code modal. The constructor stores the URL and callbacks and puts the cancel text on the primary
 * button. It then asks the registered ISendPresentationDataService which sharing apps exist, to
 * decide which of the two commands are shown. Both commands close this modal first on success,
 * then hand control back through the caller's delegates.
 */
using System;
using System.Linq;
using System.Net.Mail;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using Windows.ApplicationModel.DataTransfer;
using SeltaVo.Settings;
using SeltaVo.Remoting;
using SeltaVo.Service;


namespace SeltaVo.ViewModel
{
    public class VmShareLinkShareSelectionModallControl : VmTortenexModalControl
    {
        public delegate void OnCloseDelegate(string sentVia);
        public delegate void ShowQrCodeModalDelegate();
        #region properties
        public ShowQrCodeModalDelegate ShowQrCodeCmdAction { get; set; }
        private readonly string _shareLinkURL;
        private readonly OnCloseDelegate _onClose;
        private RelayCommand _copyUrlCmd;
        /// <summary>
        /// The command is created on first read and reused, so bindings get the same instance.
        /// </summary>
        public RelayCommand CopyUrlCmd
        {
            get
            {
                if (_copyUrlCmd == null)
                {
                    _copyUrlCmd = new RelayCommand(copyUrlCmdAction);
                }
                return _copyUrlCmd;
            }
        }
        private RelayCommand _qrCodeCmd;
        public RelayCommand QrCodeCmd
        {
            get
            {
                if(_qrCodeCmd == null)
                {
                    _qrCodeCmd = new RelayCommand(qrCodeAction);
                }
                return _qrCodeCmd;
            }
        }
        public string CopyUrlLablel { get { return MessageManager.getMessageCatalogWithDefault("COPY_LINK_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Copy Link"); } }
        public string QrCodeLablel { get { return MessageManager.getMessageCatalogWithDefault("QR_CODE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "QR Code"); } }
        #endregion
        #region ishidden
        private bool _isQrCodeCmdVisible;
        public bool IsQrCodeCmdVisible
        {
            get
            {
                return _isQrCodeCmdVisible;
            }
            set
            {
                _isQrCodeCmdVisible = value;
                RaisePropertyChanged("IsQrCodeCmdVisible");
            }
        }
        private bool _isCopyUrlCmdVisible;
        public bool IsCopyUrlCmdVisible
        {
            get
            {
                return _isCopyUrlCmdVisible;
            }
            set
            {
                _isCopyUrlCmdVisible = value;
                RaisePropertyChanged("IsCopyUrlCmdVisible");
            }
        }
        #endregion
        /// <summary>
        /// Leaves the URL null and both command visibility flags false, since InitSharingApps is
        /// not called.
        /// </summary>
        public VmShareLinkShareSelectionModallControl() { }
        public VmShareLinkShareSelectionModallControl(string title, string cancelText, string shareLinkURL,  OnCloseDelegate onClose, ShowQrCodeModalDelegate showQrCode, PrimaryActionDelegate primaryAction)
        {
            Title = title;
            _shareLinkURL = shareLinkURL;
            _onClose = onClose;
            ShowQrCodeCmdAction = showQrCode;
            PrimaryBtnText = cancelText;
            PrimaryAction = primaryAction;
            InitSharingApps();
        }
        private void copyUrlCmdAction()
        {
            copyUrl();
        }
        private void qrCodeAction()
        {
            // Closing first means this modal's IsOpen is false and its WaitForClose task has
            // completed before the QR callback runs.
            Close();
            ShowQrCodeCmdAction?.Invoke();
        }
        private void copyUrl()
        {
            try
            {
                var dataPackage = new DataPackage();
                dataPackage.SetText(_shareLinkURL);
                // If setting the clipboard throws, Close and the callback are skipped and the
                // modal stays open; the exception is only logged.
                Clipboard.SetContent(dataPackage);

                Close();
                // The string passed tells the caller's close handler which share channel was used.
                _onClose?.Invoke("copy_url__v");
            }
            catch (Exception ex)
            {
                ActivityLog.updateActionLog("copyUrl", "call2__v", "Exception: " + ex.Message + " \n " + ex.StackTrace.ToString());
            }
        }
        private void InitSharingApps()
        {
            var appActions = ServiceLocator.Current.GetInstance<ISendPresentationDataService>().GetSharingApps();
            var isLinkApp = appActions.Contains(EngageLinkApps.App);
            var isBusinessMeeting = appActions.Contains(EngageLinkApps.Virtual_Meeting);

            // Example: with only Virtual_Meeting available, Copy Link is hidden and QR Code is
            // shown; with App available, both are shown.
            IsCopyUrlCmdVisible = isLinkApp;
            IsQrCodeCmdVisible = isLinkApp || isBusinessMeeting;
        }
    }
}
