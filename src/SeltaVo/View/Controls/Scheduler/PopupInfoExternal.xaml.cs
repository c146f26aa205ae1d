/*
 * Shows an external calendar item as a card, with its XAML bindings reading from the given
 * VMCalendarItem. The constructor stores the flyout, the parent view and an original object in
 * fields.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupInfoExternal : UserControl
    {
        private object _parentView;
        private VMCalendarItem _data;
        private Flyout _parentFlyout;
        private object _origObject;

        public PopupInfoExternal(
            VMCalendarItem data,
            Flyout parentFlyout,
            object parentView,
            object origObject
            )
        {
            this._data = data;
            this._parentFlyout = parentFlyout;
            this._parentView = parentView;
            _origObject = origObject;
            // Set before InitializeComponent, so the XAML content's bindings read from the
            // calendar item.
            this.DataContext = data;
            this.InitializeComponent();
        }
    }
}
