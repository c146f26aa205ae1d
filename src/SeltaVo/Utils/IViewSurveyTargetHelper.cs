/*
 * Declares a single operation that views an MSurveyTarget.
 */
using SeltaVo.Model;

namespace SeltaVo.Utils
{
    public interface IViewSurveyTargetHelper
    {
        void ViewSurveyTarget(MSurveyTarget surveyTarget);
    }
}
