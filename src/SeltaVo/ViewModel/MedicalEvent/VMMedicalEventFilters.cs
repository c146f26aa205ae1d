/*
 * Holds the filter state for a list of medical events: the event types that can be chosen, the
 * types the user selected, and an optional date range, along with localized labels for the filter
 * view. The choosable types come from the event list passed to the constructor or to
 * PrepareAvailableEventNames. Selections come from the view through UpdateSelectedItems and can be
 * trimmed to the current choices with UpdateUserSelectedEventNamesToMatchAvailableNames. Setting
 * either date rechecks the range and updates ErrorMessage. ApplyFiltering raises a notification
 * and then runs the callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MedicalEvent
{
    public class VMMedicalEventFilters : TortenexObservableObject
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so ApplyFiltering then only raises its
        /// notification.
        /// </summary>
        private readonly Action _applyFilterAction;
        private DateTime? _filterStartDate;
        private DateTime? _filterEndDate;
        private string _errorMessage = string.Empty;

        public VMMedicalEventFilters()
        {
            AvailableEventNames = [];
            UserSelectedEventNames = [];
        }

        public VMMedicalEventFilters(IList<MedicalEventListDisplayData> allEvents, Action applyFilterAction)
        {
            AvailableEventNames = [];
            UserSelectedEventNames = [];
            _applyFilterAction = applyFilterAction;
            
            PrepareAvailableEventNames(allEvents);
        }

        /// <summary>
        /// Rebuilds the list in place as distinct, sorted event types, skipping null or empty ones;
        /// a null list leaves it empty.
        /// </summary>
        public void PrepareAvailableEventNames(IList<MedicalEventListDisplayData> allEvents)
        {
            // Clear existing event name filters
            AvailableEventNames.Clear();

            if (allEvents != null)
            {
                // Add distinct event names from the provided list to AvailableEventNames
                var eventNames = allEvents.Select(x => x.EventType).Distinct().OrderBy(x => x).ToList();
                foreach (var name in eventNames)
                {
                    if (!string.IsNullOrEmpty(name))
                    {
                        AvailableEventNames.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the selection with a new list holding only names still available, which also
        /// drops duplicates; selected [A, B] with available [B, C] leaves [B].
        /// </summary>
        public void UpdateUserSelectedEventNamesToMatchAvailableNames()
        {
            var matchingUserSelections = UserSelectedEventNames.Intersect(AvailableEventNames).ToList();
            UserSelectedEventNames = matchingUserSelections;
        }

        public List<string> AvailableEventNames { get; private set; }
        public List<string> UserSelectedEventNames { get; private set; }
        
        /// <summary>
        /// True if either date is set or at least one event type is selected.
        /// </summary>
        public bool FiltersDefined => FilterEndDate != null || FilterStartDate != null || UserSelectedEventNames.Count > 0;

        public DateTime? FilterStartDate
        {
            // Returns only the date part, so the time of the stored value never affects
            // comparisons or the range check.
            get => _filterStartDate?.Date;

            set
            {
                SetProperty(ref _filterStartDate, value);
                RaisePropertyChanged(nameof(FilterStartDate));
                // Reads the date-only values, so an end later in the day than the start, or on the
                // same day, is not an error.
                ErrorMessage = InvalidFilterDates() ? InvalidDatesErrorLabel : string.Empty;
            }
        }

        public DateTime? FilterEndDate
        {
            get => _filterEndDate?.Date;

            set
            {
                SetProperty(ref _filterEndDate, value);
                RaisePropertyChanged(nameof(FilterEndDate));
                ErrorMessage = InvalidFilterDates() ? InvalidDatesErrorLabel : string.Empty;
            }
        }

        bool InvalidFilterDates()
        {
            // Invalid only when both dates are set and the end is strictly earlier; equal dates
            // pass.
            return FilterStartDate.HasValue && FilterEndDate.HasValue && FilterEndDate.Value < FilterStartDate.Value;
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            
            private set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// Each label is looked up in the message catalog, with the given text as the fallback.
        /// </summary>
        public string FromLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_FROM_WORD,
            MessageCatalogConstants.MSG_CAT_CALLPLANMAP, "From");

        public string ToLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TO_WORD,
            MessageCatalogConstants.MSG_CAT_CALLPLANMAP, "To");
        
        public string InvalidDatesErrorLabel => MessageManager.getMessageCatalogWithDefault("END_TIME_BEFORE_START_TIME", MessageCatalogConstants.MSG_CAT_EM, "The end date must be later than the start date");
        public string EventTypeLabel => MessageManager.getMessageCatalogWithDefault("FILTER_EVENT_TYPE", "MEDICAL_EVENTS", "Event Type");
        public string EventDateLabel => MessageManager.getMessageCatalogWithDefault("EVENT_DATE", "MEDICAL_EVENTS", "Event Date");
        public string ApplyLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
        public string CancelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        public string AddFilterLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADD_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Add Filter");

        public void ApplyFiltering()
        {
            RaisePropertyChanged(nameof(ApplyFiltering));
            
            _applyFilterAction?.Invoke();
        }

        /// <summary>
        /// Clears the dates through their setters, which also resets ErrorMessage to empty.
        /// </summary>
        public void ClearAllFilters()
        {
            UserSelectedEventNames.Clear();
            FilterEndDate = null;
            FilterStartDate = null;
        }
        
        public List<string> GetFilterEventTypeNames()
        {
            // Returns a copy, so callers cannot change the selection through it.
            return UserSelectedEventNames.ToList();
        }

        /// <summary>
        /// A null argument keeps the current selection; otherwise it is replaced, and any item that
        /// is not a string is ignored.
        /// </summary>
        public void UpdateSelectedItems(IList<object>? selectedItems)
        {
            if (selectedItems != null)
            {
                UserSelectedEventNames.Clear();
                foreach (var item in selectedItems)
                {
                    if (item is string stringValue)
                    {
                         UserSelectedEventNames.Add(stringValue);
                    }
                }
            }
        }
    }
}
