/*
 * Maps the reschedule validation reply. childRescheduleWarning lands in a nullable flag, so a
 * missing key reads as null, not false.
 */
using Newtonsoft.Json;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.EM.Requests;

public class EMEventRescheduleValidationResponse : GatewayResponse
{
    [JsonProperty("data")]
    public DataNode Data { get; set; } = new();

    public class DataNode
    {
        [JsonProperty("childRescheduleWarning")]
        public bool? ChildEventsWillBeRescheduled { get; set; }
    }
}
