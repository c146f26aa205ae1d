/*
 * Picks a data template for each navigation item by its kind of icon: bitmap first, then SVG,
 * otherwise text. Items that do not implement INavVM also get the text template. All three
 * templates are set from outside through properties.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel
{
    public class NavigationItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageNavigationItemTemplate { get; set; }
        public DataTemplate BitmapNavigationItemTemplate { get; set; }
        public DataTemplate TextNavigationItemTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item)
        {
            if (item is INavVM navItem)
            {
                // Our bmp image tup
                if (navItem.IsBitmapIcon)
                {
                    return BitmapNavigationItemTemplate;
                }

                // For VmTortenexSunriseBottomBarItem, this image changes with IsSelected.
                if (navItem.SvgImage != null)
                {
                    return ImageNavigationItemTemplate;
                }

                return TextNavigationItemTemplate;
            }

            return TextNavigationItemTemplate;
        }
    }
}
