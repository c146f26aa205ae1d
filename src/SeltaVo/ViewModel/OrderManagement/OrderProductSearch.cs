using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
	/// <summary>
	///     Search and Product View based Product Search for Order
	/// </summary>
	public class OrderProductSearch : TortenexObservableObject
	{
		bool _productSearchChanged;
		bool _rebuildDisplay;
		private MProduct _selectedBrand = null;
		private GroupProduct _selectedGroup = null;
		private ObservableCollection<MProduct> _brands = new ObservableCollection<MProduct>();
		private ObservableCollection<GroupProduct> _groups = new ObservableCollection<GroupProduct>();
		private ObservableCollection<BundleGroup> _bundles = new ObservableCollection<BundleGroup>();
		private string _searchString;
		RelayCommand _selectAllCommand = null;
		RelayCommand _addSelectedCommand = null;
		int _allIdx;

		public ObservableCollection<MProduct> Brands => _brands;

		public ObservableCollection<GroupProduct> Groups => _groups;

		public ObservableCollection<BundleGroup> Bundles => _bundles;

		public bool ProductSearchChanged
		{
			get => _productSearchChanged;
			private set
			{
				if (_productSearchChanged != value)
				{
					_productSearchChanged = value;
					RaisePropertyChanged("ProductSearchChanged");
				}
			}
		}

		public bool RebuildDisplay
		{
			get => _rebuildDisplay;
			set
			{
				if (_rebuildDisplay != value)
				{
					_rebuildDisplay = value;
					RaisePropertyChanged("RebuildDisplay");
				}
			}
		}

		public MProduct SelectedBrand
		{
			get => _selectedBrand;
			set
			{
				// Null is ignored so a cleared combo box does not drop the filter; choosing a
				// brand other than the order's ProductFilterId clears that order filter.
				if (value != null)
				{
					_selectedBrand = value;
					RaisePropertyChanged("SelectedBrand");

					if (_selectedBrand != null && Order != null && _selectedBrand.id != Order.ProductFilterId)
						Order.ClearProductFilter();
				}
			}
		}

		public GroupProduct SelectedGroup
		{
			get => _selectedGroup;
			set
			{
				if (value != null)
				{
					_selectedGroup = value;

					// View-based groups rebuild their filter expression before the change is
					// raised, so bindings reacting to it see the current filter.
					if (_selectedGroup is ProductViewGroup)
						(_selectedGroup as ProductViewGroup).OrderProductView.RebuildFilterExpression();

					RaisePropertyChanged("SelectedGroup");
				}
			}
		}

		public string SearchLabel
		{
			get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
		}

		public string SearchString
		{
			get => _searchString;
			set
			{
				if (_searchString != value)
				{
					// RebuildDisplay is set before UpdateHits runs, so this text change triggers a
					// display rebuild there.
					RebuildDisplay = true;
					_searchString = value;
					RaisePropertyChanged("SearchString");
					ClearSelections();
					UpdateHits();
				}
			}
		}

		public ObservableCollection<OrderProduct> Products { get; } = new ObservableCollection<OrderProduct>();

		public ObservableCollection<OrderProduct> SelectedProducts { get; } = new ObservableCollection<OrderProduct>();

		public VMOrder Order { get; set; }

		public string NoRecordsLabel
		{
			get
			{
				return string.IsNullOrEmpty(SearchString) ?
					MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NO_RECORDS, MessageCatalogConstants.MSG_CAT_TABLET, "No records to display")
					: string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO_SEARCH_RESULTS, MessageCatalogConstants.MSG_CAT_COMMON, "No results for \"{0}\""), SearchString);
			}
		}

		public string SearchResultLabel
		{
			get => string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_SEARCH_RESULTS_WITH_COUNT, MessageCatalogConstants.MSG_CAT_IPAD, "Search Results ({0})"), Products.Count);
		}

		public string AddSelectedLabel
		{
			get => string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_IPAD_ADD_SELECTED, MessageCatalogConstants.MSG_CAT_IPAD, "Add Selected ({0})"), SelectedProducts.Count);
		}

		public bool EnableAddSelected
		{
			get => SelectedProducts.Count > 0;
		}

		public RelayCommand SelectAllCommand
		{
			get
			{
				if (_selectAllCommand == null)
					_selectAllCommand = new RelayCommand(SelectAll);

				return _selectAllCommand;
			}
		}

		public RelayCommand AddSelectedCommand
		{
			get
			{
				if (_addSelectedCommand == null)
					_addSelectedCommand = new RelayCommand(AddSelected);

				return _addSelectedCommand;
			}
		}

		public OrderProductSearch()
		{

		}

		public OrderProductSearch(VMOrder order)
		{
			Order = order;

			SelectedProducts.CollectionChanged += SelectedProducts_CollectionChanged;
		}

		private void SelectedProducts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged("AddSelectedLabel");
			RaisePropertyChanged("EnableAddSelected");
		}

		/// <summary>
		/// Returns true of the Order Product is valid in product line, always true in UI version
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		public bool IsValidForProductLine(OrderProduct product)
		{
			//Multi-selection is not valid for product line, nor editing of sections without value
			if (SelectedProducts.Count > 1 || (SelectedProducts.Count == 1 && SelectedProducts[0] != product))
				return false;

			//Check if a valid line is even possible
			if (!ProductLineSupported(product))
				return false;

			return true;
		}

		/// <summary>
		/// Returns true if product line will work with and Order Product for Ordering
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		private bool ProductLineSupported(OrderProduct product)
		{
			//Variable kits are not valid
			if (product.IsKit && !product.IsFixedKit())
				return false;
			//Without enhanced packs, you can't edit a bundle
			if (product.IsBundle && !Order.EnhancedBundlePacksSupported)
				return false;

			return true;
		}

		/// <summary>
		/// Return true if product has a valid product line (even if blank)
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		private bool HasValidProductLine(OrderProduct product)
		{
			//Efficiency methos to test quicker than GetValidProductLine()
			return Products.Contains(product) && ProductLineSupported(product) && GetValidProductLine(product) != null;
		}

		/// <summary>
		/// Unlike HasValidProductLine this does not create or fetch a line; the
		/// CheckValidProductLine result is ignored, so a bundle missing from Order.Bundles still
		/// counts as valid here.
		/// </summary>
		private bool HasValidProductLineQuick(OrderProduct product)
		{
			//Efficiency methos to test even quicker than HasValidProductLine()
			if (Products.Contains(product) && ProductLineSupported(product))
			{
				CheckValidProductLine(product);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns ordered product line for this order product
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		public VMOrderLine GetValidProductLine(OrderProduct product)
		{
			if (Order.EnhancedBundlePacksSupported && product.IsBundle)
			{
				//Get the moe up to date bundle def
				BundleGroup bundleGroup = Order.Bundles.FirstOrDefault(x => x.Product.id == product.Product.id);

				if (bundleGroup == null)
					return null;
				//Try to get existing line
				VMBundlePackOrderLine bundlepackLine = Order.BundlePackLines.FirstOrDefault(x => x.BundleGroup.Product.id == product.Product.id);

				//If there was no line, create a temp one
				if (bundlepackLine == null)
				{
					var orderLine = product.CreateMOrderLine(Order, GetSelectedProductGroup(), 0);
					bundlepackLine = new VMBundlePackOrderLine(Order, bundleGroup.OrderProduct, orderLine, bundleGroup);
				}

				return bundlepackLine;
			}
			else
			{
				// Non-bundle products, and bundles without enhanced packs, use the first line
				// GetOrderLines yields, or null when it yields none.
				return product.GetOrderLines(Order, GetSelectedProductGroup(), true, true).FirstOrDefault();
			}
		}

		/// <summary>
		/// True if the sets of product lines are still valid
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		public bool CheckValidProductLine(OrderProduct product)
		{
			if (Order.EnhancedBundlePacksSupported && product.IsBundle)
			{
				//Get the moe up to date bundle def
				BundleGroup bundleGroup = Order.Bundles.FirstOrDefault(x => x.Product.id == product.Product.id);

				if (bundleGroup == null)
					return false;
			}

			return true;
		}

		//Production Property: bool? IsInMoveUp
		private bool? _isInMoveUp = null;
		public bool? IsInMoveUp
		{
			get { return _isInMoveUp; }
			set
			{
				if (_isInMoveUp != value)
				{
					_isInMoveUp = value;
					RaisePropertyChanged("IsInMoveUp");
				}
			}
		}

		//Production Property: bool MoveHandled
		private bool _moveHandled = false;
		public bool MoveHandled
		{
			get { return _moveHandled; }
			set
			{
				if (_moveHandled != value)
				{
					_moveHandled = value;
					RaisePropertyChanged("MoveHandled");
				}
			}
		}

		List<OrderProduct> _moveUpDownList = new List<OrderProduct>();

		/// <summary>
		/// Rebuilds the list of products/lines that can be selected using Move Up/Down. Should be rebuilt
		/// any time the product search list changes or if any product changes its ability to be valid as a
		/// possible ordered line (like assortment or quantity changes)
		/// </summary>
		public void RebuildMoveUpDownList()
		{
			_moveUpDownList.Clear();

			foreach (OrderProduct orderProduct in Products)
			{
				if (HasValidProductLineQuick(orderProduct))
					_moveUpDownList.Add(orderProduct);
			}
		}

		/// <summary>
		/// Returns true if Move Up is allowed in the product search
		/// </summary>
		/// <returns></returns>
		public bool CanMoveUp()
		{
			if (MoveHandled)
				return true;

			if (Order.SelectedProduct == null)
				return false;

			if (_moveUpDownList.Count > 0)
			{
				// IndexOf returns -1 when the selected product is not in the move list, and 0 when
				// it is first; both fail the "< 1" test, so there is nothing above to move to.
				int currentIdx = _moveUpDownList.IndexOf(Order.SelectedProduct);

				if (currentIdx < 1)
					return false;

				//Need to test if any item in rest of list has a valid product/line
				for (int i = currentIdx - 1; i >= 0; --i)
				{
					if (HasValidProductLine(_moveUpDownList[i]))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Return true if Move Down is allowed in the Product Search
		/// </summary>
		/// <returns></returns>
		public bool CanMoveDown()
		{
			if (MoveHandled)
				return true;

			if (Order.SelectedProduct == null)
				return false;

			if (_moveUpDownList.Count > 0)
			{
				int currentIdx = _moveUpDownList.IndexOf(Order.SelectedProduct);

				// -1 means the selected product is not in the move list; the last index has no
				// next item.
				if (currentIdx < 0 || currentIdx == _moveUpDownList.Count - 1)
					return false;

				//Need to test if any item in rest of list has a valid product/line
				for (int i = currentIdx + 1; i < _moveUpDownList.Count; ++i)
				{
					if (HasValidProductLine(_moveUpDownList[i]))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Move Up in the Product Search list from the current selected product
		/// </summary>
		public bool MoveUp()
		{
			//Kind of a hack - this helps overcome the ordering busted dual UI hack to jump ahead
			//in tab order
			if (MoveHandled)
			{
				MoveHandled = false;
				return true;
			}

			if (!CanMoveUp())
				return false;

			if (_moveUpDownList.Count > 0)
			{
				//Need to test if any item in rest of list has a valid product/line
				for (int i = _moveUpDownList.IndexOf(Order.SelectedProduct) - 1; i >= 0; --i)
				{
					if (HasValidProductLine(_moveUpDownList[i]))
					{
						SeltaVo.ViewModel.OrderManagement.OrderLine.VMOrderLine line = GetValidProductLine(_moveUpDownList[i]);

						ChangeSelectedProductLine(_moveUpDownList[i], line);

						// The move list is rebuilt after every move because the newly selected
						// line can change which products still qualify.
						RebuildMoveUpDownList();
						return true;
					}
				}
			}

			// Reached only when no earlier product has a valid line; the whole selection is
			// cleared and false is returned.
			_moveUpDownList.Clear();
			ChangeSelectedProductLine(null, null);
			return false;
		}

		/// <summary>
		/// Move Down in the Product Search list from the current selected product
		/// </summary>
		public bool MoveDown()
		{
			//Kind of a hack - this helps overcome the ordering busted dual UI hack to jump ahead
			//in tab order
			if (MoveHandled)
			{
				MoveHandled = false;
				return true;
			}

			if (!CanMoveDown())
				return false;

			if (_moveUpDownList.Count > 0)
			{
				//Need to test if any item in rest of list has a valid product/line
				for (int i = _moveUpDownList.IndexOf(Order.SelectedProduct) + 1; i < _moveUpDownList.Count; ++i)
				{
					if (HasValidProductLine(_moveUpDownList[i]))
					{
						SeltaVo.ViewModel.OrderManagement.OrderLine.VMOrderLine line = GetValidProductLine(_moveUpDownList[i]);

						ChangeSelectedProductLine(_moveUpDownList[i], line);

						RebuildMoveUpDownList();
						return true;
					}
				}
			}

			_moveUpDownList.Clear();
			ChangeSelectedProductLine(null, null);
			return false;
		}

		/// <summary>
		/// This is a highly productized method to coordinate product and product lines. There is a lot of
		/// fudging in here to support hacks to update the observable collections and setting the selected
		/// (which cannot technically be in a multi-selected state).
		/// </summary>
		/// <param name="product"></param>
		/// <param name="line"></param>
		public void ChangeSelectedProductLine(OrderProduct product, SeltaVo.ViewModel.OrderManagement.OrderLine.VMOrderLine line)
		{
			if (line != null)
			{
				if (Order.SelectedProduct != null && Order.SelectedProduct != product)
				{
					// Only the old selected product is removed; other multi-selected products
					// stay, which then makes IsValidForProductLine return false.
					if (SelectedProducts.Contains(Order.SelectedProduct))
						SelectedProducts.Remove(Order.SelectedProduct);
				}

				if (!SelectedProducts.Contains(product))
					SelectedProducts.Add(product);

				Order.SelectedProduct = product;
				Order.SelectedProductLine = line;
			}
			else
			{
				Order.SelectedProduct = null;
				Order.SelectedProductLine = null;
				Order.ProductSearch.ClearSelections();
			}
		}

		public override void Cleanup()
		{
			SelectedProducts.CollectionChanged -= SelectedProducts_CollectionChanged;
		}

		/// <summary>
		/// Iterates over a copy because adding lines can change SelectedProducts while looping.
		/// </summary>
		private void AddSelected()
		{
			// Clone to prevent collection modified exception
			foreach (var prod in SelectedProducts.ToList())
			{
				if (prod.IsBundle)
				{
					var bundle = Order.Bundles.FirstOrDefault(x => x.Product.id == prod.Product.id);
					if (bundle != null)
					{
						//If enhanced bundle packs, then don't add lines
						if (Order.EnhancedBundlePacksSupported)
						{
							VMBundlePackOrderLine line = Order.BundlePackLines.FirstOrDefault(x => x.BundleGroup.Product.id == prod.Product.id);

							//Create a new one as needed to support product search
							if (line == null)
							{
								var orderLine = prod.CreateMOrderLine(Order, GetSelectedProductGroup(), 0);
								line = new VMBundlePackOrderLine(Order, bundle.OrderProduct, orderLine, bundle);
								line.AddToOrder();
							}

							if (line != null)
							{
								// A null quantity is set to 0 on the underlying line first so the
								// increment below yields 1 instead of staying null.
								if (line.Quantity == null)
									line.OrderLine.quantity__v = 0;

								line.Quantity = line.Quantity + 1;
							}
						}
						else
						{
							//Get a list of possible bundle lines - preferably with something ordered
							foreach (KeyValuePair<string, long> pair in bundle.BundleItems)
							{
								string prodId = pair.Key;
								long qty = pair.Value;

								OrderProduct orderProduct = Order.OrderCatalog.FirstOrDefault(x => x.Product.id == prodId);
								if (orderProduct != null)
								{
									var lines = orderProduct.GetOrderLines(Order, GetSelectedProductGroup(), true, false);

									foreach (SeltaVo.ViewModel.OrderManagement.OrderLine.VMOrderLine orderLine in lines)
									{
										//Simple order of use rule for bundle packs, use the first one available
										if (orderLine.CanEdit)
										{
											orderLine.OrderLine.LineQuantity += qty;
											orderLine.OrderLine.added_from_pack__v = true;
											orderLine.OnQuantityChanged(true, true);
											break;
										}
									}
								}
							}
						}
					}
				}
				else
				{
					//There is supposed to be only one line, but there may not be for some fringe data conditions
					//that could exist from mobile data or otherwise - so skip any lines that already exist
					var lines = prod.GetOrderLines(Order, GetSelectedProductGroup(), true, true);

					foreach (SeltaVo.ViewModel.OrderManagement.OrderLine.VMOrderLine orderLine in lines)
					{
						// A line is only added when its product has no lines yet, so adding the
						// same product twice does not create duplicates.
						if (orderLine.Product.Lines.Count == 0)
						{
							orderLine.AddToOrder();

							// Outside remote entry the new line is marked changed right away.
							if ((Order.TouchEntryMode & TouchEntryMode.RemoteEntry) == 0)//If Remote entry we need to set the is changed later on SendToPortal
							{
								orderLine.OrderLine.IsChanged_vod = true;
							}
						}
					}
				}
			}

			//Fire a calculate order event so that rule engines can pick up the new lines.
			Order.RuleEngine.OnCalculateOrder();

			// Selections are cleared and hits rebuilt so the products just added drop out of the
			// results.
			ClearSelections();
			UpdateHits();
		}

		/// <summary>
		/// Toggles all available rows in Search Result table
		/// toggle on: Select all if not all rows are selected
		/// toggled off: Unselect all
		/// </summary>
		void SelectAll()
		{
			if (SelectedGroup == GroupProduct.GroupProductBundle)
			{
				//If Bundle is updated, then service messages and SelectAll logic would have to change here and in main control
				if (SelectedProducts.Count == Products.Count)
				{

					while (SelectedProducts.Count > 0)
						SelectedProducts.RemoveAt(0);

				}
				else
				{

					foreach (OrderProduct orderProduct in Products)
					{
						if (!SelectedProducts.Contains(orderProduct))
							SelectedProducts.Add(orderProduct);
					}
				}
			}
			else
			{
				int count = Products.Count(x => !x.IsBundle);

				if (SelectedProducts.Count == count)
				{

					while (SelectedProducts.Count > 0)
						SelectedProducts.RemoveAt(0);

				}
				else
				{

					foreach (OrderProduct orderProduct in Products)
					{
						if (!orderProduct.IsBundle && !SelectedProducts.Contains(orderProduct))
							SelectedProducts.Add(orderProduct);
					}
				}
			}
		}

		/// <summary>
		/// Somewhat productized way to init the Product Search dataset
		/// </summary>
		public void InitProductSearch()
		{
			_brands.Clear();
			_groups.Clear();
			_bundles.Clear();

			foreach (var item in Order.BrandProducts)
			{
				if (Order.OrderCatalog.FirstOrDefault(x => x.Brand.id == item.id) != null)
					_brands.Add(item);
			}

			foreach (var item in Order.GroupProducts)
			{
				if (!item.Product.bundle_pack__v && Order.OrderCatalog.FirstOrDefault(x => x.GroupIds.Contains(item.Product.id)) != null)
					_groups.Add(item);
			}

			foreach (var item in Order.Bundles)
			{
				if (Order.OrderCatalog.FirstOrDefault(x => x.BundleIds.Contains(item.Product.id)) != null)
					_bundles.Add(item);
			}

			// "All" is always first among brands. Groups are ordered as Bundle (only if bundles
			// exist), All, Unassigned, then catalog groups and view groups; _allIdx stores where
			// All sits, 0 or 1.
			_brands.Insert(0, MProduct.ProductAll);
			int allIdx = 0;

			if (_bundles.Count > 0)
				_groups.Insert(allIdx++, GroupProduct.GroupProductBundle);

			_allIdx = allIdx;
			_groups.Insert(allIdx++, GroupProduct.GroupProductAll);
			_groups.Insert(allIdx++, GroupProduct.GroupProductUnassigned);

			//Add View based Product Groups
			foreach (ProductViewGroup item in Order.ProductViewGroups)
			{
				_groups.Add(item);
			}

			//Create the Products set for the Search Results
			Products.Clear();

			foreach (var item in Order.OrderCatalog)
			{
				Products.Add(item);
			}

			//Refresh display
			RefreshFilter();
		}

		/// <summary>
		/// Rebuilds the filter used for the Search Products using Group and Brand
		/// </summary>
		public void RefreshFilter()
		{
			// RefreshFilter always resets the group to All, using _allIdx so the Bundle entry is
			// skipped when it is present.
			SelectedGroup = _groups.ElementAt(_allIdx);

			if (string.IsNullOrEmpty(Order.ProductFilterId))
			{
				//No filter on groups, use Index 0 (i.e. All)
				SelectedBrand = _brands.ElementAt(0);
				UpdateGroups();
				UpdateBrands();
			}
			else
			{
				//Need to redirect the filter if the Brand does not exist (rules from before still lingering)
				MProduct tempBrand = _brands.FirstOrDefault(x => x.id == this.Order.ProductFilterId);

				if (tempBrand != null)
				{
					//Set filter brand
					SelectedBrand = tempBrand;

					UpdateGroups();
					UpdateBrands();
				}
				else
				{
					//No filter on groups, use Index 0 (i.e. All)
					SelectedBrand = _brands.ElementAt(0);

					UpdateGroups();
					UpdateBrands();
				}
			}
		}

		//Turn the visibility logic into a single common test
		public bool ShouldShowOrderLine(VMOrderLine line)
		{
			OrderProduct product = line.Product;
			OrderProduct orderProduct = product;

			//If is KitItem, test the Kit instead for filter cutting
			if (product is KitItemOrderProduct)
			{
				KitItemOrderProduct kitItemProduct = product as KitItemOrderProduct;
				product = kitItemProduct.Kit;

				if (!kitItemProduct.Kit.IsFixed)
					orderProduct = line.Product;
				else
					orderProduct = product;
			}

			KitOrderProduct kitProduct = product as KitOrderProduct;

			//Check Groups and Brands first
			if (SelectedGroup != GroupProduct.GroupProductBundle && !FilterByGroup(product, true))
				return false;

			if (!FilterByBrand(product))
				return false;

			//The Kit and the KitItems are in the search catalog, but we don't want both showing up on
			//all products at the same time, so don't do a Product Name search only search the Product number
			if (!string.IsNullOrEmpty(_searchString) && orderProduct.Product.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
			{
				//If the product id exists and it matches, keep the line
				if (string.IsNullOrEmpty(orderProduct.Product.product_identifier__v) || orderProduct.Product.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
				{
					bool found = false;

					//Look into Kit Items as well
					if (kitProduct != null && kitProduct.IsFixed)
					{
						foreach (KitItemOrderProduct kitItem in kitProduct.KitItems)
						{
							if (kitItem.Product.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) != -1)
							{
								found = true;
								break;
							}
							else if (!string.IsNullOrEmpty(kitItem.Product.product_identifier__v) && kitItem.Product.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) != -1)
							{
								found = true;
								break;
							}
						}
					}

					if (!found)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Somewhat productized way to build the Product List for the Order Product Search
		/// </summary>
		internal void UpdateHits()
		{
			//Deal with Delivered Orders - for some specific cases, show nothing
			if (Order.Order.delivery_order__v || Order.DeleteLinesOnly)
			{
				while (Products.Count > 0)
					Products.RemoveAt(0);
			}
			else
			{
				//If Bundle requested, we just return Bundles
				if (SelectedGroup == GroupProduct.GroupProductBundle)
				{
					List<OrderProduct> bundleMembers = new List<OrderProduct>();

					foreach (BundleGroup bundleGroup in Bundles)
					{
						bool AddBundle = false;

						//Need to test Assortments - if we are using assortments, see if SKUs exist
						if (Order != null && Order.SelectedAssortment != OrderAssortment.AssortmentNone && !Order.SelectedAssortment.Assortment.all_others__v)
						{
							List<string> validkeys = bundleGroup.BundleItems.Keys.Where(x => Order.OrderCatalog.Any(y => y.Product.id == x)).ToList();

							//Check if any the bundle members are assorted
							if (Order.SelectedAssortment.Lines.Any(x => validkeys.Contains(x.product__v)))
								AddBundle = true;
						}
						else
						{
							AddBundle = true;
						}

						//If filtered, we need to deal with filters to throw out entries
						if (AddBundle && !string.IsNullOrEmpty(_searchString) && bundleGroup.Product.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
						{
							//If the product id exists and it matches, keep the line
							if (string.IsNullOrEmpty(bundleGroup.Product.product_identifier__v) || bundleGroup.Product.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
							{
								AddBundle = false;
							}
						}

						if (AddBundle)
							bundleMembers.Add(bundleGroup.OrderProduct);
					}

					Products.Replace(bundleMembers);
				}
				else
				{
					List<OrderProduct> products = new List<OrderProduct>();
					List<OrderProduct> filteredOutProducts = new List<OrderProduct>();

					// Short circuit logic here, for certain user settings, options are pre-filtered
					List<OrderProduct> possiblePreFilteredProducts = Order.OrderCatalog.ToList();

					// An assortment filter applies only when one is selected and it is not the
					// "all others" assortment; otherwise every catalog product passes this stage.
					if (Order != null && Order.SelectedAssortment != OrderAssortment.AssortmentNone && !Order.SelectedAssortment.Assortment.all_others__v)
					{
						//First filter out products not assorted
						foreach (OrderProduct item in possiblePreFilteredProducts)
						{
							if (!Order.SelectedAssortment.Lines.Any(x => x.product__v == item.Product.id))
								filteredOutProducts.Add(item);
						}

						//Filter bundles (if available) removing bundles with no SKUs left in the filter
						foreach (BundleGroup bundleGroup in Bundles)
						{
							List<string> validkeys = bundleGroup.BundleItems.Keys.Where(x => Order.OrderCatalog.Any(y => y.Product.id == x)).ToList();

							if (!Order.SelectedAssortment.Lines.Any(x => validkeys.Contains(x.product__v)))
								filteredOutProducts.Add(bundleGroup.OrderProduct);
						}
					}

					// Bundle order products are appended after the assortment pass, so a bundle
					// only stays out when it was put in filteredOutProducts above; Except then
					// removes both filtered products and filtered bundles.
					foreach (BundleGroup bundleGroup in Bundles)
					{
						possiblePreFilteredProducts.Add(bundleGroup.OrderProduct);
					}

					List<OrderProduct> filteredProductList = possiblePreFilteredProducts.Except(filteredOutProducts).ToList();
					// Sort relies on OrderProduct's own comparison order; the hits keep that order
					// because they are added in this sequence.
					filteredProductList.Sort();

					//Cache a filtered product collection before we filter by Search criteria so we can
					//remove any selected products that are no longer in the list
					List<VMOrderLine> noneOrderedProductList = Order.OrderLines.Where(x => !x.IsBundlePack).ToList();

					//Base Filter Search on Groups and Brands first
					foreach (OrderProduct item in filteredProductList)
					{
						bool AddProduct = FilterByGroup(item);
						if (AddProduct)
							AddProduct = FilterByBrand(item);

						if (AddProduct)
							AddProduct = noneOrderedProductList.All(x => x.Product.Product.id != item.Product.id);

						KitOrderProduct kitProduct = item as KitOrderProduct;

						//If it is a Fixed  Kit and one KitItem is in Order, remove the Kit too
						if (AddProduct && kitProduct != null)
						{
							bool valid = true;

							foreach (KitItemOrderProduct kitItem in kitProduct.KitItems)
							{
								if (noneOrderedProductList.Any(x => x.Product.Product.id == kitItem.Product.id))
								{
									valid = false;
									break;
								}
							}

							AddProduct = valid;
						}

						//If filtered, we need to deal with filters to throw out entries
						if (AddProduct && !string.IsNullOrEmpty(_searchString) && item.Product.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
						{
							//If the product id exists and it matches, keep the line
							if (string.IsNullOrEmpty(item.Product.product_identifier__v) || item.Product.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) == -1)
							{
								AddProduct = false;

								if (kitProduct != null)
								{
									foreach (KitItemOrderProduct kitItem in kitProduct.KitItems)
									{
										if (kitItem.Product.name__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) != -1)
										{
											AddProduct = true;
											break;
										}
										else if (!string.IsNullOrEmpty(kitItem.Product.product_identifier__v) && kitItem.Product.product_identifier__v.IndexOf(_searchString, StringComparison.OrdinalIgnoreCase) != -1)
										{
											AddProduct = true;
											break;
										}
									}
								}
							}
						}

						if (AddProduct)
						{
							products.Add(item);
						}
					}

					//Aggregate to prevent collection modified error
					List<OrderProduct> selectedProducts = new List<OrderProduct>();

					foreach (OrderProduct product in SelectedProducts)
					{
						if (products.Contains(product))
						{
							selectedProducts.Add(product);
						}
					}

					// Selections that survived the new filter are captured before the swap and
					// re-added after it, because replacing Products can drop them from
					// SelectedProducts; products no longer in the hits stay unselected.
					Products.ReplaceDumblogic(products);

					//Aggregate to prevent collection modified error
					foreach (OrderProduct Product in selectedProducts)
					{
						if (!SelectedProducts.Contains(Product))
						{
							SelectedProducts.Add(Product);
						}
					}
				}
			}

			//Set label
			ProductSearchChanged = true;

			//for some reason, rebuilding the display causes formula locators to not work, part of the Product Search Hack for FKit Search
			if (RebuildDisplay)
			{
				Order.RebuildDisplayItems(false);
				RebuildDisplay = false;
			}

			ProductSearchChanged = false;

			//Update UI bindings to get updated labels
			RaisePropertyChanged("SearchResultLabel");
			RaisePropertyChanged("NoRecordsLabel");

		}

		private bool FilterByGroup(OrderProduct item, bool filterBundlePack = false)
		{
			//Switch by page rules
			if (_selectedGroup is ProductViewGroup)
			{
				//One line, let the Order Product Filter determine visibility
				return (_selectedGroup as ProductViewGroup).OrderProductView.RunFilter(item);
			}
			else
			{
				// Group ids are compared as literal strings: "All" keeps everything, "Unassigned"
				// keeps only products with no group ids (and, when filterBundlePack is set, no
				// bundles), any other id requires the product to list that group.
				switch (_selectedGroup.Product.id)
				{
					case "All":
						break;
					case "Unassigned":
						if (item.GroupIds.Any() || (filterBundlePack && item.IsBundle))
							return false;
						break;
					default:
						if (!item.GroupIds.Contains(_selectedGroup.Product.id))
							return false;
						break;
				}
			}

			return true;
		}

		private bool FilterByBrand(OrderProduct item)
		{
			return (_selectedBrand.id == "All" || item.Brand.id == _selectedBrand.id);
		}

		/// <summary>
		/// Returns a valid non-System Defined Group, to avoid SFDC ID Changin between releases
		/// </summary>
		/// <returns></returns>
		public MProduct GetSelectedProductGroup()
		{
			// The built-in All, Unassigned and Bundle groups map to ProductNone, so new order
			// lines never receive one of these pseudo groups.
			if (_selectedGroup.Product.id == "All" || _selectedGroup.Product.id == "Unassigned" || _selectedGroup.Product.id == "Bundle")
				return MProduct.ProductNone;

			return _selectedGroup.Product;
		}

		/// <summary>
		/// Clear the Order Product Search Selections
		/// </summary>
		public void ClearSelections()
		{
			while (SelectedProducts.Count > 0)
				SelectedProducts.RemoveAt(0);

			Order.SelectedProduct = null;
			Order.SelectedProductLine = null;
		}

		/// <summary>
		/// Updates the Brands dataset for all filters
		/// </summary>
		internal void UpdateBrands(bool updateHits = true)
		{
			ClearSelections();

			if (updateHits)
				UpdateHits();

			// Brands are limited to those that have a product in the catalog under the current
			// group; with an assortment, the brand must also own an assorted product.
			List<OrderProduct> Hits = GetFilteredProducts();

			IEnumerable<OrderProduct> Filtered = Hits.Where(x => FilterByGroup(x));

			_brands.Clear();
			_brands.Add(MProduct.ProductAll);

			foreach (SeltaVo.Model.MProduct item in Order.BrandProducts)
			{
				if (Filtered.FirstOrDefault(x => x.Brand.id == item.id) != null)
				{
					//Need to test Assortments - if we are using assortments, see if SKUs exist
					if (Order != null && Order.SelectedAssortment != OrderAssortment.AssortmentNone && !Order.SelectedAssortment.Assortment.all_others__v)
					{
						foreach (MAssortmentLine line in Order.SelectedAssortment.Lines)
						{
							OrderProduct orderProduct = Hits.FirstOrDefault(x => x.Product.id == line.product__v);

							if (orderProduct != null && item.id == orderProduct.Brand.id)
							{
								_brands.Add(item);
								break;
							}
						}
					}
					else
					{
						_brands.Add(item);
					}
				}
			}

			//Add the current Selected Brand, if it doesn't exist
			if (!_brands.Contains(_selectedBrand))
				_brands.Add(_selectedBrand);

			if (updateHits)
			{
				ClearSelections();
				UpdateHits();
			}

			RaisePropertyChanged("SelectedBrand");
		}

		/// <summary>
		/// Updates the Groups dataset for all filters
		/// </summary>
		public void UpdateGroups(bool updateHits = true)
		{
			ClearSelections();

			if (updateHits)
				UpdateHits();

			List<OrderProduct> Hits = GetFilteredProducts();

			IEnumerable<OrderProduct> Filtered = Hits.Where(x => FilterByBrand(x));

			_groups.Clear();
			int allIdx = 0;

			// The Bundle entry appears only when bundles exist and, under an assortment, at least
			// one bundle item is assorted.
			if (Bundles.Count > 0)
			{
				if (Order != null && Order.SelectedAssortment != OrderAssortment.AssortmentNone && !Order.SelectedAssortment.Assortment.all_others__v)
				{
					//Check for any bundles assorted
					if (Bundles.Any(x => x.BundleItems.Keys.Intersect(Order.SelectedAssortment.Lines.Select(y => y.product__v)).Count() > 0))
						_groups.Insert(allIdx++, GroupProduct.GroupProductBundle);
				}
				else
				{
					_groups.Insert(allIdx++, GroupProduct.GroupProductBundle);
				}
			}

			_allIdx = allIdx;
			_groups.Insert(allIdx++, GroupProduct.GroupProductAll);
			_groups.Insert(allIdx++, GroupProduct.GroupProductUnassigned);

			foreach (GroupProduct item in Order.GroupProducts)
			{
				if (!item.Product.bundle_pack__v && Filtered.FirstOrDefault(x => x.GroupIds.Contains(item.Product.id)) != null)
				{
					//Need to test Assortments - if we are using assortments, see if SKUs exist
					if (Order != null && Order.SelectedAssortment != OrderAssortment.AssortmentNone && !Order.SelectedAssortment.Assortment.all_others__v)
					{
						if (Order.SelectedAssortment.Lines.Any(x => item.Children.Contains(x.product__v)))
						{
							_groups.Add(item);
						}
					}
					else
					{
						_groups.Add(item);
					}                    
				}                
			}

			//Add View based Product Groups
			foreach (ProductViewGroup EachPVG in Order.ProductViewGroups)
			{
				_groups.Add(EachPVG);
			}

			if (updateHits)
			{
				// A group that has vanished from the rebuilt list falls back to All. When All
				// brands is combined with the Bundle group, the group also switches to All and the
				// full filter runs again.
				if (!_groups.Contains(_selectedGroup))
				{
					SelectedGroup = GroupProduct.GroupProductAll;
					UpdateHits();
				}
				else if (_selectedBrand == MProduct.ProductAll && _selectedGroup == GroupProduct.GroupProductBundle)
				{
					//Current choice isn't valid, invalidate bundles if available
					SelectedGroup = GroupProduct.GroupProductAll;
					UpdateFilter();
				}
			}

			RaisePropertyChanged("SelectedGroup");
		}

		internal List<OrderProduct> GetFilteredProducts()
		{
			return Order.OrderCatalog.ToList();
		}

		/// <summary>
		/// Apply current filter (from combobox / bold1 void method in FDA base UI)
		/// </summary>
		internal void UpdateFilter()
		{
			// Brand and group lists are rebuilt with updateHits false so they do not clear
			// selections or query hits a second time after the UpdateHits call above.
			ClearSelections();
			UpdateHits();
			UpdateBrands(false);
			UpdateGroups(false);
			RaisePropertyChanged("FilterName");
		}
	}
}
