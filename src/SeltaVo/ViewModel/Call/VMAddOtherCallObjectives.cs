/*
 * A modal view model that keeps a list of call objectives, filters it by a case-insensitive title
 * search and exposes the sorted result for binding. InitCallObjectives loads the source list,
 * clears the selection and rebuilds the visible list. Each later change to SearchText rebuilds
 * that list again. The search watermark text is read from the message catalog when the modal
 * activates, with "Search" as the default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMAddOtherCallObjectives : ModalVM
    {
        private ITortenexMessageManager messageManager;

        public VMAddOtherCallObjectives(IMetadataProvider MetadataProvider, ITortenexMessageManager MessageManager)
        {
            this.messageManager = MessageManager;

            // The backing field is set directly so the setter does not run. Running it here would
            // sort AllCallObjectives before that list exists.
            this._searchText = string.Empty;
            SearchWaterMark = string.Empty;
            RecordTypeTitle = string.Empty;
            SelectedCallObjectives = new ObservableCollection<MCallObjective>();
            AllCallObjectives = new List<SearchCallObjective>();
            SearchCallObjectives = new BatchObservableCollection<SearchCallObjective>();
        }

        protected override bool Activated(CompositeDisposable disposable)
        {
            bool result = base.Activated(disposable);
            SearchWaterMark = messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");

            return result;
        }

        private string _searchText;
        [Reactive]
        public string SearchText
        {
            get => this._searchText;
            // Every assignment rebuilds SearchCallObjectives, even when the text is the same as
            // before.
            set
            {
                this._searchText = value;
                PrepareFilteredAndSortedItems();
            }
        }

        [Reactive]
        public string SearchWaterMark { get; private set; }
        [Reactive]
        public string RecordTypeTitle { get; set; }
        [Reactive]
        public ObservableCollection<MCallObjective> SelectedCallObjectives { get; set; }
        [Reactive]
        public List<SearchCallObjective> AllCallObjectives { get; set; }
        [Reactive]
        public BatchObservableCollection<SearchCallObjective> SearchCallObjectives { get; }

        private void PrepareFilteredAndSortedItems()
        {
            IEnumerable<SearchCallObjective> filteredAndSortedItems = AllCallObjectives;
            // A null search counts as empty, so all items are shown. Both sides are lowercased for
            // a substring match, so "card" matches "Cardio Review".
            string search = (SearchText ?? string.Empty).ToLower();

            if (!string.IsNullOrEmpty(search))
            {
                filteredAndSortedItems = AllCallObjectives.Where(x => x.CallObjective.title__v.ToLower().Contains(search)).ToList();
            }

            // A call objective with the same display_order will be ordered alphabetically. A null display_order will be put at the bottom of the list
            filteredAndSortedItems = filteredAndSortedItems
                .OrderBy(x => x.CallObjective.display_order__v.IsNothing(true) ? 1 : 0)
                .ThenBy(x => x.CallObjective.display_order__v)
                .ThenBy(x => x.CallObjective.title__v);

            // The result goes into the existing collection instance through Reset, since the
            // property has no setter and bindings keep that one object.
            SearchCallObjectives.Reset(filteredAndSortedItems.ToList());
        }

        /// <summary>
        /// The source list is refilled before the rebuild, and the selection is emptied so no
        /// earlier picks carry over.
        /// </summary>
        public void InitCallObjectives(IEnumerable<MCallObjective> callObjectives)
        {
            AllCallObjectives.Clear();
            AllCallObjectives.AddRange(callObjectives.Select(x => new SearchCallObjective(x)));
            SelectedCallObjectives.Clear();

            PrepareFilteredAndSortedItems();
        }
    }

    /// <summary>
    /// Wraps an MCallObjective with a change-notifying IsSelected flag for the searchable list.
    /// </summary>
    public class SearchCallObjective : ReactiveObject
    {
        public SearchCallObjective(MCallObjective callObjective) { CallObjective = callObjective; }

        [Reactive]
        public MCallObjective CallObjective { get; set; }

        private bool _isSelected;
        [Reactive]
        public bool IsSelected
        {
            get => this._isSelected;
            // RaiseAndSetIfChanged stores the value and raises a notification only when it differs
            // from the current one.
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }
    }
}
