namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    /// <summary>
    /// A heading row in the order's line list: BundleSeparator opens the block of bundle pack
    /// lines, ProductSeparator opens the product lines after it. Their titles are set from the
    /// message catalog (DefaultMessageUpdater).
    /// </summary>
    public class VMBundleSeparator : TortenexObservableObject
    {
        public static VMBundleSeparator BundleSeparator { get; } = new VMBundleSeparator();
        public static VMBundleSeparator ProductSeparator { get; } = new VMBundleSeparator();

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }
    }
}
