/*
 * Makes GridView items fill the control's width by dividing it evenly among a set number of
 * columns each time the GridView is resized.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Xaml.Interactivity;

namespace SeltaVo.View.Behaviors
{
    public class GridViewStretchItemsHorizontallyBehavior : Behavior<GridView>
    {
        /// <summary>
        /// Number of items per row; values of 0 or below turn the resizing off and avoid dividing
        /// by zero.
        /// </summary>
        public int Columns { get; set; } = 1;


        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null)
            {
                AssociatedObject.SizeChanged += GridView_SizeChanged;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.SizeChanged -= GridView_SizeChanged;
            }

            base.OnDetaching();
        }

        private void GridView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GridView gridView = AssociatedObject;
            if (gridView == null || Columns <= 0) return;

            // For a width of 900 and Columns of 3, each item becomes 300 wide.
            double newWidth = e.NewSize.Width / Columns;

            // Only an ItemsWrapGrid panel is adjusted; other panels, or a panel not yet created,
            // are left alone.
            if (gridView.ItemsPanelRoot is ItemsWrapGrid wrapGrid)
            {
                wrapGrid.ItemWidth = newWidth;
            }
        }
    }
}
