/*
 * List view whose row containers take their background from the bound view model when it supplies
 * one, and otherwise alternate between two backgrounds with a thin bottom divider.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    public class TortenexListView2 : TortenexListViewEx
    {
        /// <summary>
        /// Runs base preparation first; rows without their own brush get AlternateBackground at
        /// even indices (0, 2, 4) and PrimaryBackground at odd ones.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) 
        {
            base.PrepareContainerForItemOverride(element, item);

            var listviewItem = element as ListViewItem;

            //If the item is a VMBase, check if we should try to use its background value as well.
            VMBase vmbItem = item as VMBase;
            if (vmbItem != null)  
            {
                // A non-null brush from the view model wins, and the early return also skips the
                // divider and NoLines handling below.
                Microsoft.UI.Xaml.Media.Brush brush = vmbItem.GetBackgroundColor();
                if (brush != null)  
                {
                    listviewItem.Background = brush;
                    return;
                } 
            }

            //Handle alternating item colors for rows
            if (IndexFromContainer(element) % 2 == 0)
                listviewItem.Background = AlternateBackground;
            else
                listviewItem.Background = PrimaryBackground;

            listviewItem.BorderBrush = Tortenex.CrmDesktop.Common.Features.ResourceLookup.GetThemeBrush(Tortenex.CrmDesktop.Common.Features.ColorThemeResourceKey.SystemListLowColorBrush);
            listviewItem.BorderThickness = new Thickness(0d , 0d , 0d , 1d);
            // NoLines overrides the bottom divider set just above by zeroing every side.
            if (NoLines)
            {
                listviewItem.BorderThickness = new Thickness(0);
            }

        }
    }

}
