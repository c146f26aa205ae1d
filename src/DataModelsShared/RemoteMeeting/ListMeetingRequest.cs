/*
 * An empty type with only a parameterless constructor; it carries no data.
 */
namespace DataModelsShared.RemoteMeeting
{
    public class ListMeetingRequest
    {
        public ListMeetingRequest()
        {
        }
    }
}
