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
        Call
    };
}
