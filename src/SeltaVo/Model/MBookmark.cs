/*
 * Holds the display configuration, filter criteria and sort definition of a bookmark__v record as
 * string properties on an SObject.
 */
namespace SeltaVo.Model
{
	public class MBookmark : SObject
	{
		public MBookmark()
		{
			this.SObjName = "bookmark__v";
		}

        private string _display_Configuration_vod;
		public string display_configuration__v
		{
			get { return _display_Configuration_vod; }
			// Assigns the value and then calls RaisePropertyChanged on every set, even when the
			// value is unchanged; the two setters below follow the same pattern.
			set
			{
                _display_Configuration_vod = value;
                this.RaisePropertyChanged("display_configuration__v");
            }
		}

		private string _filter_Criteria_vod;
		public string filter_criteria__v
		{
			get { return _filter_Criteria_vod; }
			set
			{
                _filter_Criteria_vod = value;
                this.RaisePropertyChanged("filter_criteria__v");
            }
		}

		private string _sort_Definition_vod;
		public string sort_definition__v
		{
			get { return _sort_Definition_vod; }
			set
			{
                _sort_Definition_vod = value;
                this.RaisePropertyChanged("sort_definition__v");
            }
		}
    }
}
