/*
 * Holds validation output: error codes in the order they were added, a list of fragment ids, and
 * the id of a newer approved document version when one is found.
 */
using System.Collections.Generic;

namespace SeltaVo.ViewModel.Email
{
    public class EmailValidationResult
    {
        public List<EmailValidationErrorCode> Errors { get; } = new List<EmailValidationErrorCode>();
        public List<string> UnavailableFragmentIds { get; } = new List<string>();
        public string LatestAvailableApprovedDocumentId { get; set; }
    }
}
