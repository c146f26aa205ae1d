/*
 * Names the approved-document object and its status field. fldStatusString maps each Status value
 * to its stored status string, and any unlisted value maps to an empty string.
 */
namespace SeltaVo.Repository.EM
{
    public class ApprovedDocumentSchema : GenericSchema
    {
        public const string name = "approved_document__v";

        public const string fldApprovedDocumentStatus = "approved_document_status__v";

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
