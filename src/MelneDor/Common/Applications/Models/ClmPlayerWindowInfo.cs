using MelneDor.Common.Applications.Resources;

namespace MelneDor.Common.Applications.Models
{
    /// <summary>
    /// Window handle plus its requested starting mode. PresentationId can be set after
    /// construction.
    /// </summary>
    public class ClmPlayerWindowInfo
    {
        public nint WindowId { get; }

        /// <summary>
        /// Only used if the window mode should be something other than <see cref="CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE"/>
        /// on initial start.
        /// </summary>
        public CLM_PLAYER_WINDOW_STATE PresentMode { get; }
        
        public string PresentationId { get; set; }

        public ClmPlayerWindowInfo(nint windowId, CLM_PLAYER_WINDOW_STATE presentMode = CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE)
        {
            WindowId = windowId;
            PresentMode = presentMode;
        }
    }
}
