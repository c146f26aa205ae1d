/*
 * A list view for order lines that makes bundle separator rows ignore pointer input, while every
 * other row stays hit-testable.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.OrderManagement.OrderLine;

 namespace SeltaVo.View.OrderManagement {
    public class OrderTortenexListView : TortenexListView2 {
        public OrderTortenexListView() : base() {
        }

        protected override void PrepareContainerForItemOverride(Microsoft.UI.Xaml.DependencyObject element, object item) {
            base.PrepareContainerForItemOverride(element, item);
            var listViewItem = element as ListViewItem;

            // Containers can be reused for different items, so the flag is set on both branches;
            // otherwise a container that last held a separator would stay non-interactive.
            if (item is VMBundleSeparator) {
                listViewItem.IsHitTestVisible = false;
            } else {
                listViewItem.IsHitTestVisible = true;
            }
        }
    }
}
