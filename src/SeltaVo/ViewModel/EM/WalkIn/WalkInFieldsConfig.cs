/*
 * Turns the event's semicolon-separated walk_in_fields__v text into attendee field descriptions
 * for the walk-in form, marking entries that end in "<R>" as required. The list is built on first
 * use and cached in _items, and IsValidConfig caches whether it is non-empty. Because the cache is
 * filled only once, the addMustHaveFields flag takes effect only on the first call; if
 * IsValidConfig runs first, it builds with false and the meal and status fields are never added
 * later.
 */
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel.EM.Event;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace SeltaVo.ViewModel.EM.WalkIn
{
	public class WalkInFieldsConfig
	{
		private MMedicalEvent _medEvent;
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

		private List<WalkInFieldItem> _items;
		bool? _isValid;

		public WalkInFieldsConfig(MMedicalEvent medicalEvent)
		{
			_medEvent = medicalEvent;
		}

		private bool IsConnectedMode => false;

		public List<WalkInFieldItem> GetWalkInFieldItems(bool addMustHaveFields = false)
		{
			PrepareWalkInFieldItems(addMustHaveFields);
			return _items;
		}

		public bool IsValidConfig()
		{
			if (!_isValid.HasValue)
			{
				PrepareWalkInFieldItems(false);
				_isValid = _items.Count > 0;
			}
			return _isValid.Value;
		}

		public bool IsWalkInAllowed()
		{
			// Walk-ins count as allowed only when the walk_in_fields__v field on medical_event__v
			// is editable; a missing description or field gives false.
			var fieldResult = _metadataProvider.GetDescribeObjectResult("medical_event__v")?.Fields?.FirstOrDefault(x => x.Name == "walk_in_fields__v") ?? null;
			return fieldResult?.Editable ?? false;
		}

		/// <summary>
		/// Accepts the metadata name when it equals the input or the input plus "__c". Example:
		/// "title" matches "title" or "title__c"; an empty input never matches.
		/// </summary>
		private bool MatchName(string OrgFieldName, string inputFldName)
		{
			if(string.IsNullOrEmpty(inputFldName))
            {
				return false;
            }

			var inputFldNameC = $"{inputFldName}__c";
			return OrgFieldName == inputFldNameC || OrgFieldName == inputFldName;
		}

		private void PrepareWalkInFieldItems(bool addMustHaveFields)
		{
			if (_items != null)
			{
				return;
			}

			_items = new List<WalkInFieldItem>();			
			var eventAttendeeDesc = _metadataProvider.GetDescribeObjectResult("event_attendee__v");
			if(eventAttendeeDesc == null || _medEvent == null || string.IsNullOrWhiteSpace(_medEvent.walk_in_fields__v))
            {
				return;
            }

			// Entries are split on ';' with empty ones dropped. Example: "a__v;b__v<R>;;" gives
			// two keys, and the second is marked required.
			IEnumerable<string> keys = _medEvent.walk_in_fields__v.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			List<string> fieldKeys = keys.ToList();
			if(addMustHaveFields)
			{ 
				AddMustHaveFields(fieldKeys);
			}
			MEventAttendee walkInAttendeeObj = new MEventAttendee();

			foreach (string key in fieldKeys)
			{
				string fldName = key.Trim();
				bool isReq = false;
				if (fldName.EndsWith("<R>"))
				{
					isReq = true;
					fldName = key.Replace("<R>", string.Empty).Trim();
				}
				// Keys with no matching attendee field are skipped silently, so misspelled entries
				// simply do not appear on the form.
				var fieldResult = eventAttendeeDesc.Fields.FirstOrDefault(x => MatchName(x.Name, fldName));

				if(fieldResult == null)
                {
					continue;
				}
				MObjectType objectType = EvtAttendeeRecordtypeHelper.ApplyObjectTypeMappingToEventAttendee(_medEvent);
				walkInAttendeeObj.object_type__v = objectType?.id ?? string.Empty;
				// Every item shares the same walkInAttendeeObj instance, whose object type comes
				// from the event's attendee record-type mapping.
				_items.Add(new WalkInFieldItem(walkInAttendeeObj, fieldResult, isReq));
			}
		}

		/// <summary>
		/// Moves the meal opt-in and status fields to the end and marks them required, removing
		/// only the first existing entry that starts with each name so that neither is listed
		/// twice.
		/// </summary>
		private void AddMustHaveFields(List<string> keys)
		{
			if (keys == null)
			{
				return;
			}

			var mealOptInHasIndex = keys.FindIndex(x => x.StartsWith("meal_opt_in__v"));
			if (mealOptInHasIndex >= 0)
            {
				keys.RemoveAt(mealOptInHasIndex);
            }

            var statusName = "event_attendee_status__v";
			var statusHasIndex = keys.FindIndex(x => x.StartsWith(statusName));
            if (statusHasIndex >= 0)
            {
                keys.RemoveAt(statusHasIndex);
            }

            keys.Add("meal_opt_in__v<R>");
			keys.Add($"{statusName}<R>");
        }
	}

	/// <summary>
	/// Pairs the attendee record with one field description and its required flag, plus picklist
	/// settings that the class itself leaves unset.
	/// </summary>
	public class WalkInFieldItem
	{
		public WalkInFieldItem(SObject sobj, Field field, bool isReq)
		{
			SObj = sobj;
			Fld = field;
			IsReq = isReq;
		}

		public Field Fld { get; private set; }
		public bool IsReq { get; set; }
		public SObject SObj { get; private set; }

		public HashSet<string> AllowedPickListItems { get; set; }

		public bool IsReadOnlyForSingleItemInPicklist { get; set; }
	}
}
