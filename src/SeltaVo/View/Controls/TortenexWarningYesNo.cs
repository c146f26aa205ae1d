/*
 * Builds a Yes/No confirmation whose catalog labels fall back to "Yes" and "No". Yes takes the
 * left half and No the right; if noAction is omitted, No only closes the dialog.
 */
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Settings;
using System;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls
{
    public class TortenexWarningYesNo : TortenexWarning
    {
        public TortenexWarningYesNo(String msg, RoutedEventHandler action, RoutedEventHandler noAction = null) : base(msg,
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, "Common", "Yes"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, "Common", "No"), action, noAction)
        {

        }

    }
}
