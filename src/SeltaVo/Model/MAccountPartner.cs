/*
 * Represents an account partner record stored as "account_partner__v", linking an account to a
 * contract, a wholesaler, an order type, a priority and a default flag. Two shared sentinel
 * instances with empty ids supply "none" and "all" entries, named from the message catalog. These
 * records can never be deleted but are always editable, whatever the base rules say, and ToString
 * shows the record's name. Each setter raises a change notification only when the value differs.
 */
using System;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
	public class MAccountPartner : SObject
	{
		private string _account__v;
		private string _account_partner_id__v;
		private string _contract__v;
		private string _wholesaler_account_id__v;
		private bool _default__v;
		private string _order_type__v;
		private int? _priority__v;
		private string _wholesaler__v;

		/// <summary>
		/// ApiName holds the same text that the constructor assigns to SObjName.
		/// </summary>
		public const string ApiName = "account_partner__v";
		public const string FieldName = "name__v";

		public MAccountPartner() : base()
		{
			base.SObjName = "account_partner__v";
		}
		/// <summary>
		/// Both sentinels are built once, when the type initializes, so their names use the message
		/// strings in effect at that moment.
		/// </summary>
		public static MAccountPartner AccountNone = new MAccountPartner() { id = string.Empty, name__v = MessageManager.StringNone };
		/// <summary>
		/// "All" is the fallback text when the catalog lacks the entry. Both sentinels have an
		/// empty id, so telling them apart takes a reference or name comparison, not an id
		/// comparison.
		/// </summary>
		public static MAccountPartner AccountAll = new MAccountPartner() { id = string.Empty, name__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All") };

		/// <summary>
		/// Always false, overriding whatever the base class would decide.
		/// </summary>
		public override bool IsDeleteable()
		{
			return false;
		}

		/// <summary>
		/// Always true, with no permission or calculated check, unlike MAccountPlan.
		/// </summary>
		public override bool IsEditable()
		{
			return true;
		}

		public override String ToString()
		{
			return this.name__v;
		}

		public string account__v
		{
			get
			{
				return _account__v;
			}
			set
			{
				if (!string.Equals(_account__v, value, StringComparison.Ordinal))
				{
					_account__v = value;
					base.RaisePropertyChanged("account__v");
				}
			}
		}

		public string account_partner_id__v
		{
			get
			{
				return _account_partner_id__v;
			}
			set
			{
				if (!string.Equals(_account_partner_id__v, value, StringComparison.Ordinal))
				{
					_account_partner_id__v = value;
					base.RaisePropertyChanged("account_partner_id__v");
				}
			}
		}

		public string contract__v
		{
			get
			{
				return _contract__v;
			}
			set
			{
				if (!string.Equals(_contract__v, value, StringComparison.Ordinal))
				{
					_contract__v = value;
					base.RaisePropertyChanged("contract__v");
				}
			}
		}

		public string wholesaler_account_id__v
		{
			get
			{
				return _wholesaler_account_id__v;
			}
			set
			{
				if (!string.Equals(_wholesaler_account_id__v, value, StringComparison.Ordinal))
				{
					_wholesaler_account_id__v = value;
					base.RaisePropertyChanged("Wholesaler_Account_ID_vod__c");
				}
			}
		}

		public bool default__v
		{
			get
			{
				return _default__v;
			}
			set
			{
				if (_default__v != value)
				{
					_default__v = value;
					base.RaisePropertyChanged("default__v");
				}
			}
		}

		public string order_type__v
		{
			get
			{
				return _order_type__v;
			}
			set
			{
				if (!string.Equals(_order_type__v, value, StringComparison.Ordinal))
				{
					_order_type__v = value;
					base.RaisePropertyChanged("order_type__v");
				}
			}
		}

		public int? priority__v
		{
			get
			{
				return _priority__v;
			}
			set
			{
				// Nullable int comparison: null to 0 is a change, while null to null is not.
				if (_priority__v != value)
				{
					_priority__v = value;
					base.RaisePropertyChanged("priority__v");
				}
			}
		}

		public string wholesaler__v
		{
			get
			{
				return _wholesaler__v;
			}
			set
			{
				if (!string.Equals(_wholesaler__v, value, StringComparison.Ordinal))
				{
					_wholesaler__v = value;
					base.RaisePropertyChanged("wholesaler__v");
				}
			}
		}
	}
}
