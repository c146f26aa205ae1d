using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.Call;
using SeltaVo.View.Call.CallFollowup;
using SeltaVo.View.Call.MedicalInquiryFulfillment;

namespace SeltaVo.View.Metadata.Call
{
    /// <summary>
    /// Maps call layout control sections to their dedicated section classes by control section
    /// type.
    /// </summary>
    public class DescribeCallControlConfig: DescribeControlConfig
    {
        public DescribeCallControlConfig(){}

        public DescribeCallControlConfig(DescribePageConfigBase describePageControl, DescribeLayoutControlSection describeLayoutControlSection) : base(describePageControl, describeLayoutControlSection)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            TortenexSection tortenexSection = base.CreateTortenexSection(tortenexPage);
            // Only attendee and key message layout section types are checked for a specific
            // control type; every other layout type keeps the base section.
            if (DescrSection.DescribeLayoutSectionType == DescribeLayoutSectionType.ControlSectionAttendee ||
                DescrSection.DescribeLayoutSectionType == DescribeLayoutSectionType.ControlSectionKeyMessages)
            {
                var controlSection = DescrSection as DescribeLayoutControlSection;
                if (controlSection != null)
                {
                    // Control types with no case here keep the section built by the base class.
                    switch (controlSection.ControlSectionType)
                    {
                        case ControlSectionType.ActionItems:
                            tortenexSection = new CallActionItemsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.Attendees:
                            tortenexSection = new CallAttendeeControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.Details:
                            tortenexSection = new CallDetailsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.CommercialInsights:
                            tortenexSection = new CallCommercialInsightsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.KeyMessages:
                            tortenexSection = new CallKeyMessageControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.Samples:
                            tortenexSection = new CallSamplesControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.ProductDiscussion:
                            tortenexSection = new CallDiscussionControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.Discussion:
                            tortenexSection = new CallMedicalDiscussionControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.ExpenseDetails:
                            tortenexSection = new CallMultiExpenseControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.PhotoCapture:
                            tortenexSection = new PhotoCaptureControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.SurveyTargets:
                            tortenexSection = new CallSurveyTargetControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.CallObjectives:
                            tortenexSection = new CallObjectiveControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.ClmDetails:
                            tortenexSection = new CallClmDetailsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.MedicalInquiry:
                            tortenexSection = new CallMedicalInquiryControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.Followup:
                            tortenexSection = new CallFollowupControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.MedicalEventsControl:
                            tortenexSection = new CallDocumentedInterestControlSection(tortenexPage, this);
                            break;
                           
                    }
                }
            }

            return tortenexSection;
        }
    }
}
