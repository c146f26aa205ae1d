/*
 * Configures an order layout section by deciding, for each layout item, which field config the
 * page shows, if any. Items with a Reference are control fields and their names are recorded on
 * the parent DescribeOrderPageConfig. Named references either set a flag and yield no config, or
 * are dropped. delivery_date__v and unrecognised references become
 * DescribeOrderControlFieldConfig. Ordinary fields come from the base config and are then made
 * read-only, tied to custom-address toggles, or reported to the page as present on the layout.
 * BuildPageFields inserts those toggles as extra boolean fields, and the enable bindings on the
 * address fields point at them.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Settings;
using SeltaVo.View.OrderManagement;
using Metadata;

namespace SeltaVo.View.Metadata.OrderManagement;

internal class DescribeOrderSectionConfig : DescribeSectionConfig
{
	/// <summary>
	/// Set when a no_print__v control item is met in this section; that item itself produces no
	/// field config.
	/// </summary>
	public bool HasNoPrint { get; private set; }

	public DescribeOrderSectionConfig(DescribePageConfigBase pageCtrl,
		DescribeLayoutSection section) : base(pageCtrl,
		section)
	{
	}

	/// <summary>
	/// Holds the same sixteen references the control switch below names. A new set is built on each
	/// read, so changes made to a returned set are not kept.
	/// </summary>
	internal override HashSet<string> ValidAppControlFields => new()
	{
		"combined_net_amount__v",
		"combined_total_discount__v",
		"delivery_address__v",
		"delivery_date__v",
		"delivery_discount_value__v",
		"delivery_discounted_quantity__v",
		"delivery_free_goods__v",
		"delivery_list_amount__v",
		"delivery_net_amount__v",
		"delivery_total_quantity__v",
		"delivery_wholesaler__v",
		"no_print__v",
		"order_delivery_discount__v",
		"order_delivery_list_amount__v",
		"order_delivery_net_amount__v",
		"payer__v"
	};


	internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
	{
		var orderPageConfig = ParentPage as DescribeOrderPageConfig;
		
		// If item.Reference is not null or empty then this is a control field
		if (string.IsNullOrEmpty(item.Reference) == false)
		{
			// The field name is recorded for every control item, including those that return null
			// below.
			orderPageConfig.NewSplitFieldFlags.Add(field.Name);
			
			switch (item.Reference)
			{
				// Handled as special
				case "delivery_address__v":
				{
					orderPageConfig.HasDeliveryAddressControl = true;
					return null; // Handled as a special case
				}
				case "delivery_date__v":
				{
					orderPageConfig.HasDeliveryDate = true;
					
					
					// True only when the section is a detail section with exactly one column. A
					// two-column section or any other section type gives false.
					orderPageConfig.IsSingleColumnDelivery = (DescrSection as DescribeLayoutDetailSection)?.Columns == 1;
				}
					// Unlike the other flagged references, delivery_date__v leaves the switch and
					// still gets a control field config.
					break;
				case "delivery_free_goods__v":
				{
					orderPageConfig.HasDeliveryFree = true;
					return null; // Handled as a special case
				}
				case "delivery_list_amount__v":
				{
					orderPageConfig.HasDeliveryListAmount = true;
					return null; // Handled as a special case
				}
				case "delivery_net_amount__v":
				{
					orderPageConfig.HasDeliveryNetAmount = true;
					return null; // Handled as a special case
				}
				case "delivery_total_quantity__v":
				{
					orderPageConfig.HasDeliveryQuantity = true;
					return null; // Handled as a special case
				}
				case "delivery_wholesaler__v":
				{
					orderPageConfig.HasDeliveryWholesaler = true;
					return null; // Handled as a special case
				}
				case "payer__v":
				{
					orderPageConfig.HasPayerControl = true;
					return null; // Handled as a special case
				}
				case "no_print__v":
				{
					HasNoPrint = true;
					return null; // Handled as a special case
				}
				// Handled as no ops
				case "combined_net_amount__v":
				case "delivery_discount_value__v":
				case "combined_total_discount__v":
				case "order_delivery_discount__v":
				case "delivery_discounted_quantity__v":
				case "order_delivery_list_amount__v":
				case "order_delivery_net_amount__v":
					// These references produce nothing on this page.
					return null; // All handled on the backend
			}
			
			// Reached for delivery_date__v and for any reference not listed in the switch.
			return new DescribeOrderControlFieldConfig(field, item, section);
		}
		
		// Items without a Reference are ordinary fields. If the base config is null, no
		// adjustments apply and null is returned.
		var retVal = base.CreateDescribeFieldConfig(field, item, section);
		
		if (retVal != null)
		{
			switch (field.Name)
			{
				// Set as read only
				case "account__v":
				case "warning__v":
				case "account_name__v":
				case "parent_order__v":
				case "master_order__v":
				case "order_status__v":
				case "payment_rule__v":
				case "account_group__v":
				case "account_id__v":
				case "disclaimer__v":
				case "last_inventory_monitoring_date__v":
				case "last_inventory_monitoring__v":
				case "order_delivery_net_amount__v":
				case "order_combined_net_amount__v":
				case "delivery_discount_applied__v":
				case "order_free_goods__v":
				case "ship_to_address_text__v":
				case "delivery_order__v":
				case "request_receipt__v":
				case "datetime__v":
				case "order_discount_rule__v":
				case "order_net_amount_rule__v":
				case "delivery_order_warning__v":
				case "best_discount_rule__v":
				case "total_payment_rule__v":
				case "order_delivery_discount__v":
				case "order_delivery_list_amount__v":
				case "order_delivery_discount_value__v":
				case "order_combined_total_discount__v":
				case "delivery_discounted_quantity__v":
					retVal.ReadOnly = true;
					break;
				case "ship_country__v":
				case "ship_state__v":
				case "ship_postal_code__v":
				case "ship_address_line_1__v":
				case "ship_address_line_2__v":
				case "ship_postal_code_4__v":
				case "ship_city__v":
					// Outside edit mode the ReadOnly value from the base config is kept. In edit
					// mode the ship fields are editable only with the AllowEditShipToAddress
					// signal. They are then enabled through a one-way binding to
					// UseCustomShipAddress, the boolean that BuildPageFields adds after
					// ship_to_address__v.
					if (IsEditMode)
					{
						if (SectionSignals.Contains(SectionSignalType.AllowEditShipToAddress))
						{
							retVal.ReadOnly = false;
							retVal.EnableBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("UseCustomShipAddress") };
						}
						else
						{
							retVal.ReadOnly = true;
						}
					}
					break;
				case "billing_city__v":
				case "billing_state__v":
				case "billing_country__v":
				case "billing_postal_code__v":
				case "billing_postal_code_4__v":
				case "billing_address_line_1__v":
				case "billing_address_line_2__v":
					if (IsEditMode)
					{
						// Billing fields follow the same rule and check the same
						// AllowEditShipToAddress signal, but bind to UseCustomBillAddress.
						if (SectionSignals.Contains(SectionSignalType.AllowEditShipToAddress))
						{
							retVal.ReadOnly = false;
							retVal.EnableBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("UseCustomBillAddress") };
						}
						else
						{
							retVal.ReadOnly = true;
						}
					}
					break;
					
				case "signature_date__v":
					retVal.ReadOnly = true; // read-only on layout
					orderPageConfig.IsSignatureDateOnLayout = true;
					// Whether the signature date is required is still taken from the layout, even
					// though the field is shown read-only.
					orderPageConfig.IsSignatureDateRequired = retVal.Required;
					break;
				case "signature__v":
					retVal.ReadOnly = true; // read-only on layout
					orderPageConfig.IsSignatureOnLayout = true;
					orderPageConfig.IsSignatureRequired = retVal.Required;
					break;
				case "order_total_quantity__v":
					orderPageConfig.IsOrderTotalQuantityOnLayout = true;
					retVal.ReadOnly = true;
					break;
				case "order_list_amount__v":
					orderPageConfig.IsOrderListAmountOnLayout = true;
					retVal.ReadOnly = true;
					break;
				case "order_net_amount__v":
					orderPageConfig.IsOrderNetAmountOnLayout = true;
					retVal.ReadOnly = true;
					break;
				case "order_total_discount__v":
					orderPageConfig.IsOrderTotalDiscountOnLayout = true;
					retVal.ReadOnly = true;
					break;
				case "contract__v":
					// Contract is reported to the page but keeps the base ReadOnly setting.
					orderPageConfig.IsContractOnLayout = true;
					break;
				case "order_total_profit__v":
					orderPageConfig.IsOrderTotalProfitOnLayout = true;
					retVal.ReadOnly = true;
					break;
				// Removed fields handled by payer
				case "delivery_payment__v":
				case "delivery_payment_rule__v":
					return null;
			}
		}

		return retVal;
	}

	internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
	{
		// The rendered section is an OrderSection built from this config.
		return new OrderSection(tortenexPage, this);
	}

	/// <summary>
	/// Copies the base fields in order. When AllowEditShipToAddress is signalled, a boolean toggle
	/// is inserted right after ship_to_address__v and another after billing_address__v. For
	/// example, base fields [ship_to_address__v, ship_city__v] become [ship_to_address__v,
	/// UseCustomShipAddress, ship_city__v].
	/// </summary>
	protected override List<DescribeBaseConfig> BuildPageFields(DescribeLayoutDetailSection detailSection)
	{
		var retVal = new List<DescribeBaseConfig>();
		foreach (var field in base.BuildPageFields(detailSection))
		{
			retVal.Add(field);
			if (SectionSignals.Contains(SectionSignalType.AllowEditShipToAddress))
			{
				if (field.GetFieldName() == "ship_to_address__v")
				{
					// The toggle is built from an in-memory Field with no layout item, and its
					// label comes from the message catalog with an English fallback.
					var useCustomShipAddressField = new DescribeFieldConfig(
						new global::Metadata.SeltaVo.Metadata.VaultObject.Field
						{
							Name = "UseCustomShipAddress",
							Type = FieldType.Boolean,
							Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SHIP_TO_NEW_ADD, MessageCatalogConstants.MSG_CAT_COMMON, "Ship to New Address")
						},
						null, this);
					useCustomShipAddressField.SetDataBinding();
					// The toggle is editable only in edit mode, which is also the only mode in
					// which the address fields bind to it.
					useCustomShipAddressField.ReadOnly = !IsEditMode;
					retVal.Add(useCustomShipAddressField);
				}
				else if (field.GetFieldName() == "billing_address__v")
				{
					var useCustomBillToAddressField = new DescribeFieldConfig(
						new global::Metadata.SeltaVo.Metadata.VaultObject.Field
						{
							Name = "UseCustomBillAddress",
							Type = FieldType.Boolean,
							Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BILL_TO_NEW_ADD, MessageCatalogConstants.MSG_CAT_COMMON, "Bill to New Address")
						},
						null, this);
					useCustomBillToAddressField.SetDataBinding();
					useCustomBillToAddressField.ReadOnly = !IsEditMode;
					retVal.Add(useCustomBillToAddressField);
				}
			}
		}
		
		return retVal;
	}
}
