/*
 * Builds a titled dialog with Continue and Cancel labels from CommonMessageManager. The action
 * runs after Continue and noAction after Cancel, each once the dialog has been hidden.
 */
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Settings;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls
{
    public class TortenexWarningContinueCancel : TortenexWarning
    {
        /// <summary>
        /// The trailing null is msg2, so no extra lines are shown under the message.
        /// </summary>
        public TortenexWarningContinueCancel(string title, string msg, RoutedEventHandler action, RoutedEventHandler noAction) : base(title, msg,
            CommonMessageManager.ContinueMessage, CommonMessageManager.CancelMessage, action, noAction, null)
        {

        }

    }
}
