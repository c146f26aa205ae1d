/*
 * Backs a dialog for applying an action to an event. It exposes labels and flags derived from the
 * action's button name and the metadata, collects a comment, an approver and, for a reschedule,
 * new start and end times, and turns them into an apply request body. For a reschedule, the
 * constructor loads budgets and seeds the times from the event. After that, each time edit
 * rebuilds the Notifications list, and a start-time edit also reruns an asynchronous server
 * validation whose latest result sets the child-event warning. CanConfirm reads the approver
 * selection, the in-flight validation flag and the error notifications, so each path that changes
 * these raises its change notification by hand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.ViewModel.EM.NewEvent;
using SeltaVo.ViewModel.EM.Requests;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.ViewModel.EM.Actions
{
    public partial class VMEMEventAction : ObservableObject
    {
        /// <summary>
        /// Decides whether SelectedApproverId holds a user id or a group id; BuildRequestBody
        /// routes it into the matching field and CreateApproverLookupVM searches the matching
        /// object.
        /// </summary>
        public enum ApproverType { User = 0, Group = 1 }

        private readonly MEMEventAction _action;
        private readonly IMessageService _messageService;
        private readonly IMetadataProvider _metadata;
        private readonly IEMEventActionService _actionService;
        private readonly IEMEventCreationDataService _creationDataService;
        private readonly MEMEvent _emEvent;

        /// <summary>
        /// Filled only for a reschedule, in the constructor; null otherwise, which
        /// ComputeBudgetWarning treats as no warning.
        /// </summary>
        private IReadOnlyList<MEMBudget> _budgets;
        /// <summary>
        /// Set from the validation response and re-added as a warning on every rebuild, so it
        /// survives end-time edits that skip the validation call.
        /// </summary>
        private string _childEventWarningMessage;
        /// <summary>
        /// True while a validation request is in flight; CanConfirm blocks a reschedule during that
        /// window.
        /// </summary>
        private bool _isValidating;

        /// <summary>
        /// Replaced on every validation run, and each run keeps its own reference, so a run
        /// superseded by a newer one drops its result instead of overwriting the newer state.
        /// </summary>
        private CancellationTokenSource _validationCts = new CancellationTokenSource();

        public ObservableCollection<ActionNotification> Notifications { get; } = new ObservableCollection<ActionNotification>();
        public bool HasNotifications => Notifications.Count > 0;

        public bool IsReschedule => _action.button_name__v == "reschedule__v";
        public string StartTimeLabel => _metadata.GetFieldDefn("em_event__v", "start_time__v", true)?.Label ?? "";
        public string EndTimeLabel => _metadata.GetFieldDefn("em_event__v", "end_time__v", true)?.Label ?? "";
        /// <summary>
        /// Falls back to the generic delete confirmation text when the action's message reference
        /// is empty, malformed or does not resolve to text.
        /// </summary>
        public string ConfirmationMessage => ResolveConfirmationMessage(_action.confirmation_message__v, _messageService)
                                             ?? CommonMessageManager.ConfirmDeleteMessage;
        public bool AllowComments => _action.allow_comments__v;
        public string CommentLabel => _metadata.GetFieldDefn("em_event_history__v", "comment__v", true)?.Label
                                      ?? CommonMessageManager.CommentsMessage;

        public bool DisplayApprovalSection => _action.button_name__v == "submit_for_approval__v";
        public string ApproverUserLabel => _metadata.GetDescribeObjectResult("user__sys")?.LabelPlural;
        /// <summary>
        /// Group approvers are offered only when the approval section shows and the metadata has a
        /// group field on the history object.
        /// </summary>
        public bool IsGroupApproverEnabled => DisplayApprovalSection
            && _metadata.DoesFieldExist("em_event_history__v", "next_approver_group__v");

        [ObservableProperty] private bool _isApplying;
        [ObservableProperty] private string _comment = string.Empty;
        [ObservableProperty] private ApproverType _selectedApproverType = ApproverType.User;
        [ObservableProperty] private string _selectedApproverId;
        [ObservableProperty] private string _selectedApproverGroupName;
        [ObservableProperty] private DateTime? _startTime;
        [ObservableProperty] private DateTime? _endTime;

        /// <summary>
        /// Not an observable property itself; OnSelectedApproverIdChanged and
        /// RebuildRescheduleNotifications raise its change notification explicitly.
        /// </summary>
        public bool CanConfirm
        {
            get
            {
                if (DisplayApprovalSection && string.IsNullOrEmpty(SelectedApproverId))
                    return false;

                if (IsReschedule)
                {
                    // Only a reschedule is gated on validation: a pending server check or any
                    // error notification, such as an end time before the start time, disables
                    // confirmation.
                    if (_isValidating || Notifications.Any(n => n.Severity == InfoBarSeverity.Error))
                        return false;
                }

                return true;
            }
        }

        public VMEMEventAction(
            MEMEventAction action,
            MEMEvent emEvent,
            string childEventWarningMessage = null,
            IMessageService messageService = null,
            IMetadataProvider metadataProvider = null,
            IEMEventActionService actionService = null,
            IEMEventCreationDataService creationDataService = null)
        {
            _action = action;
            _emEvent = emEvent;
            // Each service falls back to the service locator when the caller does not inject one.
            _messageService = messageService
                              ?? CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>();
            _metadata = metadataProvider
                        ?? CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _actionService = actionService
                             ?? CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMEventActionService>();
            _creationDataService = creationDataService
                                   ?? CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMEventCreationDataService>();

            // The event must carry both start and end times here, since .Value throws on null.
            if (IsReschedule)
            {
                _budgets = _actionService.FetchBudgetsForEvent(emEvent);
                // Both times are marked Local without conversion, so the stored clock values are
                // shown unchanged. StartTime goes from null to a value here, so OnStartTimeChanged
                // returns early and the explicit rebuild below runs the only initial validation.
                StartTime = DateTime.SpecifyKind(emEvent.start_time__v.Value, DateTimeKind.Local);
                EndTime = DateTime.SpecifyKind(emEvent.end_time__v.Value, DateTimeKind.Local);
                // Not awaited: the constructor returns before validation finishes, and the result
                // reaches the view through Notifications and the CanConfirm notification.
                _ = RebuildRescheduleNotifications(runChildEventValidation: true);
            }
            else if (!string.IsNullOrEmpty(childEventWarningMessage))
            {
                // Outside a reschedule, the caller-supplied child-event warning is shown once and
                // never rebuilt.
                Notifications.Add(new ActionNotification(childEventWarningMessage, InfoBarSeverity.Warning));
                OnPropertyChanged(nameof(HasNotifications));
            }
        }

        private async Task RebuildRescheduleNotifications(bool runChildEventValidation = false)
        {
            if (runChildEventValidation)
            {
                // Cancels the previous run's source before replacing it, so that run sees
                // cancellation after its await and returns without touching state. The request
                // itself is sent with CancellationToken.None, so only its result is discarded.
                _validationCts.Cancel();
                _validationCts = new CancellationTokenSource();
                CancellationTokenSource cts = _validationCts;

                _isValidating = true;
                OnPropertyChanged(nameof(CanConfirm));
                EMEventRescheduleValidationResponse response = null;
                try
                {
                    response = await _actionService.SendRescheduleValidationRequest(
                        _emEvent.id,
                        StartTime.Value,
                        EndTime.Value,
                        CancellationToken.None);
                }
                catch (Exception)
                {
                    // A request that throws, or a missing start or end time, counts as a failed
                    // request below.
                    response = null;
                }

                // A newer run has started; _isValidating stays set because that run owns it and
                // will clear it.
                if (cts.IsCancellationRequested)
                    return;

                _isValidating = false;
                // A successful response with ChildEventsWillBeRescheduled true shows the
                // related-events warning; false, null, an unsuccessful response or an exception
                // clears it.
                _childEventWarningMessage = response != null && response.IsSuccess && response.Data.ChildEventsWillBeRescheduled == true
                    ? EMMessageManager.RescheduleRelatedEventsMessage
                    : null;
            }

            // Built in a local list and then swapped in, so the visible list is refilled in a
            // fixed order: errors first, then warnings.
            List<ActionNotification> notifications = new List<ActionNotification>();

            // Lifted nullable comparison: false if either time is null, so a missing time adds no
            // error here, while equal times do count as an error.
            if (StartTime >= EndTime)
                notifications.Add(new ActionNotification(EMMessageManager.EndTimeBeforeStartTimeMessage, InfoBarSeverity.Error));

            // Errors when the event's current configuration is not among those valid for the new
            // times.
            if (ComputeHasConfigDateRangeError())
                notifications.Add(new ActionNotification(EMMessageManager.NoEventConfigMessage, InfoBarSeverity.Error));

            if (ComputeBudgetWarning())
                notifications.Add(new ActionNotification(EMMessageManager.NewBudgetPeriodWarningMessage, InfoBarSeverity.Warning));

            if (!string.IsNullOrEmpty(_childEventWarningMessage))
                notifications.Add(new ActionNotification(_childEventWarningMessage, InfoBarSeverity.Warning));

            Notifications.Clear();
            foreach (var n in notifications)
                Notifications.Add(n);
            OnPropertyChanged(nameof(HasNotifications));

            // Raised after _isValidating is reset and the notifications are replaced, so the
            // button state reflects both.
            OnPropertyChanged(nameof(CanConfirm));
        }

        private bool ComputeHasConfigDateRangeError()
        {
            // A separate event carries only the new times plus the fields that select
            // configurations, so the original event is not changed.
            MEMEvent validationTarget = new MEMEvent
            {
                start_time__v = StartTime,
                end_time__v = EndTime,
                object_type__v = _emEvent.object_type__v,
                country__v = _emEvent.country__v,
            };
            IEnumerable<string> validConfigurationIds =
                _creationDataService.FetchValidConfigurationIdsForEvent(validationTarget);

            // For example, if the event uses configuration A and the new dates allow only B, the
            // result is true.
            return !validConfigurationIds.Contains(_emEvent.event_configuration__v);
        }

        private bool ComputeBudgetWarning()
        {
            if (_budgets == null || _budgets.Count == 0 || StartTime == null)
                return false;

            // Compares dates only and drops the time of day; only the start date is checked
            // against budgets.
            DateOnly startDate = DateOnly.FromDateTime(StartTime.Value);

            // Warns when the new start falls outside any budget's period, either before its start
            // or after its end, and skips a side with no date. Example: a start of 1 March with a
            // budget running January to February gives true.
            return _budgets.Any(b =>
                b.start_date__v.HasValue && startDate < DateOnly.FromDateTime(b.start_date__v.Value) ||
                b.end_date__v.HasValue && startDate > DateOnly.FromDateTime(b.end_date__v.Value));
        }

        /// <summary>
        /// Each optional field is sent only when its section applies, so leftover values from
        /// hidden inputs are dropped. A group approver sends its id and name, and a user approver
        /// sends only the user id. For a reschedule both times must be set, or .Value throws.
        /// </summary>
        public EMEventActionApplyBody BuildRequestBody(MEMEvent emEvent, string teamMemberRole)
        {
            return new EMEventActionApplyBody
            {
                Comment = AllowComments && !string.IsNullOrEmpty(Comment) ? Comment : null,
                NextApproverUserId = DisplayApprovalSection && SelectedApproverType == ApproverType.User ? SelectedApproverId : null,
                NextApproverGroupId = DisplayApprovalSection && SelectedApproverType == ApproverType.Group ? SelectedApproverId : null,
                NextApproverGroupName = DisplayApprovalSection && SelectedApproverType == ApproverType.Group ? SelectedApproverGroupName : null,
                EventStartTime = IsReschedule ? LocalizationUtils.convertSourceDatetimeToDBString(StartTime.Value) : null,
                EventEndTime = IsReschedule ? LocalizationUtils.convertSourceDatetimeToDBString(EndTime.Value) : null,
                SkipWorkflow = true,
                Verification = new EMEventActionApplyBody.VerificationData
                {
                    EventStatus = emEvent.em_event_status__v,
                    Country = emEvent.country__v,
                    EventConfiguration = emEvent.event_configuration__v,
                    EventTeamMemberRole = teamMemberRole,
                    EventTimezone = emEvent.time_zone__v,
                },
            };
        }

        /// <summary>
        /// Builds a lookup against users or groups depending on the approver type; in both cases
        /// the picked value targets next_approver__v on a new history record.
        /// </summary>
        public VMLookup CreateApproverLookupVM()
        {
            VMLookup vmLookup;
            List<LookupItem> lookupItems;
            string whereClause;

            if (SelectedApproverType == ApproverType.User)
            {
                vmLookup = new VMLookup("user__sys", new MEMEventHistory(), nameof(MEMEventHistory.next_approver__v), string.Empty);
                vmLookup.ExtraFieldNames.AddRange(new[] { "last_name__sys", "first_name__sys" });
                lookupItems = BuildUserLookupItems();

                List<string> whereClauses = new List<string>();
                // Each filter is added only if its field exists in the metadata, and the filters
                // are joined with AND; with neither field, the where clause is empty.
                if (_metadata.DoesFieldExist("user__sys", "system_owned_user__sys"))
                    whereClauses.Add("system_owned_user__sys = 'false'");
                if (_metadata.DoesFieldExist("user__sys", "status__v"))
                    whereClauses.Add("status__v = 'active__v'");
                whereClause = string.Join(" AND ", whereClauses);
            }
            else
            {
                vmLookup = new VMLookup("group__sys", new MEMEventHistory(), nameof(MEMEventHistory.next_approver__v), string.Empty);
                vmLookup.Title = CommonMessageManager.GroupsMessage;
                vmLookup.ExtraFieldNames.Add("name__v");
                lookupItems = new List<LookupItem>
                {
                    new LookupItem
                    {
                        LookupItemType = LookupItemType.HyperLink,
                        FieldName = "label__v",
                    },
                };

                List<string> whereClauses = new List<string>();
                if (_metadata.DoesFieldExist("group__sys", "type__sys"))
                    whereClauses.Add("type__sys <> 'auto_managed__sys'");
                if (_metadata.DoesFieldExist("group__sys", "status__v"))
                    whereClauses.Add("status__v = 'active__v'");
                whereClause = string.Join(" AND ", whereClauses);
            }

            vmLookup.Initialize(lookupItems, whereClause);
            return vmLookup;
        }

        /// <summary>
        /// The name hyperlink is always the first column, followed by search layout fields.
        /// </summary>
        private List<LookupItem> BuildUserLookupItems()
        {
            List<LookupItem> items = new List<LookupItem>
            {
                new LookupItem
                {
                    LookupItemType = LookupItemType.HyperLink,
                    FieldName = "name__v",
                    ControlWidth = 300,
                },
            };

            if (_metadata.GetSearchLayout("user__sys") is { } lookupLayout)
            {
                foreach (string fieldName in lookupLayout.Fields)
                {
                    // Skips a field already listed, such as the name, and any field with no
                    // definition in the metadata.
                    if (!items.Any(x => x.FieldName == fieldName) && _metadata.GetFieldDefn("user__sys", fieldName, true) != null)
                    {
                        items.Add(new LookupItem
                        {
                            LookupItemType = LookupItemType.Field,
                            FieldName = fieldName,
                            ControlWidth = 300,
                        });
                    }
                }
            }

            // With no extra columns, the single name column takes the full 600 width, which is
            // twice the 300 used per column.
            if (items.Count == 1)
                items[0].ControlWidth = 600;

            return items;
        }

        public record ActionNotification(string Message, InfoBarSeverity Severity);

        // The "code" and "message code" must be joined by ";;" delimiter, or no message will be pulled.
        private static string ResolveConfirmationMessage(string raw, IMessageService messageService)
        {
            // Example: "a;;b" looks up code a with message code b, while "a" or "a;;b;;c" returns
            // null.
            if (string.IsNullOrEmpty(raw))
                return null;

            string[] parts = raw.Split(";;");
            if (parts.Length != 2)
                return null;

            string text = messageService.GetMessageText(parts[0].Trim(), parts[1].Trim());
            if (text != null)
                return StringUtils.StripHtmlFormatting(text);
            return null;
        }

        partial void OnSelectedApproverTypeChanged(ApproverType value)
        {
            // An id chosen for one type is meaningless for the other. Clearing it also fires
            // OnSelectedApproverIdChanged, which refreshes CanConfirm.
            SelectedApproverId = null;
            SelectedApproverGroupName = null;
        }

        partial void OnSelectedApproverIdChanged(string value)
        {
            OnPropertyChanged(nameof(CanConfirm));
        }

        partial void OnStartTimeChanged(DateTime? oldValue, DateTime? newValue)
        {
            // A null old value means the constructor is seeding the time, and it runs its own
            // rebuild.
            if (oldValue == null)
                return;
            _ = RebuildRescheduleNotifications(runChildEventValidation: true);
        }

        partial void OnEndTimeChanged(DateTime? oldValue, DateTime? newValue)
        {
            if (oldValue == null)
                return;
            // End-time edits recompute only the local checks, and the child-event warning keeps
            // its last validated value.
            _ = RebuildRescheduleNotifications();
        }
    }
}
