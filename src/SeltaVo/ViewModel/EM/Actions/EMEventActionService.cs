/*
 * Looks up and applies event status-change actions. FetchMatchingEventAction picks the local
 * action record for a pressed button by scoring candidates against the event's configuration
 * country and current status. The Send methods wrap gateway requests that fetch action data,
 * validate a reschedule and apply an action. PostApplyLocalUpdates writes the resulting status,
 * lock flag and any new times to the local event record. Failures are described by
 * EMEventActionError, which EMEventActionException carries through async code so callers can show
 * its UserMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.ViewModel.EM.Requests;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.EM.Actions
{
    /// <summary>
    /// Errors that can occur when fetching and applying a status change action for an event.
    /// </summary>
    public record EMEventActionError(EMEventActionErrorType Type, string ButtonName = null, string Message = null)
    {
        /// <summary>
        /// Each factory member builds a new error on every access; NoMatch and NetworkError keep
        /// their argument for UserMessage.
        /// </summary>
        public static EMEventActionError NoInternet => new(EMEventActionErrorType.NoInternet);
        public static EMEventActionError NoMatch(string buttonName) =>
            new(EMEventActionErrorType.NoMatch, ButtonName: buttonName);
        public static EMEventActionError SyncError => new(EMEventActionErrorType.SyncError);
        public static EMEventActionError NetworkError(string message) =>
            new(EMEventActionErrorType.NetworkError, Message: message);

        /// <summary>
        /// Maps the error type to localized text. A null button name is formatted as an empty
        /// string, and a network error without a message falls back to the generic error text.
        /// </summary>
        public string UserMessage => Type switch
        {
            EMEventActionErrorType.NoInternet => CommonMessageManager.ConnectionRequiredMessage,
            EMEventActionErrorType.NoMatch => EMMessageManager.FormatNoEventActionMessage(ButtonName ?? ""),
            EMEventActionErrorType.SyncError => EMMessageManager.SyncErrorFoundMessage,
            EMEventActionErrorType.NetworkError => Message ?? TabletMessageManager.ErrorOccurredMessage,
            _ => TabletMessageManager.ErrorOccurredMessage
        };
    }

    /// <summary>
    /// Exception wrapper for <see cref="EMEventActionError"/> so it can flow through async calls.
    /// </summary>
    public class EMEventActionException : Exception
    {
        /// <summary>
        /// Holds the error so a catch block can read its type and UserMessage.
        /// </summary>
        public EMEventActionException(EMEventActionError error) => Error = error;
        public EMEventActionError Error { get; }
    }

    /// <summary>
    /// Production service for eventaction processing.
    /// </summary>
    public class EMEventActionService : IEMEventActionService
    {
        private readonly IEMDatabaseServiceProviding _database;
        private readonly IMetadataProvider _metadata;
        private readonly IGatewayRequestExecutor _gatewayExecutor;

        public EMEventActionService(
            IEMDatabaseServiceProviding database,
            IMetadataProvider metadataProvider,
            IGatewayRequestExecutor gatewayExecutor)
        {
            _database = database;
            _metadata = metadataProvider;
            _gatewayExecutor = gatewayExecutor;
        }

        // Return the best matching event action for the given button name / event, or null if none.
        public MEMEventAction FetchMatchingEventAction(string buttonName, MEMEvent emEvent)
        {
            // Without a configuration country for the event's configuration and country, no action
            // can be scored, so null is returned.
            var ecc = EMUtils.FetchEventConfigurationCountry(
                emEvent.event_configuration__v,
                emEvent.country__v,
                _database);

            if (ecc == null)
            {
                return null;
            }

            // Candidates must match the button name and pass the event-configuration filter;
            // scoring then narrows them further.
            var predicate = new EMCompoundPredicate(
                EMCompoundPredicateType.And,
                new EMPredicate("button_name__v", PredComp.Equals, buttonName),
                EMPredicate.EqualNilOrEmpty("event_configuration__v", emEvent.event_configuration__v));

            // Actions scoring null are dropped and the highest score wins; OrderByDescending is
            // stable, so ties keep database order. With no candidate, FirstOrDefault yields a
            // default tuple whose action is null. Example: an action whose country override equals
            // the configuration country and that has no starting status scores 2, so it beats an
            // action with only a matching starting status, which scores 1.
            var bestMatch = _database.GetObjects<MEMEventAction>("em_event_action__v", predicate)
                .Select(a => (action: a, score: ScoreForAction(a, ecc.id, emEvent.em_event_status__v)))
                .Where(x => x.score.HasValue)
                .OrderByDescending(x => x.score)
                .FirstOrDefault()
                .action;

            return bestMatch;
        }

        // Return the team member's role on the passed event or null if none.
        public string FetchCurrentUserTeamMemberRole(MEMEvent emEvent)
        {
            string userId = MUser.LoginUser?.id;
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }

            // The event may be referenced by its server id or its mobile id, so both non-empty ids
            // are matched. If several team member rows match, the first one's role is returned.
            var predicate = new EMCompoundPredicate(
                EMCompoundPredicateType.And,
                new EMPredicate("team_member__v", PredComp.Equals, userId),
                new EMPredicate(
                    "event__v",
                    PredComp.In,
                    new[] { emEvent.id, emEvent.mobile_id__v }.Where(id => !string.IsNullOrEmpty(id)).ToArray()));

            return _database.GetObjects<MEMEventTeamMember>("em_event_team_member__v", predicate)
                .FirstOrDefault()
                ?.role__v;
        }

        // Return the budget records linked to the passed event.
        public IReadOnlyList<MEMBudget> FetchBudgetsForEvent(MEMEvent emEvent)
        {
            // Check metadata read permission on budgets and event budgets
            if (!_metadata.Verify(FieldPermission.Read, new[] { "start_date__v", "end_date__v" }, "em_budget__v") ||
                !_metadata.Verify(FieldPermission.Read, new[] { "event__v" }, "em_event_budget__v"))
            {
                // Without read access to budget dates or event links, an empty list is returned
                // rather than a partial result.
                return Array.Empty<MEMBudget>();
            }

            string[] eventIds = new[] { emEvent.id, emEvent.mobile_id__v }
                .Where(id => !string.IsNullOrEmpty(id))
                .ToArray();

            var predicate = new EMPredicate("event__v", PredComp.In, eventIds);

            // Budgets are reached in two steps: the event budget link rows for the event's ids
            // give budget ids, and those ids then select the budget records.
            string[] foundBudgetIds = _database
                .GetObjects<MEMEventBudget>("em_event_budget__v", predicate)
                .Choose(eb => eb.budget__v)
                .ToArray();

            // No link rows means no budgets, so the second query is skipped.
            if (foundBudgetIds.Length == 0)
            {
                return Array.Empty<MEMBudget>();
            }

            var ref2 = new EMPredicate("id", PredComp.In, foundBudgetIds);
            return _database.GetObjects<MEMBudget>("em_budget__v", ref2);
        }

        public Task<EMEventActionGetDataResponse> SendEventActionGetDataRequest(
            string eventId,
            string actionName,
            CancellationToken cancellationToken)
            => _gatewayExecutor.SendAsync<EMEventActionGetDataResponse>(
                new EMEventActionGetDataRequest(eventId, actionName),
                cancellationToken);

        /// <summary>
        /// Start and end times are sent as database-format strings; a time that converts to null is
        /// sent as an empty string.
        /// </summary>
        public Task<EMEventRescheduleValidationResponse> SendRescheduleValidationRequest(
            string eventId,
            DateTime startTime,
            DateTime endTime,
            CancellationToken cancellationToken)
            => _gatewayExecutor.SendAsync<EMEventRescheduleValidationResponse>(
                new EMEventRescheduleValidationRequest(
                    eventId,
                    LocalizationUtils.convertSourceDatetimeToDBString(startTime) ?? string.Empty,
                    LocalizationUtils.convertSourceDatetimeToDBString(endTime) ?? string.Empty),
                cancellationToken);

        public Task<GatewayResponse> SendEventActionApplyRequest(
            string eventId,
            string actionId,
            EMEventActionApplyBody body,
            CancellationToken cancellationToken)
            => _gatewayExecutor.SendAsync<GatewayResponse>(
                new EMEventActionApplyRequest(eventId, actionId, body),
                cancellationToken);

        /// <summary>
        /// Writes the status reached by the action to the local event record, plus the lock flag
        /// when the user may edit it.
        /// </summary>
        public void PostApplyLocalUpdates(
            MEMEvent emEvent,
            MEMEventAction action,
            DateTime? newStartTime = null,
            DateTime? newEndTime = null)
        {
            var updates = new Dictionary<string, object>
            {
                ["em_event_status__v"] = action.ending_status__v,
            };

            // The lock field is only touched with edit permission. The unlock button is checked
            // first, so it clears the lock even if its ending status is closed. Any other action
            // ending in closed sets the lock, and all other actions leave it as it is.
            if (_metadata.Verify(FieldPermission.Edit, new[] { "lock__v" }, "em_event__v"))
            {
                if (action.button_name__v == "unlock__v")
                {
                    updates["lock__v"] = false;
                }
                else if (action.ending_status__v == "closed__v")
                {
                    updates["lock__v"] = true;
                }
            }

            // New start and end times are written only when given, each independently of the
            // other.
            if (newStartTime.HasValue)
            {
                updates["start_time__v"] = newStartTime.Value;
            }
            if (newEndTime.HasValue)
            {
                updates["end_time__v"] = newEndTime.Value;
            }

            _database.UpdateObject(emEvent, updates, EMUpdateMode.LocalDBOnly);
        }

        // ECC override is a weightier scoring mechanism.
        private static int? ScoreForAction(MEMEventAction action, string eccId, string currentStatus)
        {
            // A blank country override or starting status matches any event and adds nothing,
            // while a set value that differs excludes the action by returning null. A matching
            // country override adds 2 and a matching starting status adds 1, so scores range from
            // 0 to 3 and a country match outranks a status match.
            int score = 0;
            if (!string.IsNullOrEmpty(action.country_override__v))
            {
                if (action.country_override__v != eccId)
                {
                    return null;
                }
                
                score += 2;
            }

            if (!string.IsNullOrEmpty(action.starting_status__v))
            {
                if (action.starting_status__v != currentStatus)
                {
                    return null;
                }
                
                score++;
            }

            return score;
        }
    }
}
