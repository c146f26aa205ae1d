/*
 * Prism event that carries a presentation id together with its player edit mode.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ClmPlayerEditModeInfo
    {
        public string PresId { get; set; }
        public ClmPlayerEditMode EditMode { get; set; }
    }

    public class ClmPlayerEditModeEvent : PubSubEvent<ClmPlayerEditModeInfo>
    {
    }
}
