using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Settings;
using System;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Dialogs with OK, or with OK and Cancel, using localized labels.
    /// </summary>
    public class TortenexWarningOKCancel : TortenexWarning
    {
        /// <summary>
        /// A null cancel label gives only the OK button, placed in the right column; without an
        /// action OK only closes the dialog.
        /// </summary>
        internal TortenexWarningOKCancel(String msg, RoutedEventHandler action = null) : base(msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            null, action, null)
        {

        }
        internal TortenexWarningOKCancel(String msg, RoutedEventHandler action, RoutedEventHandler cancel) : base(msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, "Common", "Cancel"), action, cancel)
        {

        }

        //        This is the constructor that passes in a list       
        internal TortenexWarningOKCancel(String msg, String msg2, RoutedEventHandler action, RoutedEventHandler cancel) : base(msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, "Common", "Cancel"), action, cancel, msg2)
        {

        }
    }
}
