/*
 * Shows a call-cycle calendar item as a card inside a flyout, with its bindings resolving against
 * a VMCalendarItem. The constructor stores the surrounding context and refreshes the item's parent
 * account before the XAML content is built. It also wires the delete button to close the flyout
 * and then run the supplied handler. While the card is loaded, it shows the item's time range and
 * highlights the button it is placed on. It restores that button's colour when the card unloads.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using System;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Localization;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupInfoCallCycle : UserControl
    {
        /// <summary>
        /// The item shown by this card; it is also the DataContext, so XAML bindings read from it.
        /// </summary>
        private VMCalendarItem data;
        public VMCalendarItem Data { get { return data; } }
        private ObservableCollection<MyKeyValue> listDurations = new ObservableCollection<MyKeyValue>();
        private Flyout parentFlyout;
        private ISchedulerView parentView;
        private FrameworkElement placementTarget;
        /// <summary>
        /// Kept with the other constructor arguments so Clone can rebuild an identical card.
        /// </summary>
        private RoutedEventHandler deleteAction;

        public PopupInfoCallCycle(
            VMCalendarItem data,
            ISchedulerView parentView,
            FrameworkElement placementTarget,
            Flyout parentFlyout,
            RoutedEventHandler action
        )
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            DataContext = this.data;
            this.parentView = parentView;
            this.placementTarget = placementTarget;
            this.deleteAction = action;

            // Runs before InitializeComponent, so the account data is refreshed before the XAML
            // content is created.
            data.UpdatePreferredOrPrimaryParentAccount();

            this.InitializeComponent();
            // The flyout is hidden first, so the card is closed before the caller's delete handler
            // runs.
            appBarDelete.Click += (s, e) =>
            {
                parentFlyout.Hide();
                action(this, e);
            };
        }

        private void ShowCallAccountInfoPopup()
        {
            // Items whose account is outside the territory open no account popup.
            if (!data.IsCalendarItemAccountInTerritory)
            {
                return;
            }

            // The account popup receives a fresh card built from the same arguments rather than
            // this instance.
            PopupCallAccountInfo popup = new PopupCallAccountInfo(data, Clone(), parentView, CycleAccountInfoGrid);
            parentView.ShowPopup(CycleAccountInfoGrid, popup, FlyoutPlacementMode.Right);
        }

        private PopupInfoCallCycle Clone()
        {
            // Passes the same delete action, so the copy's delete button behaves like this card's.
            return new PopupInfoCallCycle(data, parentView, placementTarget, parentFlyout, deleteAction);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The duration defaults to 30 minutes, and a stored value replaces it only when it is
            // above 30. For example, null, 20 and 30 all give 30, while 45 gives 45.
            int duration = 30;
            if (data.CallCycleData.duration__v != null)
            {
                if (data.CallCycleData.duration__v != null && data.CallCycleData.duration__v > 30)
                {
                    duration = (int)data.CallCycleData.duration__v;
                }
            }
            labelCyclePeriodTime.Text = GetCyclePeriodTime(duration);
            // Only a Button target changes its background; any other element type is left as it
            // is.
            if (placementTarget as Button != null)
            {
                (placementTarget as Button).Background = data.CategoryColorBrushSelectedState;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the highlight from UserControl_Loaded by restoring the normal category brush.
            if (placementTarget as Button != null)
            {
                (placementTarget as Button).Background = data.CategoryColorBrush;
            }
        }

        private string GetCyclePeriodTime(int duration)
        {
            // Applies the same 30-minute floor as UserControl_Loaded, so direct callers cannot get
            // a shorter range.
            if(duration < 30)
            {
                duration = 30;
            }
            // The end time may fall on the next day, but the label shows only times. For example,
            // a start of 23:45 plus 30 minutes reads "23:45 - 00:15" in a 24-hour culture.
            DateTime EndTime = data.StartTime.AddMinutes(duration);
            return LocalizationUtils.DateToString(data.StartTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern) + " - " + LocalizationUtils.DateToString(EndTime, LocalizationUtils.Culture.DateTimeFormat.ShortTimePattern);
        }
    }
}
