/*
 * Picks the XAML template for each assortment list item: section view models get SectionTemplate,
 * and every other item, null included, gets OrderLineTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.InventoryMonitor.Assortment;

namespace SeltaVo.View.InventoryMonitor;

public class AssortmentIMLineSelector : DataTemplateSelector
{
    public DataTemplate? SectionTemplate { get; set; }
    public DataTemplate? OrderLineTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item)
    {
        // Null is checked first, so only a VMAssortmentSection instance ever receives
        // SectionTemplate.
        return item == null
            ? OrderLineTemplate!
            : item switch
            {
                VMAssortmentSection => SectionTemplate!,
                _ => OrderLineTemplate!,
            };
    }

    /// <summary>
    /// The container is ignored, so the choice depends only on the item's runtime type.
    /// </summary>
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) =>
        SelectTemplateCore(item);
}
