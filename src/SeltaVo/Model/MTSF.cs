/*
 * Holds one tsf__v record as bindable properties whose setters notify only when the value changes.
 * A static helper merges the allowed products of several such records into one set.
 */
using System;
using System.Collections.Generic;

namespace SeltaVo.Model
{
	public class MTSF : SObject
	{
		private string _account;
		private string _address;
		private string _allowedProducts;
		/// <summary>
		/// Starts as an empty string rather than null, as does _route, so it compares equal to ""
		/// before any assignment.
		/// </summary>
		private string _preferredAccount = "";		
		private string _territory_name__v;
		private string _territory__v;
		private int? _YTDactivity;
		private bool _myTarget;
		private string _route = "";		

        public MTSF()
        {
			SObjName = "tsf__v";
        }
        
		public string account__v
		{
			get { return _account; }
			set
			{
				if(_account != value)
				{
					_account = value;
					RaisePropertyChanged("account__v");
				}
			}
		}
		public string address__v
		{
			get { return _address; }
			set
			{
				if(_address != value)
				{
					_address = value;
					RaisePropertyChanged("address__v");
				}
			}
		}
		public string allowed_products__v
		{
			get { return _allowedProducts; }
			set
			{
				if(_allowedProducts != value)
				{
					_allowedProducts = value;
					RaisePropertyChanged("allowed_products__v");
				}
			}
		}
		public string preferred_account__v
		{
			get { return _preferredAccount; }
			set
			{
				if(_preferredAccount != value)
				{
					_preferredAccount = value;
					RaisePropertyChanged("preferred_account__v");
				}
			}
		}
		public string territory_name__v
		{
			get { return _territory_name__v; }
			set
			{
				if(_territory_name__v != value)
				{
					_territory_name__v = value;
					RaisePropertyChanged("territory_name__v");
				}
			}
		}
		public string territory__v
		{
			get { return _territory__v; }
			set
			{
				if(_territory__v != value)
				{
					_territory__v = value;
					RaisePropertyChanged("territory__v");
				}
			}
		}
		public int? ytd_activity__v
		{
			get { return _YTDactivity; }
			set
			{
				if(_YTDactivity != value)
				{
					_YTDactivity = value;
					RaisePropertyChanged("ytd_activity__v");
				}
			}
		}
		public bool my_target__v
		{
			get { return _myTarget; }
			set
			{
				if(_myTarget != value)
				{
					_myTarget = value;
					RaisePropertyChanged("my_target__v");
				}
			}
		}
		public string route__v
		{
			get { return _route; }
			set
			{
				if (_route != value)
				{
					_route = value;
					RaisePropertyChanged("route__v");
				}
			}
		}

		/// <summary>
		/// Returns the distinct product values across all records. A null sequence gives an empty
		/// set, and null records or blank allowed_products__v values are skipped.
		/// </summary>
		public static HashSet<string> GetAllowedProducts(IEnumerable<MTSF> tsfs)
		{
			var allowedProducts = new HashSet<string>();
			if (tsfs == null)
			{
				return allowedProducts;
			}
			foreach (MTSF tsf in tsfs)
			{
				if (string.IsNullOrWhiteSpace(tsf?.allowed_products__v))
				{
					continue;
				}
				// Values are separated by ";;"; empty pieces are dropped and the rest are trimmed.
				// For example, "A;; B;;;;A" splits to "A", "B", "A", and the union leaves {A, B}.
				string[] values = tsf.allowed_products__v.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
				allowedProducts.UnionWith(values);
			}
			return allowedProducts;
		}
	}
}
