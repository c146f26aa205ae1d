/*
 * Holds one fulfillment response record for data binding. The constructor sets the object name,
 * and the nested Fields class supplies column, relationship and record type names for queries.
 * Most properties keep a backing field and raise a change under their own name only when the new
 * value differs. interaction__v, completed_by__v and completed_datetime__v are plain
 * auto-properties and raise nothing. IsEditable refuses every edit, and RecordTypeDeveloperName
 * maps object_type__v to a developer name through metadata on each read.
 */
using System;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    /// <summary>
    /// Response to a fulfillment. Any response is read-only in the editor.
    /// </summary>
    public class MMIFulfillmentResponse : SObject
	{
		public MMIFulfillmentResponse()
		{
			// The same object name is passed to the metadata lookup in RecordTypeDeveloperName, so
			// change both together.
			SObjName = "medical_inquiry_fulfillment_response__v";
		}

		// Field and relationship names of the response, read by name in select lists and
		// references; RecordTypeDeveloperName holds the developer names of its record types.
		public static class Fields
		{
			public const string medical_inquiry_fulfillment__vr = "medical_inquiry_fulfillment__vr";
			// The owner is loaded as the "Owner" parent (the outbound relationship of ownerid__v).
			public const string ownerid__vr = "Owner";
			/// <summary>
			/// Unlike ownerid__vr, this constant's text equals the property of the same name, so a
			/// select list and the property line up.
			/// </summary>
			public const string completed_datetime__v = "completed_datetime__v";
			public const string email__v = "email__v";
			public const string fax_number__v = "fax_number__v";
			public const string phone_number__v = "phone_number__v";
			public const string assign_to_user__v = "assign_to_user__v";
			public const string assign_to_user__vr = "assign_to_user__vr";
			public const string mifr_assign_to_user_field_control__v = "mifr_assign_to_user_field_control__v";

			public static class RecordTypeDeveloperName
			{
				public const string mail__v = "mail__v";
				public const string fax__v = "fax__v";
				public const string phone__v = "phone__v";
				/// <summary>
				/// This is a record type developer name and has the same text as the
				/// Fields.email__v column constant; the nested class keeps the two meanings apart.
				/// </summary>
				public const string email__v = "email__v";
			}
		}

		private string _assign_to_user__v;

		public string assign_to_user__v
		{
			get => _assign_to_user__v;
			set
			{
				// String != compares by value, so setting the same text again raises nothing.
				// Going from null to "" counts as a change and raises one.
				if (_assign_to_user__v != value)
				{
					_assign_to_user__v = value;
					RaisePropertyChanged("assign_to_user__v");
				}
			}
		}

		private string _assign_to_comments__v;

		public string assign_to_comments__v
		{
			get => _assign_to_comments__v;
			set
			{
				if (_assign_to_comments__v != value)
				{
					_assign_to_comments__v = value;
					RaisePropertyChanged("assign_to_comments__v");
				}
			}
		}

		/// <summary>
		/// The backing field name differs in spelling from the property name, and the property name
		/// is the one raised.
		/// </summary>
		private string _FullfillmentMaterial;

		public string fulfillment_materials__v
		{
			get => _FullfillmentMaterial;
			set
			{
				if (_FullfillmentMaterial != value)
				{
					_FullfillmentMaterial = value;
					RaisePropertyChanged("fulfillment_materials__v");
				}
			}
		}

		private string _FullfillmentResponse;

		/// <summary>
		/// The raised name is the property name, not the backing field name, so bindings to
		/// fulfillment_response__v refresh.
		/// </summary>
		public string fulfillment_response__v
		{
			get => _FullfillmentResponse;
			set
			{
				if (_FullfillmentResponse != value)
				{
					_FullfillmentResponse = value;
					RaisePropertyChanged("fulfillment_response__v");
				}
			}
		}

		/// <summary>
		/// No notification is raised here, so bindings to interaction__v do not see later
		/// assignments.
		/// </summary>
		public string interaction__v { get; set; }

		private string _method;

		public string method__v
		{
			get => _method;
			set
			{
				if (_method != value)
				{
					_method = value;
					RaisePropertyChanged("method__v");
				}
			}
		}

		public string completed_by__v { get; set; }
		/// <summary>
		/// Nullable, so a response with no completion time keeps null; like completed_by__v, it
		/// raises no change.
		/// </summary>
		public DateTime? completed_datetime__v { get; set; }


		private bool _reassign;
		public bool reassign__v
		{
			get => _reassign;
			set
			{
				// For a bool, setting true twice raises one change only.
				if (_reassign != value)
				{
					_reassign = value;
					RaisePropertyChanged("reassign__v");
				}
			}
		}

		private string _status;

		/// <summary>
		/// The property name is shortened as it stands. Keep the string passed to
		/// RaisePropertyChanged identical to it.
		/// </summary>
		public string medical_inquiry_fulfillment_respo_status__v
		{
			get => _status;
			set
			{
				if (_status != value)
				{
					_status = value;
					RaisePropertyChanged("medical_inquiry_fulfillment_respo_status__v");
				}
			}
		}


		private string _medical_inquiry_fulfillment__v;

		public string medical_inquiry_fulfillment__v
		{
			get => _medical_inquiry_fulfillment__v;
			set
			{
				if (_medical_inquiry_fulfillment__v != value)
				{
					_medical_inquiry_fulfillment__v = value;
					RaisePropertyChanged("medical_inquiry_fulfillment__v");
				}
			}
		}

		/// <summary>
		/// Always false, whatever the base rules say, so no response can be edited here.
		/// </summary>
		public override bool IsEditable()
		{
			return false;
		}

		private MAddress _address;

		public MAddress address__v
		{
			get => _address;
			set
			{
				// Assigning the same MAddress instance again raises nothing, and changes made
				// inside the instance are not reported under address__v.
				if (_address != value)
				{
					_address = value;
					RaisePropertyChanged("address__v");
				}
			}
		}
		private string _email__v;
		public string email__v
		{
			get => _email__v;
			set
			{
				if (_email__v != value)
				{
					_email__v = value;
					RaisePropertyChanged("email__v");
				}
			}
		}
		private string _phone_number__v;
		public string phone_number__v
		{
			get => _phone_number__v;
			set
			{
				if (_phone_number__v != value)
				{
					_phone_number__v = value;
					RaisePropertyChanged("phone_number__v");
				}
			}
		}
		private string _fax_number__v;
		public string fax_number__v
		{
			get => _fax_number__v;
			set
			{
				if (_fax_number__v != value)
				{
					_fax_number__v = value;
					RaisePropertyChanged("fax_number__v");
				}
			}
		}
		/// <summary>
		/// The address lines are stored apart from address__v, so setting one does not update the
		/// other; a caller that fills both must keep them in step.
		/// </summary>
		private string _address_line_1__v;
		public string address_line_1__v
		{
			get => _address_line_1__v;
			set
			{
				if (_address_line_1__v != value)
				{
					_address_line_1__v = value;
					RaisePropertyChanged("address_line_1__v");
				}
			}
		}
		private string _address_line_2__v;
		public string address_line_2__v
		{
			get => _address_line_2__v;
			set
			{
				if (_address_line_2__v != value)
				{
					_address_line_2__v = value;
					RaisePropertyChanged("address_line_2__v");
				}
			}
		}
		private string _city__v;
		public string city__v
		{
			get => _city__v;
			set
			{
				if (_city__v != value)
				{
					_city__v = value;
					RaisePropertyChanged("city__v");
				}
			}
		}

		private string _state_province__v;
		public string state_province__v
		{
			get => _state_province__v;
			set
			{
				if (_state_province__v != value)
				{
					_state_province__v = value;
					RaisePropertyChanged("state_province__v");
				}
			}
		}

		private string _zip__v;
		public string zip__v
		{
			get => _zip__v;
			set
			{
				if (_zip__v != value)
				{
					_zip__v = value;
					RaisePropertyChanged("zip__v");
				}
			}
		}

		private string _country__v;
		public string country__v
		{
			get => _country__v;
			set
			{
				if (_country__v != value)
				{
					_country__v = value;
					RaisePropertyChanged("country__v");
				}
			}
		}

		/// <summary>
		/// Resolved from metadata on every read, and never raised as changed.
		/// </summary>
		public string RecordTypeDeveloperName => MetadataProvider.GetObjectTypeApiNameById(object_type__v, "medical_inquiry_fulfillment_response__v");
	}
}
