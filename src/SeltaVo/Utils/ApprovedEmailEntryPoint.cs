/*
 * Values follow position, so NullEmailEntryPoint is 0 and the default, and
 * WholesalerOrderNotification is 17. Inserting a member shifts every later number.
 */
namespace SeltaVo.Utils
{
    public enum ApprovedEmailEntryPoint
    {
        NullEmailEntryPoint,
        MyAccounts,
        AccountDetail,
        CLM,
        CALL,
        MedicalInquiry,
        Case,
        Suggestions,
        ReceiptEmail,
        RemoteMeeting,
        EventManagement,
        DoubleOptIn,
        MedicalEvent,
        MyInsights,
        EMPreviewEmailTemplate,
        MSTeams,
        Email,
        WholesalerOrderNotification
    }
}
