/*
 * Holds the API names of event-management objects and their fields as string constants. Enums
 * cover selected picklist fields, with methods that turn an enum member into the stored picklist
 * value. Most schema classes derive from GenericSchema, so the shared id, name, owner, record type
 * and status field names are also reachable through each derived class. Because these are const
 * fields, their values are copied into calling assemblies at compile time, so changing one means
 * rebuilding the callers.
 */
namespace SeltaVo.Repository.EM
{
    /// <summary>
    /// Field names shared by the objects below; fldVaultStatus is the generic status field,
    /// separate from the object-specific status fields declared in derived classes.
    /// </summary>
    public class GenericSchema
    {
	    public const string fldId = "id";
	    public const string fldMobileID = "mobile_id__v";
	    public const string fldName = "name__v";
	    public const string fldOwnerID = "ownerid__v";
	    public const string fldRecordTypeID = "object_type__v";
	    public const string fldVaultStatus = "status__v";
    }

    /// <summary>
    /// Does not derive from GenericSchema, so only the event lookup field name is available through
    /// it.
    /// </summary>
    public class EMEventRelatedObjectSchema
    {
	    public const string fldEvent = "event__v";
    }

	public class EMEventSchema : GenericSchema
	{
		/// <summary>
		/// The object name equals fldEMEvent below; both hold the same string.
		/// </summary>
		public new const string name = "em_event__v";
		
		public const string fldAccount = "account__v";
		public const string fldAddress = "address__v";
		public const string fldCity = "city__v";
		public const string fldCountry = "country__v";
		public const string fldDescription = "description__v";
		public const string fldEMEvent = "em_event__v";
		public const string fldEndDate = "end_date__v";
		public const string fldEndTime = "end_time__v";
		public const string fldEndTimeLocal = "end_time_local__v";
		public const string fldEventConfiguration = "event_configuration__v";
		public const string fldEventFormat = "event_format__v";
		public const string fldEventIdentifier = "event_identifier__v";
		public const string fldFailedExpense = "failed_expense__v";
		public const string fldIsLocked = "islocked__v";
		public const string fldLocation = "location__v";
		public const string fldProduct = "product__v";
		public const string fldParentEvent = "parent_event__v";
		public const string fldProgramType = "program_type__v";
		public const string fldStartDate = "start_date__v";
		public const string fldStartTime = "start_time__v";
		public const string fldStartTimeLocal = "start_time_local__v";
		public const string fldStateProvince = "state_province__v";
		/// <summary>
		/// Object-specific status field, distinct from fldVaultStatus; its stored values come from
		/// fldStatusString.
		/// </summary>
		public const string fldStatus = "em_event_status__v";
		public const string fldTimeZone = "time_zone__v";
		public const string fldTopic = "topic__v";
		public const string fldWebinarStatus = "webinar_status__v";

		/// <summary>
		/// Enum members are C# identifiers, not stored values; use fldStatusString to get the
		/// picklist value to compare against.
		/// </summary>
		public enum Status
		{
			approved,
			closed,
			requested,
			rejected,
			pendingApproval,
			canceled
		}
		public enum WebinarStatus
		{
			failed,
			off,
			on,
			sending,
		}
        
        public enum EventFormat
        {
	        hybrid,
	        inPerson,
	        /// <summary>
	        /// The @ prefix lets the C# keyword virtual serve as a member name; it maps to
	        /// virtual__v.
	        /// </summary>
	        @virtual,
        }

        /// <summary>
        /// Each member maps to a fixed stored value, for example pendingApproval to
        /// pending_approval__v. The empty string is returned only for an integer cast to Status
        /// outside the declared members.
        /// </summary>
        public static string fldStatusString(Status status)
        {
	        switch (status)
	        {
		        case Status.approved:
			        return "approved__v";
		        case Status.closed:
			        return "closed__v";
		        case Status.requested:
			        return "requested__v";
		        case Status.rejected:
			        return "rejected__v";
		        case Status.pendingApproval:
			        return "pending_approval__v";
		        case Status.canceled:
			        return "canceled__v";
		        default:
			        return "";
	        }
		}
        
        /// <summary>
        /// Returns the stored webinar status for each member, or an empty string for an undeclared
        /// value.
        /// </summary>
        public static string fldWebinarStatusString(WebinarStatus status)
        {
	        switch (status)
	        {
		        case WebinarStatus.failed:
			        return "failed__v";
		        case WebinarStatus.off:
			        return "off__v";
		        case WebinarStatus.on:
			        return "on__v";
		        case WebinarStatus.sending:
			        return "sending__v";
		        default:
			        return "";
	        }
        }
        
        /// <summary>
        /// inPerson maps to in_person__v; the other formats map to their lower-case name with __v
        /// appended.
        /// </summary>
        public static string fldEventFormatString(EventFormat format)
        {
	        switch (format)
	        {
		        case EventFormat.hybrid:
			        return "hybrid__v";
		        case EventFormat.inPerson:
			        return "in_person__v";
		        case EventFormat.@virtual:
			        return "virtual__v";
		        default:
			        return "";
	        }
        }
	}

	/// <summary>
	/// Event speaker records; only the rejected status has an enum member and a stored value.
	/// </summary>
	public class EMEventSpeakerSchema : GenericSchema
	{
		public const string name = "em_event_speaker__v";
		public const string fldEvent = "event__v";
		public const string fldSpeaker = "speaker__v";
		public const string fldSpeakerFormattedName = "speaker_formatted_name__v";
		public const string fldStatus = "em_event_speaker_status__v";

		public enum Status
		{
			rejected
		}
		public static string fldStatusString(Status status)
		{
			switch (status)
			{
				case Status.rejected:
					return "rejected__v";
				default:
					return "";
			}
		}
	}

	/// <summary>
	/// Speaker records; unlike the event speaker schema, the status field here is named
	/// fldEMSpeakerStatus.
	/// </summary>
	public class EMSpeakerSchema : GenericSchema
	{
		public const string name = "em_speaker__v";
		public const string fldEMSpeakerStatus = "em_speaker_status__v";
		public const string fldEvent = "event__v";
		public const string fldSpeakerIdentifier = "speaker_identifier__v";

		public enum Status
		{
			eligible
		}
		public static string fldStatusString(Status status)
		{
			switch (status)
			{
				case Status.eligible:
					return "eligible__v";
				default:
					return "";
			}
		}
	}

	public class EMEventSessionSchema : GenericSchema
	{
		/// <summary>
		/// Declares only its object name; all field names come from GenericSchema.
		/// </summary>
		public new const string name = "em_event_session__v";
	}

	/// <summary>
	/// Venue and vendor schemas share the eligible and inactive stored values but use different
	/// status field names.
	/// </summary>
	public class EMVenueSchema : GenericSchema
	{
		public new const string name = "em_venue__v";
		public const string fldStatus = "em_venue_status__v";

		public enum Status
		{
			eligible,
			inactive
		}

		public static string fldStatusString(Status status)
		{
			switch (status)
			{
				case Status.eligible:
					return "eligible__v";
				case Status.inactive:
					return "inactive__v";
				default:
					return "";
			}
		}
	}

	public class EMVendorSchema : GenericSchema
	{
		public new const string name = "em_vendor__v";
		public const string fldEMVendorStatus = "em_vendor_status__v";

		public enum Status
		{
			eligible,
			inactive
		}
		public static string fldStatusString(Status status)
		{
			switch (status)
			{
				case Status.eligible:
					return "eligible__v";
				case Status.inactive:
					return "inactive__v";
				default:
					return "";
			}
		}
	}

	/// <summary>
	/// availableForUse maps to available_for_use__v and draft to draft__v.
	/// </summary>
	public class EMBudgetSchema : GenericSchema
	{
		public new const string name = "em_budget__v";
		public const string fldEMBudgetStatus = "em_budget_status__v";

		public enum Status
		{
			availableForUse,
			draft
		}
		public static string fldStatusString(Status status)
		{
			switch (status)
			{
				case Status.availableForUse:
					return "available_for_use__v";
				case Status.draft:
					return "draft__v";
				default:
					return "";
			}
		}
	}

	/// <summary>
	/// Event team member records, with event and member lookups and no status enum.
	/// </summary>
	public class EMEventTeamMemberSchema : GenericSchema
	{
		public const string name = "em_event_team_member__v";
		public const string fldEvent = "event__v";
		public const string fldGroupName = "group_name__v";
		public const string fldRole = "role__v";
		public const string fldTeamMember = "team_member__v";
		public const string fldTeamMemberType = "team_member_type__v";
	}

	/// <summary>
	/// Attendee records, with event and user lookup field names.
	/// </summary>
	public class EMAttendeeSchema : GenericSchema
	{
		public const string name = "em_attendee__v";
		public const string fldEvent = "event__v";
		public const string fldUser = "user__v";
	}

	/// <summary>
	/// Event configuration records; the start and end date field names match those on the event
	/// schema.
	/// </summary>
	public class EMEventConfigurationSchema : GenericSchema
	{
		public const string name = "em_event_configuration__v";
		public const string fldEndDate = "end_date__v";
		public const string fldEventType = "event_type__v";
		public const string fldStartDate = "start_date__v";
	}
}
