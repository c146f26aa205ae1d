/*
 * Manages the choice of internal user attendees for a call report and writes that choice back to
 * the report. InitAttendees builds two lists from the report and a user query:
 * SelectedUserAttendees holds the users currently attending, and AllUserAttendees holds every
 * eligible user. SearchResultUsers is filled on demand by a filtered query capped at 50 entries.
 * Each list holds its own VMCallUserEntityInHub objects, so a click or select-all is mirrored
 * across the lists by matching User.id, and RaisePropertiesChanged refreshes the bindings
 * afterwards. Nothing reaches CallReport.Attendees until OnUserAttendeesDoneButtonClicked runs.
 */
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Call
{
    public class VMUserAttendeeHub : VMBaseAttendeeHub
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private RelayCommand _selectAllUsersAttendees;
        /// <summary>
        /// Holds separate instances from AllUserAttendees and SearchResultUsers. Entries are
        /// matched to those lists by User.id, never by reference.
        /// </summary>
        private ObservableCollection<VMCallUserEntityInHub> _selectedUserAttendees = new ObservableCollection<VMCallUserEntityInHub>();
        private ObservableCollection<VMCallUserEntityInHub> _userAttendees = new ObservableCollection<VMCallUserEntityInHub>();
        private ObservableCollection<VMCallUserEntityInHub> _allUserAttendees = new ObservableCollection<VMCallUserEntityInHub>();
        private ObservableCollection<VMCallUserEntityInHub> _searchResultUsers = new ObservableCollection<VMCallUserEntityInHub>();

        /// <summary>
        /// When true, the select-all command selects everyone. When false, it deselects everyone,
        /// and the button text switches to match.
        /// </summary>
        private bool _showSelectAllUsers = true;

        public VMUserAttendeeHub()
        {
        }

        internal VMUserAttendeeHub(VMCallReport callData, VMCallAttendees parent)
            : base(callData, parent)
        {
        }

        public ObservableCollection<VMCallUserEntityInHub> SelectedUserAttendees => _selectedUserAttendees;

        public bool HasSelectedUserAttendees => SelectedUserAttendees.Count > 0;

        public ObservableCollection<VMCallUserEntityInHub> UserAttendees => _userAttendees;

        public ObservableCollection<VMCallUserEntityInHub> AllUserAttendees => _allUserAttendees;

        public ObservableCollection<VMCallUserEntityInHub> SearchResultUsers => _searchResultUsers;

        public string AllUsersText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALL_USERS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "All Users");
            }
        }

        public bool ShowSelectAllUsers
        {
            get
            {
                return _showSelectAllUsers;
            }

            set
            {
                if (_showSelectAllUsers != value)
                {
                    _showSelectAllUsers = value;
                    // The button text is derived from this flag, so it is notified together with
                    // the flag.
                    RaisePropertyChanged("ShowSelectAllUsers");
                    RaisePropertyChanged("SelectAllDeselectAllUserText");
                }
            }
        }

        public string SelectAllDeselectAllUserText
        {
            get
            {
                return (ShowSelectAllUsers) ? SelectAllText : DeSelectAllText;
            }
        }

        public override string AttendeeHubTitle
        {
            get
            {
                // Uses the plural label of user__sys, or an empty string when no describe result
                // is available.
                return _metadataProvider.GetDescribeObjectResult("user__sys")?.LabelPlural ?? string.Empty;
            }
        }
        public override string SelectedAttendeesNumberText
        {
            get
            {
                // Fills the count into the catalog message. With the default text and 3 selected
                // users, the result is "Selected 3".
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECTED_ROWS, MessageCatalogConstants.MSG_CAT_COMMON, "Selected {0}", SelectedUserAttendees.Count.ToString());
            }
        }

        /// <summary>
        /// Rebuilds all three lists from scratch, so it can be called again without leaving
        /// duplicates behind.
        /// </summary>
        protected override void InitAttendees()
        {
            AllUserAttendees.Clear();
            SelectedUserAttendees.Clear();
            SearchResultUsers.Clear();

            // Only user-type entries are considered, sorted by VMCallEntity's own ordering. Only
            // the attending ones go into the selection, and entities that are not MUser are
            // skipped.
            var orderedUserSubset = CallReport.Attendees.Where(x => x.EntityType == eCallEntityType.User).ToList();
            orderedUserSubset.Sort();
            foreach (VMCallEntity item in orderedUserSubset)
            {
                MUser user = item.Entity as MUser;
                if (user != null)
                {
                    VMCallUserEntityInHub userAttendee = new VMCallUserEntityInHub()
                    {
                        User = user,
                        Attending = item.Attending
                    };
                    if (item.Attending)
                    {
                        SelectedUserAttendees.Add(userAttendee);
                    }
                }
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "user__sys";
            // Search for user without sampler restriction.
            dataService.ResultType = typeof(VMUser);
            dataService.SelectFields = new HashSet<string>(new string[] {
                "id", "name__v", "last_name__sys", "first_name__sys", "company__sys", "user_identifier__v"
            });
            // Builds a quoted IN list and doubles any single quote in an id. For example, ids a
            // and o'b become ('a','o''b').
            string idsStr = SelectedUserAttendees.Any() ? 
                "('" + string.Join("','", SelectedUserAttendees.Select(x => x.User.id?.Replace("'", "''"))) + "')" : 
                string.Empty;
            // Without a selection, only active, non-system-owned users are loaded. With a
            // selection, selected users are also included even if they are inactive, so current
            // attendees still appear in the full list.
            dataService.WhereClause = string.IsNullOrEmpty(idsStr) ? 
                $"{"system_owned_user__sys"} = 'false' AND {"status__v"} = '{"active__v"}'" : 
                $"{"system_owned_user__sys"} = 'false' AND ({"status__v"} = '{"active__v"}' OR {"id"} in {idsStr})";
            dataService.Execute(true);

            IList<SObject> users = dataService.GetSObjects();
            List<VMCallUserEntityInHub> sortedUsers = new List<VMCallUserEntityInHub>();
            foreach (SObject item in users)
            {
                MUser user = item as MUser;
                // A user counts as attending if any attending report entry has the same id,
                // whatever that entry's type.
                bool attending = (CallReport.Attendees.FirstOrDefault(x => x.Attending && x.Entity.id == user.id) != null);
                VMCallUserEntityInHub userAttendee = new VMCallUserEntityInHub()
                {
                    User = user,
                    Attending = attending
                };
                sortedUsers.Add(userAttendee);
            }
            //sort by user name
            sortedUsers.Sort(VMCallUserEntityInHub.CompareByName);
            foreach (var item in sortedUsers)
            {
                AllUserAttendees.Add(item);
            }

            // True when at most one user is attending and not every user is attending. Examples: 1
            // of 5 attending gives true (select all), 2 of 5 gives false (deselect all), 1 of 1
            // gives false, and an empty list gives true.
            ShowSelectAllUsers = (AllUserAttendees.Where(x => x.Attending).Count() <= 1) &&
                                 (AllUserAttendees.Count <= 0 || !AllUserAttendees.All(x => x.Attending));
        }

        /// <summary>
        /// Used when an entry is removed from the selected list. It also clears the matching
        /// entries in the full list and the search results, then refreshes.
        /// </summary>
        public void RemoveSelectedUserAttendee(VMCallUserEntityInHub removedUserAttendee)
        {
            if (removedUserAttendee != null)
            {
                SelectedUserAttendees.Remove(removedUserAttendee);
                DeSelectInAllUserAttendees(removedUserAttendee);
                DeSelectInSearchResultAttendees(removedUserAttendee);
                RaisePropertiesChanged();
            }
        }

        /// <summary>
        /// Recomputes the select-all flag with the same rule InitAttendees uses, then notifies
        /// every list and count binding. It is called after each change to the selection.
        /// </summary>
        public void RaisePropertiesChanged()
        {
            ShowSelectAllUsers = (AllUserAttendees.Where(x => x.Attending).Count() <= 1) &&
                                 (AllUserAttendees.Count <= 0 || !AllUserAttendees.All(x => x.Attending));
            RaisePropertyChanged("AllUserAttendees");
            RaisePropertyChanged("SelectedUserAttendees");
            RaisePropertyChanged("HasSelectedUserAttendees");
            RaisePropertyChanged("SearchResultUsers");

            RaisePropertyChanged("SelectedAttendeesNumberText");
        }

        public void OnUserAttendeesDoneButtonClicked()
        {
            //to remove removed attendees
            foreach (var item in CallReport.Attendees)
            {
                if (item.EntityType == eCallEntityType.User &&
                    SelectedUserAttendees.FirstOrDefault(x => x.User.id == item.Entity.id) == null)
                {
                    item.Attending = false;
                    item.SampleReceiver = false;
                }
            }
            //add selected users to entitys
            HashSet<string> existingUserIds = new HashSet<string>();
            // Report entries with a matching id are reactivated and given an attendee call if they
            // lack one. Ids with no entry are collected for loading; despite its name,
            // existingUserIds holds only users that are new to the report.
            foreach (var item in SelectedUserAttendees)
            {
                VMCallEntity existingEntity = CallReport.Attendees.FirstOrDefault(x => x.Entity.id == item.User.id);
                if (existingEntity != null)
                {
                    existingEntity.Attending = true;
                    if (existingEntity.AttendeeCall == null)
                    {
                        existingEntity.InitAttendeeCall(null);
                    }
                }
                else
                {
                    existingUserIds.Add(item.User.id);
                }
            }

            //add the rest internal user attendees
            var users = RepoCallReports.LoadUserDetail(existingUserIds);
            List<VMCallEntity> newUsers = new List<VMCallEntity>();
            foreach (MUser user in users)
            {
                VMCallEntity emUser = new VMCallEntity(CallReport, user)
                { 
                    Attending = true,
                    EntityType = eCallEntityType.User
                };
                if (emUser.AttendeeCall == null)
                {
                    emUser.InitAttendeeCall(null);
                }
                newUsers.Add(emUser);
            }
            // New users are sorted among themselves and appended after the existing entries, so
            // the order of existing entries does not change.
            newUsers.Sort();
            CallReport.Attendees.AddRange(newUsers);
            // Runs on the list that already includes the newly appended users, and before
            // UpdateAttendees publishes the changes.
            EnforceAttendeeLimit(eCallEntityType.User, 100);

            CallReport.UpdateAttendees();
        }

        /// <summary>
        /// Adds a fresh instance marked attending instead of the passed item, and skips it if that
        /// id is already selected.
        /// </summary>
        private void AddUserToSelectedUserAttendees(VMCallUserEntityInHub item)
        {
            if (SelectedUserAttendees.FirstOrDefault(x => x.User.id == item.User.id) == null)
            {
                VMCallUserEntityInHub selectedItem = new VMCallUserEntityInHub()
                {
                    User = item.User,
                    Attending = true
                };
                SelectedUserAttendees.Add(selectedItem);
            }
        }

        private void RemoveUserFromSelectedUserAttendees(VMCallUserEntityInHub item)
        {
            VMCallUserEntityInHub removedItem = SelectedUserAttendees.FirstOrDefault(x => x.User.id == item.User.id);
            if (removedItem != null)
            {
                SelectedUserAttendees.Remove(removedItem);
            }
        }

        private void SelectInSearchResultAttendees(VMCallUserEntityInHub item)
        {
            VMCallUserEntityInHub findItem = SearchResultUsers.FirstOrDefault(x => x.User.id == item.User.id);
            if (findItem != null)
            {
                findItem.Attending = true;
            }
        }

        private void DeSelectInSearchResultAttendees(VMCallUserEntityInHub item)
        {
            VMCallUserEntityInHub findItem = SearchResultUsers.FirstOrDefault(x => x.User.id == item.User.id);
            if (findItem != null)
            {
                findItem.Attending = false;
            }
        }

        private void SelectInAllUserAttendees(VMCallUserEntityInHub item)
        {
            VMCallUserEntityInHub findItem = AllUserAttendees.FirstOrDefault(x => x.User.id == item.User.id);
            if (findItem != null)
            {
                findItem.Attending = true;
            }
        }

        private void DeSelectInAllUserAttendees(VMCallUserEntityInHub item)
        {
            VMCallUserEntityInHub findItem = AllUserAttendees.FirstOrDefault(x => x.User.id == item.User.id);
            if (findItem != null)
            {
                findItem.Attending = false;
            }
        }

        /// <summary>
        /// Search is skipped when the text is empty or is a single non-CJK character. For example,
        /// "a" hides the results, while "ab" or one CJK character runs a search.
        /// </summary>
        public void SearchUsersAttendeesHub()
        {
            // Text is trimmed only when advanced search is off. With advanced search on, a blank
            // string such as "  " is not empty and goes on to be searched.
            string searchStringTrime = TortenexSettings.IsAdvancedSearchEnabled ?
                SearchDetail :
                SearchDetail.Trim();
            if (string.Empty.Equals(searchStringTrime))
            {
                ShowSearchResult = false;
                return;
            }

            bool isCJK = AppConst.CjkRegex.IsMatch(searchStringTrime);
            if (searchStringTrime.Length < 2 && !isCJK)
            {
                ShowSearchResult = false;
                return;
            }

            ShowSearchResult = true;
            SearchUserAttendees(searchStringTrime, isCJK);
        }

        /// <summary>
        /// Queries all active users without the system-owned filter that InitAttendees applies. It
        /// then filters in memory by the space-separated words and sorts by name.
        /// </summary>
        private void SearchUserAttendees(string searchString, bool isCJK)
        {
            SearchResultUsers.Clear();
            if (string.IsNullOrEmpty(searchString))
            {
                return;
            }

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "user__sys";
            // Search for user without sampler restriction.
            dataService.ResultType = typeof(VMUser);
            dataService.SelectFields = new HashSet<string>(new string[] {
                "id", "name__v", "last_name__sys", "first_name__sys", "company__sys", "user_identifier__v"
            });
            dataService.WhereClause = $"{"status__v"}='{"active__v"}'";
            dataService.Execute(true);

            IList<SObject> users = dataService.GetSObjects();
            List<VMCallUserEntityInHub> sortedUsers = new List<VMCallUserEntityInHub>();
            foreach (SObject item in users)
            {
                MUser user = item as MUser;
                // Attending state comes from the current on-screen selection, not from the call
                // report, so choices that are not yet saved show up in the results.
                bool attending = (SelectedUserAttendees.FirstOrDefault(x => x.User.id == user.id) != null);
                if (user.IsSearchHit(searchString.Split(' ')))
                {
                    VMCallUserEntityInHub userAttendee = new VMCallUserEntityInHub()
                    {
                        User = user,
                        Attending = attending
                    };
                    sortedUsers.Add(userAttendee);
                    // Collection stops at 50 matches before sorting, so the cap keeps the first 50
                    // hits in query order, not the first 50 by name.
                    if (sortedUsers.Count >= 50)
                    {
                        break;
                    }
                }
            }

            sortedUsers.Sort(VMCallUserEntityInHub.CompareByName);
            foreach (var item in sortedUsers)
            {
                SearchResultUsers.Add(item);

            }
        }

        public RelayCommand SelectAllUsersAttendeesCommand
        {
            get
            {
                _selectAllUsersAttendees ??= new RelayCommand(OnSelectAllUsersAttendees);
                return _selectAllUsersAttendees;
            }
        }

        /// <summary>
        /// Acts according to the current flag. It either deselects every attending user or selects
        /// every non-attending one, and mirrors each change into the selected list and the search
        /// results.
        /// </summary>
        private void OnSelectAllUsersAttendees()
        {
            if (!ShowSelectAllUsers)
            {
                foreach (var item in AllUserAttendees)
                {
                    if (item.Attending)
                    {
                        item.Attending = false;
                        RemoveUserFromSelectedUserAttendees(item);
                        DeSelectInSearchResultAttendees(item);
                    }
                }
            }
            else
            {
                foreach (var item in AllUserAttendees)
                {
                    if (!item.Attending)
                    {
                        item.Attending = true;
                        AddUserToSelectedUserAttendees(item);
                        SelectInSearchResultAttendees(item);
                    }
                }
            }
            RaisePropertiesChanged();
        }

        /// <summary>
        /// Toggles the clicked item, then mirrors the change into the other list. While search
        /// results are shown, the click is assumed to come from the search list, so the full list
        /// is updated; otherwise the search list is updated.
        /// </summary>
        public void OnUserAttendeeItemClicked(VMCallUserEntityInHub item)
        {
            if (item != null)
            {
                item.Attending = !item.Attending;
                if (item.Attending)
                {
                    AddUserToSelectedUserAttendees(item);
                    if (ShowSearchResult)
                    {
                        SelectInAllUserAttendees(item);
                    }
                    else
                    {
                        SelectInSearchResultAttendees(item);
                    }
                }
                else
                {
                    RemoveUserFromSelectedUserAttendees(item);
                    if (ShowSearchResult)
                    {
                        DeSelectInAllUserAttendees(item);
                    }
                    else
                    {
                        DeSelectInSearchResultAttendees(item);
                    }
                }
                RaisePropertiesChanged();
            }
        }
    }
}
