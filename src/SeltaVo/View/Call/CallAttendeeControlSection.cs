/*
 * Chooses the attendee control a call page shows, based on the page's VMCallReport.
 * HasTortenexControl decides whether anything is shown, and GetTortenexControl walks the same
 * cases in the same order: first a CLM mass detail with require discussion products, then display
 * mode, then edit mode. When the page config has attendee specific fields, the ASF variants are
 * built with a new CallASFSections, and group unique calls get their own edit controls.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// This class is responsible for rendering the attendee list custom control 
    /// on the Call
    /// </summary>
    public class CallAttendeeControlSection : CallControlSection
    {
        public CallAttendeeControlSection(TortenexPage parentPage, DescribeSectionConfig section)
            : base(parentPage, section)
        {
        }

        protected override bool HasTortenexControl
        {
            get
            {
                // Without a call report as data context, no attendee control is rendered.
                if (this.ParentPage.DataContext as VMCallReport is not { } reportVM)
                {
                    return false;
                }

                // If it's a clm presentation then "always" render so that fields with require_discussion products
                // can be shown.
                if (reportVM.CLMMassDetailWithRequireDiscussionProducts)
                {
                    return true;
                }

                // For View mode
                if (reportVM.VMState == SeltaVo.Metadata.eObjectState.e_Display)
                {
                    return true;
                }
                // For Edit mode
                return reportVM.ShowAttendeesInEdit();
            }
        }

        protected override FrameworkElement GetTortenexControl()
        {
            VMCallReport reportVM = this.ParentPage.DataContext as VMCallReport;
            if (reportVM == null)
                return null;

            if (reportVM.CLMMassDetailWithRequireDiscussionProducts)
            {
                // In this case attendees appear only as read-only names, one text line per
                // attendee, whatever the view or edit state.
                var stackPanel = new StackPanel();
                foreach (VMCallEntity attendee in reportVM.Attendees)
                {
                    var attendeeBlock = new TextBlock
                    {
                        Style = Microsoft.UI.Xaml.Application.Current.Resources["FieldValueBlock"] as Style,
                        Text = attendee.EntityDisplayName
                    };
                    stackPanel.Children.Add(attendeeBlock);
                }
                return stackPanel;
            }

            // View Mode
            if (reportVM.VMState == SeltaVo.Metadata.eObjectState.e_Display)
            {
                // Display mode with no attendees shows nothing, even though HasTortenexControl
                // reported true.
                if (reportVM.Attendees.Count == 0)
                    return null;
                DescribeCallSectionConfig asfConfig = (this.ParentPage.DescribePage as DescribeCallPageConfig)?.AttendeeSpecificFields;
                if (asfConfig != null)
                {
                    return new VCallAttendeeASF(reportVM, new CallASFSections(this.ParentPage, asfConfig));
                }
                else
                {
                    return new VCallAttendee(reportVM);
                }
            }

            // Edit Mode
            else
            {
                if (!reportVM.ShowAttendeesInEdit())
                {
                    return null;
                }
                // Set on every edit render that passes the ShowAttendeesInEdit check, before the
                // control is chosen.
                reportVM.HasZvodAttendees = true;

                // Group unique mass detail is checked before the ASF config, so such calls never
                // get the ASF edit control.
                if (reportVM != null && reportVM.IsGroupUnique && reportVM.IsMassDetailMode)
                {
                    return new VCallMassAttendeeEdit(reportVM);
                }

                DescribeCallSectionConfig asfConfig = (this.ParentPage.DescribePage as DescribeCallPageConfig)?.AttendeeSpecificFields;
                if (asfConfig != null)
                {
                    return new VCallAttendeeEditASF(reportVM, new CallASFSections(this.ParentPage, asfConfig));
                }
                else if (reportVM.IsGroupUnique)
                {
                    return new VCallUniqueAttendee(reportVM);
                }
                else
                {
                    return new VCallAttendeeForEdit(reportVM);
                }
            }
        }
    }
}
