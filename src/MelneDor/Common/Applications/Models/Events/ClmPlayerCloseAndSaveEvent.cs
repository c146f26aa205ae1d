/*
 * Prism event telling subscribers which presentation's player to close and save, whether it is
 * remote, and which find-presentation modes are active.
 */
using Prism.Events;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ClmPlayerCloseAndSaveParams
    {
        public string PresId { get; set; }
        public bool IsRemoteClm { get; set; }
        public bool IsPreventMediaLibraryNavigation { get; set; }
        public bool IsFindPresentationMode { get; set; }
        public bool IsPresentModeFindPresentationMode { get; set; }
		 /// <summary>
		 /// True when either find-presentation flag is set. It is computed on each read, so it
		 /// always matches the two flags; the constructor sets only the id and the remote flag,
		 /// leaving both find flags false.
		 /// </summary>
		 public bool IsAnyFindPresentationMode { get { return IsFindPresentationMode || IsPresentModeFindPresentationMode; } }
        public ClmPlayerCloseAndSaveParams(string presId, bool isRemoteClm)
        {
            PresId = presId;
            IsRemoteClm = isRemoteClm;
        }
    }

    public class ClmPlayerCloseAndSaveEvent : PubSubEvent<ClmPlayerCloseAndSaveParams>
    {
    }
}
