/*
 * Controls the call mode window. It can start, show and hide the window, stop getting a call, and
 * prepare for save-for-later. It ends the call asynchronously with an ExecResult.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;

namespace MelneDor.HostApp.Applications.ViewModels.Interfaces
{
    public interface ICallModeVM
    {
        bool IsShowing { get; set; }

        void StartCallModeWindow();

        /// <summary>
        /// isUserTriggered defaults to false, so only callers passing true mark a show or hide as
        /// user-triggered.
        /// </summary>
        void ShowCallModeWindow(bool isUserTriggered = false);

        void HideCallModeWindow(bool isUserTriggered = false);

        void StopGettingCall();

        void PrepForSave4Later();

        Task<ExecResult> EndCall(bool ignoreCallModeStatus = false);
    }
}
