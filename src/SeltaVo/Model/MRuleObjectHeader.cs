 /*
  * Bindable model for one rule_object_header__v record, built like the other rule models: each
  * setter ignores an equal value and otherwise stores it and raises a change named after the
  * property. It also extends the inherited FieldsToNotClone set by adding the header's status
  * field.
  */
 namespace SeltaVo.Model {
	using System.Collections.Generic;
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MRuleObjectHeader:SObject 
      {
		public MRuleObjectHeader():base(){
			  SObjName = "rule_object_header__v";
		}

       
		private string _status;
		public string rule_object_header_status__v 
        { 
			get {return _status ;}
			set
			{
				if (_status == value) return;
				_status = value;
  				RaisePropertyChanged("rule_object_header_status__v");
  			}
		}

		private int _numberValidationnRules;
		public int number_validation_rules__v 
        { 
			get {return _numberValidationnRules ;}
			set
			{
				if (_numberValidationnRules == value) return;
				_numberValidationnRules = value;
  				RaisePropertyChanged("number_validation_rules__v");
  			}
		}

		private string _devices;
		public string devices__v 
        { 
			get {return _devices ;}
			set
			{
				if (_devices == value) return;
				_devices = value;
  				RaisePropertyChanged("devices__v");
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

		private string _predicate__v;
		public string predicate__v 
        { 
			get {return _predicate__v ;}
			set
			{
				if (_predicate__v == value) return;
				_predicate__v = value;
  				RaisePropertyChanged("predicate__v");
  			}
		}


        public override HashSet<string> FieldsToNotClone{
			get{
				var fieldsToNotClone = base.FieldsToNotClone;
				// HashSet.Add ignores a name already present, so this line has no effect if the
				// base set already holds the status field.
				fieldsToNotClone.Add("rule_object_header_status__v");
				return fieldsToNotClone;	
			}
		}
 
   }
}
