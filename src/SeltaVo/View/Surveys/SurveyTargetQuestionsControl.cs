/*
 * Code-behind for the survey target questions control, which only loads its markup.
 */
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Surveys;

public sealed partial class SurveyTargetQuestionsControl
{
public SurveyTargetQuestionsControl()
{
this.InitializeComponent();
}
}
