/*
 * Builds the view model for an attendee detail modal inside an event. A strategy taken from the
 * attendee item supplies the model, title, field configuration, addresses and plan data. A list of
 * configured tokens decides which sections appear. The constructor must run ParseFieldsAndSections
 * before the section setups, since that method sets the flags they check. Recent events and the
 * last-topic line come from a remote service when its response succeeds, and otherwise from local
 * queries fed by GetAttendedEventIdsForStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.EM;
using SeltaVo.ViewModel.EM.Strategies;

namespace SeltaVo.ViewModel.EM;

public class VMEMAttendeeModalDetail : VMEMObjectModalDetail
{
    /// <summary>
    /// Chosen once from the attendee item; every query and label below reads the attendee's id,
    /// field name and object through it.
    /// </summary>
    private readonly IEMAttendeeStrategy _strategy;
    /// <summary>
    /// Set only by a lasttopic token in the field config; it decides whether the last-topic lookup
    /// runs, remotely or locally.
    /// </summary>
    private bool _shouldFetchLastTopic;

    public bool ShowAddresses { get; private set; }
    public bool ShowMCCPs { get; private set; }

    public string AddressesSectionTitle { get; private set; } = string.Empty;
    public List<string> AddressesData { get; private set; } = new();
    public string MccpSectionTitle { get; private set; } = string.Empty;
    public List<EMAttendeeMccpRow> MccpData { get; private set; } = new();
    public List<EMDataTableColumn> MccpColumns { get; private set; } = new();

    public VMEMAttendeeModalDetail(EMAttendeeManager.AttendeeItem item, MEMEvent @event) : base(@event)
    {
        _strategy = item.GetStrategy();
        _shouldFetchLastTopic = false;

        PageTitle = _strategy.GetPageTitle();
        Specialty = _strategy.GetSpecialty();
        Avatar = item.Avatar;

        // A selected, selectable item gets the remove text, and a selected item that cannot be
        // changed gets an empty text. An unselected item always gets the add text.
        if (item.IsSelected)
        {
            PrimaryButtonText = item.IsSelectionEnabled ? EMMessageManager.RemoveAttendeeMessage : string.Empty;
        }
        else
        {
            PrimaryButtonText = EMMessageManager.AddAttendeeMessage;
        }

        var strategyModel = _strategy.GetModel();
        // Passes the strategy's model under the Model key with View state; link navigation is then
        // switched off on the result.
        ObjectVM = _viewModelBuilder.CreateInstance(strategyModel.id, _strategy.GetObjectName(), strategyModel.object_type__v,
            Metadata.eObjectState.View, new Dictionary<string, object> { ["Model"] = strategyModel });
        ObjectVM.DisableLink = true;

        // Must precede the checks below, because it is what sets ShowAddresses, ShowMCCPs,
        // ShowRecentEvents and _shouldFetchLastTopic.
        ParseFieldsAndSections();

        if (ShowAddresses)
            SetupAddressesSection();
        if (ShowMCCPs)
            SetupMccpSection();
        if (ShowRecentEvents)
            SetupRecentEventsColumns("em_attendee__v", "em_attendee_status__v");
        // Started without awaiting, so the constructor returns before loading ends; it runs when
        // either recent events or the last topic is wanted.
        if (ShowRecentEvents || _shouldFetchLastTopic)
            _ = LoadRecentEventsAsync();
    }

    private void ParseFieldsAndSections()
    {
        string objectName = _strategy.GetObjectName();
        // Tokens are lowercased, split on semicolons, trimmed and deduplicated in first-seen
        // order, so "Name__v; Address;;name__v" yields name__v then address.
        var rawFields = _strategy.GetAttendeeFieldsConfig(_event).ToLower()
            .Split(";", System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
            .Distinct();

        // Cleared first so a rebuild starts from an empty field list.
        DetailFields.Clear();
        foreach (var field in rawFields)
        {
            switch (field)
            {
                case "address": ShowAddresses = true; AddressesSectionTitle = _metadataProvider.GetDescribeObjectResult("address__v", null)?.LabelPlural ?? "Addresses"; break;
                case "recentevents": ShowRecentEvents = true; break;
                // The MCCP section is shown only for account attendees; any other strategy leaves
                // the flag false and the title unset.
                case "mccp": ShowMCCPs = _strategy is AccountAttendeeStrategy; if (ShowMCCPs) MccpSectionTitle = _metadataProvider.GetDescribeObjectResult("mc_cycle_plan__v", null)?.LabelPlural ?? "MC Cycle Plans"; break;
                case "lasttopic": _shouldFetchLastTopic = true; break;
                default:
                    // Any other token is treated as a field name and kept only if the attendee
                    // object has that field; unknown tokens are dropped without notice.
                    if (_metadataProvider.DoesFieldExist(objectName, field))
                        DetailFields.Add(field);
                    break;
            }
        }
    }

    private void SetupAddressesSection()
    {
        AddressesData = _strategy.GetAddresses();
    }

    /// <summary>
    /// Finds the latest event on the current event's topic that this attendee counts as attending,
    /// using only local data. With no topic on the current event there is nothing to look up.
    /// </summary>
    private void FetchLastTopicLocally()
    {
        string? topicId = _event.topic__v;
        if (string.IsNullOrEmpty(topicId))
            return;

        var rollupFilterFields = GetAttendeeRollupStatusFilterFields();

        // Query 1: Non-rejected statuses (the "fallback" / permissive row)
        var nonRejectedPred = new EMPredicate("em_attendee_status__v", PredComp.NotEquals, "rejected__v");
        var nonRejectedAttendingEventIds = GetAttendedEventIdsForStatus(nonRejectedPred);

        // Query 2: Valid statuses determined by Rollup Filter logic
        var rollupPred = new EMPredicate("em_attendee_status__v", PredComp.In, rollupFilterFields.ToArray());
        var validAttendeeStatusEventIds = GetAttendedEventIdsForStatus(rollupPred);

        // If this attendee was not marked in either list as a valid attendee at their past events, there is no tangible last topic.
        if (!nonRejectedAttendingEventIds.Any() && !validAttendeeStatusEventIds.Any())
            return;

        // Captured once so every candidate event is judged against the same moment.
        DateTime currDate = DateTime.UtcNow;

        var compound = new EMCompoundPredicate(EMCompoundPredicateType.And,
            new EMPredicate("topic__v", PredComp.Equals, topicId),
            new EMPredicate("em_event_status__v", PredComp.NotEquals, "canceled__v"));

        // Candidates are the events sharing the topic that are not canceled. The current event may
        // be among them but cannot match, since both id lists exclude it.
        var validEvents = _db.GetObjects<MEMEvent>("em_event__v", compound).ToList();
        // Sorted newest start first, and a missing start time counts as DateTime.MinValue, so it
        // sorts last and is judged as past. A past event needs its id in the rollup-status list,
        // while a future one only needs a non-rejected status. For example, a future event the
        // attendee is merely invited to wins over an older past event.
        var lastEvent = validEvents
            .OrderByDescending(e => e.start_time__v ?? DateTime.MinValue)
            .FirstOrDefault(ev =>
            {
                DateTime evDate = ev.start_time__v ?? DateTime.MinValue;
                if (evDate <= currDate) // Past event: requires valid status logic
                    return validAttendeeStatusEventIds!.Contains(ev.id);
                else // Future event: requires ANY status that isn't rejected
                    return nonRejectedAttendingEventIds!.Contains(ev.id);
            });

        // If no candidate qualifies, ShowLastTopic and its text are left unchanged.
        if (lastEvent != null)
        {
            DateTime lastTopicDate = lastEvent.start_time__v ?? DateTime.MinValue;
            ShowLastTopic = true;
            LastTopicDate = LocalizationUtils.DateToString(lastTopicDate, LocalizationUtils.DATEFORMATWITHDAY);
            LastTopicMessage = EMMessageManager.FormatLastTopicMessageMessage(LastTopicDate);
        }
    }

    /// <summary>
    /// Reads the allowed attendee statuses from the events management settings, using a fixed text
    /// when the setting is empty. It then splits on commas, trims, drops empty parts and
    /// deduplicates.
    /// </summary>
    private HashSet<string> GetAttendeeRollupStatusFilterFields()
    {
        var settingsService = ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.ISettingsService>();
        string? rollupStatusSetting = settingsService.GetTextSetting("attendee_rollup_status_filter__v", "events_management_settings__v");

        if (string.IsNullOrEmpty(rollupStatusSetting))
        {
            rollupStatusSetting = "ATTENDEE_ROLLUP_STATUS_FILTER;;EVENT_MANAGEMENT";
        }

        var rollupFilterFields = rollupStatusSetting
            .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
            .ToHashSet();
        return rollupFilterFields;
    }

    private void SetupMccpSection()
    {
        // Rows come from the strategy. Each column pairs a header with a BindingPath, and the last
        // three headers are field labels of the plan channel object from metadata.
        MccpData = _strategy.GetMccpData(_event);

        MccpColumns =
        [
            new EMDataTableColumn { Header = MCMessageManager.MccpPlanMessage, BindingPath = "PlanName" },
            new EMDataTableColumn { Header = _metadataProvider.GetObjectFieldLabel("channel__v", "mc_cycle_plan_channel__v", "channel__v"), BindingPath = "Channel" },
            new EMDataTableColumn { Header = _metadataProvider.GetObjectFieldLabel("team_channel_activity_goal__v", "mc_cycle_plan_channel__v", "team_channel_activity_goal__v"), BindingPath = "TeamChannelActivityGoal" },
            new EMDataTableColumn { Header = _metadataProvider.GetObjectFieldLabel("team_channel_activity_remaining__v", "mc_cycle_plan_channel__v", "team_channel_activity_remaining__v"), BindingPath = "TeamChannelActivityRemaining" }
        ];
    }

    /// <summary>
    /// Asks the remote service for recent events and the last-topic date. Only a SUCCESS response
    /// with data is used; anything else, including a null response, falls back to the local
    /// queries.
    /// </summary>
    protected override async Task FetchRemoteRecentEventsAsync()
    {
        string attendeeObjectId = _strategy.GetObjectId();
        string apiObjectType = _strategy.GetApiObjectType();
        // The topic id is sent only when the last topic was requested.
        string? lastTopicId = _shouldFetchLastTopic ? _event.topic__v : null;

        var service = ServiceLocator.Current.GetInstance<IEMAttendeeRecentEventsService>();
        var response = await service.GetRecentEventsForAttendeeAsync(
            _event.id,
            apiObjectType,
            attendeeObjectId,
            lastTopicId);

        if (response?.ResponseStatus == "SUCCESS" && response.Data != null)
        {
            if (ShowRecentEvents && response.Data.RecentEvents != null)
            {
                var events = response.Data.RecentEvents;
                // Each remote event becomes a row, and the status label falls back to the raw
                // status value when metadata has no picklist label for it.
                RecentEventsData = events.Select(ev => new EMRecentEventRow
                {
                    Name = ev.Name,
                    FormattedStartDate = LocalizationUtils.DateToString(ev.StartTime, LocalizationUtils.DATEFORMATWITHDAY),
                    TranslatedStatus = _metadataProvider.GetPicklistLabel(ev.AttendeeStatus, "em_attendee__v", "em_attendee_status__v") ?? ev.AttendeeStatus,
                    OwnerName = ev.OwnerName
                }).ToList();
            }

            if (_shouldFetchLastTopic)
            {
                // When the response has no date, nothing is set and the local lookup is not tried.
                if (response.Data.LastTopicDate.HasValue)
                {
                    DateTime lastTopicDate = response.Data.LastTopicDate.Value;
                    LastTopicDate = LocalizationUtils.DateToString(lastTopicDate, LocalizationUtils.DATEFORMATWITHDAY);
                    LastTopicMessage = EMMessageManager.FormatLastTopicMessageMessage(LastTopicDate);
                    ShowLastTopic = true;
                }
            }
        }
        else
        {
            FetchRecentEventsLocally();
        }
    }

    /// <summary>
    /// Builds recent event rows from _db and flags the data as limited. It then runs the local
    /// last-topic lookup when requested, whether or not recent events are shown.
    /// </summary>
    protected override void FetchRecentEventsLocally()
    {
        if (ShowRecentEvents)
        {
            ShowLimitedDataWarning = true;
            var attendingEventIds = GetAttendedEventIdsForStatus();

            // An attendee with no other events gets an empty table, and the queries below are
            // skipped.
            if (attendingEventIds.Count == 0)
            {
                RecentEventsData = new List<EMRecentEventRow>();
            }
            else
            {
                string attendeeObjectId = _strategy.GetObjectId();
                string attendeeFieldName = _strategy.GetAttendeeField();

                var recentEvents = FetchTopRecentEvents(attendingEventIds);

                var compound = new EMCompoundPredicate(EMCompoundPredicateType.And,
                    new EMPredicate(attendeeFieldName, PredComp.Equals, attendeeObjectId),
                    new EMPredicate("event__v", PredComp.In, recentEvents.Select(e => e.id).ToArray())
                );

                // Keeps one attendee row per event, the first found, so the join below yields at
                // most one row per event.
                var relatedAttendees = _db.GetObjects<MEMAttendee>("em_attendee__v", compound)
                    .DistinctBy(a => a.event__v);

                var ownerUsers = FetchEventOwners(recentEvents);

                // These are inner joins, so an event appears only if it has an attendee row and
                // its owner is among the fetched users. Canceled events show the canceled message
                // instead of the attendee status.
                RecentEventsData = (from ev in recentEvents
                                    join att in relatedAttendees on ev.id equals att.event__v
                                    join u in ownerUsers on ev.ownerid__v equals u.id
                                    let translatedStatus = _metadataProvider.GetPicklistLabel(att.em_attendee_status__v, "em_attendee__v", "em_attendee_status__v") ?? att.em_attendee_status__v
                                    select new EMRecentEventRow
                                    {
                                        Name = ev.name__v,
                                        FormattedStartDate = LocalizationUtils.DateToString(ev.start_time__v ?? DateTime.MinValue, LocalizationUtils.DATEFORMATWITHDAY),
                                        TranslatedStatus = ev.em_event_status__v == "canceled__v" ? EMMessageManager.EventCanceledMessage : translatedStatus,
                                        OwnerName = u.name__v
                                    }).ToList();
            }
        }

        if (_shouldFetchLastTopic)
            FetchLastTopicLocally();
    }

    /// <summary>
    /// Returns the distinct, non-empty ids of events other than the current one where this attendee
    /// has a record, narrowed by statusPredicate when given. A strategy with no attendee field
    /// yields an empty list, so callers see no attended events.
    /// </summary>
    private List<string> GetAttendedEventIdsForStatus(EMPredicate? statusPredicate = null)
    {
        string attendeeObjectId = _strategy.GetObjectId();
        string attendeeFieldName = _strategy.GetAttendeeField();

        if (string.IsNullOrEmpty(attendeeFieldName))
        {
            return new List<string>();
        }

        var parameters = new List<EMPredicate>
        {
            new EMPredicate(attendeeFieldName, PredComp.Equals, attendeeObjectId),
            new EMPredicate("event__v", PredComp.NotEquals, _event.id)
        };

        if (statusPredicate != null)
        {
            parameters.Add(statusPredicate);
        }

        var compound = new EMCompoundPredicate(EMCompoundPredicateType.And, parameters.ToArray());

        return _db.GetObjects<MEMAttendee>("em_attendee__v", compound)
            .Select(a => a.event__v)
            .Where(id => !string.IsNullOrEmpty(id))
            .Distinct()
            .ToList();
    }
}
