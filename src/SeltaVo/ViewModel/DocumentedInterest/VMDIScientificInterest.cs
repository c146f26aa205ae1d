/*
 * Drives a searchable list of scientific interests with a single selection for a documented
 * interest. UpdateScientificInterestsList sets the source collection, SearchText narrows what
 * DisplayScientificInterests shows, and every assignment to SelectedScientificInterest is reported
 * to the parent through ScientificInterestSelectionChanged. Filtering runs asynchronously under
 * one AsyncLock, so overlapping searches apply their results one after another.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.ViewModels.Misc;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Popover;
using SeltaVo.ViewModel.DetailPages;

namespace SeltaVo.ViewModel.DocumentedInterest
{
    public class VMDIScientificInterest : TortenexObservableObject
    {
        public string ScientificInterestButtonLabel => SelectedScientificInterest?.ToString() ?? string.Empty;
        public bool HasScientificInterestSelection => SelectedScientificInterest != null;

        private readonly VMDocumentedInterest _parentViewModel;
        private readonly AsyncLock _asyncLock = new AsyncLock();
        private MScientificInterest _selectedScientificInterest;

        public MScientificInterest SelectedScientificInterest
        {
            get
            {
                return _selectedScientificInterest;
            }
            // There is no equality check, so every assignment raises all three notifications and
            // calls the parent. This includes re-assigning the same object, which RunFilter does
            // after each filter.
            set
            {
                _selectedScientificInterest = value;
                RaisePropertyChanged(nameof(SelectedScientificInterest));
                RaisePropertyChanged(nameof(HasScientificInterestSelection));
                RaisePropertyChanged(nameof(ScientificInterestButtonLabel));
                _parentViewModel?.ScientificInterestSelectionChanged();
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(_title))
                {
                    var format = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT_FIELD, MessageCatalogConstants.MSG_CAT_COMMON, "Select {0}");
                    var @field = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetFieldDefn("documented_interest__v", "scientific_interest__v", true);
                    // Built once and cached, using the label of the scientific_interest__v field
                    // with "Scientific Interest" as the fallback.
                    _title = string.Format(format, @field?.Label ?? "Scientific Interest");
                }

                return _title;
            }
        }

        private string _searchWatermark;
        public string SearchWaterMark => _searchWatermark ?? (_searchWatermark = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search"));

        /// <summary>
        /// Unfiltered source. It holds the collection passed to UpdateScientificInterestsList
        /// itself, not a copy.
        /// </summary>
        private ObservableCollection<MScientificInterest> _availableScientificInterests = new ObservableCollection<MScientificInterest>();
        public BatchObservableCollection<MScientificInterest> DisplayScientificInterests { get; } = new BatchObservableCollection<MScientificInterest>();

        private string _searchText = string.Empty;

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                RaisePropertyChanged(nameof(SearchText));
                // The filter task is started without being awaited, so the setter returns before
                // the displayed list changes.
                RunFilter(_searchText);
            }
        }

        /// <summary>
        /// Not cached: the message catalog is read on every access.
        /// </summary>
        public string ClearLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLEAR, MessageCatalogConstants.MSG_CAT_COMMON, "Clear");

        /// <summary>
        /// False when either the description page control or its scientific_interest__v field
        /// control is missing.
        /// </summary>
        public bool IsScientificInterestRequired => _parentViewModel.DescrPageControl?.GetDescrFieldControl("scientific_interest__v")?.Required ?? false;

        public VMDIScientificInterest(VMDocumentedInterest parentViewModel)
        {
            _parentViewModel = parentViewModel;
        }

        /// <summary>
        /// Shows the whole new list even when SearchText is not empty. The current filter is
        /// applied only when SearchText is next set.
        /// </summary>
        public void UpdateScientificInterestsList(ObservableCollection<MScientificInterest> newList)
        {
            _availableScientificInterests = newList;
            DisplayScientificInterests.Reset(_availableScientificInterests);
        }

        public void Reset()
        {
            // Setting SearchText to empty runs the filter, which restores the full list.
            SearchText = string.Empty;
        }

        private async Task RunFilter(string filterText)
        {
            using (await _asyncLock.LockAsync())
            {
                var prevSelected = SelectedScientificInterest;
                if (string.IsNullOrEmpty(filterText))
                {
                    DisplayScientificInterests.Reset(_availableScientificInterests);
                }
                else
                {
                    var filteredResults = new List<MScientificInterest>();
                    foreach (var available in _availableScientificInterests)
                    {
                        // Case-insensitive substring test on Name under the current culture, so
                        // "card" matches "Cardiology". Results keep the source order.
                        if (available.Name.Contains(filterText, StringComparison.CurrentCultureIgnoreCase))
                        {
                            filteredResults.Add(available);
                        }
                    }
                    DisplayScientificInterests.Reset(filteredResults);
                }
                // The previous selection is put back even when the filtered list no longer
                // contains it.
                SelectedScientificInterest = prevSelected;
            }
        }
    }
}
