/*
 * Builds the fields of the order-line section, choosing a specialized page field class for each
 * known field name and falling back to the base section for the rest. The order line comes from
 * the parent page's DataContext and drives the read-only rules. Cases that return from the switch
 * hand back their field at once and skip the read-only checks after it, while cases that break go
 * through them. Three field names yield no field at all.
 */
using Tortenex.CrmDesktop.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement
{
    /* There might two different ways to add new custom page field :
     * 1. Create a new custom page field class and overwite it within this sections CreateTortenexPageField method, binding between view and ViewModel will be handled within class
     * For example:
     *  OrderLineDeliveryDiscountPageField
     *  OrderLineNetPricePageField
     * 
     * 2. Create a subclass extend any control in SeltaVo.View.Controls, override CreateControlInstance method and return customized control, a binding should be create in view model
     If Binding target is VMObject orderLine directly as below sample: . Binding converter could be directly applied in view.
     If binding target is function in VMOrderLine viewmodel class, then convert could be applied in VMOrderLine function
     
     * For example:
     *  OrderLineRemainingPageField
*/
    internal class OrderLineSection : TortenexSection
    {

        public OrderLineSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField field = null;

            // May be null when the page is bound to something else; every later use checks for
            // that.
            VMOrderLine vmOrderLine = ParentPage.DataContext as VMOrderLine;

            switch (descrField.DescribeField.DefnField.Name)
            {
                // These names produce no page field.
                case "order__v":
                case "zvod_Product_Grouping_vod__c":
                case "bundle_pack_name__v":
                    {
                        return null;
                    }
                // All delivery-discount fields, including the two combined amounts, share one
                // generic field that shows a per-delivery-date breakdown; returning here keeps the
                // read-only rules below from touching them.
                case "delivery_discounted_quantity__v":
                case "delivery_brand_discount_rule__v":
                case "delivery_group_discount_rule__v":
                case "delivery_line_discount__v":
                case "delivery_pricing_rules__v":
                case "delivery_line_discount_rule__v":
                case "delivery_brand_discount__v":
                case "delivery_group_discount__v":
                case "total_delivery_discount__v":
                case "delivery_discount_value__v":
                case "delivery_net_price__v":
                case "delivery_list_amount__v":
                case "delivery_net_amount__v":
                case "combined_net_amount__v":
                case "combined_discount__v":
                    {
                        field = new OrderLineSplitDeliveryDiscountGenericPageField(descrField);
                        return field;
                    }
                case "quantity__v":
                    {
                        return new OrderLineQuantityPageField(descrField);
                    }
                // Unlike quantity__v above, the fields that break rather than return still pass
                // through the read-only rules after the switch.
                case "net_price__v":
                    {
                        field = new OrderLineNetPricePageField(descrField);
                        break;
                    }
                case "suggested_retail_price__v":
                    {
                        field = new OrderLineSuggestedRetailPageField(descrField);
                        break;
                    }
                case "line_discount__v":
                    {
                        field = new OrderLineDiscountPageField(descrField);
                        break;
                    }
                case "free_goods__v":
                    {
                        field = new OrderLineFreeGoodsPageField(descrField);
                        break;
                    }
                case "brand_discount__v":
                    {
                        field = new OrderLineBrandDiscountPageField(descrField);
                        break;
                    }
                case "group_discount__v":
                    {
                        field = new OrderLineGroupDiscountPageField(descrField);
                        break;
                    }
                case "payment__v":
                    {
                        field = new OrderLinePaymentPageField(descrField);
                        break;
                    }
                case "payment_brand__v":
                    {
                        field = new OrderLineBrandPaymentPageField(descrField);
                        break;
                    }
                // NewSplitSection and NewSplitFreeGoods are matched like field names and returned
                // without the read-only rules.
                case "NewSplitSection":
                    {
                        return new OrderLineNewSplitFieldsPageField(descrField);
                    }
                case "NewSplitFreeGoods":
                    {
                        return new OrderLineNewSplitManualFreeGoods(descrField);
                    }
                case "payment_group__v":
                    {
                        field = new OrderLineGroupPaymentPageField(descrField);
                        break;
                    }
                // Remaining returns the field that colors its value, also bypassing the read-only
                // rules.
                case "Remaining":
                    {
                        return new OrderLineRemainingPageField(descrField);
                    }
                default:
                    {
                        // A time input not listed in the pull-in fields, or any time picker, is
                        // switched to a checkbox control before the base builds it, so the base
                        // sees the new control type.
                        if ((descrField.DescribeField.CtrlType == global::Metadata.ControlType.CtlTimeInput
                            && !MOrderLine.GetZvodOrderLinePullInFields().ContainsKey(descrField.DescribeField.DefnField.Name))
                            || descrField.DescribeField.CtrlType == global::Metadata.ControlType.CtlTimePicker)
                        {
                            descrField.DescribeField.CtrlType = global::Metadata.ControlType.CtlCheckBox;
                        }
                        field = base.CreateTortenexPageField(descrField);
                        // Fields from the base become read-only when the order line cannot be
                        // edited.
                        if (vmOrderLine != null && !vmOrderLine.CanEdit)
                        {
                            field.VMField.ReadOnly = true;
                        }
                        break;
                    }
            }



            // On a delivery order, rule fields listed in OrderLineRuleFields become read-only,
            // with free_goods__v as the one exception; every link of the Parent.Order chain is
            // null-checked first.
            if (descrField.DescribeField.DefnField.Name != "free_goods__v" && field != null &&
                MOrderLine.OrderLineRuleFields.Contains(descrField.DescribeField.DefnField.Name) &&
                vmOrderLine != null && vmOrderLine.Parent != null &&
                vmOrderLine.Parent.Order != null && vmOrderLine.Parent.Order.delivery_order__v)
            {
                field.VMField.ReadOnly = true;
            }

            // Bundle-pack order lines make every field that reached this point read-only, which
            // covers the default and break cases but not the ones returned early.
            if (field != null && vmOrderLine != null && vmOrderLine is VMBundlePackOrderLine)
            {
                field.VMField.ReadOnly = true;
            }

            return field;
        }
    }

}
