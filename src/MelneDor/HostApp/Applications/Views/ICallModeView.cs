/*
 * Contract for the call mode view; ResetCoordinates is the only member callers can reach through
 * it.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Models;
using MelneDor.Common.Applications.Utils;
using Colors = Microsoft.UI.Colors;
using MelneDor.Common.Wrappers.ZoomSdk;
using static MelneDor.HostApp.Applications.Models.RemoteMeetingModel;
using Microsoft.UI.Xaml.Media.Imaging;
using MelneDor.HostApp.Supporting.Helpers;

namespace MelneDor.HostApp.Applications.Views
{
    public interface ICallModeView
    {
        /// <summary>
        /// Takes no arguments, so the implementation decides which coordinates it resets to.
        /// </summary>
        void ResetCoordinates();

    }

}
