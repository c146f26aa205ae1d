/*
 * Describes the gateway call that applies one action to one event. Both ids go into the path, the
 * body object is posted, and the timeout is set to 60 seconds.
 */
using System.Net.Http;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM.Requests;

public class EMEventActionApplyRequest : GatewayRequest
{
    private readonly string _eventId;
    private readonly string _actionId;
    private readonly EMEventActionApplyBody _body;

    public EMEventActionApplyRequest(string eventId, string actionId, EMEventActionApplyBody body)
    {
        _eventId = eventId;
        _actionId = actionId;
        _body = body;
    }

    public override string RelativePath =>
        $"events-management/events/{_eventId}/event-actions/{_actionId}";

    public override HttpMethod Method => HttpMethod.Post;

    protected override object Body => _body;

    public override TimeSpan Timeout => TimeSpan.FromSeconds(60);
}
