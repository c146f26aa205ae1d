/*
 * Picks the item template for each ActionItem in the title-bar list, and hands any other kind of
 * item to the base selector.
 */
using SeltaVo.ViewModel;
using SeltaVo.View.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public class TitlebarRightPanelDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A template property that is never set stays null, and the matching items then receive a
        /// null template.
        /// </summary>
        public DataTemplate DSButtonTemplate { get; set; }
        public DataTemplate DSToggleButtonTemplate { get; set; }
        public DataTemplate CallChannelTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item is not ActionItem actionItem)
                return base.SelectTemplateCore(item, container);

            // The order of the checks sets the priority, so an item flagged as both call channel
            // and toggle button gets the call channel template.
            if (actionItem.IsCallChannel) 
            {
                return CallChannelTemplate;
            }
            else if (actionItem.IsToggleButton)
            {
                return DSToggleButtonTemplate;
            }
            else
            {
                return DSButtonTemplate;
            }
        }
    }
}
