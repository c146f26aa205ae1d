/*
 * Mirrors the field selectors for MCCPProductPickListItem. Items whose IsGroupName is true get
 * GroupHeaderStyle and ProductGroupTemplate. Anything else, including null or another type, gets
 * SelectableItemStyle and SingleProductTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Repository;

namespace SeltaVo.View.Controls.MCCP
{
    internal class MCCPProductContainerItemStyleSelector : StyleSelector
    {
        public Style GroupHeaderStyle { get; set; }
        public Style SelectableItemStyle { get; set; }

        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            // The as-cast yields null for other types, which folds them into the selectable branch
            // together with null.
            MCCPProductPickListItem fieldPicklistItem = item as MCCPProductPickListItem;
            if (fieldPicklistItem == null || !fieldPicklistItem.IsGroupName)
            {
                return SelectableItemStyle;
            }
            return GroupHeaderStyle;
        }
    }

    public class MCCPProductItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SingleProductTemplate { get; set; }
        public DataTemplate ProductGroupTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // A null item or a non-product item skips the group check and reaches the
            // single-product fallback below.
            if (item != null)
            {
                MCCPProductPickListItem MCCPItem = item as MCCPProductPickListItem;
                if (MCCPItem != null && MCCPItem.IsGroupName)
                {
                    return ProductGroupTemplate;
                }
            }

            return SingleProductTemplate;
        }
    }
}
