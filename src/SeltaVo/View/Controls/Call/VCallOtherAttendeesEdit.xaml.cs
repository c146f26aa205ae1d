/*
 * Editable attendee view. The constructor wraps the call report in a new VMCallOtherAttendees and
 * makes it the DataContext for the XAML bindings; unlike the display control, no column widths are
 * set in code.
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
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallOtherAttendeesEdit : UserControl
    {
        private VMCallOtherAttendees _callOtherAttendeesVM;
        
        public VCallOtherAttendeesEdit(VMCallReport callReport)
        {
            this.InitializeComponent();
            _callOtherAttendeesVM = new VMCallOtherAttendees(callReport);
            this.DataContext = _callOtherAttendeesVM;
        }
    }
}
