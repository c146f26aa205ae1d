/*
 * Shows a message with a single OK button whose label comes from the message catalog, falling back
 * to "Ok". Each constructor passes a null cancel label to TortenexWarning, so no second button is
 * built and OK sits in the right-hand column. The optional action runs after OK has hidden the
 * dialog, receiving as its sender the object given to Show.
 */
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Settings;
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Controls
{
    public class TortenexMessageOK : TortenexWarning
    {
        internal TortenexMessageOK(String msg) : base(msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            null, null, null)
        {

        }

        internal TortenexMessageOK(string title, String msg) : base(title, msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            null, null, null, null)
        {
        }
        internal TortenexMessageOK(string title, String msg, bool okBtnAccent, DialogSize dialogSize) : base(title, msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            null, null, null, null, okBtnAccent, dialogSize)
        {
        }

        internal TortenexMessageOK(String msg, RoutedEventHandler action) : base(msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            null, action, null)
        {
        }
        internal TortenexMessageOK(String msg, RoutedEventHandler action, RoutedEventHandler cancel) : base(msg, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, "Common", "Ok"),
            null, action, cancel)
        {
        }

        /// <summary>
        /// Builds an OK-only dialog and awaits it until it closes. The sender is stored in the
        /// dialog's Tag, which is where a click handler would read it.
        /// </summary>
        public static async Task ShowMessage(String msg, object sender)
        {
            TortenexMessageOK vmok = new TortenexMessageOK(msg);
            await vmok.Show(sender);
        }
    }
}
