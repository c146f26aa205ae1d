namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    /// <summary>
    /// The icon an order line shows for its notes; Multiple when it has more than one kind.
    /// </summary>
    public enum LineIcon
    {
        None,
        Error,
        Warning,
        Contract,
        KitItem,
        UpSell,
        Multiple
    }
}
