/*
 * Prism pub/sub event whose payload asks for a presentation to be presented remotely. The payload
 * carries the target presentation id, the slide index to start from, the originating presentation
 * id and the send-presentation view model, and subscribers receive it through the event
 * aggregator.
 */
using Prism.Events;

namespace Tortenex.CrmDesktop.ViewModels.Events
{
    public class OpenPresentRemotelyEvent : PubSubEvent<PresentRemotelyRequest>
    {

    }

    public class PresentRemotelyRequest
    {
        public string PresentationId { get; set; }
        public int StartIndex { get; set; }
        public string OriginatingPresentationId { get; set; }
        public Interfaces.ISendPresentationVM SendPresentationVM { get; set; }

        /// <summary>
        /// Copies each argument straight into its property without validation; the target
        /// parameters become PresentationId and StartIndex.
        /// </summary>
        public PresentRemotelyRequest(string targetPresentationId, int targetStartIndex, string originatingPresentationId, Interfaces.ISendPresentationVM sendPresentationVM)
        {
            PresentationId = targetPresentationId;
            StartIndex = targetStartIndex;
            OriginatingPresentationId = originatingPresentationId;
            SendPresentationVM = sendPresentationVM;
        }
    }
}
