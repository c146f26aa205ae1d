/*
 * Selects the page layout, visible buttons, help text and related settings for event-management
 * records by matching the current event against event layout rows stored in the local database. A
 * criteria object is built first from the event, the user's team role, the application profile,
 * the event configuration country and field-level permission checks. GetEMEventLayout turns that
 * criteria into a compound query, and it scores the candidate rows to pick one. GetVLayout,
 * IsButtonVisible, GetLayoutSource and the message lookups all start from that chosen row. When
 * permissions are missing or no row matches, every path falls back to the metadata's default
 * layout or to showing everything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using Metadata.SeltaVo.Metadata.VaultLayout;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services;
using MelneDor.Common;
using SeltaVo.ConnectedMode;
using SeltaVo.Repository.EM;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.MetadataRM;
using MelneDor.Common.Wrappers;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.ViewModel.EM.PLE {
    public class PageLayoutEngine : IPageLayoutEngine {
        private readonly IMetadataProvider _metadata;
        private readonly IMessageService _messageService;
        private readonly IEMDatabaseServiceProviding _database;

        /// <summary>
        /// Each dependency is optional: a null argument is resolved from the service locator, so
        /// tests can inject fakes while runtime callers pass nothing.
        /// </summary>
        public PageLayoutEngine(
            IMetadataProvider metadata = null,
            IMessageService messageService = null,
            IEMDatabaseServiceProviding database = null) {
            _metadata = metadata ?? ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _messageService = messageService ?? ServiceLocator.Current.GetInstance<IMessageService>();
            _database = database ?? ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
        }

        /// <summary>
        /// Combines object-level permission with the event layout's button list; an object with no
        /// describe result hides every button.
        /// </summary>
        public bool IsButtonVisible(PLEButton button, PLECriteria criteria) {
            // with OLS, some objects may not appear in the list of buttons
            var desc = _metadata.GetDescribeObjectResult(criteria.ObjectName);
            if (desc == null) return false;

            // Event backward compatibility (PLE not set -> show everything)
            var eventLayout = GetEMEventLayout(criteria);
            // With no matching event layout, the null-conditional yields null and the button
            // counts as listed. For example, a Delete button with CanDelete true is then visible.
            var buttons = eventLayout?.VisibleButtonsList.Contains(button.Name()) ?? true;

            // Only Edit and Delete carry an OLS check, so any other button passes OLS here.
            var ols = button switch {
                PLEButton.Edit => _metadata.CanUpdate(criteria.ObjectName),
                PLEButton.Delete => _metadata.CanDelete(criteria.ObjectName),
                _ => true
            };

            // In OLS-only mode the layout's button list is ignored entirely, so a button missing
            // from visible_buttons__v still shows if OLS allows it.
            if (criteria.OnlyUseOLSForButtons) return ols;
            return buttons && ols;
        }

        /// <summary>
        /// Maps each requested object type id to the fields its resolved layout shows, with their
        /// required and read-only flags.
        /// </summary>
        public Dictionary<string, List<PageLayoutFieldData>> GetLayoutFieldDataByObjectTypeId(SeltaVo.Model.EM.MEMEvent emEvent, string objectName, HashSet<string> objectTypeIds) {
            var pleObjectType = PLEObjectTypeExtensions.FromObjectName(objectName);

            // An object name that does not map to a PLE object type yields an empty map rather
            // than null.
            if (pleObjectType == null) {
                return new Dictionary<string, List<PageLayoutFieldData>>();
            }

            // Ids whose layout resolves to null are dropped, so the result can have fewer keys
            // than objectTypeIds. The keys come from a set, so ToDictionary never sees a duplicate
            // key.
            return objectTypeIds
                .Select(id => (id, layout: GetVLayout(CreatePLECriteria(emEvent, (PLEObjectType)pleObjectType, id))))
                .Where(x => x.layout != null)
                .ToDictionary(
                    x => x.id,
                    x => x.layout.DetailSections
                        .SelectMany(s => s.Items)
                        .Where(i => !string.IsNullOrEmpty(i.Field))
                        .Select(i => new PageLayoutFieldData(i.Field, i.Required, i.ReadOnly))
                        .ToList());
        }

        /// <summary>
        /// Returns the PLE-selected layout when an event layout row names one that exists in the
        /// describe result; otherwise it returns the default layout for the object type. Either
        /// way, the result is a fresh copy with its action list chosen here.
        /// </summary>
        public DescribeLayout GetVLayout(PLECriteria criteria) {
            var describeLayoutResult = _metadata.GetDescribeLayoutResult(criteria.ObjectName);
            if (describeLayoutResult == null) return null;

            var eventLayout = GetEMEventLayout(criteria);

            if (eventLayout != null) {
                // Both the candidate names and the PLE id are plain strings. Matching is by prefix
                // because the stored layout names carry extra text after the id.
                var layoutId = GetPageLayoutId(eventLayout, criteria);
                // This should always be true, but just in case
                // Layouts from PLE will always have an object type prepended after PLE denormalization
                var pleLayout = string.IsNullOrEmpty(layoutId)
                    ? null
                    : describeLayoutResult.Layouts
                        .Where(l => l.Name.StartsWith(layoutId))
                        .OrderBy(l => l.Name.Length) // If we have multiple matches, pick the most specific one
                        .FirstOrDefault();
                if (pleLayout != null) {
                    return LayoutFrom(pleLayout, GetVisibleActions(criteria.ObjectName, criteria.ObjectTypeId, eventLayout));
                }
            }

            // The default layout keeps its own actions, so every button shows without PLE.
            var defaultLayout = _metadata.GetDescribeLayout(criteria.ObjectName, criteria.ObjectTypeId);
            if (defaultLayout == null) return null;
            return LayoutFrom(defaultLayout, defaultLayout.Actions ?? Array.Empty<DescribeLayoutAction>());
        }

        /// <summary>
        /// Builds the action list in the order that visible_buttons__v gives. Names that resolve to
        /// no action are left out, so the result may be shorter than the list.
        /// </summary>
        private DescribeLayoutAction[] GetVisibleActions(string objectName, string objectTypeId, Model.EM.MEMEventLayout emLayout) {
            // The PLE layout may list actions that OLS has removed from the available button pool
            var actionSource = _metadata.GetDescribeLayout(objectName, objectTypeId)?.Actions
                                 ?? Array.Empty<DescribeLayoutAction>();
            return emLayout.VisibleButtonsList
                .Select(buttonName => (buttonName, action: ResolveAction(buttonName, actionSource, objectName)))
                .Where(a => a.action != null)
                .Select(a => a.action)
                .ToArray();
        }

        /// <summary>
        /// Looks in the metadata actions first, and only for Edit and Delete does it build a
        /// synthetic action when OLS allows the operation.
        /// </summary>
        private DescribeLayoutAction ResolveAction(string buttonName, DescribeLayoutAction[] actionSource, string objectName) {
            // Viewable/Executable is honored to make sure we get the appropriate action name in case of overriding (custom name)
            var fromLayout = actionSource.FirstOrDefault(a => a.Name.ToLowerInvariant() == buttonName && a.Viewable && a.Executable);
            if (fromLayout != null) return fromLayout;

            // A synthetic action appears only when no suitable metadata action exists, and it uses
            // the fixed name and the shared localized label.
            if (buttonName == PLEButton.Edit.Name() && _metadata.CanUpdate(objectName)) {
                return new DescribeLayoutAction("edit__v", CommonMessageManager.EditMessage);
            }

            if (buttonName == PLEButton.Delete.Name() && _metadata.CanDelete(objectName)) {
                return new DescribeLayoutAction("delete__v", CommonMessageManager.DeleteMessage);
            }

            return null;
        }

        /// <summary>
        /// Builds a new layout object, so replacing the action list never alters the metadata
        /// layout it was copied from.
        /// </summary>
        private static DescribeLayout LayoutFrom(DescribeLayout source, DescribeLayoutAction[] actions) => new() {
            Name = source.Name,
            Sections = source.Sections,
            Rules = source.Rules,
            Actions = actions
        };

        /// <summary>
        /// Reports where the layout shown for these criteria came from. Each call re-runs the event
        /// layout query, once through GetVLayout and once directly.
        /// </summary>
        public PLELayoutSource GetLayoutSource(PLECriteria criteria) {
            var vLayout = GetVLayout(criteria);
            var emLayout = GetEMEventLayout(criteria);
            if (vLayout is null || emLayout is null) { 
                return PLELayoutSource.Default;
            }

            var layoutId = GetPageLayoutId(emLayout, criteria);
            // A layout name that does not start with the PLE id means GetVLayout fell back to the
            // default layout, which is reported as Default.
            if (string.IsNullOrEmpty(layoutId) || !vLayout.Name.StartsWith(layoutId)) {
                return PLELayoutSource.Default;
            }

            if (!criteria.UsesExtendedPLEMatching) {
                return PLELayoutSource.PLE;
            }

            return PLELayoutSource.ExtendedPLE;
        }

        /// <summary>
        /// A new event has no id yet, so its criteria use the default team role from the picklist
        /// instead of a team member lookup.
        /// </summary>
        public string GetHelpTextHtml(SeltaVo.Model.EM.MEMEvent emEvent, bool isNewEvent) {
            var criteria = isNewEvent
                ? CreatePLECriteriaForNewEvent(emEvent.event_configuration__v, emEvent.country__v, emEvent.Status,
                    emEvent.RecordTypeId)
                : CreatePLECriteria(emEvent);
            return ResolveTortenexMessageContent(l => l.help_text__v, criteria);
        }

        public string GetExpenseRelatedSectionFields(SeltaVo.Model.EM.MEMEvent emEvent) {
            return ResolveTortenexMessageContent(l => l.expense_related_section_fields__v, CreatePLECriteria(emEvent));
        }

        /// <summary>
        /// HasExtendedPLEPermissions already requires the basic permissions, so the first check
        /// returns true whenever the basic permissions are missing.
        /// </summary>
        public bool ShouldUseFallbackLayout(PLECriteria criteria) {
            // When permissions are not present, the PLE layout shouldn't be used, falling back to the old layout
            if (!HasBasicPLEPermissions && !HasExtendedPLEPermissions) return true;

            // If basic permissions are present, but extended permissions aren't present,
            // we should use the PLE layout only if the extended criteria wasn't being matched
            if (HasBasicPLEPermissions && !HasExtendedPLEPermissions && criteria.UsesExtendedPLEMatching) return true;

            return false;
        }

        /// <summary>
        /// Recomputed on every read from metadata: the layout object type, both objects and
        /// queryable access to all listed em_event_layout__v fields must be present.
        /// </summary>
        public bool HasBasicPLEPermissions {
            get {
                var emEventLayoutDescribeObject = _metadata.GetObjectTypeByApiName("event_layout__v", "em_event_layout__v");
                var emEventLayoutObject = _metadata.GetDescribeObjectResult("em_event_layout__v");
                var applicationProfileObject = _metadata.GetDescribeObjectResult("application_profile__v");
                var fieldPermissionOnEEL = _metadata.Verify(FieldPermission.Queryable, [
                    "application_profile__v",
                    "country_override__v",
                    "event_configuration__v",
                    "event_layout__v",
                    "event_status__v",
                    "event_team_role__v",
                    "visible_buttons__v"
                ],"em_event_layout__v");
                return
                    emEventLayoutDescribeObject != null &&
                    emEventLayoutObject != null &&
                    applicationProfileObject != null &&
                    fieldPermissionOnEEL;
            }
        }

        /// <summary>
        /// Adds the related-object layout type and its three fields on top of the basic check,
        /// which it evaluates again.
        /// </summary>
        public bool HasExtendedPLEPermissions {
            get {
                var relatedObjectLayoutDescribeObject =
                    _metadata.GetObjectTypeByApiName("related_object_layout__v", "em_event_layout__v");
                var fieldPermissionOnRelatedObjectLayooutFields = _metadata.Verify(FieldPermission.Queryable,[
                    "page_layout__v",
                    "referenced_object_type__v",
                    "event_object_name__v"
                    ],"em_event_layout__v");
                return HasBasicPLEPermissions &&
                    relatedObjectLayoutDescribeObject != null &&
                    fieldPermissionOnRelatedObjectLayooutFields;
            }
        }

        /// <summary>
        /// Returns null in fallback mode or when no row matches; otherwise it returns the single
        /// best-scoring row.
        /// </summary>
        public MEMEventLayout GetEMEventLayout(PLECriteria criteria) {
            if(ShouldUseFallbackLayout(criteria)) return null;

            // A null event configuration is matched with the nil predicate, not with an equality
            // on null.
            var eventConfigurationPredicate = criteria.EventConfiguration == null
                ? EMPredicate.NilPredicate("event_configuration__v")
                : new EMPredicate("event_configuration__v", PredComp.Equals, criteria.EventConfiguration);

            // Basic matching restricts rows with the nil-or-empty predicate on the object name,
            // while extended matching requires the row's event_object_name__v to equal the
            // criteria's object name.
            var eventObjectNamePredicate = criteria.UsesExtendedPLEMatching
                ? new EMPredicate("event_object_name__v", PredComp.Equals, criteria.ObjectName)
                : EMPredicate.NilOrEmpty("event_object_name__v");

            var predicates = new List<EMPredicate> {
                eventObjectNamePredicate,
                eventConfigurationPredicate,
                EMPredicate.EqualNilOrEmpty("event_status__v", criteria.EventStatus),
                EMPredicate.EqualNilOrEmpty("country_override__v", criteria.CountryOverride),
                EMPredicate.EqualNilOrEmpty("application_profile__v", criteria.ApplicationProfile),
                EMPredicate.EqualNilOrEmpty("event_team_role__v", criteria.TeamMemberRole),
            };

            if (criteria.UsesExtendedPLEMatching) {
                predicates.Add(EMPredicate.EqualNilOrEmpty("referenced_object_type__v", criteria.ReferencedObjectTypeName));
            }

            var query = new EMCompoundPredicate(EMCompoundPredicateType.And, predicates.ToArray());
            var layouts = _database.GetObjects<MEMEventLayout>("em_event_layout__v", query) ?? new List<MEMEventLayout>();
            if (!layouts.Any()) return null; // We can't tell the difference between errors in the database, or lack of the object type in the mobile layout

            var fields = criteria.WeightedFieldsForScoring;
            // Among several matching rows the highest score wins. OrderByDescending is stable, so
            // on a tie the row the database returned first is chosen.
            return layouts
                .OrderByDescending(l => Score(l, fields))
                .First();
        }

        /// <summary>
        /// A null type id short-circuits to null without a metadata lookup.
        /// </summary>
        private string GetObjectTypeApiName(PLEObjectType pleObjectType, string objectTypeId) {
            if (objectTypeId == null) return null;
            return _metadata.GetObjectTypeApiNameById(objectTypeId, pleObjectType.GetObjectName());
        }

        /// <summary>
        /// Finds the user's role on the event, matching the event by either its server id or its
        /// mobile id.
        /// </summary>
        public string GetTeamMemberRole(string eventId, string eventMobileId, string userId) {
            if (eventId == null || userId == null) return null;
            var teamMemberPred = new EMPredicate("team_member__v", PredComp.Equals, userId);
            var evPred = new EMCompoundPredicate(EMCompoundPredicateType.Or,
                new EMPredicate("event__v", PredComp.Equals, eventId),
                new EMPredicate("event__v", PredComp.Equals, eventMobileId));

            EMPredicate resultPred;
            // Group-based membership is considered only when group_name__v is queryable; without
            // it, only direct team member rows match.
            if (_metadata.Verify(FieldPermission.Queryable, ["group_name__v"], "em_event_team_member__v")) {
                var groupsArr = GetUserGroups().Choose(g => g.Name).ToArray();
                var groupPred = new EMPredicate("group_name__v", PredComp.In, groupsArr);
                resultPred = new EMCompoundPredicate(EMCompoundPredicateType.Or, teamMemberPred, groupPred);
            } else {
                resultPred = teamMemberPred;
            }

            var query = new EMCompoundPredicate(EMCompoundPredicateType.And, evPred, resultPred);
            return GetRoleFromTeamMembers(
                _database.GetObjects<MEMEventTeamMember>("em_event_team_member__v", query) ??
                new List<MEMEventTeamMember>());
        }

        /// <summary>
        /// Returns an empty list when there is no user info or the user has no groups. Otherwise it
        /// loads group records whose id is among the user's group ids, converted to strings.
        /// </summary>
        private List<MGroup> GetUserGroups() {
            var groups = _metadata.GetUserInfo()?.groups;
            if (groups == null) return new List<MGroup>();
            if (!groups.Any()) return new List<MGroup>();

            var groupsArr = groups.Choose(id => id.ToString()).ToArray();
            var groupsPred = new EMPredicate("id", PredComp.In, groupsArr);
            return _database.GetObjects<MGroup>("group__sys", groupsPred);
        }

        private string GetDefaultTeamMemberRole() {
            return _metadata.GetTortenexPicklistDefaultValue("role__v", "em_event_team_member__v");
        }

        /// <summary>
        /// Reads the application_profile__v value from the user record, giving null when there is
        /// no user id, no record or no value.
        /// </summary>
        private string GetApplicationProfile(string userId) {
            if (userId == null) return null;

            var user = (SObject)_database.GetObject<MUser>("user__sys", userId);
            if (user == null) return null;

            var profileId = user.GetValue("application_profile__v");
            return profileId?.ToString();
        }

        public PLECriteria CreatePLECriteria(SeltaVo.Model.EM.MEMEvent emEvent, PLEObjectType pleObjectType, string objectTypeId, string teamMemberRole = null) {
            return CreatePLECriteriaInternal(
                emEvent.id, emEvent.mobile_id__v,
                emEvent.event_configuration__v, emEvent.country__v, emEvent.Status,
                pleObjectType, objectTypeId, teamMemberRole);
        }

        private PLECriteria CreatePLECriteriaInternal(string eventId, string eventMobileId, string eventConfigurationId, string countryId, string status, PLEObjectType pleObjectType, string objectTypeId, string teamMemberRole) {
            var userId = _metadata.GetUserInfo()?.userId;

            // A role passed by the caller skips the team member query; new events rely on this by
            // passing the picklist default.
            var finalTeamMemberRole = teamMemberRole ?? GetTeamMemberRole(eventId, eventMobileId, userId);
            var applicationProfile = GetApplicationProfile(userId);
            var objectName = GetObjectTypeApiName(pleObjectType, objectTypeId);
            // The criteria keep the id of the event configuration country record; they keep null
            // when none is found.
            var evConfig = EMUtils.FetchEventConfigurationCountry(eventConfigurationId, countryId, _database);

            var hasFLS = CheckFLS(pleObjectType);

            return new PLECriteria(pleObjectType, objectTypeId, eventConfigurationId, objectName, evConfig?.id, status,
                applicationProfile, finalTeamMemberRole, hasFLS);
        }

        /// <summary>
        /// Only the three expense object types depend on a layout field on em_event_layout__v, so
        /// every other type reports NotNeeded.
        /// </summary>
        public PLECriteria.FLSStatus CheckFLS(PLEObjectType pleObjectType) {
            bool IsAvailable(string fieldName) => _metadata.Verify(FieldPermission.Queryable, [fieldName], "em_event_layout__v");

            // Only expense events/estimates are currently supported
            return pleObjectType switch {
                PLEObjectType.EmExpenseEstimate => IsAvailable("expense_estimate_layout__v") ? PLECriteria.FLSStatus.Available : PLECriteria.FLSStatus.Missing,
                PLEObjectType.ExpenseHeader => IsAvailable("expense_header_layout__v") ? PLECriteria.FLSStatus.Available : PLECriteria.FLSStatus.Missing,
                PLEObjectType.ExpenseLine => IsAvailable("expense_line_layout__v") ? PLECriteria.FLSStatus.Available : PLECriteria.FLSStatus.Missing,
                _ => PLECriteria.FLSStatus.NotNeeded,
            };
        }

        private MEMEvent FetchEMEvent(MEMObject relatedObject, PLEObjectType pleObjectType) {
            var eventId = EMUtils.GetEmEventId(relatedObject);
            if (eventId == null) {
                return null;
            }
            return _database.GetObject<MEMEvent>("em_event__v", eventId);
        }

        /// <summary>
        /// An event is handled directly. Any other object is mapped to its PLE type and parent
        /// event, and null comes back when either step fails.
        /// </summary>
        public PLECriteria? CreatePLECriteria(MEMObject pleObject) {
            if (pleObject is MEMEvent memEvent) {
                return CreatePLECriteria(memEvent);
            }

            var pleObjectType = PLEObjectTypeExtensions.FromObjectName(pleObject.SObjName);
            if (pleObjectType == null) return null; // data corruption / wrong object in src table

            var emEvent = FetchEMEvent(pleObject, (PLEObjectType)pleObjectType);
            if (emEvent == null) {
                return null;
            }

            // The criteria use the related object's own object type, while the event supplies the
            // configuration, country and status.
            return CreatePLECriteria(emEvent, (PLEObjectType)pleObjectType, pleObject.object_type__v);
        }

        public PLECriteria CreatePLECriteria(MEMEvent emEvent) {
            return CreatePLECriteria(emEvent, PLEObjectType.EmEvent, emEvent.RecordTypeId);
        }

        public PLECriteria CreatePLECriteriaForNewEvent(string eventConfigurationId, string countryId, string status, string objectTypeId) {
            var teamMemberRole = GetDefaultTeamMemberRole();
            return CreatePLECriteriaInternal(null, null,
                eventConfigurationId, countryId, status,
                PLEObjectType.EmEvent, objectTypeId, teamMemberRole);
        }

        /// <summary>
        /// Picks which layout column of the event layout row names the page layout. An expense type
        /// without Available FLS matches no guarded branch and falls through to page_layout__v.
        /// </summary>
        public string GetPageLayoutId(Model.EM.MEMEventLayout eventLayout, PLECriteria criteria)
        {
            // For Cat 1, we need to check FLS, because if FLS is not available
            // we need to use the Event PLE, and not PLE for Category 1 objects
            return criteria.PleObjectType switch
            {
                PLEObjectType.EmExpenseEstimate when criteria.HasFLS == PLECriteria.FLSStatus.Available => eventLayout.expense_estimate_layout__v,
                PLEObjectType.ExpenseHeader when criteria.HasFLS is PLECriteria.FLSStatus.Available => eventLayout.expense_header_layout__v,
                PLEObjectType.ExpenseLine when criteria.HasFLS is PLECriteria.FLSStatus.Available => eventLayout.expense_line_layout__v,
                PLEObjectType.EmEvent => eventLayout.event_layout__v,
                _ => eventLayout.page_layout__v
            };
        }

        /**
         * Fields like help_text store __v/field/ platform message names separated by a ";;" for 19.6 compatibility.
         * This parses the value and returns the messages content.
         */
        private string ResolveTortenexMessageContent(Func<Model.EM.MEMEventLayout, string> fieldSelector, PLECriteria criteria) {
            // Resolution goes through GetEMEventLayout, so fallback mode or a missing row yields
            // null.
            var eventLayout = GetEMEventLayout(criteria);
            if (eventLayout == null) {
                return null;
            }

            var value = fieldSelector.Invoke(eventLayout);
            if (value == null) {
                return null;
            }

            // Only the first and last parts are passed on: "a;;b;;c" calls GetMessageText("a",
            // "c"). A value without the separator returns null, and so does a null message
            // service.
            var components = value.Split(";;");
            if (components.Length >= 2) {
                return _messageService?.GetMessageText(components.First(), components.Last());
            }

            return null;
        }

        /// <summary>
        /// Adds the weight of each field whose selected value on the row is non-empty. With weights
        /// 4, 2 and 1 and only the first and third fields set, the score is 5.
        /// </summary>
        public static int Score(Model.EM.MEMEventLayout eventLayout, IReadOnlyList<PLECriteria.WeightedField> weightedFields) {
            return weightedFields.Sum(field => string.IsNullOrEmpty(field.ValueSelector(eventLayout)) ? 0 : field.Weight);
        }

        /// <summary>
        /// false sorts before true, so rows naming a team member come before group-only rows; ties
        /// go to the earliest created date. An empty sequence gives null.
        /// </summary>
        public static string GetRoleFromTeamMembers(IEnumerable<MEMEventTeamMember> teamMembers) {
            // First, we get records with specific team roles and not groups
            // likely the specific person that created the record
            // Second, if not, we fallback to records where the person was added to record directly
            // If neither of those pick #1 created
            return teamMembers
                .OrderBy(tm => string.IsNullOrEmpty(tm.team_member__v))
                .ThenBy(tm => tm.created_date__v)
                .FirstOrDefault()?.role__v;
        }
    }
}
