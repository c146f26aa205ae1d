/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Survey;

namespace SeltaVo.View.Surveys
{
    public sealed partial class SurveyTargetsFilterFlyout : UserControl
    {
        public SurveyTargetsFilterFlyout()
        {
            InitializeComponent();
        }
    }
}
