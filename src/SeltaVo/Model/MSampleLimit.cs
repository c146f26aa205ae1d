 /*
  * Models one sample_limit__v record holding account, user, account types, product, limit and
  * remaining quantity and amount, and a start and end date. The constants re-expose values
  * declared on ISampleLimit so callers can reach them through the class. Only account__v, user__v
  * and account_types__v raise change events; the rest are plain auto-properties.
  */
 namespace SeltaVo.Model {
	using System;
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MSampleLimit:SObject, ISampleLimit 
      {
		public const string ObjectName = ISampleLimit.ObjectName;
		public const string FieldLimitAmount = ISampleLimit.FieldLimitAmount;

		public MSampleLimit():base(){
			  SObjName = "sample_limit__v";
		}

        private string _account;
		public string account__v 
        {
			get	{return _account;}
			set {
				if (_account != value) {
					_account = value;
  					RaisePropertyChanged("account__v");
  				}
  			}
		}

        private string _user__v;
		public string user__v 
        {
			get	{return _user__v;}
			set {
				if (_user__v != value) {
					_user__v = value;
  					RaisePropertyChanged("user__v");
  				}
  			}
		}

        private string _account_types__v;
		public string account_types__v 
        {
			get	{return _account_types__v;}
			set {
				if (_account_types__v != value) {
					_account_types__v = value;
  					RaisePropertyChanged("account_types__v");
  				}
  			}
		}

		public bool enforce_limit__v { get; set; }

        private long? _remaing_Quantity_vod__c;
		public long? remaining_quantity__v 
        {
			get { 
				// The stored remainder is reported only while limit_quantity__v has a value;
				// without one the getter returns null even after a set, and the setter stores
				// silently.
				return limit_quantity__v.HasValue ? _remaing_Quantity_vod__c : null;
				}
			set {
				_remaing_Quantity_vod__c = value;
  			}
		}

        private decimal? _remaining_amount__v;
		public decimal? remaining_amount__v {
			get {
				// The same rule holds for amounts: this reads null unless limit_amount__v is set.
				return limit_amount__v.HasValue ? _remaining_amount__v : null;
				}
			set {
				_remaining_amount__v = value;
  			}
		}

        public long? limit_quantity__v { get; set; }

        public decimal? limit_amount__v { get; set; }

        public string product__v { get; set; }

		public bool limit_per_call__v { get; set; }

		public string sample_limit_type__v { get; set; }

		public DateTime? start_date__v{get;set;}

		public DateTime? end_date__v{get;set;}

        public string group_id__v { get; set; }

	}
}
