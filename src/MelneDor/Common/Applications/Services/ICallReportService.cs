/*
 * Declares the contract for a call-reporting session. It covers starting call mode (online,
 * companion, offline or preview), ending it, recording the key messages shown with their thumbnail
 * paths, save-for-later state, and caching sent messages per call id. Most start and end
 * operations are asynchronous and report success as a bool. StartCallMode instead returns a
 * StartCallModeResult, so a caller can tell a missing media-library selection apart from other
 * failures.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Outcome of StartCallMode; the middle value marks the case where no media library is
    /// currently selected, and GeneralFail covers any other failure.
    /// </summary>
    public enum StartCallModeResult
    {
        Success,
        MediaLibraryNotCurrentlySelectedFail,
        GeneralFail
    }

    public interface ICallReportService
    {
        bool AreAllKeyMessagesAllowed{get;}

        bool IsCallModeEnabled { get; }

        bool IsCallModeEnding { get; }

        bool IsPreviewMode { get; }

        bool IsMediaPageFromAccounts { get; }
        void ClearMediaPageFromAccountsFlag();

        MCall ParentCall { get; }

        IReadOnlyList<MCall> ChildCalls { get; }

        List<MCallDetail> CallDetails { get; }

        string CallId { get; }
        /// <summary>
        /// Each entry pairs a recorded call key message with its thumbnail path, the same two
        /// values AddCallKeyMessage takes.
        /// </summary>
        List<(MCallKeyMessage callKeyMessage, string thumbnailPath)> CallKeyMessages { get; }

        bool IsSave4LaterAllowed { get; }

        bool IsSave4LaterCallActive { get; }

        MMultiChannelActivity Save4LaterMCA { get; }
        /// <summary>
        /// save4Later defaults to false, so a call with only a call id starts ordinary call mode.
        /// </summary>
        Task<StartCallModeResult> StartCallMode(string callId, bool save4Later = false);

        Task<bool> CompanionStartCallMode(string callId, bool save4Later = false);

        Task<bool> StartPreviewMode();

        Task<bool> EndPreviewMode();

        /// <summary>
        /// The offline start takes the account name, parent and child call info, a minimum display
        /// order and the product, segmentation and allowed-product restriction strings as separate
        /// arguments.
        /// </summary>
        Task<bool> StartCallModeOffline(string accountName,
            ClmCallReportInfo parentCallInfo, int minimumDisplayOrder,
            string restricted_Product_Names_vod__x, string segmentations_vod__x,
            string tsf_Allowed_Products_vod__x, string allowed_Products_vod__c, List<ClmCallReportInfo> childCallInfo,
            bool triggerNavigation);

        Task<bool> StartAccountModeOffline(string accountId, string accountObjectTypeId, string defaultCallRecType, Dictionary<string, object> parameters);

        Task AddCallKeyMessage(MCallKeyMessage callKeyMessage, string thumbnailPath);

        Task<bool> EndCallMode();

        bool StartSaveForLater(string presentationId);

        bool IsKeyMessageAllowed(LogicalKeyMessage keyMessage);

        string GetKeyMessageRestrictionMessage(LogicalKeyMessage keyMessage, LogicalPresentation presentation);

        int GetNextCallKeyMessageOrder();
        bool AppIsQuitting { get; set; }

        bool IsSameCallId(string callId);

        int MinimumDisplayOrder { get; }

        void AfterCallReportSave();

        void CacheSentMessageForLocalCall(sent_message__v sentMessage, string callId);

        void ClearCachedSentMessages(string callId = "");
        void InitRemoteClmService(IRemoteClmService remoteClmService);
        void AddRemoteClmSentMessage(sent_message__v sentMessage);

        // Determine if account selection modal needs to be displayed
        bool NeedsSelectAccount();

        Task CheckChildAccountAndUpdateParams(string accountId, Dictionary<string, object> parameters, IModalHost modalHost);

        Task UpdateRestrictedProducts();
    }
}
