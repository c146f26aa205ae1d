/*
 * Picks a style per item: ProductViewGroup items get ProductViewStyle, and every other item gets
 * GroupStyle.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.OrderManagement;

namespace SeltaVo.View.OrderManagement
{
    public class GroupComboStyleSelector : StyleSelector
    {

        public Style GroupStyle { get; set; }
        public Style ProductViewStyle { get; set; }

        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            // A null item fails this type test, so it gets GroupStyle; an unassigned style
            // property comes back as null.
            if (item is ProductViewGroup)
            {
                return ProductViewStyle;
            }
            else
                return GroupStyle;
        }
    }
}
