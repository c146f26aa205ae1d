/*
 * Builds the gateway path that fetches primary-action data for a named action on an event, always
 * adding platform=Windows to the query.
 */
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM.Requests;

public class EMEventActionGetDataRequest : GatewayRequest
{
    private readonly string _eventId;
    private readonly string _actionName;

    public EMEventActionGetDataRequest(string eventId, string actionName)
    {
        _eventId = eventId;
        _actionName = actionName;
    }

    public override string RelativePath =>
        $"events-management/events/{_eventId}/event-actions/{_actionName}/primary-action?platform=Windows";
}
