/*
 * Payload pairing an updating flag with a message text.
 */
namespace MelneDor.Common.Applications.Models
{
    public class UpdateProgressStatus
    {
        public bool IsUpdating { get; set; }
        public string Message { get; set; }
    }
}
