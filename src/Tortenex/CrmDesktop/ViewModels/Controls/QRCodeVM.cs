/*
 * Backs a modal that shows a share link as a QR code together with the name of what is being
 * shared. The constructor fills the fixed labels and wires the close command. Init then receives
 * the share properties and the link, and Close hands control back to the send-flow container.
 * Errors from Init and Close are logged through the wrapper and not rethrown.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Infrastructure;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Settings;
using MelneDor.Common.Applications.Services;

namespace Tortenex.CrmDesktop.ViewModels.Controls
{
    public class QRCodeVM : BindableBaseThreadSafe, IQRCodeVM
    {
        /// <summary>
        /// The container supporting the flow control for send flow
        /// </summary>
        private ISendPresentationContainer _container;

        /// <summary>
        /// The message service
        /// </summary>
        private IMessageService _messageService;

        /// <summary>
        /// The logger
        /// </summary>
        private ILogWrapper _logger;

        /// <summary>
        /// Encapsulates the once Share properties
        /// </summary>
        private IShareProperties _presProps;

        private string _shortLink;

        private string _mainLabel;
        private string _presNameLabel;
        private string _closeLabel;

        /// <summary>
        /// The short url of the presentation/remote meeting
        /// </summary>
        public string QRCodeURL
        {
            get { return _shortLink; }
            // Set only by Init.
            private set { SetProperty(ref _shortLink, value); }
        }

        public QRCodeVM(ISendPresentationContainer container, IMessageService messageService, ILogWrapper logger)
        {
            _container = container;
            _messageService = messageService;
            _logger = logger;

            // These labels are read once at construction and are not refreshed afterwards.
            MainLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_MEETING_QR_CODE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "QR Code");
            CloseLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");

            // The lambda starts Close without awaiting it; Close catches and logs its own
            // exceptions.
            CloseCommand = new RelayCommand(() => Close());
        }

        /// <summary>
        /// Close the current modal by notifying the SendPresentationVM.
        /// </summary>
        public async Task Close()
        {
            try
            {
                // Any exception from the container is logged below, and Close then completes
                // normally.
                await _container.OnModalClose(SendPresentationOpenNext.Nothing);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return;
            }
        }

        /// <summary>
        /// Initialize the viewmodel
        /// </summary>
        /// <param name="presProps">The share properties of the presentation or link</param>
        public void Init(IShareProperties presProps, string shortLink)
        {
            try
            {
                _presProps = presProps;
                // The link is stored before the switch, so QRCodeURL is set even if reading the
                // name below throws.
                QRCodeURL = shortLink;

                // A Presentation share shows the presentation's name and a Link share shows the
                // link text itself; any other send type leaves PresNameLabel unchanged.
                switch (_presProps.SendType)
                {
                    case SendPresentationType.Presentation:
                        PresNameLabel = _presProps.Presentation.Name;
                        break;
                    case SendPresentationType.Link:
                        PresNameLabel = _presProps.Link!;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, for example from a null Presentation, are logged and swallowed, so
                // Init always returns normally to its caller.
                _logger.Error(ex);
            }
        }

        public void OnClose()
        {
            // No resources are held object so cleanup is not required
        }

        public string MainLabel
        {
            get
            {
                return _mainLabel;
            }
            set
            {
                SetProperty(ref _mainLabel, value);
            }
        }

        public string PresNameLabel
        {
            get
            {
                return _presNameLabel;
            }
            set
            {
                SetProperty(ref _presNameLabel, value);
            }
        }

        public string CloseLabel
        {
            get
            {
                return _closeLabel;
            }
            set
            {
                SetProperty(ref _closeLabel, value);
            }
        }

        public System.Windows.Input.ICommand CloseCommand { get; }
    }
}
