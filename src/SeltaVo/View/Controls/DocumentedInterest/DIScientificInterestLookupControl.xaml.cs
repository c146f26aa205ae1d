/*
 * Code-behind for a scientific interest lookup shown inside a flyout, handling taps on its result
 * list and clear button. Both handlers close the hosting popup by walking Parent from
 * FlyoutPresenter to Popup. They then update the VMDIScientificInterest in DataContext: a list tap
 * resets it, while the clear button nulls its selection.
 */
using Tortenex.CrmDesktop.Views.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.DocumentedInterest;

namespace SeltaVo.View.Controls.DocumentedInterest
{
    public sealed partial class DIScientificInterestLookupControl : UserControl
    {
        public DIScientificInterestLookupControl()
        {
            this.InitializeComponent();
            // NaN restores automatic width, so the search box sizes from layout instead of a fixed
            // width.
            SearchBox.Width = double.NaN;
        }

        private void ListView_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The handler does nothing unless the control sits directly in a flyout's presenter,
            // and the view model changes only after the popup is closed.
            if (this.Parent is FlyoutPresenter flyoutPresenter && flyoutPresenter.Parent is Popup popup)
            {
                popup.IsOpen = false;
                
                // Reset ViewModel state after popup closes
                if (this.DataContext is VMDIScientificInterest vmScientificInterestList)
                {
                    vmScientificInterestList.Reset();
                }
            }
        }

        private void ClearButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (this.Parent is FlyoutPresenter flyoutPresenter && flyoutPresenter.Parent is Popup popup)
            {
                popup.IsOpen = false;
                
                // Clear the selection on the ViewModel
                if (this.DataContext is VMDIScientificInterest vmScientificInterestList)
                {
                    // Unlike a list tap, this handler does not call Reset.
                    vmScientificInterestList.SelectedScientificInterest = null;
                }
            }
        }
    }
}
