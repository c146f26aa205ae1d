/*
 * Reads case records through DataServiceUtils queries and picks out the text that seeds the
 * initial status note. GetInitialStatusNoteComment drives the main flow: it chooses one timeline
 * entry from GetTimelines, then reads that entry's comments through GetComments. GetConversation
 * narrows GetConversations to the newest inbound, non-collaboration conversation. All methods
 * share one metadata provider resolved from the service locator.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    internal static class RepoCases
    {
        /// <summary>
        /// Resolved when the class is first touched, so the service locator must already be set up
        /// by then.
        /// </summary>
        private static readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static List<MCaseTimeline> GetTimelines(MCase caseObj)
        {
            // Only state-change timeline entries are kept. The type is looked up by API name so
            // the filter can compare against the stored object type id.
            string timelineTypeId = _metadataProvider.GetObjectTypeIdByApi("state_change__v", "case_timeline__v", ObjectTypeFilter.Default);
            string where = $"case_number__v = '{caseObj.id}' AND {nameof(SObject.object_type__v)} = '{timelineTypeId}'";
            return DataServiceUtils.GetObjectsByQuery("case_timeline__v", where).OfType<MCaseTimeline>().ToList();
        }

        public static List<MCaseComment> GetComments(string timelineId)
        {
            string where = nameof(MCaseComment.timeline_event__v) + " = '" + timelineId + "'";
            return DataServiceUtils.GetObjectsByQuery("case_comment__v", where).OfType<MCaseComment>().ToList();
        }

        public static List<MCaseConversation> GetConversations(MCase caseObj)
        {
            string where = "case__v = '" + caseObj.id + "'";
            return DataServiceUtils.GetObjectsByQuery("case_conversation__v", where).OfType<MCaseConversation>().ToList();
        }

        public static MCaseConversation GetConversation(MCase caseObj)
        {
            var collaborationTypeId = _metadataProvider.GetObjectTypeIdByApi("collaboration__v", "case_conversation__v", ObjectTypeFilter.Default);
            // Drops collaboration-type and outbound conversations, then takes the newest by
            // creation date. Returns null when none remain.
            return GetConversations(caseObj)
                .Where(x => x.object_type__v != collaborationTypeId && x.conversation_direction__v != MCaseConversation.conversation_direction__v_enumvalues.outbound__v)
                .OrderByDescending(x => x.created_date__v)
                .FirstOrDefault();
        }

        // <summary>
        //   Returns the comment text for determining the initial md status
        // </summary>

        public static string GetInitialStatusNoteComment(MCase caseObj)
        {
            // A case still in the new state returns null without any timeline query.
            if (caseObj.state__v == MCase.state__v_enumvalues.new_state__v)
                return null;

            bool isClosed = caseObj.state__v == MCase.state__v_enumvalues.closed_state__v;
            List<MCaseTimeline> timelines = GetTimelines(caseObj);
            MCaseTimeline targetEntry;
            // A closed case skips its closing transition and uses the latest entry into
            // solved_state__v. Any other case takes its newest entry, whatever the target state.
            if (isClosed)
            {
                // for a closed case we need the timeline with the last to_state solved_state__v
                targetEntry = timelines.Where(x => x.to_state__v == MCase.state__v_enumvalues.solved_state__v).OrderByDescending(x => x.created_date__v)
                    .FirstOrDefault();
            }
            else
                targetEntry = timelines.OrderByDescending(x => x.created_date__v)
                    .FirstOrDefault();

            // Null when a closed case never reached solved_state__v or when the case has no
            // timeline entries.
            if (targetEntry == null)
                return null;
            // The query already filters on the entry id, and the predicate checks it again. When
            // the entry has no comment, the method returns null.
            MCaseComment comment = GetComments(targetEntry.id)
                    .FirstOrDefault(x => x.timeline_event__v == targetEntry.id);
            return comment?.text__v;
        }
    }
}
