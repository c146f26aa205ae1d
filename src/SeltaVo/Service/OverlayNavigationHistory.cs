/*
 * Overlay history that never treats two states as duplicates, and excludes pages using the base
 * ShouldExclude rule, except that SurveyTargetExecutionPage is always kept.
 */
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel;

namespace SeltaVo.Service
{
    public class OverlayNavigationHistory : NavigationHistory
    {
        protected override bool isDuplicateState(TortenexNavigationState one, TortenexNavigationState two)
        {
            return false;
        }

        protected override bool shouldExclude(TortenexNavigationState state)
        {
            var exclude = ShouldExclude(state.PageType) && state.PageType != typeof(SurveyTargetExecutionPage);
            if (_history.Count > 0)
            {
                // This adds nothing here, because isDuplicateState is overridden to return false.
                exclude |= isDuplicateState(_history.Peek(), state);
            }
            return exclude;
        }
    }
}
