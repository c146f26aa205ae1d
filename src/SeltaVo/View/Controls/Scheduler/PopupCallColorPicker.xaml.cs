/*
 * Shows a color picker popup for one calendar item. The constructor stores the item, its parent
 * control, the scheduler view and the anchor element, then runs the item's show-color-picker
 * command. GoBack hides the picker and reopens the parent control beside the same anchor.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupCallColorPicker : UserControl
    {
        private VMCalendarItem _data;
        private UserControl _parentControl;
        private ISchedulerView _parentView;
        private FrameworkElement _placementTarget;

        public PopupCallColorPicker(VMCalendarItem data, UserControl parentControl, ISchedulerView parentView, FrameworkElement placementTarget)
        {
            _data = data;
            _parentControl = parentControl;
            _parentView = parentView;
            _placementTarget = placementTarget;
            // Runs before InitializeComponent builds the control's elements.
            _data.ExecuteShowColorPickerCommand();
            InitializeComponent();
        }

        private void GoBack()
        {
            _data.IsColorPickerVisible = false;
            // Reopens the parent control to the right of the stored anchor element.
            _parentView.ShowPopup(_placementTarget, _parentControl, FlyoutPlacementMode.Right);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_data != null)
            {
                // Unloading also clears the flag, so the picker is hidden even when the popup
                // closes without GoBack.
                _data.IsColorPickerVisible = false;
            }
        }
    }
}
