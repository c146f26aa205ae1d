/*
 * Builds the state behind the events timeline screen. A background load queries events and their
 * related records, wraps each event in a timeline object and splits the objects into upcoming and
 * past lists for four views: all, owned, attending and hosting. Each load fills a fresh
 * TimelineData snapshot, and ReloadAllEMEventsAsync swaps it in on the UI thread, dropping the
 * results of any reload that a newer one has overtaken. Filter option lists are rebuilt from the
 * events in the current view and handed to the filter view model. Filter changes, throttled search
 * text and view switches all lead to UpdateCurrentFilteredEMEvents, which applies the selected
 * filters and the search and then resets the two bound collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.Features;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM.NewEvent;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Utils;
using NaturalSort.Extension;
using static SeltaVo.ViewModel.EM.VMEMEventsTimelineContainer.EMEventStatusIconType;

namespace SeltaVo.ViewModel.EM
{
    public class VMEMEventsTimelineContainer : ReactiveUI.ReactiveObject
    {
        #region ViewOptions

        /// <summary>
        /// One entry per EMEventsTimelineView value, in enum order, built in the constructor; each
        /// entry's Count is refreshed after every load by UpdateViewOptionCounts.
        /// </summary>
        public List<ViewOption> ViewOptions { get; private set; }

        private ViewOption _selectedViewOption;
        /// <summary>
        /// Setting a different ViewOption instance switches the view, which resets filters and
        /// search and refilters; assigning the same instance again does nothing, and null is stored
        /// but triggers no switch.
        /// </summary>
        public ViewOption SelectedViewOption
        {
            get => _selectedViewOption;
            set
            {
                // Computed before the set, because after RaiseAndSetIfChanged the field already
                // equals value and the comparison would always report no change.
                var viewChanged = !ReferenceEquals(_selectedViewOption, value);
                this.RaiseAndSetIfChanged(ref _selectedViewOption, value);
                if (viewChanged && value != null)
                {
                    SwitchView(value.View);
                }
            }
        }

        /// <summary>
        /// Starts as a copy of defaultStatusIconMap and is replaced by each loaded snapshot's map,
        /// which can also carry entries from the status_icon_map__v setting.
        /// </summary>
        public Dictionary<string, EMEventStatusIconType> StatusIconMap
        {
            get;
            private set;
        }

        #endregion
        
        #region TimeLineObjects
        
        /// <summary>
        /// Chooses which of the four upcoming/past list pairs the filtering and filter-option code
        /// reads; it is set by SwitchView and defaults to AllEMEvents, the enum's first value.
        /// </summary>
        public EMEventsTimelineView CurrentView { get; set; }

        #endregion

        
        #region TimeLineObjects For Each Tab

        private TimelineTabType _selectedTab;
        /// <summary>
        /// Dependent notifications fire only on a real change, since ShowUpcomingTab, ShowPastTab
        /// and the overlay flag are all computed from this value.
        /// </summary>
        public TimelineTabType SelectedTab
        {
            get => _selectedTab;
            set
            {
                var hasChanged = _selectedTab != value;
                this.RaiseAndSetIfChanged(ref _selectedTab, value);
                if (hasChanged)
                {
                    this.RaisePropertyChanged(nameof(ShowUpcomingTab));
                    this.RaisePropertyChanged(nameof(ShowPastTab));
                    this.RaisePropertyChanged(nameof(ShouldShowNoResultsOverlay));
                }
            }
        }
        
        public bool ShowUpcomingTab => SelectedTab == TimelineTabType.Upcoming;
        public bool ShowPastTab => SelectedTab == TimelineTabType.Past;

        /// <summary>
        /// Stays false until the first load has been applied, so empty collections before any data
        /// arrives don't show the overlay; afterwards it is true when the collection behind the
        /// selected tab is empty.
        /// </summary>
        public bool ShouldShowNoResultsOverlay
        {
            get
            {
                if (_firstLoadComplete)
                {
                    return SelectedTab == TimelineTabType.Upcoming ? UpcomingEvents.Count == 0 : PastEvents.Count == 0;
                }
                return false;
            }
        }
        
       
        
        #endregion
        public (DateTime?, DateTime?) SessionSelectedDateRange { get; set; }
        /// <summary>
        /// From/to dates copied from the filter panel's state; either end may be null, which leaves
        /// that side of the range open in DoesEventMatchDateFilter.
        /// </summary>
        public (DateTime?, DateTime?) SelectedDateRange{ get; set; }
        public string PageTitle { get; private set; }
        /// <summary>
        /// Last filtered result as an (upcoming, past) pair, rewritten on every filter pass; both
        /// lists start empty so readers never see null.
        /// </summary>
        public (IList<IEventsTimelineObject> allEMEventsTimelineObjects, IList<IEventsTimelineObject> pastEMEventsTimelineObjects) CurrentFilteredEMEventsTimelineObjects { get; private set; } = ( new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>() );
        
        /// <summary>
        /// Data snapshot wholesale-replaced after each LoadTimelineData. Background tasks read
        /// from the snapshot; UI mutations happen on the UI thread.
        /// </summary>
        private TimelineData _timelineData = new();

        #region Injected Services
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider metadata;
        private readonly IEMDatabaseServiceProviding database;
        /// <summary>
        /// Groups of the current user, loaded once in the constructor and used to widen the
        /// team-member lookup from the user alone to the user's groups.
        /// </summary>
        private List<MGroup> _userGroups;
        private readonly IActivityLogWrapper activityLog;

        private readonly INavigationService navigationService;
        
        readonly EMEventCreationHelper creationHelper;
        #endregion
        
        /// <summary>
        /// Filter option lists pairing an id with its display data; ReloadFiltersForCurrentView
        /// rebuilds and sorts them from the events in the current view after each load or view
        /// switch.
        /// </summary>
        public List<(string, global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType)> ObjectTypes { get; set; } = new List<(string, global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType)>();
        public List<(string, string)> Products { get; set; } = new List<(string, string)>();
        public List<(string, MAccount)> Accounts { get; set; } = new List<(string, MAccount)>();
        public List<(string, IEMSpeakerObjectResponding)> Speakers { get; set; } = new List<(string, IEMSpeakerObjectResponding)>();
        /// <summary>
        /// Status choices for the filter panel, taken from the translations in each loaded snapshot
        /// rather than from the events in view.
        /// </summary>
        public List<(string, string)> Statuses { get; set; } = new List<(string, string)>();
        
        /// <summary>
        /// Base status-to-icon mapping that every load copies before applying overrides from
        /// settings; canceled and closed statuses share the Closed icon.
        /// </summary>
        public readonly Dictionary<string, EMEventStatusIconType> defaultStatusIconMap = new Dictionary<string, EMEventStatusIconType>
        {
            { EMEventSchema.fldStatusString(EMEventSchema.Status.approved), Approved },
            { EMEventSchema.fldStatusString(EMEventSchema.Status.requested), Requested },
            { EMEventSchema.fldStatusString(EMEventSchema.Status.rejected), Rejected },
            { EMEventSchema.fldStatusString(EMEventSchema.Status.pendingApproval), PendingApproval },
            { EMEventSchema.fldStatusString(EMEventSchema.Status.closed), Closed },
            { EMEventSchema.fldStatusString(EMEventSchema.Status.canceled), Closed }
        };

        public Dictionary<EMFilterType, HashSet<string>> SessionSelectedFilters { get; set; } = new Dictionary<EMFilterType, HashSet<string>>
        {
            { EMFilterType.Status, new HashSet<string>() },
            { EMFilterType.ObjectType, new HashSet<string>() },
            { EMFilterType.Product, new HashSet<string>() },
            { EMFilterType.Speaker, new HashSet<string>() },
            { EMFilterType.Account, new HashSet<string>() }
        };
        
        /// <summary>
        /// Selected ids per filter category, where an empty set means that category does not
        /// filter; dates are kept in SelectedDateRange, not here. The filter subscription replaces
        /// these sets, while ClearInvalidSessionFilters narrows them in place.
        /// </summary>
        public Dictionary<EMFilterType, HashSet<string>> SelectedFilters { get; set; } = new Dictionary<EMFilterType, HashSet<string>>
        {
            { EMFilterType.Status, new HashSet<string>() },
            { EMFilterType.ObjectType, new HashSet<string>() },
            { EMFilterType.Product, new HashSet<string>() },
            { EMFilterType.Speaker, new HashSet<string>() },
            { EMFilterType.Account, new HashSet<string>() }
        };
        
        /// <summary>
        /// Bound collections that are reset in one batch on every filter pass rather than edited
        /// item by item.
        /// </summary>
        public BatchObservableCollection<IEventsTimelineObject> UpcomingEvents { get; } = new();
        public BatchObservableCollection<IEventsTimelineObject> PastEvents { get; } = new();

        /// <summary>
        /// Services come from the service locator, so they must be registered before this view
        /// model is built; group lookup runs synchronously on the constructing thread.
        /// </summary>
        public VMEMEventsTimelineContainer()
        {
            metadata = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
            database = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
            activityLog = CommonServiceLocator.ServiceLocator.Current.GetInstance<IActivityLogWrapper>();
            navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
            creationHelper = CommonServiceLocator.ServiceLocator.Current.GetInstance<EMEventCreationHelper>();
            // Must come after metadata and database are assigned, because InitializeUserGroups
            // uses both.
            _userGroups = InitializeUserGroups();
            // A copy, so later replacement of StatusIconMap never shares or alters the default
            // dictionary.
            StatusIconMap = new Dictionary<string, EMEventStatusIconType>(defaultStatusIconMap);
            
            
            FilterViewModel = new EMTimelineFilterViewModel();
            // Lets the filter panel close itself by clearing IsFilterVisible on this view model.
            FilterViewModel.HideFilterAction = () =>
            {
                IsFilterVisible = false;
            };
            
            UpcomingText = EMMessageManager.EventHomeUpcomingMessage;
            PastText = EMMessageManager.EventHomePastMessage;
            NoEventsToDisplayMessage = EMMessageManager.EventHomeNoEventDataMessage;
            
            ViewOptions = Enum.GetValues<EMEventsTimelineView>().Select(v => new ViewOption(v, TitleForView(v))).ToList();
            // Assigning the backing field instead of the property means SwitchView does not run
            // during construction, before any data is loaded.
            _selectedViewOption = ViewOptions.First();
            
            CreateButtonCommand = ReactiveUI.ReactiveCommand.Create(() =>
            {
                creationHelper.CreateButtonExecute();
            });
            
            // Search pipeline: changes are ignored while the current snapshot has no events, then
            // it waits for 200 ms of quiet, drops repeated text and filters on the UI thread.
            // Typing three characters in quick succession therefore yields a single filter pass;
            // text typed before the first load is applied by that load's own filter pass.
            this.WhenAnyValue(x => x.SearchText)
                .Where(_ => _timelineData.allEMEventsTimelineObjects.allEMEventsTimelineObjects.Any()
                            || _timelineData.allEMEventsTimelineObjects.pastEmEventsTimelineObjects.Any())
                .Throttle(TimeSpan.FromMilliseconds(200))
                .DistinctUntilChanged()
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateCurrentFilteredEMEvents());
            
           
            // Filter panel changes are throttled by 200 ms and marshalled to the UI thread before
            // being copied into SelectedDateRange and SelectedFilters.
            FilterViewModel.WhenFiltersChanged
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    var state = FilterViewModel.FilterState;
                    // With no filter state there is nothing to copy, so the current selection
                    // stays as it is.
                    if (state == null) return;

                    // don't repeat operations that we don't have to
                    if (
                        SelectedDateRange.Item1 == state.FromDate &&
                        SelectedDateRange.Item2 == state.ToDate &&
                        SelectedFilters[EMFilterType.Status].SetEquals(state.SelectedStatuses) &&
                        SelectedFilters[EMFilterType.ObjectType].SetEquals(state.SelectedEventTypes) &&
                        SelectedFilters[EMFilterType.Product].SetEquals(state.SelectedProducts) &&
                        SelectedFilters[EMFilterType.Account].SetEquals(state.SelectedAccounts) &&
                        SelectedFilters[EMFilterType.Speaker].SetEquals(state.SelectedSpeakers)
                    )
                        return;


                    // Each category is copied into a new HashSet, so later edits to the panel's
                    // collections cannot silently change SelectedFilters between filter passes.
                    IsFilterApplied = state.IsFilterApplied();
                    SelectedDateRange = ( state.FromDate, state.ToDate );
                    SelectedFilters[EMFilterType.Status] = new HashSet<string>(state.SelectedStatuses);
                    SelectedFilters[EMFilterType.ObjectType] = new HashSet<string>(state.SelectedEventTypes);
                    SelectedFilters[EMFilterType.Product] = new HashSet<string>(state.SelectedProducts);
                    SelectedFilters[EMFilterType.Account] = new HashSet<string>(state.SelectedAccounts);
                    SelectedFilters[EMFilterType.Speaker] = new HashSet<string>(state.SelectedSpeakers);

                    // Refilters right away; the throttle above has already merged bursts of panel
                    // changes into one pass.
                    UpdateCurrentFilteredEMEvents();
                });
        }
        
        /// <summary>
        /// Maps each view to its localized title; an unknown value gets an empty title.
        /// </summary>
        public string TitleForView(EMEventsTimelineView view)
        {
            return view switch
            {
                EMEventsTimelineView.AllEMEvents => MedicalEventsMessageManager.FilterAllEventsMessage,
                EMEventsTimelineView.OwnedEMEvents => MedicalEventsMessageManager.FilterEventsIOwnMessage,
                EMEventsTimelineView.AttendingEMEvents => MedicalEventsMessageManager.FilterEventsIAttendMessage,
                EMEventsTimelineView.HostingEMEvents => EMMessageManager.FilterHostEventsMessage,
                _ => ""
            };
        }

        /// <summary>
        /// CurrentView is set first because ReloadFiltersForCurrentView and
        /// UpdateCurrentFilteredEMEvents both read it. Filter options are then rebuilt for the new
        /// view, with selections intersected against the ids still present, and the lists are
        /// refiltered.
        /// </summary>
        public void SwitchView(EMEventsTimelineView view)
        {
            CurrentView = view;
            
            // The reset runs only once the filter panel holds a state.
            if (FilterViewModel.FilterState is not null)
            {
                FilterViewModel.ResetCommand.ExecuteSafe();
            }

            // The refilter below reads SearchText directly, so it already sees the cleared text
            // without waiting for the throttled search subscription.
            SearchText = string.Empty;

            ReloadFiltersForCurrentView(false);
            UpdateCurrentFilteredEMEvents();
        }

        /// <summary>
        /// Captures the snapshot once so both lists come from the same data. The upcoming and past
        /// lists of the current view go through DoSelectedFiltersMatchEMEvent and then the search;
        /// the lazy Where calls keep the sorted order of the source lists.
        /// </summary>
        private void UpdateCurrentFilteredEMEvents()
        {
            var data = _timelineData;
            // An unknown view yields two empty lists, which empties both collections.
            var timelineView = CurrentView switch
            {
                EMEventsTimelineView.AllEMEvents => (data.allEMEventsTimelineObjects.allEMEventsTimelineObjects, data.allEMEventsTimelineObjects.pastEmEventsTimelineObjects),
                EMEventsTimelineView.OwnedEMEvents => (data.ownedEMEventsTimelineObjects.allEMEventsTimelineObjects, data.ownedEMEventsTimelineObjects.pastEmEventsTimelineObjects),
                EMEventsTimelineView.AttendingEMEvents => (data.attendingEMEventsTimelineObjects.allEMEventsTimelineObjects, data.attendingEMEventsTimelineObjects.pastEmEventsTimelineObjects),
                EMEventsTimelineView.HostingEMEvents => (data.hostingEMEventsTimelineObjects.allEMEventsTimelineObjects, data.hostingEMEventsTimelineObjects.pastEmEventsTimelineObjects),
                _ => (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>())
            };
        
            IEnumerable<IEventsTimelineObject> upcomingEma = timelineView.Item1.Where(e => DoSelectedFiltersMatchEMEvent(e));
            IEnumerable<IEventsTimelineObject> pastEma = timelineView.Item2.Where(e => DoSelectedFiltersMatchEMEvent(e));
            // Null or empty search text applies no text match, so every event that passes the
            // filters is shown.
            if (!string.IsNullOrEmpty(SearchText))
            {
                upcomingEma = upcomingEma.Where(e => e.search(SearchText));
                pastEma = pastEma.Where(e => e.search(SearchText));
            }

            // ToList materializes each query once, so the stored pair and the bound collections
            // hold the same lists and the filters are not run again per enumeration.
            CurrentFilteredEMEventsTimelineObjects = (
                upcomingEma.ToList(),
                pastEma.ToList()
            );

            UpcomingEvents.Reset(CurrentFilteredEMEventsTimelineObjects.allEMEventsTimelineObjects);
            PastEvents.Reset(CurrentFilteredEMEventsTimelineObjects.pastEMEventsTimelineObjects);
            // The overlay flag depends on the collection counts that were just reset.
            this.RaisePropertyChanged(nameof(ShouldShowNoResultsOverlay));
        }

        /// <summary>
        /// Each count is upcoming plus past events of that view, ignoring filters and search; for
        /// example, 3 upcoming and 2 past owned events give the Owned option a count of 5.
        /// </summary>
        private void UpdateViewOptionCounts()
        {
            foreach (var option in ViewOptions)
            {
                option.Count = GetUnsortedEMEventsTimelineObjects(option.View).Count;
            }
        }
        
        
        /// <summary>
        /// Returns an empty list when user info or its group list is missing or empty; otherwise
        /// runs one group__sys query matching the user's group ids, converted to strings.
        /// </summary>
        private List<MGroup> InitializeUserGroups()
        {
            var userGroupIdList = metadata.GetUserInfo()?.groups;
            if (userGroupIdList == null || !userGroupIdList.Any())
            {
                return new List<MGroup>();
            }

            var idStrings = userGroupIdList.Choose(id => id.ToString()).ToArray();
            var lookupPredicate = new EMPredicate("id", PredComp.In, idStrings);
            return database.GetObjects<MGroup>("group__sys", lookupPredicate);
        }
        
        /// <summary>
        /// Matches team-member rows naming the user directly; when group_name__v is queryable on
        /// em_event_team_member__v, rows whose group name is one of the user's groups also match
        /// through an Or.
        /// </summary>
        private EMPredicate TeamMemberUserLookupPredicate(string userId)
        {
            var directMemberPredicate = new EMPredicate("team_member__v", PredComp.Equals, userId);
            if (metadata.Verify(FieldPermission.Queryable, new[] { "group_name__v" }, "em_event_team_member__v"))
            {
                var userGroupIds = _userGroups.Choose(g => g.Name).ToArray();
                var groupIdPredicate = new EMPredicate("group_name__v", PredComp.In, userGroupIds);
                return new EMCompoundPredicate(EMCompoundPredicateType.Or, directMemberPredicate, groupIdPredicate);
            }

            return directMemberPredicate;
        }

        /// <summary>
        /// Raised atomically once per reload; a reload applies its data only if its number is still
        /// the latest when its UI step runs.
        /// </summary>
        private int _reloadGeneration;

        /// <summary>
        /// Loads on the thread pool and applies on the UI thread. Example: reload A takes number 1
        /// and reload B takes 2; when A's UI step runs it sees 1 != 2 and returns, so A's data
        /// never overwrites B's, whichever load finishes first.
        /// </summary>
        public async Task ReloadAllEMEventsAsync(bool resetFilters, bool clearSearchText)
        {
            var generation = System.Threading.Interlocked.Increment(ref _reloadGeneration);
            var data = await Task.Run(LoadTimelineData);

            await ThreadingUtil.RunOnUIAsync(() =>
            {
                if (generation != _reloadGeneration) return;

                // The snapshot is swapped in first because the filter rebuild, the view counts and
                // the final filter pass all read _timelineData.
                _timelineData = data;
                StatusIconMap = data.statusIconMap;
                // Set before ReloadFiltersForCurrentView, which passes Statuses on to the filter
                // panel.
                Statuses = data.statuses;
                ReloadFiltersForCurrentView(false);
                UpdateViewOptionCounts();

                // CreateEnabled is computed on every read, so it is raised here to make bindings
                // read it again after the load.
                this.RaisePropertyChanged(nameof(CreateEnabled));
                if (CreateEnabled)
                {
                    creationHelper.ReloadCreateableObjectTypes();
                }

                // Set before the final filter pass so the overlay notification raised there
                // reflects the loaded data.
                _firstLoadComplete = true;
                UpdateCurrentFilteredEMEvents();
            });
        }
        private bool _firstLoadComplete;
        /// <summary>
        /// Runs off the UI thread and writes only into a new TimelineData, never into bound
        /// collections. Translations, object types and status icons load first because every
        /// EventsTimelineObject receives those maps; speakers, accounts and products load after the
        /// objects exist so they can be attached to them; the view lists are built last.
        /// </summary>
        private TimelineData LoadTimelineData()
        {
            var data = new TimelineData();

            LoadTranslations(data);
            LoadObjectTypes(data);
            LoadStatusIconMap(data);

            // Queries every event with the field list in Constants.EMEventFields and no predicate.
            var emEvents = database.GetObjects<IEMEventObjectResponding>("em_event__v", predicate: null, fields: Constants.EMEventFields);

            var emEventIds = emEvents.Select(e => e.id).ToArray();
            var userIsAttendingMap = LoadUserIsAttendingMap(emEventIds);

            var productIds = emEvents.Choose(e => e.ProductId).ToArray();
            var topicIds = emEvents.Choose(e => e.TopicId).ToArray();
            var topicNameMap = LoadTopicNames(topicIds);

            var accountIdToEMEventIds = new Dictionary<string, List<string>>();
            // Read once, so every event in this load is judged against the same day.
            var currentDate = DateTime.Today;

            foreach (var emEvent in emEvents)
            {
                var eventId = emEvent.id;
                // An event missing from the attendance map counts as not attending.
                var userIsAttending = userIsAttendingMap.TryGetValue(eventId, out var attending) && attending;
                // Null when the event has no topic id or the topic query did not return that
                // topic.
                var topicName = !string.IsNullOrEmpty(emEvent.TopicId) && topicNameMap.TryGetValue(emEvent.TopicId, out var name) ? name : null;

                IEventsTimelineObject timelineObj = new EventsTimelineObject(
                    emEvent,
                    data.emTranslationsMap,
                    data.objectTypeMap,
                    userIsAttending,
                    topicName,
                    data.statusIconMap,
                    currentDate,
                    metadata,
                    database);

                // Keyed by event id; a duplicate id keeps only the last object built for it.
                data.emEventIdToTimelineObjMap[eventId] = timelineObj;

                // Groups event ids by account so one account query can later label every linked
                // event with the account name.
                if (!string.IsNullOrEmpty(timelineObj.accountId))
                {
                    var accountId = timelineObj.accountId;
                    if (!accountIdToEMEventIds.ContainsKey(accountId))
                    {
                        accountIdToEMEventIds[accountId] = new List<string>();
                    }
                    accountIdToEMEventIds[accountId].Add(eventId);
                }
            }

            // These need emEventIdToTimelineObjMap filled, since they attach names and speakers to
            // existing timeline objects.
            LoadSpeakers(data, emEventIds);
            LoadAccounts(data, accountIdToEMEventIds);
            LoadProductNames(data, productIds);

            // Split first, sort second, derive third: the owned, attending and hosting lists copy
            // the sorted lists in order and so inherit their sort without sorting again.
            ReloadAllEMEventTimelineObjArrayUnsorted(data);
            SortAllEMEventsTimelineObjArray(data);
            ReloadOtherEMEventTimelineObjArrays(data);

            return data;
        }
        
        /// <summary>
        /// Concatenates a view's upcoming and past lists into a new list; the shown callers use it
        /// only for counts and id sets, so the order does not matter.
        /// </summary>
        private IList<IEventsTimelineObject> GetUnsortedEMEventsTimelineObjects(EMEventsTimelineView view)
        {
            var data = _timelineData;
            return view switch
            {
                EMEventsTimelineView.AllEMEvents => data.allEMEventsTimelineObjects.allEMEventsTimelineObjects.Concat(data.allEMEventsTimelineObjects.pastEmEventsTimelineObjects).ToList(),
                EMEventsTimelineView.OwnedEMEvents => data.ownedEMEventsTimelineObjects.allEMEventsTimelineObjects.Concat(data.ownedEMEventsTimelineObjects.pastEmEventsTimelineObjects).ToList(),
                EMEventsTimelineView.AttendingEMEvents => data.attendingEMEventsTimelineObjects.allEMEventsTimelineObjects.Concat(data.attendingEMEventsTimelineObjects.pastEmEventsTimelineObjects).ToList(),
                EMEventsTimelineView.HostingEMEvents => data.hostingEMEventsTimelineObjects.allEMEventsTimelineObjects.Concat(data.hostingEMEventsTimelineObjects.pastEmEventsTimelineObjects).ToList(),
                _ => new List<IEventsTimelineObject>()
            };
        }
        
        /// <summary>
        /// Past and upcoming events are sorted with different sort types, each list by its own
        /// rule.
        /// </summary>
        private void SortAllEMEventsTimelineObjArray(TimelineData data)
        {
            data.allEMEventsTimelineObjects.pastEmEventsTimelineObjects = data.allEMEventsTimelineObjects.pastEmEventsTimelineObjects.sortEventsTimelineObjects(EMTimelineSortType.Past, this.metadata);
            data.allEMEventsTimelineObjects.allEMEventsTimelineObjects = data.allEMEventsTimelineObjects.allEMEventsTimelineObjects.sortEventsTimelineObjects(EMTimelineSortType.Upcoming, this.metadata);
        }

         /// <summary>
         /// Each event goes to exactly one list: the first list when isPast is false, the second
         /// when it is true.
         /// </summary>
         private void ReloadAllEMEventTimelineObjArrayUnsorted(TimelineData data)
        {
            data.allEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());
            foreach (var evt in data.emEventIdToTimelineObjMap.Values)
            {
                if (evt.isPast)
                {
                    data.allEMEventsTimelineObjects.pastEmEventsTimelineObjects.Add(evt);
                }
                else
                {
                    data.allEMEventsTimelineObjects.allEMEventsTimelineObjects.Add(evt);
                }
            }
        }

        /// <summary>
        /// One event can land in several views; an owner who also attends appears in both Owned and
        /// Attending, while an event matching none of the three flags appears only in All.
        /// </summary>
        private void ReloadOtherEMEventTimelineObjArrays(TimelineData data)
        {
            var source = data.allEMEventsTimelineObjects;
            data.attendingEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());
            data.hostingEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());
            data.ownedEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());

            foreach (var obj in source.pastEmEventsTimelineObjects)
            {
                if (obj.userIsAttending)
                {
                    data.attendingEMEventsTimelineObjects.pastEmEventsTimelineObjects.Add(obj);
                }
                if (obj.userIsHost)
                {
                    data.hostingEMEventsTimelineObjects.pastEmEventsTimelineObjects.Add(obj);
                }
                if (obj.userIsOwner)
                {
                    data.ownedEMEventsTimelineObjects.pastEmEventsTimelineObjects.Add(obj);
                }
            }

            foreach (var obj in source.allEMEventsTimelineObjects)
            {
                if (obj.userIsAttending)
                {
                    data.attendingEMEventsTimelineObjects.allEMEventsTimelineObjects.Add(obj);
                }
                if (obj.userIsHost)
                {
                    data.hostingEMEventsTimelineObjects.allEMEventsTimelineObjects.Add(obj);
                }
                if (obj.userIsOwner)
                {
                    data.ownedEMEventsTimelineObjects.allEMEventsTimelineObjects.Add(obj);
                }
            }
        }

        /// <summary>
        /// Fetches all linked accounts in one query and records each one for the account filter. A
        /// non-empty account name is appended to every event linked to that account; a returned
        /// account that was not requested has no event list and only lands in accountMap.
        /// </summary>
        private void LoadAccounts(TimelineData data, Dictionary<string, List<string>> accountIdToEMEventIds)
        {
            var accounts = database.GetObjects<MAccount>("account__v", accountIdToEMEventIds.Keys.ToArray());
            if (accounts == null) { return; }
            foreach (var account in accounts)
            {
                var accountId = account.id;
                data.accountMap[accountId] = account;

                var emEventIds = accountIdToEMEventIds.TryGetValue(accountId, out var ids) ? ids : null;
                var accountName = account.name__v;
                if (emEventIds != null && !string.IsNullOrEmpty(accountName))
                {
                    foreach (var emEventId in emEventIds)
                    {
                        if (data.emEventIdToTimelineObjMap.ContainsKey(emEventId))
                        {
                            data.emEventIdToTimelineObjMap[emEventId].addAccountName(accountName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a dictionary mapping of EM event status values to (index, label) tuples
        /// </summary>
        private Dictionary<string, (int, string)> BuildEventSpeakerStatusPicklistLabelMap(HashSet<string> speakerStatuses)
        {
            // Index is the picklist position, and statuses found in the data but absent from the
            // picklist follow after it with their raw value as the label. Example: picklist
            // entries x, y and data statuses {y, z} give x→(0, label of x), y→(1, label of y),
            // z→(2, "z") and ""→(3, "").
            const string PicklistFieldLoc = "em_event_speaker_status__v";
            var edsPicklistEntries = metadata.GetPicklistEntries("em_event_speaker__v", PicklistFieldLoc);
            // Without picklist entries or without any speaker status the map is empty, and every
            // speaker later gets the fallback sort tuple.
            if (edsPicklistEntries == null || !speakerStatuses.Any()) { return new Dictionary<string, (int, string)>(); }
            
            var desSpeakerStatusValues = edsPicklistEntries.Select(p => p.Name).ToList();
            var desSpeakerStatusLabels = edsPicklistEntries.Select(p => p.Label).ToList();
            
            // Items value that's not existed in DES speaker status values
            var undefinedSpeakerStatusValues = speakerStatuses.Except(desSpeakerStatusValues).ToList();
            // add "" value, will handle empty value in later part
            if (!undefinedSpeakerStatusValues.Contains("")) undefinedSpeakerStatusValues.Add("");
            var emeSpeakerStatusMapping = desSpeakerStatusValues.Zip(desSpeakerStatusLabels.Select((label, index) => (index, label)),
                (status, tuple) => (status, tuple));

            var knownCount = emeSpeakerStatusMapping.Count();
            // If a status in speakerStatuses is the empty string, no extra "" is added above, so
            // the empty value appears only once as a key.
            var undefinedSpeakerStatusMapping = undefinedSpeakerStatusValues.Select((value, index) => (value, (knownCount + index, value)));
            var unionSpeakerStatusMapping = emeSpeakerStatusMapping.Concat(undefinedSpeakerStatusMapping);
            return unionSpeakerStatusMapping.ToDictionary(pair => pair.Item1, pair => pair.Item2);
        }
        
        /// <summary>
        /// Skipped when the speaker status field is not queryable or there are no events. Rejected
        /// speakers are excluded in the query; a failure of either query is logged and leaves every
        /// event without speakers.
        /// </summary>
        private void LoadSpeakers(TimelineData data, string[] emEventIds)
        {
            if (!metadata.Verify(FieldPermission.Queryable, new[] { "em_event_speaker_status__v" }, "em_event_speaker__v") || emEventIds.Length == 0)
            {
                return;
            }
            var speakerPredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                new EMPredicate("event__v", PredComp.In, emEventIds),
                new EMPredicate("em_event_speaker_status__v", PredComp.NotEquals, EMEventSpeakerSchema.fldStatusString(EMEventSpeakerSchema.Status.rejected))
            );
            var eventSpeakers = database.GetObjects<IEMEventSpeakerObjectResponding>("em_event_speaker__v", speakerPredicate);
            if (eventSpeakers == null)
            {
                activityLog?.WriteToActivityLog(
                    "Event Speaker Load",
                    "em_event_speaker__v",
                    "Failed to query for Event Speakers");
                return;
            }
            var speakerStatuses = new HashSet<string>(eventSpeakers.Choose(s => s.status));
            var speakerStatusToLabelMap = BuildEventSpeakerStatusPicklistLabelMap(speakerStatuses);
            var speakerIds = eventSpeakers.Choose(s => s.emSpeakerId).Distinct().ToArray();
            
            var speakerLookupPredicate = new EMPredicate("id", PredComp.In, speakerIds);
            var speakerFields = new HashSet<string> { "name__v", "id", "speaker_identifier__v" };
            var speakers = database.GetObjects<IEMSpeakerObjectResponding>("em_speaker__v", speakerLookupPredicate, speakerFields);
            if (speakers == null)
            {
                activityLog?.WriteToActivityLog(
                    "EM Speaker Load",
                    "em_speaker__v",
                    "Failed to query Speakers");
                return;
            }
            var speakerDictionary = speakers.ToDictionary(s => s.id, s => s);

            foreach (var eventSpeaker in eventSpeakers)
            {
                var eventId = eventSpeaker.eventId;
                var speakerId = eventSpeaker.emSpeakerId;
                // Rows lacking an event or speaker id, pointing at an event not loaded or at a
                // speaker not returned, are skipped. A speaker without a name is skipped entirely,
                // so it never reaches emSpeakerMap or the speaker filter.
                if (eventId != null && speakerId != null &&
                    data.emEventIdToTimelineObjMap.ContainsKey(eventId) && speakerDictionary.ContainsKey(speakerId))
                {
                    var timelineObj = data.emEventIdToTimelineObjMap[eventId];
                    var speaker = speakerDictionary[speakerId];
                    if (speaker.name is { } speakerName)
                    {
                        var status = eventSpeaker.status;
                       
                        data.emSpeakerMap[speakerId] = speaker;
                        
                        // A status with no picklist mapping gets int.MaxValue and an empty label,
                        // which places that speaker after every mapped status.
                        var statusTuple = status != null && speakerStatusToLabelMap.ContainsKey(status)
                            ? speakerStatusToLabelMap[status]
                            : (int.MaxValue, "");
                            timelineObj.addSpeaker(speakerId, speakerName, statusTuple);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether a user is attending the EM event. If this operation fails to query from the database, it will return
        /// an empty dictionary.
        /// </summary>
        private Dictionary<string, bool> LoadUserIsAttendingMap(string[] emEventIds)
        {
            // Maps to true each event id where the user is a team member, directly or through a
            // group and not in an excluded role, or is an attendee; a missing entry means not
            // attending. If any precondition fails or either query fails, an empty map is returned
            // and no event counts as attended.
            if (!metadata.Verify(FieldPermission.Queryable, new[] { "event__v", "role__v", "team_member_type__v", "team_member__v" }, "em_event_team_member__v")
                || !metadata.Verify(FieldPermission.Queryable, new[] { "event__v", "user__v" }, "em_attendee__v")
                || emEventIds.Length == 0 || metadata.GetUserInfo()?.userId == null)
            {
                return new Dictionary<string, bool>();
            }

            var userId = metadata.GetUserInfo()?.userId;
            var excludedTeamMemberRoles = EMUtilsExtensions.ExcludedTeamMemberRoles();
            
            var teamMemberPredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                new EMPredicate("event__v", PredComp.In, emEventIds),
                new EMCompoundPredicate(EMCompoundPredicateType.Not,
                    new EMPredicate("role__v", PredComp.In, excludedTeamMemberRoles)),
                TeamMemberUserLookupPredicate(userId)
            );
            var teamMembers = database.GetObjects<MEMEventTeamMember>("em_event_team_member__v", teamMemberPredicate);
            if (teamMembers == null)
            {
                activityLog?.WriteToActivityLog(
                    "EM Event Team Members Timeline Load",
                    "em_event_team_member__v",
                    "Failed to query for event team members");
                return new Dictionary<string, bool>();
            }
            var teamMemberEventIds = teamMembers.Choose(e => e.event__v).ToArray();
            
            var attendeePredicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
                new EMPredicate("event__v", PredComp.In, emEventIds),
                new EMPredicate("user__v", PredComp.Equals, userId)
            );
            var attendees = database.GetObjects<IEMAttendeeObjectResponding>("em_attendee__v", attendeePredicate);
            if (attendees == null)
            {
                activityLog?.WriteToActivityLog(
                    "EM Attendees Timeline Load",
                    "em_attendee__v",
                    "Failed to query for event attendees");
                return new Dictionary<string, bool>();
            }

            var attendeeEventIds = attendees.Choose(e => e.eventId).ToArray();
            // Distinct is needed because a user who is both team member and attendee of one event
            // would otherwise produce a duplicate key, and ToDictionary would throw.
            return teamMemberEventIds
                .Concat(attendeeEventIds)
                .Distinct()
                .ToDictionary(eventId => eventId, eventId => true);
        }
        
        /// <summary>
        /// The status list for the filter panel comes from the same translation load as the labels.
        /// </summary>
        private void LoadTranslations(TimelineData data)
        {
            var translationData = EMUtilsExtensions.loadEMTranslations(metadata);
            data.emTranslationsMap = translationData.emTranslationsMap;
            data.statuses = translationData.statuses;
        }
        
        /// <summary>
        /// Seeded with the previous snapshot's map, so a failed product query keeps the names from
        /// the last load; on success the map is replaced entirely.
        /// </summary>
        private void LoadProductNames(TimelineData data, string[] productIds)
        {
            data.productNameMap = _timelineData.productNameMap;
            var products = database.GetObjects<MProduct>("product__v", productIds);
            if (products == null) 
            { 
                activityLog?.WriteToActivityLog(
                    "Products for EM Events",
                    "product__v",
                    "Failed to query for products");
                return; 
            }
            
            data.productNameMap = products.ToDictionary(
                p => p.id, 
                p => p.FormattedName);
        }
        
        /// <summary>
        /// On failure it logs and returns an empty map, so events get no topic name but the load
        /// goes on.
        /// </summary>
        private Dictionary<string, string> LoadTopicNames(string[] topicIds)
        {
            var topics = database.GetObjects<IEMCatalogResponding>("em_catalog__v", topicIds);
            if (topics == null) { 
                activityLog?.WriteToActivityLog(
                    "Topics for EM Events",
                    "em_catalog__v",
                    "Failed to query for topics");
                return new Dictionary<string, string>(); }
            return topics.ToDictionary(t => t.id, t => t.EMCatalogName);
        }

        /// <summary>
        /// Falls back to the previous snapshot's map when the describe result or its object types
        /// are missing. GroupBy keeps the first object type per id, so duplicate ids cannot make
        /// ToDictionary throw.
        /// </summary>
        private void LoadObjectTypes(TimelineData data)
        {
            data.objectTypeMap = _timelineData.objectTypeMap;
            var describeObjectResult = metadata.GetDescribeObjectResult("em_event__v");
            if (describeObjectResult == null) { return; }
            var objectTypes = describeObjectResult.ObjectTypes;
            if (objectTypes == null) { return; }
            data.objectTypeMap = objectTypes.GroupBy(o => o.Id).ToDictionary(e => e.Key, e => e.First());
        }

        /// <summary>
        /// Parses entries separated by ';', each of the form icon:status,status. Example:
        /// "iconA:s1,s2;iconB:s3" maps s1 and s2 to iconA's type and s3 to iconB's. Entries without
        /// exactly one colon or with an empty icon name are skipped, and later entries override
        /// earlier ones and the defaults.
        /// </summary>
        private void LoadStatusIconMap(TimelineData data)
        {
            data.statusIconMap = new Dictionary<string, EMEventStatusIconType>(defaultStatusIconMap);
            
            var iconMapSetting = TortenexSettings.GetSetting("status_icon_map__v", "events_management_settings__v");
            if (iconMapSetting == null) { return; }
            
            foreach (var i in iconMapSetting.Split(';'))
            {
                var itemMap = i.Split(':');
                if (itemMap.Length != 2) { continue; }
                
                var iconName = itemMap[0];
                var statuses = itemMap[1].Split(',');
                if (string.IsNullOrEmpty(iconName)) { continue; }
                
                foreach (var status in statuses)
                {
                    if (string.IsNullOrEmpty(status)) continue;
                    data.statusIconMap[status] = GetEMEventStatusIconType(iconName);
                }
            }
        }
        
        EMEventStatusIconType GetEMEventStatusIconType(string iconName)
        {
            // An icon name matching no known type falls back to the PendingApproval icon.
            return EMEventStatusIconType.AllIconTypes.FirstOrDefault(i => i.Name == iconName) ?? PendingApproval;
        }

        /// <summary>
        /// Remove the selected filters that contain no valid data
        /// </summary>
        public void ClearInvalidSessionFilters(HashSet<string> objectTypeIdSet, HashSet<string> productIdSet, HashSet<string> accountIdSet, HashSet<string> speakerIdSet)
        {
            // Narrows selections in place to ids present in the view, leaving Status untouched;
            // for example, selected products {p1, p2} with {p2, p3} in view become {p2}.
            foreach (EMFilterType filterType in Enum.GetValues(typeof(EMFilterType)))
            {
                switch (filterType)
                {
                    case EMFilterType.ObjectType:
                        SelectedFilters[filterType]?.IntersectWith(objectTypeIdSet);
                        break;
                    case EMFilterType.Product:
                        SelectedFilters[filterType]?.IntersectWith(productIdSet);
                        break;
                    case EMFilterType.Account:
                        SelectedFilters[filterType]?.IntersectWith(accountIdSet);
                        break;
                    case EMFilterType.Speaker:
                        SelectedFilters[filterType]?.IntersectWith(speakerIdSet);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Re-establishes filter data pools given the current event arrays.
        /// For example, when switching tabs, if there is a filter state saved, we need to prune the filter if there are filters
        /// that no longer exist in the given filter data pool.
        /// <p>
        /// ex.
        /// - Will unselect IDs that are in selectedFilter but no longer in the current view
        /// - Recomputes speakers, accounts based on the emEvents currently being displayed
        /// </p>
        /// </summary>
        private void ReloadFiltersForCurrentView(bool resetFilters)
        {
            // Snapshot captured once so every lookup below uses the same maps.
            var data = _timelineData;
            var eventsInView = GetUnsortedEMEventsTimelineObjects(CurrentView);
            // Id sets span both upcoming and past events of the current view.
            var objectTypeIdSet = new HashSet<string>(eventsInView.Choose(e => e.objectTypeId));
            var accountIdSet = new HashSet<string>(eventsInView.Choose(e => e.accountId));
            var speakerIdSet = new HashSet<string>(eventsInView.SelectMany(e => e.speakerIds));
            var productIdSet = new HashSet<string>(eventsInView.Choose(e => e.emEvent.ProductId));
            
            
            // Ids with no entry in the matching lookup map are dropped from the options, because
            // there is nothing to display for them.
            ObjectTypes = objectTypeIdSet
                .Where(id => data.objectTypeMap.ContainsKey(id))
                .Select(id => (id, data.objectTypeMap[id]))
                .ToList();
            
            
            Products = productIdSet
                .Where(id => data.productNameMap.ContainsKey(id))
                .Select(id => (id, data.productNameMap[id]))
                .ToList();
            
            Accounts = accountIdSet
                .Where(id => data.accountMap.ContainsKey(id))
                .Select(id => (id, data.accountMap[id]))
                .ToList();
            
            Speakers = speakerIdSet
                .Where(id => data.emSpeakerMap.ContainsKey(id))
                .Select(id => (id, data.emSpeakerMap[id]))
                .ToList();
            
            SortAllFilters();

            // True clears the date range and every category; false keeps selections but prunes ids
            // no longer in view.
            if (resetFilters)
            {
                SelectedDateRange = (null, null);
                foreach (EMFilterType filterType in Enum.GetValues(typeof(EMFilterType)))
                {
                    if (SelectedFilters.ContainsKey(filterType))
                    {
                        SelectedFilters[filterType] = new HashSet<string>();
                    }
                }
            }
            else
            {
                ClearInvalidSessionFilters(objectTypeIdSet, productIdSet, accountIdSet, speakerIdSet);
            }
            
            // Permission checks decide which filter sections the panel loads; the options are
            // passed either way.
            var shouldLoadProductFilter = metadata.Verify(FieldPermission.Queryable, new [] { "product__v" }, "em_event__v");
            var shouldLoadAccountFilter = metadata.Verify(FieldPermission.Queryable, new [] { "account__v" }, "em_event__v");
            var shouldLoadSpeakerFilter = metadata.GetDescribeObjectResult("em_event_speaker__v") is not null;
            
            FilterViewModel.LoadFilterData(Statuses, ObjectTypes, Products, Accounts, Speakers, shouldLoadProductFilter, shouldLoadAccountFilter, shouldLoadSpeakerFilter);
        }
        
        /// <summary>
        /// Object types and products use plain string comparison. Accounts and speakers use
        /// culture-aware natural sort, so "Clinic 2" sorts before "Clinic 10", and null names are
        /// placed first.
        /// </summary>
        private void SortAllFilters()
        {
            ObjectTypes.Sort((a, b) => a.Item2.Name.CompareTo(b.Item2.Name));
            Products.Sort((a, b) => a.Item2.CompareTo(b.Item2));
            Accounts.Sort((a, b) =>
            {
                var aString = a.Item2.FormattedName;
                var bString = b.Item2.FormattedName;
                if (bString == null) return 1;
                if (aString == null) return -1;
                return StringComparer.CurrentCulture.WithNaturalSort().Compare(aString, bString);
            });
            Speakers.Sort((a, b) =>
            {
                var aString = a.Item2.name;
                var bString = b.Item2.name;
                if (bString == null) return 1;
                if (aString == null) return -1;
                return StringComparer.CurrentCulture.WithNaturalSort().Compare(aString, bString);
            });
        }

        /// <summary>
        /// Categories combine with And, ids within one category with Or; empty categories are
        /// skipped. Example: Status {s1, s2} and Product {p1} pass an event with status s2 and
        /// product p1 but reject one with status s3. The date check runs for every event before
        /// SelectedFilters is consulted.
        /// </summary>
        public bool DoSelectedFiltersMatchEMEvent(IEventsTimelineObject emEventsTimelineObj)
        {
            var comparisonsByCategory = new Dictionary<EMFilterType, bool>();

            foreach (EMFilterType filterType in Enum.GetValues(typeof(EMFilterType)))
            {
                if (filterType == EMFilterType.Date &&
                    !FilterToEMEventsTimelineObjComparison(filterType, emEventsTimelineObj, ""))
                {
                    return false;
                }

                if (!SelectedFilters.ContainsKey(filterType) || SelectedFilters[filterType].Count == 0) continue;
                var filterIds = SelectedFilters[filterType];
                comparisonsByCategory[filterType] = false;

                foreach (var filterId in filterIds)
                {
                    if (FilterToEMEventsTimelineObjComparison(filterType, emEventsTimelineObj, filterId))
                    {
                        comparisonsByCategory[filterType] = true;
                        break;
                    }
                }

                if (comparisonsByCategory.ContainsKey(filterType) && !comparisonsByCategory[filterType])
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Passed as the field list of the event query in LoadTimelineData.
        /// </summary>
        public struct Constants
        {
            public static readonly HashSet<string> EMEventFields = new()
            {
                "id",
                "name__v",
                "ownerid__v",
                "object_type__v",
                "start_time__v",
                "end_time__v",
                "parent_event__v",
                "product__v",
                "topic__v",
                "em_event_status__v",
                "account__v",
                "event_identifier__v",
                "event_format__v",
                "webinar_status__v",
                "program_type__v",
                "address__v",
                "city__v",
                "state_province__v",
                "location__v",
            };
        }
        
        /// <summary>
        /// Compares date strings, so the selected dates and the event dates must share one layout
        /// where text order equals date order. With no bounds every event matches, and an event
        /// without dates matches nothing. With both bounds it is an overlap test: range D5–D10
        /// against event D1–D20 has no event date inside the range, but D5 lies inside the event,
        /// so it matches.
        /// </summary>
        private bool DoesEventMatchDateFilter(IEventsTimelineObject emEventsTimelineObj, string selectedFrom, string selectedTo)
        {
            selectedFrom = FormattedDateStringFromDateTimeString(selectedFrom);
            selectedTo = FormattedDateStringFromDateTimeString(selectedTo);

            if (selectedFrom == null && selectedTo == null)
            {
                return true;
            }

            var startDate = FormattedDateStringFromDateTimeString(emEventsTimelineObj.formattedStartDate);
            var endDate = FormattedDateStringFromDateTimeString(emEventsTimelineObj.formattedEndDate);

            if (startDate == null && endDate == null)
            {
                return false;
            }
            
            var startDateIsGreaterOrEqualToSelectedFrom = string.Compare(startDate, selectedFrom) >= 0;
            var startDateIsLessOrEqualToSelectedTo = string.Compare(startDate, selectedTo) <= 0;
            var endDateIsGreaterOrEqualToSelectedFrom = string.Compare(endDate, selectedFrom) >= 0;
            var endDateIsLessOrEqualToSelectedTo = string.Compare(endDate, selectedTo) <= 0;

            var selectedFromGreaterThanOrEqualToStart = string.Compare(selectedFrom, startDate) >= 0;
            var selectedFromLessThanOrEqualToEnd = string.Compare(selectedFrom, endDate) <= 0;
            var selectedToGreaterThanOrEqualToStart = string.Compare(selectedTo, startDate) >= 0;
            var selectedToLessThanOrEqualToEnd = string.Compare(selectedTo, endDate) <= 0;

            // Only a lower bound: the event matches when its start or end falls on or after it.
            if (selectedFrom != null && selectedTo == null)
            {
                return (endDateIsGreaterOrEqualToSelectedFrom || startDateIsGreaterOrEqualToSelectedFrom);
            }

            // Only an upper bound: the event matches when its start or end falls on or before it.
            if (selectedFrom == null && selectedTo != null)
            {
                return endDateIsLessOrEqualToSelectedTo || startDateIsLessOrEqualToSelectedTo;
            }

            if (selectedFrom != null && selectedTo != null)
            {
                var containsSelectedDateRange = (startDateIsGreaterOrEqualToSelectedFrom && startDateIsLessOrEqualToSelectedTo) ||
                                                    (endDateIsGreaterOrEqualToSelectedFrom && endDateIsLessOrEqualToSelectedTo);

                var isWithinSelectedDateRange = (selectedFromGreaterThanOrEqualToStart && selectedFromLessThanOrEqualToEnd) ||
                                                (selectedToGreaterThanOrEqualToStart &&
                                                    selectedToLessThanOrEqualToEnd);

                return containsSelectedDateRange || isWithinSelectedDateRange;
            }

            return true;
        }

        /// <summary>
        /// Tests one event against one selected id; Date ignores the id and uses SelectedDateRange,
        /// and an unhandled category never matches.
        /// </summary>
        public bool FilterToEMEventsTimelineObjComparison(EMFilterType filterType, IEventsTimelineObject emEventsTimelineObj, string id)
        {
            switch (filterType)
            {
                case EMFilterType.Status:
                    return emEventsTimelineObj.statusValue == id;
                case EMFilterType.Date:
                    var selectedFrom = this.SelectedDateRange.Item1?.DateToString();
                    var selectedTo = this.SelectedDateRange.Item2?.DateToString();
                    return DoesEventMatchDateFilter(emEventsTimelineObj, selectedFrom, selectedTo);
                case EMFilterType.Product:
                    return emEventsTimelineObj.productId == id;
                case EMFilterType.ObjectType:
                    return emEventsTimelineObj.objectTypeId == id;
                case EMFilterType.Speaker:
                    return emEventsTimelineObj.speakerIds.Contains(id);
                case EMFilterType.Account:
                    return emEventsTimelineObj.accountId == id;
            }

            return false;
        }

        /// <summary>
        /// Builds a details view model for the selected event and navigates to it.
        /// </summary>
        public void EventTimelineObjectSelected(IEventsTimelineObject eventsTimelineObject)
        {
            var emEvent = eventsTimelineObject.emEvent;
            navigationService.Navigate("em_event__v", CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(emEvent.id, "em_event__v", emEvent.object_type__v, eObjectState.Details));
        }

        /// <summary>
        /// Keeps the text before the first 'T', turning "&lt;date&gt;T&lt;time&gt;" into
        /// "&lt;date&gt;"; text without 'T' is returned whole and null stays null.
        /// </summary>
        internal static string FormattedDateStringFromDateTimeString(string dateTimeString)
        {
            return dateTimeString?.Split('T')[0];
        }

        #region Filter

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
            }
        }

        private bool _isFilterApplied;
        /// <summary>
        /// FilterText depends on this flag, so it is raised with it.
        /// </summary>
        public bool IsFilterApplied
        {
            get => _isFilterApplied;
            set
            {
                this.RaiseAndSetIfChanged(ref _isFilterApplied, value);
                this.RaisePropertyChanged(nameof(FilterText));
            }
        }
        
        public bool NewMedicalInsightEnabled { get; private set; }

        public EMTimelineFilterViewModel FilterViewModel { get; }

        private bool _isFilterVisible;
        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                this.RaiseAndSetIfChanged(ref _isFilterVisible, value);
            }
        }
        
        /// <summary>
        /// Computed on every read from metadata, which is why ReloadAllEMEventsAsync raises the
        /// change itself.
        /// </summary>
        public bool CreateEnabled => metadata.CanCreate("em_event__v", true);

        public VMEMEventObjectTypes ObjectTypeViewModel => creationHelper.ObjectTypesVM;

        public System.Windows.Input.ICommand CreateButtonCommand { get; private set; }

        public bool ShowCreateSelector => creationHelper.ShouldShowSelector();

        public string FilterText => IsFilterApplied ? VaultCrmCommonMessageManager.SelectedFiltersMessage : CommonMessageManager.FilterMessage;
        public string UpcomingText { get; }
        public string PastText { get; }
        public string NoEventsToDisplayMessage { get; }

        // We'll CommunityToolkit.Mvvm RelayCommand since ReactiveCommand<Unit, Unit> does some weird stuff
        // with epping from its source.
        public System.Windows.Input.ICommand ToggleFilterCommand
            => new CommunityToolkit.Mvvm.Input.RelayCommand(
                () => IsFilterVisible = !IsFilterVisible
            );
        
        #endregion

        #region Utility
        
        /// <summary>
        /// View choice with a reactive Count, so the displayed totals update after each load; a
        /// null title becomes empty.
        /// </summary>
        public class ViewOption : ReactiveUI.ReactiveObject
        {
            public EMEventsTimelineView View { get; }
            public string Title { get; }

            private int _count;
            public int Count
            {
                get => _count;
                set => this.RaiseAndSetIfChanged(ref _count, value);
            }

            public ViewOption(EMEventsTimelineView view, string? title)
            {
                View = view;
                Title = title ?? "";
            }
        }

        /// <summary>
        /// Icon type pairing a status name with a glyph; GetEMEventStatusIconType looks types up by
        /// Name in AllIconTypes.
        /// </summary>
        public class EMEventStatusIconType
        {
            public string Name { get; }
            public EMGlyph StatusGlyph { get; }

            public static readonly EMEventStatusIconType Requested =
                new(EMEventSchema.fldStatusString(EMEventSchema.Status.requested), EMGlyph.Requested);

            public static readonly EMEventStatusIconType PendingApproval =
                new(EMEventSchema.fldStatusString(EMEventSchema.Status.pendingApproval), EMGlyph.PendingApproval);

            public static readonly EMEventStatusIconType Approved =
                new(EMEventSchema.fldStatusString(EMEventSchema.Status.approved), EMGlyph.Approved);

            public static readonly EMEventStatusIconType Rejected =
                new(EMEventSchema.fldStatusString(EMEventSchema.Status.rejected), EMGlyph.Rejected);

            public static readonly EMEventStatusIconType PendingAction =
                new("pending_action__v", EMGlyph.PendingAction);

            public static readonly EMEventStatusIconType Closed =
                new(EMEventSchema.fldStatusString(EMEventSchema.Status.closed), EMGlyph.Closed);
            
            public EMEventStatusIconType(string name, EMGlyph statusGlyph)
            {
                Name = name;
                StatusGlyph = statusGlyph;
            }
            
            /// <summary>
            /// Declared after the instances because static fields initialize in textual order;
            /// placed earlier, the list would hold nulls.
            /// </summary>
            public static readonly List<EMEventStatusIconType> AllIconTypes =
            [
                Requested,
                PendingApproval,
                Approved,
                Rejected,
                PendingAction,
                Closed
            ];
        }

        /// <summary>
        /// Everything one load produces. It is replaced as a whole and never mutated once swapped
        /// into _timelineData.
        /// </summary>
        private sealed class TimelineData
        {
            /// <summary>
            /// In each pair, the first list holds the non-past events and the second the past ones.
            /// </summary>
            public (IList<IEventsTimelineObject> allEMEventsTimelineObjects,
                    IList<IEventsTimelineObject> pastEmEventsTimelineObjects)
                allEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());
            public (IList<IEventsTimelineObject> allEMEventsTimelineObjects,
                    IList<IEventsTimelineObject> pastEmEventsTimelineObjects)
                ownedEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());
            public (IList<IEventsTimelineObject> allEMEventsTimelineObjects,
                    IList<IEventsTimelineObject> pastEmEventsTimelineObjects)
                attendingEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());
            public (IList<IEventsTimelineObject> allEMEventsTimelineObjects,
                    IList<IEventsTimelineObject> pastEmEventsTimelineObjects)
                hostingEMEventsTimelineObjects = (new List<IEventsTimelineObject>(), new List<IEventsTimelineObject>());

            public Dictionary<string, IEventsTimelineObject> emEventIdToTimelineObjMap = new();
            public Dictionary<string, Dictionary<string, string>> emTranslationsMap = new();
            public Dictionary<string, global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType> objectTypeMap = new();
            public Dictionary<string, string> productNameMap = new();
            public Dictionary<string, MAccount> accountMap = new();
            public Dictionary<string, IEMSpeakerObjectResponding> emSpeakerMap = new();
            public Dictionary<string, EMEventStatusIconType> statusIconMap = new();
            public List<(string, string)> statuses = new();
        }
        #endregion

        public enum TimelineTabType
        {
            Upcoming,
            Past
        }
        public enum EMEventsTimelineView
        {
            AllEMEvents,
            OwnedEMEvents,
            AttendingEMEvents,
            HostingEMEvents
        }
    }
}
