using Tortenex.CrmDesktop.Common.Extensions;
namespace SeltaVo.Model
{
    public enum SurveyTargetType
    {
        [DescriptionEnumValue("Account")]
        CRM,
        [DescriptionEnumValue("Presentation")]
        CLM,
        [DescriptionEnumValue("Suggestion")]
        Suggestion,
        [DescriptionEnumValue("Call")]
        Call,
        // Kinds of survey target the SeltaVo survey code sets and tests on MSurveyTarget
        // (SurveyUtils, OverlayController, VMCallSurveyTargets, VMSurveyTarget, VSurveyTargetPage,
        // SurveyTargetExecutionPage, SurveyButtonVisibilityConverter).
        SIMPLE,
        ADHOC_SUGGESTION,
        Survey,
        RecurringSurvey,
        Coaching,
        AnonymousResponse,
        Json,
        eUnknown
    };
}
