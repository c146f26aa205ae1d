/*
 * Declares the HPCR surface: an initialized flag, an observable for bring-to-front requests, and
 * async operations for call reports, media launch, key messages, navigation, Teams invites and
 * sync errors. InitializeHPCR takes optional arguments and returns a success flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.Model;

namespace SeltaVo.Service
{
    // Interface for HPCR service
    public interface IHpcrService
    {
        bool IsHpcrInitialized { get; }

        IObservable<bool> BringToFrontRequested { get; }

        void BringToFront();

        Task OnMSAuthResponse(AppActivationTarget dialogTarget);

        Task<bool> CLMCallFinished();
        Task<bool> TriggerLaunchMedia();

        Task<bool> SaveCurrentCallReport(bool closeCall);

        /// <summary>
        /// entityIds defaults to null, so callers may omit the entity set.
        /// </summary>
        Task AddCallKeyMessageAsync(MCallKeyMessage callKeyMessage, string thumbnailPath, HashSet<string> entityIds = null);


        Task<bool> InitializeHPCR( string arguments = null);
        Task NavigateToCallReport(string callid);

        Task<bool> StartCallModeForMeeting(string callId);

        Task NavigateToChildEntity(string entityId);

        /// <summary>
        /// triggerNavigation defaults to true.
        /// </summary>
        Task CreateCallReportAndLaunchMedia(string objectTypeId, Dictionary<string, object> initParams,
            bool triggerNavigation = true);

        bool CanSendMSTeamInviteEmail();

        void OpenMSTeamsAE();

        Task ClearSyncErrors();
    }
}
