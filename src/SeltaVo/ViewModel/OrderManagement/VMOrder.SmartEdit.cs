/*
 * Rebuilds an order after its record type, order date, account, currency, campaign or contract
 * changes: lines, delivery splits, campaigns, contracts, pull-in fields and pricing.
 * OnOrderRecordTypeChanged builds a fresh VMOrder for the record type, moves the current lines and
 * delivery splits onto it, and then runs OnSmartEdit on that new instance. OnOrderDateChanged
 * reloads assortments and revalidates campaigns and contracts before smart editing. OnSmartEdit
 * runs only when ToPerformSmartEdit allows it, and that check reads the shared *ChangeInProgress
 * flags, so callers must set the right flag before the call and clear it afterwards.
 * TriggerAccountChanged loads the order's account, switches to it, and either shows the smart-edit
 * warning or navigates straight to the order.
 */
using CommonServiceLocator;
using Prism.Commands;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.Common.Utils;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.Alerts;
using Tortenex.CrmDesktop.ViewModels.Email;
using Tortenex.CrmDesktop.ViewModels.OrderViewModel;
using SeltaVo.DAL.Repositories;
using SeltaVo.Enums;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.ObjectJunction;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Repository.ObjectJunction;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Alerts;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.OrderManagement.OrderLine;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, SeltaVo.ViewModel.Email.IEmailReceiptVM
    {
        /// <summary>
        /// Returns a new VMOrder built for OrderType.id, or null when the builder does not produce
        /// a VMOrder. Along the way, the current instance's line records are re-parented to the new
        /// model and given the new line record type, so the caller should treat the returned
        /// instance as the live order.
        /// </summary>
        internal VMOrder OnOrderRecordTypeChanged()
        {
            // Seeds the new view model. Most keys are order field names. "ProductFilterID",
            // "IsFromUnlockAndEdit" and "References" carry view-model state instead of field
            // values.
            var partialModel = new Dictionary<string, object>();
            partialModel["account__v"] = Account.Account.id;

            // we need to copy all primitive pull in fields
            partialModel["id"] = Order.id;
            partialModel["mobile_id__v"] = Order.mobile_id__v;
            partialModel["name__v"] = Order.name__v;
            partialModel["created_date__v"] = Order.created_date__v;
            partialModel["local_currency__sys"] = Order.local_currency__sys;
            partialModel["ProductFilterID"] = ProductFilterId;

            partialModel["order_date__v"] = Order.order_date__v;
            partialModel["master_order__v"] = Order.master_order__v;
            partialModel["order_status__v"] = Order.order_status__v;
            partialModel["order_campaign__v"] = OrderCampaign.id;
            partialModel["contract__v"] = OrderContract.id;
            partialModel["payment__v"] = Order.payment__v;
            partialModel["payment_rule__v"] = Order.payment_rule__v;
            partialModel["IsFromUnlockAndEdit"] = Order.IsFromUnlockAndEdit;
            partialModel["wholesaler__v"] = Order.wholesaler__v;

            // Price book and assortment are carried over only when the field is on the edit layout
            // of the record type used to build the new view model below.
            if (MetadataProvider.IsFieldOnEditLayout("order__v", OrderType.id, "price_book__v"))
            {
                partialModel["price_book__v"] = Order.price_book__v;
            }
            if (MetadataProvider.IsFieldOnEditLayout("order__v", OrderType.id, "assortment__v"))
            {
                partialModel["assortment__v"] = Order.assortment__v;
            }

            // Relationship name to parent record, passed under "References". The account is always
            // present. The call2 parent is added only when the order has a call2__v and GetParent
            // returns a record for it.
            var refParents = new Dictionary<string, SObject>()
            {
                { "account__vr", Account.Account },
            };

            if (!string.IsNullOrEmpty(Order.call2__v))
            {
                partialModel.Add("call2__v", Order.call2__v);
                var call2 = Order.GetParent("call2__vr");
                if (call2 != null)
                {
                    refParents["call2__vr"] = call2;
                }
            }
            partialModel["References"] = refParents;
            if (_selectedEmailInfo != null)
            {
                partialModel.Add(SELECTED_EMAIL_INFO_PARAM, _selectedEmailInfo);
            }

            // create the new order viewmodel
            var vmOrder = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "order__v", OrderType.id, eObjectState.MasterEdit,
                partialModel) as VMOrder;

            // Callers of this method must handle a null result.
            if (vmOrder == null)
            {
                return null;
            }

            // While this flag is set on the new instance, ToPerformSmartEdit returns true for it
            // (once Initialized), and ValidateCampaignsAndContracts resets an empty campaign or
            // contract to its default. It is cleared again after OnSmartEdit below.
            vmOrder.RecordTypeChangeInProgress = true;

            // cast to new record type
            var currentPage = DescrPageControl as DescribeOrderPageConfig;
            bool isNewSplitAvailable = false;

            // Page config for the record type, used to compare split and free-goods behaviour
            // between the old and new pages.
            var newPage = DescribePageBuilder.CreatePageConfig("order__v", OrderType.id, VMState) as DescribeOrderPageConfig;

            // Splits are carried over only when both pages support new split and delivery dates
            // exist. For example, if the old page supports it but the new one does not, the result
            // stays false and the next block purges deliveries instead.
            if (currentPage != null && currentPage.IsNewSplitAvailable() &&
                this.DeliveryDates.Count > 0 && newPage != null)
            {
                isNewSplitAvailable = newPage.IsNewSplitAvailable();
            }

            // New split is not available on new record type so reset
            if (PurgeOldDeliveries || (currentPage != null && newPage != null &&
                currentPage.IsNewSplitAvailable() && !newPage.IsNewSplitAvailable() &&
                this.DeliveryDates.Count > 0))
            {
                vmOrder.PurgeOldDeliveries = true;
            }

            // The lines below are added to the list returned by GetChild on the new model.
            IList<SObject> orderLines = vmOrder.Model.GetChild("order_lines__vr");
            // IsChanged_vod of each moved line is saved by id and written back after
            // PostInitInstance, so the lines keep the changed state they had before the record
            // type switch.
            var isOrderLineChangedMap = new Dictionary<string, bool>();

            // The same line records are moved, not copied. order__v now points to the new model,
            // and the line record type changes only when a new page config exists.
            foreach (var item in SafeOrderLines)
            {
                var orderLine = item.OrderLine;
                isOrderLineChangedMap[orderLine.id] = orderLine.IsChanged_vod;
                orderLine.order__v = vmOrder.Model.id;
                if (newPage != null)
                {
                    orderLine.object_type__v = newPage.OrderLineRecordType.id;
                }
                orderLines.Add(orderLine);
            }

            // Child lines of the current model that were not in SafeOrderLines are appended
            // unchanged, matched by id so that none is added twice.
            if (Model.GetChild("order_lines__vr") != null)
            {
                foreach (var line in Model.GetChild("order_lines__vr"))
                {
                    if (orderLines.All(x => x.id != line.id))
                    {
                        orderLines.Add(line);
                    }
                }
            }

            vmOrder.PostInitInstance();

            foreach (var ol in orderLines)
            {
                if (isOrderLineChangedMap.ContainsKey(ol.id))
                {
                    ol.IsChanged_vod = isOrderLineChangedMap[ol.id];
                }
            }

            // newPage and currentPage are both non-null here, because isNewSplitAvailable can only
            // be true when both were checked. Each delivery date object is moved to the new order,
            // and payer, address or wholesaler is cleared when the new page does not flag that
            // split field.
            if (isNewSplitAvailable)
            {
                foreach (var dt in DeliveryDates)
                {
                    if (!newPage.NewSplitFieldFlags.Contains("payer__v"))
                    {
                        dt.Payer = null;
                    }

                    if (!newPage.NewSplitFieldFlags.Contains("delivery_address__v"))
                    {
                        dt.PartnerAddress = null;
                    }

                    if (!newPage.NewSplitFieldFlags.Contains("delivery_wholesaler__v"))
                    {
                        dt.PartnerWholesaler = null;
                    }
                    
                    vmOrder.DeliveryDates.Add(dt);
                }

                foreach (var line in SafeOrderLines)
                {
                    var newLine = vmOrder.OrderLines.FirstOrDefault(x => x.OrderLine.id == line.OrderLine.id);
                    if (newLine != null)
                    {
                        if (!newLine.IsBundlePack)
                        {
                            // Split quantities are copied per delivery index while free goods are
                            // converted between pages. For example, with quantity 10 and 3 free
                            // goods, moving to free-good splitting gives 7 and moving away from it
                            // gives 13. If free goods were 12, the result of -2 is clamped to 0.
                            // DeliveryChangeFromCalc is raised around the assignment and then the
                            // split totals are refreshed.
                            for (int i = 0; i < line.SplitQuantity.Count; ++i)
                            {
                                newLine.DeliveryChangeFromCalc = true;
                                if (newPage.HasFreeGoodSplitting && !currentPage.HasFreeGoodSplitting)
                                {
                                    var newQty = line[i] - (line.SplitFreeGoods.ContainsKey(i) ? line.SplitFreeGoods[i] : 0);
                                    if (newQty >= 0)
                                    {
                                        newLine[i] = newQty;
                                    }
                                    else
                                    {
                                        newLine[i] = 0;
                                    }
                                }
                                else if (!newPage.HasFreeGoodSplitting && currentPage.HasFreeGoodSplitting)
                                {
                                    newLine[i] = line[i] + (line.SplitFreeGoods.ContainsKey(i) ? line.SplitFreeGoods[i] : 0);
                                }
                                else
                                {
                                    newLine[i] = line[i];
                                }

                                newLine.DeliveryChangeFromCalc = false;
                                newLine.UpdateDeliveryQuantities();
                            }
                        }
                    }
                }

                // Bundle pack splits are copied index by index without any free-goods adjustment.
                foreach (var bundle in BundlePackLines)
                {
                    var newBundle = vmOrder.BundlePackLines.FirstOrDefault(x => x.OrderLine.id == bundle.OrderLine.id);
                    if (newBundle != null)
                    {
                        for (int i = 0; i < bundle.SplitQuantity.Count; ++i)
                        {
                            newBundle.DeliveryChangeFromCalc = true;
                            newBundle[i] = bundle[i];
                            newBundle.DeliveryChangeFromCalc = false;
                            newBundle.UpdateDeliveryQuantities();
                        }
                    }
                }
            }

            // Outside MasterEdit, every line on the new order is flagged as changed.
            if (this.VMState != eObjectState.MasterEdit)
            {
                foreach (var item in vmOrder.SafeOrderLines)
                {
                    item.OrderLine.IsChanged_vod = true;
                }
            }

            // New-record state, view state and return state must be set before OnSmartEdit, which
            // reads them while rebuilding.
            vmOrder.Model.IsNew_vod = this.Order.IsNew_vod;
            vmOrder.VMState = this.VMState;
            vmOrder.ReturnState = this.ReturnState;
            vmOrder.OnSmartEdit();
            vmOrder.RecordTypeChangeInProgress = false;
            // When the record type change happens during an account change, the new order is
            // marked so the record type switch can be reported as part of smart edit.
            if (AccountChangeInProgress)
            {
                vmOrder.SmartEditRecordTypeChanged = true;
            }
            return vmOrder;
        }

        /// <summary>
        /// Validation runs here, and OnSmartEdit skips its own call while DateChangeInProgress is
        /// set, so it runs only once per date change. The flag is cleared even when no smart edit
        /// runs, and the title is refreshed because it can depend on the date.
        /// </summary>
        internal void OnOrderDateChanged()
        {
            LoadAssortments(false);
            ValidateCampaignsAndContracts();

            if (DateChangeInProgress)
            {
                OnSmartEdit();
            }
            DateChangeInProgress = false;

            RaisePropertyChanged("TitleText");
        }

        /// <summary>
        /// Iterates over a snapshot so the loop is unaffected if deleting a line changes
        /// BundlePackLines. A bundle line is deleted and recorded in SmartEditRemovedProducts when
        /// its product is no longer in Bundles or no catalog entry lists its bundle id. Otherwise
        /// it is rebound to the refreshed bundle group with the same product id, and its quantity
        /// is reapplied.
        /// </summary>
        private void ValidateBundlePacks()
        {
            foreach (var bundleLine in BundlePackLines.ToList())
            {
                if (!Bundles.Any(x => x.Product.id == bundleLine.BundleGroup.Product.id) || OrderCatalog.FirstOrDefault(x => x.BundleIds.Contains(bundleLine.BundleGroup.Product.id)) == null)
                {
                    bundleLine.DeleteBundleLine();
                    SmartEditRemovedProducts.Add(bundleLine.Product.Product);
                }
                else
                {
                    var updatedBundle = Bundles.FirstOrDefault(x => x.Product.id == bundleLine.BundleGroup.Product.id);
                    if (updatedBundle != null)
                    {
                        bundleLine.BundleGroup = updatedBundle;
                    }

                    bundleLine.UpdateQuantityFromCode(bundleLine.OrderLine.quantity__v, true);
                }
            }

            UpdateBundlePackQuantities();
        }

        /// <summary>
        /// Campaigns are refreshed only when the list already has entries and no campaign change is
        /// underway. Element 0 is kept as the first entry and the repository's campaigns are
        /// appended after it.
        /// </summary>
        internal void ValidateCampaignsAndContracts()
        {
            if (OrderCampaigns.Count > 0 && !CampaignChangeInProgress)
            {
                var campaignNone = OrderCampaigns[0];
                var campaigns = RepoOrderCampaign.GetOrderCampaign(this);
                OrderCampaigns.Clear();
                OrderCampaigns.Add(campaignNone);

                foreach (var c in campaigns)
                {
                    OrderCampaigns.Add(c);
                }
                // The current campaign is replaced by the default when it is empty during a date
                // or record type change, or when it is missing from the reloaded list. For
                // example, a campaign that is not returned for the new date falls back to
                // GetDefaultCampaign. The change handler runs only if the stored order_campaign__v
                // differs.
                if ((OrderCampaign.id == string.Empty && (DateChangeInProgress || RecordTypeChangeInProgress)) ||
                               OrderCampaigns.FirstOrDefault(x => x.id == OrderCampaign.id) == null)
                {
                    OrderCampaign = GetDefaultCampaign();
                    if (Order.order_campaign__v != OrderCampaign.id)
                    {
                        OnOrderCampaignChanged();
                    }
                }
                RaiseCampaignChangedEvents();
            }

            // Contracts follow the same rule as campaigns, but only while the account has
            // contracts. Without contracts, the order is forced to ContractNone and its
            // contract__v is emptied.
            if (Account.Contracts.Any())
            {
                if (!ContractChangeInProgress)
                {
                    ResetContracts();
                    if ((OrderContract.id == string.Empty && (DateChangeInProgress || RecordTypeChangeInProgress)) ||
                               OrderContracts.FirstOrDefault(x => x.id == OrderContract.id) == null)
                    {
                        OrderContract = GetDefaultContract();
                        if (Order.contract__v != OrderContract.id)
                        {
                            OnOrderContractChanged();
                        }
                    }
                    else
                    {
                        // When the current contract is kept, the contract line object type is
                        // found through the contract's object type API name. The ?? guarantees a
                        // non-null name is passed on.
                        global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType contractLineObjectType = null;
                        if (OrderContract.id != string.Empty)
                        {
                            contractLineObjectType = MetadataProvider.GetObjectTypeByApiName(MetadataProvider.GetObjectTypeApiNameById(OrderContract.object_type__v, "contract__v", ObjectTypeFilter.Standard) ?? string.Empty, "contract_line__v", ObjectTypeFilter.Standard);
                        }

                        // Contract lines are refreshed only when the order already stores this
                        // contract and the repository reports an active validity timeframe for
                        // that line type.
                        if (contractLineObjectType != null &&
                            Order.contract__v == OrderContract.id &&
                            RepoContract.HasContractLineValidityTimeframeActive(contractLineObjectType.id))
                        {
                            UpdateContractLines();
                        }
                    }
                }
            }
            else
            {
                Order.contract__v = string.Empty;
                OrderContracts.Clear();
                OrderContracts.Add(MContract.ContractNone);
                if (OrderContract != MContract.ContractNone)
                {
                    OrderContract = MContract.ContractNone;
                    OnOrderContractChanged();
                }
                else
                {
                    RaiseContractChangedEvents();
                }
            }
        }

        /// <summary>
        /// performSmartEdit forces a run even when ToPerformSmartEdit returns false.
        /// SmartEditInProgress stays true from here until the last step.
        /// </summary>
        internal void OnSmartEdit(bool performSmartEdit = false)
        {
            if (!ToPerformSmartEdit() && !performSmartEdit)
            {
                return;
            }

            if (!DateChangeInProgress)
            {
                ValidateCampaignsAndContracts();
            }

            SmartEditInProgress = true;

            Recalculate = false;
            // Init ContractLines:
            var filteredLines = new List<VMOrderLine>();
            // Deleted lines are only re-parented to the current model id and stay out of the
            // rebuild. Every other line gets its contract line and an invalid-timeframe flag. A
            // line whose contract line has no product__v is never flagged invalid.
            foreach (var orderLine in SafeOrderLines)
                if (orderLine.OrderLine.IsDeleted)
                    orderLine.OrderLine.Parent_Id = Model.id;
                else
                {
                    orderLine.InitContractLine();

                    if (!string.IsNullOrEmpty(orderLine.ContractLine?.product__v) && !RepoContract.HasValidContractLineTimeframe(orderLine.ContractLine, OrderContract, Order.order_date__v))
                    {
                        orderLine.HasInvalidContractTimeframe = true;
                    }
                    else
                    {
                        orderLine.HasInvalidContractTimeframe = false;
                    }

                    filteredLines.Add(orderLine);
                }

            // These collections are emptied before being rebuilt, so the label below is formatted
            // while FilteredLines.Count is 0.
            OrderLines.Clear();
            VMAssortment.SmartEditClear();
            FilteredLines.Clear();
            BrandDiscounts.Clear();
            GroupDiscounts.Clear();

            LinesLabel = string.Format(MessageManager.getMessageCatalogWithDefault("ORDER_LINES_WITH_COUNT", "ORDER_MANAGEMENT", "Order Line {0}"), this.FilteredLines.Count);

            // Each rebate's Applied is reset before the list is emptied.
            foreach (var rule in CrossProductRebates)
            {
                rule.Applied = false;
            }
            CrossProductRebates.Clear();
            InitProducts();
            Rules = new RulesForOrder(this);

            // A parent line shared by several lines runs SmartEdit only once, because it is
            // tracked in parentLines.
            var parentLines = new List<VMOrderLine>();

            foreach (var orderLine in filteredLines)
            {
                orderLine.OrderLine.local_currency__sys = Order.local_currency__sys;
                var parentLine = orderLine.GetParentOrderLine();
                if (!parentLines.Contains(parentLine))
                {
                    parentLine.SmartEdit();
                    parentLines.Add(parentLine);
                }
            }
            // payment__v is reset from payment_rule__v on every smart edit.
            this.Order.payment__v = this.Order.payment_rule__v;

            if (EnhancedBundlePacksSupported)
            {
                ValidateBundlePacks();
            }

            var addedLines = new List<VMOrderLine>();

            // smart edit can trigger OrderLines_CollectionChanged event
            // which will trigger Recalculation. that means, engine will start before all lines are added to the Order View Model
            if ((_touchEntryMode & TouchEntryMode.TapAutomaticQuantity) != 0 && !this.DeleteLinesOnly && !IsInOverlayMode)
            {
                // Auto-add applies only to catalog entries with no lines for which AutoAddToLine
                // agrees. Lines with an invalid contract timeframe are created but not inserted.
                // After the handler is reattached, one Add event carrying all added lines is
                // raised manually.
                OrderLines.CollectionChanged -= OrderLines_CollectionChanged;
                foreach (var line in OrderCatalog)
                {
                    if (line.Lines.Count == 0 && AutoAddToLine(line))
                    {
                        foreach (var orderLine in line.GetOrderLines(this, MProduct.ProductNone, true, true))
                        {
                            orderLine.InitContractLine();

                            if (orderLine.ContractLine != null && !RepoContract.HasValidContractLineTimeframe(orderLine.ContractLine, OrderContract, Order.order_date__v))
                            {
                                orderLine.HasInvalidContractTimeframe = true;
                            }
                            else
                            {
                                orderLine.HasInvalidContractTimeframe = false;
                                OrderLines.InsertByOrder(orderLine);
                                addedLines.Add(orderLine);
                                SmartEditAddedProducts.Add(orderLine.Product.Product);
                            }
                        }
                    }
                }
                OrderLines.CollectionChanged += OrderLines_CollectionChanged;

                if (addedLines.Any())
                {
                    OrderLines_CollectionChanged(OrderLines, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedLines));
                }

                // Missing bundles are auto-added when the campaign is order-bound, the contract is
                // product-bound, or neither is set. Only bundles that are not already on the order
                // and are listed by a catalog entry qualify.
                if (EnhancedBundlePacksSupported)
                {
                    if (_orderCampaign.order_campaign_bound__v || _orderContract.product_bound__v || (string.IsNullOrEmpty(_orderContract.id) && string.IsNullOrEmpty(_orderCampaign.id)))
                    {
                        foreach (var bundle in Bundles)
                        {
                            if (!BundlePackLines.Any(x => x.BundleGroup == bundle) && OrderCatalog.FirstOrDefault(x => x.BundleIds.Contains(bundle.Product.id)) != null)
                            {
                                var tempMOrderLine = bundle.OrderProduct.CreateMOrderLine(this, MProduct.ProductNone);
                                var tempBundleLine = new VMBundlePackOrderLine(this, bundle.OrderProduct, tempMOrderLine, bundle);
                                tempBundleLine.AddToOrder();
                                tempBundleLine.UpdateQuantityFromCode(null, false);
                            }
                        }
                    }
                }
            }

            // Pull-in fields are copied in this order: account, campaign (only when its id is
            // set), contract (only when it is not ContractNone), bill and ship addresses unless
            // custom, partner address and payer, then wholesaler. All of this is skipped while an
            // assortment change is running.
            if (!AssortmentChangeInProgress)
            {
                foreach (var pair in MOrder.GetZvodOrderAccountFields())
                {
                    Order.SetValueForPullInField(pair.Key, Account.Account.GetValue(pair.Value));
                }

                if (!string.IsNullOrEmpty(_orderCampaign.id))
                {
                    foreach (var pair in MOrder.GetZvodOrderCampaignFields())
                    {
                        Order.SetValueForPullInField(pair.Key, _orderCampaign.GetValue(pair.Value));
                    }
                }

                if (_orderContract != MContract.ContractNone)
                {
                    foreach (var pair in MOrder.GetZvodOrderContractFields())
                    {
                        Order.SetValueForPullInField(pair.Key, _orderContract.GetValue(pair.Value));
                    }
                }

                if (!UseCustomBillAddress)
                {
                    CopyBillAddressFields();
                }

                if (!UseCustomShipAddress)
                {
                    CopyShipAddressFields();
                }

                OnAPDeliveryAddressChanged();
                OnAPPayerChanged();

                foreach (var pair in MOrder.GetZvodOrderPartnerWholesalerFields())
                {
                    _order.SetValueForPullInField(pair.Key, _apWholesaler.GetValue(pair.Value));
                }
            }

            // One time migration of bundle pack flag
            if (!EnhancedBundlePacksSupported)
            {
                // The flag can only be cleared here, never set. It stays true only when the line's
                // product still belongs to one of the current bundles.
                var bundleIds = Bundles.Select(x => x.Product.id).ToList();
                foreach (var o in SafeOrderLines)
                {
                    if (o.OrderLine.added_from_pack__v)
                    {
                        o.OrderLine.added_from_pack__v = o.Product.BundleIds.Any(x => bundleIds.Contains(x));
                    }
                }
            }

            // The rules and the pricing engine are rebuilt only after all lines are in place, so
            // the engine sees the final set.
            Rules.InitDiscountRules();
            RuleEngine = new PricingRuleEngine(this);

            // Manual free-goods splits are zeroed for every delivery index, with
            // DeliveryChangeFromCalc raised around the writes.
            if (IsSplitManualFreeGoodsEnabled)
            {
                foreach (var line in SafeOrderLines)
                {
                    line.DeliveryChangeFromCalc = true;
                    for (int i = 0; i < this.DeliveryDates.Count; i++)
                    {
                        line.SplitFreeGoods[i] = 0;
                    }
                    line.DeliveryChangeFromCalc = false;
                }
            }

            RuleEngine.OnCalculateOrder();

            foreach (var addedLine in addedLines)
            {
                // if we auto-added line and it's get removed because of filters, better not to save such lines                
                if (addedLine.OrderLine.LineQuantity == 0 && addedLine.OrderLine.free_goods__v == 0)
                {
                    // Leaving such a line unchanged keeps it from being treated as an edit.
                    addedLine.Model.IsChanged_vod = false;
                }
            }

            if (EnhancedBundlePacksSupported)
            {
                RefreshBundleDeliveryDetails();
            }
            SmartEditInProgress = false;
        }

        /// <summary>
        /// Returns false until the view model is Initialized. A contract or campaign change alone
        /// allows smart edit, but not while a date, record type or account change is also running.
        /// For example, contract and date changing together returns false. Otherwise any of record
        /// type, date, currency or account change allows it.
        /// </summary>
        private bool ToPerformSmartEdit()
        {
            if (!Initialized)
            {
                return false;
            }

            if (ContractChangeInProgress)
            {
                return !DateChangeInProgress && !RecordTypeChangeInProgress && !AccountChangeInProgress;
            }
            if (CampaignChangeInProgress)
            {
                return !DateChangeInProgress && !RecordTypeChangeInProgress && !AccountChangeInProgress;
            }
            return RecordTypeChangeInProgress || DateChangeInProgress || CurrencyChangeInProgress || AccountChangeInProgress;
        }        

        /// <summary>
        /// Does nothing when the order has no account, the account is unchanged, or no MAccount is
        /// found for the id. Otherwise OnAccountChanged yields the rebuilt order. In overlay mode
        /// the last history entry is popped first. Then the smart-edit warning is shown, with
        /// NavigateToOrder run when it closes, or the app navigates to the order directly.
        /// </summary>
        private void TriggerAccountChanged()
        {
            if (string.IsNullOrEmpty(Order.account__v) || Order.account__v == Account.Account.id)
                return;
            var accList = DataServiceUtils.GetObjectFromId("account__v", Order.account__v) as MAccount;
            if (accList == null)
                return;

            var vm = OnAccountChanged(accList);
            if (vm.IsInOverlayMode)
            {
                (vm.NavigationService as OverlayNavigationService)?.History.PopRaw();
            }
            if (vm.DisplaySmartEdit)
            {
                VMSmartEditWarning.VMOrder = vm;
                VMSmartEditWarning.CloseAction = NavigateToOrder;
                VMSmartEditWarning.ShowSmartEditPopup = true;
            }
            else
            {
                vm.NavigationService.Navigate("order__v", vm);
            }
        }       
    }
}
