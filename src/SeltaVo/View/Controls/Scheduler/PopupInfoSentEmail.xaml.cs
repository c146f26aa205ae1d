/*
 * Builds the flyout content that shows a calendar item and lets the user open it or close the
 * popup. The constructor keeps the item as the bindings' DataContext, along with the hosting
 * flyout and the parent view. When the parent view is a MonthDayPopup, it is also kept so it can
 * be closed. The hyperlink, the appBarView button and the close button all go through
 * CloseFlyoutPopup(true), and the two view actions then open the item. Tapping the account name
 * opens a PopupCallAccountInfo through the parent view.
 */
using SeltaVo.ViewModel.MySchedule;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using System;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupInfoSentEmail : UserControl
    {
        private ISchedulerView parentView;
        private VMCalendarItem data;
        private Flyout parentFlyout;
        private object origObject;
        private MonthDayPopup parentPopupToClose;

        public PopupInfoSentEmail(VMCalendarItem data, Flyout parentFlyout, ISchedulerView parentView, object origObject)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            this.parentView = parentView;
            DataContext = this.data;
            this.origObject = origObject;
            // The "as" cast gives null for any other parent view, and CloseFlyoutPopup then only
            // hides the flyout.
            parentPopupToClose = parentView as MonthDayPopup;
            InitializeComponent();
        }
        
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Both popups are closed before the item is opened with false.
            CloseFlyoutPopup(true);
            data.OpenCalendarItem(false);
        }

        private void CloseFlyoutPopup(Boolean attemptCloseParentPopup)
        {
            parentFlyout.Hide();
            if (attemptCloseParentPopup && parentPopupToClose != null)
            {
                parentPopupToClose.forcedClose = true;
                parentPopupToClose.ClosePopup();
            }
        }

        private void appBar_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // The switch goes by the button's XAML Name. Only appBarView is handled, so other
                // names and non-Button senders do nothing.
                switch (button.Name)
                {
                    case "appBarView":
                        CloseFlyoutPopup(true);
                        data.OpenCalendarItem(false);
                        break;
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseFlyoutPopup(true);
        }

        private void ShowCallAccountInfoPopup(Object sender, TappedRoutedEventArgs e)
        {
            // The account popup gets this control and accountNameGrid, and the parent view shows
            // it to the right of that grid.
            PopupCallAccountInfo popupCallAccountInfo = new PopupCallAccountInfo(data, this, parentView, accountNameGrid);
            parentView.ShowPopup(accountNameGrid, popupCallAccountInfo, FlyoutPlacementMode.Right);
        }
    }
}
