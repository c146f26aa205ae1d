/*
 * Record-level validation and warning collection for an order view model. CustomValidations runs
 * the base validation, then gathers errors from the order header, its lines, bundle pack lines,
 * limit rules, delivery rules and split delivery dates into RecordErrors, adding most messages
 * only if they are not already present. SetWarnings rebuilds the error list from field errors when
 * not inside a validation pass, sorts limit and delivery rule results into errors or Warnings by
 * limit_bound__v, adds order lines for cross-product rule products missing from the order, and
 * writes the joined warning text into the order's warning fields. Both methods call
 * CheckDeliveryRules with _inValidation and read the same limit fields and CrossProductLimitRules.
 * When SetWarnings adds or re-flags cross-product lines, it reruns the rule engine's order
 * calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Model.OrderManagement.Deliveries;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.ViewModel.OrderManagement
{
	public partial class VMOrder
	{
		/// <summary>
		/// Override to add record level validations
		/// </summary>
		public override void CustomValidations()
		{
			base.CustomValidations();
			
			// Builds the over-limit message with the maximum discount shown as a percent. The
			// precision is the value's decimal scale minus two, floored at zero, because percent
			// formatting multiplies by 100. For example, 0.125 has scale 3, which gives format
			// "p1" and text such as "12.5 %".
			var overMaxDiscountErrorMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OVER_MAX, 
				MessageCatalogConstants.MSG_CAT_COMMON, 
				"Limit (max): {0}", 
				new string[]
				{
					MaxDiscountOverride.ToString("p"+Math.Max(0,MaxDiscountOverride.Scale-2),LocalizationUtils.Culture) //MaxDiscountOverride is already a fraction
				});
			
			// The field error is set or cleared on every run, so bringing the discount back within
			// the limit removes the earlier message.
			if(Order.order_discount__v > MaxDiscountOverride)
				SetFieldError(nameof(MOrder.order_discount__v), overMaxDiscountErrorMsg);
			else
				ClearFieldError(nameof(MOrder.order_discount__v), overMaxDiscountErrorMsg);

			// This check runs only when both dates are present. A delivery date equal to the order
			// date passes, because CompareTo must be negative to fail.
			if (Order.order_date__v != null && Order.delivery_date__v != null && Order.delivery_date__v.Value.CompareTo(Order.order_date__v.Value) < 0)
				RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.", Array.Empty<string>()));

			// Read-only touch entry mode with at least one line due to be discarded triggers one
			// order calculation with FinalRun set. The flag is reset straight after so later
			// calculations run normally.
			if (_touchEntryMode.HasFlag(TouchEntryMode.ReadOnly) && SafeOrderLines.Any(x => x.OrderLine.DiscardBeforeSave()))
			{
				RuleEngine.FinalRun = true;
				RuleEngine.OnCalculateOrder();
				RuleEngine.FinalRun = false;
			}
			
			// Each line validates itself first. Only lines that will be saved contribute their
			// errors, and a message reported by several lines is added once.
			foreach (var line in SafeOrderLines)
			{
				//Get errors from individual lines
				line.CustomValidations();

				//Be sure to add uniquely...
				if (line.OrderLine.DiscardBeforeSave() == false)
					foreach (var error in line.RecordErrors.Where(error => !RecordErrors.Contains(error)))
						RecordErrors.Add(error);
			}
			
			// Validate if the bundle additions make orders inconsistent
			foreach (var line in BundlePackLines)
			{
				// Bundle pack lines are revalidated against the order. Their errors are merged
				// without the discard check that regular lines get.
				line.ValidateLineOrderInfo(true);

				foreach (var error in line.RecordErrors.Where(error => !RecordErrors.Contains(error)))
					RecordErrors.Add(error);
			}

			// Limits whose limit_bound__v is set block the record here. The unbound ones only
			// become warnings in SetWarnings.
			var deliveryRulesResults = CheckDeliveryRules(_inValidation);
			if(_qtyLimit != null && _qtyLimit.limit_bound__v && !RecordErrors.Contains(_qtyLimit.suggestion_text__v))
				RecordErrors.Add(_qtyLimit.suggestion_text__v);
			if (_listAmtLimit != null && _listAmtLimit.limit_bound__v && !RecordErrors.Contains(_listAmtLimit.suggestion_text__v))
				RecordErrors.Add(_listAmtLimit.suggestion_text__v);
			if (_netAmtLimit != null && _netAmtLimit.limit_bound__v && !RecordErrors.Contains(_netAmtLimit.suggestion_text__v))
				RecordErrors.Add(_netAmtLimit.suggestion_text__v);
			foreach (var deliveryError in deliveryRulesResults.GenericDeliveryErrors)
			{
				if (!RecordErrors.Contains(deliveryError))
					RecordErrors.Add(deliveryError);
			}

			// Split delivery mode clears each delivery date entry's error texts, then checks it
			// for a missing date, a date before the order date, and a missing address. Each
			// message is prefixed with the field label and the entry's 1-based position, such as
			// "Delivery Date 2: ..." for the second entry.
			if (MOrder.NewSplitModeEnabled())
			{
				// The label stays empty when no field definition is found, so those messages start
				// with the position.
				var field = MetadataProvider.GetFieldDefn("order__v", "delivery_date__v", true);
				string label = string.Empty;
				if (field != null)
					label = field.Label;

				foreach (var dates in DeliveryDates)
				{
					dates.ErrorDate = string.Empty;
					dates.ErrorAddress = string.Empty;
					// IndexOf returns the first matching entry, so the number shown is that
					// entry's zero-based index plus one.
					int i = DeliveryDates.IndexOf(dates) + 1;
					if (!dates.Date.HasValue)
					{
						dates.ErrorDate = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
						RecordErrors.Add(string.Format("{0} {1}: {2}", label, i, dates.ErrorDate));
					}
					else
					{
						if (Order.order_date__v.HasValue && dates.Date.Value.CompareTo(Order.order_date__v.Value) < 0)
						{
							dates.ErrorDate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.", Array.Empty<string>());
							RecordErrors.Add(string.Format("{0} {1}: {2}", label, i, dates.ErrorDate));
						}
					}
					
					// Address checks apply only when the order page configuration has a delivery
					// address control.
					if((DescrPageControl as DescribeOrderPageConfig).HasDeliveryAddressControl)
					{
						// Partner mode requires delivery_location__v from the account partner
						// choice; otherwise ship_to_address__v is required from the address
						// choice. Either field is required only if its definition exists, and a
						// null or "none" choice counts as missing.
						if(MOrder.UsingAccountPartnerForSplit())
						{
							if(MetadataProvider.GetFieldDefn("order__v", "delivery_location__v", true) != null && 
							   (dates.PartnerAddress == MAccountPartner.AccountNone || dates.PartnerAddress == null))
							{
								var addrfield = MetadataProvider.GetFieldDefn("order__v", "delivery_location__v", true);
								var addrLabel = string.Empty;
								if(addrfield != null)
									addrLabel = addrfield.Label;
								dates.ErrorAddress = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
								RecordErrors.Add(string.Format("{0} {1}: {2}", addrLabel, i, dates.ErrorAddress));
								continue;
							}
						}
						else
						{
							if(MetadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true) != null && 
							   (dates.Address == MAddress.AddressNone || dates.Address == null))
							{
								var addrfield = MetadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true);
								var addrLabel = string.Empty;
								if(addrfield != null)
									addrLabel = addrfield.Label;
								dates.ErrorAddress = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
								RecordErrors.Add(string.Format("{0} {1}: {2}", addrLabel, i, dates.ErrorAddress));
								continue;
							}
						}
					}
				}
			}
			
			// A bound cross-product rule is reported only when no saved, non-bundle line carries
			// that rule.
			foreach (var rule in CrossProductLimitRules)
			{
				if(rule.limit_bound__v && 
				   !RecordErrors.Contains(rule.suggestion_text__v) && 
				   !OrderLines.Any(x => x.CrossProductLimits.Contains(rule) && x.OrderLine.DiscardBeforeSave() == false && x.IsBundlePack==false))
					RecordErrors.Add(rule.suggestion_text__v);
			}


			// Submit and Sign need at least one line with a nonzero quantity or free goods. For
			// example, two lines that both have quantity 0 and free goods 0 fail this check.
			if (CommandName == KnownCommand.Submit || CommandName == KnownCommand.Sign)
			{
				if (OrderLines.Count == 0 || OrderLines.All(x=>x.OrderLine.LineQuantity==0 && x.OrderLine.free_goods__v==0))
					RecordErrors.Add(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_OM_ORDER_LINE_REQUIRED, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT));
			}

			// Delivery date errors are added last, ordered by the tuple's first item, and
			// duplicates are skipped.
			foreach (var error in deliveryRulesResults.DeliveryDateErrors.OrderBy(x => x.Item1).ToList())
				if (!RecordErrors.Contains(error.Item2))
					RecordErrors.Add(error.Item2);
		}

		/// <summary>
		/// Recomputes Warnings and RecordErrors outside the save-time validation. It also adds
		/// cross-product rule lines to the order and refreshes the order's stored warning text.
		/// </summary>
		internal void SetWarnings()
		{
			// Returns early while delivery dates are being initialised, which leaves errors and
			// warnings unchanged.
			if (InInitDeliveryDates)
				return;

			// deliveryWarnings feeds delivery_order_warning__v. tempWarnings feeds warning__v, and
			// Warnings is the displayed list.
			List<string> deliveryWarnings = new List<string>();

			var tempWarnings = new List<string>();

			// Outside a validation pass, RecordErrors is rebuilt from the order's field errors and
			// from the field errors of lines that will be saved. During validation, the existing
			// list is kept.
			if (!_inValidation)
			{
				RecordErrors.Clear();

				foreach (var error in GetFieldErrors())
					if (!RecordErrors.Contains(error))
						RecordErrors.Add(error);

				foreach (var line in SafeOrderLines)
					if (line.OrderLine != null && line.OrderLine.DiscardBeforeSave() == false)
						foreach (var error in line.GetFieldErrors())
							if (!RecordErrors.Contains(error))
								RecordErrors.Add(error);
			}

			// Warnings is rebuilt from scratch on every call.
			Warnings.Clear();

			if (Order.order_date__v != null && Order.delivery_date__v != null && Order.delivery_date__v.Value.CompareTo(Order.order_date__v.Value) < 0)
				RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.", Array.Empty<string>()));

			// Each of the three limits becomes either a record error or a warning, depending on
			// limit_bound__v.
			if (_qtyLimit != null)
			{
				if (_qtyLimit.limit_bound__v)
					AddRecordError(_qtyLimit.suggestion_text__v);
				else
				{
					Warnings.Add(_qtyLimit.suggestion_text__v);
					tempWarnings.Add(_qtyLimit.suggestion_text__v);
				}
			}
			if (_listAmtLimit != null)
			{
				if (_listAmtLimit.limit_bound__v)
					AddRecordError(_listAmtLimit.suggestion_text__v);
				else
				{
					Warnings.Add(_listAmtLimit.suggestion_text__v);
					tempWarnings.Add(_listAmtLimit.suggestion_text__v);
				}
			}
			if (_netAmtLimit != null)
			{
				if (_netAmtLimit.limit_bound__v)
					AddRecordError(_netAmtLimit.suggestion_text__v);
				else
				{
					Warnings.Add(_netAmtLimit.suggestion_text__v);
					tempWarnings.Add(_netAmtLimit.suggestion_text__v);
				}
			}
			// Generic delivery errors become record errors. Generic delivery warnings go into all
			// three warning lists.
			var deliveryRulesResults = CheckDeliveryRules(_inValidation);
			foreach (var deliveryError in deliveryRulesResults.GenericDeliveryErrors)
				AddRecordError(deliveryError);
			foreach (var deliveryWarning in deliveryRulesResults.GenericDeliveryWarnings)
			{
				Warnings.Add(deliveryWarning);
				tempWarnings.Add(deliveryWarning);
				deliveryWarnings.Add(deliveryWarning);
			}
			
			//Check the individual split delivery dates against the order date
			if (MOrder.NewSplitModeEnabled())
			{
				var field = MetadataProvider.GetFieldDefn("order__v", "delivery_date__v", true);
				var label = string.Empty;
				if (field != null)
					label = field.Label;

				foreach (var deliverySplitDate in DeliveryDates)
				{
					deliverySplitDate.ErrorDate = string.Empty;
					deliverySplitDate.ErrorAddress = string.Empty;
					// Only the early-date check runs here; missing dates and addresses are
					// reported only by CustomValidations.
					int i = DeliveryDates.IndexOf(deliverySplitDate) + 1;
					if (deliverySplitDate.Date.HasValue)
					{
						if (Order.order_date__v.HasValue && deliverySplitDate.Date.Value.CompareTo(Order.order_date__v.Value) < 0)
						{
							deliverySplitDate.ErrorDate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_EARLY_DELIVERY_DATE, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Date can not be earlier than the order date.", Array.Empty<string>());
							RecordErrors.Add(string.Format("{0} {1}: {2}", label, i, deliverySplitDate.ErrorDate));
						}
					}
				}
			}

			foreach (var message in deliveryRulesResults.GenericWarnings)
			{
				Warnings.Add(message);
				tempWarnings.Add(message);
			}
			
			//We have to do the validations on all Cross Product Limits each pass to make sure all products are added
			//Otherwise, the mulitple Cross Product Limits cause issues with which products are added
			var addedCPR = false;

			foreach (var rule in CrossProductLimitRules)
			{
				if (rule.limit_bound__v)
					AddRecordError(rule.suggestion_text__v);
				else
				{
					Warnings.Add(rule.suggestion_text__v);

					// An unbound rule with a comparison product is shown in Warnings but kept out
					// of the order's warning text.
					if (string.IsNullOrEmpty(rule.comparison_product__v))
						tempWarnings.Add(rule.suggestion_text__v);
				}

				//Always make sure Products are added in if they are included in the rule,
				//But don't add a rule if not necessary (Don't count bundle pack for CPR check)
				if(!rule.Product.IsBrand && !rule.Product.IsGroup && 
				   !AddedProducts.Contains(rule.Product.Product.id) && 
				   OrderLines.FirstOrDefault(x => x.Product.Product.id == rule.Product.Product.id && x.IsBundlePack == false) == null)
				{
					// The product id is recorded before its lines are added, so later passes skip
					// this product even after its lines are removed.
					AddedProducts.Add(rule.Product.Product.id);

					//Force the product added even if add to order is off, but only for
					//the Cross Product
					foreach (var line in rule.Product.GetOrderLines(this, MProduct.ProductNone, true, true))
					{
						if (line == null)
							continue;
						// GetOrderLines is asked to force lines even when add-to-order is off, and
						// null results are skipped.
						OrderLines.Add(line);

						if (SmartEditInProgress)
							SmartEditAddedProducts.Add(line.Product.Product);

						line.AddedByCrossProduct = true;
						line.CrossProductLimits.Add(rule);
						// The forced line starts with a zero quantity override, so the user must
						// enter an amount.
						line.OrderLine.quantity_override__v = 0; //Default to zero field
						line.ValidateLineOrderInfo(true);

						//Make product levels line as readonly / highlighted in readonly configurations
						//That way people can do full edits normally
						if (rule.limit_bound__v ||
							!_touchEntryMode.HasFlag(TouchEntryMode.ReadOnly))
							line.OrderLine.AddedFromCPRBoundLimit = true;

						// Setting addedCPR makes the method rerun the order calculation at the
						// end.
						addedCPR = true;

						//Check to see if we can remove the CPR as being part of the product, because the product is now added
						List<VMOrderLine> restrictToProducts;
						// Once the product is on the order, the rule is removed from the lines it
						// now covers, and those lines are revalidated. With a comparison product,
						// those are the saved lines matching its brand, group or product id.
						// Without one, they are all other saved lines.
						if (!string.IsNullOrEmpty(rule.comparison_product__v))
						{
							//With a limited restricted product, check to see if this is one of those
							var restricted = OrderLines.Where(x => !x.OrderLine.DiscardBeforeSave()).ToList();
							if (rule.ComparisonProduct.IsBrand)
								restrictToProducts = restricted.Where(x => x.Product.Brand.id == rule.comparison_product__v).ToList();
							else if (rule.ComparisonProduct.IsGroup)
								restrictToProducts = restricted.Where(x => x.Product.GroupIds.Contains(rule.comparison_product__v)).ToList();
							else
								restrictToProducts = restricted.Where(x => x.Product.Product.id == rule.comparison_product__v).ToList();
						}
						else
						{
							//Wild card restrict to products (just verify against the current products in the order)
							restrictToProducts = OrderLines.Where(x => !x.OrderLine.DiscardBeforeSave()).ToList();
							if (restrictToProducts.Contains(line))
								restrictToProducts.Remove(line);
						}


						if (restrictToProducts != null)
						{
							foreach (var otherLine in restrictToProducts)
							{
								if (otherLine.CrossProductLimits.Contains(rule))
								{
									otherLine.CrossProductLimits.Remove(rule);
									otherLine.ValidateLineOrderInfo(true);
								}
							}
						}
					}
				}
			}

			// Search hit counts are refreshed because lines may have been added.
			ProductSearch.UpdateHits();

			//Check for the Cross Product Lines that are now added from the Cross Product Rule changes
			foreach (var prodId in AddedProducts)
			{
				// Each product added for a rule has the AddedFromCPRBoundLimit flag recomputed on
				// its current order lines. The flag is cleared when no rule targets the product
				// any more. It is set when the rule is bound or the mode is not read-only, and
				// cleared otherwise. Any change sets addedCPR.
				var tmpProd = OrderCatalog.FirstOrDefault(x => x.Product.id == prodId);
				if (tmpProd == null)
					continue;
				
				var rule = CrossProductLimitRules.FirstOrDefault(x => x.Product.Product.id == prodId);

				foreach (var line in tmpProd.Lines)
				{
					if (!OrderLines.Contains(line))
						continue;
					
					//If we don't have a valid rule, don't do anything
					if (rule == null)
						line.OrderLine.AddedFromCPRBoundLimit = false;
					else
					{
						if (rule.limit_bound__v ||
							!_touchEntryMode.HasFlag(TouchEntryMode.ReadOnly))
						{
							//Toggle the lines in to AddedFromBoundCPR Lines
							if (line.OrderLine.AddedFromCPRBoundLimit == false)
							{
								line.OrderLine.AddedFromCPRBoundLimit = true;
								addedCPR = true;
							}
						}
						else
						{
							//Toggle back the lines otherwise
							if (line.OrderLine.AddedFromCPRBoundLimit)
							{
								line.OrderLine.AddedFromCPRBoundLimit = false;
								addedCPR = true;
							}
						}
					}
				}
			}


			foreach (var error in deliveryRulesResults.DeliveryDateErrors.OrderBy(x => x.Item1).ToList())
				if (!RecordErrors.Contains(error.Item2))
					RecordErrors.Add(error.Item2);

			// The template's text before "{0}" serves as a prefix. Warnings that start with it
			// stay in Warnings and in the order warning text but are left out of deliveryWarnings.
			// If "{0}" is at index 0 or absent, the whole template is the prefix.
			var priceBookDeliveryErrorTemplate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PRICE_BOOK_DELIVERY_ERROR, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Delivery Rule for ({0}) could not be verified due to a configuration conflict between ({1})", Array.Empty<string>());
			int startIndex = priceBookDeliveryErrorTemplate.IndexOf("{0}", StringComparison.Ordinal);
			string substringValue = priceBookDeliveryErrorTemplate;
			if (startIndex > 0)
				substringValue = priceBookDeliveryErrorTemplate.Substring(0, startIndex);
			
			// Duplicates are detected on Item2, which is the displayed text, while Item3 goes into
			// the stored warning lists.
			foreach (var warning in deliveryRulesResults.DeliveryDateWarnings.OrderBy(x => x.Item1).ToList())
			{
				if (!Warnings.Contains(warning.Item2))
				{
					Warnings.Add(warning.Item2);
					tempWarnings.Add(warning.Item3);
					
					//For warnings we don't want displayed, just don't add them to the delivery warnings so they don't show on the order
					if (!warning.Item3.StartsWith(substringValue))
						deliveryWarnings.Add(warning.Item3);
				}
			}
			
			// A delivery order stores only delivery warnings. Other orders store the non-delivery
			// warnings in warning__v and set delivery_order_warning__v only when a delivery date
			// exists.
			if (Order.delivery_order__v)
				Order.delivery_order_warning__v = string.Join("; ", deliveryWarnings);
			else
			{
				Order.warning__v = string.Join("; ", tempWarnings.Except(deliveryWarnings));
				
				var mWarningOrder = MetadataProvider.GetFieldDefn("order__v", "warning__v", true);
				// Over-long text is cut to MaxLength minus 3 characters and given "...". For
				// example, 300 characters with MaxLength 255 become 252 characters plus "..." for
				// 255 in total.
				if (mWarningOrder != null && !string.IsNullOrEmpty(Order.warning__v) && Order.warning__v.Length > mWarningOrder.MaxLength)
					Order.warning__v = Order.warning__v.Substring(0, mWarningOrder.MaxLength - 3) + "...";
				
				if (Order.delivery_date__v != null)
					Order.delivery_order_warning__v = string.Join("; ", deliveryWarnings);
				else
					Order.delivery_order_warning__v = null;
			}

			var mWarningDeliveryOrder = MetadataProvider.GetFieldDefn("order__v", "delivery_order_warning__v", true);
			if (mWarningDeliveryOrder != null && !string.IsNullOrEmpty(Order.delivery_order_warning__v) && Order.delivery_order_warning__v.Length > mWarningDeliveryOrder.MaxLength)
				Order.delivery_order_warning__v = Order.delivery_order_warning__v.Substring(0, mWarningDeliveryOrder.MaxLength - 3) + "...";
			
			// The order is recalculated because cross-product lines were added or re-flagged
			// during this call.
			if (addedCPR)
				RuleEngine.OnCalculateOrder();

			// Notifies the view that the combined warning and error count may have changed.
			RaisePropertyChanged(nameof(WarningAndErrorCount));
		}
	}
}
