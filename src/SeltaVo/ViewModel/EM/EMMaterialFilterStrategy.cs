/*
 * Filters event material records by their object type, labelling each value with the name of the
 * matching object type record and falling back to the raw value.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository.EM;

namespace SeltaVo.ViewModel.EM
{
    public class EMMaterialFilterStrategy(IMetadataProvider metadata, IEMDatabaseServiceProviding database) : EMManageSheetFilterStrategyBase
    {
        // Filter Field Names
        private const string TypeField = "object_type__v";

        private readonly IMetadataProvider _metadata = metadata;
        private readonly IEMDatabaseServiceProviding _database = database;

        private ManageSheetFilterItem[] _typeFilters = [];

        protected override IEnumerable<IEMRecordFilter> AllItems => _typeFilters;

        public override void UpdateRecords(IReadOnlyList<SObject> records)
        {
            // Taken before the rebuild so a selected type that still occurs in the new records
            // stays selected; types that no longer occur drop out.
            var selectedType = _typeFilters.SelectedValues();
            RebuildItems(() =>
            {
                _typeFilters = EMRecordFilterHelpers.BuildFilterGroup(_metadata, "em_event_material__v", TypeField, records,
                    getLabel: v => _database.GetObject<MObjectType>(TypeField, v)?.name__v ?? v);

                _typeFilters.RestoreSelection(selectedType);
            });

            // Titled with the record type label message rather than the field label; no group is
            // shown when the field fails verification or no record has a type.
            Groups = _typeFilters.Length == 0 ? Array.Empty<EMRecordFilterGroup>() : [new EMRecordFilterGroup(CommonMessageManager.RecordTypeLabelMessage, _typeFilters)];
        }

        public override Predicate<SObject> GetPredicate()
        {
            var selectedType = _typeFilters.SelectedValues();

            return sobject => EMRecordFilterHelpers.MatchesFilter(sobject, TypeField, selectedType);
        }
    }
}
