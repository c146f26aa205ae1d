/*
 * Decides whether a presenter view opens when a slideshow starts, by combining an explicit
 * request, an app setting, the screen count and the log entry point of the session.
 */
using ClmPlayer.View.Controls;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;

namespace ClmPlayer.Utils
{
    public class PresenterViewOpener : IPresenterViewOpener
    {
        private ISlideshowMirrorSource _slideshowMirrorSource;
        private IAppSettingsService _appSettings;
        private IAppStateProvider _appState;
        private ICallReportService _callReport;

        public PresenterViewOpener(ISlideshowMirrorSource slideshowMirrorSource, IAppSettingsService appSettings, IAppStateProvider appState, ICallReportService callReport)
        {
            _slideshowMirrorSource = slideshowMirrorSource;
            _appSettings = appSettings;
            _appState = appState;
            _callReport = callReport;
        }


        /// <summary>
        /// Without an explicit request the setting is required, and then more than one screen is
        /// enough. With Default, the setting on and one screen, the result is true only when the
        /// session started from the presenter-view entry point.
        /// </summary>
        public bool ShouldOpen(ClmInitialPresenterViewState initialState, bool isSingleScreen)
        {
            bool alwaysOpenPresenterViewSettings = _appSettings.AppSettingsProvider.AlwaysStartPresenterView;
            bool isOnPresenterViewLogEntry = RunTimeInfo.EngageLogEntryPointStart == EngageLogEntryPoint.PresenterView;

            // An explicit request always wins. Open means yes and DoNotOpen means no, whatever the
            // settings or screen count.
            if (initialState != ClmInitialPresenterViewState.Default)
                return initialState == ClmInitialPresenterViewState.Open;

            if (!alwaysOpenPresenterViewSettings)
                return false;

            if (!isSingleScreen)
                return true;
            
            if(isOnPresenterViewLogEntry)
                return true;

            return false;
        }

        /// <summary>
        /// Only the slideshow reference is dropped; the settings, state and report services stay
        /// held.
        /// </summary>
        public void CleanUp()
        {
            _slideshowMirrorSource = null;
        }
    }
}
