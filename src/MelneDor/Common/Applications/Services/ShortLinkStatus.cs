/*
 * Result codes for creating a short link. There is one success value, and failures cover
 * presentation approval, document validity, missing record types, upload, presentation creation,
 * ISI/PI checks, FLS validation, URL generation, an empty CDN path, sent-from platform and a
 * remote CLM session error.
 */
namespace MelneDor.Common.Applications.Services
{
    public enum ShortLinkStatus
    {
        Success,
        ErrorPresentationNotApproved,
        ErrorInvalidDocument,
        ErrorUnknown,
        ErrorContentVodRecordTypeNull,
        ErrorRemoteMeetingInviteLinkVodRecordTypeNull,
        ErrorSentMessageUploadFailed,
        ErrorPresentationCreationFailed,
        ErrorISIPIAssociationFailed,
        ErrorISIPIDocumentExpired,
        ErrorISIPIStatusVerificationFailure,
        ErrorFLSValidationFailed,
        ErrorURLGenerationFailed,
        ErrorCDNPathEmpty,
        ErrorInvalidSentFromPlatform,
        RemoteClmCreateSessionError
    }
}
