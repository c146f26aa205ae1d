 /*
  * Models one scientific_interest__v record holding product, detail group, interest category,
  * country code, an active flag and a nullable expiration duration. Each setter goes through the
  * inherited SetProperty helper, and ToString returns the inherited Name, so the object shows by
  * name wherever it is turned into text.
  */
 namespace SeltaVo.Model {
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MScientificInterest:SObject 
      {
		public MScientificInterest():base(){
			  SObjName = "scientific_interest__v";
		}

        private string _product__v;
		
        public string product__v 
        { 
			get {return _product__v ;}
			set => SetProperty(ref _product__v, value);
		}

		private string _detail_group__v;
		
        public string detail_group__v 
        { 
			get {return _detail_group__v ;}
			set => SetProperty(ref _detail_group__v, value);
		}

		private bool _active__v;
		
        public bool active__v 
        { 
			get {return _active__v ;}
			set => SetProperty(ref _active__v, value);
		}

		private int? _di_expiration_duration__v;
		
        public int? di_expiration_duration__v 
        { 
			get {return _di_expiration_duration__v ;}
			set => SetProperty(ref _di_expiration_duration__v, value);
		}

		private string _country_code__v;
		
        public string country_code__v 
        { 
			get {return _country_code__v ;}
			set => SetProperty(ref _country_code__v, value);
		}

		private string _interest_category__v;
		
        public string interest_category__v 
        { 
			get {return _interest_category__v ;}
			set => SetProperty(ref _interest_category__v, value);
		}

        public override string ToString()
        {
            // A null Name makes ToString return null.
            return Name;
        }
    }
}
