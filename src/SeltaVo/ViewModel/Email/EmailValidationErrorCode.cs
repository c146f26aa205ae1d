namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The checks an email can fail before it is sent (EmailValidationResult.Errors).
    /// </summary>
    public enum EmailValidationErrorCode
    {
        ApprovedDocumentNotFound,
        ApprovedDocumentExpired,
        ApprovedDocumentNewVersionAvailable,
        FragmentExpired,
        FragmentNotAllowed,
        NoAccessToCall,
        ProductOrDetailGroupNotInMySetup
    }
}
