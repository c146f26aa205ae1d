/*
 * Models a fulfillment record tied to a medical inquiry as an observable SObject, with address,
 * contact, delivery and assignment fields. Editing is refused for a completed status or when an
 * owner is set and differs from the current user's id, and only then is the base rule consulted.
 * AccountName and InitiatedByName read display names from the References map, and
 * RecordTypeDeveloperName resolves the object type through metadata on each read. The ShowLongName
 * command opens an unanimated flyout next to a button, showing the text held in that button's Tag.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
	public class MMedicalInquiryFulfillment : SObject
	{
		public MMedicalInquiryFulfillment()
		{
			SObjName = "medical_inquiry_fulfillment__v";
		}

		// Column names of the fulfillment record, read by name in select lists.
		public static class Fields
		{
			public const string id = "id";
			public const string name__v = "name__v";
			public const string account__v = "account__v";
			public const string object_type__v = "object_type__v";
			public const string address_line_1__v = "address_line_1__v";
			public const string address_line_2__v = "address_line_2__v";
			public const string city__v = "city__v";
			public const string state_province__v = "state_province__v";
			public const string zip__v = "zip__v";
			public const string country__v = "country__v";
			public const string email__v = "email__v";
			public const string fax_number__v = "fax_number__v";
			public const string phone_number__v = "phone_number__v";
		}

		#region Fields

		private string _account;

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
		/// Starts as an empty string. Its setter stores a changed value without raising a
		/// notification.
		/// </summary>
		private string _deliveryMethod = "";

		public string delivery_method__v
		{
			get => _deliveryMethod;
			set
			{
				if (_deliveryMethod != value)
				{
					_deliveryMethod = value;
				}
			}
		}

		/// <summary>
		/// This and the next three auto-properties raise no change notification when set.
		/// </summary>
		public string entity_reference_id__v { get; set; }

		public string initiated_by__v { get; set; }

		public DateTime? initiated_datetime__v { get; set; }

		public string account_display_name__v { get; set; }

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
		/// The value "completed__v" makes IsEditable return false. The field is also listed in
		/// FieldsToNotClone.
		/// </summary>
		public string medical_inquiry_fulfillment_status__v
		{
			get => _status;
			set
			{
				if (_status != value)
				{
					_status = value;
					RaisePropertyChanged("medical_inquiry_fulfillment_status__v");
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


		private string _call__v;

		/// <summary>
		/// Raises the notification on every assignment, with no equality check.
		/// </summary>
		public string call__v
		{
			get => _call__v;
			set
			{
				_call__v = value;
				RaisePropertyChanged("call__v");
			}
		}

		private string _medical_inquiry__v;

		/// <summary>
		/// Holds the linked inquiry's value and raises the notification on every assignment.
		/// </summary>
		public string medical_inquiry__v
		{
			get => _medical_inquiry__v;
			set
			{
				_medical_inquiry__v = value;
				RaisePropertyChanged("medical_inquiry__v");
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
					RaisePropertyChanged("Rush_Delivery_vod_c");
				}
			}
		}

		private string _product;
		public string product__v
		{
			get => _product;
			set
			{
				_product = value;
				RaisePropertyChanged("Product_vod_c");
			}
		}

		private string _assign_to_user;
		/// <summary>
		/// Backed by _assign_to_user. It stores and notifies on every assignment.
		/// </summary>
		public string assigned_to__v
		{
			get => _assign_to_user;
			set
			{
				_assign_to_user = value;
				RaisePropertyChanged("assigned_to__v");
			}
		}

		/// <summary>
		/// Checks for the "account__vr" key before indexing, so a missing reference yields an empty
		/// string instead of an exception.
		/// </summary>
		public string AccountName
		{
			get
			{
				if (this.References.ContainsKey("account__vr")) return this.References["account__vr"].name__v;
				return string.Empty;
			}
		}

		/// <summary>
		/// Same lookup pattern as AccountName, using the "initiated_by__vr" key.
		/// </summary>
		public string InitiatedByName
		{
			get
			{
				if (this.References.ContainsKey("initiated_by__vr")) return this.References["initiated_by__vr"].name__v;
				return string.Empty;
			}
		}

		/// <summary>
		/// A completed status blocks editing first. Then, if an owner is set, it must equal the
		/// current user's id: with owner "A" and user "B" the result is false. If GetUserInfo
		/// returns null, ?. yields null, Equals fails, and the record is not editable. A null owner
		/// skips this check and defers to the base rule.
		/// </summary>
		public override bool IsEditable()
		{
			if (medical_inquiry_fulfillment_status__v == "completed__v")
				return false;

			if (ownerid__v != null)
				if (!ownerid__v.Equals(MetadataProvider.GetUserInfo()?.userId))
					return false;

			return base.IsEditable();
		}

		/// <summary>
		/// Not cached: metadata is queried with the object type id on every read.
		/// </summary>
		public string RecordTypeDeveloperName => MetadataProvider.GetObjectTypeApiNameById(object_type__v, "medical_inquiry_fulfillment__v");


		private bool _accountNameHasOverflow;
		/// <summary>
		/// Set from outside this class and notified under its own property name via nameof.
		/// </summary>
		public bool AccountNameHasOverflow
		{
			get => _accountNameHasOverflow;
			set
			{
				if (_accountNameHasOverflow != value)
				{
					_accountNameHasOverflow = value;
					RaisePropertyChanged(nameof(AccountNameHasOverflow));
				}
			}
		}

		private bool _productNameHasOverflow;
		public bool ProductNameHasOverflow
		{
			get => _productNameHasOverflow;
			set
			{
				if (_productNameHasOverflow != value)
				{
					_productNameHasOverflow = value;
					RaisePropertyChanged(nameof(ProductNameHasOverflow));
				}
			}
		}

		/// <summary>
		/// Adds the fulfillment status to the base exclusion set. A duplicate is ignored by
		/// HashSet.Add.
		/// </summary>
		public override HashSet<string> FieldsToNotClone
		{
			get
			{
				HashSet<string> fieldsToNotClone = base.FieldsToNotClone;
				fieldsToNotClone.Add("medical_inquiry_fulfillment_status__v");
				return fieldsToNotClone;
			}
		}

		/// <summary>
		/// Expression-bodied, so every read builds a new RelayCommand.
		/// </summary>
		public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ShowLongName => new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnShowLongName);

		/// <summary>
		/// The Tag is read with as, so a non-string Tag shows an empty text block. Both styles are
		/// looked up from application resources by key and cast with as, giving null for a value of
		/// the wrong type. Open and close animations are turned off, and the flyout is anchored to
		/// the button that was passed in.
		/// </summary>
		private void OnShowLongName(Microsoft.UI.Xaml.Controls.Button btn)
		{
			Microsoft.UI.Xaml.Controls.TextBlock tb = new Microsoft.UI.Xaml.Controls.TextBlock
			{
				Text = btn.Tag as string,
				Style = Microsoft.UI.Xaml.Application.Current.Resources["SunriseFlyoutSubText"] as Microsoft.UI.Xaml.Style
			};

			Flyout flyout = new Microsoft.UI.Xaml.Controls.Flyout
			{
				AreOpenCloseAnimationsEnabled = false,
				FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseLongNameFlyoutStyle"] as Microsoft.UI.Xaml.Style,
				Content = tb
			};

			flyout.ShowAt(btn);
		}
		#endregion
	}

}
