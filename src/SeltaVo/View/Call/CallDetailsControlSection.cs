/*
 * Call section that shows the products detailed on a call. The section shows nothing when the call
 * detail object has no metadata. It gives a read-only numbered grid when the call is in READ state
 * or uses CLM mass detailing with required discussion products, and otherwise the VCallDetailing
 * editor linked to the page's discussion section.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor.Interfaces;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Metadata;

namespace SeltaVo.View.Call
{
    public class CallDetailsControlSection : CallControlSection
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public CallDetailsControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        internal VMCallReport CallData => ParentPage.DataContext as VMCallReport;

        protected override bool HasTortenexControl => true;

        protected override FrameworkElement GetTortenexControl()
        {
            // If Call2 is not found in the database, don't show any tortenex controls.
            if (_metadataProvider.GetDescribeObjectResult("call2_detail__v") == null)
            {
                return null;
            }

            // This check comes before the state check, so such calls get the read-only list even
            // in edit states.
            if (CallData.CLMMassDetailWithRequireDiscussionProducts)
            {
                return GetControlForView();
            }
            
            if (CallData.VMState == eObjectState.READ)
            {
                return GetControlForView();
            }
            // The discussion section is optional; FirstOrDefault passes null to the editor when
            // the page has none.
            var discussionSection = ParentPage.VControls.OfType<CallDiscussionControlSection>().FirstOrDefault();
            return new VCallDetailing(CallData, discussionSection);
        }

        /// <summary>
        /// Builds a two-column grid with one row per call detail: a 1-based number, then the
        /// product text. Three details give rows "1.", "2." and "3."; with no details there is no
        /// control at all.
        /// </summary>
        private FrameworkElement GetControlForView()
        {
            if (CallData.CallDetails.Count == 0)
            {
                return null;
            }

            int rowCount = 0;
            Grid detailsGrid = new Grid();
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            foreach (CallDetail detail in CallData.CallDetails)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition());
                TextBlock tb = new TextBlock() { Style = Application.Current.Resources["InlineTableText"] as Style, Text = (rowCount + 1) + "." };
                detailsGrid.Children.Add(tb);
                Grid.SetRow(tb, rowCount);
                // Appending an empty string turns a null Product into empty text instead of
                // failing.
                tb = new TextBlock() { Style = Application.Current.Resources["InlineTableText"] as Style, Text = detail.Product + "", Margin = TortenexPageField.Thickness10_0_0_0 };
                detailsGrid.Children.Add(tb);
                Grid.SetRow(tb, rowCount);
                Grid.SetColumn(tb, 1);
                rowCount++;
            }

            return detailsGrid;
        }
    }
}
