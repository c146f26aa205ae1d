 /*
  * Holds one rule_definition__v record as a bindable model. The constructor names the object, and
  * each property wraps a private backing field. Every setter returns early when the new value
  * equals the stored one, so a repeated assignment fires no change event. Otherwise it stores the
  * value and calls RaisePropertyChanged with the property's own name as a string, which must match
  * the property name exactly for bindings to update.
  */
 namespace SeltaVo.Model {
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MRuleDefinition:SObject 
      {
		/// <summary>
		/// SObjName is assigned after base() has run, so this is the value the instance keeps.
		/// </summary>
		public MRuleDefinition():base(){
			  SObjName = "rule_definition__v";
		}

       
		private string _object;
		public string object__v 
        { 
			get {return _object ;}
			set
			{
				if (_object == value) return;
				_object = value;
  				RaisePropertyChanged("object__v");
  			}
		}

		private string _errorConditionFormula;
		public string error_condition_formula__v 
        { 
			get {return _errorConditionFormula ;}
			set
			{
				if (_errorConditionFormula == value) return;
				_errorConditionFormula = value;
  				RaisePropertyChanged("error_condition_formula__v");
  			}
		}

		private string _displayField;
		public string display_field__v 
        { 
			get {return _displayField ;}
			set
			{
				if (_displayField == value) return;
				_displayField = value;
  				RaisePropertyChanged("display_field__v");
  			}
		}

		private string _masterMessage;
		public string master_message__v 
        { 
			get {return _masterMessage ;}
			set
			{
				if (_masterMessage == value) return;
				_masterMessage = value;
  				RaisePropertyChanged("master_message__v");
  			}
		}

		private bool _supported;
		public bool supported__v 
        { 
			get {return _supported ;}
			set
			{
				if (_supported == value) return;
				_supported = value;
  				RaisePropertyChanged("supported__v");
  			}
		}

		private bool _active;
		public bool active__v 
        { 
			get {return _active ;}
			set
			{
				if (_active == value) return;
				_active = value;
  				RaisePropertyChanged("active__v");
  			}
		}

		private string _cRC;
		public string crc__v 
        { 
			get {return _cRC ;}
			set
			{
				if (_cRC == value) return;
				_cRC = value;
  				RaisePropertyChanged("crc__v");
  			}
		}

		private string _vExternalId;
		public string vexternal_id__v 
        { 
			get {return _vExternalId ;}
			set
			{
				if (_vExternalId == value) return;
				_vExternalId = value;
  				RaisePropertyChanged("vexternal_id__v");
  			}
		}

		/// <summary>
		/// For a nullable int, == is true for two nulls, so setting null over null raises nothing,
		/// while null against any number raises a change.
		/// </summary>
		private int? _order__v;
		public int? order__v 
        { 
			get {return _order__v ;}
			set
			{
				if (_order__v == value) return;
				_order__v = value;
  				RaisePropertyChanged("order__v");
  			}
		}
 
   }
}
