/*
 * Builds the flyout content for a calendar item with view, edit and delete actions. It also
 * highlights the element the popup was opened from. As in the sent-email popup, the item is the
 * DataContext, and a MonthDayPopup parent is kept so it can be closed as well. Here the parent
 * view is typed as object, because processDelete dispatches on its concrete type. Delete first
 * hides only the flyout, then shows a confirmation whose delete button calls processDelete. The
 * Loaded and Unloaded handlers swap the originating element's background between the
 * selected-state and normal category brushes.
 */
using SeltaVo.Settings;
using SeltaVo.ViewModel.MySchedule;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using Windows.Storage;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupInfoToT : UserControl
    {
        private object parentView;
        private VMCalendarItem data;
        private Flyout parentFlyout;
        private object origObject;
        private MonthDayPopup parentPopupToClose;

        public PopupInfoToT(VMCalendarItem data, Flyout parentFlyout, object parentView, object origObject)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            this.parentView = parentView;
            DataContext = this.data;
            this.origObject = origObject;
            // The cast gives null unless the parent is a MonthDayPopup, and then only the flyout
            // is hidden on close.
            parentPopupToClose = parentView as MonthDayPopup;
            InitializeComponent();
        }
        
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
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

        private async void appBar_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                switch (button.Name)
                {
                    // View passes false to OpenCalendarItem and edit passes true; both close the
                    // flyout and the parent popup first.
                    case "appBarView":
                        CloseFlyoutPopup(true);
                        data.OpenCalendarItem(false);
                        break;
                    case "appBarEdit":
                        CloseFlyoutPopup(true);
                        data.OpenCalendarItem(true);
                        break;
                    case "appBarDelete":
                        // Only the flyout is hidden here, so a parent day popup stays open while
                        // the confirmation is shown. The warning is anchored to origObject, takes
                        // localized texts with "Are you sure?", "Delete" and "Cancel" as defaults,
                        // and gets processDelete as its handler.
                        CloseFlyoutPopup(false);
                        await new TortenexWarning(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), processDelete).Show(origObject);
                        break;
                }
            }
        }

        private void processDelete(object sender, RoutedEventArgs e)
        {
            // The first matching type among WeekView, MonthControl and MonthDayPopup receives the
            // deletion. Any other parent type deletes nothing.
            if (parentView is WeekView) ((WeekView)parentView).DeleteCalendarItem(data, true);
            else if (parentView is MonthControl) ((MonthControl)parentView).DeleteCalendarItem(data, true);
            else if (parentView is MonthDayPopup) ((MonthDayPopup)parentView).DeleteCalendarItem(data, true);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other close paths, this hides only the flyout and leaves a parent popup
            // open.
            parentFlyout.Hide();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The origin is either a Button itself, or a MonthViewDayItem whose first visual child
            // is a Button. Other origins are left unchanged.
            Button button = origObject as Button;
            if (button != null) button.Background = data.CategoryColorBrushSelectedState;
            else
            {
                MonthViewDayItem item = origObject as MonthViewDayItem;
                if( item != null )
                {
                    Button button2 = VisualTreeHelper.GetChild(item, 0) as Button;
                    if( button2 != null ) button2.Background = data.CategoryColorBrushSelectedState;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // This restores the normal category brush on the same element, so the highlight lasts
            // only while this control is loaded.
            Button button = origObject as Button;
            if (button != null) button.Background = data.CategoryColorBrush;
            else
            {
                MonthViewDayItem item = origObject as MonthViewDayItem;
                if (item != null)
                {
                    Button button2 = VisualTreeHelper.GetChild(item, 0) as Button;
                    if (button2 != null) button2.Background = data.CategoryColorBrush;
                }
            }
        }
    }
}
