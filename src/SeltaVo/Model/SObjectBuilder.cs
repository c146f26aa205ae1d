/*
 * Maps object API names to model classes and builds new, initialized model objects. A static
 * table, filled once in the static constructor, links each name to a subclass of SObject.
 * GetModelType reads that table and falls back to the base SObject for unknown names,
 * CreateInstance activates the chosen type and stamps the name on it, and CreateNewInstance adds a
 * fresh id, an object type, local currency and defaults on top. GetRealSobjectName matches a name
 * to a table key regardless of case. CreateNewInstance and SetLocalCurrency resolve
 * IMetadataProvider through the service locator, so that provider must be registered before either
 * is called.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model.AOC;
using SeltaVo.Model.EM;
using SeltaVo.Model.MCCP;
using SeltaVo.Model.Network;
using SeltaVo.Model.OrderManagement;
using ConstantsAPI = SeltaVo.Metadata.ConstantsAPI;

namespace SeltaVo.Model
{
    public class SObjectBuilder
    {
        /// <summary>
        /// Name-to-model-type table shared by every static member, written only in the static
        /// constructor. It uses the default string comparer, so lookups in GetModelType are
        /// case-sensitive: "account__v" finds MAccount but "Account__v" does not.
        /// </summary>
        private static Dictionary<string, Type> _mTypes;

        //Add here all custom SObject types that are not standard
        static SObjectBuilder()
        {
            // The static constructor runs once, before the first use of any static member.
            // Dictionary.Add throws on a duplicate key, so a repeated name here would fail type
            // initialization and make every later call on this class throw.
            _mTypes = new Dictionary<string, Type>();
            _mTypes.Add("account__v", typeof(MAccount));
            _mTypes.Add("call2__v", typeof(MCall));
            _mTypes.Add("address__v", typeof(MAddress));
            // This key comes from a constant instead of a literal, so it is checked for duplicates
            // against the other keys only at run time, when the static constructor runs.
            _mTypes.Add(ConstantsAPI.OBJ_SAMPLE_LOT, typeof(MSampleLot));            
            _mTypes.Add("product_group__v", typeof(MProductGroup));
            _mTypes.Add("product__v", typeof(MProduct));
            _mTypes.Add("my_setup_products__v", typeof(MMySetupProduct));
            _mTypes.Add("key_message__v", typeof(MKeyMessage));
            _mTypes.Add("call2_detail__v", typeof(MCallDetail));
            _mTypes.Add("call2_sample__v", typeof(MCallSample));
            _mTypes.Add("call2_key_message__v", typeof(MCallKeyMessage));
            _mTypes.Add("call2_documented_interest__v", typeof(MCallDocumentedInterest));
            _mTypes.Add("tsf__v", typeof(MTSF));
            _mTypes.Add("territory__v", typeof(MTerritory));
            _mTypes.Add("user_territory__v", typeof(MUserTerritory));
            _mTypes.Add("object_type__v", typeof(MObjectType));
            _mTypes.Add("product_metrics__v", typeof(MProductMetrics));
            _mTypes.Add("affiliation__v", typeof(MAffiliation));            
            _mTypes.Add("child_account__v", typeof(MChildAccount));
            _mTypes.Add("person__sys", typeof(MPerson));
            _mTypes.Add("user__sys", typeof(MUser));
            _mTypes.Add("group__sys", typeof(MGroup));
            _mTypes.Add("time_off_territory__v", typeof(MToT));
            _mTypes.Add("call2_discussion__v", typeof(MCallDiscussion));
            _mTypes.Add("metric_configuration__v", typeof(MMetricConfiguration));
            _mTypes.Add("attachment__sys", typeof(MAttachment));
            _mTypes.Add("medical_inquiry__v", typeof(MMedicalInquiry));
            _mTypes.Add("call2_expense__v", typeof(MCallExpense));
            _mTypes.Add("call_clickstream__v", typeof(MCallClickstream));
            // This key is mixed case, unlike the lowercase names around it, so GetModelType
            // matches only the exact spelling "Task". GetRealSobjectName turns other casings into
            // this one.
            _mTypes.Add("Task", typeof(MTask));
            _mTypes.Add("medical_event__v", typeof(MMedicalEvent));
            _mTypes.Add("event_attendee__v", typeof(MEventAttendee));
            _mTypes.Add("country__v", typeof(MCountry));
            _mTypes.Add("vcountry__v", typeof(MVCountry));
            _mTypes.Add("account_plan__v", typeof(MAccountPlan));
            _mTypes.Add("key_stakeholder__v", typeof(MKeyStakeholder));
            _mTypes.Add("medical_insight__v", typeof(MMedicalInsight));
            _mTypes.Add("account_tactic__v", typeof(MAccountTactic));
            _mTypes.Add("alert__v", typeof(MAlert));
            _mTypes.Add("alert_user_action__v", typeof(MAlertUserAction));
            _mTypes.Add("cycle_plan__v", typeof(MCyclePlan));
            _mTypes.Add("cycle_plan_target__v", typeof(MCyclePlanTarget));
            _mTypes.Add("order__v", typeof(MOrder));
            _mTypes.Add("order_line__v", typeof(MOrderLine));
            _mTypes.Add("order_campaign__v", typeof(MOrderCampaign));
            _mTypes.Add("pricing_rule__v", typeof(MPricingRule));
            _mTypes.Add("coaching_report__v", typeof(MCoachingReport));
            _mTypes.Add("call_objective__v", typeof(MCallObjective));
            _mTypes.Add("account_territory_loader__v", typeof(MATL));
            _mTypes.Add("directory__v", typeof(MDirectory));
            _mTypes.Add("account_list__v", typeof(MAccountList));
            _mTypes.Add("account_list_item__v", typeof(MAccountListItem));
            _mTypes.Add("inventory_monitoring__v", typeof(MInventoryMonitoring));
            _mTypes.Add("inventory_monitoring_line__v", typeof(MInventoryMonitoringLine));
            _mTypes.Add("sent_email__v", typeof(MSentEmail));
            _mTypes.Add("approved_document__v", typeof(MApprovedDocument));
            _mTypes.Add("call_cycle_entry__v", typeof(MCallCycleEntry));
            _mTypes.Add("contract__v", typeof(MContract));
            _mTypes.Add("contract_line__v", typeof(MContractLine));
            _mTypes.Add("contract_partner__v", typeof(MContractPartner));
            _mTypes.Add("clm_presentation__v", typeof(MCLMPresentation));
            _mTypes.Add("preferences__v", typeof(MPreferences));
            _mTypes.Add("survey_target__v", typeof(MSurveyTarget));
            _mTypes.Add("survey__v", typeof(MSurvey));
            _mTypes.Add("survey_question__v", typeof(MSurveyQuestion));
            _mTypes.Add("question_response__v", typeof(MQuestionResponse));
            _mTypes.Add("network_mapping__v", typeof(MNetworkMapping));
            _mTypes.Add("network_object_mapping__v", typeof(MNetworkObjectMapping));
            _mTypes.Add("network_field_mapping__v", typeof(MNetworkFieldMapping));
            _mTypes.Add("network_reference_mapping__v", typeof(MNetworkReferenceMapping));
            _mTypes.Add("data_change_request__v", typeof(MDataChangeRequest));
            _mTypes.Add("data_change_request_line__v", typeof(MDataChangeRequestLine));
            _mTypes.Add("dcr_field_type__v", typeof(MDCRFieldType));
            _mTypes.Add("multichannel_consent__v", typeof(MMultiChannelConsent));
            _mTypes.Add("account_authorization__v", typeof(MAccountAuthorization));
            _mTypes.Add("rule_object_header__v", typeof(MRuleObjectHeader));
            _mTypes.Add("rule_definition__v", typeof(MRuleDefinition));
            _mTypes.Add("rule_message_translation__v", typeof(MRuleMessageTranslation));
            _mTypes.Add("email_activity__v", typeof(MEmailActivity));
            _mTypes.Add("account_overview_layout__v", typeof(MAccountOverviewLayout));
            _mTypes.Add("account_partner__v", typeof(MAccountPartner));
            _mTypes.Add("multichannel_activity__v", typeof(MMultiChannelActivity));
            _mTypes.Add("multichannel_activity_line__v", typeof(MMultiChannelActivityLine));
            _mTypes.Add("site__v", typeof(MSite));
            _mTypes.Add("multichannel_content__v", typeof(MMultiChannelContent));
            _mTypes.Add("multichannel_content_asset__v", typeof(MMultiChannelContentAsset));
            _mTypes.Add("content_deployment__v", typeof(MContentDeployment));
            _mTypes.Add("user_role__sys", typeof(MUserRole));
            _mTypes.Add("signature_page__v", typeof(MSignaturePage));
            _mTypes.Add("user_detail__v", typeof(MUserDetail));
            _mTypes.Add("suggestion__v", typeof(MSuggestion));
            _mTypes.Add("suggestion_tag__v", typeof(MSuggestionTag));
            _mTypes.Add("suggestion_feedback__v", typeof(MSuggestionFeedback));
            _mTypes.Add("stakeholder_preference__v", typeof(MStakeholderPreference));

            _mTypes.Add("clm_presentation_slide__v", typeof(MCLMPresentationSlide));

            _mTypes.Add("mc_cycle__v", typeof(MMCCycle));
            _mTypes.Add("mc_cycle_plan__v", typeof(MMCCyclePlan));
            _mTypes.Add("mc_cycle_plan_target__v", typeof(MMCCyclePlanTarget));
            _mTypes.Add("mc_cycle_plan_summary__v", typeof(MMCCyclePlanSummary));
            _mTypes.Add("mc_cycle_channel__v", typeof(MMCCycleChannel));
            _mTypes.Add("mc_cycle_plan_channel__v", typeof(MMCCyclePlanChannel));
            _mTypes.Add("mc_cycle_plan_product__v", typeof(MMCCyclePlanProduct));
            _mTypes.Add("mc_cycle_product__v", typeof(MMCCycleProduct));

            _mTypes.Add("content_acknowledgement__v", typeof(MContentAcknowledgement));
            _mTypes.Add("content_acknowledgement_item__v", typeof(MAOCItem));

            _mTypes.Add("product_information__v", typeof(MProductInformation));

            _mTypes.Add("html_report__v",typeof(MHTMLReport));
            _mTypes.Add("childaccount_tsf__v", typeof(MChildAccountTSF));
            _mTypes.Add("multichannel_route__v", typeof(MMultiChannelRouting));

            _mTypes.Add("medical_discussion__v", typeof(MMedicalDiscussion));
            _mTypes.Add("bookmark__v", typeof(MBookmark));
            _mTypes.Add("clinical_trial__v", typeof(MClinicalTrial));
            _mTypes.Add("publication__v", typeof(MPublication));
            _mTypes.Add("stakeholder_publication__v", typeof(MStakeHolderPublication));
            _mTypes.Add("case__v", typeof(MCase));
            _mTypes.Add("case_timeline__v", typeof(MCaseTimeline));
            _mTypes.Add("case_comment__v", typeof(MCaseComment));
            _mTypes.Add("case_conversation__v", typeof(MCaseConversation));
            _mTypes.Add("outbound_target_activity__v", typeof(MOutboundTargetActivity));
            _mTypes.Add("outbound_target__v", typeof(MOutboundTarget));
            _mTypes.Add("outbound_target_list__v", typeof(MOutboundTargetList));
            _mTypes.Add("campaign__v", typeof(MCampaign));
            _mTypes.Add("assortment__v", typeof(MAssortment));
            _mTypes.Add("assortment_line__v", typeof(MAssortmentLine));
            _mTypes.Add("assortment_link__v", typeof(MAssortmentLink));
            _mTypes.Add("medical_inquiry_fulfillment__v", typeof(MMedicalInquiryFulfillment));
            _mTypes.Add("medical_inquiry_fulfillment_response__v", typeof(MMIFulfillmentResponse));
            _mTypes.Add("remote_meeting__v", typeof(MRemoteMeeting));
            _mTypes.Add("metadata_definition__v", typeof(MMetadataDefinition));
            _mTypes.Add("consent_header__v", typeof(MConsentHeader));
            _mTypes.Add("consent_line__v", typeof(MConsentLine));
            _mTypes.Add("consent_type__v", typeof(MConsentType));
            _mTypes.Add("consent_template__v", typeof(MConsentTemplate));
            _mTypes.Add("content_type__v", typeof(MContentType));
            _mTypes.Add("plan_tactic__v", typeof(MPlanTactic));
            _mTypes.Add("sent_message__v", typeof(MSentMessage));
            _mTypes.Add("expense__v", typeof(MCallMultiExpense));
            _mTypes.Add("commercial_insight__v", typeof(MCommercialInsight));
            _mTypes.Add("sample_inventory__v", typeof(MSampleInventory));
            _mTypes.Add("sample_inventory_item__v", typeof(MSampleInventoryItem));
            _mTypes.Add("action_item__v", typeof(MActionItem));
            _mTypes.Add("product_view__v", typeof(MProductView));
            _mTypes.Add("samples_state_credential_settings__v", typeof(MSampleStateCredentialSetting));
            _mTypes.Add("call_followup_task__v", typeof(MCallFollowupTask));
            _mTypes.Add("call_followup_template__v", typeof(MCallFollowupTaskTemplate));
            // These two entries use the indexer instead of Add, so a key that is already present
            // is replaced instead of causing an exception.
            _mTypes["documented_interest__v"] = typeof(MDocumentedInterest);
            _mTypes["scientific_interest__v"] = typeof(MScientificInterest);

            //EM
            _mTypes.Add("child_event_rule_config__v", typeof(MChildEventRuleConfig));
            _mTypes.Add("em_attendee__v", typeof(MEMAttendee));
            _mTypes.Add("em_budget__v", typeof(MEMBudget));
            _mTypes.Add("em_business_rule__v", typeof(MEMBusinessRule));
            _mTypes.Add("em_business_rule_configuration__v", typeof(MEMBusinessRuleConfiguration));
            _mTypes.Add("em_catalog__v", typeof(MEMCatalog));
            _mTypes.Add("em_event__v", typeof(MEMEvent));
            _mTypes.Add("em_event_action__v", typeof(MEMEventAction));
            _mTypes.Add("em_event_budget__v", typeof(MEMEventBudget));
            _mTypes.Add("em_event_configuration__v", typeof(MEMEventConfiguration));
            _mTypes.Add("em_event_configuration_country__v", typeof(MEMEventConfigurationCountry));
            _mTypes.Add("em_event_history__v", typeof(MEMEventHistory));
            _mTypes.Add("em_event_layout__v", typeof(MEMEventLayout));
            _mTypes.Add("em_event_material__v", typeof(MEMEventMaterial));
            _mTypes.Add("em_event_note__v", typeof(MEMEventNote));
            _mTypes.Add("em_event_override__v", typeof(MEMEventOverride));
            _mTypes.Add("em_event_product__v", typeof(MEMEventProduct));
            _mTypes.Add("em_event_rule__v", typeof(MEMEventRule));
            _mTypes.Add("em_event_session__v", typeof(MEMEventSession));
            _mTypes.Add("em_event_session_attendee__v", typeof(MEMEventSessionAttendee));
            _mTypes.Add("em_event_speaker__v", typeof(MEMEventSpeaker));
            _mTypes.Add("em_event_task__v", typeof(MEMEventTask));
            _mTypes.Add("em_event_team_member__v", typeof(MEMEventTeamMember));
            _mTypes.Add("em_expense_estimate__v", typeof(MEMExpenseEstimate));
            _mTypes.Add("em_speaker__v", typeof(MEMSpeaker));
            _mTypes.Add("em_speaker_cap__v", typeof(MEMSpeakerCap));
            _mTypes.Add("em_speaker_nomination__v", typeof(MEMSpeakerNomination));
            _mTypes.Add("em_speaker_qualification__v", typeof(MEMSpeakerQualification));
            _mTypes.Add("em_stage_configuration__v", typeof(MEMStageConfiguration));
            _mTypes.Add("em_topic_material__v", typeof(MEMTopicMaterial));
            _mTypes.Add("em_vendor__v", typeof(MEMVendor));
            _mTypes.Add("em_venue__v", typeof(MEMVenue));
            _mTypes.Add("events_management_settings__v", typeof(MEventsManagementSettings));
            _mTypes.Add("expense_attribution__v", typeof(MExpenseAttribution));
            _mTypes.Add("expense_header__v", typeof(MExpenseHeader));
            _mTypes.Add("expense_line__v", typeof(MExpenseLine));
            _mTypes.Add("expense_type__v", typeof(MExpenseType));


            _mTypes.Add("product_map__v", typeof(MProductMap));
            // These keys have no suffix, but they follow the same exact-match lookup rules as the
            // rest of the table.
            _mTypes.Add("documents", typeof(MDocument));
            _mTypes.Add("binder_node__sys", typeof(MBinderNode));
            _mTypes.Add("relationships", typeof(MRelationship));
            _mTypes.Add("keyword__v", typeof(MKeyword));
            _mTypes.Add("website__v", typeof(MWebsite));
            _mTypes.Add("agent_rule__v", typeof(MAgentRule));
            _mTypes.Add("slide_notes__v", typeof(MSlideNotes));

        }

        /// <summary>
        /// Returns the table key whose spelling matches the input, ignoring case and surrounding
        /// whitespace, so the result can be used with the case-sensitive GetModelType. For example,
        /// " Call2__V " gives "call2__v", and "task" gives "Task". A null input throws when Trim is
        /// called on it.
        /// </summary>
        public static string GetRealSobjectName(string SObjectName)
        {
            // Linear scan over all keys, trimming and lowercasing the input again for each key, so
            // the cost grows with the size of the table.
            foreach (string sObj in _mTypes.Keys)
            {        
                // ToLowerInvariant is used on both sides so that the match does not depend on the
                // current culture's casing rules.
                if (SObjectName.Trim().ToLowerInvariant() == sObj.ToLowerInvariant())
                    return sObj;
            }
            
            // Checked only after no table key has matched, and compared on the same trimmed,
            // lowercased form, so "GROUP1" or " group1" also gives "Group".
            if(SObjectName.Trim().ToLowerInvariant() == "group1")
            {
                return "Group"; //For 130N Group is present in CRM but not in cache. So the mapped name is used in place of the group.
            }
            // Unmatched names come back exactly as passed in, including any whitespace, not
            // trimmed or lowercased.
            return SObjectName;
        }

        /// <summary>
        /// Fills local_currency__sys from the current user's info only when it is null, empty or
        /// whitespace. A value that is already set is kept.
        /// </summary>
        public static void SetLocalCurrency(SObject sobject)
        {
            if (!string.IsNullOrWhiteSpace(sobject.local_currency__sys))
                return;

             // If the provider returns no user info, the null-conditional access sets the currency
             // to null instead of throwing.
             SeltaVo.Metadata.GetUserInfoResult userInfo = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetUserInfo();
             sobject.local_currency__sys = userInfo?.LocalCurrencyId;
        }

        /// <summary>
        /// Builds a model object ready for editing. The steps run in this order: create the
        /// instance, give it a new id, set the object type and its reference, set the local
        /// currency, apply default values, then initialize system fields. Because of this order,
        /// initDefaultValues and InitSystemFields already see the id, the object type and the
        /// currency. It returns null only when the name is null or empty.
        /// </summary>
        public static SObject CreateNewInstance(string sobject, string objectTypeId = null)
        {
            IMetadataProvider metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // An unmapped name still produces a base SObject here, not null, so the null check
            // below only catches a null or empty name.
            SObject sobj = CreateInstance(sobject);

            if(sobj != null)
            {
                sobj.SetNewId();

                // A null or empty objectTypeId falls back to the provider's default type for this
                // object name. Any other value is used as given, without checking it.
                if (string.IsNullOrEmpty(objectTypeId))
                    sobj.object_type__v = metadata.GetDefaultObjectTypeId(sobject, true);
                else
                    sobj.object_type__v = objectTypeId;  

                // The reference is filled only when a type id was found, so an object without a
                // default type has no "object_type__v" reference. The explicit cast throws if the
                // provider returns an object that is not an MObjectType.
                if (!string.IsNullOrEmpty(sobj.object_type__v))
                    sobj.References["object_type__v"] = (MObjectType)metadata.GetObjectTypeById(sobj.object_type__v, sobj.SObjName);

                SetLocalCurrency(sobj);
                // Defaults are applied after the currency is set, so a currency set here is not
                // seen as blank by anything that checks it later.
                sobj.initDefaultValues();
                sobj.InitSystemFields();
            }
                                
            return sobj;
        }

        /// <summary>
        /// Creates a bare instance for the name without an id, object type, currency or defaults.
        /// Use CreateNewInstance when a new record is needed. It returns null for a null or empty
        /// name.
        /// </summary>
        public static SObject CreateInstance(string sobject)
        {
            Type typeToCreate = GetModelType(sobject);

            if(typeToCreate == null)
                return null;

            // Activator.CreateInstance needs a public parameterless constructor on the mapped
            // type.
            SObject sobj = Activator.CreateInstance(typeToCreate) as SObject;
            // The name is stored exactly as passed in, not normalized. This is how a base SObject
            // created for an unmapped name still knows which object it stands for.
            sobj.SObjName = sobject;
            return sobj;            
        }
        
        /// <summary>
        /// Exact, case-sensitive lookup. For example, "order__v" gives MOrder, "Order__v" or any
        /// unknown name gives typeof(SObject), and null or "" gives null. Pass the name through
        /// GetRealSobjectName first when its casing is uncertain.
        /// </summary>
        public static Type GetModelType(string sobj)
        {
            if (!String.IsNullOrEmpty(sobj))
            {                
                Type ret;
                // TryGetValue avoids a second lookup. On a miss, the base type is used so that
                // names without a dedicated model class can still be created.
                if (!_mTypes.TryGetValue(sobj, out ret))
                {
                    ret = typeof(SObject);
                }
                return ret;
            }
            else
                return null;
        }

    }
}
