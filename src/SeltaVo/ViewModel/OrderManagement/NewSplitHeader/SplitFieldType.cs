namespace SeltaVo.ViewModel.OrderManagement.NewSplitHeader
{
    /// <summary>
    /// The editor a split-header field is shown with.
    /// </summary>
    public enum SplitFieldType
    {
        ReadOnlyText,
        ReadOnlyDate,
        ComboBox,
        Dropdown,
        DatePicker,
        DateTime,
        Lookup,
        HyperLink
    }
}
