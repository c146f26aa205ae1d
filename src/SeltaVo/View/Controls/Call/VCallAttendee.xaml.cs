/*
 * Shows a call report's attendees. After loading its XAML, it picks item templates for the account
 * and user attendee lists by whether the report's group is unique. It then binds the control to a
 * new attendee view model built from that report.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallAttendee : UserControl
    {

       
        public VCallAttendee(VMCallReport callData)
        {
            this.InitializeComponent();

            if (callData.IsGroupUnique)
            {
                // Unique-group templates come from this control's own resources, while the other
                // case uses app-wide resources. The as cast yields null for a missing or
                // non-template entry.
                this.AttendeeList.ItemTemplate = this.Resources["SelectedAttendeeUnique"] as Microsoft.UI.Xaml.DataTemplate;
                this.AttendeeUserList.ItemTemplate = this.Resources["SelectedUserUnique"] as Microsoft.UI.Xaml.DataTemplate;
            }
            else
            {
                this.AttendeeList.ItemTemplate = Application.Current.Resources["SelectedAccountAttendee"] as Microsoft.UI.Xaml.DataTemplate;
                this.AttendeeUserList.ItemTemplate = Application.Current.Resources["SelectedUserAttendee"] as Microsoft.UI.Xaml.DataTemplate;
            }
                

            this.DataContext = new VMCallAttendees(callData);
        }
    }
}
