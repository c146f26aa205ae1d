/*
 * Builds and applies the attendee filters for a manage sheet: status, attendee type, meal opt-in
 * and walk-in status, plus one "only show my attendees" toggle. UpdateRecords rebuilds every group
 * from the current records and metadata inside RebuildItems, carries earlier selections over by
 * value, and then publishes the visible Groups; the toggle is left out of Groups and exposed
 * through ToggleFilter. GetPredicate copies the current selections into a closure, so it has to be
 * called again after a selection changes. The toggle's territory check queries the local database
 * once per instance and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SeltaVo.Model;
using SeltaVo.Repository.EM;
using SeltaVo.Settings;
using Metadata.SeltaVo.Metadata.Interface;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.ViewModel.EM
{
    public class EMAttendeeFilterStrategy : EMManageSheetFilterStrategyBase
    {
        private const string StatusField = "em_attendee_status__v";
        private const string TypeField = "attendee_type__v";
        private const string MealField = "meal_opt_in__v";
        private const string WalkInField = "walk_in_status__v";
        private const string OwnerField = "ownerid__v";
        private const string UserField = "user__v";
        private const string AccountField = "account__v";
        private const string TerritoryField = "territory__v";
        private const string OnlyShowMyRecordsMessage = "only_show_my_records__v";
        private const string EventsManagementCategory = "events_management__v";

        /// <summary>
        /// Each group starts as an empty array so that AllItems, ToggleFilter and GetPredicate work
        /// before the first UpdateRecords. UpdateRecords replaces each array with a new one rather
        /// than changing it in place.
        /// </summary>
        private ManageSheetFilterItem[] _statusFilters = Array.Empty<ManageSheetFilterItem>();
        private ManageSheetFilterItem[] _typeFilters = Array.Empty<ManageSheetFilterItem>();
        private EMBooleanFilterItem[] _mealFilters = Array.Empty<EMBooleanFilterItem>();
        private ManageSheetFilterItem[] _walkInFilters = Array.Empty<ManageSheetFilterItem>();
        private EMBooleanFilterItem[] _myAttendeeFilters = Array.Empty<EMBooleanFilterItem>();

        private readonly IMetadataProvider _metadata;
        private readonly IEMDatabaseServiceProviding _database;

        // Accounts in the current user's territories; loaded on first use.
        private HashSet<string> _inTerritoryAccountIds;
        /// <summary>
        /// A separate flag is needed because null is itself a cached answer (no territory data, so
        /// any account counts). A null check alone would query the database again on every
        /// predicate build.
        /// </summary>
        private bool _inTerritoryAccountIdsLoaded;

        public EMAttendeeFilterStrategy(IMetadataProvider metadata, IEMDatabaseServiceProviding database)
        {
            _metadata = metadata;
            _database = database;
        }

        /// <summary>
        /// Unlike Groups, this list also holds the toggle item. The order is status, type, meal,
        /// walk-in, toggle.
        /// </summary>
        protected override IEnumerable<IEMRecordFilter> AllItems
        {
            get
            {
                var all = new List<IEMRecordFilter>();
                all.AddRange(_statusFilters);
                all.AddRange(_typeFilters);
                all.AddRange(_mealFilters);
                all.AddRange(_walkInFilters);
                all.AddRange(_myAttendeeFilters);
                return all;
            }
        }

        /// <summary>
        /// This is null until UpdateRecords has filled _myAttendeeFilters.
        /// </summary>
        public override IEMRecordFilter ToggleFilter => _myAttendeeFilters.FirstOrDefault();

        public override void UpdateRecords(IReadOnlyList<SObject> records)
        {
            // Selections are read before the rebuild because RebuildItems swaps in new item
            // instances. They are then restored by matching values, so a value that no longer
            // occurs in the records drops out.
            var selectedStatus = EMRecordFilterHelpers.SelectedValues(_statusFilters);
            var selectedType = EMRecordFilterHelpers.SelectedValues(_typeFilters);
            var selectedMeal = EMRecordFilterHelpers.SelectedValues(_mealFilters);
            var selectedWalkIn = EMRecordFilterHelpers.SelectedValues(_walkInFilters);
            var selectedMyAttendees = EMRecordFilterHelpers.SelectedValues(_myAttendeeFilters);

            RebuildItems(() =>
            {
                _statusFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_attendee__v", StatusField, records);
                _typeFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_attendee__v", TypeField, records);
                // Unlike the other groups, the meal group is built from metadata alone and takes
                // no records.
                _mealFilters = EMRecordFilterHelpers.BuildMealGroup(_metadata, "em_attendee__v", MealField);
                _walkInFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_attendee__v", WalkInField, records);
                // The toggle item is recreated on every update with the value true and a freshly
                // read label. The restore call below decides whether it stays selected.
                _myAttendeeFilters = new[] { new EMBooleanFilterItem(OnlyShowMyAttendeesLabel(), true) };

                EMRecordFilterHelpers.RestoreSelection(_statusFilters, selectedStatus);
                EMRecordFilterHelpers.RestoreSelection(_typeFilters, selectedType);
                EMRecordFilterHelpers.RestoreSelection(_mealFilters, selectedMeal);
                EMRecordFilterHelpers.RestoreSelection(_walkInFilters, selectedWalkIn);
                EMRecordFilterHelpers.RestoreSelection(_myAttendeeFilters, selectedMyAttendees);
            });

            Groups = BuildGroups(
                EMRecordFilterHelpers.BuildGroup(_metadata, "em_attendee__v", StatusField, _statusFilters),
                EMRecordFilterHelpers.BuildGroup(_metadata, "em_attendee__v", TypeField, _typeFilters),
                EMRecordFilterHelpers.BuildGroup(_metadata, "em_attendee__v", MealField, _mealFilters),
                EMRecordFilterHelpers.BuildGroup(_metadata, "em_attendee__v", WalkInField, _walkInFilters));
        }

        public override Predicate<SObject> GetPredicate()
        {
            var selectedStatus = EMRecordFilterHelpers.SelectedValues(_statusFilters);
            var selectedType = EMRecordFilterHelpers.SelectedValues(_typeFilters);
            var selectedMeal = EMRecordFilterHelpers.SelectedValues(_mealFilters);
            var selectedWalkIn = EMRecordFilterHelpers.SelectedValues(_walkInFilters);
            // The toggle counts as on only when its selected values include true.
            var onlyMyAttendees = EMRecordFilterHelpers.SelectedValues(_myAttendeeFilters).Contains(true);
            // With no user info the id is empty, and IsMyAttendee then skips the owner and user
            // checks.
            var userId = _metadata.GetUserInfo()?.userId ?? string.Empty;

            // Resolve the in-territory account set only when the toggle is on.
            var inTerritoryAccountIds = onlyMyAttendees ? GetInTerritoryAccountIds() : null;

            // The closure captures the values above, so later changes to the filter items have no
            // effect on a predicate already returned.
            return sobject =>
            {
                if (!EMRecordFilterHelpers.MatchesFilter(sobject, StatusField, selectedStatus)) return false;
                if (!EMRecordFilterHelpers.MatchesFilter(sobject, TypeField, selectedType)) return false;
                if (!EMRecordFilterHelpers.MatchesMeal(sobject, MealField, selectedMeal)) return false;
                if (!EMRecordFilterHelpers.MatchesFilter(sobject, WalkInField, selectedWalkIn)) return false;
                // A record must pass every group check first. For example, with the toggle on, a
                // record owned by someone else whose account is not in the territory set is
                // rejected.
                return !onlyMyAttendees || IsMyAttendee(sobject, userId, inTerritoryAccountIds);
            };
        }

        // An attendee counts as mine when:
        //   - its owner is the current user, OR
        //   - its user is the current user, OR
        //   - it has an account that belongs to one of the current user's territories
        //     (any account counts when territory data is not available).
        private static bool IsMyAttendee(SObject sobject, string userId, HashSet<string> inTerritoryAccountIds)
        {
            // The guard keeps an empty user id from matching records whose owner or user field is
            // also empty.
            if (userId.Length > 0)
            {
                if (userId.Equals(sobject.GetValue(OwnerField)) || userId.Equals(sobject.GetValue(UserField)))
                    return true;
            }

            // A record needs a non-empty account id. With a null set any such account matches;
            // with an empty set none do.
            return sobject.GetValue(AccountField) is string accountId && accountId.Length > 0
                   && (inTerritoryAccountIds == null || inTerritoryAccountIds.Contains(accountId));
        }

        // Resolves: user's territories -> account_territory rows -> account ids.
        private HashSet<string> GetInTerritoryAccountIds()
        {
            // After the first call the cached value is returned, even if the user info changes
            // later in this instance's life.
            if (_inTerritoryAccountIdsLoaded) return _inTerritoryAccountIds;
            _inTerritoryAccountIdsLoaded = true;

            // If either territory object has no describe result, the lookup gives up with null,
            // which turns off the territory restriction instead of blocking all accounts.
            if (_metadata.GetDescribeObjectResult("user_territory__v", null) == null
                || _metadata.GetDescribeObjectResult("account_territory__v", null) == null)
            {
                _inTerritoryAccountIds = null;
                return null;
            }

            var userId = _metadata.GetUserInfo()?.userId ?? string.Empty;
            // This collects the distinct, non-empty territory ids from the current user's
            // user_territory rows.
            var territoryIds = _database.GetObjects<SObject>("user_territory__v", new EMPredicate(UserField, PredComp.Equals, userId))
                                        .Select(t => t.GetValue(TerritoryField)).OfType<string>()
                                        .Where(v => v.Length > 0)
                                        .Distinct()
                                        .ToArray();
            // A user with no territories gets an empty set rather than null. Under the toggle,
            // only owner or user matches then count.
            if (territoryIds.Length == 0)
            {
                _inTerritoryAccountIds = new HashSet<string>();
                return _inTerritoryAccountIds;
            }

            // A single In query fetches the account_territory rows for every territory at once.
            // The hash set removes accounts that belong to several territories.
            var accountIds = _database.GetObjects<SObject>("account_territory__v", new EMPredicate(TerritoryField, PredComp.In, territoryIds))
                                      .Select(a => a.GetValue(AccountField)).OfType<string>()
                                      .Where(v => v.Length > 0);

            var hashset = new HashSet<string>();
            foreach (var id in accountIds) hashset.Add(id);
            _inTerritoryAccountIds = hashset;
            return _inTerritoryAccountIds;
        }

        private string OnlyShowMyAttendeesLabel()
        {
            var description = _metadata.GetDescribeObjectResult("em_attendee__v", null);
            var pluralLabel = description?.LabelPlural ?? string.Empty;
            // The placeholder is replaced by the object's plural label. For example, "Attendees"
            // gives "Only Show My Attendees". Without a describe result it is replaced by an empty
            // string.
            return MessageManager.getMessageCatalogWithDefault(OnlyShowMyRecordsMessage, EventsManagementCategory, "Only Show My ${object_name}").Replace("${object_name}", pluralLabel);
        }
    }
}
