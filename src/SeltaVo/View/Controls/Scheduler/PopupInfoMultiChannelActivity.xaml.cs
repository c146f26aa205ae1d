using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.CLM;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.MySchedule;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using SeltaVo.ViewModel.Common;

namespace SeltaVo.View.Controls.Scheduler
{
    /// <summary>
    /// Create a multi channel activity popup with the activity details, select call and select account buttons,
    /// and a delete button. Delete button will pop out a confirmation popup, then delete
    /// the multi channel activity if confirmed.
    /// </summary>
    public sealed partial class PopupInfoMultiChannelActivity : UserControl
    {
        private object _parentView;
        private ViewModel.MySchedule.VMCalendarItem _data;
        private Flyout _parentFlyout = null;
        private object _origObject;
        /// <summary>
        /// Only call items on the same day as this activity; empty rather than null when the parent
        /// view is not a known type.
        /// </summary>
        private List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> _currentDayCalendarItems;

        public PopupInfoMultiChannelActivity(ViewModel.MySchedule.VMCalendarItem data, Flyout parentFlyout, object parentView, object origObject)
        {
            _data = data;
            _parentFlyout = parentFlyout;
            _parentView = parentView;
            this.DataContext = _data; /* set the data context so we can use x:bind for main sections of xaml */
            _origObject = origObject;
            this.InitializeComponent();

            // Needs _parentView and _data, both assigned above, and must run before the button
            // visibility is computed.
            _currentDayCalendarItems = getCurrentDayCalendarItems();

            // True when the activity's owner is not the logged-in user; such users can only view,
            // not select or discard.
            bool isForApprover = data != null && data.MultiChannelActivityData != null && data.MultiChannelActivityData.ownerid__v != SeltaVo.Model.MUser.LoginUser.id;

            //hide select call button if no unsubmitted call on this day or the activity belongs to another user
            btnSelectCall.Visibility = (_currentDayCalendarItems == null || 
                                       _currentDayCalendarItems.Where(x => !x.CallData.IsSubmitted()).Count() <= 0 || 
                                       isForApprover) ? 
                Visibility.Collapsed : Visibility.Visible;

            // Account selection and discard are owner-only actions.
            if (isForApprover)
            {
                btnSelectAcct.Visibility = appBarDelete.Visibility = Visibility.Collapsed;
            }
        }

        // Delete button for multi channel activity clicked
        private void appBarDelete_Click(object sender, RoutedEventArgs e)
        {
            string message = MessageManager.getMessageCatalogWithDefault("DISCARD_CONFIRMATION", MessageCatalogConstants.MSG_CAT_CLM,
                "This will delete the unassigned presentation");
            string deleteButtonText = MessageManager.getMessageCatalogWithDefault("CLM_EXIT_DISCARD_ACTION", MessageCatalogConstants.MSG_CAT_CLM,
            "Discard");
            string cancelButtonText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON,
            "Cancel");

            TortenexWarning warning = new TortenexWarning(message, deleteButtonText, cancelButtonText, (s, args) =>
            {
                // The calendar is updated only when the saved-for-later flag is cleared
                // successfully; on failure the flyout stays open.
                if (VMCLM.UpdateMultiChannelActivitySavedForLaterfield(_data.ItemData as MMultiChannelActivity, false, null))
                {
                    // Each host view keeps its own item list, so the item is removed through
                    // whichever view opened this popup; an unknown host removes nothing but still
                    // hides the flyout.
                    if (_parentView is WeekView)
                    {
                        ((WeekView)_parentView).DeleteCalendarItem(_data, false);
                    }
                    else if (_parentView is MonthControl)  /* month view */
                    {
                        ((MonthControl)_parentView).DeleteCalendarItem(_data, false);
                    }
                    else if (_parentView is MonthDayPopup) /* final popup day view */
                    {
                        ((MonthDayPopup)_parentView).DeleteCalendarItem(_data, false);
                    }
                    _parentFlyout.Hide();
                }
            }, null);
            warning.Show(sender, PlacementMode.Top);
        }

        private void btnSelectCall_Click(object sender, RoutedEventArgs e)
        {
            // A full-window popup on the app root rather than a flyout, so the selection list is
            // not clipped to the calendar.
            Popup popup = new Popup();
            popup.XamlRoot = App.XamlRoot;
            popup.VerticalAlignment = VerticalAlignment.Stretch;
            popup.HorizontalAlignment = HorizontalAlignment.Stretch;
            popup.VerticalOffset = 0;
            popup.HorizontalOffset = 0;
            // The select-call popup receives the flyout so it can close it after a selection; the
            // parent is passed as UserControl and is null for other host types.
            popup.Child = new PopupMultiChannelActivitySelectCall(popup
                , _data
                , _currentDayCalendarItems
                , _parentView as UserControl
                , _parentFlyout
            );

            //show the popup
            popup.IsOpen = true;
        }

        private List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> getCurrentDayCalendarItems()
        {
            List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> calendarItems = new List<ViewModel.MySchedule.VMCalendarItem>();

            List<SeltaVo.ViewModel.MySchedule.VMCalendarItem> results = null;
            if (_parentView is WeekView)
            {
                // Week and month views supply every item they hold; the day popup supplies only
                // its own day.
                results = (_parentView as WeekView).VMScheduler.Items.ToList();
            }
            else if (_parentView is MonthControl)
            {
                results = (_parentView as MonthControl).VmSchedule.Items.ToList();
            }
            else if (_parentView is MonthDayPopup)
            {
                results = (_parentView as MonthDayPopup).Data.DayData.ToList();
            }

            if (results != null)
            {
                foreach (SeltaVo.ViewModel.MySchedule.VMCalendarItem result in results)
                {
                    // Only call items are candidates for attaching the activity.
                    if (result.ItemType == SeltaVo.ViewModel.MySchedule.EnumCalendarDataType.call2__v)
                    {
                        // Compares the whole date, so the same day of another year does not match.
                        if (_data.CurrentDate.Date.Equals(result.CurrentDate.Date))
                        {
                            calendarItems.Add(result);
                        }
                    }
                }
            }
            return calendarItems;
        }

        private void btnSelectAcct_Click(object sender, RoutedEventArgs e)
        {
            VMultiChannelActivitySelectAccount vmultiChannelActivitySelectAccount = new VMultiChannelActivitySelectAccount(_data, _parentFlyout, _parentView as UserControl);
            vmultiChannelActivitySelectAccount.Show();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Unloaded restore the same object, so the selected colour set here is
            // reverted when the popup closes.
            Button origButton = this._origObject as Button;

            if ( origButton != null )
            {
                /* the origButton will be the fake day date button on the monthview. Make it appear selected. This is
                 * necessary because our popPopup has an isopen=true and de-selects the clicked day on the calendar */
                origButton.Background = this._data.CategoryColorBrushSelectedState;
            }
            else
            {
                /* The origObject was not a regular button. Check if it is a MonthViewDayItem (then find the first
                 * button and select it). If not do nothing */
                MonthViewDayItem monthViewDayItem = this._origObject as MonthViewDayItem;

                if (monthViewDayItem != null)
                {
                    // The day item's first visual child is expected to be its button; any other
                    // child is left unchanged.
                    Button fakeButton = VisualTreeHelper.GetChild(monthViewDayItem, 0) as Button;

                    if (fakeButton != null)
                    {
                        fakeButton.Background = this._data.CategoryColorBrushSelectedState;
                    }
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Reverts the highlight applied in UserControl_Loaded.
            Button origButton = this._origObject as Button;

            if ( origButton != null )
            {
                /* the origButton will be the fake day date button on the monthview. Make it appear no not selected. This is
                 * necessary because our popPopup has an isopen=true and de-selects the clicked day on the calendar.  The
                 * on creation MonthViewDayItem bindings don't properly update to reselect the day so we do it manually
                 * onunload. */
                origButton.Background = this._data.CategoryColorBrush;
            }
            else
            {
                MonthViewDayItem monthViewDayItem = this._origObject as MonthViewDayItem;

                if (monthViewDayItem != null)
                {
                    Button fakeButton = VisualTreeHelper.GetChild(monthViewDayItem, 0) as Button;

                    if (fakeButton != null)
                    {
                        fakeButton.Background = this._data.CategoryColorBrush;
                    }
                }
            }
        }
    }
}
