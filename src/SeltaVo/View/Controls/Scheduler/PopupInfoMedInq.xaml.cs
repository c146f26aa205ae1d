/*
 * Shows a flyout with one calendar item's details, from which the user can open the item for
 * viewing, close the flyout, or open a nested account popup. Every close path goes through
 * CloseFlyoutPopup, which hides the owning flyout and, when the hosting view is a MonthDayPopup,
 * also closes that day popup.
 */
#pragma warning disable 1591

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupInfoMedInq : UserControl
    {
        private ISchedulerView parentView;
        private ViewModel.MySchedule.VMCalendarItem data;
        private Flyout parentFlyout = null;
        private object origObject;
        private MonthDayPopup parentPopupToClose;

        public PopupInfoMedInq(ViewModel.MySchedule.VMCalendarItem data, Flyout parentFlyout, ISchedulerView parentView, object origObject)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            this.parentView = parentView;
            this.DataContext = this.data; /* set the data context so we can use x:bind for main sections of xaml */
            this.origObject = origObject;
            // Null unless the hosting view is a MonthDayPopup; only then does closing this flyout
            // also close the day popup.
            this.parentPopupToClose = parentView as MonthDayPopup;
            InitializeComponent();
        }

        /// <summary>
        /// Same effect as choosing the appBarView button in appBar_Click.
        /// </summary>
        void HyperlinkButton_Click(object sender, RoutedEventArgs e) /* Edit Info Selection clicked */
        {
            CloseFlyoutPopup(true);
            data.OpenCalendarItem(false); /* open as view activity */
        }

        void CloseFlyoutPopup(bool attemptCloseParentPopup)
        {
            parentFlyout.Hide();
            // close the parent day popup view if indicated
            if (attemptCloseParentPopup && this.parentPopupToClose != null)
            {
                // The flag is set before ClosePopup is called so it is already in place while the
                // day popup closes.
                this.parentPopupToClose.forcedClose = true;
                this.parentPopupToClose.ClosePopup();
            }
        }

        void appBar_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Only the button named appBarView acts; other senders, or a sender that is not a
            // Button, do nothing.
            if (button != null && button.Name == "appBarView")
            {
                CloseFlyoutPopup(true);
                data.OpenCalendarItem(false); /* open as view activity */
            }
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseFlyoutPopup(true);
        }

        private void ShowCallAccountInfoPopup(object sender, TappedRoutedEventArgs e)
        {
            // accountNameGrid is both the origin handed to the new popup and the anchor it is
            // shown beside, and this control is passed as its parent.
            PopupCallAccountInfo popup = new PopupCallAccountInfo(this.data, this, this.parentView, accountNameGrid);
            this.parentView.ShowPopup(accountNameGrid, popup, FlyoutPlacementMode.Right);
        }
    }
}
