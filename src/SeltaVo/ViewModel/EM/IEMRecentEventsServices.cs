/*
 * Async lookups of recent events, either for an attendee by object type and id with an optional
 * topic, or for a speaker.
 */
using System.Threading.Tasks;

namespace SeltaVo.ViewModel.EM;

public interface IEMAttendeeRecentEventsService
{
    Task<EMAttendeeRecentEventsResponse> GetRecentEventsForAttendeeAsync(string eventId, string objectType, string objectId, string topicId = null);
}

public interface IEMSpeakerRecentEventsService
{
    Task<EMSpeakerRecentEventsResponse> GetRecentEventsForSpeakerAsync(string eventId, string speakerId);
}
