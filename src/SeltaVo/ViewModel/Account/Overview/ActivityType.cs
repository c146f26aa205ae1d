/*
 * Enumerates the activity kinds of an account overview. Call has the default value zero, and Blank
 * is the last member.
 */
namespace SeltaVo.ViewModel.Account.Overview
{
    public enum ActivityType
    {
        Call,
        ApprovedEmail,
        MultiChannel,
        MedicalInquiry,
        MedicalEvent,
        Order, // sample order
        InventoryMonitoring,
        Publication,
        ClinicalTrial,
        Marketing,
        Case,
        OutboundAttempt,
        Blank
    }
}
