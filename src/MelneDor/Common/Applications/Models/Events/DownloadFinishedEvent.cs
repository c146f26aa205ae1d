/*
 * Prism event for a finished download, carrying the presentation ids and a key message id. The key
 * message id is fixed by the constructor, while the id list can still be replaced afterwards.
 */
using Prism.Events;
using System.Collections.Generic;

namespace MelneDor.Common.Applications.Models.Events
{
    public class DownloadFinishedEvent : PubSubEvent<DownloadFinishedRequest>
    {

    }

    public class DownloadFinishedRequest
    {
        public List<string> PresentationIds { get; set; }

        public string KeyMessageId { get; private set; }

        public DownloadFinishedRequest(List<string> presentationIds, string keyMessageId)
        {
            PresentationIds = presentationIds;
            KeyMessageId = keyMessageId;
        }
    }
}
