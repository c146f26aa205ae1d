using System.Text.Json.Serialization;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Because .Net and Sales Cloud have slightly different serialization paradigms and expectations we have opted to serialize
    /// the Sales Cloud product with Json.Net while we use the default serialization mechanisms for the .Net product. To reconcile
    /// the differences in those 2 mechanisms we are using System.Text.Json intead of Json.Net on this object.
    /// </summary>
    public class MSUserAuthorizedResponse
    {
        /// <summary>
        /// Bound with System.Text.Json attributes; serializing with Newtonsoft would ignore these
        /// names.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("data")]
        public MSUserAuthorizedResponseData Data { get; set; }

        /// <summary>
        /// The "message" key maps to FailureMessage, so the C# name differs from the wire name.
        /// </summary>
        [JsonPropertyName("message")]
        public string FailureMessage { get; set; }

        /// <summary>
        /// Only status is required; data and failure message default to null.
        /// </summary>
        public MSUserAuthorizedResponse(string status, MSUserAuthorizedResponseData data = null, string failureMessage = null)
        {
            Status = status;
            Data = data;
            FailureMessage = failureMessage;
        }
    }

    /// <summary>
    /// Payload of the authorization check.
    /// </summary>
    public class MSUserAuthorizedResponseData
    {
        /// <summary>
        /// Non-nullable, so a missing key reads as false.
        /// </summary>
        [JsonPropertyName("graphApiAccessible")]
        public bool GraphApiAccessible {  get; set; }

        [JsonPropertyName("errorType")]
        public string ErrorType { get; set; }
    }
}
