/*
 * Drives the product picker of an inventory monitor screen. It lists the parent's products that
 * are not yet on a monitor line, narrowed by a group choice, a brand choice, an optional
 * assortment and a text search, and lets the user select products and add them to the parent as
 * lines. InitProductSearch must run once Parent is set: it builds a deferred, sorted product query
 * that every later filter pass enumerates again, and it fills the brand and group lists.
 * UpdateGroups and UpdateBrands each rebuild one list against the other's current choice, and
 * UpdateHits recomputes Products from all filters. Selection changes refresh the add label and
 * enable flag through a collection event.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.InventoryMonitor
{
    public class InvMonProductSearch : TortenexObservableObject
    {
        #region Nested Classes

        /// <summary>
        /// Orders sort codes so that products with a null or empty code come after those that have
        /// one. Two codes of the same kind use the ordinary culture-sensitive string comparison.
        /// </summary>
        private class SortCodeComparer : IComparer<string>
        {

            #region IComparer

            public int Compare(string x, string y)
            {
                var shouldShortCircuit = string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y);
                
                if ((!string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y)) || shouldShortCircuit)
                {
                    return string.Compare(x, y);
                }

                // Reached only when exactly one code is empty. For x "" and y "A", string.Compare
                // returns a negative number because the empty code sorts first; negating it gives
                // a positive result, so the empty code sorts after "A".
                return string.Compare(x, y) * -1;
            }

            #endregion
        }

        #endregion

        #region Properties

        private ObservableCollection<MProduct> _brands = new ObservableCollection<MProduct>();
        public ObservableCollection<MProduct> Brands { get { return _brands; } }
        private ObservableCollection<GroupProduct> _groups = new ObservableCollection<GroupProduct>();
        public ObservableCollection<GroupProduct> Groups { get { return _groups; } }

        public ObservableCollection<InvMonProduct> Products { get; } = new ObservableCollection<InvMonProduct>();

        public ObservableCollection<InvMonProduct> SelectedProducts { get; } = new ObservableCollection<InvMonProduct>();

        private MProduct _selectedBrand;
        public MProduct SelectedBrand
        {
            get => _selectedBrand;
            set
            {
                // Null is ignored, so the brand can't be cleared through the setter. Assigning the
                // current value raises no notification.
                if (value != null && _selectedBrand != value)
                {
                    _selectedBrand = value;
                    RaisePropertyChanged("SelectedBrand");
                }
            }
        }

        private GroupProduct _selectedGroup;
        public GroupProduct SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                // Only null is rejected, and assigning the current group still raises the change
                // notification.
                if (value != null)
                {
                    _selectedGroup = value;
                    RaisePropertyChanged("SelectedGroup");
                }
            }
        }

        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString != value)
                {
                    _searchString = value;
                    RaisePropertyChanged("SearchString");
                    // Every distinct change of the text runs the full filter pass at once, and
                    // that pass also clears the current selection.
                    UpdateHits();
                }
            }
        }

        public VMInvMon Parent { get; set; }

        public string SearchLabel { get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search"); }
        public string NoRecordsLabel
        {
            get
            {
                // With no search text the generic empty message is used. Otherwise the message
                // names the text; with the default wording, the text "abc" gives No results for
                // "abc".
                if (string.IsNullOrEmpty(SearchString))
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_RECORDS, MessageCatalogConstants.MSG_CAT_TABLET, "No records to display");
                }
                else
                {
                    return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_SEARCH_RESULTS, MessageCatalogConstants.MSG_CAT_COMMON,
                                                                                     "No results for \"{0}\""), SearchString);
                }
            }
        }
        /// <summary>
        /// The count comes from Products, so this label must be raised again after each filter
        /// pass, which UpdateHits does.
        /// </summary>
        public string SearchResultLabel { get => string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_SEARCH_RESULTS_WITH_COUNT, MessageCatalogConstants.MSG_CAT_IPAD, "Search Results ({0})"), Products.Count); }
        public string AddSelectedLabel { 
            get => string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})"), SelectedProducts.Count); 
        }

        public bool EnableAddSelected
        {
            get => SelectedProducts.Count > 0;
        }

        /// <summary>
        /// Deferred LINQ query over Parent.Products.Values. It is sorted again on every
        /// enumeration, so each filter pass sees the parent's current products. Products with equal
        /// sort codes fall back to the default comparer of InvMonProduct.
        /// </summary>
        private IOrderedEnumerable<InvMonProduct> _productsInOrder;

        private RelayCommand _selectAllCommand = null;
        /// <summary>
        /// Both commands are created on first access and then reused, so bindings get the same
        /// instance each time.
        /// </summary>
        public RelayCommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    _selectAllCommand = new RelayCommand(SelectAll);
                }
                return _selectAllCommand;
            }
        }

        private RelayCommand _addSelectedCommand = null;
        public RelayCommand AddSelectedCommand
        {
            get
            {
                if (_addSelectedCommand == null)
                {
                    _addSelectedCommand = new RelayCommand(AddSelected);
                }
                return _addSelectedCommand;
            }
        }

        #endregion

        #region LifeCycle

        /// <summary>
        /// Parent stays null and no selection handler is attached here. The filter methods
        /// dereference Parent, so it must be set before any of them is called.
        /// </summary>
        public InvMonProductSearch()
        {
        }

        public InvMonProductSearch(VMInvMon parent)
        {
            Parent = parent;
            // Undone by Cleanup.
            SelectedProducts.CollectionChanged += SelectedProducts_CollectionChanged;
        }

        internal void InitProductSearch()
        {
            _productsInOrder = Parent.Products.Values
                .OrderBy(x => x.sort_code__v, new SortCodeComparer())
                .ThenBy(y => y);

            _brands.Clear();
            _groups.Clear();
            Products.Clear();

            // Deferred: each Contains call below runs the projection over Parent.InvMonLines
            // again.
            var prodIds = Parent.InvMonLines.Select(x => x.Product.id);
            foreach (MProduct bItem in Parent.BrandProducts)
            {
                // A brand is listed only if at least one product carries it, so a brand with no
                // products never appears.
                if (Parent.Products.Values.FirstOrDefault(x => x.Brand != null && x.Brand.id == bItem.id) != null)
                    _brands.Add(bItem);
            }

            foreach (GroupProduct gItem in Parent.GroupProducts)
            {
                // Bundle-pack groups are left out, and a group appears only if some product lists
                // its id in GroupIds.
                if (!gItem.Product.bundle_pack__v)
                {
                    if (Parent.Products.Values.FirstOrDefault(x => x.GroupIds.Contains(gItem.Product.id)) != null)
                        _groups.Add(gItem);
                }
            }

            // All takes index 0 in both lists and Unassigned takes index 1 in groups. _allIdx
            // records the All position that RefreshFilter reads.
            int idx = 0;
            _brands.Insert(0, SeltaVo.Model.MProduct.ProductAll);
            _allIdx = idx;

            _groups.Insert(idx++, GroupProduct.GroupProductAll);

            _groups.Insert(idx++, GroupProduct.GroupProductUnassigned);

            // In delete-only mode no product is offered for adding, so Products stays empty.
            if (!Parent.DeleteLinesOnly)
            {
                foreach (InvMonProduct item in _productsInOrder)
                {
                    if (!prodIds.Contains(item.id))
                    {
                        Products.Add(item);
                    }
                }
            }

            // Resets both choices to All and replaces the lists built above with their filtered
            // rebuilds.
            RefreshFilter();

            
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each rebuild also recomputes the hits, so one call runs UpdateHits several times.
        /// </summary>
        public void RefreshFilter()
        {
            SelectedGroup = _groups.ElementAt(_allIdx);
            SelectedBrand = _brands.ElementAt(0);

            UpdateGroups(true);
            UpdateBrands(true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the group list from the products that pass the current brand filter.
        /// filteredProducts is deferred, so each group check runs the sort and the brand filter
        /// again.
        /// </summary>
        internal void UpdateGroups(bool updateHits = true)
        {
            ClearSelections();

            if (updateHits)
                UpdateHits();

            IOrderedEnumerable<InvMonProduct> products = _productsInOrder;
            var groupList = new List<GroupProduct>();
            IEnumerable<InvMonProduct> filteredProducts = products.Where(x => filterByBrand(x));

            _groups.Clear();

            int idx = 0;
            _allIdx = idx;

            _groups.Insert(idx++, GroupProduct.GroupProductAll);
            _groups.Insert(idx++, GroupProduct.GroupProductUnassigned);


            foreach (GroupProduct gItem in Parent.GroupProducts)
            {
                if (!gItem.Product.bundle_pack__v)
                {
                    // Only show groups that exist on at least one product
                    if (filteredProducts.FirstOrDefault(x => x.GroupIds.Contains(gItem.Product.id)) != null)
                    {
                        // An assortment that is neither none nor an all-others assortment limits
                        // the list to groups whose Children include a product from one of its
                        // lines.
                        if (Parent != null && Parent.SelectedAssortment != IMAssortment.AssortmentNone && !Parent.SelectedAssortment.Assortment.all_others__v)
                        {
                            // If an assortment is selected we only show the groups listed for the selected assortment.
                            if (Parent.SelectedAssortment.Lines.Any(x => gItem.Children.Contains(x.product__v)))
                            {
                                _groups.Add(gItem);
                            }
                        }
                        else
                        {
                            _groups.Add(gItem);
                        }
                    }
                }
            }

            if (updateHits)
            {
                // A group that is no longer listed is replaced by All and the hits are recomputed.
                // When updateHits is false, a stale choice is kept.
                if (!_groups.Contains(SelectedGroup))
                {
                    SelectedGroup = GroupProduct.GroupProductAll;
                    UpdateHits();
                }
            }

            // Raised even when the selection did not change, so bound views read it again against
            // the rebuilt list.
            RaisePropertyChanged("SelectedGroup");
        }

        /// <summary>
        /// Mirrors UpdateGroups, but limits brands to those carried by products that pass the
        /// current group filter.
        /// </summary>
        internal void UpdateBrands(bool updateHits = true)
        {
            ClearSelections();

            if (updateHits)
                UpdateHits();

            IOrderedEnumerable<InvMonProduct> products = _productsInOrder;
            var brandList = new List<MProduct>();
            IEnumerable<InvMonProduct> filteredProducts = products.Where(x => filterByGroup(x));

            _brands.Clear();
            _brands.Add(SeltaVo.Model.MProduct.ProductAll);

            foreach (MProduct bItem in Parent.BrandProducts)
            {
                // Only add brand if at least one product from the current group falls in that brand
                if (filteredProducts.FirstOrDefault(x => x.Brand != null && x.Brand.id == bItem.id) != null)
                {
                    if (Parent != null && Parent.SelectedAssortment != IMAssortment.AssortmentNone && !Parent.SelectedAssortment.Assortment.all_others__v)
                    {
                        // If an assorment is selected we only want to show brands that have products in
                        // the selected assortment.  Every line in an assortment must have a product
                        // field value that we can use to look up it's brand.
                        foreach (MAssortmentLine line in Parent.SelectedAssortment.Lines)
                        {
                            // An assortment line whose product is not among the parent's products,
                            // or has no brand, contributes no brand.
                            InvMonProduct prod = _productsInOrder.FirstOrDefault(x => x.id == line.product__v);
                            if (prod != null && prod.Brand != null)
                            {
                                if (bItem.id == prod.Brand.id)
                                {
                                    _brands.Add(bItem);
                                    // Stops at the first matching line, so each brand is added at
                                    // most once.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        _brands.Add(bItem);
                    }
                }
            }

            // Unlike the group list, a brand that dropped out is added back at the end instead of
            // resetting the choice, so the current brand stays in the list.
            if (!_brands.Contains(SelectedBrand))
            {
                _brands.Add(SelectedBrand);
            }

            if (updateHits)
                UpdateHits();

            RaisePropertyChanged("SelectedBrand");
        }

        /// <summary>
        /// A product shows only if it is inside the selected assortment (when one applies), is not
        /// already on a monitor line, and passes the group, brand and text filters. Products keep
        /// the order of _productsInOrder.
        /// </summary>
        internal void UpdateHits()
        {
            ClearSelections();
            Products.Clear();

            // Deferred, so each Contains call reads the parent's current lines.
            IEnumerable<string> selectedProductIds = Parent.InvMonLines.Select(x=>x.Product.id);

            List<InvMonProduct> itemsToRemove = new List<InvMonProduct>();
            if (Parent != null && Parent.SelectedAssortment != IMAssortment.AssortmentNone && !Parent.SelectedAssortment.Assortment.all_others__v)
            {
                // When an assortment is selected we only want to show the products within the assortment.
                // Generate a list of products that should be excluded from the hits because their
                // products are not listed in the assortment.
                foreach (InvMonProduct item in _productsInOrder)
                {
                    if (!Parent.SelectedAssortment.Lines.Any(x => x.product__v == item.id))
                    {
                        itemsToRemove.Add(item);
                    }
                }
            }

            // Remove the items in itemsToRemove from possible hits.
            List<InvMonProduct> possibleHits = _productsInOrder.Except(itemsToRemove).ToList();

            // possibleHits is _productsInOrder minus the excluded items; Except also drops
            // duplicate entries.
            if (!Parent.DeleteLinesOnly)
            {
                foreach (InvMonProduct item in possibleHits)
                {
                    bool passedFilters = !selectedProductIds.Contains(item.id);

                    if (passedFilters)
                        passedFilters = filterByGroup(item);

                    // Brand Filter
                    if (passedFilters)
                        passedFilters = filterByBrand(item);

                    // text search filter
                    if (passedFilters && !String.IsNullOrEmpty(_searchString)
                        && item.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
                    {

                        // The text must appear in the name or the identifier, ignoring case. For
                        // example, "abc" matches the name "XABCY", or a product named "Widget"
                        // whose identifier is "ABC-1". A product with no name match and an empty
                        // identifier fails.
                        if (String.IsNullOrEmpty(item.product_identifier__v) || item.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            passedFilters = false;
                        }
                    }

                    if (passedFilters)
                        Products.Add(item);
                }
            }

            // Select all is offered only when there are hits outside delete-only mode and the
            // parent is in its search view.
            Parent.ShowSelectAll = Products.Count > 0 && !Parent.DeleteLinesOnly && Parent.InSearchView;

            RaisePropertyChanged("SearchResultLabel");
            RaisePropertyChanged("NoRecordsLabel");
        }

        public void ClearSelections()
        {
            // Removing one item at a time raises a Remove notification for each item, and each one
            // updates the add label and enable flag.
            while (SelectedProducts.Count > 0)
            {
                SelectedProducts.RemoveAt(0);
            }
        }

        public override void Cleanup()
        {
            SelectedProducts.CollectionChanged -= SelectedProducts_CollectionChanged;
        }

        private void AddSelected()
        {
            // Loops over a copy, so changes to SelectedProducts during InsertLine don't disturb
            // the loop.
            foreach (InvMonProduct prod in SelectedProducts.ToList())
            {
                Parent.InsertLine(prod);
            }
            ClearSelections();
            // UpdateHits reads Parent.InvMonLines again, so products that are now on lines drop
            // out of the hits.
            UpdateHits();
        }

        private void SelectAll()
        {
            // Toggles by count only. With three hits and one selected, the other two are added;
            // pressing again finds 3 equal to 3 and deselects all.
            if (SelectedProducts.Count == Products.Count)
            {
                while (SelectedProducts.Count > 0)
                {
                    SelectedProducts.RemoveAt(0);
                }
            }
            else
            {
                foreach (InvMonProduct prod in Products)
                {
                    if (!SelectedProducts.Contains(prod))
                        SelectedProducts.Add(prod);
                }
            }
        }

        /// <summary>
        /// Position of All in _groups, set to 0 wherever it is assigned.
        /// </summary>
        private int _allIdx;

        private bool filterByGroup(InvMonProduct item)
        {
            // _selectedGroup is dereferenced, so a group must already be selected, as
            // RefreshFilter ensures. With group "G1" selected, a product passes only if its
            // GroupIds contains "G1".
            switch (_selectedGroup.Product.id)
            {
                case "All": // All
                    break;
                // Passes only products that belong to no group at all.
                case "Unassigned": // Unassigned
                    // if any group has this product then it is assigned to a group...
                    if(item.GroupIds.Count > 0)
                    {
                        return false;
                    }
                    break;
                default: // group name
                    if (!item.GroupIds.Contains(_selectedGroup.Product.id))
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        private bool filterByBrand(InvMonProduct item)
        {
            // Under a specific brand, products with no brand always fail, and All passes every
            // product.
            if(_selectedBrand.id != "All" && (item.Brand == null || item.Brand.id != _selectedBrand.id))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the add button's label count and enabled state in step with the selection.
        /// </summary>
        private void SelectedProducts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("AddSelectedLabel");
            RaisePropertyChanged("EnableAddSelected");
        }
        #endregion
    }
}
