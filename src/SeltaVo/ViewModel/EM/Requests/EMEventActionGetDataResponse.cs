/*
 * Maps the gateway reply. Its data.childEventsToCancel flag stays null when the key is absent,
 * which keeps that case apart from false.
 */
using Newtonsoft.Json;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM.Requests;

public class EMEventActionGetDataResponse : GatewayResponse
{
    [JsonProperty("data")]
    public DataNode Data { get; set; } = new();

    public class DataNode
    {
        [JsonProperty("childEventsToCancel")]
        public bool? ChildEventsWillBeCanceled { get; set; }
    }
}
