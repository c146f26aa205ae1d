/*
 * Small view models for event child records, plus timeline sort helpers. The session view model
 * forwards the event, start/end times and navigation state from its own parameters into the
 * parameters for new child records. The session attendee model redirects the base event field
 * names, the speaker model blocks deleting signed speakers, and the extensions pick a comparison
 * date string and sort direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Layouts;
using CommonServiceLocator;
using SeltaVo.Repository;
using SeltaVo.Repository.EM;
using SeltaVo.View;
using SeltaVo.View.EM;

namespace SeltaVo.ViewModel.EM
{
    public class VMEMEventSession : VMEMObject
    {
        private MEMEventSession EventSession => (MEMEventSession)Model;

        public override Dictionary<string, object> GetCommandNewParameters(string childObj)
        {
            // Keys are copied only when present in Parameters, so base values stay unless they are
            // overridden.
            var result = base.GetCommandNewParameters(childObj);

            var eventNameKey = "event__v";
            if (Parameters.TryGetValue(eventNameKey, out var eventObj))
            {
                result[eventNameKey] = eventObj;
            }

            // Set session start and end if set by track passed in parameters
            if (Parameters.TryGetValue("start_time__v", out var startTime))
            {
                result["start_time__v"] = startTime;
            }
            if (Parameters.TryGetValue("end_time__v", out var endTime))
            {
                result["end_time__v"] = endTime;
            }

            // Pass the NavigationState through so it's correctly restored on return.
            // This won't be set on return if this event isn't created from the event detail (i.e. No navigation back to event detail)
            if (ReturnState != null)
            {
                // ReturnState travels under the "NavigationState" key.
                result["NavigationState"] = ReturnState;
            }

            return result;
        }
    }

    public class VMEMEventSessionAttendee : VMEMObject
    {
        /// <summary>
        /// Points the base event field and relationship at ctrl_event__v instead of the defaults.
        /// </summary>
        protected override string EventFieldName => "ctrl_event__v";
        protected override string EventRelationshipName => "ctrl_event__vr";
    }

    public class VMEMEventSpeaker : VMEMObject
    {
        public async override Task<bool> CanConfirmDeleteAsync()
        {
            // A base refusal short-circuits before the signature check.
            var canDelete = await base.CanConfirmDeleteAsync();

            if (!canDelete)
            {
                return false;
            }

            var eventSpeaker = (MEMEventSpeaker)Model;

            // A signed speaker cannot be deleted; the error dialog is awaited before false is
            // returned.
            if (eventSpeaker.signature_datetime__v != null)
            {
                // Falls back to "Event Speaker" when the metadata label is missing.
                var sobjLabel = MetadataProvider.GetDescribeObjectResult("em_event_speaker__v")?.Label ?? "Event Speaker";
                var errorMessage = Localization.EMMessageManager.FormatNoDeleteSignedEventspeakerMessage(sobjLabel);
                await new TortenexMessageOK(Localization.CommonMessageManager.ErrorMessage, errorMessage).Show();
                return false;
            }

            return true;
        }
    }

    public static class EMTimelineSortTypeExtensions
    {
        public static string ComparisonDate(this EMTimelineSortType sortType, IEMEventObjectResponding emEvent)
        {
            // Upcoming compares by start time, and Past by end time falling back to start; any
            // other sort type yields null.
            return sortType switch
            {
                EMTimelineSortType.Upcoming => emEvent.StartTimeString,
                EMTimelineSortType.Past => emEvent.EndTimeString ?? emEvent.StartTimeString,
                _ => null
            };
        }

        /// <summary>
        /// Only Upcoming sorts ascending; Past and any other type sort descending.
        /// </summary>
        public static bool IsAscending(this EMTimelineSortType sortType) =>
            sortType == EMTimelineSortType.Upcoming;
    }
}
