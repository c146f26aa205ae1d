using System;
using CommunityToolkit.Mvvm.Input;

using SeltaVo.Model.Library;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMGeneralPage : TortenexObservableObject
    {
        /// <summary>
        /// Set once by the static constructor and shared by every instance.
        /// </summary>
        private static string _copyrightSign;
        private readonly string _copyrightYear;
        private Metadata.GetUserInfoResult _userInfo;

        static VMGeneralPage()
		{
			_copyrightSign = "©";
		}

        public VMGeneralPage()
        {
            // The year is taken once when the page is built. A page kept open across New Year
            // keeps showing the earlier year.
            _copyrightYear = DateTime.Now.Year.ToString();
            // The null-conditional call leaves _userInfo null when no provider instance is
            // returned, instead of throwing here.
            _userInfo = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>()?.GetUserInfo();
        }

        public string LABEL_USERNAME
        {
            get
            {
                // Colons are stripped from the caption, so a catalog text of "Username:" is shown
                // as "Username".
                return MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_USER_NAME, MessageCatalogConstants.MSG_CAT_TABLET, "Username" ).Replace( ":", "" );
            }
        }

        public string LABEL_VAULT_NAME
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_VAULT_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Vault Name" );
            }
        }

        public string LABEL_VERSION
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_VERSION, MessageCatalogConstants.MSG_CAT_TABLET, "Version", "" );
            }
        }

        public string LABEL_ORGNAME
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault( "ORGANIZATION", MessageCatalogConstants.MSG_CAT_COMMON, "Organization" );
            }
        }

        public string LABEL_LOGLEVEL
        {
            get
            {
                // As with the username caption, the default "Log Level:" becomes "Log Level" after
                // the colon is removed.
                return MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_LOG_LEVEL, MessageCatalogConstants.MSG_CAT_TABLET, "Log Level:" ).Replace( ":", "" );
            }
        }
        public string CopyrightText
        {
            get
            {
                var vodString = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_COMMON_VOD, MessageCatalogConstants.MSG_CAT_COMMON, "Tortenex Systems, Inc." );
                var rightsString = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_ALL_RIGHTS_RESERVED, MessageCatalogConstants.MSG_CAT_TABLET, "All rights reserved." );
                // Example result: "© 2030 Tortenex Systems, Inc. All rights reserved." with the
                // year taken at construction.
                return $"{_copyrightSign} {_copyrightYear} {vodString} {rightsString}";
            }
        }

        /// <summary>
        /// Username, VaultName and OrgName return an empty string rather than null when the user
        /// info is missing, so bound text is never null.
        /// </summary>
        public string Username
        {
            get { return _userInfo?.userName ?? string.Empty; }
        }

        public string VaultName
        {
            get { return _userInfo?.tenantName ?? string.Empty; }
        }

        public string Version
        {
            get { return AppConst.VERSION_NUMBER; }
        }

        public string OrgName
        {
            get { return _userInfo?.organizationName ?? string.Empty; }
        }
    }
}
