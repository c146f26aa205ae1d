namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// The steps of the pricing rule engine, in the order it runs them.
    /// </summary>
    public enum EnumOMEngineState
    {
        SetListPrice,
        SetListAmount,
        GetRulesOnQtyAndListValue,
        SetProductDiscount,
        GetBrandRulesOnNetValue,
        SetBrandDiscount,
        GetGroupRulesOnNetValue,
        SetGroupDiscount,
        GetOrderRulesOnNetValue,
        SetOrderDiscounts,
        CalculateNetAmounts,
        CalculateNetAmountsByRule,
        AddCrossProductRebates,
        ValidateNetValueLimit,
        RunLimitRules,
        GetFreeGoodsRules,
        SetFreeGoods,
        DetermineNatValuePaymentTerms,
        CalculatePaymentTerm,
        SetPaymentTerms,
        SetDescription,
        Done
    }
}
