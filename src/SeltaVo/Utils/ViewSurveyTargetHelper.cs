/*
 * Opens a survey target. Coaching reports run the advanced coaching reports view command, and
 * other record types navigate to the survey target execution page with the target. Null targets
 * are ignored.
 */
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.CoachingReports;


namespace SeltaVo.Utils
{
	public class ViewSurveyTargetHelper : IViewSurveyTargetHelper
	{
        public void ViewSurveyTarget(MSurveyTarget surveyTarget)
        {
			if (surveyTarget == null)
			{
				return;
			}

			if (surveyTarget.RecordTypeName == "coaching_report__v")
			{
				VMAdvCoachingReportsPage.CommandView.Execute(surveyTarget);
			}
			else
			{
                // send survey target to load survey target execution page
                var ns = ServiceLocator.Current.GetInstance<INavigationService>();
                ns.Navigate("SurveyTargetExecutionPage", surveyTarget);
            }
        }
	}
}
