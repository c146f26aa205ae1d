/*
 * Payload naming which presentation the stop request concerns.
 */
namespace MelneDor.HostApp.Applications.Models
{
    public class StopScreenSharing
    {
        public string PresentationId { get; set; }
    }
}
