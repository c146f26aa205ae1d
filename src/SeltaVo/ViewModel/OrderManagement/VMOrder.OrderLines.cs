/*
 * Builds the order's line view-models and the product catalog they draw on, plus the order's
 * addresses, signature data, overlay state and a text dump of its pricing rules. InitProducts
 * fills Products from the repository, keeping only what the contract and assortment allow and what
 * has a valid contract-line timeframe, and adds products referenced by stored lines. It then calls
 * InitProductGroups, which derives Bundles, brands, groups and each product's group and bundle
 * ids. LoadOrderLines reads Products and Bundles to wrap each stored line, attach bundle-pack
 * lines and link kit items to kits, so it gives placeholder, non-editable lines when Products is
 * empty. InitOrderLinesForEdit then copies brand and group discount and payment values back from
 * the loaded lines.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.Common;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

#endregion

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        /// <summary>
        /// Wraps each stored line in a VM line; kit and kit-item lines are collected during the
        /// pass and linked only after it, so a kit item is linked whether its kit line comes before
        /// or after it.
        /// </summary>
        private void LoadOrderLines()
        {
            var kitItemLines = new List<VMKitItemOrderLine>();
            var kitLines = new List<VMKitOrderLine>();

            foreach (var obj in this.Order.GetChild("order_lines__vr"))
            {
                // Children that are not MOrderLine are skipped.
                if (!(obj is MOrderLine order_line))
                    continue;

                OrderProduct product;
                Products.TryGetValue(order_line.product__v, out product);
                // A line whose product is missing from Products gets a placeholder product with
                // brand ProductNone and is appended read-only; it skips PostInitInstance, ordered
                // insertion, bundle and kit handling.
                if (product == null)
                {
                    product = new OrderProduct
                    {
                        Product = new MProduct {id = order_line.product__v, product_identifier__v = order_line.product_identifier__v,sort_code__v = string.Empty},
                        Brand = MProduct.ProductNone
                    };
                    OrderLines.Add(new VMOrderLine(this, product, order_line) {CanEdit = false});
                    continue;
                }

                VMOrderLine vmline;
                // The concrete VM type follows the product kind: kits, kit items, or plain
                // products.
                if (product.IsKit)
                {
                    vmline = new VMKitOrderLine(this, product as KitOrderProduct, order_line);
                    kitLines.Add((VMKitOrderLine)vmline);
                }
                else if (product.IsKitItem)
                {
                    vmline = new VMKitItemOrderLine(this, product as KitItemOrderProduct, order_line);
                    kitItemLines.Add((VMKitItemOrderLine)vmline);
                }
                else
                {
                    vmline = new VMOrderLine(this, product, order_line);
                }
                vmline.PostInitInstance();

                // When duplicating, every wrapped line is flagged as changed, which HasChanges
                // then sees through the lines' IsChanged_vod.
                if (this.VMState == eObjectState.Duplicating)
                {
                    vmline.Model.IsChanged_vod = true;
                }

                OrderLines.InsertByOrder(vmline);

                // The line's bundle_pack_name__v is matched against bundle product ids; a bundle
                // line whose group is not in Bundles gets no bundle-pack parent.
                if (vmline.IsBundlePack)
                {
                    var bundleGroup = Bundles.FirstOrDefault(x => x.Product.id == vmline.OrderLine.bundle_pack_name__v);
                    if (bundleGroup != null)
                    {
                        var productId = vmline.Product.Product.id;
                        // A kit item is looked up in BundleItems by its kit's product id rather
                        // than its own.
                        if (vmline.Product.IsKitItem)
                        {
                            productId = ((KitItemOrderProduct)vmline.Product).Kit.Product.id;
                        }
                        var bundleLine =
                            BundlePackLines.FirstOrDefault(
                                x => x.BundleGroup.Product.id == vmline.OrderLine.bundle_pack_name__v);
                        // One VMBundlePackOrderLine per bundle group: the first member line
                        // creates it with a fresh MOrderLine, and the lookup in BundlePackLines is
                        // what lets later members reuse an existing one.
                        if (bundleLine == null)
                        {
                            MOrderLine new_order_line =
                                bundleGroup.OrderProduct.CreateMOrderLine(this, MProduct.ProductNone);
                            bundleLine =
                                new VMBundlePackOrderLine(this, bundleGroup.OrderProduct, new_order_line, bundleGroup);
                            bundleLine.AddToOrder();
                        }
                        if (bundleGroup.BundleItems.ContainsKey(productId))
                        {
                            // The bundle quantity is derived only while the bundle line has no
                            // quantity__v and this member carries a positive
                            // quantity_from_pack__v.
                            if (!bundleLine.OrderLine.quantity__v.HasValue
                                && vmline.OrderLine.quantity_from_pack__v > 0)
                            {
                                // quantityValue is this product's count per bundle; for example 12
                                // from pack with 3 per bundle gives 4 bundles.
                                var quantityValue = bundleGroup.BundleItems[productId];
                                if (vmline.Product.IsKitItem)
                                {
                                    if (vmline.Product.DefaultOrderCount != null)
                                    {
                                        // For a kit item the per-bundle count is scaled by the
                                        // item's DefaultOrderCount: 12 from pack, 3 per bundle, 2
                                        // per kit gives 12 / (3 * 2) = 2. A zero count gives 0
                                        // instead of dividing by zero.
                                        if (quantityValue > 0
                                            && vmline.Product.DefaultOrderCount > 0)
                                        {
                                            bundleLine.OrderLine.LineQuantity =
                                                vmline.OrderLine.quantity_from_pack__v /
                                                (quantityValue * (long)vmline.Product.DefaultOrderCount);
                                        }
                                        else
                                        {
                                            bundleLine.OrderLine.LineQuantity = 0;
                                        }
                                    }
                                    else if (quantityValue > 0)
                                    {
                                        bundleLine.OrderLine.LineQuantity =
                                            vmline.OrderLine.quantity_from_pack__v / quantityValue;
                                    }
                                    else
                                    {
                                        bundleLine.OrderLine.LineQuantity = 0;
                                    }
                                }
                                else if (quantityValue > 0)
                                {
                                    bundleLine.OrderLine.LineQuantity =
                                        vmline.OrderLine.quantity_from_pack__v / quantityValue;
                                }
                                else
                                {
                                    bundleLine.OrderLine.LineQuantity = 0;
                                }
                                bundleLine.UpdateProductQuantity();
                            }
                        }
                        // Every member line is registered with the bundle line, whether or not a
                        // quantity was derived from it.
                        bundleLine.AddRelatedLine(vmline);
                    }
                }
            }

            // After all lines are read, bundle lines still without a quantity are set to 0; during
            // a record type change they are left without a value.
            if (!this.RecordTypeChangeInProgress)
            {
                foreach (var vmBundleLine in this.BundlePackLines)
                {
                    if (!vmBundleLine.OrderLine.quantity__v.HasValue)
                    {
                        vmBundleLine.OrderLine.quantity__v = 0;
                    }
                }
            }

            // Kit items are grouped by kit product and bundle pack name, so the same kit in two
            // bundles gets two separate kit lines.
            foreach (var group in kitItemLines.GroupBy(
                         x => new
                         { Kit = (x.Product as KitItemOrderProduct)?.Kit, BundlePack = x.OrderLine.bundle_pack_name__v }))
            {
                var kitProduct = group.Key.Kit;
                var bundlePack = group.Key.BundlePack;
                var kitLine = kitLines
                    .FirstOrDefault(x => x.Product == kitProduct && x.OrderLine.bundle_pack_name__v == bundlePack);
                // With no loaded kit line for the group, a new VMKitOrderLine with a fresh
                // MOrderLine is built here; it is not inserted into OrderLines by this method.
                if (kitLine == null)
                {
                    kitLine = new VMKitOrderLine(this, kitProduct,
                        new MOrderLine { product__v = kitProduct.Product.id });
                }

                foreach (var kitItemLine in group)
                {
                    kitItemLine.KitOrderLine = kitLine;
                    // With fixed kit components and a kit quantity of zero, each item's displayed
                    // quantity is reset to its per-kit DefaultOrderCount.
                    if (TortenexSettings.KitComponentsFixed
                        && kitLine.OrderLine.LineQuantity == 0
                        && kitItemLine.Product.DefaultOrderCount.HasValue)
                    {
                        kitItemLine.OrderLine.DisplayQuantity = kitItemLine.Product.DefaultOrderCount;
                    }
                    kitLine.KitItemLines.Add(kitItemLine);
                }
            }
        }

        /// <summary>
        /// Rebuilds _validContractLines with the contract lines valid for the order date;
        /// ContractNone leaves it empty.
        /// </summary>
        private void UpdateContractLines()
        {
            var contractLines = _orderContract == MContract.ContractNone
                ? null
                : this._orderContract.GetChild("contract_lines__vr");

            _validContractLines.Clear();
            if (contractLines != null)
            {
                _validContractLines.AddRange(contractLines.Cast<MContractLine>().Where(x =>
                    RepoContract.HasValidContractLineTimeframe(x, this._orderContract, this.Order.order_date__v)));
            }
        }

        /// <summary>
        /// Fills Products in order: clear, add filtered repository products in edit mode, add
        /// products referenced by stored lines, then derive groups; outside edit mode only the line
        /// products are loaded.
        /// </summary>
        private void InitProducts()
        {
            Products.Clear();

            // Don't load products when the user is not editing the order
            if (IsEditMode())
            {
                // A null allowedProducts means no restriction. The contract's product list applies
                // only when the campaign is not campaign-bound; a product-bound assortment narrows
                // it, e.g. contract {A,B,C} and assortment {B,C,D} leave {B,C}.
                HashSet<string> allowedProducts = null;
                if (!_orderCampaign.order_campaign_bound__v
                    && _orderContract.product_bound__v)
                {
                    allowedProducts = new HashSet<string>(_orderContract.ContractProductIds);
                }

                if (SelectedAssortment.Assortment.product_bound__v)
                {
                    var assortmentProductIds =
                        SelectedAssortment.Lines.Select(x => x.product__v).ToList();
                    if (allowedProducts == null)
                    {
                        allowedProducts = new HashSet<string>(assortmentProductIds);
                    }
                    else
                    {
                        allowedProducts.IntersectWith(assortmentProductIds);
                    }
                }

                // All contract lines, valid or not, are kept here, because a product is judged by
                // whether every one of its lines has expired.
                var contractLines = _orderContract == MContract.ContractNone
                    ? null
                    : this._orderContract.GetChild("contract_lines__vr");

                UpdateContractLines();

                var products = RepoOrderProducts.GetMyOrderProducts();
                foreach (var item in products)
                {
                    var usable = true;
                    var relatedLines = contractLines?
                        .Where(x => (x as MContractLine)?.product__v == item.Key)
                        .Cast<MContractLine>()
                        .ToList();
                    // A product is unusable only if it has contract lines and none of them is
                    // valid for the order date; products without contract lines stay usable.
                    if (relatedLines?.Count > 0
                        && relatedLines.All(x => !RepoContract.HasValidContractLineTimeframe(x, _orderContract, this.Order.order_date__v)))
                    {
                        usable = false;
                    }

                    // Under a restriction a product is kept if it is allowed and usable, or if it
                    // is a usable kit item whose parent kit is allowed. With no restriction every
                    // product is kept, usable or not.
                    if (allowedProducts != null
                        && (!allowedProducts.Contains(item.Key) || !usable)
                        && !(item.Value.IsKitItem
                             && allowedProducts.Contains(item.Value.Product.parent_product__v) && usable))
                    {
                        continue;
                    }

                    Products[item.Key] = item.Value;
                }
            }

            // Add products from lines
            if (!this.SmartEditInProgress)
            {
                var unloaded = new HashSet<string>();
                foreach (var line in Order.GetChild("order_lines__vr"))
                {
                    var product = line.GetParent("product__vr") as MProduct;
                    if (product != null)
                    {
                        var productId = product.id;
                        if (product.product_type__v == "kit_item__v"
                            && !string.IsNullOrEmpty(product.parent_product__v))
                        {
                            productId = product.parent_product__v;
                        }

                        if (!Products.ContainsKey(productId))
                        {
                            unloaded.Add(productId);
                        }
                    }
                }

                if (unloaded.Count > 0)
                {
                    // The query filter is "id in " followed by the comma-separated missing ids.
                    var loadedProducts = RepoOrderProducts.GetOrderProduct("id in " + StringUtils.ToCommaSeperated(unloaded));
                    foreach (var product in loadedProducts)
                    {
                        Products[product.Key] = product.Value;
                    }
                }
            }

            InitProductGroups();
        }

        /// <summary>
        /// Returns at once when Products is empty, so Bundles, brands and groups keep their
        /// previous contents.
        /// </summary>
        private void InitProductGroups()
        {
            if (Products.Count == 0)
            {
                return;
            }

            Bundles.Clear();
            // Bundles are fetched only for a set order date; with an assortment that is neither
            // product-bound nor all-others, only its products are considered.
            if (this.Order.order_date__v != null)
            {
                var productIds = Products.Keys.ToList();
                if (SelectedAssortment != OrderAssortment.AssortmentNone
                    && !SelectedAssortment.Assortment.product_bound__v
                    && !SelectedAssortment.Assortment.all_others__v)
                {
                    var usableProducts = new HashSet<string>(
                        SelectedAssortment.Lines.Select(x => x.product__v).ToList());
                    productIds = productIds.Intersect(usableProducts).ToList();
                }

                foreach (var bundle in RepoOrderProducts.GetProductBundles(productIds,
                             this.Order.order_date__v.Value))
                {
                    Bundles.Add(bundle);
                }
            }
            Bundles.Sort(BundleGroup.Compare);

            // Brands, groups and per-product ids are only built in edit mode.
            if (!IsEditMode())
                return;

            BrandProducts.Clear();
            foreach (var item in Products)
            {
                if (!BrandProducts.Contains(item.Value.Brand))
                {
                    BrandProducts.Add(item.Value.Brand);
                }
            }

            GroupProducts.Clear();
            foreach (var group in RepoOrderProducts.GetProductGroups(Products.Keys))
            {
                GroupProducts.Add(group);
            }
            BrandProducts.Sort(MProduct.compareByName);
            GroupProducts.Sort(GroupProduct.Compare);

            // Kit items are skipped because they take their group and bundle ids from their kit
            // below, by union, rather than having them recomputed here.
            foreach (var item in Products)
            {
                var product = item.Value;
                if (product.IsKitItem)
                {
                    continue;
                }

                product.GroupIds.Clear();
                foreach (var group in GroupProducts.Where(x => x.Children.Contains(product.Product.id)))
                {
                    product.GroupIds.Add(group.Product.id);
                }

                product.BundleIds.Clear();
                // A product's BundleIds are the ids of every bundle whose BundleItems contain it.
                foreach (var group in Bundles.Where(x => x.BundleItems.ContainsKey(product.Product.id)))
                {
                    product.BundleIds.Add(group.Product.id);
                }

                if (product.IsKit)
                {
                    if (product is KitOrderProduct kitProduct)
                    {
                        foreach (var kitItem in kitProduct.KitItems)
                        {
                            kitItem.GroupIds.UnionWith(product.GroupIds);
                            kitItem.BundleIds.UnionWith(product.BundleIds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears ProductViewGroups, then loads active product_view__v records for the order object
        /// type; any missing metadata ends the method with the list left empty.
        /// </summary>
        private void InitProductViews()
        {
            while (ProductViewGroups.Count > 0)
            {
                ProductViewGroups.RemoveAt(0);
            }

            var productView = MetadataProvider.GetDescribeObjectResult("product_view__v", null);
            if (productView == null)
                return;
            var active = MetadataProvider.GetObjectField("active__v", "product_view__v", true);
            if (active == null)
                return;
            var filecrit = MetadataProvider.GetObjectField("filter_criteria__v", "product_view__v",
                true);
            if (filecrit == null)
                return;
            var objectTypes =
                MetadataProvider.GetObjectTypeByApiName("order__v", "product_view__v");
            if (objectTypes == null)
                return;
            // Yields e.g. object_type__v = '<type id>' AND active__v = 'true'.
            var whereClause = string.Format("{0} = '{1}' AND {2} = 'true'", "object_type__v",
                objectTypes.id, "active__v");
            // Every field of the product view description is selected.
            var fields = new HashSet<string>();
            foreach (var field in productView.Fields)
            {
                fields.Add(field.Name);
            }
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "product_view__v";
            dataService.ResultType = typeof(MProductView);
            dataService.SelectFields = fields;
            dataService.WhereClause = whereClause;
            dataService.OrderByClause = "Order by name__v ASC";
            dataService.Execute(true);
            var productViews = dataService.GetSObjects().Cast<MProductView>().ToList();
            foreach (var mView in productViews)
            {
                var productView1 = new OrderProductView(mView);
                // Views that fail their own validity check are not added.
                if (!productView1.IsValid)
                    continue;
                ProductViewGroups.Add(new ProductViewGroup(productView1));
            }
        }

        /// <summary>
        /// Runs once per order, guarded by Initialized. New orders get auto-added lines and stop
        /// there unless they are being duplicated; then brand and group discount and payment
        /// settings are read back from the lines.
        /// </summary>
        private void InitOrderLinesForEdit()
        {
            if (Initialized)
            {
                return;
            }

            Recalculate = true;

            if (this._order.IsNew_vod)
            {
                AutoAddOrderLines();
                if (VMState != eObjectState.Duplicating)
                {
                    return;
                }
            }

            // With no lines there is nothing to read back.
            if (OrderLines.Count == 0)
                return;

            // The first line that can stack discounts supplies the brand discount and rule, and
            // the first line with an editable payment supplies the payment; these may be different
            // lines.
            foreach (var orderBrand in BrandDiscounts)
            {
                foreach (var line in orderBrand.Lines)
                {
                    if (!line.CanStackDiscounts())
                    {
                        continue;
                    }
                    orderBrand.Discount = line.OrderLine.brand_discount__v;
                    orderBrand.DiscountRule = line.OrderLine.brand_discount_rule__v;
                    break;
                }
                foreach (var line in orderBrand.Lines)
                {
                    if (!line.CanEditPayment)
                    {
                        continue;
                    }
                    orderBrand.Payment = line.OrderLine.payment_brand__v;
                    orderBrand.PaymentRule = line.OrderLine.payment_brand_rule__v;
                    break;
                }
            }

            foreach (var group in GroupDiscounts.Values)
            {
                foreach (var line in group.Lines)
                {
                    // Lines with an empty product group are skipped for both the group discount
                    // and the group payment.
                    if (!line.CanStackDiscounts() || line.OrderLine.product_group__v == string.Empty)
                    {
                        continue;
                    }
                    group.Discount = line.OrderLine.group_discount__v;
                    group.DiscountRule = line.OrderLine.group_discount_rule__v;
                    break;
                }
                foreach (var line in group.Lines)
                {
                    if (!line.CanEditGroupPayment || line.OrderLine.product_group__v == string.Empty)
                    {
                        continue;
                    }
                    group.Payment = line.OrderLine.payment_group__v;
                    group.PaymentRule = line.OrderLine.payment_group_rule__v;
                    break;
                }
            }
        }

        private void InitShippingAddress()
        {
            var address = this.Order.GetParent("ship_to_address__vr") as MAddress;
            _shipAddress = address ?? MAddress.AddressNone;
            if (address == null)
            {
                if (!string.IsNullOrEmpty(this.Order.ship_address_line_1__v))
                {
                    PopulateCustomShipAddress();

                    _shipAddress = _customShipAddress;

                    // The custom address is only marked in use when the page config signals an
                    // address section.
                    if (((DescribeOrderPageConfig)DescrPageControl).HasAddressSectionSignal())
                    {
                        UseCustomShipAddress = true;
                    }
                }
                else
                {
                    _shipAddress = MAddress.AddressNone;
                }
            }
            else
            {
                _shipAddress = address;
                _shipAddress.Text = this.Order.ship_to_address_text__v;
            }

            // An empty text falls back to the address's full text with country.
            if (string.IsNullOrEmpty(_shipAddress.Text))
            {
                _shipAddress.Text = _shipAddress.getFullAddressWithCountry();
            }
        }

        /// <summary>
        /// Same selection as shipping, except a linked billing address keeps its own text rather
        /// than taking one from the order.
        /// </summary>
        private void InitBillingAddress()
        {
            _billingAddress = this.Order.GetParent("billing_address__vr") as MAddress;
            if (_billingAddress == null)
            {
                if (!string.IsNullOrEmpty(this.Order.billing_address_line_1__v))
                {
                    PopulateCustomBillAddress();

                    _billingAddress = _customBillAddress;

                    if (((DescribeOrderPageConfig)DescrPageControl).HasAddressSectionSignal())
                    {
                        UseCustomBillAddress = true;
                    }
                }
                else
                {
                    _billingAddress = MAddress.AddressNone;
                }
            }

            if (string.IsNullOrEmpty(_billingAddress.Text))
            {
                _billingAddress.Text = _billingAddress.getFullAddressWithCountry();
            }
        }

        /// <summary>
        /// Builds a diagnostic text: the order, each line, then the brand, group and order-level
        /// rule sections. The headings are always written; null order-level rules are omitted.
        /// </summary>
        internal string Explain(bool verbose)
        {
            var builder = new StringBuilder();
            builder.AppendLine(this.Order.ToString());

            foreach (var line in SafeOrderLines)
            {
                builder.AppendLine(line.Explain(verbose));
            }

            builder.AppendLine("[Brand rules]");
            foreach (var brandDiscount in BrandDiscounts)
            {
                builder.AppendLine(brandDiscount.ToString());
            }
            builder.AppendLine("[Group rules]");
            foreach (var groupDiscount in GroupDiscounts.Values)
            {
                builder.AppendLine(groupDiscount.ToString());
            }

            builder.AppendLine("[Order Level rules]");
            if (QtyDiscount != null)
            {
                builder.AppendLine(QtyDiscount.ToString());
            }
            if (ListAmtDiscount != null)
            {
                builder.AppendLine(ListAmtDiscount.ToString());
            }
            if (NetAmtDiscount != null)
            {
                builder.AppendLine(NetAmtDiscount.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// The logo path is empty with no attachment; the receipt option shows only if
        /// request_receipt__v is defined and editable or creatable; a missing catalog message gives
        /// an empty company name.
        /// </summary>
        internal void InitSignatureVM()
        {
            var attachment = RepoAttachment.GetOrderLogo();
            LogoImage = attachment?.ContentPath ?? string.Empty;

            var request_receipt__v = MetadataProvider.GetFieldDefn("order__v", "request_receipt__v",
                true);

            ShowRequestReceipt = request_receipt__v != null && (request_receipt__v.Editable || request_receipt__v.Creatable);
            if (ShowRequestReceipt)
            {
                RequestReceipt = Order.request_receipt__v;
            }
            CompanyName = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_OM_COMPANY_FIELDS,
                MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT);
            if (CompanyName == null)
            {
                CompanyName = string.Empty;
            }
        }

        /// <summary>
        /// Setting a different date raises the change notification, recalculates the order through
        /// the rule engine and refreshes warnings; setting the same value does nothing.
        /// </summary>
        public DateTime? OrderDeliveryDateTime
        {
            get => this.Order.delivery_date__v;
            set
            {
                if (this.Order.delivery_date__v != value)
                {
                    this.Order.delivery_date__v = value;
                    RaisePropertyChanged("OrderDeliveryDateTime");

                    RuleEngine.OnCalculateOrder();
                    SetWarnings();
                }
            }
        }

        /// <summary>
        /// Each read calls LoadDeliveryOrders before returning the list.
        /// </summary>
        public List<MOrder> DeliveryOrders
        {
            get
            {
                LoadDeliveryOrders();
                return _deliveryOrders;
            }
        }

        /// <summary>
        /// Returns indexes into DeliveryDates in the order they are processed. Without a
        /// delivery_rank__v field they follow the sorted dates: if sorting puts item 1 first, item
        /// 2 second and item 0 third, the result is [1, 2, 0]. With the field it is 0..n-1; no
        /// dates gives an empty list.
        /// </summary>
        internal List<int> GetDeliveryDateFreeGoodOrder()
        {
            var result = new List<int>();
            if (DeliveryDates.Count > 0)
            {
                if (MetadataProvider.GetFieldDefn("order__v",
                        "delivery_rank__v", true) == null)
                {
                    var copy = new List<DeliveryDate>(DeliveryDates);
                    copy.Sort();
                    foreach (var date in copy)
                    {
                        result.Add(DeliveryDates.IndexOf(date));
                    }
                }
                else
                {
                    for (var i = 0; i < DeliveryDates.Count; i++)
                    {
                        result.Add(i);
                    }
                }
            }
            return result;
        }

        #region Virtual methods

        /// <summary>
        /// After the base clone step, each line child is reinitialized and pointed at the model's
        /// id as it stands after that step.
        /// </summary>
        internal override void InitializeClonedObject()
        {
            base.InitializeClonedObject();

            foreach (var item in Model.GetChild("order_lines__vr"))
            {
                item.InitializeClonedObject();
                ((MOrderLine)item).order__v = Model.id;
            }
        }

        /// <summary>
        /// False when the order, account, or order type is missing, or for a delivery order;
        /// otherwise the account must offer this order type.
        /// </summary>
        internal override bool IsCloneable()
        {
            if (Order == null || Account?.Account == null || _orderType == null || Order.delivery_order__v)
            {
                return false;
            }
            return Account.Account.OrderTypes.Contains(_orderType);
        }

        public override void InitOverlay()
        {
            base.InitOverlay();
            // The flag keeps Order.PropertyChanged from being subscribed more than once across
            // repeated overlay entries.
            if (!_orderPropertyEventHandled
                && this.Order != null)
            {
                this.Order.PropertyChanged += Order_PropertyChanged;
                _orderPropertyEventHandled = true;
            }

            if (IsInOverlayMode)
            {
                // In overlay mode, the first entry while editing leaves the view as is; later
                // entries, or entries in any other state, switch to order lines with the product
                // selector on.
                if (_initializedOverlay
                    || VMState != eObjectState.Editing)
                {
                    RelatedObjToDisplay = "order_line__v";
                    IsProductSelectorChecked = true;
                }
                _initializedOverlay = true;
            }

            // Rebind order lines quantity
            foreach (VMOrderLine line in this.SafeOrderLines)
            {
                // Product quantities are resynced from the lines and line events reattached each
                // time the overlay opens.
                line.Product.Quantity = line.OrderLine.LineQuantity;
                line.ReAttachEvent();
            }

            InitHTMLReports();
        }

        #endregion

        #region Delivery Orders

        /// <summary>
        /// True unless Recalculate is set and the order itself is unchanged; then only changed
        /// lines that are not bundle packs count.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (Recalculate && !Order.IsChanged_vod)
                {
                    return SafeOrderLines.Any(x => x.OrderLine.IsChanged_vod && !x.IsBundlePack);
                }
                return true;
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool EnableSplit
        {
            get => _enableSplit;
            set
            {
                if (_enableSplit != value)
                {
                    _enableSplit = value;
                    RaisePropertyChanged("EnableSplit");
                }
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool InOldSplit
        {
            get => _inOldSplit;
            set
            {
                if (_inOldSplit != value)
                {
                    _inOldSplit = value;
                    RaisePropertyChanged("InOldSplit");
                }
            }
        }

        #endregion
    }
}
