/*
 * Prism event asking for a jump to a slide. It carries the target presentation, the start index,
 * the presentation the request came from and whether it is remote.
 */
using Prism.Events;
using MelneDor.Common.Storage;

namespace MelneDor.Common.Applications.Models.Events
{
    public class GoToSlideEvent : PubSubEvent<GoToSlideRequest>
    {

    }

    public class GoToSlideRequest
    {
        public string PresentationId { get; private set; }

        public int StartIndex { get; private set; }

        public string OriginatingPresentationId { get; private set; }

        public bool IsRemoteClm { get; private set; }

        /// <summary>
        /// The target parameters are stored as PresentationId and StartIndex; all four values are
        /// fixed once the request is built.
        /// </summary>
        public GoToSlideRequest(string targetPresentationId, int targetStartIndex, string originatingPresentationId, bool isRemoteClm)
        {
            PresentationId = targetPresentationId;
            StartIndex = targetStartIndex;
            OriginatingPresentationId = originatingPresentationId;
            IsRemoteClm = isRemoteClm;
        }
    }
}
