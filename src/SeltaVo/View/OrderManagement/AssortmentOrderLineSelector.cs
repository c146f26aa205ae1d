/*
 * Picks the data template for each row of an assortment order list: section headers, bundle
 * separators and bundle pack lines each get their own template, and every other item, including
 * null, falls back to the order line template.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.OrderManagement.Assortment;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

namespace SeltaVo.View.OrderManagement {
	public class AssortmentOrderLineSelector : DataTemplateSelector {
		public DataTemplate SectionTemplate { get; set; }
		public DataTemplate OrderLineTemplate { get; set; }
		public DataTemplate BundleOrderLineTemplate { get; set; }
		public DataTemplate BundleSeparatorTemplate { get; set; }

		protected override DataTemplate SelectTemplateCore(object item) {
			if (item == null) {
				return OrderLineTemplate;
			}
			if (item is VMAssortmentSection) {
				return SectionTemplate;
			}
			// Separators are tested before bundle pack lines, so an item matching both types gets
			// the separator template.
			if (item is VMBundleSeparator) {
				return BundleSeparatorTemplate;
			} else if (item is VMBundlePackOrderLine){
				return BundleOrderLineTemplate;
			} 
			return OrderLineTemplate;
		}

		/// <summary>
		/// The container is ignored, so both overloads choose by item type alone.
		/// </summary>
		protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) {
			return SelectTemplateCore(item);
		}
	}
}
