/*
 * Represents one selectable entry in the timeline product filter, holding a display name, product
 * and group ids, and the current and saved selection state. Setting Name splits it into
 * ProductName and GroupName on a pipe. Selection changes notify the parent filter so its
 * select-all state can refresh. Two items are equal when Name, Product and Group all match, and
 * the hash is computed once and then reused.
 */
#nullable disable

using System;
using System.Linq;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMProductFilterItem : TortenexObservableObject
    {
        private VMTimelineProductFilter _parent;
        private string _name = string.Empty;
        private string _productName = string.Empty;
        private string _groupName = string.Empty;
        private bool _isSelected;
        private bool _OriginalStatus;
        private string _product = string.Empty;
        private string _group = string.Empty;
        /// <summary>
        /// Null until GetHashCode first runs; after that, the stored value is returned without
        /// recomputing.
        /// </summary>
        private int? _cachedHash = null;

        public VMTimelineProductFilter Parent
        {
            get { return _parent; }
            set
            {
                if (_parent != value)
                {
                    _parent = value;

                    RaisePropertyChanged("Parent");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;

                    RaisePropertyChanged("Name");

                    // For example "Aspirin | Cardio" gives ProductName "Aspirin" and GroupName
                    // "Cardio", while "Aspirin" alone gives an empty GroupName. Only the first two
                    // pieces are used, so any text after a second pipe is dropped.
                    if (string.IsNullOrEmpty(_name))
                    {
                        ProductName = string.Empty;
                        GroupName = string.Empty;
                    }
                    else if (_name.Contains("|"))
                    {
                        var names = _name.Split('|');
                        ProductName = names[0].Trim();
                        GroupName = names[1].Trim();
                    }
                    else
                    {
                        ProductName = _name;
                        GroupName = string.Empty;
                    }
                }
            }
        }

        public string ProductName
        {
            get { return _productName; }
            set
            {
                if (_productName != value)
                {
                    _productName = value;

                    RaisePropertyChanged("ProductName");
                }
            }
        }

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;

                    RaisePropertyChanged("GroupName");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                    // The parent hears about the change after this item's own notification, so
                    // select-all bindings read the new value. Items with no parent, such as the
                    // design-time samples, skip this step.
                    if (_parent != null)
                        _parent.RaiseSelectAllChanged();
                }
            }
        }

        /// <summary>
        /// Snapshot of IsSelected written by the parent's SaveOriginalStatus and copied back by
        /// ResetOriginalStatus.
        /// </summary>
        public bool OriginalStatus
        {
            get { return _OriginalStatus; }
            set
            {
                if (_OriginalStatus != value)
                {
                    _OriginalStatus = value;
                    RaisePropertyChanged("OriginalStatus");
                }
            }
        }

        public string Product
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged("Product");
                }
            }
        }

        public string Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    RaisePropertyChanged("Group");
                }
            }
        }

        public override int GetHashCode()
        {
            if (!_cachedHash.HasValue)
            {
                // For example Name "A", Product "p1" and an empty Group give the key "A_p1_".
                string compositeKey = $"{Name}_{Product}_{Group}";
                _cachedHash = compositeKey.GetHashCode();
            }

            return _cachedHash.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is VMProductFilterItem)
            {
                VMProductFilterItem vmPifObj = (VMProductFilterItem)obj;
                return vmPifObj.Name == this.Name && vmPifObj.Product == this.Product && vmPifObj.Group == this.Group;
            }

            // Objects that are not filter items are compared by base.Equals.
            return base.Equals(obj);
        }
    }
}
