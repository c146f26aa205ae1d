/*
 * Gives CLM content the session, server and call data it needs, implementing IDataUtils. The
 * session id and server URL are fixed at construction. The current presentation, key message and
 * content kind come from delegates supplied by the owner. Call data is fetched from
 * ICallReportService through the ServiceLocator on every read, so results follow whichever call is
 * current at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;

namespace ClmPlayer.Utils
{
    public class DataUtils : IDataUtils
    {
        private readonly string _sessionId;
        private readonly string _serverUrl;
        private readonly GetCurrentPresentationDelegate _getCurrentPresentation;
        private readonly GetCurrentKeyMessageDelegate _getCurrentKeyMessage;
        private readonly IsLegacyCRMContentDelegate _isLegacyCRMContent;
        private readonly IsVaultCRMContentDelegate _isVaultCRMContent;

        public bool IsGroupUniqueCall
        {
            get
            {
                // A missing service, a missing parent call or a null flag yields false.
                var groupVals = ServiceLocator.Current.GetInstance<ICallReportService>()?.ParentCall?.zvod_unique_group_activities__v;

                return groupVals ?? false;
            }
        }

        public IEnumerable<string> ChildCallIds
        {
            get
            {
                // If the service is not registered, this returns an empty list. Otherwise the ids
                // are projected lazily and read only when enumerated.
                return ServiceLocator.Current.GetInstance<ICallReportService>()?.ChildCalls.Select(x => x.id) ?? new List<string>();
            }
        }

        public List<MCall> ApprovedEmailCalls
        {
            get
            {
                // The HashSet keeps the parent call from appearing twice if it is also among the
                // child calls, as judged by MCall equality.
                var approvedEmailCallsData = new HashSet<MCall>();
                var callService = ServiceLocator.Current.GetInstance<ICallReportService>();

                if (callService?.ParentCall != null)
                {
                    approvedEmailCallsData.Add(callService.ParentCall);
                }

                if (callService != null && callService.ChildCalls.Count > 0) 
                {
                    approvedEmailCallsData.UnionWith(callService.ChildCalls);
                }
                // Only calls with a non-blank account that differs, ignoring case, from
                // location_id__v are kept. A call with account "A1" and location "a1" is dropped.
                return approvedEmailCallsData.Where(c => !string.IsNullOrWhiteSpace(c.account__v) && !c.account__v.Equals(c.location_id__v, System.StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public bool IsLegacyCRMContent
        {
            get
            {
                // The delegate must be supplied. With a null delegate, the null result cannot be
                // cast to bool and the getter throws InvalidOperationException.
                return (bool)_isLegacyCRMContent?.Invoke();
            }
        }

        public bool IsVaultCRMContent
        {
            get
            {
                return (bool)_isVaultCRMContent?.Invoke();
            }
        }

        public DataUtils(
            string sessionId,
            string serverUrl,
            GetCurrentPresentationDelegate getCurrentPresentation,
            GetCurrentKeyMessageDelegate getCurrentKeyMessage,
            IsLegacyCRMContentDelegate isLegacyCRMContent,
            IsVaultCRMContentDelegate isVaultCRMContent
            )
        {
            _sessionId = sessionId;
            _serverUrl = serverUrl;
            _getCurrentPresentation = getCurrentPresentation;
            _getCurrentKeyMessage = getCurrentKeyMessage;
            _isLegacyCRMContent = isLegacyCRMContent;
            _isVaultCRMContent = isVaultCRMContent;
        }
        public string GetSessionId()
        {
            return _sessionId;
        }
        public string GetServerUrl()
        {
            return _serverUrl;
        }
        /// <summary>
        /// Null when no ICallReportService is available.
        /// </summary>
        public string GetCallReportId() => ServiceLocator.Current.GetInstance<ICallReportService>()?.CallId ?? null;

        public LogicalPresentation GetCurrentPresentation()
        {
            // Null when no delegate was supplied.
            return _getCurrentPresentation?.Invoke();
        }

        public LogicalKeyMessage GetCurrentKeyMessage()
        {
            return _getCurrentKeyMessage?.Invoke();
        }

        public delegate LogicalPresentation GetCurrentPresentationDelegate();

        public delegate LogicalKeyMessage GetCurrentKeyMessageDelegate();

        public delegate bool IsLegacyCRMContentDelegate();

        public delegate bool IsVaultCRMContentDelegate();
    }
}
