/*
 * Settable parameter bag for a slide navigation request, filled either through setters after the
 * empty constructor or through the constructor that sets five common values.
 */
using Tortenex.CrmDesktop.Common.Features;

namespace MelneDor.HostApp.Applications.Models
{
    public class GoToSlideParameters
    {
        public int StartIndex { get; set; }
        public bool ShareOnZoom { get; set; }
        public ClmPresentState PresentState { get; set; }
        public string OriginatingPresId { get; set; }
        public bool IsFindPresentationMode { get; set; }
        public bool IsPresentModeFindPresentationMode { get; set; }
        public bool FromReload { get; set; }
        public bool IgnoreAutoLaunchSetting { get; set; }

        public GoToSlideParameters()
        {
        }

        /// <summary>
        /// This constructor leaves IsFindPresentationMode, IsPresentModeFindPresentationMode and
        /// IgnoreAutoLaunchSetting false; OriginatingPresId defaults to an empty string here but
        /// stays null after the parameterless constructor, so readers may see either.
        /// </summary>
        public GoToSlideParameters(int startIndex, bool shareOnZoom, ClmPresentState presentState,
            string originatingPresId = "", bool fromReload = false)
        {
            StartIndex = startIndex;
            ShareOnZoom = shareOnZoom;
            PresentState = presentState;
            OriginatingPresId = originatingPresId;
            FromReload = fromReload;
        }
    }
}
