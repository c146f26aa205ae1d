using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Settings;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.ViewModel.EM.Event
{
    /// <summary>
    /// Maps event record types to event attendee record types using the default attendee record type setting.
    /// </summary>
    class EvtAttendeeRecordtypeMapper
    {
        /// <summary>
        /// The provider is resolved once per mapper instance when the field is initialised, so a
        /// service locator must already be set up before construction.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly Dictionary<string, string> _mapper;

        public EvtAttendeeRecordtypeMapper()
        {
            _mapper = new Dictionary<string, string>();
            // The setting is read only here, so a mapper keeps the map it was built with. A fresh
            // instance is needed to pick up a changed setting.
            GetAssociatedAttendeeRecordTypeFromSetting();
        }

        /// <summary>
        /// Settings name/value lookup list, parsed ";;" separated records and each record's name/value is comma separated.
        /// Example value set in Tortenex CRM Administration as. "recordtype1__v, RT1DISPLAYNAME;;recordtype2__c,RT2DISPLAYNAME"
        /// Using name/value pair
        /// Entries that don't hold exactly one non-empty name and value are skipped, the first entry for a name wins.
        /// </summary>
        private void GetAssociatedAttendeeRecordTypeFromSetting()
        {
            string recordTypeSettingString = TortenexSettings.GetText("default_attendee_record_type__v", "tortenex_settings__v");
            // A missing or empty setting leaves the map empty. Every lookup then falls through to
            // the default attendee record type.
            if (string.IsNullOrEmpty(recordTypeSettingString))
            {
                return;
            }

            // Entries are split on ";;" with empty pieces dropped, so a trailing ";;" or a doubled
            // separator adds nothing. For example "a__v, B;;c__c,D" gives two entries.
            string[] settingEntries = recordTypeSettingString.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string settingEntry in settingEntries)
            {
                // Each entry is trimmed at its ends before splitting on ",", and each piece is
                // trimmed too, so " a__v , B" gives the key "a__v".
                string[] settingEntryParts = settingEntry.Trim().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < settingEntryParts.Length; i++)
                {
                    settingEntryParts[i] = settingEntryParts[i].Trim();
                }
                // Entries with more or fewer than two parts are ignored, and so are duplicate
                // keys. This keeps the first mapping for an event record type even when later
                // entries repeat it.
                if (settingEntryParts.Length == 2
                    && !string.IsNullOrWhiteSpace(settingEntryParts[0])
                    && !string.IsNullOrWhiteSpace(settingEntryParts[1])
                    && !_mapper.ContainsKey(settingEntryParts[0]))
                {
                    _mapper[settingEntryParts[0]] = settingEntryParts[1];
                }
            }
        }

        /// <summary>
        /// Tries to match the given event record type names to a record type on the given record type object.
        /// If none can be matched, returns the default record type.
        /// </summary>
        /// <param name="sobjType">Object type of event attendee record.</param>
        /// <param name="eventRecordTypeNameVod">Label of the event record type</param>
        /// <param name="eventRecordTypeDevName">Api name of the event record type</param>
        /// <returns>The ObjectType record for the matching record type, or the default one.</returns>
        public MObjectType GetMatchingRecordTypeByName(string sobjType, string eventRecordTypeNameVod, string eventRecordTypeDevName)
        {
            // Without an object type there is nothing to look up, so null is returned instead of
            // the default record type.
            if (string.IsNullOrEmpty(sobjType))
            {
                return null;
            }

            // looks like record type association is wrote into Settings "default_attendee_record_type__v"
            // Setting values comma-separated as 'event recordtype__v'('developer name'),'atendee recordtype__v'('developer name').
            // Setting value could be Only separated records using ';;' and trim (white space in ends)
            // 'em_event_record_type_100__bc, default_event_attendee_100__bc;;  em_event_record_type_101__bc, push_event_attendee_101__bc ' etc
            if (_mapper.ContainsKey(eventRecordTypeDevName)) /* em_event_record_type_100__bc */
            {
                string attendeeRecordTypeDevName = _mapper[eventRecordTypeDevName]; /* default_event_attendee_100__bc (!developer name */
                var objectTypeWithDevName = _metadataProvider.GetObjectTypeByApiName(
                    attendeeRecordTypeDevName,
                    sobjType,
                    ObjectTypeFilter.RecordTypeObject);
                // An inactive or missing attendee record type does not stop the search. It falls
                // through to the label match and then to the default.
                if (objectTypeWithDevName?.Active == true)
                {
                    return (MObjectType)objectTypeWithDevName;
                }
            }

            // Event record type might be given by its label, so the setting is also looked up by it
            // and the attendee record type is matched by its untranslated label.
            if (_mapper.ContainsKey(eventRecordTypeNameVod)) /* Default Event Record Type */
            {
                string attendeeRecordTypeName = _mapper[eventRecordTypeNameVod]; /* Default Attendee Event Record Type */
                var objectTypeWithName = _metadataProvider.GetObjectTypeByUntranslatedLabel(
                    attendeeRecordTypeName,
                    sobjType,
                    ObjectTypeFilter.RecordTypeObject);
                if (objectTypeWithName?.Active == true)
                {
                    return (MObjectType)objectTypeWithName;
                }
            }

            // Fallback to default record type.
            return (MObjectType)_metadataProvider.GetDefaultObjectType(
                            sobjType,
                            true
            );
        }

        /// <summary>
        /// Resolves the event record type by ID to get its label and API name, then matches by
        /// those names. An empty or unknown ID leaves both names empty, which gives the default
        /// attendee record type unless the setting maps an empty key.
        /// </summary>
        public MObjectType GetMatchingObjectTypeById(string sobjType, string eventRecordTypeId)
        {
            // get ObjectType with the given record type ID
            string eventRecordTypeNameVod = string.Empty;
            string eventRecordTypeDevName = string.Empty;
            if (!string.IsNullOrEmpty(eventRecordTypeId))
            {
                var eventObjectType = _metadataProvider.GetObjectTypeById(
                                                    eventRecordTypeId,
                                                    sobjType,
                                                    ObjectTypeFilter.None
                                                );
                // If the ID is not found, both names stay empty rather than null, so the name
                // lookup gets valid keys.
                if (eventObjectType != null)
                {
                    eventRecordTypeNameVod = eventObjectType.Label;   /* recordtype_name__sys; recordtype_label__v ('localized' value)  so could be empty or user-supplied*/
                    eventRecordTypeDevName = eventObjectType.ApiName; /* recordtype_developer_name__sys = recordtype__v */
                }
            }

            // Lets iterate on names (!) 
            return GetMatchingRecordTypeByName(sobjType, eventRecordTypeNameVod ?? string.Empty, eventRecordTypeDevName ?? string.Empty);
        }
    }

    /// <summary>
    /// AttendeeRecordtype Mapping Helper
    /// Mapping rule from settings
    /// </summary>
    internal class EvtAttendeeRecordtypeHelper
    {
        /// <summary>
        /// Only object_type__v and id are loaded for the event. If the cast fails, the event is
        /// treated as null and the attendee record type falls back to the default.
        /// </summary>
        public static MObjectType ApplyObjectTypeMappingToEventAttendee(string medicalEventId)
        {
            MMedicalEvent emEvent = DataServiceUtils.GetObjectFromId("medical_event__v", medicalEventId, new List<string> { "object_type__v", "id" }) as MMedicalEvent;
            return ApplyObjectTypeMappingToEventAttendee(emEvent);
        }

        public static MObjectType ApplyObjectTypeMappingToEventAttendee(MMedicalEvent medicalEvent)
        {
            // A null event or a missing record type gives an empty ID, which leads to the default
            // attendee record type.
            string eventRecordTypeId = medicalEvent?.object_type__v ?? string.Empty;

            // A new mapper is built on each call, so the setting is read again every time.
            EvtAttendeeRecordtypeMapper mapper = new EvtAttendeeRecordtypeMapper();
            return mapper.GetMatchingObjectTypeById("event_attendee__v", eventRecordTypeId);
        }
    }
}
