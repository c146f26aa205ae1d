/*
 * Chooses the data template for each item in the expanded bottom bar list. An SvgImage takes
 * precedence over an Image, and items with neither fall back to the icon template.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class TortenexSunriseBottomBarExpandedItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IconTemplate { get; set; }
        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate SvgImageTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object obj, DependencyObject container)
        {
            // A non-null object of another type throws on this cast, while a null passes it and
            // ends at IconTemplate.
            var item = (VmTortenexSunriseBottomBarItem)obj;
            if (item != null)
            {
                if (item.SvgImage != null)
                {
                    return SvgImageTemplate;
                }
                if (item.Image != null)
                {
                    return ImageTemplate;
                }
            }
            return IconTemplate;
        }
    }
}
