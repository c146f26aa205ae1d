 /*
  * Bindable model for one rule_message_translation__v record, whose constructor sets SObjName to
  * that object name after base() runs. Each string setter stores its backing field only when the
  * value differs by ==, then raises a change named after the property, so re-assigning the same
  * text leaves listeners quiet.
  */
 namespace SeltaVo.Model {
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MRuleMessageTranslation:SObject 
      {
		public MRuleMessageTranslation():base(){
			  SObjName = "rule_message_translation__v";
		}

       
		private string _ruleDefinition;
		public string rule_definition__v 
        { 
			get {return _ruleDefinition ;}
			set
			{
				if (_ruleDefinition == value) return;
				_ruleDefinition = value;
  				RaisePropertyChanged("rule_definition__v");
  			}
		}

		private string _language;
		public string language__v 
        { 
			get {return _language ;}
			set
			{
				if (_language == value) return;
				_language = value;
  				RaisePropertyChanged("language__v");
  			}
		}

		private string _messageTranslation;
		public string message_translation__v 
        { 
			get {return _messageTranslation ;}
			set
			{
				if (_messageTranslation == value) return;
				_messageTranslation = value;
  				RaisePropertyChanged("message_translation__v");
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
 
   }
}
