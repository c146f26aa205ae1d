/*
 * Implements ICallModeVM with no behavior: IsShowing always reads false, every window and call
 * request does nothing, and EndCall returns Failure without prompting.
 */
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Applications.Views;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.HostApp.Presentation.Views;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models.Events;
using Prism.Events;
namespace MelneDor.HostApp.Applications.ViewModels
{
    public class ClientCallModeVM : ICallModeVM
    {
        /// <summary>
        /// The setter discards what is assigned, so the getter keeps returning false.
        /// </summary>
        public bool IsShowing { get { return false; } set { } }
        public void StartCallModeWindow() { }
        public void ShowCallModeWindow(bool isUserTriggered = false) { }
        public void HideCallModeWindow(bool isUserTriggered = false) { }
        public void StopGettingCall() { }
        public void PrepForSave4Later() { }
        /// <summary>
        /// There is no await, so the task completes at once with Failure for either argument value.
        /// </summary>
        public async Task<ExecResult> EndCall(bool ignoreCallModeStatus = false)
        {
            return ExecResult.Failure;
        }
    }
}
