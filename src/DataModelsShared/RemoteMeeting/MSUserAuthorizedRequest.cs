using System.Text.Json.Serialization;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Builds the request object in the format expected by the user-authorized APIs.
    /// <br/>
    /// <br/>
    /// Because .Net and Sales Cloud have slightly different serialization paradigms and expectations we have opted to serialize
    /// the Sales Cloud product with Json.Net while we use the default serialization mechanisms for the .Net product. To reconcile
    /// the differences in those 2 mechanisms we are using System.Text.Json intead of Json.Net on this object.
    /// </summary>
    public class MSUserAuthorizedRequest
    {
        /// <summary>
        /// System.Text.Json attributes; Newtonsoft ignores them and would use the property names
        /// instead.
        /// </summary>
        [JsonPropertyName("sfSession")]
        public string SfSession { get; set; }

        /// <summary>
        /// A real bool here, so it serializes as true or false, not as text.
        /// </summary>
        [JsonPropertyName("isProduction")]
        public bool IsProduction { get; set; }

        /// <summary>
        /// Parameters share the property names, so this-qualification is required or the
        /// assignments would target the parameters themselves.
        /// </summary>
        public MSUserAuthorizedRequest(string SfSession, bool IsProduction)
        {
            this.SfSession = SfSession;
            this.IsProduction = IsProduction;
        }
    }
}
