/*
 * Builds filter items from configured CLM filter field names over a set of presentations, and
 * reports whether filter fields are enabled.
 */
using Tortenex.CrmDesktop.Common.Models.Vault;
using System.Collections.Generic;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IClmFilterFieldsViewModel {
        bool IsFilterFieldsEnabled { get; }
        List<string> ClmFilterFields { get; }
        List<MediaLibraryFilterItem> FilterFieldItems { get; }
        /// <summary>
        /// Initialises every field's item at once, taking a value-updated callback, an undefined
        /// label, a saved-selection check and a product filter getter.
        /// </summary>
        void InitFilterFields(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations, MediaLibraryFilterItem.OnFilterValuesUpdatedDelegate filterValueUpdated, string undefinedLabel, ClmFilterFieldsViewModel.IsSavedFilterValueSelectedDelegate isSavedFilterValueSelected, ClmFilterFieldsViewModel.GetProductFilterDelegate getProductFilter);
        /// <summary>
        /// Builds a single field's item from the same inputs minus the product filter getter.
        /// </summary>
        MediaLibraryFilterItem BuildFilterItem(string filterFieldName, IEnumerable<IMediaLibraryClmPresentationViewModel> presentations, MediaLibraryFilterItem.OnFilterValuesUpdatedDelegate filterValueUpdated, string undefinedLabel, ClmFilterFieldsViewModel.IsSavedFilterValueSelectedDelegate isSavedFilterValueSelected);
    }
}
