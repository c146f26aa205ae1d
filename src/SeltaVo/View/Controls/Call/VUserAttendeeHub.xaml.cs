/*
 * Code-behind for the user attendee hub. Remove, search and item-click events are forwarded to the
 * VMUserAttendeeHub found in DataContext, and each forward is skipped when DataContext is not that
 * type. The Done and cancel commands are built in the Loaded handler, because that is when the
 * model is read from DataContext. Done first commits through OnUserAttendeesDoneButtonClicked,
 * then notifies the parent. Both commands close the hosting Popup.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VUserAttendeeHub
    {
        public VUserAttendeeHub()
        {
            this.InitializeComponent();


            // Only the positive button's text is set here; the negative button keeps its text from
            // XAML.
            TwoButtonControl.PositiveButtonText = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_DONE,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Done");
        }

        private void RemoveUserAttendee_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // Each row's remove button carries that row's user model as its DataContext. A null
            // result ends the handler without any change.
            VMCallUserEntityInHub user = button.DataContext as VMCallUserEntityInHub;
            if (user == null)
            {
                return;
            }

            VMUserAttendeeHub vmUserAttendees = DataContext as VMUserAttendeeHub;
            if (vmUserAttendees != null)
            {
                vmUserAttendees.RemoveSelectedUserAttendee(user);
            }
        }

        private void UserAttendeeSearch_HubSearchTextChanged(object sender, EventArgs e)
        {
            VMUserAttendeeHub vmUserAttendeeHub = DataContext as VMUserAttendeeHub;
            if (vmUserAttendeeHub != null)
            {
                vmUserAttendeeHub.SearchUsersAttendeesHub();
            }
        }

        private void AttendeesListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            VMUserAttendeeHub vmAttendeeHub = DataContext as VMUserAttendeeHub;
            if (vmAttendeeHub != null)
            {
                VMCallUserEntityInHub user = e.ClickedItem as VMCallUserEntityInHub;
                if (user != null)
                {
                    vmAttendeeHub.OnUserAttendeeItemClicked(user);
                }
            }
        }

        private void VUserAttendeeHub_OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext;

            if (vm is VMUserAttendeeHub attendeeHub)
            {

                // The order matters here: the selection is committed before the parent is told the
                // dialog finished. Both commands pass false to OnAttendeeDialogComplete.
                TwoButtonControl.PositiveCmd = new RelayCommand(() =>
                {
                    attendeeHub.OnUserAttendeesDoneButtonClicked();
                    attendeeHub.Parent.OnAttendeeDialogComplete(false);
                    // The popup closes only when this control is the Popup's direct child; under
                    // any other parent it stays shown.
                    if (this.Parent is Popup popup)
                    {
                        popup.IsOpen = false;
                    }
                });
                TwoButtonControl.NegativeCmd = new RelayCommand(() =>
                {
                    attendeeHub.Parent.OnAttendeeDialogComplete(false);
                    if (this.Parent is Popup popup)
                    {
                        popup.IsOpen = false;
                    }
                });
            }

            // The size is taken from the window each time the control loads. It runs even when
            // DataContext is not a VMUserAttendeeHub, in which case no commands are wired.
            Height = App.Window.Bounds.Height;
            Width = App.Window.Bounds.Width;
        }
    }
}
