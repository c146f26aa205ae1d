/*
 * Builds the runtime section for a call layout control section. The base class always creates a
 * default section first. When the layout section is a control section, its control section type
 * picks a dedicated call section class that replaces the default. Each dedicated class receives
 * the same page and this config, so it reads its layout data from here.
 */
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
        /// <summary>
        /// Parameterless constructor with no setup beyond the base default.
        /// </summary>
        public DescribeCallControlConfig(){}

        /// <summary>
        /// All layout data is kept by the base constructor; nothing call-specific is stored here.
        /// </summary>
        public DescribeCallControlConfig(DescribePageConfigBase describePageControl, DescribeLayoutControlSection describeLayoutControlSection) : base(describePageControl, describeLayoutControlSection)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // Built before the type check so that an unmatched layout section still gets a
            // section; when a case below matches, this object is not returned.
            TortenexSection tortenexSection = base.CreateTortenexSection(tortenexPage);
            // Only control layout sections (the attendee and key message sections among them) are
            // checked for a specific control type; every other layout type keeps the base section.
            if (DescrSection.DescribeLayoutSectionType == DescribeLayoutSectionType.Control ||
                DescrSection.DescribeLayoutSectionType == DescribeLayoutSectionType.Control)
            {
                // The cast protects against a section that reports the Control type but is not a
                // DescribeLayoutControlSection; in that case the base section is returned.
                var controlSection = DescrSection as DescribeLayoutControlSection;
                if (controlSection != null)
                {
                    // Control types with no case here keep the section built by the base class.
                    switch (controlSection.ControlSectionType)
                    {
                        // Each case maps one control section type to exactly one section class,
                        // built from the same page and this config.
                        case ControlSectionType.action_items_section__v:
                            tortenexSection = new CallActionItemsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.call_attendees_section__v:
                            tortenexSection = new CallAttendeeControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.call_details_section__v:
                            tortenexSection = new CallDetailsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.commercial_insights_section__v:
                            tortenexSection = new CallCommercialInsightsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.key_messages_section__v:
                            tortenexSection = new CallKeyMessageControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.samples_section__v:
                            tortenexSection = new CallSamplesControlSection(tortenexPage, this);
                            break;
                        // The discussion section does its own metadata checks and collapses itself
                        // when the discussion object is not described, so it is created here
                        // without any check.
                        case ControlSectionType.product_discussion_section__v:
                            tortenexSection = new CallDiscussionControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.medical_discussion_section__v:
                            tortenexSection = new CallMedicalDiscussionControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.expenses_section__v:
                            tortenexSection = new CallMultiExpenseControlSection(tortenexPage, this);
                            break;
                        // Matched like the other cases, even though this type's name has no __v
                        // suffix.
                        case ControlSectionType.PhotoCapture:
                            tortenexSection = new PhotoCaptureControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.survey_target_section__v:
                            tortenexSection = new CallSurveyTargetControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.call_objective_section__v:
                            tortenexSection = new CallObjectiveControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.clmdetails_section__v:
                            tortenexSection = new CallClmDetailsControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.medical_inquiry_section__v:
                            tortenexSection = new CallMedicalInquiryControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.followup_section__v:
                            tortenexSection = new CallFollowupControlSection(tortenexPage, this);
                            break;
                        case ControlSectionType.documented_interest_section__v:
                            tortenexSection = new CallDocumentedInterestControlSection(tortenexPage, this);
                            break;
                           
                    }
                }
            }

            // Returns the dedicated section when a case matched, otherwise the section from the
            // base class.
            return tortenexSection;
        }
    }
}
