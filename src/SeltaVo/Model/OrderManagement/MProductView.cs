/*
 * Models a product view record with change-notified filter criteria, sharing group and active
 * flag. The constructor sets SObjName to a literal, and each setter raises a property change only
 * when the value differs. active__v starts false, so setting false on a new instance raises
 * nothing.
 */
namespace SeltaVo.Model.OrderManagement
{
	public class MProductView : SObject
	{
		public MProductView () : base()
		{
			this.SObjName = "product_view__v";
		}

		#region Properties        
		private string _filterCriteria;
		public string filter_criteria__v
		{
			get
			{
				return this._filterCriteria;
			}
			set
			{
				if (_filterCriteria != value)
				{
					_filterCriteria = value;
					RaisePropertyChanged(PRODUCT_VIEW.FILTER_CRITERIA.NAME);
				}
			}
		}


		private string _sharingGroup;
		public string sharing_group__v
		{
			get
			{
				return this._sharingGroup;
			}
			set
			{
				if (_sharingGroup != value)
				{
					_sharingGroup = value;
					RaisePropertyChanged(PRODUCT_VIEW.SHARING_GROUP.NAME);
				}
			}
		}

		private bool _active; 
		public bool active__v
		{
			get
			{
				return this._active;
			}
			set
			{
				if (_active != value)
				{
					_active = value;
					RaisePropertyChanged(PRODUCT_VIEW.ACTIVE.NAME);
				}
			}
		}
		#endregion
	}
}
