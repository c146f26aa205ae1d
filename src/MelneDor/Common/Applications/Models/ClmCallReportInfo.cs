/*
 * Plain settable holder of call and account ids, a remote meeting type string and three flags,
 * with no logic.
 */
namespace MelneDor.Common.Applications.Models
{
    public class ClmCallReportInfo
    {             
        public string CallId { get; set; }
        public string AccountId { get; set; }
        public string RemoteMeetingType { get; set; }
        public bool IsChildCall { get; set; }
        public bool IsSelectedCall { get; set; }
        public bool IsUniqueActivitiesCall { get; set; }
    }
}
