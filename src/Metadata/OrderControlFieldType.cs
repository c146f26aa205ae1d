/*
 * Lists the order page control fields by their metadata names: combined, per-delivery and
 * order-delivery amounts and quantities, the delivery address, date and wholesaler, payer and
 * no_print__v. Unknown is the first value and so the zero default.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Metadata;

public enum OrderControlFieldType
{
    Unknown,
    None,
    combined_net_amount__v,
    combined_total_discount__v,
    delivery_address__v,
    delivery_date__v,
    delivery_discount_value__v,
    delivery_discounted_quantity__v,
    delivery_free_goods__v,
    delivery_list_amount__v,
    delivery_net_amount__v,
    delivery_total_quantity__v,
    delivery_wholesaler__v,
    no_print__v,
    order_delivery_discount__v,
    order_delivery_list_amount__v,
    order_delivery_net_amount__v,
    payer__v,
    // The delivery control of the order page (View/Metadata/OrderManagement/DescribeOrderControlFieldConfig, SeltaVo)
    zvod_Delivery__c
}
