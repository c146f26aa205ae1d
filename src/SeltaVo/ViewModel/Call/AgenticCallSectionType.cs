/*
 * Kinds of sections an agentic call layout can contain, with Separator among them.
 */
namespace SeltaVo.ViewModel.Call;

public enum AgenticCallSectionType
{
    CallHeader,
    Attendees,
    CallText,
    Expenses,
    ClmDetails,
    Samples,
    CallDetails,
    CallKeyMessages,
    Separator,
    CallCommercialInsights
}
