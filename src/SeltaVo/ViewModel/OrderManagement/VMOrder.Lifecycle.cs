/*
 * Retargets an order view model to another account, rebuilds bundle-pack quantities from bundle
 * lines, sets up and tears down the order's data and UI state, and validates the order with its
 * lines. PostInitInstance builds the account, languages, addresses and record type, then either
 * runs the edit setup or builds campaigns, wholesalers, contracts, products, rules, lines, the
 * pricing engine and delivery dates, and finally clears dirty flags. OnAccountChanged follows much
 * the same sequence for a new account and sets AccountChangeInProgress, which Cleanup and
 * PriceBookSmartEdit check. Validate caches the order status and restores it when errors are found
 * or the command is Sign, which ValidateForSign relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Net.Http;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.ViewModel.Email;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor.Utils;
using CommonServiceLocator;
using SeltaVo.Utilities.Utils;


namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class VMOrder : VMBase, IEmailReceiptVM
    {
        /// <summary>
        /// Returns this view model, or on a record type switch whatever OnOrderRecordTypeChanged
        /// returns. It loads the account, rebuilds account-driven state on the order, and either
        /// hands off to the record type change or rebuilds campaigns, wholesalers, contracts, payer
        /// fields and assortments itself.
        /// </summary>
        internal VMOrder OnAccountChanged(MAccount toAccount)
        {
            // A null target or the account already on the order needs no retargeting, so the same
            // instance comes back unchanged.
            if (toAccount == null || toAccount.id == Account.Account.id)
            {
                return this;
            }
            AccountChangeInProgress = true;
            // The account is read again from the data service by id, and that record is used below
            // instead of the caller's instance; if the lookup gives nothing, the order stays on
            // its old account.
            var account = DataServiceUtils.GetObjectFromId("account__v", toAccount.id) as MAccount;
            if (account == null)
            {
                return this;
            }
            Account = new OrderAccount(this, account);

            // The disclaimer source is rebuilt for the new account and _languages cleared before
            // Languages is read; SelectedLanguage becomes null if no language has the default
            // disclaimer code.
            _languageDisclaimer = new LanguagesDisclaimers(account.id, SignaturePageTypes.order__v, false);
            _languages = null;
            if (Languages.Count > 0)
            {
                SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == _languageDisclaimer.GetDefaultDisclaimerLanguage());
            }

            AccountEmailInfo = new AccountEmailInfo(account, true);

            // Both the raw id and the reference entry are written, so code reading either one sees
            // the new account.
            _order.account__v = account.id;
            _order.References["account__vr"] = account;

            InitAddresses();
            // account products are loaded in inininitdefaultfields
            InitDefaultFields();
            LoadLinkedIM();
            // The last inventory monitoring value and the cached IM rules are both cleared before
            // LoadRulesIM runs, so the rules are loaded again rather than reused from the old
            // account.
            Order.last_inventory_monitoring__v = string.Empty;
            this._imMonRules = null;
            LoadRulesIM(false);


            // If the order record type is no longer valid for the account selected, update it to default record type
            if (account.OrderTypes.FirstOrDefault(x => x.id == RecordTypeId) == null)
            {
                // The chained assignment gives the view model's RecordTypeId and the order's
                // object_type__v the same default id; _orderType is then looked up among the
                // account's types and is null if the default is not in that list.
                RecordTypeId = Order.object_type__v = account.DefaultOrderType.id;
                _orderType = account.OrderTypes.FirstOrDefault(x => x.id == RecordTypeId);
                Order.References["object_type__v"] = account.DefaultOrderType;
                // On this path the rest of the rebuild below is skipped and left to
                // OnOrderRecordTypeChanged; the account-change flag is cleared here before
                // returning its result.
                var retVal = OnOrderRecordTypeChanged();
                AccountChangeInProgress = false;
                return retVal;
            }

            // account order record types are loaded in initinstance
            InitOrderRecordType();

            // since these are account driven, they will have to rebuild themselves
            this.OrderContracts.Clear();
            // All three collections are emptied before the Init calls below run for the new
            // account.
            this.OrderCampaigns.Clear();
            this.WholeSalers.Clear();
            InitCampaigns();
            InitWholeSalers();
            InitContracts();

            // raise updated so it will refresh account driven rules
            _order.RaiseWholesalerChanged();

            // for virtual account change, their may be paye account changes
            InitAccountPayerFields();

            // Assortments are loaded again with true only after campaigns, wholesalers, contracts
            // and payer fields have been rebuilt.
            LoadAssortments(true);

            // Smart edit runs with false once the account-driven state has been rebuilt.
            OnSmartEdit(false);

            // In overlay mode the navigation stack is popped once, after the whole switch has
            // finished.
            if (IsInOverlayMode)
            {
                NavigationService.Pop();
            }
            return this;
        }

        /// <summary>
        /// Navigates through the new order's own navigation service under the order object name; a
        /// null order is ignored.
        /// </summary>
        private void NavigateToOrder(VMOrder newOrder)
        {
            if (newOrder != null)
            {
                newOrder.NavigationService.Navigate(MOrder.kObjectName, newOrder);
            }
        }

        /// <summary>
        /// Returns true only when the last inventory monitoring field is on the order edit layout
        /// for the current record type and the related_order__v field on inventory monitoring has a
        /// definition that is editable; if either check fails, the result is false.
        /// </summary>
        internal bool AreIMDrivenDiscountsActive()
        {
            var orderFieldDef = MetadataProvider.IsFieldOnEditLayout(MOrder.kObjectName, RecordTypeId, MOrder.kFieldLastInventoryMonitoring);
            if (!orderFieldDef)
            {
                return false;
            }

            var fieldDef = MetadataProvider.GetFieldDefn(MInventoryMonitoring.kObjectName, "related_order__v", true);
            if (fieldDef == null || !fieldDef.Editable)
            {
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// Does nothing when enhanced bundle packs are off; otherwise quantities are pushed as not
        /// coming from smart edit, and the order is then recalculated so pricing sees the new
        /// quantities.
        /// </summary>
        internal void RecalcBundlePackQuantities(HashSet<string> deletedLines = null)
        {
            if (!EnhancedBundlePacksSupported)
                return;

            UpdateBundlePackQuantities(false, deletedLines);
            RuleEngine.OnCalculateOrder();
        }

        /// <summary>
        /// Builds a map from product id to the total quantity_from_pack__v over all bundle lines
        /// and hands each total to the matching non-bundle line. For example, if two bundle lines
        /// each hold 3 of product P, P's line receives 6; a line added from a pack with no bundle
        /// feeding it receives null.
        /// </summary>
        internal void UpdateBundlePackQuantities(bool fromSmartEdit = false, HashSet<string> deletedLines = null)
        {
            if (!EnhancedBundlePacksSupported)
                return;

            Dictionary<string, long?> bundlePackQuantityByPrd = new Dictionary<string, long?>();

            // Seeds the map with null for each non-bundle line added from a pack, leaving out
            // items of fixed kits, so lines no bundle contributes to still receive a null update.
            foreach (var orderLine in SafeOrderLines.Where(x => !x.IsBundlePack && x.OrderLine.added_from_pack__v && (!x.Product.IsKitItem || !((KitItemOrderProduct)x.Product).Kit.IsFixedKit())))
            {
                bundlePackQuantityByPrd[orderLine.Product.Product.id] = null;
            }
            
            foreach (var bundleLine in this.BundlePackLines)
            {
                // Bundle lines with no quantity set contribute nothing to any product.
                if (bundleLine.OrderLine.quantity__v != null)
                {
                    foreach (var item in bundleLine.BundleGroup.BundleItems)
                    {
                        // An item counts only when it is both in the order catalog and in
                        // Products, which also keeps the Products indexer below from missing.
                        if (this.OrderCatalog.FirstOrDefault(x => x.Product.id == item.Key) != null && Products.ContainsKey(item.Key))
                        {
                            var product = Products[item.Key];
                            // A kit that is not fixed is expanded, so its kit items are summed by
                            // their own product ids rather than by the kit's id.
                            if (product.IsKit && !product.IsFixedKit())
                            {
                                foreach (var kitItem in ((KitOrderProduct)product).KitItems)
                                {
                                    var bundlePackLine = bundleLine.BundlePackLines.FirstOrDefault(x => x.Product.Product.id == kitItem.Product.id);
                                    if (bundlePackLine != null)
                                    {
                                        // A null seed and a missing key are handled alike: the
                                        // first contribution replaces them, and later ones are
                                        // added on.
                                        if (bundlePackQuantityByPrd.ContainsKey(kitItem.Product.id))
                                        {
                                            var quantity = bundlePackQuantityByPrd[kitItem.Product.id];
                                            if (quantity != null)
                                            {
                                                bundlePackQuantityByPrd[kitItem.Product.id] = quantity.Value + bundlePackLine.OrderLine.quantity_from_pack__v;
                                            }
                                            else
                                            {
                                                bundlePackQuantityByPrd[kitItem.Product.id] = bundlePackLine.OrderLine.quantity_from_pack__v;
                                            }
                                        }
                                        else
                                        {
                                            bundlePackQuantityByPrd[kitItem.Product.id] = bundlePackLine.OrderLine.quantity_from_pack__v;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Items that are not flexible kits are matched to bundle pack
                                // lines directly by the item's product id.
                                var bundlePackLine = bundleLine.BundlePackLines.FirstOrDefault(x => x.Product.Product.id == item.Key);
                                if (bundlePackLine != null)
                                {
                                    if (bundlePackQuantityByPrd.ContainsKey(item.Key))
                                    {
                                        var quantity = bundlePackQuantityByPrd[item.Key];
                                        if (quantity != null)
                                        {
                                            bundlePackQuantityByPrd[item.Key] = quantity.Value + bundlePackLine.OrderLine.quantity_from_pack__v;
                                        }
                                        else
                                        {
                                            bundlePackQuantityByPrd[item.Key] = bundlePackLine.OrderLine.quantity_from_pack__v;
                                        }
                                    }
                                    else
                                    {
                                        bundlePackQuantityByPrd[item.Key] = bundlePackLine.OrderLine.quantity_from_pack__v;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Ids with no matching non-bundle line are skipped; only the first matching line for
            // an id is updated.
            foreach (var keyPair in bundlePackQuantityByPrd)
            {
                var orderProductLine = SafeOrderLines.FirstOrDefault(x => !x.IsBundlePack && x.Product.Product.id == keyPair.Key);
                if (orderProductLine != null)
                {
                    var deleted = false;
                    // The deleted flag is true only when the caller passed a set that contains
                    // this product id.
                    if (deletedLines != null && deletedLines.Contains(keyPair.Key))
                    {
                        deleted = true;
                    }
                    orderProductLine.UpdateBundlePackQuantity(keyPair.Value, fromSmartEdit, deleted);
                }
            }
        }

        /// <summary>
        /// Assigns each bundle line's value for every delivery index back to itself, so the indexer
        /// setter runs again for indexes 0 to DeliveryDates.Count − 1. DeliveryChangeFromCalc is
        /// true only during each assignment. With no delivery dates, nothing happens.
        /// </summary>
        private void RefreshBundleDeliveryDetails()
        {
            if (DeliveryDates.Count > 0)
            {
                foreach (var bundleLine in BundlePackLines)
                {
                    for (int i = 0; i < DeliveryDates.Count; i++)
                    {
                        bundleLine.DeliveryChangeFromCalc = true;
                        bundleLine[i] = bundleLine[i];
                        bundleLine.DeliveryChangeFromCalc = false;
                    }
                }
            }
        }
        /// <summary>
        /// Runs only when pricing rules exist; the popup is held back while a wholesaler or account
        /// change is in progress, even when smart edit has something to show.
        /// </summary>
        private void PriceBookSmartEdit()
        {
            if (Rules != null)
            {
                OnSmartEdit(true);
                if (DisplaySmartEdit && !WholeSalerChangeInProgress && !AccountChangeInProgress)
                {
                    VMSmartEditWarning.ShowSmartEditPopup = true;
                }
            }
        }

        /// <summary>
        /// AreLinesExpanded is reset even when the rest of the cleanup is skipped.
        /// </summary>
        public override void Cleanup()
        {
            AreLinesExpanded = false;

            // we do not want to clean up when we are changing accounts
            // as the account is being retargeted and the Order will explicitly clean up
            // everything it owns to the repository.  Other objects will be retargeted
            // as we validate them into the repository once more.
            if (AccountChangeInProgress || _goToSignaturePage)
            {
                return;
            }
            base.Cleanup();

            // Without an order, only the base cleanup runs.
            if (Order == null) return;

            var overlayController = ServiceLocator.Current.GetInstance<OverlayController>();

            // While the overlay can be closed, the order, its lines and related objects are left
            // in place and nothing below runs.
            if (overlayController.CanOverlayBeClosed)
            {
                return;
            }

            Order.Cleanup();
            foreach (var orderLine in SafeOrderLines)
            {
                orderLine.Cleanup();
            }
            foreach (var campaign in OrderCampaigns)
            {
                campaign.Cleanup();
            }
            foreach (var orderContracts in OrderContracts)
            {
                orderContracts.Cleanup();
            }

            // The flag records whether the handler was attached, so the handler is removed only
            // once.
            if (_orderPropertyEventHandled)
            {
                Order.PropertyChanged -= Order_PropertyChanged;
                _orderPropertyEventHandled = false;
            }
            foreach (var vmProduct in Products)
            {
                vmProduct.Value?.Cleanup();
            }
            
            foreach (var bp in BrandProducts)
            {
                bp.Cleanup();
            }
            foreach (var orderCatalogProduct in OrderCatalog)
            {
                orderCatalogProduct.Cleanup();
            }
            foreach (var billingAddress in BillingAddresses)
            {
                billingAddress.Cleanup();
            }
            foreach (var shipAddress in ShipAddresses)
            {
                shipAddress.Cleanup();
            }
            ProductSearch?.Cleanup();
            Rules?.CleanUpRules();

            // The memory service is cleaned and then set to null, so a later Cleanup call skips
            // this step.
            if (MemoryService != null)
            {
                MemoryService.CleanUp();
                MemoryService = null;
            }
            VMSmartEditWarning.Cleanup();
            // In edit mode both collection handlers are detached; otherwise only the order lines
            // handler is.
            if (IsEditMode())
            {
                OrderLines.CollectionChanged -= OrderLines_CollectionChanged;
                DeliveryDates.CollectionChanged -= DeliveryDates_CollectionChanged;
            }
            else
            {
                OrderLines.CollectionChanged -= OrderLines_CollectionChanged;
            }

            // The old split delivery handler is detached only when the order is in old split mode.
            if (InOldSplit)
            {
                OldSplitDeliveryDates.CollectionChanged -= OldSplitDeliveryDates_CollectionChanged;
            }
        }

        /// <summary>
        /// The setter is private, so only this class replaces or clears the in-memory service.
        /// </summary>
        public InMemoryDataService MemoryService
        {
            get { return _memoryService; }
            private set { _memoryService = value; }
        }

        /// <summary>
        /// Empties the static _staticReports collection, which belongs to the type and not to any
        /// one order instance.
        /// </summary>
        public static void ClearStatics()
        {
            _staticReports.Clear();
        }

        /// <summary>
        /// After the base setup, adds select fields for the order and its parents and children: all
        /// described fields where a describe result exists, otherwise fixed field lists. Parent
        /// services for the account and addresses are created when missing; campaign, contract and
        /// line services are only extended if they are already registered.
        /// </summary>
        protected override void InitDataService()
        {
            base.InitDataService();

            // fetch the columns for the order header, while this is not required
            // it is very convenient when we touch properties that are not returned
            // from the current select fields
            var orderHeaderColumns = this.MetadataProvider.GetDescribeObjectResult(MOrder.kObjectName);
            // Without a describe result for the order, the header keeps only the fields set by the
            // base setup.
            if (orderHeaderColumns != null)
            {
                foreach (var field in orderHeaderColumns.Fields)
                {
                    this.DataSvc.SelectFields.Add(field.Name);
                }
            }

            // account is out top parent, this is required for the order to work.
            var accountService = this.DataSvc.GetParent(MOrder.kAccRefName);
            // The account parent is always ensured: if none is registered, one is created with an
            // empty field set and attached under the account reference name.
            if (accountService == null)
            {
                accountService = DataServiceFactory.GetInstance();
                accountService.ObjectName = MAccount.kObjectName;
                accountService.SelectFields = new HashSet<string>();
                this.DataSvc.AddParent(MOrder.kAccRefName, accountService);
            }
            var accountColumns = this.MetadataProvider.GetDescribeObjectResult(MAccount.kObjectName);
            if (accountColumns != null)
            {
                foreach (var field in accountColumns.Fields)
                {
                    accountService.SelectFields.Add(field.Name);
                }
            }
            else
            {
                // if we are given a metadata provider we try to get the orderaccountfields
                // since the account is a required object else we use them by default if we cannot get the description.
                accountService.SelectFields.UnionWith(MAccount.OrderAccountFields);
                accountService.SelectFields.UnionWith(MOrder.GetZvodOrderAccountFields().Values);
            }

            // billing address
            var billingAddress = this.DataSvc.GetParent(MOrder.kBillingAddRefName);
            // A billing address parent is created only when the order metadata defines the billing
            // address field; otherwise billingAddress stays null and both blocks below are
            // skipped.
            if (billingAddress == null && this.MetadataProvider.GetFieldDefn(MOrder.kObjectName, MOrder.kBillingAddField, true) != null)
            {
                billingAddress = DataServiceFactory.GetInstance();
                billingAddress.ObjectName = MAddress.objectName;
                billingAddress.SelectFields = new HashSet<string>();
                this.DataSvc.AddParent(MOrder.kBillingAddRefName, billingAddress);
            }
            if (billingAddress != null)
            {
                billingAddress.SelectFields.UnionWith(MAddress.OrderAddrFields);
            }
            // For each mapping, the values are selected on the parent and the keys on the order
            // itself.
            if (billingAddress != null)
            {
                billingAddress.SelectFields.UnionWith(MOrder.GetZvodOrderBillAddressFields().Values);
                this.DataSvc.SelectFields.UnionWith(MOrder.GetZvodOrderBillAddressFields().Keys);
            }

            // ship address
            var shippingAddress = this.DataSvc.GetParent(MOrder.kShipAddRefName);
            // Same rule as billing: the ship address parent exists only if it was already
            // registered or the ship-to field is defined.
            if (shippingAddress == null && this.MetadataProvider.GetFieldDefn(MOrder.kObjectName, MOrder.kShipToAddressField, true) != null)
            {
                shippingAddress = DataServiceFactory.GetInstance();
                shippingAddress.ObjectName = MAddress.objectName;
                shippingAddress.SelectFields = new HashSet<string>();
                this.DataSvc.AddParent(MOrder.kShipAddRefName, shippingAddress);
            }
            if (shippingAddress != null)
            {
                shippingAddress.SelectFields.UnionWith(MAddress.OrderAddrFields);
            }
            if (shippingAddress != null)
            {
                shippingAddress.SelectFields.UnionWith(MOrder.GetZvodOrderShipAddressFields().Values);
                this.DataSvc.SelectFields.UnionWith(MOrder.GetZvodOrderShipAddressFields().Keys);
            }


            // campaigns
            var camDataSvc = this.DataSvc.GetParent(MOrder.kOrderCampaignRefName);
            // The campaign service is extended only when it is already a parent; none is created
            // here.
            if (camDataSvc != null)
            {
                camDataSvc.SelectFields.Add("order_campaign_bound__v");
                camDataSvc.SelectFields.UnionWith(MOrder.GetZvodOrderCampaignFields().Values);
                this.DataSvc.SelectFields.UnionWith(MOrder.GetZvodOrderCampaignFields().Keys);
            }

            // Contracts get no parent fields here; only the mapping's keys are added to the
            // order's own select list.
            var cntDataSvc = this.DataSvc.GetParent(MOrder.kContractRefName);
            if (cntDataSvc != null)
            {
                // so we can get contracts
                this.DataSvc.SelectFields.UnionWith(MOrder.GetZvodOrderContractFields().Keys);
            }

            // orderlines
            var orderLines = this.DataSvc.GetChild(MOrder.kLinesRefName);
            if (orderLines != null)
            {
                // Order lines get every described field when a describe result exists, otherwise
                // the fixed rule, pricing and product field set below.
                var orderLineColumns = this.MetadataProvider.GetDescribeObjectResult(MOrderLine.kObjectName);
                if (orderLineColumns != null)
                {
                    foreach (var field in orderLineColumns.Fields)
                    {
                        orderLines.SelectFields.Add(field.Name);
                    }
                }
                else
                {
                    orderLines.SelectFields.UnionWith(MOrderLine.OrderLineRuleFields);
                    // these are needed for pricing rules/order editor, do we want to override custom metadata with this query?
                    orderLines.SelectFields.Add(MOrderLine.kOrderField);
                    orderLines.SelectFields.Add("product_identifier__v");
                    orderLines.SelectFields.Add("delivery_quantity__v");
                    orderLines.SelectFields.Add(MOrderLine.kObjectTypeField);
                    orderLines.SelectFields.Add(MOrderLine.kRuleField);
                    orderLines.SelectFields.Add(MOrderLine.kAddedFromPk);
                    orderLines.SelectFields.Add(MOrderLine.kProfitField);
                    orderLines.SelectFields.Add(MOrderLine.kSrpField);
                    orderLines.SelectFields.Add(MOrderLine.kSrpRuleField);
                    orderLines.SelectFields.UnionWith(MOrderLine.GetZvodOrderLineProductFields().Keys);
                    orderLines.SelectFields.UnionWith(MOrderLine.GetZvodOrderLineProductInformation().Keys);
                }
            }
            
        }

        /// <summary>
        /// FilteredLines is replaced with every non-bundle line, and the label counts them; for
        /// example, five lines of which two are bundle packs give a count of 3. The product search
        /// filter is then refreshed if a search exists.
        /// </summary>
        private void ProductFilterChanged()
        {
            this.FilteredLines.Replace(this.OrderLines.Where(x => !x.IsBundlePack));
            LinesLabel = string.Format(MessageManager.getMessageCatalogWithDefault("ORDER_LINES_WITH_COUNT", "ORDER_MANAGEMENT","Order Line {0}"), FilteredLines.Count);

            if (ProductSearch != null)
            {
                ProductSearch.RefreshFilter();
            }
        }

        internal override void PostInitInstance()
        {
            // The account-change flag is cleared first, even when the instance is already
            // initialized and returns at once.
            AccountChangeInProgress = false;

            if (Initialized)
            {
                return;
            }
            base.PostInitInstance();

            this.Order = this.Model as MOrder;
            // With no account parent the method returns before Initialized is set to true, so it
            // is not marked as done.
            var account = this.Order?.GetParent(MOrder.kAccRefName);
            if (account == null)
            {
                return;
            }
            // Initialized stays false during the build and is set to true only at the end.
            this.Initialized = false;

            Account = new OrderAccount(this, account as MAccount);

            _languageDisclaimer = new LanguagesDisclaimers(account.id, SignaturePageTypes.order__v, false);
            _languages = null;
            if (Languages.Count > 0)
            {
                SelectedLanguage = Languages.FirstOrDefault(x => x.LanguageCode == _languageDisclaimer.GetDefaultDisclaimerLanguage());
            }
            
            // The account is read again by id so the email info is built from the stored record.
            var accountObj = DataServiceUtils.GetObjectFromId("account__v", account.id) as MAccount;
            AccountEmailInfo = new AccountEmailInfo(accountObj, true);

            // these do not depend on anything else, so we do them up front
            InitConfiguration();
            InitBillingAddress();
            InitShippingAddress();
            InitAddresses();

            // order of operations matters here, order record type config must be inited BEFORE products
            // because products are based on the order recordtype
            // order record type must be bofore campaigns, wholesalers, contracts, pricing rules
            InitOrderRecordType();

            // UI bound objects must be built BEFORE orderLines and PricingRules
            if (IsEditMode())
            {
                // Edit mode takes its own setup path; the non-edit sequence below runs only
                // otherwise.
                PostInitForEdit();
            }
            else
            {
                LoadRulesIM(false);
                InitCampaigns();
                InitWholeSalers();
                InitContracts();
                InitProducts();

                // The handler is removed before it is added, so repeated setup attaches it only
                // once.
                OrderLines.CollectionChanged -= OrderLines_CollectionChanged;
                OrderLines.CollectionChanged += OrderLines_CollectionChanged;
                //Rules to be init before OrderLine, some rules might be needed in case order line runs rules.
                Rules = new RulesForOrder(this, VMState == eObjectState.New || VMState == eObjectState.Clone);
                // Lines load after Rules exists, because loading a line may need the rules.
                LoadOrderLines();

                // must follow the pricing rules and select products because it will mark order dirty when quantities become 0, prevent dirty for all new order.
                RuleEngine = new PricingRuleEngine(this);
                InitDeliveryDates();
            }

            //after all rules run set order as not dirty, otherwise the invisble freeform code will trigger RuleEngine.OnCalculateOrder and mark order line as dirty
            if (InvMonForPricingRules == null && string.IsNullOrEmpty(RelatedIMToRemove))
            {
                Order.IsChanged_vod = false;
                foreach (var orderLine in SafeOrderLines)
                {
                    orderLine.OrderLine.IsChanged_vod = false;
                }
            }
            
            Initialized = true;
        }

        /// <summary>
        /// Remembers the field value and the order's dirty flag, then resets the picklist. If the
        /// value is unchanged and the order was clean or is new, the dirty flag is cleared later on
        /// the UI thread at low priority. For example, a clean order whose field stays the same
        /// after the reset ends up clean.
        /// </summary>
        internal override void ResetPicklistValues(global::Metadata.SeltaVo.Metadata.VaultObject.Field field, bool isNew)
        {
            var oldValue = GetValue(field.Name);
            var orderChangedFlag = Order.IsChanged_vod;
            base.ResetPicklistValues(field, isNew);
            if ((!orderChangedFlag || isNew) && oldValue == GetValue(field.Name))
            {
                SeltaVo.Utils.ThreadingUtil.RunOnUILow(() => { Order.IsChanged_vod = false; });
            }
        }

        /// <summary>
        /// Uses the account name when an account is present, otherwise the base title.
        /// </summary>
        public override string GetTitle()
        {
            if (Account == null || Account.Account == null)
            {
                return base.GetTitle();
            }

            return this.Account.Account.name__v;
        }
        public string TitleText
        {
            get { return GetTitle(); }
        }

        //will be called either when state changes between new and readonly, or when state changes from dirty to ReadOnly
        protected override void VMStateHasChanged(eObjectState eObjectState)
        {
            // All four flags follow the same rule: enabled in every state except view mode.
            base.VMStateHasChanged(eObjectState);
            //when switching state from dirty to readonly the delete/save/submit setting also need to switch ok
            //the variable name is mis-leading, we are disable them in readonly mode but enable in other mode
            IsDeleteEnabled = !IsViewMode();
            IsSaveEnabled = !IsViewMode();
            IsSubmitEnabled = !IsViewMode();
            IsAddAttachmentEnabled = !IsViewMode();
        }


        /// <summary>
        /// True only when the order page config allows free good splitting and the new split mode
        /// is enabled.
        /// </summary>
        public bool IsSplitManualFreeGoodsEnabled
        {
            get { return (this.DescrPageControl as DescribeOrderPageConfig).HasFreeGoodSplitting && MOrder.NewSplitModeEnabled(); }
        }
        /// <summary>
        /// We need a way to validate before we go to the signaturepage, but we need to preserve the
        /// validation result after we navigate away from the order page, because after all the order is in validated state and 
        /// only hit validate will trigger the pricing engine etc. - freeform order and charge back order is the result of hit validate.
        /// </summary>
        /// <returns></returns>
        public bool ValidateForSign()
        {
            // Errors are cleared and the Sign command set before validation, so Validate restores
            // the cached order status even when validation passes; the result is true only when no
            // errors were recorded.
            this.RecordErrors.Clear();
            this.CommandName = KnownCommand.Sign;
            Validate(false, true);
            return this.RecordErrors.Count == 0;
        }

        /// <summary>
        /// Adds every line whose DiscardBeforeSave is true to the base skip list.
        /// </summary>
        public override ReferenceObjectLookup ObjectsToSkipForClone()
        {
            var toSkip = base.ObjectsToSkipForClone();
            foreach (var item in this.OrderLines)
            {
                if (item.OrderLine.DiscardBeforeSave())
                {
                    toSkip.Add(item);
                }
            }
            return toSkip;
        }

        /// <summary>
        /// Order lines are the only child reference name excluded.
        /// </summary>
        public override HashSet<string> ChildrenToExclude()
        {
            return new HashSet<string>() { MOrder.kLinesRefName };
        }

        /// <summary>
        /// True only while base validation is running inside Validate.
        /// </summary>
        public bool InValidation => _inValidation;
        /// <summary>
        /// The status is cached before UpdateMemoryOrderStatus changes it, and restored when errors
        /// are found or the command is Sign. For example, Sign with no errors still restores the
        /// old status, while a clean save keeps the updated status.
        /// </summary>
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            // cache the order status
            string oldStatus = _order.order_status__v;
            UpdateMemoryOrderStatus();
            _inValidation = true;
            base.Validate(usePageLayout, useCloneValidation);
            _inValidation = false;
            if (RecordErrors.Count > 0 || this.CommandName == KnownCommand.Sign)
            {
                // reset the order status
                _order.order_status__v = oldStatus;
            }
            RaisePropertyChanged(nameof(WarningAndErrorCount));
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// Runs the base rules, then the rules on every line with true, and copies each line's
        /// errors into the order's list unless the line is discarded before save. Duplicate
        /// messages are added once, so two lines with the same error give one entry.
        /// </summary>
        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            base.RunOfflineValidationRules(usePageLayout);

            foreach (var orderLine in SafeOrderLines)
            {
                orderLine.RunOfflineValidationRules(true);
                // make sure we don't skip not-saved lines during validation
                if (!orderLine.OrderLine.DiscardBeforeSave())
                {
                    foreach (string item in orderLine.RecordErrors)
                    {
                        if (!RecordErrors.Contains(item))
                        {
                            RecordErrors.Add(item);
                        }
                    }
                }
            }
            return RecordErrors.Count == 0;
        }
    }
}
