/*
 * Maps installer error codes to messages for the user. Each known code is paired with a
 * message-catalog key and fallback text, and a lookup asks the message manager for the catalog
 * text, using that fallback when needed. Unknown codes resolve to the default entry, and blank
 * codes return an empty string. A shared instance is resolved lazily from the service locator.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Settings;

namespace SeltaVo.Utils
{
    public class InstallerErrorCodeHandler : IInstallerErrorCodeHandler
    {
        private readonly ITortenexMessageManager _messageManager;
        /// <summary>
        /// Filled once by the constructor with four entries, keyed by the code constants below.
        /// </summary>
        private readonly Dictionary<string, InstallerErrorMessage> _errors = new();
        
        public const string DefaultErrorCode = "10001";
        public const string DownloadErrorCode = "10002";
        public const string UnZipErrorCode = "10003";
        public const string VmiErrorCode = "10004";

        public InstallerErrorCodeHandler(ITortenexMessageManager messageManager)
        {
            _errors.Add(DefaultErrorCode, new InstallerErrorMessage(MessageCatalogConstants.MSG_WINMODERN_INSTALL_LOAD_FAILED_MESSAGE, "Failed to install or update Vault CRM application."));
            _errors.Add(DownloadErrorCode, new InstallerErrorMessage(MessageCatalogConstants.MSG_WINMODERN_INSTALLER_DOWNLOAD_ERROR, "Failed to download zip file."));
            _errors.Add(UnZipErrorCode,new InstallerErrorMessage(MessageCatalogConstants.MSG_WINMODERN_INSTALLER_UNZIP_FAILED, "Exception trying to unzip the downloaded file."));
            _errors.Add(VmiErrorCode, new InstallerErrorMessage(MessageCatalogConstants.MSG_WINMODERN_VMI_INSTALL_FAILED, "Failed to install TortenexBridgeInterface."));
            _messageManager = messageManager;
        }
        
        public static  IInstallerErrorCodeHandler Instance => lazy.Value;
        
        /// <summary>
        /// Lazy&lt;T&gt; runs the service-locator lookup once, on the first Instance read; every
        /// later read returns the same object.
        /// </summary>
        private static readonly Lazy<IInstallerErrorCodeHandler> lazy = new(() => CommonServiceLocator.ServiceLocator.Current.GetInstance<IInstallerErrorCodeHandler>());

        public string GetErrorMessage(string errorCode)
        {
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                return string.Empty;
            }

            // For example, "99999" is not in the table, so it resolves to 10001 and yields the
            // general install-failure message.
            if (!_errors.ContainsKey(errorCode))
            {
                errorCode = DefaultErrorCode;
            }

            var message = _errors[errorCode];
            return _messageManager.GetMessageCatalogWithDefault(message.ErrorCode, MessageCatalogConstants.MSG_CAT_WINMODERN, message.DefaultErrorMessage);
        }

        /// <summary>
        /// ErrorCode here holds the message-catalog key, not the numeric installer code that was
        /// used to look it up.
        /// </summary>
        public class InstallerErrorMessage
        {
            public string ErrorCode { get; }
            public string DefaultErrorMessage { get; }

            public InstallerErrorMessage(string catalogMessageCode, string defaultErrorMessage)
            {
                ErrorCode = catalogMessageCode;
                DefaultErrorMessage = defaultErrorMessage;
            }
        }
    }
}
