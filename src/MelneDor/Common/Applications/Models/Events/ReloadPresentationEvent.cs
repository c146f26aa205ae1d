/*
 * Prism event asking for a presentation to be reloaded, carrying its id and an optional document
 * id.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ReloadPresentationEvent : PubSubEvent<ReloadPresentationRequest>
    {

    }

    public class ReloadPresentationRequest
    {
        public string PresentationId { get; set; }
        public string DocumentId { get; set; }

        /// <summary>
        /// Passing only presId leaves DocumentId null.
        /// </summary>
        public ReloadPresentationRequest(string presId, string documentId = null)
        {
            PresentationId = presId;
            DocumentId = documentId;
        }
    }
}
