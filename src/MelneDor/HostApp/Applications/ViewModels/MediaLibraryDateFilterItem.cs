using Prism.Ioc;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// Date based column to filter the media library by
    /// </summary>
    public class MediaLibraryDateFilterItem : MediaLibraryFilterItem, IMediaLibraryDateFilterItem
    {
        /// <summary>
        /// A list of options for filter by date like 'is in the range', 'is before', etc.
        /// </summary>
        public ObservableCollection<DateFilterOption> DateFilterOptions
        {
            get => _dateFilterOptions;
            set => this.RaiseAndSetIfChangedTS(ref _dateFilterOptions, value);
        }

        /// <summary>
        /// Selected date filter condition.
        /// </summary>
        public DateFilterOption SelectedDateFilterOption
        {
            get => _selectedDateFilterOption;
            set => this.RaiseAndSetIfChangedTS(ref _selectedDateFilterOption, value);
        }

        /// <summary>
        /// Determines whether start date selector should be visible to user.
        /// </summary>
        public bool IsStartDateVisible
        {
            get => _isStartDateVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isStartDateVisible, value);
        }

        /// <summary>
        /// Determines whether end date selector should be visible to user.
        /// </summary>
        public bool IsEndDateVisible
        {
            get => _isEndDateVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isEndDateVisible, value);
        }

        /// <summary>
        /// Selected start date.
        /// </summary>
        public DateTimeOffset? StartDate
        {
            get => _startDate;
            set => this.RaiseAndSetIfChangedTS(ref _startDate, value);
        }

        /// <summary>
        /// Selected end date.
        /// </summary>
        public DateTimeOffset? EndDate
        {
            get => _endDate;
            set => this.RaiseAndSetIfChangedTS(ref _endDate, value);
        }

        /// <summary>
        /// Determines if the filter is in applied state,
        /// </summary>
        public bool IsDateFilterApplied
        {
            get => _isDateFilterApplied;
            set => this.RaiseAndSetIfChangedTS(ref _isDateFilterApplied, value);
        }

        /// <summary>
        /// Determines if there is an validation error.
        /// </summary>
        public bool IsDateValidationErrorVisible
        {
            get => _isDateValidationErrorVisible;
            set => this.RaiseAndSetIfChangedTS(ref _isDateValidationErrorVisible, value);
        }

        /// <summary>
        /// Display placeholder text for a date picker.
        /// </summary>
        public string DatePickerPlaceholderText
        {
            get => _datePickerPlaceholderText;
            set => this.RaiseAndSetIfChangedTS(ref _datePickerPlaceholderText, value);
        }

        /// <summary>
        /// Display text for start date column header.
        /// </summary>
        public string StartDateHeader
        {
            get => _startDateHeader;
            set => this.RaiseAndSetIfChangedTS(ref _startDateHeader, value);
        }

        /// <summary>
        /// Display text for end date column header.
        /// </summary>
        public string EndDateHeader
        {
            get => _endDateHeader;
            set => this.RaiseAndSetIfChangedTS(ref _endDateHeader, value);
        }

        /// <summary>
        /// Validation message for a date range filter option when the end date is not in the correct order.
        /// </summary>
        public string EndDateValidationError
        {
            get => _endDateValidationError;
            set => this.RaiseAndSetIfChangedTS(ref _endDateValidationError, value);
        }

        /// <summary>
        /// Validation message for a date range filter option when the chosen dates are invalid.
        /// </summary>
        public string InvalidDateError
        {
            get => _invalidDateError;
            set => this.RaiseAndSetIfChangedTS(ref _invalidDateError, value);
        }

        /// <summary>
        /// Date validation error message for selected date filter option.
        /// </summary>
        public string DateValidationError
        {
            get => _dateValidationError;
            set => this.RaiseAndSetIfChangedTS(ref _dateValidationError, value);
        }

        private readonly IMessageService _messageService;
        private bool _isStartDateVisible;
        private bool _isEndDateVisible;
        private bool _isDateValidationErrorVisible;
        private bool _isDateFilterApplied;
        private DateFilterOption _selectedDateFilterOption;
        private ObservableCollection<DateFilterOption> _dateFilterOptions;
        private string _datePickerPlaceholderText;
        private string _startDateHeader;
        private string _endDateHeader;
        private string _endDateValidationError;
        private string _invalidDateError;
        private string _dateValidationError;
        private bool _skipApplyFilter;

        /// <summary>
        /// These initial values are replaced with null when the first option is selected below.
        /// </summary>
        private DateTimeOffset? _startDate = DateTimeOffset.Now;
        private DateTimeOffset? _endDate = DateTimeOffset.Now;

        /// <summary>
        /// List to keep track of RX Subscription objects.
        /// </summary>
        private System.Collections.Generic.List<IDisposable> _rxDisposables = new System.Collections.Generic.List<IDisposable>();

        /// <summary>
        /// The message service supplies both the localized texts and the change count that
        /// refreshes them.
        /// </summary>
        public MediaLibraryDateFilterItem(IMessageService messageService) : base(messageService)
        {
            _messageService = messageService;

            // WhenAnyValue also emits the current value on subscribe, so the visibility flags and
            // dates are set up as soon as the option is first selected.
            AddRxDisposable(this
                .WhenAnyValue(x => x.SelectedDateFilterOption)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SelectedConditionChanged()));

            // Either date changing re-applies the filter at once; there is no separate apply step
            // for dates.
            AddRxDisposable(this.WhenAnyValue(x => x.EndDate, x => x.StartDate)
                .Where(_ => !_skipApplyFilter)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    if (_skipApplyFilter)
                    {
                        return;
                    }
                    ApplyFilter();
                }));

            // This also emits the current count on subscribe, so the labels and error texts are
            // filled during construction and again after each language change.
            AddRxDisposable(_messageService.WhenAnyValue(x => x.MessageUpdateCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateLabelText()));

            // The option labels are read once here. UpdateLabelText does not rebuild them, so they
            // keep the language in use at construction.
            DateFilterOptions = GetDateFilterOptions();
            SelectedDateFilterOption = DateFilterOptions.First();
        }

        /// <summary>
        /// Handles changes to selected date filter condition.
        /// </summary>
        private void SelectedConditionChanged()
        {
            // While this flag is set, the date subscription returns without applying, so clearing
            // both dates below does not run validation and show a "required" error for fields the
            // user has not filled yet.
            _skipApplyFilter = true;

            IsDateValidationErrorVisible = false;
            IsStartDateVisible = SelectedDateFilterOption?.FilterType != DateFilterType.All;
            IsEndDateVisible = SelectedDateFilterOption?.FilterType == DateFilterType.IsInTheRange;

            // Both dates are emptied on every condition change, so each new condition starts with
            // no chosen dates.
            StartDate = null;
            EndDate = null;

            if (SelectedDateFilterOption?.FilterType == DateFilterType.All)
            {
                // Choosing All resets the whole filter. Reset selects the first option, which is
                // already All, so the same-value setter does not raise a change again.
                ResetFilter();
            }

            // The flag is cleared once the dates are emptied, so later date changes made by the
            // user apply the filter again.
            _skipApplyFilter = false;
        }

        /// <summary>
        /// Checks whether the filter can be applied.
        /// </summary>
        private bool CanApplyFilter()
        {
            if (SelectedDateFilterOption?.FilterType == DateFilterType.All)
            {
                // All has nothing to validate, so any earlier error is hidden and no dates are
                // matched.
                IsDateValidationErrorVisible = false;
                return false;
            }

            // The missing-date check runs before the order check. An empty range field shows
            // "required", not the end-date message.
            if (!IsDatesValid(StartDate?.DateTime, EndDate?.DateTime))
            {
                DateValidationError = InvalidDateError;
                IsDateValidationErrorVisible = true;
                return false;
            }

            if (!IsEndDateValid())
            {
                DateValidationError = EndDateValidationError;
                IsDateValidationErrorVisible = true;
                return false;
            }

            // Reaching this point means every check passed, so an error left from an earlier
            // attempt is hidden.
            if (IsDateValidationErrorVisible)
            {
                IsDateValidationErrorVisible = false;
            }

            return true;
        }

        /// <summary>
        /// Returns the validity when end date filter type is selected.
        /// </summary>
        private bool IsEndDateValid()
        {
            // Only the calendar dates are compared. A range from 5 March 18:00 to 5 March 09:00 is
            // valid, because both fall on the same day.
            return SelectedDateFilterOption?.FilterType switch
            {
                DateFilterType.IsInTheRange => EndDate.HasValue && StartDate.HasValue && EndDate.Value.Date >= StartDate.Value.Date,
                DateFilterType.IsBefore or DateFilterType.IsAfter or DateFilterType.IsSpecificDate => true,
                _ => true,
            };
        }

        /// <summary>
        /// Determines whether start and end dates are valid to perform filtering.
        /// </summary>
        private bool IsDatesValid(DateTime? startDate, DateTime? endDate)
        {
            // Before, after and specific day use only the start date; the end picker is hidden for
            // them.
            return SelectedDateFilterOption?.FilterType switch
            {
                DateFilterType.IsInTheRange => startDate.HasValue && endDate.HasValue,
                DateFilterType.IsBefore or DateFilterType.IsAfter or DateFilterType.IsSpecificDate => startDate.HasValue,
                _ => false
            };
        }

        /// <summary>
        /// Resets the date filter.
        /// </summary>
        public void ResetFilter()
        {
            // The filter values are reset first, so listeners are told only after the cleared
            // state is in place.
            Reset();
            OnFilterValuesUpdated?.Invoke();
        }

        /// <summary>
        /// Applies date filter for given selected date conditions.
        /// </summary>
        public void ApplyFilter()
        {
            if (!CanApplyFilter())
            {
                return;
            }

            // The applied flag is set only after validation passes, so a failed attempt leaves the
            // previous state.
            IsDateFilterApplied = true;

            // Only date-time values are checked; other value types keep their selection.
            foreach (var item in FilterValues.OfType<MediaLibraryDateTimeFilterValue>())
            {
                // Values with no local date are always deselected. StartDate has a value here
                // because CanApplyFilter required it for every option that gets this far.
                item.IsSelected = item.LocalValue.HasValue &&
                    IsDateInRange(item.LocalValue.Value, StartDate.Value.DateTime, EndDate?.DateTime);
            }

            OnFilterValuesUpdated?.Invoke();
        }

        /// <summary>
        /// Determines if the given date is valid with the conditions.
        /// </summary>
        private bool IsDateInRange(DateTime dateToCheck, DateTime startDate, DateTime? endDate)
        {
            // All bounds include the chosen day. With a start of 10 March, an item at 10 March
            // 17:00 matches "before", "after" and "specific date".
            return SelectedDateFilterOption?.FilterType switch
            {
                DateFilterType.IsInTheRange => dateToCheck.Date >= startDate.Date && dateToCheck.Date <= endDate.Value.Date,
                DateFilterType.IsBefore => dateToCheck.Date <= startDate.Date,
                DateFilterType.IsAfter => dateToCheck.Date >= startDate.Date,
                DateFilterType.IsSpecificDate => dateToCheck.Date == startDate.Date,
                _ => false
            };
        }

        /// <summary>
        /// Returns a list of date filter options.
        /// </summary>
        private ObservableCollection<DateFilterOption> GetDateFilterOptions()
        {
            return
            [
                new DateFilterOption(DateFilterType.All, _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All")),
                new DateFilterOption(DateFilterType.IsInTheRange,_messageService.GetMessageText(MessageCatalogConstants.MSG_VAULTCRM_COMMON_FILTER_IS_IN_THE_RANGE, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "is in the range")),
                new DateFilterOption(DateFilterType.IsBefore, _messageService.GetMessageText(MessageCatalogConstants.MSG_VAULTCRM_COMMON_FILTER_IS_BEFORE, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "is before")),
                new DateFilterOption(DateFilterType.IsAfter, _messageService.GetMessageText(MessageCatalogConstants.MSG_VAULTCRM_COMMON_FILTER_IS_AFTER, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "is after")),
                new DateFilterOption(DateFilterType.IsSpecificDate, _messageService.GetMessageText(MessageCatalogConstants.MSG_IS_SPECIFIC_DATE, MessageCatalogConstants.MSG_CAT_CORE, "is specific date"))
            ];
        }

        /// <summary>
        /// Update labels during a language change.
        /// </summary>
        private void UpdateLabelText()
        {
            // Each text falls back to the English default given here when the catalog has no
            // entry.
            DatePickerPlaceholderText = _messageService.GetMessageText(MessageCatalogConstants.MSG_TABLET_SELECT_DATE, MessageCatalogConstants.MSG_CAT_TABLET, "Select Date");
            EndDateHeader = _messageService.GetMessageText(MessageCatalogConstants.MSG_CALENDAR_END, MessageCatalogConstants.MSG_CAT_CALENDAR, "End");
            StartDateHeader = _messageService.GetMessageText(MessageCatalogConstants.MSG_CALENDAR_START, MessageCatalogConstants.MSG_CAT_CALENDAR, "Start");
            InvalidDateError = _messageService.GetMessageText(MessageCatalogConstants.MSG_VAULTCRM_COMMON_THIS_FIELD_IS_REQUIRED, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "This field is required.");
            EndDateValidationError = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_END_DATE_VALIDATION, MessageCatalogConstants.MSG_CAT_COMMON, "The end date must be later than the start date.");
        }

        /// <summary>
        /// Reset the filter.
        /// </summary>
        public new void Reset()
        {
            // The base values are reset before the date state is cleared and the first option is
            // selected.
            base.Reset();

            IsDateFilterApplied = false;
            StartDate = null;
            EndDate = null;

            // The first option is All. If a different option was selected, this raises a change
            // that runs SelectedConditionChanged, which resets once more with All already selected
            // and then stops.
            SelectedDateFilterOption = DateFilterOptions.First();
            IsDateValidationErrorVisible = false;
        }

        /// <summary>
        /// Adds a RX Subscription object so that it can be cleaned up with the view model.
        /// </summary>
        /// <param name="disposable">The resource to be disposed.</param>
        protected void AddRxDisposable(IDisposable disposable)
        {
            // Every subscription made in the constructor goes through here, so all of them are
            // disposed with the item.
            _rxDisposables.Add(disposable);
        }

        /// <summary>
        /// Cleans up any currently added RX Subscriptions.
        /// </summary>
        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null;
            });

            _rxDisposables.Clear();
            _rxDisposables = null;
        }

        /// <summary>
        /// Dispose the item
        /// </summary>
        protected override void DisposeResources()
        {
            // The subscriptions are disposed before the base cleanup, so none of them run while
            // base resources are released.
            CleanupRxDisposables();
            base.DisposeResources();
        }
    }

    /// <summary>
    /// Pairs a filter type with its localized label for display in the condition list.
    /// </summary>
    public class DateFilterOption
    {
        /// <summary>
        /// Type of the filter.
        /// </summary>
        public DateFilterType FilterType { get; set; }

        /// <summary>
        /// Display label for the filter.
        /// </summary>
        public string DisplayLabel { get; set; }

        /// <summary>
        /// The label is fixed when the option is created and does not follow later language
        /// changes.
        /// </summary>
        public DateFilterOption(DateFilterType filterType, string displayLabel)
        {
            FilterType = filterType;
            DisplayLabel = displayLabel;
        }
    }

    /// <summary>
    /// Captures the index and length of matched text.
    /// </summary>
    public class ClmSearchMatchCollection
    {
        /// <summary>
        /// Gets the number of matches.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the textual search match
        /// </summary>
        public List<ClmSearchMatch> Matches { get; set; }

        /// <summary>
        /// Initializes a new instance of the ClmSearchMatchCollection class
        /// </summary>
        /// <param name="matchCollection">Match collection.</param>
        public ClmSearchMatchCollection(System.Text.RegularExpressions.MatchCollection matchCollection)
        {
            // The count is taken from the regex result, and there is one stored match per regex
            // match.
            Count = matchCollection.Count;
            var matches = matchCollection.Cast<System.Text.RegularExpressions.Match>();
            Matches = new List<ClmSearchMatch>();

            foreach (var match in matches)
            {
                // Only the position and length are copied. The matched text can be taken from the
                // searched string with these two values.
                Matches.Add(new ClmSearchMatch { Index = match.Index, Length = match.Length });
            }
        }
    }

    /// <summary>
    /// Captures the index and length of matched text.
    /// </summary>
    public class ClmSearchMatch
    {
        /// <summary>
        /// Initializes a new instance of the ClmSearchMatch class.
        /// </summary>
        public ClmSearchMatch()
        {

        }

        /// <summary>
        /// Gets the index of the results
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets the length of results
        /// </summary>
        public int Length { get; set; }
    }

    /// <summary>
    /// Class containing the column name constants for the items that are shown in the map media library list view.
    /// </summary>
    public static class MediaLibraryColumns
    {
        /// <summary>
        /// Only the name and last-opened column names are public; the others are reached through
        /// the mapping methods.
        /// </summary>
        public const string PRES_NAME_COLUMN_NAME = "Name";
        private const string PRODUCT_COLUMN_NAME = "Product";
        private const string DOWNLOADSTATUS_COLUMN_NAME = "DownloadStatus";
        private const string STATUS_COLUMN_NAME = "Status";
        public const string LAST_OPENED_COLUMN_NAME = "LastOpened";
        private const string FAVORITES_COLUMN_NAME = "Favorites";
        private const string MEDIATYPE_COLUMN_NAME = "MediaType";

        /// <summary>
        /// Gets a column name based on a column enum value.
        /// </summary>
        /// <param name="column">Column to get the display name for.</param>
        public static string getColumnSortName(Tortenex.CrmDesktop.ViewModels.Features.Columns column)
        {
            // This method and ColumnNameToEnum are inverses for the seven columns listed. Any
            // other column maps to an empty string, and an empty string maps back to null.
            switch (column)
            {
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.Name:
                    return PRES_NAME_COLUMN_NAME;
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.Product:
                    return PRODUCT_COLUMN_NAME;
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.DownloadStatus:
                    return DOWNLOADSTATUS_COLUMN_NAME;
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.Status:
                    return STATUS_COLUMN_NAME;
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.LastOpened:
                    return LAST_OPENED_COLUMN_NAME;
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.Favorites:
                    return FAVORITES_COLUMN_NAME;
                case Tortenex.CrmDesktop.ViewModels.Features.Columns.MediaType:
                    return MEDIATYPE_COLUMN_NAME;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts a column name to the appropriate columns enum.
        /// </summary>
        /// <param name="columnName">Column name to parse.</param>
        /// <returns>Columns enum value of the column name provided.</returns>
        public static Tortenex.CrmDesktop.ViewModels.Features.Columns? ColumnNameToEnum(string columnName)
        {
            // Null or empty input means no column, so the caller receives null and not a default
            // column.
            if (string.IsNullOrEmpty(columnName))
            {
                return null;
            }

            // Matching is exact and case-sensitive. For example, "name" does not match "Name" and
            // returns null.
            switch (columnName)
            {
                case PRES_NAME_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.Name;
                case PRODUCT_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.Product;
                case DOWNLOADSTATUS_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.DownloadStatus;
                case STATUS_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.Status;
                case LAST_OPENED_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.LastOpened;
                case FAVORITES_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.Favorites;
                case MEDIATYPE_COLUMN_NAME:
                    return Tortenex.CrmDesktop.ViewModels.Features.Columns.MediaType;
                default:
                    return null;
            }
        }
    }
}
