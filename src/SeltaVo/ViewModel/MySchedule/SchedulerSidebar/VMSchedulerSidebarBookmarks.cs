/*
 * Keeps the saved bookmarks (named filter, sort and display configurations) for an account
 * scheduler, either the sidebar or the list scheduler depending on the owner's IsSidebar flag,
 * which picks the option keys that are read and written. SelectedBookmark is the working
 * configuration; it is filled from stored options in the constructor and later by copying from a
 * list entry. InitializeBookmarks loads bookmark__v records of the account_schedule__v object
 * type, restores the editing flag and the last selection, and tells the owning view model to apply
 * the match. SaveBookmark updates the in-memory list, and SaveBookmarksToDB writes every entry
 * while auto-sync merging is switched off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    [DebuggerDisplay("VMSchedulerSidebarBookmarks: {Bookmarks}")]
    public class VMSchedulerSidebarBookmarks : TortenexObservableObject
    {
        private readonly VMSchedulerAccountsBase _vm;
        private bool _showBookmark;
        private bool _bookmarkInEditing;

        // The selected bookmark that is associated with the sidebar
        public VMSchedulerSidebarBookmark SelectedBookmark { get; set; }

        /// <summary>
        /// The reference never changes; GetBookmarksFromDB clears and refills it in name__v order,
        /// and new bookmarks from SaveBookmark are appended at the end.
        /// </summary>
        public readonly List<VMSchedulerSidebarBookmark> Bookmarks = new List<VMSchedulerSidebarBookmark>();   

        private string _lastSelectedBookMarkID = string.Empty;

        public VMSchedulerSidebarBookmarks(VMSchedulerAccountsBase vm)
        {
            _vm = vm;
            // SelectedBookmark is a separate instance. CopyFrom copies values into it, so a list
            // entry is never the same object as the working selection.
            SelectedBookmark = new VMSchedulerSidebarBookmark();
            SelectedBookmark.LoadFromVodOptions(_vm);
        }

        public void InitializeBookmarks()
        {
            // When no account_schedule__v record type is found, the list is left untouched.
            GetBookmarksFromDB();

            string lastSelectedBookmarkVodOption = string.Empty;


            string isInEditingVodOption = _vm.IsSidebar ? TortenexOptions.SIDEBARFILTERSBOOKMARKINEDITING: TortenexOptions.LISTSCHEDULERFILTERSBOOKMARKINEDITING;
            // Convert.ToBoolean returns false for a null string and parses "True" or "False".
            // Assigning the property writes the option back only if the value changed.
            BookmarkInEditing = Convert.ToBoolean(TortenexOptions.getVodOption(isInEditingVodOption));


            lastSelectedBookmarkVodOption = _vm.IsSidebar ? TortenexOptions.SIDEBARFILTERSBOOKMARK : TortenexOptions.LISTSCHEDULERFILTERSBOOKMARK;
            // A null stored value becomes an empty string in the setter. The option is written
            // back only while ShowBookmark is true.
            LastSelectedBookMarkID = TortenexOptions.getVodOption(lastSelectedBookmarkVodOption);

            int selectedIndex = -1;

            // The match by stored id is tried first. If the id is empty or no longer exists,
            // FindIndex gives -1 and the search falls back to the first bookmark whose
            // configuration equals the current one.
            if (!string.IsNullOrWhiteSpace(LastSelectedBookMarkID))
            {
                selectedIndex = Bookmarks.FindIndex(x => x.Bookmark.id == LastSelectedBookMarkID);
            }

            // try to match bookmarks against current filters
            if (selectedIndex == -1)
            {
                selectedIndex = Bookmarks.FindIndex((x) => x.ConfigEquals(SelectedBookmark, false));
            }

            if (selectedIndex != -1)
            {
                // The match is flagged as selected, copied into SelectedBookmark, and applied with
                // false. If nothing matches, SelectedBookmark keeps the configuration loaded from
                // options and nothing is applied.
                Bookmarks[selectedIndex].IsSelected = true;
                SelectedBookmark.CopyFrom(Bookmarks[selectedIndex], false);
                _vm.ApplySelectedBookmark(false);
            }
        }

        public bool CheckIfSelectedBookmarkModified()
        {
            // Looks up the saved entry that has the same id as the working selection. A selection
            // that is not in the list, such as one never saved, is reported as unmodified.
            int index = Bookmarks.FindIndex(x => x.Bookmark.id == SelectedBookmark.Bookmark.id);

            if (index == -1)
                return false;

            var prevBookmark = Bookmarks[index];
            // The flag is the inverse of ConfigEquals with true, and it is written to both the
            // working copy and the list entry so both show the same state.
            SelectedBookmark.IsBookmarkModified = !prevBookmark.ConfigEquals(SelectedBookmark,true);
            prevBookmark.IsBookmarkModified = SelectedBookmark.IsBookmarkModified;
            return SelectedBookmark.IsBookmarkModified;
        }

        public bool ShowBookmark
        {
            get
            {
                return _showBookmark;
            }
            set
            {
                SetProperty(ref _showBookmark, value);
            }
        }

        public bool BookmarkInEditing
        {
            get
            {
                return _bookmarkInEditing;
            }
            set
            {
                // SetProperty returns true only on a change, so the option is stored only when the
                // value differs.
                if (SetProperty(ref _bookmarkInEditing, value))
                {
                    TortenexOptions.updateVodOption(_vm.IsSidebar ? TortenexOptions.SIDEBARFILTERSBOOKMARKINEDITING : TortenexOptions.LISTSCHEDULERFILTERSBOOKMARKINEDITING, value.ToString());
                }
            }
        }

        public string LastSelectedBookMarkID
        {
            get
            {
                return _lastSelectedBookMarkID;
            }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (SetProperty(ref _lastSelectedBookMarkID, value))
                {
                    if (ShowBookmark)
                    {
                        TortenexOptions.updateVodOption(_vm.IsSidebar ? TortenexOptions.SIDEBARFILTERSBOOKMARK : TortenexOptions.LISTSCHEDULERFILTERSBOOKMARK, value);
                    }
                }
            }
        }

        /// <summary>
        /// A null item is ignored. Unlike InitializeBookmarks, this path applies the bookmark with
        /// true and records its id as the last selection.
        /// </summary>
        public void SelectBookmark(VMSchedulerSidebarBookmark item)
        {
            if (item != null)
            {
                SelectedBookmark.CopyFrom(item, false);
                LastSelectedBookMarkID = item.Bookmark.id;
                _vm.ApplySelectedBookmark(true);
            }
        }

        #region dbCalls

        public void GetBookmarksFromDB()
        {
            string objectRecordType = GetAccountScheduleBookmarkRecordTypeId();

            if (!String.IsNullOrEmpty(objectRecordType))
            {
                Bookmarks.Clear();

                IDataService bookmarkDS = DataServiceFactory.GetInstance();
                bookmarkDS.ObjectName = "bookmark__v";
                bookmarkDS.SelectFields = new HashSet<string>() { "id", "ownerid__v", "name__v", "object_type__v", "display_configuration__v", "sort_definition__v", "filter_criteria__v" };
                // Only bookmarks of the account schedule object type are loaded.
                bookmarkDS.WhereClause = string.Format("object_type__v = '{0}'", objectRecordType);
                bookmarkDS.Execute(true);

                // Records come back sorted ascending by name__v.
                var mBookmarks = bookmarkDS.GetSObjects().Select(x => x as MBookmark).ToList().OrderBy(x => x.name__v);
                if (mBookmarks != null)
                {
                    foreach (var bookmark in mBookmarks)
                    {
                        VMSchedulerSidebarBookmark newBookmark = new VMSchedulerSidebarBookmark(bookmark);
                        Bookmarks.Add(newBookmark);
                    }
                }
            }
        }

        /// <summary>
        /// Used to save
        /// </summary>
        public void SaveBookmarksToDB(bool triggerAutoSend = false)
        {
            // Every bookmark in the list is converted with UpdateDataModel and passed to Save, not
            // only the changed ones.
            var modifiedBookmarks = Bookmarks.Select(x => x.UpdateDataModel()).Cast<SeltaVo.Model.SObject>().ToList();
            if (modifiedBookmarks != null)
            {
                // Auto-sync merging is turned off around the save. Afterwards it is restored to
                // whatever the navigation helper reports for the current screen.
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                DataService ds = new DataService();
                ds.ObjectName = "bookmark__v";
                ds.SelectFields = new HashSet<string>()
                {
                    "ownerid__v",
                    "object_type__v",
                    "display_configuration__v",
                    "sort_definition__v",
                    "filter_criteria__v",
                    "name__v"
                };

                ds.Save(modifiedBookmarks, null);

                // The auto send is triggered only when the caller asks for it and only after Save
                // returns.
                if (triggerAutoSend)
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                }

                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

            }
        }

        public void SaveBookmark(VMSchedulerSidebarBookmark item, bool isNewBookmark)
        {
            // A new bookmark is flagged as new, given the account schedule record type id, and
            // appended. An existing one replaces the list entry that has the same id.
            if (isNewBookmark)
            {
                item.Bookmark.IsNew_vod = true;
                item.Bookmark.object_type__v = GetAccountScheduleBookmarkRecordTypeId();

                Bookmarks.Add(item);
            }
            else
            {
                int index = Bookmarks.FindIndex(x => x.Bookmark.id == item.Bookmark.id);
                Bookmarks[index] = item;
            }

            // SaveBookmark makes no data service call itself; SaveBookmarksToDB is what writes the
            // list to storage.
            item.UpdateDataModel();

            item.IsSelected = true;
            item.IsBookmarkModified = false;
            // Clears the modified flags on the item and on the owning view model, then copies the
            // item into the working selection.
            _vm.IsBookmarkModified = false;
            SelectedBookmark.CopyFrom(item, false);
        }

        private string GetAccountScheduleBookmarkRecordTypeId()
        {
            var bookmarkRecordTypeAPIName = "account_schedule__v";

            var recordTypeDs = DataServiceFactory.GetInstance();
            recordTypeDs.ObjectName = "object_type__v";
            recordTypeDs.SelectFields = new HashSet<string>() { "id" };
            recordTypeDs.WhereClause = "object_name__v = 'bookmark__v' and api_name__v = '" + bookmarkRecordTypeAPIName + "'";
            recordTypeDs.Execute(true);

            // The first matching object type record supplies the id; when none exists, an empty
            // string is returned, which callers treat as "no bookmarks to load".
            var defaultRecordType = recordTypeDs.GetSObjects().FirstOrDefault();
            if (defaultRecordType != null)
            {
                return defaultRecordType.id;
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
