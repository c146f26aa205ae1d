/*
 * Models a medical inquiry record as an observable SObject whose settable fields mostly raise a
 * change notification, named after the field, when their value changes. The status, the lock flag
 * and the signature date together decide whether the record can be deleted, and the submitted
 * status alone blocks editing before the base rules are consulted. Signing goes through SignNow or
 * SignRemote, which always write the signature text but set the date, disclaimer and
 * remote-capture fields only for a non-blank value, while ClearSignature resets the signature
 * fields. Cloning takes a memberwise copy before handing it to the base, and FieldsToNotClone
 * keeps the status out of clones.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
	public class MMedicalInquiry : SObject
	{
		/// <summary>
		/// sObjectName and OBJECTNAME hold the same object name, so callers using either get the
		/// same string.
		/// </summary>
		public const string sObjectName = "medical_inquiry__v";
		public const string OBJECTNAME = "medical_inquiry__v";
		/// <summary>
		/// Holds the name of a field, not of an object.
		/// </summary>
		public const string OBJECTTYPE = "object_type__v";

		public MMedicalInquiry()
		{
			// Sets the same object name that the constants hold.
			SObjName = "medical_inquiry__v";
		}

		/// <summary>
		/// Runs three checks in order, and any one of them refuses deletion: a submitted status, a
		/// set lock, or any signature date. For example, an unlocked draft that was signed still
		/// cannot be deleted. A null status fails the first comparison and falls through to the
		/// other checks.
		/// </summary>
		public override bool IsDeleteable()
		{
			if (medical_inquiry_status__v == "submitted__v")
			{
				return false;
			}

			if (lock__v)
			{
				return false;
			}

			if (signature_date__v != null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the same test as the first check in IsDeleteable but guards against null first, so
		/// a null status returns false.
		/// </summary>
		public bool IsSubmitted()
		{
			if (medical_inquiry_status__v != null && medical_inquiry_status__v.Equals("submitted__v"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so reference-typed fields such as address__v are
		/// shared between the original and the clone. The copy replaces whatever the caller passed
		/// in and is then handed to the base DeepCopy.
		/// </summary>
		public override void DeepCopy(ref SObject clone)
		{
			if (clone == null)
			{
				clone = new MMedicalInquiry();
			}
			clone = MemberwiseClone() as MMedicalInquiry;
			base.DeepCopy(ref clone);
		}

		#region Fields

		private string _account;

		/// <summary>
		/// Like most setters here, it compares with != (ordinal for strings) and notifies only on a
		/// real change, so assigning the same value again raises nothing.
		/// </summary>
		public string account__v
		{
			get => _account;
			set
			{
				if (_account != value)
				{
					_account = value; RaisePropertyChanged("account__v");
				}
			}
		}

		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		private string _deliveryMethod = "";

		public string delivery_method__v
		{
			get => _deliveryMethod;
			set
			{
				if (_deliveryMethod != value)
				{
					_deliveryMethod = value; RaisePropertyChanged("delivery_method__v");
				}
			}
		}

		/// <summary>
		/// Plain auto-property, so assigning it raises no change notification.
		/// </summary>
		public string entity_reference_id__v { get; set; }

		private string _phoneNumber;

		public string phone_number__v
		{
			get => _phoneNumber;
			set
			{
				if (_phoneNumber != value)
				{
					_phoneNumber = value; RaisePropertyChanged("phone_number__v");
				}
			}
		}
		private string _faxNumber;

		public string fax_number__v
		{
			get => _faxNumber;
			set
			{
				if (_faxNumber != value)
				{
					_faxNumber = value; RaisePropertyChanged("fax_number__v");
				}
			}
		}
		private string _email;


		public string email__v
		{
			get => _email;
			set
			{
				if (_email != value)
				{
					_email = value; RaisePropertyChanged("email__v");
				}
			}
		}

		/// <summary>
		/// Read by IsDeleteable, where any true value blocks deletion. Being an auto-property, it
		/// raises no change notification.
		/// </summary>
		public bool lock__v { get; set; }

		public bool previously_submitted__v { get; set; }

		public bool submitted_by_mobile__v { get; set; }

		private MAddress _address;

		public MAddress address__v
		{
			get => _address;
			set
			{
				if (_address != value)
				{
					_address = value;
					RaisePropertyChanged("address__v");
				}
			}
		}

		private string _status;

		/// <summary>
		/// Read by IsSubmitted and IsDeleteable, and listed in FieldsToNotClone.
		/// </summary>
		public string medical_inquiry_status__v
		{
			get => _status;
			set
			{
				if (_status != value)
				{
					_status = value;
					RaisePropertyChanged("medical_inquiry_status__v");
				}
			}
		}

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

		private string _city;

		public string city__v
		{
			get => _city;
			set
			{
				if (_city != value)
				{
					_city = value;
					RaisePropertyChanged("city__v");
				}
			}
		}


		private string _state;

		public string state_province__v
		{
			get => _state;
			set
			{
				if (_state != value)
				{
					_state = value;
					RaisePropertyChanged("state_province__v");
				}
			}
		}

		/// <summary>
		/// Recomputed on every read by looking up the picklist label for the stored state value
		/// under this object's state field.
		/// </summary>
		public string StateProvinceLabel => MetadataProvider.GetPicklistLabel(this.state_province__v, "medical_inquiry__v", "state_province__v");


		private string _zip;

		public string zip__v
		{
			get => _zip;
			set
			{
				if (_zip != value)
				{
					_zip = value;
					RaisePropertyChanged("zip__v");
				}
			}
		}

		private string _country;

		public string country__v
		{
			get => _country;
			set
			{
				if (_country != value)
				{
					_country = value;
					RaisePropertyChanged("country__v");
				}
			}
		}

		private string _groupIdentifier;

		public string group_identifier__v
		{
			get => _groupIdentifier;
			set
			{
				if (_groupIdentifier != value)
				{
					_groupIdentifier = value;
					RaisePropertyChanged("group_identifier__v");
				}
			}
		}

		public int group_count__v { get; set; }

		private string _inquiryText;

		public string inquiry_text__v
		{
			get => _inquiryText;
			set
			{
				if (_inquiryText != value)
				{
					_inquiryText = value;
					RaisePropertyChanged("inquiry_text__v");
				}
			}
		}


		private string _call2__v;

		/// <summary>
		/// Raises the notification on every assignment, even when the value is unchanged.
		/// </summary>
		public string call2__v
		{
			get => _call2__v;
			set
			{
				_call2__v = value;
				RaisePropertyChanged("call2__v");
			}
		}



		private string _product__v;

		public string product__v
		{
			get => _product__v;
			set
			{
				_product__v = value;
			}
		}

		private string _assign_to_user__v;

		public string assign_to_user__v
		{
			get => _assign_to_user__v;
			set
			{
				if (_assign_to_user__v != value)
				{
					_assign_to_user__v = value;
					RaisePropertyChanged("assign_to_user__v");
				}
			}
		}

		private string _assign_to_queue__v;

		public string assign_to_queue__v
		{
			get => _assign_to_queue__v;
			set
			{
				if (_assign_to_queue__v != value)
				{
					_assign_to_queue__v = value;
					RaisePropertyChanged("assign_to_queue__v");
				}
			}
		}

		private bool _rushDelivery;

		public bool rush_delivery__v
		{
			get => _rushDelivery;
			set
			{
				if (_rushDelivery != value)
				{
					_rushDelivery = value;
					RaisePropertyChanged("rush_delivery__v");
				}
			}
		}

		public string fulfillment_status__v { get; set; }
		public bool fulfillment_created__v { get; set; }

		/// <summary>
		/// Any non-null value makes IsDeleteable return false.
		/// </summary>
		private DateTime? _signatureDate;

		public DateTime? signature_date__v
		{
			get => _signatureDate;
			set
			{
				if (_signatureDate != value)
				{
					_signatureDate = value; RaisePropertyChanged("signature_date__v");
				}
			}
		}

		private string _signature;

		public string signature__v
		{
			get => _signature;
			set
			{
				if (_signature != value)
				{
					_signature = value; RaisePropertyChanged("signature__v");
				}
			}
		}

		private bool _signature_captured_remotely__v = false;

		public bool signature_captured_remotely__v
		{
			get => _signature_captured_remotely__v;
			set
			{
				// Goes through the base SetProperty helper instead of the explicit
				// compare-and-raise pattern used by the other setters.
				SetProperty(ref _signature_captured_remotely__v, value);
			}
		}

		private string _remote_signature_attendee_name__v;

		public string remote_signature_attendee_name__v
		{
			get => _remote_signature_attendee_name__v;
			set
			{
				SetProperty(ref _remote_signature_attendee_name__v, value);
			}
		}



		private string _disclaimer;
		public string disclaimer__v
		{
			get => _disclaimer;
			set
			{
				if (_disclaimer != value)
				{
					_disclaimer = value;
				}
			}
		}



		private bool _requestReceipt;
		public bool request_receipt__v
		{
			get => _requestReceipt;
			set
			{
				if (_requestReceipt != value)
				{
					_requestReceipt = value; RaisePropertyChanged("request_receipt__v");
				}
			}
		}

		private string _receipt_email__v;
		public string receipt_email__v
		{
			get => _receipt_email__v;
			set
			{
				if (_receipt_email__v != value)
				{
					_receipt_email__v = value; RaisePropertyChanged("receipt_email__v");
				}
			}
		}

		/// <summary>
		/// Resets the date, the signature text, the remote flag and the attendee name, and leaves
		/// disclaimer__v as it was. Each setter raises its own notification only if its value
		/// changes. Once the date is null, it no longer blocks IsDeleteable.
		/// </summary>
		public void ClearSignature()
		{
			signature_date__v = null;
			signature__v = null;
			signature_captured_remotely__v = false;
			remote_signature_attendee_name__v = null;
		}

		/// <summary>
		/// The signature text is written even when blank, but the other fields change only for a
		/// non-blank value. For example, SignNow("  ", d) stores "  " and keeps any earlier date
		/// and disclaimer. For a real value it stamps the local DateTime.Now and clears any
		/// remote-capture data.
		/// </summary>
		public void SignNow(string signValue, string disclaimer)
		{
			signature__v = signValue;

			if (!string.IsNullOrWhiteSpace(signValue))
			{
				signature_date__v = DateTime.Now;
				disclaimer__v = disclaimer;
				signature_captured_remotely__v = false;
				remote_signature_attendee_name__v = null;
			}
		}

		/// <summary>
		/// Mirrors SignNow, but the caller supplies the signing time and the signee's name, and the
		/// signature is flagged as captured remotely.
		/// </summary>
		public void SignRemote(string signValue, string disclaimer, DateTime signDateTime, string signeeName)
		{
			signature__v = signValue;

			if (!string.IsNullOrWhiteSpace(signValue))
			{
				signature_date__v = signDateTime;
				disclaimer__v = disclaimer;
				signature_captured_remotely__v = true;
				remote_signature_attendee_name__v = signeeName;
			}
		}

		/// <summary>
		/// Extends the base set with the status field. HashSet.Add ignores a duplicate, so the name
		/// appears only once even if the base already lists it.
		/// </summary>
		public override HashSet<string> FieldsToNotClone
		{
			get
			{
				HashSet<string> fieldsToNotClone = base.FieldsToNotClone;
				fieldsToNotClone.Add("medical_inquiry_status__v");
				return fieldsToNotClone;
			}
		}

		#endregion

		/// <summary>
		/// A submitted inquiry is never editable. Otherwise the decision falls to the base rules.
		/// </summary>
		public override bool IsEditable()
		{
			if (IsSubmitted())
				return false;

			return base.IsEditable();
		}
	}
}
