/*
 * Supplies the account-specific answers that an event attendee screen asks through
 * IEMAttendeeStrategy: the title, the identifier, the object and field names, the event's attendee
 * field configuration, the formatted addresses and the MCCP rows. Addresses come from the
 * account's stored address records, with each record sorted and formatted into one string. The
 * MCCP lookup narrows step by step. It starts from the user's territories, goes to the cycle plans
 * that cover the event start, then to this account's active targets, then to the attendee channels
 * of those cycles, and ends at their plan channels. It returns an empty list as soon as any step
 * finds nothing.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Repository;
using CommonServiceLocator;
using SeltaVo.Model.MCCP;
using SeltaVo.ConnectedMode;

namespace SeltaVo.ViewModel.EM.Strategies
{
    public class AccountAttendeeStrategy : IEMAttendeeStrategy
    {
        private MAccount _account;

        public AccountAttendeeStrategy(MAccount account)
        {
            _account = account;
        }

        public string GetPageTitle()
        {
            return _account.formatted_name__v;
        }

        public string GetSpecialty()
        {
            return _account.account_identifier__v;
        }

        public string GetObjectName()
        {
            return "account__v";
        }

        public string GetObjectId()
        {
            return _account.id;
        }

        public string GetApiObjectType()
        {
            return "accounts";
        }

        public string GetAttendeeField()
        {
            return "account__v";
        }

        public string GetAttendeeFieldsConfig(MEMEvent @event)
        {
            return @event.account_attendee_fields__v;
        }

        public SObject GetModel()
        {
            return _account;
        }

        /// <summary>
        /// Sorts descending on primary_cda__v and then by id as a tiebreak, so the order repeats
        /// between calls. Each country value is resolved to a code before formatting.
        /// </summary>
        public List<string> GetAddresses()
        {
            var addresses = RepoAddress.GetAccountAddresses(
                _account.id, RepoAddress.GetAddressFields(), true)
                .OrderByDescending(a => a.primary_cda__v)
                .ThenBy(a => a.id);
            return addresses.Select(a => MAddress.FormatAddress(
                a.name__v, a.street_address_2_cda__v,
                a.city_cda__v, a.state_province__v, a.postal_code_cda__v,
                EMUtils.ResolveCountryCode(a.country__v), "address__v", "state_province__v"))
                .ToList();
        }

        /// <summary>
        /// Each key is an object, and its value lists the fields that must be queryable for
        /// GetMccpData to run. If any one entry fails the check, no rows are returned.
        /// </summary>
        private static readonly Dictionary<string, string[]> RequiredFLS = new()
        {
            { "mc_cycle_channel__v", ["channel_object__v", "cycle__v"] },
            { "mc_cycle_plan__v", ["end_date__v", "mc_cycle_plan_status__v", "start_date__v", "territory__v"] },
            { "mc_cycle_plan_channel__v", ["cycle_channel__v", "cycle_plan_target__v"] },
            { "mc_cycle_plan_target__v", ["cycle_plan__v", "mc_cycle_plan_target_status__v", "target__v"] }
        };

        public List<EMAttendeeMccpRow> GetMccpData(MEMEvent @event)
        {
            var result = new List<EMAttendeeMccpRow>();

            var eventStartDate = @event.start_date__v;
            // Without an account id or an event start date nothing can be matched, so an empty
            // list is returned before any metadata or database work.
            if (string.IsNullOrEmpty(_account.id) || eventStartDate == null)
                return result;

            var metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            if (!RequiredFLS.All(entry => metadata.Verify(FieldPermission.Queryable, entry.Value, entry.Key)))
                return result;

            var userTerritories = RepoTerritory.GetUserTerritories();
            if (userTerritories.Count == 0)
                return result;

            var repo = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
            var territoryNames = userTerritories.Select(t => t.ApiName).ToArray();
            string[] cyclePlanStatuses = ["in_progress__v", "planned__v"];
            var cyclePlanPredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                new EMPredicate("territory__v", PredComp.In, territoryNames),
                new EMPredicate("mc_cycle_plan_status__v", PredComp.In, cyclePlanStatuses));
            // The repository query filters on territory and status. The date window is then
            // checked in memory and includes both ends, so a plan that ends on the event start day
            // still counts.
            var cyclePlans = repo.GetObjects<MMCCyclePlan>("mc_cycle_plan__v", cyclePlanPredicate)
                .Where(p => p.start_date__v <= eventStartDate && p.end_date__v >= eventStartDate).ToList();
            if (cyclePlans.Count == 0)
                return result;

            // Keyed by cycle id, not by plan id. If two plans share a cycle, the later plan's name
            // replaces the earlier one. Plans that lack a cycle or a name are dropped from both
            // collections.
            var cyclePlanNamesById = new Dictionary<string, string>();
            var cyclePlanIds = new List<string>();
            foreach (MMCCyclePlan cyclePlan in cyclePlans)
            {
                if (!string.IsNullOrEmpty(cyclePlan.cycle__v) && !string.IsNullOrEmpty(cyclePlan.name__v))
                {
                    cyclePlanNamesById[cyclePlan.cycle__v] = cyclePlan.name__v;
                    cyclePlanIds.Add(cyclePlan.id);
                }
            }
            if (cyclePlanIds.Count == 0)
                return result;

            var cyclePlanTargetPredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                new EMPredicate("cycle_plan__v", PredComp.In, cyclePlanIds.ToArray()),
                new EMPredicate("target__v", PredComp.Equals, _account.id),
                new EMPredicate("mc_cycle_plan_target_status__v", PredComp.Equals, "active__v"));
            var cyclePlanTargets = repo.GetObjects<MMCCyclePlanTarget>("mc_cycle_plan_target__v", cyclePlanTargetPredicate);
            if (cyclePlanTargets.Count == 0)
                return result;

            var channelPredicate = new EMPredicate(
                "channel_object__v", PredComp.Equals, "em_attendee__v");
            var cycleChannels = repo.GetObjects<MMCCycleChannel>("mc_cycle_channel__v", channelPredicate);
            if (cycleChannels.Count == 0)
                return result;

            // Keeps only the attendee channels whose cycle belongs to a kept plan. For example, a
            // plan named Q1 on cycle C1 and a channel CH1 on C1 add an entry that maps CH1 to Q1.
            var cycleChannelPlanNamesById = new Dictionary<string, string>();
            var cycleChannelIds = new List<string>();
            foreach (MMCCycleChannel channel in cycleChannels)
            {
                var cycleId = channel.cycle__v;
                if (!string.IsNullOrEmpty(cycleId) && cyclePlanNamesById.TryGetValue(cycleId, out var planName))
                {
                    cycleChannelPlanNamesById[channel.id] = planName;
                    cycleChannelIds.Add(channel.id);
                }
            }
            if (cycleChannelIds.Count == 0)
                return result;

            var targetIds = cyclePlanTargets.Select(t => t.id).ToArray();
            // A plan channel must link both a matching target and a kept channel. Its plan name is
            // then looked up through the channel's cycle.
            var planChannelsPredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                new EMPredicate("cycle_plan_target__v", PredComp.In, targetIds),
                new EMPredicate("cycle_channel__v", PredComp.In, cycleChannelIds.ToArray()));
            var planChannels = repo.GetObjects<MMCCyclePlanChannel>("mc_cycle_plan_channel__v", planChannelsPredicate);

            foreach (var pc in planChannels)
            {
                // Skips any returned row whose channel id has no entry, so every added row carries
                // a plan name.
                if (!cycleChannelPlanNamesById.TryGetValue(pc.cycle_channel__v, out var planName))
                    continue;
                result.Add(new EMAttendeeMccpRow
                {
                    PlanName = planName,
                    Channel = pc.channel__v,
                    TeamChannelActivityGoal = pc.team_channel_activity_goal__v,
                    TeamChannelActivityRemaining = pc.team_channel_activity_remaining__v
                });
            }

            return result;
        }
    }
}
