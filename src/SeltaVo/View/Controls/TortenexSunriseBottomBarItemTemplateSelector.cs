/*
 * Chooses the data template for each bottom bar item. SvgImage is checked first, so it wins when
 * both images are set, and Image comes next. Everything else gets IconTemplate, including a null
 * item.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class TortenexSunriseBottomBarItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IconTemplate { get; set; }
        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate SvgImageTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object obj, DependencyObject container)
        {
            // Casting a non-null object of another type throws, while null passes through to the
            // fallback.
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
