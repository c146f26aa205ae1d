#pragma warning disable CS0108 // warning CS0108: 'member' hides inherited member 'member'. Use the new keyword if hiding was intended.
#pragma warning disable CS0169 // warning CS0169: The field 'member' is never used
#pragma warning disable CS0414 // warning CS0414: The field 'field' see below is assigned but its value is never used  
#pragma warning disable CS0649 // warning CS0649: Field 'member' is never assigned to, and will always have its default value 'value'
#pragma warning disable CS0660 // warning CS0660: 'type' defines operator == or operator != but does not override Object.Equals(object o)
#pragma warning disable CS0661 // warning CS0661: 'type' defines operator == or operator != but does not override Object.GetHashCode()
#pragma warning disable CS0628 // warning CS0628: new protected member declared in sealed type
#pragma warning disable CS1998 // warning CS1998: This async method lacks 'await' operators and will run synchronously
#pragma warning disable CA2007 // CA2007: Consider calling ConfigureAwait on the awaited task

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupInfoMedicalEvent :
        global::Microsoft.UI.Xaml.Controls.UserControl
    {



        private object parentView;

        private SeltaVo.ViewModel.MySchedule.VMCalendarItem data;

        private Microsoft.UI.Xaml.Controls.Flyout parentFlyout;

        private object origObject;

        private MonthDayPopup parentPopupToClose;


        public PopupInfoMedicalEvent(SeltaVo.ViewModel.MySchedule.VMCalendarItem data, Microsoft.UI.Xaml.Controls.Flyout parentFlyout, object parentView, object origObject)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            this.parentView = parentView;
            this.DataContext = this.data;
            this.origObject = origObject;

            this.parentPopupToClose = parentView as MonthDayPopup;

            this.InitializeComponent();

        }

        private void CloseFlyoutPopup(bool attemptCloseParentPopup)
        {

            this.parentFlyout.Hide();

            if (attemptCloseParentPopup && this.parentPopupToClose != null)
            {
                this.parentPopupToClose.forcedClose = true;
                this.parentPopupToClose.ClosePopup();
            }
        }

        private async void appBar_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {

            if (this.data.IsDataMedicalEvent == false) { return; }

            global::Microsoft.UI.Xaml.Controls.Button senderButton = sender as global::Microsoft.UI.Xaml.Controls.Button;

            if (senderButton != null)
            {
                switch (senderButton.Name)
                {


                    case "appBarView":
                        {
                            this.CloseFlyoutPopup(true);
                            this.data.OpenCalendarItem(false);
                            break;
                        }
                    case "appBarEdit":
                        {
                            this.CloseFlyoutPopup(true);
                            this.data.OpenCalendarItem(true);
                            break;
                        }
                    case "appBarDelete":
                        {
                            this.CloseFlyoutPopup(false);
                            TortenexWarning warningWindow = new TortenexWarning(SeltaVo.Settings.MessageManager.getMessageCatalog(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT), SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DELETE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Delete"), SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), processDelete, null);
                            await warningWindow.Show(this.origObject);
                            break;
                        }
                    case "appBarRecordCall":
                        {
                            this.CloseFlyoutPopup(true);
                            this.data.MedicalEventRecordACall();
                            break;
                        }
                }
            }
        }

        private void processDelete(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (this.parentView is WeekView)
            {
                ((WeekView)this.parentView).DeleteCalendarItem(this.data, true);
            }
            else if (this.parentView is MonthControl)
            {
                ((MonthControl)this.parentView).DeleteCalendarItem(this.data, true);
            }
            else if (this.parentView is MonthDayPopup)
            {
                ((MonthDayPopup)this.parentView).DeleteCalendarItem(this.data, true);
            }
        }

        private void ShowCallAccountInfoPopup()
        {
            //do not open popup if account is not in my territory
            if (!this.data.IsCalendarItemAccountInTerritory) { return; }

            PopupMedicalEventUserAccount popupAction = new PopupMedicalEventUserAccount(this.data, null, this.parentView as ISchedulerView, AccountInfoGrid);
            (this.parentView as ISchedulerView).ShowPopup(AccountInfoGrid, popupAction, FlyoutPlacementMode.Right);
        }

        private void CloseButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this.parentFlyout.Hide();
        }

        private void UserControl_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Button origButton = this.origObject as Button;
            if (origButton != null)
            {
                origButton.Background = this.data.CategoryColorBrushSelectedState;

            }
            else
            {
                MonthViewDayItem origTile = this.origObject as MonthViewDayItem;
                if (origTile != null && VisualTreeHelper.GetChild(origTile, 0) is Button tileBtn)
                {
                    tileBtn.Background = this.data.CategoryColorBrushSelectedState;
                }
            }
        }

        private void UserControl_Unloaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Button origButton = this.origObject as Button;
            if (origButton != null)
            {
                origButton.Background = this.data.CategoryColorBrush;

            }
            else
            {
                MonthViewDayItem origTile = this.origObject as MonthViewDayItem;
                if (origTile != null && VisualTreeHelper.GetChild(origTile, 0) is Button tileBtn)
                {
                    tileBtn.Background = this.data.CategoryColorBrush;
                }
            }
        }
    }
}

#pragma warning restore CS0108
#pragma warning restore CS0169
#pragma warning restore CS0414
#pragma warning restore CS0649
#pragma warning restore CS0660
#pragma warning restore CS0661
#pragma warning restore CS0628
#pragma warning restore CS1998
#pragma warning restore CA2007
