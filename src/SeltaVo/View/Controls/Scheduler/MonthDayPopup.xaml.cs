/*
 * Shows a full-window popup that lists every item of one month day, with one MonthViewDayItem for
 * each entry of the shared MonthDayHeaderData. Item controls and info views are given this
 * instance, and its public methods open type-specific info flyouts and delete or remove items.
 * Each removal updates the list and the panel at once and is recorded in DataDeleted or
 * DataRemoved, which the opener reads when the Popup closes. As an ISchedulerView, it lets a
 * caller anchor a flyout through ShowPopup and dismiss it through HidePopup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class MonthDayPopup : UserControl, ISchedulerView
    {
        public object ParentView { get; set; }

        /// <summary>
        /// The Popup hosting this control; both close paths end the popup by setting its IsOpen to
        /// false.
        /// </summary>
        public Popup _parentPopup;
        public MonthDayHeaderData Data { get; private set; }

        /// <summary>
        /// Items whose deletion was confirmed; the opener passes them on with true.
        /// </summary>
        public List<VMCalendarItem> DataDeleted { get; private set; } = new List<VMCalendarItem>();
        /// <summary>
        /// Items taken off the view without deleting them; passed on with false.
        /// </summary>
        public List<VMCalendarItem> DataRemoved { get; private set; } = new List<VMCalendarItem>();
        /// <summary>
        /// When true, the opener ignores DataDeleted and DataRemoved on close.
        /// </summary>
        public bool forcedClose = false;

        /// <summary>
        /// The flyout opened by ShowPopup; it is cleared when that flyout closes or is hidden, so
        /// it refers only to the one currently open.
        /// </summary>
        private Flyout _flyout;

        /// <summary>
        /// A single flyout reused by every ShowCalendarPopupAsync call, with its content replaced
        /// each time.
        /// </summary>
        private Flyout myFlyout = ViewUtils.GetTortenexFlyout();

        public MonthDayPopup(object parentView, Popup callerPopup, MonthDayHeaderData data)
        {
            this.InitializeComponent();
            this.Data = data;
            this.DataContext = Data;
            this.ParentView = parentView;
            // The control covers the whole window and the content panel takes 68% by 56% of it;
            // for example, a 1000x800 window gives a 680x448 panel.
            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;
            ContentPanel.Width = 0.68 * App.Window.Bounds.Width;
            ContentPanel.Height = 0.56 * App.Window.Bounds.Height;
            _parentPopup = callerPopup;
        }

        public static FrameworkElement GetMonthDayPopup(object parentView, Popup callerPopup, MonthDayHeaderData data)
        {
            return new MonthDayPopup(parentView, callerPopup, data);
        }

        /// <summary>
        /// The close text is looked up in the message catalog with "Close" as the fallback, and the
        /// list is built once the control has loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Button text value
            string closeText = MessageManager.getMessageCatalogWithDefault("CLOSE", MessageCatalogConstants.MSG_CAT_COMMON, "Close");
            btnClose.Content = closeText;
            AutomationProperties.SetName(btnClose, closeText);
            RefreshDisplay();
        }

        public void ClosePopup()
        {
            _parentPopup.IsOpen = false;
        }

        public void AddItem(UIElement elem)
        {
            ItemPanel.Children.Add(elem);
        }

        /// <summary>
        /// The list is rebuilt from scratch: all children are discarded and one control is made per
        /// DayData entry, with no MaxVisibleItems limit.
        /// </summary>
        public void RefreshDisplay(bool forceRefresh = false)
        {
            ItemPanel.Children.Clear();

            foreach (VMCalendarItem item in Data.DayData)
            {
                MonthViewDayItem newItem = MonthViewDayItem.GetControl(item, this, Data.HeaderDate);
                this.AddItem(newItem);
            }
        }

        /// <summary>
        /// Deletes a calendar item from the view after confirming that the user wants to delete the item
        /// </summary>
        /// <param name="item">The data item that is bound to the calendar item that should be deleted</param>
        /// <returns>If the deletion was confirmed and completed, return true. Return false otherwise.</returns>
        public async Task<bool> DeleteCalendarItemAsync(VMCalendarItem item)
        {
            // If the user declines, the list, the panel and both record lists stay untouched and
            // false is returned.
            bool confirmed = await ServiceLocator.Current.GetInstance<IDialogServiceMySchedule>().ShowDeleteCallReportConfirmationDialog();
            if (confirmed)
            {
                // The default deleteFromDB is used, so a confirmed delete lands in DataDeleted.
                DeleteCalendarItem(item);
            }
            return confirmed;
        }

        public void DeleteCalendarItem(VMCalendarItem item, bool deleteFromDB = true)
        {
            // The item leaves the shared list first, even if no matching control is found below.
            Data.DayData.Remove(item);

            UIElement removee = null;
            // Controls are matched by Equals on their bound VMCalendarItem, stopping at the first
            // match.
            foreach (MonthViewDayItem childItem in ItemPanel.Children)
            {
                if (childItem is UserControl && childItem.Data.Data.Equals(item))
                {
                    removee = childItem;
                    break;
                }
            }

            // An item is recorded only when its control was found and removed, so an item with no
            // control on screen leaves the list but is never reported to the opener.
            if (removee != null)
            {
                ItemPanel.Children.Remove(removee);
                if (deleteFromDB)
                {
                    DataDeleted.Add(item);
                }
                else
                {
                    DataRemoved.Add(item);
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            _parentPopup.IsOpen = false;
        }

        #region modified CalendarItemBasePopup

        /// <summary>
        /// Returns without showing anything when the control has no data, the item is null, or
        /// SchedulerInfo validation fails.
        /// </summary>
        public async Task ShowCalendarPopupAsync(MonthViewDayItem monthItem)
        {
            if (monthItem.Data == null)
            {
                return;
            }

            VMCalendarItem itemData = monthItem.Data.Data;
            if (itemData == null)
            {
                return;
            }

            if (!await SchedulerInfo.ValidateCalendarItemAsync(itemData))
            {
                return;
            }

            // Content is cleared first, so an item type with no branch below leaves it null and no
            // flyout is shown.
            myFlyout.Content = null;

            if (itemData.ItemType == EnumCalendarDataType.call2__v)
            {
                myFlyout.Content = new PopupInfoCall(itemData, this, monthItem, myFlyout);
            }
            else if (itemData.ItemType == EnumCalendarDataType.time_off_territory__v)
            {
                myFlyout.Content = new PopupInfoToT(itemData, myFlyout, this, monthItem);
            }
            else if (itemData.ItemType == EnumCalendarDataType.external_calendar_event__v)
            {
                myFlyout.Content = new PopupInfoExternal(itemData, myFlyout, this, monthItem);
            }
            else if (itemData.ItemType == EnumCalendarDataType.medical_event__v)
            {
                myFlyout.Content = new PopupInfoMedicalEvent(itemData, myFlyout, this, monthItem);
            }
            else if (itemData.ItemType == EnumCalendarDataType.sent_email__v)
            {
                myFlyout.Content = new PopupInfoSentEmail(itemData, myFlyout, this, monthItem);
            }
            else if (itemData.ItemType == EnumCalendarDataType.medical_inquiry__v)
            {
                myFlyout.Content = new PopupInfoMedInq(itemData, myFlyout, this, monthItem);
            }
            else if (itemData.ItemType == EnumCalendarDataType.multichannel_activity__v)
            {
                myFlyout.Content = new PopupInfoMultiChannelActivity(itemData, myFlyout, this, monthItem);
            }

            if (myFlyout.Content != null)
            {
                // The shared flyout is attached to the tapped item so it opens anchored to it.
                FlyoutBase.SetAttachedFlyout(monthItem, myFlyout);
                FlyoutBase.ShowAttachedFlyout(monthItem);
            }
        }

        /// <summary>
        /// Shows the calendar item popup
        /// </summary>
        /// <param name="placementTarget">Element the popup will be anchored to</param>
        /// <param name="popup">The Popup that will be displayed</param>
        public void ShowPopup(FrameworkElement placementTarget, UserControl popup, FlyoutPlacementMode flyoutPlacementMode = FlyoutPlacementMode.Right)
        {
            if (popup == null)
            {
                return;
            }

            // Each call gets a fresh flyout; its Closing handler is added here and removed again
            // by FlyoutClosing.
            _flyout = ViewUtils.GetTortenexFlyout();
            _flyout.Content = popup;
            _flyout.Placement = flyoutPlacementMode;
            _flyout.Closing += FlyoutClosing;

            FlyoutBase.SetAttachedFlyout(placementTarget, _flyout);
            FlyoutBase.ShowAttachedFlyout(placementTarget);
        }

        private void FlyoutClosing(FlyoutBase sender, FlyoutBaseClosingEventArgs args)
        {
            sender.Closing -= FlyoutClosing;
            // The field is cleared only when the closing flyout is the current one, so an older
            // flyout closing late does not drop the reference to a newer one.
            if (ReferenceEquals(_flyout, sender))
            {
                _flyout = null;
            }
        }

        void ISchedulerView.HidePopup()
        {
            // Only the ShowPopup flyout is hidden, not the shared one used by
            // ShowCalendarPopupAsync.
            _flyout?.Hide();
            _flyout = null;
        }

        #endregion
    }
}
