namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// The user actions on an order that make the pricing rule engine run (DescrOrderEvent.EventType).
    /// </summary>
    public enum EnumOMEvent
    {
        CalculateOrder,
        SetQuantity,
        DeleteLine,
        SetDeliveryDates,
        SetLineDiscount,
        SetBrandDiscount,
        SetGroupDiscount,
        SetOrderDiscount,
        SetLinePayment,
        SetBrandPayment,
        SetGroupPayment,
        SetOrderPayment
    }
}
