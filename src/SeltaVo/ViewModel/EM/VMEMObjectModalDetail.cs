/*
 * Base view model for a modal that shows an object's details alongside a table of its recent
 * events. Subclasses call SetupRecentEventsColumns to clear the rows and build the column headers,
 * then LoadRecentEventsAsync. That method chooses remote or local fetching based on connectivity
 * and falls back to local fetching on any exception. The two fetch hooks do nothing here, so
 * subclasses override them to fill RecentEventsData. FetchTopRecentEvents and FetchEventOwners are
 * helpers that query the local database. All four services are resolved from the service locator
 * inside the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using WinRT;
using SeltaVo.View.Controls.EM;

namespace SeltaVo.ViewModel.EM
{
    public partial class VMEMObjectModalDetail : ObservableObject
    {
        protected readonly IEMDatabaseServiceProviding _db;
        protected readonly IInternetConnectionCheckService _internetConnectionService;
        protected readonly IMetadataProvider _metadataProvider;
        protected readonly IViewModelBuilder _viewModelBuilder;
        protected readonly MEMEvent _event;

        /// <summary>
        /// A plain property with no change notification, so bindings only pick up a new column list
        /// if they read it after SetupRecentEventsColumns has run.
        /// </summary>
        public List<EMDataTableColumn> RecentEventsColumns { get; protected set; } = new();
        public List<string> DetailFields { get; } = [];

        [ObservableProperty]
        private ImageSource? _avatar;

        [ObservableProperty]
        private ImageSource? _badge;

        [ObservableProperty]
        private VMBase? _objectVM;

        [ObservableProperty]
        private string _pageTitle = string.Empty;

        [ObservableProperty]
        private bool _showLimitedDataWarning;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSpecialty))]
        private string _specialty = string.Empty;

        [ObservableProperty]
        private string _primaryButtonText = string.Empty;

        [ObservableProperty]
        private bool _showLastTopic;

        [ObservableProperty]
        private string _lastTopicDate = string.Empty;

        [ObservableProperty]
        private string _lastTopicMessage = string.Empty;

        /// <summary>
        /// Changing this flag or assigning a new list raises a change for ShowRecentEventsEmpty.
        /// Adding items to the existing list in place does not.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowRecentEventsEmpty))]
        private bool _isRecentEventsLoading;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowRecentEventsEmpty))]
        private List<EMRecentEventRow> _recentEventsData = new();

        protected VMEMObjectModalDetail(MEMEvent @event)
        {
            _event = @event;
            _db = ServiceLocator.Current.GetInstance<IEMDatabaseServiceProviding>();
            _internetConnectionService = ServiceLocator.Current.GetInstance<IInternetConnectionCheckService>();
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
        }

        public bool HasSpecialty => !string.IsNullOrWhiteSpace(Specialty);

        /// <summary>
        /// Gates the loading flag in LoadRecentEventsAsync. It raises no change notification.
        /// </summary>
        public bool ShowRecentEvents { get; protected set; } = false;

        /// <summary>
        /// Formats the message with an empty argument and trims it, leaving only the message's
        /// fixed text as the heading.
        /// </summary>
        public string RecentEventsSectionTitle => EMMessageManager.FormatRecentEventsMessage(string.Empty).Trim();

        /// <summary>
        /// For example, loading false with zero rows gives true. While loading is true the empty
        /// state stays hidden, whatever the row count.
        /// </summary>
        public bool ShowRecentEventsEmpty => !IsRecentEventsLoading && !RecentEventsData.Any();

        protected void SetupRecentEventsColumns(string objName, string statusField)
        {
            RecentEventsData = new List<EMRecentEventRow>();
            // Three headers come from fixed em_event__v fields. The status header uses the
            // caller's object and field, so each subclass labels its own status column. Each
            // BindingPath names an EMRecentEventRow property.
            RecentEventsColumns = new List<EMDataTableColumn>
            {
                new EMDataTableColumn()
                {
                    Header = _metadataProvider.GetObjectFieldLabel("name__v", "em_event__v", "name__v"),
                    BindingPath = nameof(EMRecentEventRow.Name)
                },
                new EMDataTableColumn()
                {
                    Header = _metadataProvider.GetObjectFieldLabel("start_date__v", "em_event__v", "start_date__v"),
                    BindingPath = nameof(EMRecentEventRow.FormattedStartDate)
                },
                new EMDataTableColumn()
                {
                    Header = _metadataProvider.GetObjectFieldLabel(statusField, objName, statusField),
                    BindingPath = nameof(EMRecentEventRow.TranslatedStatus)
                },
                new EMDataTableColumn()
                {
                    Header = _metadataProvider.GetObjectFieldLabel("ownerid__v", "em_event__v", "ownerid__v"),
                    BindingPath = nameof(EMRecentEventRow.OwnerName)
                }
            };
        }

        protected List<MEMEvent> FetchTopRecentEvents(List<string> eventIds)
        {
            var arrayEventIds = eventIds.ToArray();

            var eventPredicate = new EMPredicate("id", PredComp.In, arrayEventIds);

            // Sorts newest start time first, with a null start time treated as DateTime.MinValue
            // so those events sort last. At most 10 events are kept.
            var recentEvents = _db.GetObjects<MEMEvent>("em_event__v", eventPredicate)
                .OrderByDescending(e => e.start_time__v ?? DateTime.MinValue)
                .Take(10)
                .ToList();

            return recentEvents;
        }

        protected List<MUser> FetchEventOwners(List<MEMEvent> events)
        {
            // Drops null or empty owner IDs and removes duplicates, so two events with the same
            // owner produce a single ID.
            var ownerIds = events.Select(e => e.ownerid__v)
                .Where(id => !String.IsNullOrEmpty(id))
                .Distinct()
                .ToArray();

            // Avoid getting every user if there are no owners.
            if (ownerIds.Length == 0)
            {
                return new List<MUser>();
            }

            var userPredicate = new EMPredicate("id", PredComp.In, ownerIds);
            return _db.GetObjects<MUser>("user__sys", userPredicate).ToList();
        }

        protected async Task LoadRecentEventsAsync()
        {
            // The loading indicator is only toggled when the section is shown.
            if (ShowRecentEvents)
            {
                IsRecentEventsLoading = true;
            }

            try
            {
                // With no connection the remote path is skipped.
                if (!_internetConnectionService.CheckInternet())
                {
                    FetchRecentEventsLocally();
                }
                else
                {
                    await FetchRemoteRecentEventsAsync();
                }
            }
            catch (Exception)
            {
                // Any exception from either branch falls back to local data. If the local fetch
                // throws while offline, it runs a second time here. An exception thrown here
                // propagates, but the finally block still clears the loading flag.
                FetchRecentEventsLocally();
            }
            finally
            {
                if (ShowRecentEvents)
                {
                    IsRecentEventsLoading = false;
                }
            }
        }

        /// <summary>
        /// Default completes immediately without fetching anything.
        /// </summary>
        protected virtual Task FetchRemoteRecentEventsAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Default leaves RecentEventsData unchanged.
        /// </summary>
        protected virtual void FetchRecentEventsLocally()
        {
        }
    }
}
