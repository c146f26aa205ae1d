/*
 * Two selectors let one list show MCCPFieldPickListItem entries whose IsGroupName is true as group
 * headers, with their own container style and template. Every other item gets the selectable style
 * and single-field template, including null items and items of other types.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Repository;

namespace SeltaVo.View.Controls.MCCP
{
    public class MCCPFieldContainerItemStyleSelector : StyleSelector
    {
        public Style GroupHeaderStyle { get; set; }
        public Style SelectableItemStyle { get; set; }

        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            // Null also fails the type pattern, so it falls into the selectable branch.
            if (item is not MCCPFieldPickListItem fieldPicklistItem ||
                !fieldPicklistItem.IsGroupName)
            {
                return SelectableItemStyle;
            }
            return GroupHeaderStyle;
        }
    }

    public class MCCPFieldItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SingleFieldTemplate { get; set; }
        public DataTemplate FieldGroupTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item == null ||
                item is not MCCPFieldPickListItem)
            {
                return SingleFieldTemplate;
            }
            return (item as MCCPFieldPickListItem).IsGroupName ? FieldGroupTemplate : SingleFieldTemplate;
        }
    }
}
