/*
 * Empty marker payload; only the event type itself carries meaning.
 */
namespace MelneDor.HostApp.Applications.Models
{
    public class StartScreenSharing
    {
    }
}
