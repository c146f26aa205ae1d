/*
 * Code-behind for a round button control showing a calendar item's attendee count. It keeps the
 * calendar item passed in at construction. It stops taps on the button from reaching parent
 * elements. It picks a compact or normal application button style from the UseCompactMode flag.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class CallAttendeeCount : UserControl
    {
        /// <summary>
        /// Calendar item handed in by the constructor; it is assigned before InitializeComponent
        /// runs.
        /// </summary>
        VMCalendarItem _data;

        public bool UseCompactMode { get; set; }


        public CallAttendeeCount(VMCalendarItem data)
        {
            _data = data;

            this.InitializeComponent();
        }


        private void AttendeeCountBtn_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Prevent event from propagating to parent elements for e.g. from showing "Edit Call" dialog
            e.Handled = true;
        }
        
        /// <summary>
        /// Evaluated on every read, so it reflects UseCompactMode at that moment; the "as" cast
        /// yields null if the resource is not a Style.
        /// </summary>
        public Style ButtonStyle =>
            UseCompactMode ?
                Application.Current.Resources["SunriseRoundButtonStyle_Compact"] as Style :
                Application.Current.Resources["SunriseRoundButtonStyle"] as Style;
    }


}
