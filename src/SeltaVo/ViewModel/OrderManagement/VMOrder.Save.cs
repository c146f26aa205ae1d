namespace SeltaVo.ViewModel.OrderManagement
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;

	using CommonServiceLocator;

	using SQLite;

	using global::Metadata.SeltaVo.Metadata.VaultObject;
	using global::Metadata.SeltaVo.Metadata;

	using Tortenex.CrmDesktop.Common.Interfaces.Core;

	using SeltaVo.Database;
	using SeltaVo.Localization;
	using SeltaVo.Model;
	using SeltaVo.Model.OrderManagement;
	using SeltaVo.Repository;
	using SeltaVo.Settings;
	using SeltaVo.Utils;
	using SeltaVo.View.Utility;
	using SeltaVo.ViewModel.Call;
	using SeltaVo.ViewModel.Email;
	using SeltaVo.ViewModel.OrderManagement.OrderLine;
	using SeltaVo.Metadata;
	using VObject = global::Metadata.SeltaVo.Metadata.VaultObject;

	public partial class VMOrder : VMBase, IEmailReceiptVM
	{
		/// <summary>
		/// Collects delivery-rule messages into per-date and generic error and warning lists.
		/// Errors come from limit_bound__v rules and warnings from non-binding rules. Entries
		/// already in RecordErrors or Warnings are skipped so they are not shown twice.
		/// </summary>
		internal DeliveryRulesResults CheckDeliveryRules(Boolean inValidation)
		{
			DeliveryRulesResults results = new DeliveryRulesResults();
			String warning;
			Int32 idx;
			String generic;

            List<Tuple<OrderRule, DateTime>> deliveryRuleErrors;
            List<Tuple<OrderRule, DateTime>> deliveryRuleWarnings;
            String tempError;

            // Quantity, list-amount and net-amount limits follow one pattern. With a delivery
            // date, the message is prefixed with the short date and filed under that date. Without
            // one, the bare suggestion text goes to the generic lists.
            if (_deliveryQtyLimit != null)
			{
				tempError = String.Empty;

                if (_order.delivery_date__v != null)
                {
					tempError += _order.delivery_date__v.Value.ToString("d", LocalizationUtils.Culture) + " ";
					tempError += _deliveryQtyLimit.suggestion_text__v;
					if (_deliveryQtyLimit.limit_bound__v)
					{
						results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(_order.delivery_date__v.Value, tempError));
					}
					else
					{
						// Warnings carry both the date-prefixed text and the bare suggestion text,
						// so callers can show either form.
						results.DeliveryDateWarnings.Add(new Tuple<DateTime, String, String>(_order.delivery_date__v.Value, tempError, _deliveryQtyLimit.suggestion_text__v));
					}
				}
                else if (_deliveryQtyLimit.limit_bound__v)
                {
                    results.GenericDeliveryErrors.Add(_deliveryQtyLimit.suggestion_text__v);
                }
                else
                {
                    results.GenericDeliveryWarnings.Add(_deliveryQtyLimit.suggestion_text__v);
                }
            }

			if (_deliveryListAmtLimit != null)
			{
				tempError = String.Empty;
                if (_order.delivery_date__v != null)
                {
                    tempError += _order.delivery_date__v.Value.ToString("d", LocalizationUtils.Culture) + " ";
				    tempError += _deliveryListAmtLimit.suggestion_text__v;

				    if (_deliveryListAmtLimit.limit_bound__v)
				    {
					    results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(_order.delivery_date__v.Value, tempError));
				    }
				    else
				    {
					    results.DeliveryDateWarnings.Add(new Tuple<DateTime, String, String>(_order.delivery_date__v.Value, tempError, _deliveryListAmtLimit.suggestion_text__v));
				    }
				}
                else if (_deliveryListAmtLimit.limit_bound__v)
                {
                    results.GenericDeliveryErrors.Add(_deliveryListAmtLimit.suggestion_text__v);
                }
                else
                {
                    results.GenericDeliveryWarnings.Add(_deliveryListAmtLimit.suggestion_text__v);
                }                
            }

			if (_deliveryNetAmtLimit != null)
			{
				tempError = String.Empty;
                if (_order.delivery_date__v != null)
                {
                    tempError += _order.delivery_date__v.Value.ToString("d", LocalizationUtils.Culture) + " ";
				    tempError += _deliveryNetAmtLimit.suggestion_text__v;

				    if (_deliveryNetAmtLimit.limit_bound__v)
				    {
					    results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(_order.delivery_date__v.Value, tempError));
				    }
				    else
				    {
					    results.DeliveryDateWarnings.Add(new Tuple<DateTime, String, String>(_order.delivery_date__v.Value, tempError, _deliveryNetAmtLimit.suggestion_text__v));
				    }
				}
                else if (_deliveryNetAmtLimit.limit_bound__v)
                {
                    results.GenericDeliveryErrors.Add(_deliveryNetAmtLimit.suggestion_text__v);
                }
                else
                {
                    results.GenericDeliveryWarnings.Add(_deliveryNetAmtLimit.suggestion_text__v);
                }
            }

            // Order Line Group - Order Rule required minimum cases in a given period of time
            foreach (DateTime errDt in DeliveryOrderWindow.Keys)
            {
                foreach (OrderRule windowRule in DeliveryOrderWindow[errDt])
                {
                    // Format is "date: message" with the culture's short date, e.g. "3/14/2025:
                    // Minimum 10 cases". The parser further down splits records on this ": "
                    // separator.
                    String windowErrString = String.Format("{0}: {1}", errDt.ToString("d", LocalizationUtils.Culture), windowRule.GetDeliveryWindowErrorMessage());
                    if (windowRule.limit_bound__v)
                    {
                        results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(errDt, windowErrString));
                    }
                    else
                    {
                        results.DeliveryDateWarnings.Add(new Tuple<DateTime, String, String>(errDt, windowErrString, windowRule.GetDeliveryWindowErrorMessage()));
                    }
                }
            }

            // redo delivery rule records errors
            foreach (string err in DeliveryRecordErrors)
			{
				// Re-adds stored record errors that are not already shown. A leading culture date
				// before ": " is parsed back out so the error lands under its date. Text without a
				// parsable date goes to the generic list unchanged.
				if (!RecordErrors.Contains(err) && results.DeliveryDateErrors.All(x => x.Item2 != err))
				{
					string er2 = err;

					string dateStr;
					int pos;
					DateTime dt;
					dateStr = er2;
					pos = dateStr.IndexOf(": ", StringComparison.Ordinal);
					dt = DateTime.MinValue;
                    Boolean isValidFormat = false;
                    if (pos >= 0)
					{
						isValidFormat = DateTime.TryParse(dateStr.Substring(0, pos), LocalizationUtils.Culture, DateTimeStyles.None, out dt);
						// Drops the date and the two-character ": " separator, keeping only the
						// message body.
						if (isValidFormat) er2 = dateStr.Substring(pos + 2);
					}
					if (isValidFormat)
					{
						results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(dt, er2));
					}
					else
					{
						results.GenericDeliveryErrors.Add(err);
					}
				}
			}

            // Only the part of the catalog message before "{0}" is kept, as a prefix to recognise
            // configuration-conflict warnings. If "{0}" is missing or at position 0, the whole
            // template is used as the prefix.
            warning = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})");
			idx = warning.IndexOf("{0}", StringComparison.Ordinal);
			generic = warning;
			if (idx > 0)
			{
				generic = warning.Substring(0, idx);
			}

			// redo delivery rule warnings
			foreach (string war in DeliveryWarnings)
			{
				// Only stored warnings that start with the configuration-conflict prefix are
				// re-added. Other stored delivery warnings are dropped here.
				if (!Warnings.Contains(war) && results.DeliveryDateWarnings.All(x => x.Item2 != war) && war.StartsWith(generic))
				{
					results.GenericWarnings.Add(war);
				}
			}

            // Order Line Group - order line min and max qty checks
            deliveryRuleErrors = new List<Tuple<OrderRule, DateTime>>();
            foreach (DateTime duplicateDate in OrderDeliveryLimitWarning.Keys)
            {
                foreach (OrderRule delWarn in OrderDeliveryLimitWarning[duplicateDate])
                {
                    // A rule can appear more than once under the same date. The (rule, date) pair
                    // list makes sure each pair produces one message.
                    if (!deliveryRuleErrors.Any(x => x.Item1 == delWarn && x.Item2 == duplicateDate))
                    {
                        deliveryRuleErrors.Add(new Tuple<OrderRule, DateTime>(delWarn, duplicateDate));
                        String errString = String.Format("{0}: {1}", duplicateDate.ToString("d", LocalizationUtils.Culture), delWarn.suggestion_text__v);

                        if (delWarn.limit_bound__v)
                        {
                            if (!RecordErrors.Contains(errString) && results.DeliveryDateErrors.All(x => x.Item2 != errString))
                            {
                                results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(duplicateDate, errString));
                            }
                        }
                        else
                        {
                                if (!Warnings.Contains(errString) && results.DeliveryDateWarnings.All(x => x.Item2 != errString))
                                {
                                    String er2 = delWarn.suggestion_text__v;
                                    results.DeliveryDateWarnings.Add(new Tuple<DateTime, String, String>(duplicateDate, errString, er2));
                                }
                        }
                    }
                }
            }

            // Enforce a minimum number of days between deliveries
            foreach (Tuple<DateTime, OrderRule> warningRule in DeliveryMinimumDays)
            {
                OrderRule rule = warningRule.Item2;
                DateTime currDate = warningRule.Item1;

                // The minimum-days message uses the same text for both warning fields, since it
                // has no separate short form.
                String warningString = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_MIN_DELIVERY_TIME_FRAME_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "{0} is not valid. Minimum of {1} days is required between deliveries."), currDate.ToString("d", LocalizationUtils.Culture), rule.min_delivery_time_frame__v);

                if (rule.limit_bound__v)
                {
                    results.DeliveryDateErrors.Add(new Tuple<DateTime, string>(currDate, warningString));
                }
                else
                {
                    results.DeliveryDateWarnings.Add(new Tuple<DateTime, string, string>(currDate, warningString, warningString));
                }
            }

            // Extra logic to combine Product Qty limits and Order Qty limits
            deliveryRuleWarnings = new List<Tuple<OrderRule, DateTime>>();
            // Line-level window warnings are deduplicated by (rule, date) across all lines. A rule
            // shared by two lines on the same date is reported only for the first line seen.
            foreach (VMOrderLine vmOL in SafeOrderLines)
            {
                foreach (DateTime duplicateDate in vmOL.DeliveryWarning.Keys)
                {
                    foreach (OrderRule delWarn in vmOL.DeliveryWarning[duplicateDate])
                    {
                        if (!deliveryRuleWarnings.Any(x => x.Item1 == delWarn && x.Item2 == duplicateDate))
                        {
                            deliveryRuleWarnings.Add(new Tuple<OrderRule, DateTime>(delWarn, duplicateDate));
                            // Convoluted logic but this should mirror what the original Orderline error is - Order Rules sometimes does not copy the whole thing over                            
                            String errString = $"{duplicateDate.ToString("d", LocalizationUtils.Culture)}: {vmOL.Product.Product.name__v} - {delWarn.GetDeliveryWindowErrorMessage()}";

                            if (delWarn.limit_bound__v)
                            {
                                if (!RecordErrors.Contains(errString) && results.DeliveryDateErrors.All(x => x.Item2 != errString))
                                {
                                    results.DeliveryDateErrors.Add(new Tuple<DateTime, String>(duplicateDate, errString));
                                }
                            }
                            else
                            {
                                if (!Warnings.Contains(errString) && results.DeliveryDateWarnings.All(x => x.Item2 != errString))
                                {
                                    String errString2 = vmOL.Product.Product.name__v + " - " + delWarn.GetDeliveryWindowErrorMessage();
                                    results.DeliveryDateWarnings.Add(new Tuple<DateTime, String, String>(duplicateDate, errString, errString2));
                                }
                            }
                        }
                    }
                }
            }

            return results;
		}

		/// <summary>
		/// View mode defers to the base save with auto-send allowed. Edit mode collects deleted and
		/// current lines, saves, then saves split delivery orders or purges old ones, refreshes
		/// status and auto-sends.
		/// </summary>
		public override bool DoSave(bool allowAutoSend = true)
		{
			if (IsViewMode())
			{
				return base.DoSave(true);
			}
			List<SObject> children;

			children = Order.GetChild("order_lines__vr");	// Cannot use extension methods; want children all in one collection
			// First note those lines (or their components) that were deleted
			children.RemoveAll(x => !x.IsDeleted);
			_deliveryskipMe.Clear();

			// to prevent kit components from getting orphaned, mark all for update if any kit component order lines
			// is discarded
			foreach (VMOrderLine _ol in SafeOrderLines)
			{
				// With fixed kit components, a discarded kit header that still has kept components
				// is marked changed together with all its components. This stops them being saved
				// without a parent.
				if (this.KitComponentsFixed && _ol is VMKitOrderLine)
				{
					VMKitOrderLine kol = (VMKitOrderLine)_ol;
					if (kol.OrderLine.DiscardBeforeSave())
					{
						if (kol.KitItemLines.Any(x => !x.OrderLine.DiscardBeforeSave()))
						{
							kol.OrderLine.IsChanged_vod = true;

							foreach (VMKitItemOrderLine x in kol.KitItemLines)
							{
								x.OrderLine.IsChanged_vod = true;
							}
						}
					}
				}
			}

			foreach (VMOrderLine _ol in SafeOrderLines)
			{
				if (_ol.OrderLine.DiscardBeforeSave())
				{
					// Discarded lines are remembered so split delivery handling can skip them.
					_deliveryskipMe.Add(_ol.OrderLine.id);
				}

				if (!children.Contains(_ol.OrderLine))
				{
					// Kit header lines are included only when kit components are fixed.
					if (this.KitComponentsFixed || !(_ol is VMKitOrderLine))
						children.Add(_ol.OrderLine);
				}
			}

			if (String.IsNullOrEmpty(Order.order_status__v))
			{
				Order.order_status__v = "saved__v";
			}

			DiscardBeforeSave();
			// A change in any child line forces the order itself to be saved.
			if (!Order.IsChanged_vod)
			{
				if (children.FirstOrDefault(x => x.IsChanged_vod) != null)
					Order.IsChanged_vod = true;
			}

			// Auto-send is handled below, after children and delivery orders are saved, so the
			// base save is told not to send.
			bool completed = base.DoSave(false);

			// Clone validation only needs the order saved. Delivery orders, status update and
			// auto-send are skipped.
			if (this.InCloneValidation)
			{
				return completed;
			}

			if (completed)
			{
				if (!String.IsNullOrEmpty(RelatedIMToRemove))
				{
					this.ClearLinkedIM(RelatedIMToRemove);
				}

				// Links the inventory-monitoring record used by pricing rules to this order once
				// the order has an id. Only IsChanged_vod and related_order__v are written.
				if (InvMonForPricingRules != null && String.IsNullOrEmpty(InvMonForPricingRules.related_order__v))
				{
					var svc = new DataService() { ObjectName = "inventory_monitoring__v" };
					svc.SelectFields = new HashSet<string>() { "IsChanged_vod", "related_order__v" };

					InvMonForPricingRules.IsChanged_vod = true;
					InvMonForPricingRules.related_order__v = this.Order.id;
					svc.Save(InvMonForPricingRules);
				}

				if (MOrder.NewSplitModeEnabled() && DeliveryDates.Count > 0 && !_order.delivery_order__v)
				{
					completed = this.SaveDeliveryOrders();
				}
				else if (this.PurgeOldDeliveries)
				{
					var conn = DbFunc.NewPooledConn;
					// Deletions run under one pooled connection lock so the purge is not
					// interleaved with other writes.
					using (conn.Lock(true))
					{
						// To clean up after cloning - purge old delivery orders not in the new order
						this._deliveryOrders = null;
						if (this.DeliveryOrders != null)
						{
							foreach (MOrder p in this._deliveryOrders)
							{
								// Only editable delivery orders are deleted. The loop stops at the
								// first failed save and returns false.
								if (p.IsEditable())
								{
									p.IsDeleted = true;
									p.Parent_Id = this._order.id;
									completed = this.DataSvc.Save(p, null, conn);
									if (!completed)
										break;
								}
							}
						}
					}
				}

				if (completed)
				{
					// The order may change state after save of its children, so status is
					// refreshed only after a fully successful save.
					completed = this.UpdateOrderStatus();	// The order may change state after save of its children
				}
			}

			// Finally: Auto Send order if necessary
			if (completed)
			{
				// Auto-send waits while the order references a call not yet synced. AutoSendSubmit
				// is not awaited, so DoSave returns before the email popup or send finishes.
				this.AutoSendSubmit(!this.ReferencesNewObject());
			}
			return completed;
		}

		internal Boolean ReferencesNewObject()
		{
			if (!String.IsNullOrEmpty(this._order.call2__v) && !VMCallUtils.IsCallSynced(this._order.call2__v))
			{
				// The order is tied to a new call; autosend needs to wait until the Call posted, so that order is associated with
				// correct call on the server
				return true;
			}
			return false;
		}

		/// <summary>
		/// On Submit the receipt email is handled first. Auto-send then runs whether or not an
		/// email was sent.
		/// </summary>
		private async Task AutoSendSubmit(Boolean doAutoSend)
		{
			// if an email is to bepulled up, show the popup before moving autosending
			if (this.CommandName == KnownCommand.Submit)
			{
				await this.SaveReceiptEmail();
			}
			if (doAutoSend)
			{
				this.AutoSendSave();// Need to autosend regardless of whether email should be kicked off
			}
		}

		/// <summary>
		/// Writes the order into the in-memory database for recalculation. Existing order and line
		/// rows are wiped first so only the current state is present. DataSvc is swapped to the
		/// memory service for the duration.
		/// </summary>
		private void MemorySave()
		{
			if (MemoryService == null)
			{
				return;
			}
			// Did not take advantage of auto service swap for children - insufficient visibility of relationship trees, so I had to code the whole thing manually.
			IDataService active = DataSvc;
			DataSvc = MemoryService;
			try
			{
				// DELETE - lines will be inserted based on order totals
				if (DatabaseFunc.IsTableExisting(MemoryService.SQLConnection, "order_line__v"))
				{
					MemoryService.SQLConnection.CreateCommand("DELETE FROM order_line__v").ExecuteNonQuery();
				}
				if (DatabaseFunc.IsTableExisting(MemoryService.SQLConnection, "order__v"))
				{
					MemoryService.SQLConnection.CreateCommand("DELETE FROM order__v").ExecuteNonQuery();
				}
			}
			catch (Exception)
			{
				// If the wipe fails, the real data service is restored and the method returns.
				DataSvc = active;
				return;
			}

			// First note those lines (or their components) that were deleted
			List<SObject> children = Order.GetChild("order_lines__vr");	// Cannot use extension methods; want children all in one collection
			children.RemoveAll(x => !x.IsDeleted);
			foreach (VMOrderLine _ol in SafeOrderLines)
			{
				if (this.KitComponentsFixed || !(_ol is VMKitOrderLine))
					children.Add(_ol.OrderLine);
			}

			DataSvc.Save(this.Model, RelatedChildrenToSave());
			if (MOrder.NewSplitModeEnabled() && DeliveryDates.Count > 0 && !_order.delivery_order__v)
			{
				this.MemorySaveDeliveryOrders();
			}

			if (IsInOverlayMode && !Order.References.ContainsKey("call2__vr"))
			{
				OverlayController oc = ServiceLocator.Current.GetInstance<OverlayController>();
			}
			if (!Order.References.ContainsKey("user__vr"))
			{
				var info = MetadataProvider.GetUserInfo();
				string userId = info.userId;
				if (!String.IsNullOrEmpty(userId))
				{
					// Fills user, territory and TSF references the rules need even when the order
					// has not been saved yet.
					Order.References["user__vr"] = DataServiceUtils.GetObjectFromId("user__sys", userId);
				}
			}
			if (!Order.References.ContainsKey("tsf__vr") && Account != null)
			{
				// Get Territory
				string accountId = Account.Account.id;
				var territories = RepoTerritory.GetAccountTerritoriesForUser(accountId, false);
				MTSF row = null;
				if (territories.Count > 0)
				{
					// Only the first territory returned for the account is used. With no
					// territory, the TSF reference is set to null.
					row = RepoTSF.GetTSFRow(territories[0].Name, accountId);
				}
				Order.References["tsf__vr"] = row;
			}

			// Restores the real data service. Any exception after the wipe leaves the swap in
			// place.
			DataSvc = active;
		}

		protected override ISet<string> RelatedChildrenToSave()
		{
			return new HashSet<string>() { "order_lines__vr" };
		}

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
        	base.InitInstance(initParams);
			// A missing ProductFilterID clears the filter. A present but null value leaves the
			// current filter unchanged.
			if(this.Parameters.ContainsKey("ProductFilterID"))
			{
				if(this.Parameters["ProductFilterID"] != null)
				{
					String v = this.Parameters["ProductFilterID"].ToString();					
					ProductFilterId = v;
				}
			}
			else
			{
				ProductFilterId = null;
			}

			// An order_status__v parameter that is null, empty or not a string unlocks delivery
			// orders for editing.
			if (this.Parameters.ContainsKey("order_status__v") && String.IsNullOrEmpty(this.Parameters["order_status__v"] as String))
			{
				_unlockDeliveryOrders = true;
			}

			// grab the EmailInfo object passed from the SendEmailButtonClick command through the navigation parameters
			// this is used when Jumping into an Order Overlay Page to pass the EmailInfo object to the Overlay objects
			if (this.Parameters.ContainsKey(SELECTED_EMAIL_INFO_PARAM))
			{
				_selectedEmailInfo = Parameters[SELECTED_EMAIL_INFO_PARAM] as EmailInfo;
			}
		}

		private void InitConfiguration()
		{
			this.KitComponentsFixed = TortenexSettings.GetBooleanWithDefault("kit_components_fixed__v", false);
			this.RestrictiveAddressSelector = TortenexSettings.GetBooleanWithDefault("restrictive_address_selector__v", false);

			// See if there is any override of product group here; if there is, field def will be available
			UseGroupOverride = MetadataProvider.GetFieldDefn("order_line__v", "product_group__v", true) != null;

			_msgLinesLabel = MessageManager.getMessageCatalogWithDefault("ORDER_LINES_WITH_COUNT", "ORDER_MANAGEMENT", "Order Line {0}");

			if (IsEditMode())
			{
				_touchEntryMode = TortenexSettings.GetOrderTouchEntryMode();

				MsgProductRemoved = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRODUCT_REMOVED_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "{0} has been removed from the order");
				MsgProductAdded = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRODUCT_ADDED_WARNING, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "{0} has been added to the order");
				VObject.Field field = MetadataProvider.GetFieldDefn("order__v", "order_campaign__v", true);
				if (field != null)
				{
					this.MsgOMCampaignChanged = String.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CHANGE_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "{0} has changed"), field.Label);
				}
				field = MetadataProvider.GetFieldDefn("order__v", "contract__v", true);
				if (field != null)
				{
					this.MsgOMContractChanged = String.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CHANGE_WARNING, MessageCatalogConstants.MSG_CAT_COMMON, "{0} has changed"), field.Label);
				}
			}
		}

		/// <summary>
		/// Initialisation order matters. Account payer fields must come before order lines for the
		/// inventory context. Products must come before views, and delivery orders before rules.
		/// Rules and default fields must come before order lines.
		/// </summary>
		private void PostInitForEdit()
		{
			if (!IsEditMode())
				return;

			// First load our custom service used for cost-free recalculation
			MemoryService = InMemoryDataService.CloneDataServce(DataSvc);

			// This object is full of validation items and calculations; do a custom set from order to be sure they are all handled correctly
			if (!Order.order_date__v.HasValue && this.VMState == eObjectState.New)
				Order.order_date__v = DateTime.Today;

			SObjectBuilder.SetLocalCurrency(Order);

			// The flag keeps repeated init from subscribing the handler twice.
			if (!_orderPropertyEventHandled)
			{
				Order.PropertyChanged += Order_PropertyChanged;
				_orderPropertyEventHandled = true;
			}

			InitHTMLReports();
			InitCampaigns();
			InitWholeSalers();
			InitDefaultWholeSaler();
			InitContracts();

			// These Account fields must be invoked before the OrderLines, to set up
			// correct Context.AccountId needed for rule on hand inventory check during DoRecalc.
			InitAccountPayerFields();

			LoadAssortments(true);

			// Products must be initiated before views, to resolve Display Note PickList
			this.InitProducts();
			LoadDeliveryOrders();	// Now done before rules. Need to enforce window rule warnings.
			InitProductViews();

			this.ProductSearch = new OrderProductSearch(this);


			{
				Rules = new RulesForOrder(this, false);
				RuleEngine = new PricingRuleEngine(this);
				ShowNoProductWarning();

				// Next: Controls - order/account dependent, shown regardless of being in new/edit mode
				InitAddresses();

				// Last init custom fields; Important to do before OrderLine contents for bizrules
				InitDefaultFields();
			}

			// Removing before adding keeps exactly one subscription when init runs again.
			OrderLines.CollectionChanged -= new NotifyCollectionChangedEventHandler(OrderLines_CollectionChanged);
			OrderLines.CollectionChanged += new NotifyCollectionChangedEventHandler(OrderLines_CollectionChanged);

			LoadLinkedIM();

			// Load IM (if any, from memory service)
			// Need to modify rule criterias - automatic on inits, but not on recalc
			this.LoadRulesIM(false);

			this.LoadOrderLines();
			InitTortenexPaymentValues();

			this.Rules.InitDiscountRules();
			InitOrderLinesForEdit();
			if (MOrder.NewSplitModeEnabled())
			{
				this.InitDeliveryDates();
			}

			this.DeliveryDates.CollectionChanged += new NotifyCollectionChangedEventHandler(DeliveryDates_CollectionChanged);


			// Update the line count, give rules one more crack at a recalc, and call it a day
			LinesLabel = _msgLinesLabel.Replace("{0}", FilteredLines.Count.ToString());

			// A full recalc runs only when there is inventory monitoring to apply or remove.
			// Delivery orders get the limited delivery calculation instead.
			if (InvMonForPricingRules != null || !String.IsNullOrEmpty(this.RelatedIMToRemove))
			{
				this.RuleEngine.OnCalculateOrder();
			}
			else if (_order.delivery_order__v)
			{
				// only want to do lower-logic calcs
				this.RuleEngine.CalculateDeliveryOrder();
			}

			ProductSearch.UpdateHits();

			if (_accountGroupChanged)
			{
				this.OnSmartEdit(true);
				_accountGroupChanged = false;
			}
		}

		/// <summary>
		/// Returns null when the setting is empty, meaning all convertible types. Otherwise returns
		/// the ids of the ";;"-separated type names, skipping unknown names. The result can be an
		/// empty list.
		/// </summary>
		List<String> GetValidIMTypes()
		{
			String setting = TortenexSettings.GetSetting("last_inventory_monitoring_type__v");
			if (String.IsNullOrEmpty(setting))
			{
				// Return all types that can be converted
				return null;
			}
			String[] types = setting.Split(";;");
			List<String> returnVal = new List<String>();
			foreach (String t in types)
			{
				String typeId = MetadataProvider.GetObjectTypeIdByApi(t, "inventory_monitoring__v", ObjectTypeFilter.IgnoreDependents);
				if (!String.IsNullOrEmpty(typeId))
				{
					returnVal.Add(typeId);
				}
			}
			return returnVal;
		}


    }
}
