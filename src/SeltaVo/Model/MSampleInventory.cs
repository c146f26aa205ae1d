 namespace SeltaVo.Model {
	using System;
	using System.Collections.Generic;
	using ReactiveUI.Fody.Helpers; // [Reactive]


	/// <summary>
	/// Stock count header; setters go through SetProperty, which raises a change notice only when
	/// the value differs.
	/// </summary>
	public class MSampleInventory:SObject 
      {
        #region Fields for the properties

        private string? _inventoryType;

        private string? _inventoryFor;

        private string? _status;

        private DateTime? _previous_inventory_date_time;

        private DateTime? _inventory_date_time__v;

        private DateTime? _inventory_from_date__v;

        private DateTime? _submitted_date__v;

        private bool _no_sample_lots__v;

        #endregion

        #region Properties

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? inventory_type__v { get =>_inventoryType;
			set => SetProperty(ref _inventoryType, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? inventory_for__v { get => _inventoryFor;
			set => SetProperty(ref _inventoryFor, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? sample_inventory_status__v { get => _status;
			set => SetProperty(ref _status, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public DateTime? previous_inventory_date_time__v { get => _previous_inventory_date_time;
			set => SetProperty(ref _previous_inventory_date_time, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public DateTime? inventory_date_time__v { get => _inventory_date_time__v;
			set => SetProperty(ref _inventory_date_time__v, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public DateTime? inventory_from_date__v { get => _inventory_from_date__v;
			set => SetProperty(ref _inventory_from_date__v, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public DateTime? submitted_date__v { get => _submitted_date__v;
			set => SetProperty(ref _submitted_date__v, value);
		}

        /// <summary>
        /// Field description is not available
        /// </summary>
        public string? UserName
        {
            get
            {
                // Reads the display name from the "inventory_for__vr" reference; gives an empty
                // string rather than null when that reference is absent.
                return this.References.ContainsKey("inventory_for__vr") ?
                    this.References["inventory_for__vr"].name__v : string.Empty;
            }
        }    
 
        /// <summary>
        ///  If true, no lot will be used for samples in this inventory
        /// </summary>
        public bool no_sample_lots__v
        {
            get => _no_sample_lots__v;
            set => SetProperty(ref _no_sample_lots__v, value);
        }

        #endregion

        /// <summary>
        /// The status is left out of clones, so a copied count does not inherit the source's
        /// status.
        /// </summary>
        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // Starts from the base exclusions so those still apply.
                var fieldsToNotClone = base.FieldsToNotClone;
                fieldsToNotClone.Add("sample_inventory_status__v");
                return fieldsToNotClone;
            }
        }
    }

   
}
