/*
 * Flyout content for picking a call cycle to apply to one day. Tapping a list item stores the
 * tapped button and sets SelectedCallCycleData on the view model. When the view model then raises
 * PropertyChanged for SelectedCallCycleDay, the flyout is closed through ParentCtrl and the cycle
 * is applied to ParentCtrl.Date. The view model's VMScheduler comes from this control's
 * DataContext when it loads. The tapped button stays highlighted while the inner list is loaded.
 */
using System.ComponentModel;
using Windows.Foundation;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Settings;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class ApplyCallCycleWeekFlyout : UserControl
    {
        /// <summary>
        /// Owning day control. It must be set before any tap or view model change, because both
        /// closing the flyout and the target date go through it.
        /// </summary>
        public WeekDay ParentCtrl { get; set; }

        private Button _placementTarget;

        public string LABEL_CANCEL
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }

        public string LABEL_APPLY_CALL_CYCLES
        {
            get { return SchedulerInfo.LABEL_APPLY_CALL_CYCLE; }
        }

        /// <summary>
        /// Created once per control; its PropertyChanged event drives the apply step.
        /// </summary>
        public VMApplyCallCycle VMApplyCallCycle { get; } = new VMApplyCallCycle();

        public ApplyCallCycleWeekFlyout()
        {
            this.InitializeComponent();

            this.callCycleListView.DataContext = this.VMApplyCallCycle;

            VMApplyCallCycle.PropertyChanged += OnApplyCallCycleWeek_PropertyChanged;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Becomes null when the DataContext is not a VMScheduler.
            this.VMApplyCallCycle.VMScheduler = this.DataContext as VMScheduler;
        }

        private void OnApplyCallCycleWeek_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The flyout is closed first, then the cycle is applied to the parent day's date.
            if (e.PropertyName == "SelectedCallCycleDay")
            {
                ParentCtrl.CloseApplyCallCycleFlyout();
                VMApplyCallCycle.ApplyCallCycleDayData(ParentCtrl.Date); // Apply Call Cycle for the selected date
            }

        }
        private void CancelButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            ParentCtrl.CloseApplyCallCycleFlyout();
        }

        private void CallCycleWeekItem_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Records the tapped button so the list load and unload handlers can highlight it and
            // reset it later.
            if (callCycleListView.DataContext is VMApplyCallCycle applyCallCycle && sender is Button button)
            {
                _placementTarget = button;
                applyCallCycle.SelectedCallCycleData = _placementTarget.DataContext as GenLookupData;
            }
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects a prior tap to have set _placementTarget, since it is read here without a
            // check.
            _placementTarget.Background = Application.Current.Resources["Pointover_Blue"] as SolidColorBrush;

            if (sender is ListView lv)
            {
                // Points the loaded list at the same view model that callCycleListView uses.
                lv.DataContext = VMApplyCallCycle;
            }
        }

        private void ListView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the highlight set in ListView_Loaded.
            _placementTarget.Background = new SolidColorBrush(Colors.Transparent);
        }
    }
}
