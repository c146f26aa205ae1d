/*
 * Lets a user pick agreement lines to add to a contract, narrowing the parent contract's available
 * lines by product group, brand and a name or identifier search. InitProductSearch rebuilds the
 * group, brand and hit lists from the parent VMContract, puts the "All"/"Unassigned" entries in
 * front and resets the filters. UpdateHits recomputes the hits whenever the search text changes or
 * a filter is reapplied, and UpdateGroups and UpdateBrands narrow each list by the other's current
 * selection. SelectedLines holds the user's picks, which AddSelected hands to the parent, so
 * Parent must be set before any of this runs.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.ViewModel.Contracts
{
    public class ContractProductSearch : TortenexObservableObject
    {
        private ObservableCollection<MProduct> _brands = new ObservableCollection<MProduct>();
        private ObservableCollection<GroupProduct> _groups = new ObservableCollection<GroupProduct>();
        private MProduct _selectedBrand;
        private GroupProduct _selectedGroup;
        private string _FilterName = string.Empty;
        private string _searchString;
        private RelayCommand _selectAllCommand;
        private RelayCommand _addSelectedCommand;

        public ObservableCollection<MProduct> Brands
        {
            get
            {
                return _brands;
            }
        }
        public ObservableCollection<GroupProduct> Groups
        {
            get
            {
                return _groups;
            }
        }
        public ObservableCollection<VMContract.AgreementLine> AvailableLines { get; } = new ObservableCollection<VMContract.AgreementLine>();

        public ObservableCollection<VMContract.AgreementLine> SelectedLines { get; } = new ObservableCollection<VMContract.AgreementLine>();

        public string SearchLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            }
        }

        public MProduct SelectedBrand
        {
            get
            {
                return _selectedBrand;
            }
            set
            {
                // Null assignments are ignored, so a binding that clears the selection keeps the
                // previous brand and filterByBrand does not see null after initialization;
                // changing the selection does not itself refresh the hits.
                if (value != null)
                {
                    _selectedBrand = value;
                    RaisePropertyChanged(nameof(SelectedBrand));
                }
            }
        }
        public GroupProduct SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                // As with SelectedBrand, null is ignored and the hits are not refreshed here.
                if (value != null)
                {
                    _selectedGroup = value;
                    RaisePropertyChanged(nameof(SelectedGroup));
                }
            }
        }
        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                // Only a real change triggers UpdateHits, which clears and rebuilds AvailableLines
                // each time the text changes.
                if (_searchString != value)
                {
                    _searchString = value;
                    RaisePropertyChanged(nameof(SearchString));
                    UpdateHits();
                }
            }
        }
        public string FilterName
        {
            get
            {
                return _FilterName;
            }
            set
            {
                if (_FilterName != value)
                {
                    _FilterName = value;
                    RaisePropertyChanged(nameof(FilterName));
                }
            }
        }

        public VMContract Parent { get; set; }

        public string NoRecordsLabel
        {
            get
            {
                // A null or empty search gives the generic message; otherwise the search text is
                // formatted into the catalog text, e.g. No results for "asp".
                if (string.IsNullOrEmpty(SearchString))
                {
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_RECORDS, MessageCatalogConstants.MSG_CAT_TABLET, "No records to display");
                }
                return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_SEARCH_RESULTS, MessageCatalogConstants.MSG_CAT_COMMON, "No results for \"{0}\""), SearchString);
            }
        }

        public string SearchResultLabel
        {
            get
            {
                return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_SEARCH_RESULTS_WITH_COUNT, MessageCatalogConstants.MSG_CAT_IPAD, "Search Results ({0})"), AvailableLines.Count);
            }
        }

        public string AddSelectedLabel
        {
            get
            {
                return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})"), SelectedLines.Count);
            }
        }

        public bool EnableAddSelected
        {
            get
            {
                return SelectedLines.Count > 0;
            }
        }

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

        /// <summary>
        /// Leaves Parent unset and SelectedLines unobserved, so the methods that read Parent need
        /// it assigned first and the add-selected label and flag are not refreshed on selection
        /// changes.
        /// </summary>
        public ContractProductSearch()
        {
        }

        public ContractProductSearch(VMContract parent)
        {
            Parent = parent;
            // Every add or remove in SelectedLines re-raises the add-selected label and enable
            // flag through this handler.
            SelectedLines.CollectionChanged += this.SelectedLines_CollectionChanged;
        }

        void SelectedLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(AddSelectedLabel));
            RaisePropertyChanged(nameof(EnableAddSelected));
        }

        /// <summary>
        /// Puts null or empty strings after non-empty ones: when exactly one side is null or empty
        /// the culture-sensitive result is negated, e.g. Compare("", "B") turns positive; two
        /// non-empty or two null-or-empty values compare normally.
        /// </summary>
        private class SortCodeComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                var bothAreNullOrEmpty = string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y);
                if (!string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y) || bothAreNullOrEmpty)
                {
                    return string.Compare(x, y);
                }
                return string.Compare(x, y) * -1;
            }
        }

        /// <summary>
        /// A group or brand is kept only if some product in Parent.Products references it, and an
        /// available line only if no existing contract line's model id equals its line id.
        /// </summary>
        internal void InitProductSearch()
        {
            _groups.Clear();
            _brands.Clear();
            AvailableLines.Clear();
            foreach (var item in Parent.GroupProducts)
            {
                if (Parent.Products.Values.FirstOrDefault(x => x.GroupIds.Contains(item.Product.id)) != null)
                {
                    _groups.Add(item);
                }
            }
            foreach (var item in Parent.BrandProducts)
            {
                if (Parent.Products.Values.FirstOrDefault(x => x.Brand.id == item.id) != null)
                {
                    _brands.Add(item);
                }
            }

            var availableLinesIds = Parent.ContractLines.Select(x => x.Model.id);
            foreach (var item in Parent.AvailableLines)
            {
                if (availableLinesIds.Contains(item.Line.id) == false)
                {
                    AvailableLines.Add(item);
                }
            }
            // The sentinels are inserted after filtering so they always sit in front, which
            // RefreshFilter (index 0) and the Replace start offsets of 2 and 1 rely on.
            _groups.Insert(0, GroupProduct.GroupProductAll);
            _groups.Insert(1, GroupProduct.GroupProductUnassigned);
            _brands.Insert(0, MProduct.ProductAll);
            RefreshFilter();            
        }

        public void RefreshFilter()
        {
            // After the reset, UpdateGroups recomputes the hits and the group list under the
            // unfiltered brand.
            SelectedGroup = _groups.ElementAt(0); // All
            SelectedBrand = _brands.ElementAt(0); // All
            FilterName = string.Empty;
            UpdateGroups();
        }

        /// <summary>
        /// A line is dropped when any contract line's TemplateLineReferenceId equals its id;
        /// otherwise the group, brand and search tests run in that order and the first failing one
        /// skips the rest.
        /// </summary>
        internal void UpdateHits()
        {
            AvailableLines.Clear();
            var availableLinesIds = Parent.ContractLines.Select(x => x.TemplateLineReferenceId);
            foreach (var item in Parent.AvailableLines)
            {
                bool shouldEnterLine = true;
                if (availableLinesIds.Contains(item.Line.id))
                    shouldEnterLine = false;
                if (shouldEnterLine)
                    shouldEnterLine = filterByGroup(item.ContractProduct);
                if (shouldEnterLine)
                    shouldEnterLine = filterByBrand(item.ContractProduct);
                if (shouldEnterLine)
                    if (!string.IsNullOrEmpty(_searchString))
                    {
                        // A non-empty search rejects lines without a product; otherwise it matches
                        // case-insensitively on the product name and falls back to
                        // product_identifier__v, so "asp" keeps a product named "Aspirin" or one
                        // with identifier "ASP-10". A ContractProduct with no Product passes.
                        if (item.ContractProduct == null)
                            shouldEnterLine = false;
                        else if (item.ContractProduct.Product != null && item.ContractProduct.Product.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
                        {
                            if (string.IsNullOrEmpty(item.ContractProduct.Product.product_identifier__v) || item.ContractProduct.Product.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
                                shouldEnterLine = false;
                        }
                    }
                if (shouldEnterLine)
                    AvailableLines.Add(item);
            }
            RaisePropertyChanged(nameof(SearchResultLabel));
            RaisePropertyChanged(nameof(NoRecordsLabel));
        }

        private void AddSelected()
        {
            // Iterates a copy so SelectedLines may change while lines are inserted; afterwards the
            // picks are cleared and the hits recomputed against the parent's updated contract
            // lines.
            foreach (var item in SelectedLines.ToList())
            {
                Parent.InsertLine(item);
            }
            ClearSelections();
            UpdateHits();
        }

        private void SelectAll()
        {
            // Works as a toggle: when the selection count equals the hit count everything is
            // deselected, otherwise each hit not yet selected is added.
            if (SelectedLines.Count == AvailableLines.Count)
            {
                while(SelectedLines.Count > 0)
                {
                    SelectedLines.RemoveAt(0);
                }
            }
            else
            {
                foreach (var item in AvailableLines)
                {
                    if (SelectedLines.Contains(item) == false)
                    {
                        SelectedLines.Add(item);
                    }
                }
            }
        }

        private bool filterByBrand(ContractProduct item)
        {
            // With "All" every line passes, even one without a product; any other brand needs a
            // product whose brand id matches.
            return _selectedBrand.id == "All" ? true : item != null && item.Brand.id == _selectedBrand.id;
        }

        /// <summary>
        /// Keeps each parent brand that has a product passing the current group filter; the
        /// replacement starts at index 1 so "All" stays first.
        /// </summary>
        internal void UpdateBrands()
        {
            ClearSelections();
            UpdateHits();
            // Filter Brands
            List<ContractProduct> products = GetFilteredProducts();
            List<MProduct> filteredBrands = new List<MProduct>();
            var result = products.Where(x => filterByGroup(x));
            foreach (var item in Parent.BrandProducts)
            {
                var brand = result.FirstOrDefault(x => x.Brand.id == item.id);
                if (brand != null)
                    filteredBrands.Add(item);
            }
            _brands.Replace(filteredBrands, 1);
        }

        public void ClearSelections()
        {
            // Items are removed one at a time, so each removal raises its own change notification
            // and the labels refresh.
            while (SelectedLines.Count > 0)
            {
                SelectedLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Mirror of UpdateBrands: keeps each parent group that has a product passing the current
        /// brand filter, replacing from index 2 after "All" and "Unassigned".
        /// </summary>
        internal void UpdateGroups()
        {
            ClearSelections();
            UpdateHits();
            // Filter groups
            List<ContractProduct> products = GetFilteredProducts();
            List<GroupProduct> filteredGroups = new List<GroupProduct>();
            var result = products.Where(x => filterByBrand(x));
            foreach (var item in Parent.GroupProducts)
            {
                var group = result.FirstOrDefault(x => x.GroupIds.Contains(item.Product.id));
                if (group != null)
                    filteredGroups.Add(item);
            }
            _groups.Replace(filteredGroups, 2);
        }

        private bool filterByGroup(ContractProduct item)
        {
            // "All" passes everything; "Unassigned" rejects only products in at least one group,
            // so lines without a product pass; any other id needs a product whose GroupIds
            // contains it, e.g. with "G1" selected a product in ["G2"] is rejected.
            var selectedGroup = _selectedGroup.Product.id;
            if (selectedGroup != "All" && (selectedGroup != "Unassigned" && (item == null || !item.GroupIds.Contains(selectedGroup)) || (selectedGroup == "Unassigned" && item != null && item.GroupIds.Count > 0)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns every parent product as a new list; no filtering happens here.
        /// </summary>
        internal List<ContractProduct> GetFilteredProducts()
        {
            // Get filtered products
            return Parent.Products.Values.ToList();
        }
    }
}
