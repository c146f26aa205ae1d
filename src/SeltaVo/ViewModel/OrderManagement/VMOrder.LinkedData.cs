/*
 * Finds and loads the data an order screen links to: the latest inventory monitoring record for
 * the account, the HTML report list, wholesaler and address pick lists, and order lines added
 * automatically from the catalog. GetLastIMId runs a SQLite query for the newest matching
 * monitoring id. LoadRulesIM and LoadLinkedIM then fetch that record with its lines through
 * DataService and store it in _imMonRules or _imMon. A change to the delivery date list is pushed
 * into the split quantities of the order lines and bundle pack lines. The Init methods clear and
 * refill their collections and put a "none" entry at index 0, which InitDefaultWholeSaler relies
 * on when it counts wholesalers.
 */
using Metadata.SeltaVo.Metadata.ObjectRecordType;
using Metadata.SeltaVo.Metadata.VaultObject;
using Services.SeltaVo;
using SQLite;
using System.Collections.Specialized;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using MelneDor.Common.Wrappers;
using SeltaVo.Controller;
using SeltaVo.Database;
using SeltaVo.Loader.ObjectSpecific;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Messages;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Model.Place;
using SeltaVo.Model.Products;
using SeltaVo.Model.Sharing;
using SeltaVo.Model.ThirdPartyData;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Service;
using SeltaVo.Service.Common;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVoExperimental;

namespace SeltaVo.ViewModel.OrderManagement;

public partial class VMOrder : VMBase, IEmailReceiptVM
{
    /// <summary>
    /// Returns the id of the newest inventory monitoring record for the current account whose type
    /// is in GetValidIMTypes, narrowed further by the SQL fragment in extraWhere, or null when
    /// nothing matches.
    /// </summary>
    private string GetLastIMId(string extraWhere)
    {
        List<string> validIMTypes = this.GetValidIMTypes();
        // An empty type list means no record type can qualify, so no query is run.
        if (validIMTypes != null && validIMTypes.Count == 0) {
            return null;
        }
        // The type list is spliced into the IN clause as text, while the account ids are bound as
        // parameters.
        string typelist = StringUtils.ToCommaSeperated(validIMTypes);
        // The pooled connection is locked for the whole query so other users of the connection
        // cannot interleave with it.
        SQLiteConnectionWithLock readonly_conn = DbFunc.NewPooledConn;
        string imid = null;
        try
        {
            SQLiteConnectionWithLock conn = readonly_conn;
            using (conn.Lock())
            {
                Field IMdateField = MetadataProvider.GetFieldDefn("inventory_monitoring__v", "inventory_monitoring_date__v");
                Field IMDateTimeField = MetadataProvider.GetFieldDefn("inventory_monitoring__v", "datetime__v");
                Field IMModifiedDateTimeField = MetadataProvider.GetFieldDefn("inventory_monitoring__v", "modified_date__v");
                string order = string.Empty;
                // Sort keys are added only for date fields that the metadata defines. For example,
                // if only modified_date__v exists, the suffix is " ORDER BY modified_date__v DESC
                // LIMIT 1". If none of the three exists there is no ORDER BY and no LIMIT, and the
                // scalar comes from whatever row the database returns first.
                if (IMdateField != null || IMDateTimeField != null || IMModifiedDateTimeField != null) {
                    List<string> sort = new List<string>();
                    if (IMdateField != null) {
                        sort.Add("inventory_monitoring_date__v DESC");
                    }
                    if (IMDateTimeField != null) {
                        sort.Add("datetime__v DESC");
                    }
                    if (IMModifiedDateTimeField != null) {
                        sort.Add("modified_date__v DESC");
                    }
                    order = " ORDER BY " + StringUtils.ToCommaSeperatedNoQuote(sort) + " LIMIT 1";
                }
                string sql = string.Empty;
                object[] args;
                // A record may point at the account by its id or by its mobile_id__v, so both are
                // matched when the account has a mobile id.
                if (string.IsNullOrEmpty(this.Account.Account.mobile_id__v))
                {
                    sql = $"select id FROM inventory_monitoring__v where account__v  = ? AND object_type__v IN {typelist} {extraWhere} {order}";
                    args = new object[] { Account.Account.id };
                }
                else
                {
                    sql = $"select id FROM inventory_monitoring__v where (account__v  = ? OR account__v = ?) AND object_type__v IN {typelist} {extraWhere} {order}";
                    args = new object[] { Account.Account.id, Account.Account.mobile_id__v };
                }
                // ExecuteScalar takes the first column of the first row, which is null when no row
                // matches.
                imid = conn.CreateCommand(sql, args).ExecuteScalar<string>();
            }
        }
        catch
        {
        }
        // Any exception in the query is swallowed and imid stays null, so callers treat a failure
        // the same as finding no record.
        return imid;
    }

    /// <summary>
    /// Picks the monitoring record that drives discount rules. calledBefore limits the fallback
    /// retry below to a single extra call.
    /// </summary>
    private void LoadRulesIM(bool calledBefore = false)
    {
        // Nothing is loaded unless monitoring-driven discounts are active.
        if (!this.AreIMDrivenDiscountsActive())
        {
            return;
        }

        // get last im for account for rules
        string imid = null;
        // Only records not yet tied to an order are candidates for a fresh lookup.
        string extraWhere = " AND (related_order__v = '' OR related_order__v IS NULL) ";
        // With no stored link, only an order in edit mode looks up the latest record. A stored id
        // that still exists in the database is reused as is. If it no longer exists, edit mode
        // falls back to the latest record.
        if (string.IsNullOrEmpty(this.Order.last_inventory_monitoring__v))
        {
            //this is a fresh order so we want to get the last IM for the account and last IM date for the account
            if (this.IsEditMode())
            {
                imid = GetLastIMId(extraWhere);
            }
        }
        else
        {
            if(this._metadataDbService.DoesObjectExist("inventory_monitoring__v", this.Order.last_inventory_monitoring__v))
            {
                imid = this.Order.last_inventory_monitoring__v;
            } 
            else if (this.IsEditMode())
            {
                imid = GetLastIMId(extraWhere);
            }
        }

        if (string.IsNullOrEmpty(imid))
        {
            return;
        }

        DataService ds = new DataService();
        ds.ObjectName = "inventory_monitoring__v";
        ds.SelectFields = MetadataProvider.GetQueryFields("inventory_monitoring__v");
        // Single quotes are doubled so the id can sit inside a SQL string literal; for example a'b
        // becomes a''b.
        string safeImId = imid.Replace("'", "''");
        // IDs may be mobile_id__v if we are loading the order from expected delivery data
        if (imid.Length > 20 && MetadataProvider.DoesFieldExist("inventory_monitoring__v", "mobile_id__v"))
        {
            // An id of 20 characters or fewer is matched against id only. A longer one is also
            // tried against mobile_id__v when that field exists in the metadata.
            ds.WhereClause = $"id = '{safeImId}' or mobile_id__v = '{safeImId}'";
        }
        else
        {
            ds.WhereClause = "id = '" + safeImId + "'";
        }

        DataService lineService = new DataService();
        lineService.ObjectName = "inventory_monitoring_line__v";
        lineService.SelectFields = MetadataProvider.GetQueryFields("inventory_monitoring_line__v");
        // The line query is attached as a child under inventory_monitoring_lines__vr, so the
        // record comes back together with its lines.
        ds.AddChild("inventory_monitoring_lines__vr", lineService);

        ds.Execute();

        // The as cast gives null when nothing was returned or the first object is not an
        // MInventoryMonitoring.
        MInventoryMonitoring im = ds.GetSObjects().FirstOrDefault() as MInventoryMonitoring;

        if (im != null)
        {
            List<string> validIMTypes = this.GetValidIMTypes();
            // A null type list means there is no type restriction, so any record is accepted.
            if (validIMTypes == null || validIMTypes.Contains(im.object_type__v))
            {
                this._imMonRules = im;
                // Storing im.id replaces a mobile id with the record's id when the match came
                // through mobile_id__v.
                this.Order.last_inventory_monitoring__v = this._imMonRules.id;
            }
            else
            {
                // When a record of the wrong type is found in edit mode, the old link is kept in
                // RelatedIMToRemove and then cleared from the order. The retry then takes the
                // empty-link path and uses GetLastIMId. Outside edit mode nothing is changed.
                if (this.IsEditMode())
                {
                    this.RelatedIMToRemove = this.Order.last_inventory_monitoring__v;
                    this.Order.last_inventory_monitoring__v = null;
                    if (!calledBefore)
                    {
                        this.LoadRulesIM(true);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Loads the newest monitoring record for the account into _imMon and copies its date onto the
    /// order. Unlike LoadRulesIM, it does not filter on related_order__v and does not check whether
    /// discounts are active.
    /// </summary>
    private void LoadLinkedIM()
    {
        string extraWhere = "";
        string imid = GetLastIMId(extraWhere);

        if (string.IsNullOrEmpty(imid))
        {
            return;
        }

        DataService ds = new DataService();
        ds.ObjectName = "inventory_monitoring__v";
        ds.SelectFields = MetadataProvider.GetQueryFields("inventory_monitoring__v");
        string safeImId = imid.Replace("'", "''");
        // IDs may be mobile_id__v if we are loading the order from expected delivery data
        if (imid.Length > 20 && MetadataProvider.DoesFieldExist("inventory_monitoring__v", "mobile_id__v"))
        {
            ds.WhereClause = $"id = '{safeImId}' or mobile_id__v = '{safeImId}'";
        }
        else
        {
            ds.WhereClause = "id = '" + safeImId + "'";
        }

        DataService lineService = new DataService();
        lineService.ObjectName = "inventory_monitoring_line__v";
        lineService.SelectFields = MetadataProvider.GetQueryFields("inventory_monitoring_line__v");
        ds.AddChild("inventory_monitoring_lines__vr", lineService);

        ds.Execute();
        MInventoryMonitoring im = ds.GetSObjects().FirstOrDefault() as MInventoryMonitoring;

        if (im != null)
        {
            this._imMon = im;
            this.Order.last_inventory_monitoring_date__v = im.inventory_monitoring_date__v;
        }
    }

    /// <summary>
    /// Fills OrderReports from the cached _staticReports list and chooses the selected report.
    /// </summary>
    private void InitHTMLReports()
    {
        var htmlReportObj = MetadataProvider.GetDescribeObjectResult("html_report__v");

        // If HTML Reports object does not exist return
        if (htmlReportObj == null)
        {
            this.ShowReportsTab = false;
            return;
        }
        // When reports are filtered by object record type, both lists are cleared so they are
        // rebuilt for the current object_type__v on every call.
        if (HTMLReportsUtils.HasFilterByObjectRecordTypeFLS())
        {
            _staticReports.Clear();
            OrderReports.Clear();
        }

        // The list is rebuilt only while OrderReports is empty. Otherwise the existing entries and
        // ShowReportsTab are left as they are.
        if (this.OrderReports.Count == 0)
        {
            if (_staticReports.Count == 0)
            {

                // Reports for the order's object type are fetched once, sorted by name__v, and
                // cached in _staticReports.
                foreach (MHTMLReport report in RepoHTMLReports.GetReportsForType(HTMLReportTypes.orders__v, this.Model?.object_type__v).OrderBy(x => x.name__v).ToList())
                {
                    _staticReports.Add(new OrderReport(report));
                }
            }

            // If there are no reports at all, the tab is hidden and no report is selected.
            if (_staticReports.Count == 0)
            {
                this.ShowReportsTab = false;
                return;
            }

            this.ShowReportsTab = true;
            
            foreach (OrderReport orderReport in _staticReports)
            {
                this.OrderReports.Add(orderReport);
            }
        }

        // The option value is a report id. When it is blank the first report is chosen.
        String reportId = TortenexOptions.getVodOption(TortenexOptions.DEFAULTHTMLREPORT);

        if (String.IsNullOrEmpty(reportId))
        {
            if (this.OrderReports.Count > 0)
            {
                this.SelectedReport = this.OrderReports[0];
            }
        }
        else 
        {
            // If the configured id is not in the list, selection falls back to the first report.
            // If the list is empty, SelectedReport stays unchanged.
            OrderReport orderReport = this.OrderReports.FirstOrDefault(x => x.HTMLReport.id == reportId);
            if (orderReport is not null)
            {
                this.SelectedReport = orderReport;
            }
            else if (this.OrderReports.Count > 0)
            {
                this.SelectedReport = this.OrderReports[0];
            }
        }
    }

    /// <summary>
    /// Keeps every order line and bundle pack line in step with the delivery date list.
    /// DeliveryChangeFromCalc is set before each indexer write and reset after it.
    /// </summary>
    private void DeliveryDates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (VMOrderLine li in this.SafeOrderLines)
        {
            li.DeliveryChangeFromCalc = true;
            // Assigning index 0 to itself is used to resize the split quantities when their count
            // differs from the number of delivery dates.
            if (li.SplitQuantity.Count != this.DeliveryDates.Count)
            {
                //force the update of the split quantities
                li[0] = li[0];
            }
            li.DeliveryChangeFromCalc = false;
        }

        foreach(VMBundlePackOrderLine line in this.BundlePackLines)
        {
            line.DeliveryChangeFromCalc = true;
            if (line.SplitQuantity.Count != this.DeliveryDates.Count)
            {
                line[0] = line[0];
            }
            line.DeliveryChangeFromCalc = false;
        }

        //when delivery dates are added, make sure that the number is not zero.
        if (e.NewItems != null)
        {
            // The seeding below runs only for a pure addition (no removed items) that leaves
            // exactly one delivery date, such as adding the first date to an empty list.
            if (e.OldItems == null || e.OldItems.Count == 0)
            {
                if (this.DeliveryDates.Count == 1)
                {
                    // A bundle pack line with zero in the first split gets its whole quantity
                    // there, or zero if Quantity is null.
                    foreach (VMBundlePackOrderLine line in this.BundlePackLines)
                    {
                        line.DeliveryChangeFromCalc = true;
                        if (line[0] == 0)
                        {
                            line[0] = line.Quantity.GetValueOrDefault();
                        }
                        line.DeliveryChangeFromCalc = false;
                    }

                    foreach (VMOrderLine li in this.SafeOrderLines)
                    {
                        // Items of a fixed kit are skipped. Bundle pack lines are skipped here
                        // because the loop above already handled them.
                        if (li.Product.IsKitItem && ((VMKitItemOrderLine)li).KitOrderLine.Product.IsFixedKit())
                        {
                            continue;
                        }

                        if (li.IsBundlePack)
                        {
                            continue;
                        }

                        li.DeliveryChangeFromCalc = true;
                        if (li[0] == 0)
                        {
                            // Quantity already placed on the first date through bundle splits is
                            // subtracted. For example, with LineQuantity 10, free_goods__v 2 and a
                            // split of 3 at index 0, manual free goods gives li[0] = 7 and free
                            // goods kept separately in SplitFreeGoods[0]. Otherwise li[0] = 10 + 2
                            // - 3 = 9.
                            long sum = li.BundleSplits.Where(x => x.Index == 0).Sum(x => x.DeliveryQuantity);

                            if (this.IsSplitManualFreeGoodsEnabled)
                            {
                                li[0] = li.OrderLine.LineQuantity - sum;
                                li.SplitFreeGoods[0] = li.FreeGoods;

                                // For a fixed kit, each kit item line that has free goods also
                                // gets them copied into its first split.
                                if (li.Product.IsFixedKit())
                                {
                                    foreach (VMKitItemOrderLine li2 in li.GetKitItemLines())
                                    {
                                        if (li2.FreeGoods > 0)
                                        {
                                            li2.SplitFreeGoods[0] = li2.FreeGoods;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                li[0] = li.OrderLine.LineQuantity + li.OrderLine.free_goods__v - sum;
                            }
                        }
                        li.DeliveryChangeFromCalc = false;
                    }

                    //we've already moved everything off zero, so just recalc
                    this.RuleEngine.CalculateDeliveryOrder();
                }
            }
        }
    }

    /// <summary>
    /// Warns only in overlay mode with a product filter set and no catalog product whose Brand id
    /// equals that filter.
    /// </summary>
    internal void ShowNoProductWarning()
    {
        if (this.IsInOverlayMode && !string.IsNullOrEmpty(this.ProductFilterId) && !this.OrderCatalog.Any(x => x.Brand.id == this.ProductFilterId))
        {
            var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_NO_PRODUCTS, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "There are no products to choose from.");

            // The dialog is created once and reused. It is not shown again while it is already
            // open.
            this._noProductWarning ??= new ScrollableDialogBox(string.Empty, message);
            if (!this._noProductWarning.IsPopupOpen)
            {
                this._noProductWarning.ErrorMessage = message;
                this._noProductWarning.ShowWarning();
            }
        }
    }

    /// <summary>
    /// Fills an empty order with lines from the catalog. It does nothing when lines already exist,
    /// a record type change is running, the AutoAdd flag is off, or the view is in overlay mode.
    /// </summary>
    private void AutoAddOrderLines()
    {
        if (this.OrderLines.Count > 0 || this.RecordTypeChangeInProgress || (this._touchEntryMode & TouchEntryMode.AutoAdd) == TouchEntryMode.None || this.IsInOverlayMode)
        {
            return;
        }

        List<OrderProduct> items = this.OrderCatalog;
        //filter this by the assortment lines
        if (this.SelectedAssortment != OrderAssortment.AssortmentNone && this.SelectedAssortment is not null && !this.SelectedAssortment.Assortment.all_others__v)
        {
            HashSet<string> assortmentProducts = this.SelectedAssortment.Lines.Select(x => x.product__v).ToHashSet();
            items = items.Where(x => assortmentProducts.Contains(x.Product.id)).ToList();
        }

        //filter this by the campaign and contract
        if (!this._orderCampaign.order_campaign_bound__v && !this._orderContract.product_bound__v)
        {
            if (!string.IsNullOrEmpty(this._orderCampaign.id))
            {
                var temp = items;
                items = items.Where(x => x.IsInCampaign(this._orderCampaign.id)).ToList();
                // If the campaign filter leaves no products, the unfiltered list is used instead.
                // The contract filter has no such fallback and can leave the list empty.
                if (items.Count == 0)
                {
                    items = temp;
                }
            }

            if (!string.IsNullOrEmpty(this._orderContract.id))
            {
                items = items.Where(x => x.IsInContract(this._orderContract)).ToList();
            }
        }

        foreach (var orderProduct in items)
        {
            foreach (var orderLine in orderProduct.GetOrderLines(this, MProduct.ProductNone, true))
            {
                orderLine.InitContractLine();
                // A line whose contract line falls outside its valid timeframe for the order date
                // is flagged and not inserted.
                if (orderLine.ContractLine is not null && !RepoContract.HasValidContractLineTimeframe(orderLine.ContractLine, this.OrderContract, this.Order.order_date__v))
                {

                    orderLine.HasInvalidContractTimeframe = true;
                    continue;
                }
                orderLine.HasInvalidContractTimeframe = false;
                // Lines are placed by their sort position rather than appended.
                this.OrderLines.InsertByOrder(orderLine);
            }
        }

        // Bundle pack lines are added only when enhanced bundle packs are supported and either a
        // bound campaign or contract is in use, or neither a campaign nor a contract is set.
        if (this.EnhancedBundlePacksSupported && (this._orderCampaign.order_campaign_bound__v || this._orderContract.product_bound__v ||
            (string.IsNullOrEmpty(this._orderContract.id) && string.IsNullOrEmpty(this._orderCampaign.id))))
        {
            foreach (var bundle in this.Bundles)
            {
                // A bundle gets a new line only if it has none yet and some catalog product lists
                // the bundle's product id in BundleIds.
                if (!this.BundlePackLines.Any(x => x.BundleGroup == bundle) && this.OrderCatalog.FirstOrDefault(x => x.BundleIds.Contains(bundle.Product.id)) != null)
                {
                    MOrderLine order_line = bundle.OrderProduct.CreateMOrderLine(this, MProduct.ProductNone);
                    VMBundlePackOrderLine line = new VMBundlePackOrderLine(this, bundle.OrderProduct, order_line, bundle);
                    line.AddToOrder();
                    line.UpdateQuantityFromCode();
                }
            }
        }

        // Rules are run once after all lines are added, and _autoAddExecuted records that the
        // auto-add took place.
        this.RuleEngine.OnCalculateOrder();
        this._autoAddExecuted = true;

        //this is just a precaution, although we should never hit this as we never add 0 quantity items
        this.Recalculate = true;
        foreach (var li in this.SafeOrderLines)
        {
            // Lines with zero quantity and zero free goods are marked unchanged so they do not
            // count as edits.
            if (li.OrderLine.LineQuantity == 0 && li.OrderLine.free_goods__v == 0)
            {
                li.Model.IsChanged_vod = false;
            }
        }
    }

    /// <summary>
    /// Applies the same tests to a single product. The assortment exclusion is checked first. A
    /// bound campaign or contract accepts any remaining product. When a campaign is set, only
    /// campaign membership decides and the contract is not consulted.
    /// </summary>
    private bool AutoAddToLine(OrderProduct item)
    {
        if (this.SelectedAssortment != OrderAssortment.AssortmentNone && this.SelectedAssortment is not null && !this.SelectedAssortment.Assortment.all_others__v && this.SelectedAssortment.Lines.All(x => x.product__v != item.Product.id))
        {
            return false;
        }

        if (this._orderCampaign.order_campaign_bound__v)
        {
            return true;
        }
        if (this._orderContract.product_bound__v)
        {
            return true;
        }

        if (!string.IsNullOrEmpty(this._orderCampaign.id))
        {
            return item.IsInCampaign(this._orderCampaign.id);
        }

        return string.IsNullOrEmpty(this._orderContract.id) || item.IsInContract(this._orderContract);
    }

    /// <summary>
    /// Rebuilds the wholesaler pick list from the account's wholesalers.
    /// </summary>
    private void InitWholeSalers()
    {
        this.WholeSalers.Clear();

        DescribeOrderPageConfig descrPage = this.DescrPageControl as DescribeOrderPageConfig;
        // Hide in case of no controls configured
        if (descrPage is not null && descrPage.WholeSalerFieldControl is null && !descrPage.HasDeliveryWholesaler)
        {
            return;
        }

        foreach (var wholeSaler in this.Account.WholeSalers)
        {
            this.WholeSalers.Add(wholeSaler);
        }

        var currentWholeSaler = this.Order.GetParent("wholesaler__vr");

        // A current wholesaler missing from the account's list is added back and sorted in, unless
        // the account is being changed, in which case it is removed from the order.
        if (currentWholeSaler is not null && this.WholeSalers.FirstOrDefault(x => x.id == currentWholeSaler.id) == null)
        {
            if (!this.AccountChangeInProgress)
            {
                this.WholeSalers.Add(currentWholeSaler as MAccount);
                this.WholeSalers.Sort(MAccount.CompareByName);
            }
            else {
                //clear out the now invalid wholesaler as the ws no longer listed for the account.
                this.Order.References["wholesaler__vr"] = MAccount.AccountNone;
                this.Order.wholesaler__v = String.Empty;
            }
        }
        // AccountNone always sits at index 0, so a count of 2 means exactly one real wholesaler.
        this.WholeSalers.Insert(0, MAccount.AccountNone);
    }

    /// <summary>
    /// Sets the default wholesaler. InitWholeSalers must already have filled WholeSalers.
    /// </summary>
    private void InitDefaultWholeSaler()
    {
        // Hide in case of no controls configured
        if ((this.DescrPageControl as DescribeOrderPageConfig)?.WholeSalerFieldControl is null)
        {
            // Without a wholesaler field on the page, the order's wholesaler is cleared.
            this.Order.wholesaler__v = string.Empty;
            return;
        }

        // Select last ws for new orders in case there is a single to select as a default value
        if (this.VMState == eObjectState.New && this.WholeSalers.Count == 2 && this.Order.wholesaler__v == string.Empty)
        {
            // Only set the defualt WholeSaler if no contract exists or the contract does not have a 'wholesaler__v' value set
            if (this.OrderContract == MContract.ContractNone || string.IsNullOrEmpty(this.OrderContract?.wholesaler__v))
            {
                // Index 1 is the only real wholesaler, because index 0 holds AccountNone.
                this.Order.wholesaler__v = this.WholeSalers.ElementAt(1).id;
                // We need to set the references too to prevent trailing code (e.g. SetAssortmentEnabledState) from overriding the value with an empty one
                this.Order.References["wholesaler__vr"] = this.WholeSalers.ElementAt(1);
            }
        }
    }

    /// <summary>
    /// Rebuilds the ship and billing address lists from the account's addresses and keeps the
    /// current selections valid.
    /// </summary>
    private void InitAddresses()
    {
        this.ShipAddresses.Clear();
        this.BillingAddresses.Clear();

        // Restrict addresses when both cda checkboxes are configured
        bool restrictShippingAddresses = this.Account.Addresses.Any(x => x.shipping_cda__v || (!this.RestrictiveAddressSelector && !x.billing_cda__v));
        bool restrictBillingAddresses = this.Account.Addresses.Any(x => x.billing_cda__v || (!this.RestrictiveAddressSelector && !x.shipping_cda__v));

        // Fallback to the primary address in case there are no addresses with AddressCanBeUsedFor flag matching the condition
        if (!restrictShippingAddresses)
        {
            // When no address qualifies, only a primary address not marked for the other use is
            // offered, and the list may stay empty.
            var primarySA = this.Account.Addresses.FirstOrDefault(x => x.primary_cda__v && !x.billing_cda__v);
            if (primarySA is not null)  // might be null
            {
                this.ShipAddresses.Add(primarySA);
            }
        }

        if (!restrictBillingAddresses)
        {
            var primaryBA = this.Account.Addresses.FirstOrDefault(x => x.primary_cda__v && !x.shipping_cda__v);
            if (primaryBA is not null)  // might be null
            {
                this.BillingAddresses.Add(primaryBA);
            }
        }

        // As the addresses would be added to the proper fields on creating the VMOrder object, we do not need to check _shipAddress against configured CDAs
        if (restrictBillingAddresses || restrictShippingAddresses)
        {
            foreach (var address in this.Account.Addresses)
            {
                if (restrictShippingAddresses)
                {
                    if (address.shipping_cda__v || (!this.RestrictiveAddressSelector && !address.billing_cda__v))
                    {
                        this.ShipAddresses.Add(address);
                    }
                }

                if (restrictBillingAddresses)
                {
                    if (address.billing_cda__v || (!this.RestrictiveAddressSelector && !address.shipping_cda__v))
                    {
                        this.BillingAddresses.Add(address);
                    }
                }
            }
        }

        // If the current ship address is not in the list and the order is not in edit state, the
        // list is rebuilt with that address first and the rest sorted by primary flag and name. In
        // edit state, unless a custom address is used, the selection resets to AddressNone and its
        // fields are copied again.
        if (this.ShipAddresses.FirstOrDefault(x => x.id == this._shipAddress.id) == null)
        {
            if (this.VMState != eObjectState.Edit)
            {
                var comparer = new MAddressComparerByPrimaryAndName();
                var shipAddressList = this.ShipAddresses.ToList();  //copy the collection
                shipAddressList.Sort(comparer);
                this.ShipAddresses.Clear();
                this.ShipAddresses.Add(this._shipAddress);
                foreach (var address in shipAddressList)
                {
                    this.ShipAddresses.Add(address);
                }
            }
            else if (!this.UseCustomShipAddress)
            {
                this._shipAddress = MAddress.AddressNone;
                this.CopyShipAddressFields();
            }
        }
        // AddressNone is put at index 0 only if it is not already present, which avoids a
        // duplicate when the current address was AddressNone.
        if (!this.ShipAddresses.Contains(MAddress.AddressNone))
        {
            this.ShipAddresses.Insert(0, MAddress.AddressNone);
        }

        // For billing, the current address is inserted and then the whole list is sorted with the
        // default comparer, so its position comes from the sort rather than staying first.
        if (this.BillingAddresses.FirstOrDefault(x => x.id == this._billingAddress.id) == null)
        {
            if (this.VMState != eObjectState.Edit)
            {
                var billAddressList = this.BillingAddresses.ToList();  //copy the collection
                billAddressList.Insert(0, this._billingAddress);
                billAddressList.Sort();
                this.BillingAddresses.Clear();
                foreach (var address in billAddressList)
                {
                    this.BillingAddresses.Add(address);
                }
            }
            else if (!this.UseCustomBillAddress)
            {

                this._billingAddress = MAddress.AddressNone;
                this.CopyBillAddressFields();
            }
        }
        if (!this.BillingAddresses.Contains(MAddress.AddressNone))
        {
            this.BillingAddresses.Insert(0, MAddress.AddressNone);
        }
    }
}
