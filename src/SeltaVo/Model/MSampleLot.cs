 /*
  * Models one sample lot: its sample, unit of measure, quantity, expiration date and allocation.
  * Lots sort by expiration date when the sample lot metadata defines that field, and by name
  * otherwise. ToSampleInvItem builds a new inventory item whose expected quantity and difference
  * both start at the lot's whole quantity. The static SampleLotNone has an empty id and name, so
  * its Label is the none message.
  */
 namespace SeltaVo.Model {
	using System;
    using ReactiveUI.Fody.Helpers; // [Reactive]
    using SeltaVo.Metadata;

    public class MSampleLot: SObject, IComparable<MSampleLot>
    {
        public MSampleLot()
        {
        }

        #region Field Definitions

        private string _sample = string.Empty;

        private string? _UM;

        private decimal _calculatedQty;

        private DateTime? _expirationDate = null;

        private long _allocatedQuantity;

        #endregion

        #region Properties

        /// <summary>
        /// Field description is not available 
        /// </summary>
        public string sample__v
        {
            get => _sample;
            set
            {
                // A null sample is stored as an empty string, so sample__v never reads null, and
                // assigning null over an empty value raises no event.
                if (value == null)
                {
                    value = string.Empty;
                }
                if (_sample != value)
                {
                    _sample = value;
                    RaisePropertyChanged("sample__v");
                }
            }
        }

        /// <summary>
        /// Field description is not available 
        /// </summary>
        public string? u_m__v
        {
            get => _UM;
            set
            {
                if (_UM != value)
                {
                    _UM = value;
                    RaisePropertyChanged("u_m__v");
                }
            }
        }

        /// <summary>
        /// Field description is not available 
        /// </summary>
        public decimal calculated_quantity__v
        {
            get => _calculatedQty;
            set
            {
                if (_calculatedQty != value)
                {
                    _calculatedQty = value;
                    RaisePropertyChanged("calculated_quantity__v");
                    // CalculatedQuantity is derived from the same field, so its change is raised
                    // as well.
                    RaisePropertyChanged("CalculatedQuantity");
                }
            }
        }

        /// <summary>
        /// Gets the quantity as a long value.
        /// </summary>
        public long CalculatedQuantity
        {
            get 
            {
                // Decimal.ToInt64 truncates toward zero, so 12.7 gives 12 and -2.5 gives -2, and a
                // value outside the long range throws OverflowException.
                return Decimal.ToInt64(_calculatedQty);
            }
        }

        /// <summary>
        /// Field description is not available 
        /// </summary>
        public DateTime? expiration_date__v
        {
            get => _expirationDate;
            set
            {
                if (this._expirationDate != value)
                {
                    this._expirationDate = value;

                    RaisePropertyChanged("expiration_date__v");
                }
            }
        }

        public string? product__v { get; set; }

        public string? RemainingQty { get; set; }
        public string? RemainingDate { get; set; }

        public bool HasRemainingQtyOrRemainingDate
        {
            get
            {
                // Both inputs are auto-properties, so changing them raises no event for this
                // value.
                return !string.IsNullOrEmpty(RemainingQty) || !string.IsNullOrEmpty(RemainingDate);
            }
        }
        #endregion

        private int CompareByLotName(MSampleLot other)
        {
            // Without a comparison type, string.Compare is culture-sensitive and case-aware, and a
            // null name sorts before any non-null name.
            return string.Compare(name__v, other.name__v);
        }

        public int CompareTo(MSampleLot other)
        {
            // With no expiration field in the metadata, or both dates null, lots compare by name.
            // A lot without a date sorts after one with a date. Otherwise the earlier date comes
            // first, and equal dates fall back to the name.
            if (MetadataProvider.GetFieldDefn(Metadata.ConstantsAPI.OBJ_SAMPLE_LOT, "expiration_date__v") == null)
            {
                return CompareByLotName(other);
            }
            else if (this.expiration_date__v == null && other.expiration_date__v == null)
            {
                return CompareByLotName(other);
            }
            else if (this.expiration_date__v == null)
            {
                return 1;
            }
            else if (other.expiration_date__v == null)
            {
                return -1;
            }

            int comp = DateTime.Compare((DateTime)this.expiration_date__v,
                                          (DateTime)other.expiration_date__v);
            if (comp == 0)
            {
                comp = CompareByLotName(other);
            }
            return comp;

        }

        public string Label
        {
            get
            {
                // Only an empty id selects the none text; a null id takes the else branch and
                // returns name__v.
                if (this.id == String.Empty)
                    return Settings.MessageManager.StringNone;
                else
                    return name__v;
            }
        }

        public long allocated_quantity__v
        {
            get { return _allocatedQuantity; }
            set
            {
                if (_allocatedQuantity != value)
                {
                    _allocatedQuantity = value;
                    RaisePropertyChanged("allocated_quantity__v");
                }
            }
        }

        public MSampleInventoryItem ToSampleInvItem(string sampleInvId)
        {
            MSampleInventoryItem newItem =
                SObjectBuilder.CreateNewInstance("sample_inventory_item__v") as MSampleInventoryItem;
            newItem.lot__v = this.name__v;
            newItem.sample__v = this.sample__v;
            // The item's unit holds what GetPicklistLabel returns for this lot's u_m__v on the
            // sample lot object, not the raw value.
            newItem.u_m__v = MetadataProvider.GetPicklistLabel(this.u_m__v, Metadata.ConstantsAPI.OBJ_SAMPLE_LOT, "u_m__v");
            // Example: calculated_quantity__v 12.7 gives expected 12. If the metadata defines
            // difference__v, this setter already sets difference to 12 minus the item's count, and
            // the assignment below sets it to 12 either way.
            newItem.expected_quantity__v = this.CalculatedQuantity;
            newItem.expiration_date__v = this.expiration_date__v;
            newItem.inventory_name__v = sampleInvId;
            newItem.difference__v = this.CalculatedQuantity;
            newItem.lot_lookup__v = this.id;
            return newItem;
        }

        public static MSampleLot SampleLotNone = new MSampleLot { id = string.Empty, name__v = string.Empty };
    }
}
