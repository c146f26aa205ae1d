/*
 * Presents one saved sidebar bookmark: it wraps an MBookmark record and keeps its display
 * configuration, sort criteria and filters as parsed objects the sidebar can edit. The constructor
 * parses the three stored strings, UpdateDataModel serializes them back onto the record, and
 * ConfigEquals compares bookmarks through those serialized forms. The display and sort objects are
 * never replaced, only overwritten through CopyFrom or ResetToDefault, so references held
 * elsewhere stay current. UpdateDisplayConfiguration also saves the display setting to the vod
 * options and lets the sort criteria reset itself when it no longer fits.
 */
using System.Diagnostics;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    [DebuggerDisplay("VMSchedulerSidebarBookmark: {BookmarkText}")]
    public class VMSchedulerSidebarBookmark : TortenexObservableObject
    {
        private bool _isSelected;
        private bool _isBookmarkModified;
        private bool _isMoreOptionsVisible;

        public MBookmark Bookmark { get; protected set; }
        /// <summary>
        /// Reads and writes straight through to the current Bookmark, so after Clear or CopyFrom it
        /// reflects the new record.
        /// </summary>
        public string BookmarkText { get => Bookmark.name__v; set => Bookmark.name__v = value; }

        public List<SidebarFilterItem> SidebarFilterItems { get; } = new();
        public SidebarDisplayConfiguration SidebarDisplayConfiguration { get; }
        public SidebarSortCriteria SidebarSortCriteria { get; }

        public bool IsSelected
        {
            get => this._isSelected;
            set => base.SetProperty<bool>(ref _isSelected, value, nameof(IsSelected));
        }

        public bool IsBookmarkModified
        {
            get => this._isBookmarkModified;
            set => base.SetProperty<bool>(ref _isBookmarkModified, value, nameof(IsBookmarkModified));
        }

        public string EditedLabel => MessageManager.getMessageCatalogWithDefault(
            "bookmark_edited__v", MessageCatalogConstants.MSG_CAT_CORE, "Edited");

        public bool IsMoreOptionsVisible
        {
            get => this._isMoreOptionsVisible;
            internal set => base.SetProperty<bool>(ref _isMoreOptionsVisible, value, nameof(IsMoreOptionsVisible));
        }

        public VMSchedulerSidebarBookmark(MBookmark bookmark)
        {
            Bookmark = bookmark;
            // A malformed sort_definition__v throws FormatException here, while a blank one gives
            // the default sort.
            this.SidebarDisplayConfiguration = SidebarDisplayConfiguration.ParseDisplayConfiguration(bookmark.display_configuration__v);
            this.SidebarSortCriteria = SidebarSortCriteria.ParseSortDefinition(bookmark.sort_definition__v);
            // Replaces the empty list set by the property initializer with the list parsed from
            // the record.
            SidebarFilterItems = SidebarFilterItem.GetFilterItemsFromString(bookmark.filter_criteria__v);
        }

        public VMSchedulerSidebarBookmark() : this(new MBookmark() { name__v = "" })
        {
            // no-op
        }

        public void Clear()
        {
            // The record is swapped for a new one with an empty name, while the display and sort
            // objects are reset in place.
            Bookmark = new MBookmark() { name__v = "" };

            this.SidebarDisplayConfiguration.ResetToDefault();
            this.SidebarSortCriteria.ResetToDefault();
            SidebarFilterItems.Clear();

            IsSelected = false;
            IsBookmarkModified = false;
        }

        public void LoadFromVodOptions(VMSchedulerAccountsBase vm)
        {
            this.SidebarSortCriteria.CopyFrom(SidebarSortCriteria.GetFromVodOptions());
            this.SidebarDisplayConfiguration.CopyFrom(SidebarDisplayConfiguration.GetFromVodOptionsOrDefault());
            // Filters are appended to the current list, which is not cleared first.
            SidebarFilterItems.AddRange(VMSchedulerSidebarFilter.ConvertSerializableObjectsToSideBarFilterItems(vm.IsSidebar, vm.AvailableFilterFields, vm.AvailableMccpFilterFields));
        }

        public void CopyFromCurrentConfiguration(VMSchedulerAccountsBase vm, bool resetModel)
        {
            CopyFrom(vm.DataBookmarks.SelectedBookmark, resetModel);
        }

        public void CopyFrom(VMSchedulerSidebarBookmark other, bool resetModel)
        {
            if (resetModel)
            {
                Bookmark = new MBookmark() { name__v = "", IsNew_vod = true };
            }
            else
            {
                // With resetModel the record is a new unsaved one with an empty name; otherwise it
                // comes from Clone on the other bookmark's record.
                Bookmark = (MBookmark)other.Bookmark.Clone(null);
            }
            this.SidebarDisplayConfiguration.CopyFrom(other.SidebarDisplayConfiguration);
            this.SidebarSortCriteria.CopyFrom(other.SidebarSortCriteria);
            SidebarFilterItems.Clear();
            // Each filter is rebuilt through SidebarFilterItem's copy constructor, so the two
            // lists hold separate item instances.
            SidebarFilterItems.AddRange(other.SidebarFilterItems.Select((x) => new SidebarFilterItem(x)));
            IsBookmarkModified = other.IsBookmarkModified;
            IsSelected = other.IsSelected;
        }

        public bool ConfigEquals(VMSchedulerSidebarBookmark other, bool compareName = true)
        {
            if (other is null)
            {
                return false;
            }

            // With compareName false only display, sort and filters decide; selection and the
            // modified flag are never compared.
            var isSameName = this.Bookmark.name__v == other.Bookmark.name__v;
            if (!compareName)
            {
                isSameName = true;
            }
            var isSameConfiguration =
                   (this.SidebarDisplayConfiguration.display_configuration__v == other.SidebarDisplayConfiguration.display_configuration__v)
                && this.SidebarSortCriteria.sort_definition__v == other.SidebarSortCriteria.sort_definition__v
                && FilterEquals(other.SidebarFilterItems);
            return isSameName && isSameConfiguration;
        }

        public bool FilterEquals(List<SidebarFilterItem> other)
        {
            // Equality is decided by the serialized text, not by item identity.
            var otherSerialized = VMSchedulerSidebarFilter.SerializeFilters(other);
            return VMSchedulerSidebarFilter.SerializeFilters(SidebarFilterItems) == otherSerialized;
        }

        public SObject UpdateDataModel()
        {
            // Edits live only on the parsed objects; the record sees them only after this call
            // writes all three strings back, and the same record instance is returned.
            Bookmark.display_configuration__v = this.SidebarDisplayConfiguration.display_configuration__v;
            Bookmark.sort_definition__v = this.SidebarSortCriteria.sort_definition__v;
            Bookmark.filter_criteria__v = VMSchedulerSidebarFilter.SerializeFilters(SidebarFilterItems);
            return Bookmark;
        }

        public void UpdateDisplayConfiguration(SidebarDisplayConfiguration config)
        {
            // The copy must come first because OnDisplayConfigurationChanged reads this instance's
            // display configuration; the sort may then be reset and saved.
            this.SidebarDisplayConfiguration.CopyFrom(config);
            SidebarDisplayConfiguration.SaveInVodOptions(config);
            this.SidebarSortCriteria.OnDisplayConfigurationChanged(this.SidebarDisplayConfiguration);
        }

        public void UpdateMoreOptionsButtonVisibility(bool canUpdate, bool canDelete)
        {
            // Delete rights alone show the button, while update rights show it only on the
            // selected bookmark; for example canUpdate true, canDelete false and not selected
            // hides it.
            IsMoreOptionsVisible = canDelete || (this.IsSelected && canUpdate);
        }
    }
}
