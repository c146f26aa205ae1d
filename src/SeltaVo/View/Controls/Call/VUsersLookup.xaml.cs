/*
 * Lists user search results for picking call attendees. VMUser adds selection and enabled flags to
 * MUser. The search model is captured in Grid_Loaded, and the selection and tap handlers rely on
 * it being set by then. Selection changes are copied into each item's Selected flag and the count
 * is refreshed. Tapping a user either marks an existing attendee as attending or loads that user
 * and appends a new attending attendee, then raises UserSelected.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public class VMUser : MUser
    {
        public bool Selected { get; set; }

        public bool Enabled { get; set; }
    }

    public sealed partial class VUsersLookup
    {
        private ScrollIndicators _scrollIndicators;
        private VMAttendeeSearch vm;

        public VUsersLookup()
        {
            this.InitializeComponent();
        }

        // selection in result list
        void SearchResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In a multi-select change that adds A and removes B, A.Selected becomes true and
            // B.Selected false. UpdateSelectedCount runs once after both loops.
            foreach (var addItem in e.AddedItems)
            {
                VMUser user = addItem as VMUser;
                user.Selected = true;
            }

            foreach (var removedItem in e.RemovedItems)
            {
                VMUser user = removedItem as VMUser;
                user.Selected = false;
            }

            vm.UpdateSelectedCount();
        }

        void User_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            var id = ((sender as HyperlinkButton).DataContext as VMUser).id;
            // A user already on the call report is matched by Entity.id and reused, so no
            // duplicate attendee is added.
            var attendee = vm.CallReport.Attendees.FirstOrDefault(x => x.Entity.id == id);

            if (attendee != null)
            {
                attendee.Attending = true;
            }
            else
            {
                HashSet<string> attendee_col = new HashSet<string>();
                attendee_col.Add(id);

                // Details are loaded for a one-id set. Every returned user becomes an attending
                // VMCallEntity, and an empty result adds nothing while UserSelected still fires.
                var user_list = RepoCallReports.LoadUserDetail(attendee_col);

                foreach (var u in user_list)
                {
                    vm.CallReport.Attendees.Add(new VMCallEntity(vm.CallReport, u) { Attending = true });
                }
            }

            OnUserSelected();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            vm = this.DataContext as VMAttendeeSearch;
        }

        private void SearchResult_Loaded(object sender, RoutedEventArgs e)
        {
            // The indicators exist only once the list has loaded; UpdateScrollIndicators does
            // nothing before that.
            _scrollIndicators = new ScrollIndicators(SearchResult, topScrollIndicator, bottomScrollIndicator, new Thickness(0));
        }

        public void UpdateScrollIndicators()
        {
            if (_scrollIndicators != null)
            {
                _scrollIndicators.UpdateScrollIndicators();
            }
        }
    }
}
