 /*
  * Models one sample_inventory_item__v line: a lot and sample with expected and counted quantities
  * and the difference between them. Setting count__v or expected_quantity__v recomputes
  * difference__v as expected minus count, but only when the metadata defines difference__v on that
  * object. The difference__v setter then raises changes for itself and for the formatted
  * DifferenceText. DisplayLot and DifferenceText are read-only views over stored fields, and
  * CompareTo orders items by sample, then lot.
  */
 namespace SeltaVo.Model {
	using System;
	using ReactiveUI.Fody.Helpers; // [Reactive]


	public class MSampleInventoryItem: SObject, IComparable<MSampleInventoryItem>
    {
		public MSampleInventoryItem():base(){
			  SObjName = "sample_inventory_item__v";
		}

        #region Fields

        private string? _lot;

        private string? _lotLookup;

        private string? _sample;

        private string? _u_m__v;

        private DateTime? _expirationDate;

        private long _count;

        private long _expectedQuantity;

        private long _difference;

        private MProduct? _product;

        private string? _inventory;
        #endregion

        #region Properties

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? lot__v
        {
            get => _lot;
            set
            {
                if (_lot != value)
                {
                    _lot = value;
                    RaisePropertyChanged("lot__v");
                    // DisplayLot is computed from _lot, so its change is raised here too, keeping
                    // bindings on it current.
                    RaisePropertyChanged("DisplayLot");
                }
            }
        }

        public string? DisplayLot
        {
            get
            {
                // A lot equal to the marker No_Lot_vod is shown as empty; any other lot, including
                // null or empty, passes through unchanged.
                if (!string.IsNullOrEmpty(_lot) && _lot.Equals("No_Lot_vod"))
                {                    
                    return string.Empty;                    
                }
                else
                {
                    return _lot;
                }                               
            }
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? lot_lookup__v
        {
            get => _lotLookup;
            set => SetProperty(ref _lotLookup, value);
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? sample__v
        {
            get => _sample;
            set => SetProperty( ref _sample, value);
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? u_m__v
        {
            get => _u_m__v;
            set => SetProperty(ref _u_m__v, value);
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public DateTime? expiration_date__v 
        { 
            get => _expirationDate;
            set => SetProperty(ref _expirationDate, value);
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public long count__v {
            get => _count;
            set
            {
                if (_count != value)
                {
                    _count = value;

                    // The difference is updated before count__v raises its own change, so
                    // listeners see the new difference first. For example, expected 10 and count
                    // set to 7 give difference 3, while count 12 gives -2.
                    if (MetadataProvider.GetObjectField("difference__v", "sample_inventory_item__v") != null)
                        this.difference__v = this.expected_quantity__v - _count;

                    RaisePropertyChanged("count__v");
                }
            }
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public long expected_quantity__v
        {
            get => _expectedQuantity;
            set
            {
                if (_expectedQuantity != value)
                {
                    _expectedQuantity = value;

                    // The same rule works from the other side: with count 4, setting expected to 9
                    // gives difference 5.
                    if (MetadataProvider.GetObjectField("difference__v", "sample_inventory_item__v") != null)
                        this.difference__v = _expectedQuantity - this.count__v;

                    RaisePropertyChanged("expected_quantity__v");
                }
            }
        }

        /// <summary>
        /// Field description is not available
        /// </summary>
        public long difference__v { get => _difference;
			set
			{ 
				if(_difference!= value)
				{
					_difference= value;
  					RaisePropertyChanged("difference__v");
  					RaisePropertyChanged("DifferenceText");
  				}
			}
		}

		public string DifferenceText{
			get{
				// Formats with group separators and no decimals in the app's culture, so 1234
				// reads 1,234 where commas group digits, and -3 keeps its sign.
				return _difference.ToString("n0", SeltaVo.Localization.LocalizationUtils.Culture);
			}
		} 

        public MProduct? Product
        {
            get => _product;
            set => SetProperty(ref _product, value);
        }

        public string? inventory_name__v {
			get => _inventory;
			set => SetProperty(ref _inventory, value);
		}

        #endregion

        public int CompareTo(MSampleInventoryItem other)
        {
            // A null own sample or a null other returns -1 and is checked first, so this item
            // sorts before; only after that does a null other sample make this item sort after.
            if (this.sample__v == null || other == null)
            {
                return -1;
            }
            if (other.sample__v == null)
            {
                return 1;
            }

            // Samples compare by ordinal, ignoring case, so "abc" and "ABC" tie and fall through
            // to the lot rule. There a null own lot sorts first, a null other lot sorts after, and
            // otherwise lots compare the same way as samples.
            int comp = String.Compare(sample__v, other.sample__v,
                                      StringComparison.OrdinalIgnoreCase);
            if (comp == 0)
            {
                if (this.lot__v == null)
                    return -1;
                if (other.lot__v == null)
                    return 1;
                return String.Compare(lot__v, other.lot__v,
                                      StringComparison.OrdinalIgnoreCase);
            }
            return comp;
        }

        /// <summary>
        /// Overrides the inherited command so inventory items expose none.
        /// </summary>
        public override CommunityToolkit.Mvvm.Input.RelayCommand? RLItemSelectedCommand => null;
    }
}
