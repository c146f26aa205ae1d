/*
 * Layout section whose body is a survey target questions control rather than ordinary fields.
 */
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CoachingReports;

#nullable disable

namespace SeltaVo.View.CoachReporting
{
    public class SurveyTargetQuestionsControlSection : TortenexControlSection
    {
        public SurveyTargetQuestionsControlSection(TortenexPage parentPage, SeltaVo.View.Metadata.DescribeSectionConfig section)
            :
            base(parentPage, section)
        {
        }

        /// <summary>
        /// Tells the base section to show the control returned by GetTortenexControl.
        /// </summary>
        protected override bool HasTortenexControl { get { return true; } }

        /// <summary>
        /// Builds a new control on each call and binds it to the parent page's DataContext cast to
        /// VMAdvCoachingReportSurveyPage. With any other context type, the cast leaves DataContext
        /// null.
        /// </summary>
        protected override FrameworkElement GetTortenexControl()
        {
            var tortenexControl = new SeltaVo.View.Surveys.SurveyTargetQuestionsControl()
            {
                DataContext = ParentPage.DataContext as VMAdvCoachingReportSurveyPage
            };
            return tortenexControl;
        }

    }
}
