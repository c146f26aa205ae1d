/*
 * Drives the events timeline filter panel: it holds a VMEMTimelineFilters state, exposes localized
 * labels, and turns user actions into commands. The reset and date commands edit the state
 * directly. Account and speaker search text is throttled, deduplicated and applied on the main
 * thread. Each of these changes feeds WhenFiltersChanged, whose subscriber refreshes the state's
 * UI snapshot and raises UIFilterState. FilterState stays null until LoadFilterData runs, and the
 * commands and searches dereference it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.EM
{
    public class EMTimelineFilterViewModel : ReactiveObject
    {
        private VMEMTimelineFilters _filterState;
        public VMEMTimelineFilters FilterState
        {
            get => _filterState;
            // Assigning a new state refreshes its UI snapshot and notifies bindings of
            // UIFilterState, because that derived property raises no change event of its own.
            private set
            {
                this.RaiseAndSetIfChanged(ref _filterState, value);
                FilterState.UpdateUIState();
                this.RaisePropertyChanged(nameof(UIFilterState));
            }
        }

        /// <summary>
        /// Returns null until LoadFilterData has created the state.
        /// </summary>
        public UIFilterState UIFilterState => FilterState?.UIFilterState;
        
        /// <summary>
        /// Assigned by the view; HideFilterCommand invokes it only when it is set.
        /// </summary>
        public Action HideFilterAction { get; set; }
        public string FromHeaderText { get; }
        public string ToHeaderText { get; }
        public string PickADatePlaceholderText { get; }
        public string SearchPlaceholderText { get; }
        public string FilterButtonText { get; }
        public string ResetButtonText { get; }

        /// <summary>
        /// Emits a bare Unit after each command runs or each search passes its throttle and length
        /// checks; it carries no detail about what changed.
        /// </summary>
        public IObservable<Unit> WhenFiltersChanged { get; }

        /// <summary>
        /// Raw keystroke streams. The search text setters push every value into them, and the
        /// pipelines below shape those values.
        /// </summary>
        private readonly Subject<string> _accountSearchSubject = new();
        private readonly Subject<string> _speakerSearchSubject = new();

        public EMTimelineFilterViewModel()
        {
            FromHeaderText = MessageManager.getMessageCatalogWithDefault("FROM", "Common", "From");
            ToHeaderText = MessageManager.getMessageCatalogWithDefault("TO", "Common", "To");
            PickADatePlaceholderText = MessageManager.getMessageCatalogWithDefault("SELECT_DATE", "TABLET", "Select Date");
            SearchPlaceholderText = MessageManager.getMessageCatalogWithDefault("SEARCH", "Common", "Search");
            FilterButtonText = MessageManager.getMessageCatalogWithDefault("FILTER", "Common", "Filter");
            ResetButtonText = MessageManager.getMessageCatalogWithDefault("RESET", "Common", "Reset");

            ResetCommand = ReactiveCommand.Create(() => { FilterState.Reset(); });
            HideFilterCommand = ReactiveCommand.Create(() => { HideFilterAction?.Invoke(); });
            Action<SelectableFilterValue> toggle = (value) =>
            {
            };
            SetFromDateCommand = ReactiveCommand.Create<DateTimeOffset?>(newDate => { FilterState.DateRangeFilters.FromDate = newDate; });
            SetEndDateCommand = ReactiveCommand.Create<DateTimeOffset?>(newDate => { FilterState.DateRangeFilters.EndDate = newDate; });
            FilterToggledCommand = ReactiveCommand.Create<SelectableFilterValue>(value => { toggle(value); });

            // Example: typing "a" then "ab" within 200 ms yields only "ab" after the pause. A lone
            // "a" is dropped by the length check, but an empty string still passes. Retyping the
            // same text after a pause does not fire again. Throttle emits off the UI thread, which
            // is why ObserveOn follows.
            var accountSearchObservable = _accountSearchSubject
                .Throttle(TimeSpan.FromMilliseconds(200))
                .DistinctUntilChanged()
                .Where(searchText => string.IsNullOrEmpty(searchText) || searchText.Length >= 2)
                .ObserveOn(RxApp.MainThreadScheduler);

            accountSearchObservable.Subscribe(searchText => { AccountSearch(searchText); });
            
            var speakerSearchObservable = _speakerSearchSubject
                .Throttle(TimeSpan.FromMilliseconds(200))
                .DistinctUntilChanged()
                .Where(searchText => string.IsNullOrEmpty(searchText) || searchText.Length >= 2)
                .ObserveOn(RxApp.MainThreadScheduler);

            speakerSearchObservable.Subscribe(searchText => { SpeakerSearch(searchText); });

            // The search streams are merged after their filters, so only accepted search text
            // counts as a filter change.
            WhenFiltersChanged = Observable.Merge(
                ResetCommand.Select(_ => Unit.Default),
                SetFromDateCommand.Select(_ => Unit.Default),
                SetEndDateCommand.Select(_ => Unit.Default),
                FilterToggledCommand.Select(_ => Unit.Default),
                accountSearchObservable.Select(_ => Unit.Default),
                speakerSearchObservable.Select(_ => Unit.Default)
            );

            // Refreshes the UI snapshot on the main thread after any change and then tells
            // bindings that UIFilterState was updated.
            WhenFiltersChanged.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                FilterState.UpdateUIState();
                this.RaisePropertyChanged(nameof(UIFilterState));
            });
        }

        /// <summary>
        /// The getter always returns empty. Each assignment feeds the throttled speaker search
        /// pipeline.
        /// </summary>
        public string SpeakerSearchText
        {
            get => string.Empty;
            set { _speakerSearchSubject.OnNext(value); }
        }

        /// <summary>
        /// Works like SpeakerSearchText, but feeds the account search pipeline.
        /// </summary>
        public string AccountSearchText
        {
            get => string.Empty;
            set { _accountSearchSubject.OnNext(value); }
        }


        private void AccountSearch(string searchText)
        {
            FilterState.AccountFilters.Filter(searchText);
        }

        private void SpeakerSearch(string searchText)
        {
            FilterState.SpeakerFilters.Filter(searchText);
        }
        
        /// <summary>
        /// On the first call, the state is built and assigned through the setter, which refreshes
        /// the UI snapshot. Later calls update the existing instance in place, so FilterState keeps
        /// the same object and its setter does not fire.
        /// </summary>
        public void LoadFilterData(List<(string Value, string Label)> statuses, List<(string Value, ObjectType Type)> objectTypes, List<(string Value, string Label)> products, List<(string Value, MAccount Account)> accounts, List<(string Value, IEMSpeakerObjectResponding Speaker)> speakers, bool showProducts, bool showAccounts, bool showSpeakers)
        {
            if (FilterState == null)
            {
                FilterState = VMEMTimelineFilters.CreateWithData(statuses, objectTypes, products, accounts, speakers, showProducts, showAccounts, showSpeakers);
            }
            else
            {
                FilterState.UpdateData(statuses, objectTypes, products, accounts, speakers, showProducts, showAccounts, showSpeakers);
            }
        }
        
        public ReactiveCommand<Unit, Unit> ResetCommand { get; }
        public ReactiveCommand<DateTimeOffset?, Unit> SetFromDateCommand { get; }
        public ReactiveCommand<DateTimeOffset?, Unit> SetEndDateCommand { get; }
        public ReactiveCommand<SelectableFilterValue, Unit> FilterToggledCommand { get; }
        public ReactiveCommand<Unit, Unit> HideFilterCommand { get; }
    }
}
