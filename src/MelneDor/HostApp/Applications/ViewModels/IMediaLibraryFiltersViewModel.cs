/*
 * Contract for the media library filters panel, covering localized labels, flags for panel and
 * popup visibility and for applied filters, and commands to apply, reset, create a label and
 * toggle the panel. Its filtering criteria come from three sources: the filter items, the labels
 * and the directory view model. GetFilteredPresentations takes a set of presentations and returns
 * three results together. UpdateLabelCounts, UpdateDirectoryCounts and UpdateFilterValueVisibility
 * then take those kinds of results back to refresh counts and which values are shown.
 * ResetAppliedFiltersOnHold and ResetOriginalAppliedFilters form a pair and are called in that
 * order.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Tortenex.CrmDesktop.Universal;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using System.Collections.ObjectModel;
using MelneDor.Common.Applications.Models;
using SeltaVo.Metadata.VaultObject;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// Extends the common filters contract from the CrmDesktop library with members this host app
    /// adds.
    /// </summary>
    public interface IMediaLibraryFiltersViewModel : Tortenex.CrmDesktop.Common.Interfaces.IMediaLibraryFiltersViewModelCommon
    {  
        string Label_Create_New_Label { get; }
        string ResetLabel { get; }
        string FiltersLabel { get; }
        string ApplyLabel { get; }
        string Label_Labels { get; }
        string EditLabel_ToolTip { get; }
        string AddLabel_ToolTip { get; }

        bool IsFiltersPanelVisible { get; set; }
        bool IsFiltersApplied { get; }
        bool IsDataFiltersApplied { get; }
        bool IsFiltersPopupOpen { get; set; }
        bool IsApplyFiltersButtonEnabled { get; }
        bool IsHideClmThumbnailsEnabled { get; }
        bool IsInitialized { get; set; }

        bool IsLabelsEnabled { get; set; }
        ICommand ApplyFiltersButtonCommand { get; }
        ICommand ResetFiltersButtonCommand { get; }
        ICommand CreateNewLabelCommand { get; }
        ICommand ToggleFilterPanelCommand { get; }
        /// <summary>
        /// The owner assigns this callback; the delegate type is declared on
        /// MediaLibraryFiltersViewModel.
        /// </summary>
        MediaLibraryFiltersViewModel.ApplyFiltersDelegate OnApplyFilters { get; set; }
        System.Action OpenCreateLabelPopup { get; set; }

        ObservableCollection<IMediaLibraryFilterItem> Filters { get; }
        /// <summary>
        /// Labels is a BatchObservableCollection, while Filters is a plain ObservableCollection.
        /// </summary>
        BatchObservableCollection<VmClmLabelFilter> Labels { get; }
        IDirectoriesFilterViewModel GetDirectoryVM();

        void Init();
        void SetPresentations(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations);
        void RefreshLabelsAndDirectories();
        void OpenFiltersPopup(Flyout flyout);
        void InitLabels();

        /// <summary>
        /// Parks the applied filters, label and directory and clears them;
        /// ResetOriginalAppliedFilters applies them again.
        /// </summary>
        void ResetAppliedFiltersOnHold();

        void ResetOriginalAppliedFilters();

        (List<string> filteredIds, List<string> uiFilteredIds, List<IMediaLibraryClmPresentationViewModel> presentations) GetFilteredPresentations(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations);

        VmClmLabelFilter SelectedLabel { get; }
        IDirectoryViewModel SelectedDirectory { get; }
        IClmFilterFieldsViewModel ClmFilterFieldsViewModel { get; }

        /// <summary>
        /// A HashSet is used here, so duplicate ids in the filtered set count once.
        /// </summary>
        void UpdateLabelCounts(HashSet<string> filteredPresentationIds);
        /// <summary>
        /// Unlike UpdateLabelCounts, this takes LogicalPresentation models instead of id strings.
        /// </summary>
        void UpdateDirectoryCounts(IEnumerable<LogicalPresentation> filteredPresentations);
        bool AddNewLabel(string newLabelName);
        /// <summary>
        /// Takes the presentation view models themselves, such as the list returned by
        /// GetFilteredPresentations.
        /// </summary>
        void UpdateFilterValueVisibility(List<IMediaLibraryClmPresentationViewModel> presentations);
    }
}
