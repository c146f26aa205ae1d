using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using SeltaVo.Localization;

namespace SeltaVo.View.EM.Materials
{
    /// <summary>
    /// A spinner w/ cancel button to start downloading a bunch of attachments
    /// </summary>
    public sealed partial class SpinnerDialog : ContentDialog
    {
        public SpinnerDialog(String title)
        {
            this.InitializeComponent();
            this.Title = title;
            // The secondary button acts as Cancel; the caller decides what cancelling does from
            // the dialog result.
            this.SecondaryButtonText = CommonMessageManager.CancelMessage;
        }

        public void DisableCancel()
        {
            // Used once the work can no longer be stopped; the dialog then only closes from code.
            this.IsSecondaryButtonEnabled = false;
        }
    }
}
