/*
 * Holds the product filter items for the timeline and the select-all logic over them. At
 * construction it loads localized labels, adds an undefined entry first, and then adds one item
 * per product from SearchProductData, sorted by display name, with each item pointing back to this
 * filter as its parent. Each item calls RaiseSelectAllChanged when its selection changes; the
 * _inSelectAll flag silences those calls while SelectAll sets every item, so the notification is
 * raised once at the end. SaveOriginalStatus and ResetOriginalStatus take and restore a snapshot
 * of the selections, and SaveCommand is assigned from outside.
 */
#nullable disable

using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.View.Controls.Email;
using SeltaVo.Settings;
using Windows.ApplicationModel;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMTimelineProductFilter : TortenexObservableObject
    {
        #region private values
        /// <summary>
        /// Created with the instance and never replaced, so bindings to ActiveFilters stay on the
        /// same collection.
        /// </summary>
        private ObservableCollection<VMProductFilterItem> _ActiveFilters = new ObservableCollection<VMProductFilterItem>();
        private VMProductFilterItem _undefinedFilter;
        private string _title;
        private string _SelectAllLabel;
        private string _saveLabel;
        private string _cancelLabel;
        private bool _inSelectAll;
        private RelayCommand _selectAllCommand;
        private RelayCommand _saveCommand;

        public VMTimelineProductFilter()
        {
            // Design-time items get no parent, so their selection changes do not reach
            // RaiseSelectAllChanged.
            if (DesignMode.DesignModeEnabled)
            {
                _title = "Product Filters (Design)";
                _SelectAllLabel = "Select All";
                _saveLabel = "Save";
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Undefined" });
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Product 1" });
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Product 2" });
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Product 3 This is a really Long Test blow for hasd thennas awerae asda asdas | asdasdasdasda asd asda sdasd adas dasdasd asasd d " });
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Product 4" });
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Product 5" });
                ActiveFilters.Add(new VMProductFilterItem() { Name = "Product 6" });
            }
            else
            {
                _SelectAllLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT_ALL, MessageCatalogConstants.MSG_CAT_TABLET, "Select All");
                _title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_PRODUCT_FILTER, MessageCatalogConstants.MSG_CAT_COMMON, "Product Filter");
                _saveLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");

                // Added before the sorted products, so the undefined entry comes first in the
                // list.
                ActiveFilters.Add(UndefinedFilter);

                SearchProductData data = new SearchProductData(false, false);
                var list = data.GetAllProducts();
                foreach (ProductAndItsGroup item in list.OrderBy(x => x.ShowName))
                {
                    VMProductFilterItem pr = new VMProductFilterItem();
                    pr.Name = item.ShowName;
                    // The product and group ids stay empty when an entry lacks a product or a
                    // group, and they still take part in item equality.
                    if( item.Product != null)
                    {
                        pr.Product = item.Product.id;
                    }
                    if (item.ProductGrp != null)
                    {
                        pr.Group = item.ProductGrp.id;
                    }
                    pr.Parent = this;
                    ActiveFilters.Add(pr);
                }
            }
           
        }
        #endregion

        #region Properties
        public VMProductFilterItem UndefinedFilter
        {
            get
            {
                // Created once with this filter as parent, so later reads return the same item
                // that was added to ActiveFilters.
                if (_undefinedFilter == null)
                {
                    _undefinedFilter = new VMProductFilterItem() { Name = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDEFINED, MessageCatalogConstants.MSG_CAT_TABLET, "Undefined"), Parent = this };
                }
                return _undefinedFilter;
            }
        }

        public string Title => _title;

        public string SelectAllLabel
        {
            get
            {
                // The label follows the state: with every item selected it offers deselect,
                // otherwise select.
                if (SelectAll)
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DESELECT_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "Deselect All");
                else
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT_ALL, MessageCatalogConstants.MSG_CAT_TABLET, "Select All");
            }
        }

        public string SaveLabel => _saveLabel;

        /// <summary>
        /// Computed on each read; bindings are told to refresh these two values only through
        /// UpdateCount.
        /// </summary>
        public int SelectedCount => ActiveFilters.Count(x => x.IsSelected);

        public bool IsFilterApplied => ActiveFilters.Any(x => x.IsSelected);

        

        public bool SelectAll
        {
            get
            {
                // All returns true on an empty list, so with no items SelectAll reads true.
                if (ActiveFilters.All(x => x.IsSelected))
                    return true;

                return false;
            }
            set
            {
                // Set before touching the items so that each item's IsSelected change skips the
                // parent notification; without it, SelectAll would be announced once per item.
                _inSelectAll = true;
                if (value)
                {
                    foreach (var item in ActiveFilters)
                        item.IsSelected = true;
                }
                else
                {
                    // Test to see if all are selected, and then deselect all
                    if (ActiveFilters.All(x => x.IsSelected))
                        foreach (var item in ActiveFilters)
                            item.IsSelected = false;
                }

                // Raised once after the loop has finished, then the flag is cleared so single-item
                // changes notify again.
                RaisePropertyChanged("SelectAll");
                RaisePropertyChanged("SelectAllLabel");
                _inSelectAll = false;
            }
        }
        public ObservableCollection<VMProductFilterItem> ActiveFilters => _ActiveFilters;

        #endregion

        #region command

        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                    _selectAllCommand = new RelayCommand(SelectAllAction);

                return _selectAllCommand;
            }
        }

        void SelectAllAction()
        {
            // Toggles the whole list: with 5 of 5 selected it clears them all, while with 3 of 5
            // selected it selects all 5.
            SelectAll = !SelectAll;
        }

        /// <summary>
        /// Not created here; the owner assigns the command that applies the filter.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (_saveCommand != value)
                {
                    _saveCommand = value;

                    RaisePropertyChanged("SaveCommand");
                }
            }
        }

        #endregion command
        #region events

        /// <summary>
        /// Called by items when their selection changes. It does nothing during a SelectAll change,
        /// which raises the same two notifications itself.
        /// </summary>
        public void RaiseSelectAllChanged()
        {
            if (!_inSelectAll)
            {
                RaisePropertyChanged("SelectAll");
                RaisePropertyChanged("SelectAllLabel");
            }
        }

        /// <summary>
        /// Call this before editing so that ResetOriginalStatus can undo the edits; for example, an
        /// item saved as unselected and then checked becomes unchecked again on reset.
        /// </summary>
        public void SaveOriginalStatus()
        {
            foreach (var item in ActiveFilters)
            {
                item.OriginalStatus = item.IsSelected;
            }
        }

        public void ResetOriginalStatus()
        {
            foreach (var item in ActiveFilters)
            {
                // Each restore goes through IsSelected, so changed items notify this filter as
                // usual.
                item.IsSelected = item.OriginalStatus;
            }
        }

        /// <summary>
        /// Called from outside to refresh the count bindings, because item selection changes do not
        /// raise these two.
        /// </summary>
        internal void UpdateCount()
        {
            RaisePropertyChanged("SelectedCount");
            RaisePropertyChanged("IsFilterApplied");
        }
        #endregion


    }
}
