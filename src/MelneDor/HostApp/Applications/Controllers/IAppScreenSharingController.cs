/*
 * Contract for a disposable screen-sharing controller. It can be shown with start or join meeting
 * flags, activated, brought to front or closed, and it starts a share of a window handle with an
 * initial present-mode state, reporting back the sound and video options and the shared handle.
 */
using System;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.Controllers {
    public interface IAppScreenSharingController : IDisposable {
        Task Show(bool startMeetingWorkflow, bool joinMeetingWorkflow);
        void Close();
        void OnActivated();
        bool BringToFront();
        void StartNewShare(IntPtr windowId, CLM_PLAYER_WINDOW_STATE initialShareStatePresentMode, bool isShareSoundEnabled = false, bool isOptimizeVideoEnabled = false);
        bool GetIsShareSoundEnabled();
        bool GetIsOptimizeVideoEnabled();
        IntPtr GetSharedWindowId();
    }
}
