/*
 * Filters event task records by completion and by assignee. Completion items are made only for
 * states present in the records, and assignees are labelled with the matching user record's name,
 * falling back to the raw value. The selection taken before each rebuild is restored onto the new
 * items, so a state or assignee that no longer occurs loses its selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository.EM;

namespace SeltaVo.ViewModel.EM
{
    public class EMTaskFilterStrategy(IMetadataProvider metadata, IEMDatabaseServiceProviding database) : EMManageSheetFilterStrategyBase
    {
        // Filter Field Names
        private const string CompleteField = "complete__v";
        private const string AssignedToField = "assigned_to__v";

        private readonly IMetadataProvider _metadata = metadata;
        private readonly IEMDatabaseServiceProviding _database = database;

        private EMBooleanFilterItem[] _statusFilters = [];
        private ManageSheetFilterItem[] _assignedToFilters = [];

        protected override IEnumerable<IEMRecordFilter> AllItems => _statusFilters.Concat<IEMRecordFilter>(_assignedToFilters);

        public override void UpdateRecords(IReadOnlyList<SObject> records)
        {
            var selectedStatus = _statusFilters.SelectedValues();
            var selectedAssignedTo = _assignedToFilters.SelectedValues();

            RebuildItems(() =>
            {
                // Build the task status filter
                _statusFilters = BuildTaskStatusGroup(records);

                // Build the assigned to filter group
                _assignedToFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_event_task__v", AssignedToField, records,
                    getLabel: v => _database.GetObject<MUser>("user__sys", v)?.name__v ?? v);

                _statusFilters.RestoreSelection(selectedStatus);
                _assignedToFilters.RestoreSelection(selectedAssignedTo);
            });

            // The status group uses the task status message as its title, not the field label, and
            // is left out when it has no items.
            Groups = BuildGroups(_statusFilters.Length == 0 ? null : new(VaultCrmCommonMessageManager.TaskStatusMessage, _statusFilters),
                      EMRecordFilterHelpers.BuildGroup(_metadata, "em_event_task__v", AssignedToField, _assignedToFilters));
        }

        /// <summary>
        /// Example: records with complete true, null and false give Open then Complete; only
        /// complete records give Complete alone; no records give an empty array and no group.
        /// </summary>
        private EMBooleanFilterItem[] BuildTaskStatusGroup(IReadOnlyList<SObject> records)
        {
            if (!_metadata.Verify(FieldPermission.None, [CompleteField], "em_event_task__v"))
            {
                return [];
            }

            var items = new List<EMBooleanFilterItem>(2);

            if (records.Any(r => !IsComplete(r)))
            {
                items.Add(new(name: VaultCrmCommonMessageManager.OpenMessage, matchValue: false));
            }

            if (records.Any(IsComplete))
            {
                items.Add(new(name: CommonMessageManager.CompleteMessage, matchValue: true));
            }

            return [.. items];
        }

        /// <summary>
        /// Reads the selection when called, so later toggles are not seen by the returned
        /// predicate.
        /// </summary>
        public override Predicate<SObject> GetPredicate()
        {
            var selectedStatus = _statusFilters.SelectedValues();
            var selectedAssignedTo = _assignedToFilters.SelectedValues();

            // Uses IsComplete rather than MatchesMeal, so a record whose field cannot be read as
            // bool is tested as false.
            return sobject => (selectedStatus.Count == 0 || selectedStatus.Contains(IsComplete(sobject)))
                              && EMRecordFilterHelpers.MatchesFilter(sobject, AssignedToField, selectedAssignedTo);
        }

        /// <summary>
        /// Only a boxed boolean true counts; null, false or a value of another type count as open.
        /// </summary>
        private static bool IsComplete(SObject record) => record.GetValue(CompleteField) is true;
    }
}
