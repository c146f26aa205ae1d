/*
 * Holds the IDs of a meeting or call plus a password, derives from them which host operation to
 * begin, and publishes MeetingContextChangedEvent when it is overlaid or cleared. Create builds an
 * instance marked Success. An overlay copies all five values from another IMeetingContext, and
 * ClearMeetingAndCallIds resets the IDs and publishes at once.
 */
using System.Security.Cryptography;
using BitFaster.Caching;
using CommonServiceLocator;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models.Events;


namespace MelneDor.Common.Parameters
{
    public class MeetingContext : ParametersBase, IMeetingContext
    {
        public string MeetingId { get; private set; }
        public string CallId { get; private set; }
        public string RemoteMeetingId { get; private set; }
        public string Password { get; private set; }

        public string TortenexMeetingId {get; private set;}

        /// <summary>
        /// Null or a non-IMeetingContext source is ignored without a log; the base Overlay still
        /// marks this object Success and publishes. deepOverlay is not used.
        /// </summary>
        protected override void OverlayInner(IParameters newParams, bool deepOverlay)
        {
            if (newParams == null)
            {
                return;
            }

            IMeetingContext ctx = newParams as IMeetingContext;
            if (ctx == null)
            {
                return;
            }

            // All five values are copied even when null, so an overlay can clear IDs.
            CallId = ctx.CallId;
            MeetingId = ctx.MeetingId;
            RemoteMeetingId = ctx.RemoteMeetingId;
            Password = ctx.Password;
            TortenexMeetingId = ctx.TortenexMeetingId;
        }

        public MeetingContext()
        {
        }

        public static IMeetingContext Create(string meetingId, string callId, string remoteMeetingId, string password, string tortenexMeetingId)
        {
            // Success lets the result pass the status check when it is used as an overlay source.
            IMeetingContext v = new MeetingContext()
            {
                MeetingId = meetingId,
                CallId = callId,
                RemoteMeetingId = remoteMeetingId,
                Password = password,
                TortenexMeetingId = tortenexMeetingId,
                ParsingStatus = HostAppExecutionParamsParsingStatus.Success
            };
            return v;
        }

        public HostOperationType OperationType
        {
            get
            {
                // MeetingId decides before CallId. Both empty gives Invalid; MeetingId "" with
                // CallId "c1" gives BeginRemoteCall; any MeetingId gives BeginRemoteMeeting
                // whatever CallId holds. RemoteMeetingId is not consulted.
                if (string.IsNullOrEmpty(MeetingId) && string.IsNullOrEmpty(CallId))
                {
                    return HostOperationType.Invalid;
                }

                if (string.IsNullOrEmpty(MeetingId))
                {
                    return HostOperationType.BeginRemoteCall;
                }
                return HostOperationType.BeginRemoteMeeting;
            }
        }

        public void ClearMeetingAndCallIds()
        {
            // RemoteMeetingId and Password are kept. OperationType becomes Invalid, and
            // ParsingStatus is left unchanged.
            MeetingId = null;
            CallId = null;
            TortenexMeetingId = null;
            PublishEvent();
        }

        protected override void PublishEvent(){
            // The aggregator is resolved through the service locator on each publish.
            var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.GetEvent<MeetingContextChangedEvent>().Publish(this);
        }
    }
}
