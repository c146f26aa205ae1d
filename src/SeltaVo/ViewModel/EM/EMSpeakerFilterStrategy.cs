/*
 * Filters event speaker records by status picklist value and by meal opt-in; status items come
 * from values in the current records, while the meal group holds two fixed items whenever the
 * field passes verification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    public class EMSpeakerFilterStrategy(IMetadataProvider metadata) : EMManageSheetFilterStrategyBase
    {
        // Filter Field Names
        private const string StatusField = "em_event_speaker_status__v";
        private const string MealField = "meal_opt_in__v";

        private readonly IMetadataProvider _metadata = metadata;

        private ManageSheetFilterItem[] _statusFilters = [];
        private EMBooleanFilterItem[] _mealFilters = [];

        /// <summary>
        /// Listing both arrays lets Reset, IsFilterApplied and the change hooks cover both groups.
        /// </summary>
        protected override IEnumerable<IEMRecordFilter> AllItems => _statusFilters.Concat<IEMRecordFilter>(_mealFilters);

        public override void UpdateRecords(IReadOnlyList<SObject> records)
        {
            var selectedStatus = _statusFilters.SelectedValues();
            var selectedMeal = _mealFilters.SelectedValues();

            RebuildItems(() =>
            {
                _statusFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_event_speaker__v", StatusField, records);
                _mealFilters = EMRecordFilterHelpers.BuildMealGroup(_metadata, "em_event_speaker__v", MealField);

                _statusFilters.RestoreSelection(selectedStatus);
                _mealFilters.RestoreSelection(selectedMeal);
            });

            // Null groups from empty item arrays are dropped by BuildGroups.
            Groups = BuildGroups(
                EMRecordFilterHelpers.BuildGroup(_metadata, "em_event_speaker__v", StatusField, _statusFilters),
                EMRecordFilterHelpers.BuildGroup(_metadata, "em_event_speaker__v", MealField, _mealFilters));
        }

        public override Predicate<SObject> GetPredicate()
        {
            var selectedStatus = _statusFilters.SelectedValues();
            var selectedMeal = _mealFilters.SelectedValues();

            // Within a group any selected value matches, and the two groups combine with AND: with
            // status X and opt-in selected, a record passes only if its status is X and its meal
            // field is boolean true, so a null meal value fails.
            return sobject => EMRecordFilterHelpers.MatchesFilter(sobject, StatusField, selectedStatus) && EMRecordFilterHelpers.MatchesMeal(sobject, MealField, selectedMeal);
        }
    }
}
