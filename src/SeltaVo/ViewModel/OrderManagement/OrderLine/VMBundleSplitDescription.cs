namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
	/// <summary>
	/// The quantity a bundle pack takes of an order line on one delivery date (Index); the line's
	/// split fields show one read-only row per entry.
	/// </summary>
	public class VMBundleSplitDescription
	{
		public string BundlePackName { get; set; }

		public long DeliveryQuantity { get; set; }

		public int Index { get; set; }
	}
}
