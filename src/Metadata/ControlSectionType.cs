namespace Metadata;

/// <summary>
/// Unknown is first, so it is the default (0), and None is 1. The members have no explicit values,
/// so inserting a member in the middle shifts the numbers of every member after it. Add new members
/// at the end if the numbers are stored or compared. Member names are spelled like the stored
/// section names.
/// </summary>
public enum ControlSectionType
{
    Unknown,
    None,
    attachments_section__v,
    dynamic_attributes_section__v,
    product_dashboard_section__v,
    sphere_of_influence_section__v,
    territory_field_section__v,
    addresses_section__v,
    member_of_section__v,
    members_section__v,
    key_stakeholders_section__v,
    timeline_calls_section__v,
    timeline_cases_section__v,
    timeline_ct_section__v,
    timeline_email_section__v,
    timeline_engage_section__v,
    timeline_em_events_section__v,
    timeline_im_section__v,
    timeline_me_section__v,
    timeline_mi_section__v,
    timeline_medx_section__v,
    timeline_message_section__v,
    timeline_orders_section__v,
    timeline_outbound_attempts_section__v,
    timeline_publication_section__v,
    action_items_section__v,
    call_attendees_section__v,
    call_details_section__v,
    call_objective_section__v,
    clmdetails_section__v,
    commercial_insights_section__v,
    expenses_section__v,
    followup_section__v,
    general_call_section__v,
    key_messages_section__v,
    medical_discussion_section__v,
    medical_inquiry_section__v,
    product_discussion_section__v,
    samples_section__v,
    survey_target_section__v,
    surveys_section__v,
    documented_interest_section__v,
    best_wholesaler_pricing__v,
    free_good_splitting_section__v,
    wholesaler_priority_section__v,
    call_followup_template__v,
    call_attachments_section__v,
    delivery_method_section__v,
    survey_target_questions_section__v,
    sync_stats_section__v,
    alerts_section__v,
    home_page_call_objectives_section__v,
    tasks_section__v,
    home_page_cycle_plan_section__v,
    terr_changes_section__v,
    home_page_suggestions_section__v,
    mc_activity_section__v,
    home_page_surveys_section__v,
    // Group call sections read by View/Call/CallControlSection (SeltaVo)
    ZvodAttendeesCommunityTopicsSection,
    ZvodEncounteredBrandProductsSection,
    ZvodEngageDetailSection,
    ZvodGroupCallFocusationDetailSection,
    ZvodEngageRecipientSection,
    ZvodEngageRecipientAllSection,
    ZvodEngageRecipientGroupSection,
    ZvodCALLSUMMARYsection,
    ZvodSignatures,
    ZvodQuickSignSection,
    ZvodCallDetailLabelSection,
    ZvodAggregateReportRefSection,
    // Photo grid section, read by View/Metadata/DescribePageConfigBase (SeltaVo)
    PhotoGrid,
    // Photo attachment section, read by View/Metadata/DescribeControlConfig (SeltaVo)
    PhotosAttachment,
    // Call photo capture section, read by View/Metadata/Call/DescribeCallControlConfig (SeltaVo)
    PhotoCapture,
    // A section that is not on the layout, read by View/Metadata/DescribeSectionConfig (SeltaVo)
    normal,
    // Order button groups, read by View/Metadata/OrderManagement/DescribeOrderPageConfig (SeltaVo)
    Function_Button_Group,
    Action_Button_Group,
    // Home page customer logo, read by ViewModel/HomePage/HPDataConfig (SeltaVo)
    HomePageCustomerLogoSection,
    // Call detailed products section, read by ViewModel/Account/Overview/VMActivityDetails (SeltaVo)
    Products,
    // Call report sections read by View/Metadata/Call/DescribeCallPageConfig (SeltaVo)
    NEW_ADDRESS,
    ADDRESS_SAMPLE,
    RTE,
    SIGNATURE,
    FEEDBACKREQUEST,
    CONCURRENT,
    ATTENDEE_ADDITIONAL,
    ATTACHMENTS_NEW,
    TRANSCRIPTS,
    // Account ratings section, read by View/Metadata/DescribeAccountPage (SeltaVo)
    ratings__v
}
