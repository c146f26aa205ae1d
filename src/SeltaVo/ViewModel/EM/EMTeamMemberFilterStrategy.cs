/*
 * Filters event team member records by the role picklist, offering one item per distinct non-empty
 * role found in the current records, labelled from picklist metadata or the raw value and sorted
 * by label.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    public class EMTeamMemberFilterStrategy(IMetadataProvider metadata) : EMManageSheetFilterStrategyBase
    {
        // Filter Field Name
        private const string RoleField = "role__v";

        private readonly IMetadataProvider _metadata = metadata;

        private ManageSheetFilterItem[] _roleFilters = [];

        protected override IEnumerable<IEMRecordFilter> AllItems => _roleFilters;

        public override void UpdateRecords(IReadOnlyList<SObject> records)
        {
            // Captured before rebuilding so roles still present keep their selection.
            var selectedRole = _roleFilters.SelectedValues();
            RebuildItems(() =>
            {
                _roleFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_event_team_member__v", RoleField, records);

                _roleFilters.RestoreSelection(selectedRole);
            });

            Groups = BuildGroups(EMRecordFilterHelpers.BuildGroup(_metadata, "em_event_team_member__v", RoleField, _roleFilters));
        }

        public override Predicate<SObject> GetPredicate()
        {
            var selectedRole = _roleFilters.SelectedValues();

            // With nothing selected every record matches; otherwise a record without a role
            // compares as an empty string and fails.
            return sobject => EMRecordFilterHelpers.MatchesFilter(sobject, RoleField, selectedRole);
        }
    }
}
