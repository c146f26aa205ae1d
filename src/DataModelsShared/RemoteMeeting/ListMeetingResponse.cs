/*
 * An empty type with a parameterless constructor and no members to bind.
 */
namespace DataModelsShared.RemoteMeeting
{
    public class ListMeetingResponse
    {
        public ListMeetingResponse()
        {
        }
    }
}
