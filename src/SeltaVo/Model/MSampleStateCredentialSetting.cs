 /*
  * Models one samples_state_credential_settings__v record: credential, state or province, country,
  * allowed schedules, restricted products and whether a collaborative relationship is required.
  * Every setter goes through the inherited SetProperty helper, and CompareTo lets lists of these
  * settings be sorted by external id.
  */
 namespace SeltaVo.Model {
	using System;
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MSampleStateCredentialSetting:SObject , IComparable<MSampleStateCredentialSetting>
    {
		public MSampleStateCredentialSetting():base(){
			  SObjName = "samples_state_credential_settings__v";
		}


        private string _allowed_schedules__v;
		
        public string allowed_schedules__v 
        { 
			get {return _allowed_schedules__v ;}
			set => SetProperty(ref _allowed_schedules__v, value);
		}

		private string _credential__v;
		
        public string credential__v 
        { 
			get {return _credential__v ;}
			set => SetProperty(ref _credential__v, value);
		}

		private string _external_id__v;
		
        public string external_id__v 
        { 
			get {return _external_id__v ;}
			set => SetProperty(ref _external_id__v, value);
		}

		private string _state_province__v;
		
        public string state_province__v 
        { 
			get {return _state_province__v ;}
			set => SetProperty(ref _state_province__v, value);
		}

		private string _restricted_products__v;
		
        public string restricted_products__v 
        { 
			get {return _restricted_products__v ;}
			set => SetProperty(ref _restricted_products__v, value);
		}

		private string _country__v;
		
        public string country__v 
        { 
			get {return _country__v ;}
			set => SetProperty(ref _country__v, value);
		}

		private bool _collaborative_relationship_required__v;

        public bool collaborative_relationship_required__v
        {
            get { return _collaborative_relationship_required__v; }
            set => SetProperty(ref _collaborative_relationship_required__v, value);
        }

        /// <summary>
        /// Orders by external id ignoring case. A null own id or a null other sorts first, checked
        /// before the other's id, and two null ids compare equal; a null other id sorts after.
        /// </summary>
        public int CompareTo(MSampleStateCredentialSetting other)
        {
            // A null other returns 1, so this instance sorts after it.
            if (other == null)
            {
                return 1;
            }
            if (this.external_id__v == null)
            {
                // Two null ids compare equal, and a null own id sorts before a set one.
                return other.external_id__v == null ? 0 : -1;
            }
            if (other.external_id__v == null)
            {
                return 1;
            }

            // In this ordinal comparison that ignores case, "ca" and "CA" are equal, and other
            // characters order by their ordinal values, not by culture rules.
            return String.Compare(
                external_id__v, other.external_id__v, StringComparison.OrdinalIgnoreCase);
        }

    }
}
