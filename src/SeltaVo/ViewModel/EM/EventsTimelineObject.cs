/*
 * Wraps one event as a timeline row. The constructor works out the translated labels (status,
 * object type, event format, program type, topic, identifier) ahead of time so that display and
 * search read ready strings. The date, time-range and past-state values are worked out again on
 * every read from the event's stored time strings, converted to local time. The location label and
 * the semicolon-joined speaker text are computed once, on first read, and cached. Callers add the
 * account name and speakers after construction through addAccountName and addSpeaker, and must do
 * so before LocationLabel or SpeakersInfoText is first read, because those caches are never reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Settings;
using static SeltaVo.Repository.EM.EMEventSchema;

namespace SeltaVo.ViewModel.EM
{
    public class EventsTimelineObject : IEventsTimelineObject
    {
        public bool userIsAttending { get; set; }
        public bool userIsHost { get; set; }
        public bool userIsOwner { get; set; }
        public string objectTypeId { get; set; }
        public string accountId { get; set; }
        public IEMEventObjectResponding emEvent { get; set; }
        
        public string statusValue { get; set; }

        public string formattedStartDate { get => emEvent.StartTimeString; }

        public string formattedEndDate { get => emEvent.EndTimeString; }

        public string productId { get; set; }

        public string eventFormatValue { get; set; }
        
        public string StatusLabel { get; set; }

        /// <summary>
        /// speakerIds gets every id passed to addSpeaker, while Speakers only gets the entries that
        /// have a name. The two counts can therefore differ.
        /// </summary>
        public HashSet<string> speakerIds { get; set; } = new HashSet<string>();
        private List<Speaker> Speakers { get; set; } = new List<Speaker>();

        public string ObjectTypeLabel { get; set; }

        public string EventFormatLabel { get; set; }
        
        /// <summary>
        /// This is false when SetEventFormat found no translated label, which includes the case
        /// where no event_format translations exist at all.
        /// </summary>
        public bool EventFormatVisible { get => !string.IsNullOrEmpty(EventFormatLabel); }

        public string ProgramTypeLabel { get; set; }

        public string TopicNameLabel { get; set; }

        /// <summary>
        /// "-" is the value SetProperties stores when no topic name is given.
        /// </summary>
        public bool IsTopicNameVisible { get => TopicNameLabel != "-"; }

        public string IdentifierLabel { get; set; }

        private string _locationLabel;
        /// <summary>
        /// The label is built once, on first read. An account name added after that is not
        /// reflected.
        /// </summary>
        public string LocationLabel { get => _locationLabel ?? (_locationLabel = BuildLocationLabel()); }

        public string EventNameLabel { get; set; }

        public bool shouldUseLocalTime { get; }
        public string localizedStartTimeString { get; }
        public string localizedEndTimeString { get; }

        /// <summary>
        /// The reference day is fixed at construction, so isPast compares against that moment and
        /// not the current clock.
        /// </summary>
        private readonly DateTime todayOnInit;

        public string RowId { get => emEvent.id; }

        private string _accountName;
        private readonly IEMDatabaseServiceProviding _database;

        private string BuildLocationLabel()
        {
            // The event's own location, city and state come first. The address record is only
            // consulted when that yields no parts.
            var parts = new[] { emEvent.Location, emEvent.City, emEvent.StateProvince }.Choose(s => s).ToList();

            if (!parts.Any())
            {
                var address = GetAddressRecord();
                if (address != null)
                {
                    var city = address.City;
                    var state = address.StateProvince;
                    // With an address record, the account name comes before the address's city and
                    // state.
                    parts = new[] { _accountName, city, state }.Choose(s => s).ToList();
                }
                else if (!string.IsNullOrEmpty(_accountName))
                {
                    // With no address record, the account name alone is used if it is set.
                    parts = new List<string> { _accountName };
                }
            }

            var result = string.Join(", ", parts);
            // "-" marks an event with no location information at all.
            return !string.IsNullOrEmpty(result) ? result : "-";
        }

        private IAddress GetAddressRecord()
        {
            var addressId = emEvent.AddressId;
            if (string.IsNullOrEmpty(addressId)) return null;
            // The address is looked up in the local database by its id, and the first match is
            // used.
            var addrs = _database.GetObjects<IAddress>("address__v", new string[] { addressId });
            return addrs?.FirstOrDefault();
        }

        private string _speakersInfoText;

        public string SpeakersInfoText => _speakersInfoText ?? (_speakersInfoText = speakersText("; "));
        
        /// <summary>
        /// Unlike SpeakersInfoText, this is not cached and is built again with newline separators
        /// on each read.
        /// </summary>
        public string SpeakersPopoverText => speakersText("\n");

        public bool isPast
        {
            get
            {
                var endTimeString = emEvent.EndTimeString;
                var localTime = LocalizationUtils.convertDBStringToLocalDateTime(endTimeString);
                // A missing or unparsable end time counts as past. An end on the same calendar
                // date as todayOnInit is never past, even if its time is already over; otherwise
                // an end earlier than todayOnInit is past. For example, ending yesterday is past,
                // and ending this morning is not.
                var isPast = !localTime.HasValue || localTime.Value.Date != todayOnInit.Date && localTime < todayOnInit;
                return isPast;
            }
        }

        public struct Constants
        {
            public const string ViewRowTimeFormat = "h:mm tt";
            public const string ViewRowDateFormat = "MMM d, yyyy";
        }

        public string DateLabel => GetDateLabel();

        public string TimeRangeLabel
        {
            get
            {
                var localStart = LocalizationUtils.convertDBStringToLocalDateTime(emEvent.StartTimeString);
                var localEnd = LocalizationUtils.convertDBStringToLocalDateTime(emEvent.EndTimeString);

                // If only one side parses, only that time is shown. If both parse, the result
                // looks like "9:00 AM – 5:00 PM".
                if (!localStart.HasValue && !localEnd.HasValue)
                    return string.Empty;
                if (!localStart.HasValue)
                    return localEnd.Value.ToString(Constants.ViewRowTimeFormat);
                if (!localEnd.HasValue)
                    return localStart.Value.ToString(Constants.ViewRowTimeFormat);

                return $"{localStart.Value.ToString(Constants.ViewRowTimeFormat)} – {localEnd.Value.ToString(Constants.ViewRowTimeFormat)}";
            }
        }
        
        private string GetDateLabel()
        {
            var localStart = LocalizationUtils.convertDBStringToLocalDateTime(emEvent.StartTimeString);
            var localEnd = LocalizationUtils.convertDBStringToLocalDateTime(emEvent.EndTimeString);

            if (!localStart.HasValue && !localEnd.HasValue)
                return string.Empty;
            
            // A side that failed to parse gives null here, which appears as empty text in the
            // interpolation below.
            var startDate = localStart?.ToString(Constants.ViewRowDateFormat);
            var endDate = localEnd?.ToString(Constants.ViewRowDateFormat);

            // Dates could tell different stories depending on if times are defined.
            var startDateTime = localStart?.Date;
            var endDateTime = localEnd?.Date;

            // Start and end on the same local date show one date. Different dates, or only one
            // side present, show the range form; in the last case one side of the separator is
            // empty.
            return startDateTime == endDateTime ? $"{startDate}" : $"{startDate} – {endDate}";
        }

        private readonly Dictionary<string, VMEMEventsTimelineContainer.EMEventStatusIconType> _statusIconMap;
        
        /// <summary>
        /// A null status, or one missing from the icon map, falls back to the Requested glyph.
        /// </summary>
        private EMGlyph GetStatusGlyph() => emEvent.Status != null && _statusIconMap.TryGetValue(emEvent.Status, out var icon) ? icon.StatusGlyph : EMGlyph.Requested;
        
        public string StatusGlyph => GetStatusGlyph().GlyphCode;
        
        public string StatusGlyphColor => GetStatusGlyph().ColorHex;

        public string EventFormatGlyph => GetEventFormatGlyph()?.GlyphCode;

        private EMGlyph? GetEventFormatGlyph() {
            // Virtual and hybrid both map to the webinar glyph. Any other or unset format gives
            // null, so EventFormatGlyph is null too.
            switch (eventFormatValue) {
                case var f when f == EMEventSchema.fldEventFormatString(EMEventSchema.EventFormat.@virtual): return EMGlyph.Webinar;
                case var f when f == EMEventSchema.fldEventFormatString(EMEventSchema.EventFormat.hybrid): return EMGlyph.Webinar;
                case var f when f == EMEventSchema.fldEventFormatString(EMEventSchema.EventFormat.inPerson): return EMGlyph.InPerson;
                default: return null;
            }
        }
    
        #region LifeCycle

        public EventsTimelineObject(
            IEMEventObjectResponding emEvent,
            Dictionary<string, Dictionary<string, string>> emTranslations,
            Dictionary<string, global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType> objectTypesById,
            bool userIsAttending,
            string topicName,
            Dictionary<string, VMEMEventsTimelineContainer.EMEventStatusIconType> statusIconMap,
            DateTime today,
            IMetadataProvider metadata,
            IEMDatabaseServiceProviding database)
        {
            // The fields are assigned before SetProperties because its helpers read this.emEvent
            // and not the parameter.
            this.emEvent = emEvent;
            this.userIsAttending = userIsAttending;
            todayOnInit = today;
            _database = database;
            _statusIconMap = statusIconMap;

            SetProperties(emEvent, emTranslations, objectTypesById, topicName, statusIconMap,today, metadata, database);
        }
        
        /// <summary>
        /// Pre-processes values to display when creating the object, and to make "searching" work more quickly
        /// </summary>
        /// <param name="emEvent">The event to get values from</param>
        /// <param name="emTranslations">Picklist translations to use</param>
        /// <param name="objectTypesById">Object type names to use</param>
        /// <param name="topicName">The topic name to display</param>
        private void SetProperties(
            IEMEventObjectResponding emEvent,
            Dictionary<string, Dictionary<string, string>> emTranslations,
            Dictionary<string, global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType> objectTypesById,
            string topicName,
            Dictionary<string, VMEMEventsTimelineContainer.EMEventStatusIconType> statusIconMap,
            DateTime today,
            IMetadataProvider metadata,
            IEMDatabaseServiceProviding database)
        {
            // Status
            if (emEvent.Status != null)
            {
                // With a null status, statusValue and StatusLabel stay null. A status with no
                // translation gets an empty label.
                this.statusValue = emEvent.Status;
                StatusLabel = GetStatusLabelValue(emTranslations);
            }

            this.TopicNameLabel = string.IsNullOrEmpty(topicName) ? "-" : topicName;
            this.EventNameLabel = emEvent.Name ?? "";

            // Object type
            var objectTypeId = emEvent.object_type__v;
            // The object type id and label are only recorded when the type is found and has a
            // non-empty name. Otherwise both stay null.
            if (objectTypeId != null && objectTypesById.TryGetValue(objectTypeId, out var objectTypeRecord) && !String.IsNullOrEmpty(objectTypeRecord.Name))
            {
                this.objectTypeId = objectTypeId;
                ObjectTypeLabel = objectTypeRecord.Name;
            }

            accountId = emEvent.AccountId;

            productId = emEvent.ProductId;

            SetEventFormat(emTranslations);

            ProgramTypeLabel = GetProgramTypeLabelValue(emTranslations);

            IdentifierLabel = emEvent.EventIdentifier ?? "";

            // User data
            var ownerId = emEvent.OwnerId;
            if (ownerId != null)
            {
                // Ownership needs both the event's owner id and the user id to be present and
                // equal.
                var userId = metadata.GetUserInfo()?.userId;
                if (userId != null && ownerId == userId) userIsOwner = true;
            }
            // Owners never get userIsHost. Anyone else is treated as host whenever the event is
            // not a child event.
            if (!userIsOwner)
            {
                var parentEventId = emEvent.IsChildEvent;
                userIsHost = !parentEventId;
            }
        }

        public void addAccountName(string name)
        {
            this._accountName = name;
        }

        public void addSpeaker(string id, string name, (int position, string label) label)
        {
            // The id is recorded even without a name, so speaker filtering can still match unnamed
            // speakers.
            speakerIds.Add(id);
            if (name != null)
            {
                Speakers.Add(new Speaker { Name = name, StatusPicklistLabel = label, });
            }
        }

        public bool search(string text)
        {
            // Empty search text matches every row.
            if (String.IsNullOrEmpty(text))
                return true;

            // Define a function which checks, ignoring case, whether a string contains our search text.
            Func<string, bool> includesSearchText = s => s.Contains(text, StringComparison.CurrentCultureIgnoreCase);


            // Create a list of the fields we want to search.
            var fieldsToSearch = new[]
            {
                EventNameLabel, StatusLabel, ObjectTypeLabel, EventFormatLabel,
                ProgramTypeLabel, TopicNameLabel, IdentifierLabel, DateLabel, TimeRangeLabel, LocationLabel
            }.ToList();

            // Speaker names are searchable, but their status labels are not.
            fieldsToSearch.AddRange(Speakers.Select(s => s.Name));

            // The match is a case-insensitive substring check using the current culture, run over
            // the non-empty fields.
            return fieldsToSearch.Choose(s => s).Any(includesSearchText);
        }

        #endregion

        #region Convenience

        /// <summary>
        /// Check the dictionary for the specified value with the right key. If both exist, return it.
        /// </summary>
        /// <returns>The translated value, or null if a translation does not exist</returns>
        private string GetTranslatedValue(Dictionary<string, Dictionary<string, string>> emTranslations, string fieldName, string valueToTranslate)
        {
            // This returns null when the value, the field's translation table or the entry is
            // missing, so callers choose their own fallback.
            return valueToTranslate != null &&
                   emTranslations.TryGetValue(fieldName, out var fieldTranslations) &&
                   fieldTranslations.TryGetValue(valueToTranslate, out var translatedValue)
                ? translatedValue
                : null;
        }

        #endregion

        #region LabelValues

        private string GetStatusLabelValue(Dictionary<string, Dictionary<string, string>> emTranslations)
        {
            return GetTranslatedValue(emTranslations, "em_event_status__v", emEvent.Status) ?? "";
        }

        // Set this object's Event Format value to the value in the event. 
        // Add this object's Event Format label if it can be found in the translations.
        // If this is a webinar and event format cannot be translated, set as virtual.
        private void SetEventFormat(Dictionary<string, Dictionary<string, string>> emTranslations) 
        {
            // Without any event_format translations, both format fields stay null, even for
            // webinars.
            if (!emTranslations.TryGetValue("event_format__v", out var eventFormats))
                return;

            // A translatable stored format wins over the webinar fallback below.
            if (emEvent.EventFormatValue != null &&
                    eventFormats.TryGetValue(emEvent.EventFormatValue, out var eventFormatLabel))
            {
                eventFormatValue = emEvent.EventFormatValue;
                EventFormatLabel = eventFormatLabel;
                return;
            }
            
            // An untranslatable format on an event whose webinar status is on, sending or failed
            // is shown as virtual, but only if virtual itself has a translation.
            if (emEvent.WebinarStatus == fldWebinarStatusString(WebinarStatus.on) ||
                emEvent.WebinarStatus == fldWebinarStatusString(WebinarStatus.sending) || 
                emEvent.WebinarStatus == fldWebinarStatusString(WebinarStatus.failed))
            {
                if (eventFormats.TryGetValue(fldEventFormatString(EventFormat.@virtual), out var label))
                {
                    eventFormatValue = fldEventFormatString(EventFormat.@virtual);
                    EventFormatLabel = label;
                }
            }
        }

        private string GetProgramTypeLabelValue(Dictionary<string, Dictionary<string, string>> emTranslations)
        {
            var programTypeValue = emEvent.ProgramTypeValue;
            // A missing program type and an untranslated one both give an empty label.
            if (programTypeValue == null) return "";
            var translatedProgramType = GetTranslatedValue(emTranslations, "program_type__v", programTypeValue);
            return translatedProgramType ?? "";
        }

        #endregion

        #region BuildDisplayString

        /// <summary>
        /// At most this many speakers appear in any speaker text; any beyond that are dropped after
        /// sorting.
        /// </summary>
        private const int SpeakerDisplayCap = 50;

        public string speakersText(string separator = " – ")
        {
            string getSpeakerDisplayString(Speaker speaker)
            {
                // A speaker whose status label is empty shows only its name. Otherwise the label
                // follows in parentheses, as in "Name (Confirmed)".
                return string.IsNullOrEmpty(speaker.StatusPicklistLabel.label)
                    ? speaker.Name
                    : $"{speaker.Name} ({speaker.StatusPicklistLabel.label})";
            }

            // "-" stands for "no speakers" and matches the placeholder used for empty location and
            // topic.
            if (Speakers == null || !Speakers.Any())
            {
                return "-";
            }

            // Speakers sort by status sort order, then by name in the current culture. The cap
            // applies after sorting, so the lowest sort orders are the ones kept.
            var allSpeakers = Speakers
                .OrderBy(s => s.StatusPicklistLabel.sortOrder)
                .ThenBy(s => s.Name, StringComparer.CurrentCulture)
                .Take(SpeakerDisplayCap)
                .Select(getSpeakerDisplayString);
            
            return string.Join(separator, allSpeakers);
        }

        #endregion

        /// <summary>
        /// This holds a speaker's display name with its status label and the status sort position
        /// used by speakersText.
        /// </summary>
        public struct Speaker
        {
            public string Name { get; set; }
            public (int sortOrder, string label) StatusPicklistLabel { get; set; }
        }
    }
}
