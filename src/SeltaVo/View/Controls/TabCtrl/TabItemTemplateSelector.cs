/*
 * Chooses a data template for each tab entry. Tab items flagged IsCountTabItem get CountTemplate,
 * other tab items get DefaultTemplate, and any other object falls back to the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.TabCtrl
{
    public class TabItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate CountTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item)
        {
            if (item is TortenexTabItem tabitem)
            {
                return tabitem.IsCountTabItem ? CountTemplate : DefaultTemplate;
            }

            return base.SelectTemplateCore(item);
        }
    }
}
