/*
 * Call section for documented interests that appears only when the call report enables them,
 * showing the view control outside edit mode and the edit control inside it.
 */
using Microsoft.UI.Xaml;
using SeltaVo.Service;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    public class CallDocumentedInterestControlSection : CallControlSection
    {
        public CallDocumentedInterestControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        protected override bool HideSectionMargin => true;

        /// <summary>
        /// The same pattern is repeated in GetTortenexControl, so both return consistent results if
        /// DataContext changes.
        /// </summary>
        protected override bool HasTortenexControl =>
            ParentPage.DataContext is VMCallReport { CallDocumentedInterestsEnabled: true };

        protected override FrameworkElement GetTortenexControl()
        {
            if (ParentPage.DataContext is not VMCallReport { CallDocumentedInterestsEnabled: true } callReport)
            {
                return null;
            }
            else if (!callReport.IsEditMode())
            {
                return new VCallDocumentedInterestView();
            }
            else
            {
                return new VCallDocumentedInterestEdit();
            }
        }
    }
}
