/*
 * Names the CLM presentation object with its status and content channel fields. fldStatusString
 * maps approved and staged to stored status strings, and any other value maps to an empty string.
 */
namespace SeltaVo.Repository.EM
{
    public class CLMPresentationSchema : GenericSchema
    {
        public const string name = "clm_presentation__v";

        public const string fldCLMPresentationStatus = "clm_presentation_status__v";
        public const string fldContentChannel = "content_channel__v";

        public static string fldStatusString(Status status)
        {
            return status switch
            {
                Status.approved => "approved__v",
                Status.staged => "staged__v",
                _ => "",
            };
        }
        public enum Status
        {
            approved,
            staged,
        }
    }
}
