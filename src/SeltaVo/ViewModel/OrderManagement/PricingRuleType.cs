namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// The kinds of pricing rule; the member names are the rules' object type names.
    /// </summary>
    public enum PricingRuleType
    {
        list_price_rule__v,
        product_discount__v,
        order_benefit__v,
        product_benefit__v,
        brand_level_rule__v,
        product_group_level_rule__v,
        discount_rule__v,
        free_goods_rule__v,
        free_goods_percentage_rule__v,
        limit_rule__v,
        payment_terms_rule__v,
        delivery_discount_rule__v,
        delivery_period__v
    }
}
