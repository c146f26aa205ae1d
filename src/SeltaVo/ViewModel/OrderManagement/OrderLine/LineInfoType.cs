namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    /// <summary>
    /// The kind of note shown under an order line.
    /// </summary>
    public enum LineInfoType
    {
        Error,
        Warning,
        Contract,
        KitItem,
        UpSell
    }
}
