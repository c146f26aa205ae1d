/*
 * Kinds of record id a call report can be started from, with Unknown as the zero value.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum StartCallReportIdType
{
    Unknown,
    Account,
    Address,
    Call,
    CallObjective,
    ChildAccount,
    EMEvent,
    MedicalEvent,
    MedicalInquiry,
    MedicalInquiryFF,
    AccountPlan,
    CallDiscussionAccountTactic
}
