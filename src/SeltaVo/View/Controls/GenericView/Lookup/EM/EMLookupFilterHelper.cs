/*
 * Builds the extra where-clause predicate for events-management lookups, chosen by the parent
 * object name and the lookup field. GetPredicate is the only public entry. For each handled pair
 * it picks a filter string, the object being looked up and the fields that filter reads. If any of
 * those fields is absent from metadata it returns "FALSE"; for pairs it does not handle it returns
 * "TRUE". The private helpers resolve object-type ids through the metadata provider and return
 * "FALSE" whenever an id cannot be found, so a lookup that cannot be resolved shows no rows.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Repository.EM;

namespace SeltaVo.View.Controls.GenericView.Lookup.EM
{
    public static class EMLookupFilterHelper
    {
        /// <summary>
        /// Approved documents of the object type whose API name is events_management__v, in
        /// approved or staged status.
        /// </summary>
        private static string GetApprovedDocumentFilterClause()
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            // Resolves the object-type id of the approved-document object by API name; null means
            // the type is not defined.
            string ObjectTypeID = metadataProvider.GetObjectTypeIdByApi("events_management__v", Model.MApprovedDocument.Names.approved_document, ObjectTypeFilter.None);

            if (ObjectTypeID != null)
            {
                var ObjectTypePredicate = string.Format("object_type__v = '{0}'", ObjectTypeID.Replace("'", "''"));
                // The two statuses are alternatives, so they are joined with OR.
                var StatusPredicate = string.Format("approved_document_status__v = '{0}' OR approved_document_status__v = '{1}'",
                    ApprovedDocumentSchema.fldStatusString(ApprovedDocumentSchema.Status.approved),
                    ApprovedDocumentSchema.fldStatusString(ApprovedDocumentSchema.Status.staged)
                    );

                // The parentheses are required because AND binds tighter than OR; without them any
                // staged document of any object type would also match.
                return ObjectTypePredicate + " AND (" + StatusPredicate + ")";
            }

            // No such object type means no approved document can qualify.
            return "FALSE";
        }

        /// <summary>
        /// Restricts catalog entries to the catalog object type with the given API name, or returns
        /// "FALSE" when that type is unknown.
        /// </summary>
        private static string GetCatalogFilterByObjectTypeApiName(string objectTypeApiName)
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            string ObjectTypeID = metadataProvider.GetObjectTypeIdByApi(objectTypeApiName, Model.EM.MEMCatalog.Names.em_catalog, ObjectTypeFilter.None);

            if (ObjectTypeID != null)
            {
                // Single quotes in the id are doubled so the value stays a single literal.
                return "object_type__v = '" + ObjectTypeID.Replace("'", "''") + "'";
            }

            return "FALSE";
        }

        /// <summary>
        /// Matches catalog entries to the parent's own object type: the parent's object-type id is
        /// turned into an API name, which is then looked up on em_catalog. Only approved entries
        /// are kept.
        /// </summary>
        private static string GetEMCatalogFilterClause(Model.SObject parentModel)
        {
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            // Reads the object type from the parent record's object_type__v on the parent's own
            // object.
            ObjectType objectType = metadataProvider.GetObjectTypeById(parentModel.object_type__v, parentModel.SObjName, ObjectTypeFilter.None);
            if (objectType != null)
            {
                // Looks up the catalog type with the same API name. For example, a parent type
                // with API name "X" selects catalog type "X".
                string ObjectTypeID = metadataProvider.GetObjectTypeIdByApi(objectType.ApiName, Model.EM.MEMCatalog.Names.em_catalog, ObjectTypeFilter.None);
                if (ObjectTypeID != null)
                {
                    var ObjectTypePredicate = string.Format("object_type__v = '{0}'", ObjectTypeID.Replace("'", "''"));
                    var StatusPredicate = EMCatalogSchema.fldStatusString(EMCatalogSchema.Status.approved);

                    // Only approved catalog entries pass.
                    return ObjectTypePredicate + " AND em_catalog_status__v = '" + StatusPredicate + "'";
                }
            }

            // Returned when either lookup fails, so no catalog entry is offered.
            return "FALSE";
        }

        /// <summary>
        /// Child-account rows whose child is the attendee's account and whose parent account exists
        /// in account__v. It returns "FALSE" for non-attendee parents or an empty account.
        /// </summary>
        private static string GetChildAccountFilterClause(Model.SObject parentModel)
        {
            string childAccountPredicate = "FALSE";

            if (parentModel is Model.EM.MEMAttendee)
            {
                var parentAttendee = parentModel as Model.EM.MEMAttendee;
                if (!string.IsNullOrEmpty(parentAttendee.account__v))
                {
                    // The subquery keeps only child-account rows whose parent account id is
                    // present in the account__v table.
                    childAccountPredicate = string.Format("child_account__v = '{0}' AND parent_account__v IN (SELECT id FROM account__v)",
                        parentAttendee.account__v.Replace("'", "''"));
                }
            }

            return childAccountPredicate;
        }

        /// <summary>
        /// Limits attendees, speakers, team members or sessions to the event the session attendee
        /// belongs to.
        /// </summary>
        private static string GetEventSessionAttendeeFilterClause(Model.SObject parentModel)
        {
            string eventPredicate = "FALSE";

            // The `as` cast yields null for a missing or non-string value, which leaves the
            // predicate at "FALSE".
            var eventId = parentModel.GetValue(Model.EM.MEMEventSessionAttendee.Names.ctrl_event) as string;
            if (!string.IsNullOrEmpty(eventId))
            {
                // For an event id E the predicate is event__v = 'E', with quotes doubled.
                eventPredicate = "event__v = '" + eventId.Replace("'", "''") + "'";
            }

            return eventPredicate;
        }

        /// <summary>
        /// Builds the filter for one parent object and lookup field. Each case records the filter,
        /// the object being looked up (relObjectName) and the fields the filter reads, and the
        /// metadata check after the switch decides whether to use the filter.
        /// </summary>
        public static string GetPredicate(string objectName, string fieldName, Model.SObject parentModel)
        {
            // Resolved on every call, not cached in a field.
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            string filter = string.Empty;
            string relObjectName = string.Empty;
            // Stays null when no case matches; that is what signals "no filter" after the switch.
            List<string> relObjectNameFields = null;

            switch (objectName)
            {
                case "em_attendee__v":
                    // A known parent object with an unhandled field leaves relObjectNameFields
                    // null, so the result is still "TRUE".
                    switch (fieldName)
                    {
                        case Model.EM.MEMAttendee.Names.child_account:
                            filter = GetChildAccountFilterClause(parentModel);
                            relObjectName = "child_account__v";
                            // Both fields used in the child-account filter must exist on
                            // child_account__v.
                            relObjectNameFields = new List<string>()
                            {
                                Model.MChildAccount.Names.child_account,
                                Model.MChildAccount.Names.parent_account
                            };
                            break;
                    }
                    break;
                case "em_event__v":
                    switch (fieldName)
                    {
                        case Model.EM.MEMEvent.Names.venue:
                            // Venues must have eligible status.
                            filter = "em_venue_status__v = '" + EMVenueSchema.fldStatusString(EMVenueSchema.Status.eligible) + "'";
                            relObjectName = Model.EM.MEMVenue.Names.em_venue;
                            relObjectNameFields = new List<string>()
                            {
                                Model.EM.MEMVenue.Names.em_venue_status
                            };
                            break;
                        case Model.EM.MEMEvent.Names.vendor:
                            // Vendors must have eligible status.
                            filter = "em_vendor_status__v = '" + EMVendorSchema.fldStatusString(EMVendorSchema.Status.eligible) + "'";
                            relObjectName = Model.EM.MEMVendor.Names.em_vendor;
                            relObjectNameFields = new List<string>()
                            {
                                Model.EM.MEMVendor.Names.em_vendor_status
                            };
                            break;
                        case Model.EM.MEMEvent.Names.topic:
                            // Topics are catalog entries of the event-topic object type.
                            filter = GetCatalogFilterByObjectTypeApiName(Model.EM.MEMEvent.Names.event_topic);
                            relObjectName = Model.EM.MEMCatalog.Names.em_catalog;
                            relObjectNameFields = new List<string>()
                            {
                                "object_type__v"
                            };
                            break;
                        case Model.EM.MEMEvent.Names.registration_form:
                            // Registration forms are catalog entries of the registration-form
                            // object type.
                            filter = GetCatalogFilterByObjectTypeApiName(Model.EM.MEMEvent.Names.registration_form);
                            relObjectName = Model.EM.MEMCatalog.Names.em_catalog;
                            relObjectNameFields = new List<string>()
                            {
                                "object_type__v"
                            };
                            break;
                    }
                    break;
                case "em_event_budget__v":
                    switch (fieldName)
                    {
                        case Model.EM.MEMEventBudget.Names.budget:
                            // Budgets must be available for use.
                            filter = "em_budget_status__v = '" + EMBudgetSchema.fldStatusString(EMBudgetSchema.Status.availableForUse) + "'";
                            relObjectName = Model.EM.MEMBudget.Names.em_budget;
                            relObjectNameFields = new List<string>()
                            {
                                "em_budget_status__v"
                            };
                            break;
                    }
                    break;
                case "em_event_material__v":
                    switch (fieldName)
                    {
                        case Model.EM.MEMEventMaterial.Names.email_template:
                            // Email templates come from approved documents; both the status and
                            // object-type fields must exist.
                            filter = GetApprovedDocumentFilterClause();
                            relObjectName = Model.MApprovedDocument.Names.approved_document;
                            relObjectNameFields = new List<string>()
                            {
                                "approved_document_status__v",
                                "object_type__v"
                            };
                            break;
                        case Model.EM.MEMEventMaterial.Names.material:
                            // Materials are approved catalog entries whose object type mirrors the
                            // parent's own object type.
                            filter = GetEMCatalogFilterClause(parentModel);
                            relObjectName = Model.EM.MEMCatalog.Names.em_catalog;
                            relObjectNameFields = new List<string>()
                            {
                                "em_catalog_status__v",
                                "object_type__v"
                            };
                            break;
                        case Model.EM.MEMEventMaterial.Names.clm_presentation:
                            // CLM presentations need a non-null, non-empty content channel and
                            // approved or staged status; the OR is wrapped in parentheses so the
                            // channel checks apply to both statuses.
                            filter = "content_channel__v IS NOT NULL AND " +
                                "content_channel__v <> '' AND (" +
                                "clm_presentation_status__v = '" + CLMPresentationSchema.fldStatusString(CLMPresentationSchema.Status.approved) + "' OR " +
                                "clm_presentation_status__v = '" + CLMPresentationSchema.fldStatusString(CLMPresentationSchema.Status.staged) + "')";
                            relObjectName = Model.MCLMPresentation.Names.clm_presentation;
                            relObjectNameFields = new List<string>()
                            {
                                "content_channel__v",
                                "clm_presentation_status__v"
                            };
                            break;
                    }
                    break;
                case "em_event_session_attendee__v":
                    switch (fieldName)
                    {
                        case Model.EM.MEMEventSessionAttendee.Names.attendee:
                            // The attendee, speaker, team member and event session cases all share
                            // the event filter, and each requires event__v on its own target
                            // object.
                            filter = GetEventSessionAttendeeFilterClause(parentModel);
                            relObjectName = Model.EM.MEMAttendee.Names.em_attendee;
                            relObjectNameFields = new List<string>()
                            {
                                "event__v"
                            };
                            break;
                        case Model.EM.MEMEventSessionAttendee.Names.speaker:
                            filter = GetEventSessionAttendeeFilterClause(parentModel);
                            relObjectName = Model.EM.MEMEventSpeaker.Names.em_event_speaker;
                            relObjectNameFields = new List<string>()
                            {
                                "event__v"
                            };
                            break;
                        case Model.EM.MEMEventSessionAttendee.Names.team_member:
                            filter = GetEventSessionAttendeeFilterClause(parentModel);
                            relObjectName = Model.EM.MEMEventTeamMember.Names.em_event_team_member;
                            relObjectNameFields = new List<string>()
                            {
                                "event__v"
                            };
                            break;
                        case Model.EM.MEMEventSessionAttendee.Names.event_session:
                            filter = GetEventSessionAttendeeFilterClause(parentModel);
                            relObjectName = Model.EM.MEMEventSession.Names.em_event_session;
                            relObjectNameFields = new List<string>()
                            {
                                "event__v"
                            };
                            break;
                    }
                    break;
                case "em_event_speaker__v":
                    switch (fieldName)
                    {
                        case Model.EM.MEMEventSpeaker.Names.speaker:
                            // Speakers must have eligible status.
                            filter = "em_speaker_status__v = '" + EMSpeakerSchema.fldStatusString(EMSpeakerSchema.Status.eligible) + "'";
                            relObjectName = Model.EM.MEMSpeaker.Names.em_speaker;
                            relObjectNameFields = new List<string>()
                            {
                                Model.EM.MEMSpeaker.Names.em_speaker_status
                            };
                            break;
                    }
                    break;
            }

            // No handled pair means no restriction.
            if (relObjectNameFields == null)
            {
                return "TRUE";
            }

            // Every listed field must exist on the target object; if one is missing the result is
            // "FALSE" rather than a filter that names an absent field.
            bool fieldsExist = relObjectNameFields.All(field => metadataProvider.DoesFieldExist(relObjectName, field));
            return fieldsExist ? filter : "FALSE";
        }
    }
}
