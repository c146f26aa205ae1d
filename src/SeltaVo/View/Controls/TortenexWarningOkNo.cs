/*
 * Builds a two-button confirmation whose OK and No labels come from the message catalog's
 * MSG_CAT_COMMON category, with uppercase fallbacks. The action runs after OK and noAction after
 * No, each once the dialog has been hidden.
 */
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Settings;
using System;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls
{
    public class TortenexWarningOkNo : TortenexWarning
    {
        public TortenexWarningOkNo(String msg, RoutedEventHandler action, RoutedEventHandler noAction) : base(msg,
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "NO"), action, noAction)
        {

        }

    }
}
