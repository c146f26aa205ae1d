/*
 * Holds one product detail line of a call under the object name call2_detail__v, with setters that
 * raise a change notification only when the value differs. It orders details by detail_priority__v
 * so that lists of details can be sorted by priority. Every instance reports itself as neither
 * deleteable nor editable.
 */
using System;

namespace SeltaVo.Model
{
    public class MCallDetail : SObject, IComparable<MCallDetail>
    {
        private string _call2;
        private string _product;
        private string _detailGroup;
        /// <summary>
        /// A plain int, so an unset priority reads as 0 and sorts ahead of any positive priority.
        /// </summary>
        private int _detailPriority;
        private string _type;

        public MCallDetail()
        {
            SObjName = "call2_detail__v";
        }

        /// <summary>
        /// Returns false for every instance, whatever its fields hold.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        public override bool IsEditable()
        {
            return false;
        }

        public string call2__v
        {
            get
            {
                return _call2;
            }
            set
            {
                if (_call2 != value)
                {
                    _call2 = value;
                    RaisePropertyChanged("call2__v");
                }
            }
        }

        /// <summary>
        /// Foreign key to product__v
        /// </summary>
        public string product__v
        {
            get
            {
                return _product;
            }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }

        /// <summary>
        /// Foreign key to product_group__v
        /// </summary>
        public string detail_group__v
        {
            get
            {
                return _detailGroup;
            }
            set
            {
                if (_detailGroup != value)
                {
                    _detailGroup = value;
                    RaisePropertyChanged("detail_group__v");
                }
            }
        }

        public int detail_priority__v
        {
            get
            {
                return _detailPriority;
            }
            set
            {
                if (_detailPriority != value)
                {
                    _detailPriority = value;
                    RaisePropertyChanged("detail_priority__v");
                }
            }
        }

        public string type__v
        {
            get
            {
                return _type;
            }
            set
            {
                if (_type != value)
                {                
                    _type = value;
                    RaisePropertyChanged("type__v");
                }
            }
        }

        /// <summary>
        /// Compare call details based on their detail priority.
        /// </summary>
        /// <param name="other">Other MCallDetail to compare to</param>
        /// <returns>IComparable.CompareTo() return value</returns>
        public int CompareTo(MCallDetail other)
        {
            // Ascending by priority: 1 against 3 gives a negative result, so 1 sorts first, and
            // equal priorities give 0; a null other throws because its priority is read without a
            // check.
            return detail_priority__v.CompareTo(other.detail_priority__v);
        }
    }
}
