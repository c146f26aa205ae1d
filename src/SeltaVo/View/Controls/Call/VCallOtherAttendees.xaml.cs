/*
 * Shows the other attendees of a call report, bound to a VMCallOtherAttendees built from that
 * report. On Loaded, the width of the attendee list border is split between a left column and the
 * rest, with the same width given to the matching header part so the header and body line up. Each
 * left-column row writes its rendered height back to its OtherAttendee item.
 */
using SeltaVo.ViewModel.Call;
using Microsoft.UI.Xaml;

using Microsoft.UI.Xaml.Controls;

using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;

using System.Reactive.Disposables;
using ReactiveUI;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallOtherAttendees : UserControl
    {
        private VMCallOtherAttendees _callOtherAttendeesVM;

        public VCallOtherAttendees(VMCallReport callReport)
        {
            this.InitializeComponent();
            _callOtherAttendeesVM = new VMCallOtherAttendees(callReport);
            this.DataContext = _callOtherAttendeesVM;
        }

        /// <summary>
        /// Widths are computed once from ActualWidth at load time; a later resize does not
        /// recompute them here.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_callOtherAttendeesVM.IncurredExpenseInASF)
            {
                // Example: with a 400-pixel border, the left header and column get 100 and the
                // rest gets 300. The other branch gives 132 and 268.
                OtherAttendeesTopLeftHeaderGrid.Width = OtherAttendeesLeft.Width = OtherAttendeesListBorder.ActualWidth * 0.25;
                OtherAttendeesTopHeaderGrid.Width = OtherAttendeesRest.Width = OtherAttendeesListBorder.ActualWidth * 0.75;

            }
            else
            {
                OtherAttendeesTopLeftHeaderGrid.Width = OtherAttendeesLeft.Width = OtherAttendeesListBorder.ActualWidth * 0.33;
                OtherAttendeesTopHeaderGrid.Width = OtherAttendeesRest.Width = OtherAttendeesListBorder.ActualWidth * 0.67;
            }
        }

        private void OtherAttendeeLeftRowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var element = sender as Grid;
            if (element == null) return;
            // Rows whose DataContext is not an OtherAttendee are ignored.
            if (!(element.DataContext is OtherAttendee data)) return;
            // Every size change overwrites RowHeight with the row's current measured height.
            data.RowHeight = element.ActualHeight;
        }
    }
}
