/*
 * A full-window overlay that lists existing attendees and turns taps into one of three events for
 * the hosting code. Tapping an account hands it to the lookup view model and then raises
 * SearchCompleted. Tapping the background raises SearchCancelled, and the new-attendee button
 * raises MoveOnToNewAttendee. None of the handlers here closes or removes the control.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSwapSignee : Microsoft.UI.Xaml.Controls.UserControl
    {
        public event EventHandler<EventArgs> SearchCompleted;
        /// <summary>
        /// Each raiser checks for subscribers first, so a tap with no handler attached does nothing
        /// beyond any view-model call.
        /// </summary>
        void OnSearchCompleted() { if ( SearchCompleted != null ) SearchCompleted( this, EventArgs.Empty ); }
        public event EventHandler<EventArgs> SearchCancelled;
        public event EventHandler<EventArgs> MoveOnToNewAttendee;
        void OnCancelled() { if ( SearchCancelled != null ) SearchCancelled( this, EventArgs.Empty ); }
        void OnMoveToNewAttendee() { if ( MoveOnToNewAttendee != null ) this.MoveOnToNewAttendee( this, EventArgs.Empty ); }
        VMAccountsLookup _vm;

        public VCallSwapSignee( VMAccountsLookup vm )
        {
            this.InitializeComponent();

            // Sized to the window bounds at construction, so the overlay covers the window as it
            // was at that moment.
            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;

            this.DataContext = _vm = vm;
            // Localized texts fall back to the given English defaults when the message catalog has
            // no entry.
            this.Title.Text = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_COMMON_ATTENDEES, MessageCatalogConstants.MSG_CAT_COMMON, "Attendees" );
            this.newAttendeeButton.Content = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_CALLREPORT_NEWATTENDEE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "New Attendee" );
            // The list is bound to ExistingAttendees, read from the same view model through its
            // VMSwapSignee type.
            VMSwapSignee _VMSwapSignee = this.DataContext as VMSwapSignee;
            AcctSearchResult.ItemsSource = _VMSwapSignee.ExistingAttendees;
        }

        private void Account_Tapped( object sender, TappedRoutedEventArgs e )
        {
            // The tapped link's DataContext is the list item to select. Selection runs before the
            // completion event, so listeners see the view model after the change.
            _vm.SelectAccount( ( sender as HyperlinkButton ).DataContext as VMAccountLookup );
            OnSearchCompleted();
        }

        private void BackGround_Tapped( object sender, TappedRoutedEventArgs e )
        {
            OnCancelled();
        }

        private void newAttendeeButton_Click( object sender, RoutedEventArgs e )
        {
            OnMoveToNewAttendee();
        }
    }
}
