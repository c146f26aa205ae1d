/*
 * Builds the reschedule validation path. Uri.EscapeDataString percent-encodes the start and end
 * times, so 10:00+02:00 is sent in the query as 10%3A00%2B02%3A00.
 */
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM.Requests;

public class EMEventRescheduleValidationRequest : GatewayRequest
{
    private readonly string _eventId;
    private readonly string _startTime;
    private readonly string _endTime;

    public EMEventRescheduleValidationRequest(string eventId, string startTime, string endTime)
    {
        _eventId = eventId;
        _startTime = startTime;
        _endTime = endTime;
    }

    public override string RelativePath =>
        $"events-management/events/{_eventId}/event-actions/reschedule?eventStartTime={Uri.EscapeDataString(_startTime)}&eventEndTime={Uri.EscapeDataString(_endTime)}";
}
