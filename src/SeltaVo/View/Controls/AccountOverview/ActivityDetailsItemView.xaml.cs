/*
 * Caps the text width of both activity items in a row so that text stays clear of the middle
 * column of MainGrid. The layout-updated and size-changed handlers both call updateMaxTextSize. It
 * reads the VMActivityDetails data context to see which side holds the activity and subtracts that
 * side's size and margins, plus a 5-pixel gap, from half the width left beside column 1. It then
 * applies the result to both sides.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class ActivityDetailsItemView : UserControl
    {
        public ActivityDetailsItemView()
        {
            this.InitializeComponent();
        }

        private void UserControl_LayoutUpdated(object sender, object e)
        {
            updateMaxTextSize();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateMaxTextSize();
        }

        /// <summary>
        /// Returns without changing anything when the data context is missing or is not a
        /// VMActivityDetails.
        /// </summary>
        private void updateMaxTextSize()
        {
            try
            {
                if (this.DataContext == null)
                {
                    return;
                }

                VMActivityDetails vmActivityDetails = (this.DataContext as VMActivityDetails);
                if (vmActivityDetails == null)
                {
                    return;
                }

                double maxTextSize = 0;

                if (vmActivityDetails.IsOnRight)
                {
                    maxTextSize = RightActivity.ActivitySize + RightActivity.Margin.Left + RightActivity.Margin.Right;
                }
                else
                {
                    maxTextSize = LeftActivity.ActivitySize + LeftActivity.Margin.Left + LeftActivity.Margin.Left;
                }

                // Get the max width for the text, making sure that text doesn't overlap middle tickmark
                double textMaxWith = (int)((MainGrid.ActualWidth - MainGrid.ColumnDefinitions[1].ActualWidth) / 2) - maxTextSize - 5;

                // A zero or negative result, as when the grid has not been measured yet, keeps the
                // previous MaxTextWidth on both sides.
                if (textMaxWith > 0)
                {
                    RightActivity.MaxTextWidth = textMaxWith;
                    LeftActivity.MaxTextWidth = textMaxWith;
                }
            }
            catch (Exception) 
            {
            }
        }
    }
}
