/*
 * Represents one orderable product, wrapping its product record, brand, list price rule, default
 * quantity and the order lines already made for it. Type flags such as brand, group, kit item and
 * bundle come from the product record. The virtual members let derived kinds change quantity
 * handling, totals, sort keys and line creation. GetOrderLines either returns the existing lines
 * or, when asked to create and none exist, builds one new line through CreateMOrderLine, which
 * fills an order line from the product and the order. CompareTo sorts products by sort code with
 * blank codes last, then by name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.OrderManagement
{
    public class OrderProduct : TortenexObservableObject, IComparable<OrderProduct>, IRelatedListSelectable
    {
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public HashSet<string> GroupIds = new HashSet<string>();
        public HashSet<string> BundleIds = new HashSet<string>();
        private ObservableCollection<VMOrderLine> _lines = new ObservableCollection<VMOrderLine>();
        private MProduct _product;
        public MProduct Product
        {
            get { return _product; }
            set
            {
                // Null is replaced by the placeholder product so the type flags, sort keys and
                // line creation can dereference Product; until this setter first runs, the field
                // is null and those members would throw.
                var productToSet = value;
                if (productToSet == null)
                {
                    productToSet = MProduct.ProductNone;
                }
                _product = productToSet;
            }
        }

        public MProduct Brand;

        private long? _defaultOrderCount;
        public long? DefaultOrderCount
        {
            get { return _defaultOrderCount; }
            set { _defaultOrderCount = value; }
        }

        public bool IsBrand
        {
            get { return _product.eProductType == EnumProductType.eProductTypeBrand; }
        }

        public bool IsGroup
        {
            get { return _product.eProductType == EnumProductType.eProductTypeGroup; }
        }

        public bool IsKitItem
        {
            get { return _product.eProductType == EnumProductType.eProductTypeKitItem; }
        }

        public bool IsBundle
        {
            // A bundle is a group record whose bundle pack flag is set, so a bundle is also
            // reported by IsGroup.
            get { return _product.bundle_pack__v && _product.eProductType == EnumProductType.eProductTypeGroup; }
        }

        public bool IsKit { get; set; }

        public OrderRule ListPriceRule { get; set; }

        public ObservableCollection<VMOrderLine> Lines
        {
            get => this._lines;
        }

        public long Quantity
        {
            get => _quantity;
            set
            {
                if (_quantity != value)
                {
                    _quantity = value;
                    RaisePropertyChanged(nameof(Quantity));
                }
            }
        }

        private long _quantity;
        private MProductInformation _prodInfo;
        private bool _isRLSelected;

        public MProductInformation ProductInformation
        {
            get { return this._prodInfo; }
            set { this._prodInfo = value; }
        }
        
        public OrderProduct()
        {
        }

        /// <summary>
        /// True for anything that is not a kit and for fixed kits; because the base IsFixedKit
        /// returns false, a kit of this base type hides the quantity search unless a derived class
        /// overrides it.
        /// </summary>
        public bool ShowQuantitySearch => !IsKit || (IsKit && IsFixedKit());

        public bool IsRLSelected
        {
            get => _isRLSelected;
            set
            {
                if (_isRLSelected != value)
                {
                    _isRLSelected = value;

                    RaisePropertyChanged(nameof(IsRLSelected));
                }

            }
        }

        public void UpdateProductInformation(string accountId)
        {
            // Without metadata for product information, the current value is left untouched;
            // otherwise it becomes the first record matching this account and product, or null
            // when none matches or the result is another type.
            if (_metadataProvider.GetDescribeObjectResult("product_information__v", null) != null)
            {
                // Single quotes in both ids are doubled so each id stays inside its quoted
                // literal.
                string query = $"account__v = '{accountId?.Replace("'", "''")}' AND product__v = '{Product.id?.Replace("'", "''")}'";

                this._prodInfo = DataServiceUtils.GetObjectsByQuery("product_information__v", query).FirstOrDefault() as MProductInformation;
            }
        }

        public RelayCommand RLItemSelectedCommand
        {
            get => null;
        }

        public override void Cleanup()
        {
            // Cleans up the product, each line, and the brand and list price rule when present,
            // and zeroes Quantity, which raises a change if it was non-zero; the Lines collection
            // itself is not emptied, which Reset does.
            base.Cleanup();
            Product.Cleanup();
            Quantity = 0;
            foreach (VMOrderLine line in Lines)
            {
                line.Cleanup();
            }
            Brand?.Cleanup();
            ListPriceRule?.Cleanup();
        }

        public virtual void Reset()
        {
            Lines.Clear();
        }

        public virtual bool IsFixedKit()
        {
            return false;
        }

        public virtual bool UseAmountForTotal()
        {
            return true;
        }

        public virtual bool UseAmountForDiscount()
        {
            return true;
        }

        public virtual string GetSortCode()
        {
            return Product.sort_code__v;
        }

        public virtual string GetSortName()
        {
            return Product.name__v;
        }

        public virtual long GetDefaultQuantity()
        {
            // A missing default order count yields 0.
            return DefaultOrderCount ?? 0;
        }

        public virtual IEnumerable<VMOrderLine> GetOrderLines(VMOrder order, MProduct selectedGroup, bool create, bool addDefaultQuantity = true)
        {
            // Example: with create true and no lines, exactly one new line is returned, holding
            // the default quantity or 0 and priced from the list price; it is not added to Lines
            // here, so a second call builds another. With existing lines, or with create false,
            // the existing collection is returned as is, possibly empty.
            if (create && Lines.Count == 0)
            {
                List<VMOrderLine> result = new List<VMOrderLine>();

                MOrderLine mOrderLine = CreateMOrderLine(order, selectedGroup, 
                        addDefaultQuantity ? GetDefaultQuantity() : 0);
                VMOrderLine orderLine = new VMOrderLine(order, this, mOrderLine)
                {
                    VMState = eObjectState.New
                };
                orderLine.PostInitInstance();
                orderLine.SetProductListPrice();
                result.Add(orderLine);

                return result;
            }

            return Lines;
        }

        public virtual IEnumerable<VMOrderLine> GetBundlePackLines(VMOrder order, MProduct selectedGroup)
        {
            List<VMOrderLine> result = new List<VMOrderLine>();
            // Always builds a fresh line with no quantity and, unlike GetOrderLines, ignores
            // existing Lines and sets no list price.
            MOrderLine mOrderLine = CreateMOrderLine(order, selectedGroup, null);

            var bundlePackLine = new VMOrderLine(order, this, mOrderLine)
            {
                VMState = eObjectState.New
            };
            bundlePackLine.PostInitInstance();
            result.Add(bundlePackLine);

            return result;
        }

        public virtual bool IsInContract(MContract contract)
        {
            // Membership is decided by this product's id alone, against the contract's product id
            // collection.
            return contract.ContractProductIds.Contains(this.Product.id);
        }

        public virtual bool IsInCampaign(string id)
        {
            // False when there is no list price rule; otherwise compares that rule's campaign with
            // the given id.
            return ListPriceRule != null && ListPriceRule.order_campaign__v == id;
        }

        public int CompareTo(OrderProduct other)
        {
            string thisSortCode = GetSortCode();
            string otherSortCode = other.GetSortCode();

            // The sort code comparison is done so that any items that have a null sort code will be the last alphabetically
            int comparisonResult = 0;
            // Example: code "B" against a blank code gives -1, so B sorts first; a blank code
            // against "B" gives 1; two non-blank codes go to string.Compare, and equal codes fall
            // through to the names.
            if (string.IsNullOrWhiteSpace(thisSortCode))
            {
                if (!string.IsNullOrWhiteSpace(otherSortCode))
                {
                    comparisonResult = 1;
                }
            }
            else if (string.IsNullOrWhiteSpace(otherSortCode))
            {
                comparisonResult = -1;
            }

            if (comparisonResult == 0)
            {
                comparisonResult = string.Compare(thisSortCode, otherSortCode);
            }
            if (comparisonResult == 0)
            {
                comparisonResult = string.Compare(GetSortName(), other.GetSortName());
            }
            return comparisonResult;
        }

        public override string ToString()
        {
            var result = Product.ToString() + " | Sort Order=" + Product.sort_code__v;
            // Pricing-bound products get a "(bound)" prefix ahead of the product text and its " |
            // Sort Order=" suffix.
            if (Product.pricing_bound__v)
            {
                return "(bound)" + result;
            }
            else
            {
                return result;
            }
        }

        public MOrderLine CreateMOrderLine(VMOrder order, MProduct selectedGroup, long? quantity = null)
        {
            // Uses the order's line record type id, or a null id when the order has no line record
            // type.
            var mOrderLine = SObjectBuilder.CreateNewInstance("order_line__v", order.OrderLineRecordType?.id) as MOrderLine;
            mOrderLine.product__v = Product.id;
            mOrderLine.quantity__v = quantity;
            // The unit of measure is copied from the product's sample unit, not from any order
            // setting.
            mOrderLine.u_m__v = Product.sample_u_m__v;
            mOrderLine.product_identifier__v = Product.product_identifier__v;
            mOrderLine.order__v = order.Order.id;
            mOrderLine.local_currency__sys = order.Order.local_currency__sys;
            // The selected group is recorded only when it is pricing-bound and the order uses
            // group override; selectedGroup must be non-null because its flag is read in either
            // case.
            if (selectedGroup.pricing_bound__v && order.UseGroupOverride)
            {
                mOrderLine.product_group__v = selectedGroup.id;
                mOrderLine.References["product_group__vr"] = selectedGroup;
            }
            else
            {
                mOrderLine.product_group__v = string.Empty; // if group is -None then we need to set to string.Empty so there is no invalid reference
                mOrderLine.References["product_group__vr"] = MProduct.ProductEmpty;
            }
            // The product and order objects are stored in References next to their ids, in the
            // same way as the group above.
            mOrderLine.References["product__vr"] = Product;
            mOrderLine.References["order__vr"] = order.Order;


            return mOrderLine;
        }
    }
}
