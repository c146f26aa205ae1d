/*
 * Models a metric configuration record as an observable SObject holding two decimal thresholds, a
 * display order, a metric type, detail topic and group settings, available values and a product.
 * Each __v setter raises a notification named after its field only on a real change. ReadOnly is a
 * plain auto-property outside that scheme, so changing it notifies no binding.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    public class MMetricConfiguration : SObject
    {
		public MMetricConfiguration()
		{
			SObjName = "metric_configuration__v";
		}

		/// <summary>
		/// Not one of the record's __v fields. It holds no backing state beyond the auto-property
		/// and raises no notification.
		/// </summary>
		public bool ReadOnly { get; set; }

		/// <summary>
		/// A decimal that defaults to 0. Since the setter notifies only on change, assigning 0 to a
		/// new instance raises nothing.
		/// </summary>
		private decimal _red_yellow__v;
		public decimal red_yellow__v
		{
			get => _red_yellow__v;
			set
			{
				if (_red_yellow__v != value)
				{
					_red_yellow__v = value; RaisePropertyChanged("red_yellow__v");
				}
			}
		}

		private int _displayOrder;
		public int display_order__v
		{
			get => _displayOrder;
			set
			{
				if (_displayOrder != value)
				{
					_displayOrder = value; RaisePropertyChanged("display_order__v");
				}
			}
		}

		/// <summary>
		/// Also defaults to 0, and nothing here checks its ordering against red_yellow__v.
		/// </summary>
		private decimal _yellow_green__v;
		public decimal yellow_green__v
		{
			get => _yellow_green__v;
			set
			{
				if (_yellow_green__v != value)
				{
					_yellow_green__v = value; RaisePropertyChanged("yellow_green__v");
				}
			}
		}

		private string _metric_type__v;
		public string metric_type__v
		{
			get => _metric_type__v;
			set
			{
				if (_metric_type__v != value)
				{
					_metric_type__v = value; RaisePropertyChanged("metric_type__v");
				}
			}
		}

		private bool _detail_topic__v;
		public bool detail_topic__v
		{
			get => _detail_topic__v;
			set
			{
				if (_detail_topic__v != value)
				{
					_detail_topic__v = value; RaisePropertyChanged("detail_topic__v");
				}
			}
		}

		private string _detail_group__v;
		public string detail_group__v
		{
			get => _detail_group__v;
			set
			{
				if (_detail_group__v != value)
				{
					_detail_group__v = value; RaisePropertyChanged("detail_group__v");
				}
			}
		}

		/// <summary>
		/// Held as a single string, with no splitting or parsing in this class.
		/// </summary>
		private string _available_values__v;
		public string available_values__v
		{
			get => _available_values__v;
			set
			{
				if (_available_values__v != value)
				{
					_available_values__v = value; RaisePropertyChanged("available_values__v");
				}
			}
		}

		private string _product__v;
		public string product__v
		{
			get => _product__v;
			set
			{
				if (_product__v != value)
				{
					_product__v = value; RaisePropertyChanged("product__v");
				}
			}
		}
	}
}
