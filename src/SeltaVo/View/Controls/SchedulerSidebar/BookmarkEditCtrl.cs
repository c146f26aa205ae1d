/*
 * Builds a modal form for saving the scheduler's current sidebar configuration as a new bookmark
 * or as an update to an existing one. The constructor copies the configuration from the accounts
 * view model and reads bookmark metadata to prepare the title, the name label and read-only
 * summaries of display, sort and filters. The name box is filled when the control loads. Save
 * writes the name back, saves the bookmark, re-applies the selected bookmark and closes the popup.
 */
namespace SeltaVo.View.Controls.SchedulerSidebar
{
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Model;
    using System.Collections.Generic;
    using System.Linq;
    using SeltaVo.Settings;
    using SeltaVo.ViewModel.MySchedule;
    using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;

    public sealed partial class BookmarkEditCtrl : UserControl
    {
        private readonly VMSchedulerAccountsBase _vm;
        private readonly VMSchedulerSidebarBookmark _item;
        private readonly ModalPopup _modalPopup;

        /// <summary>
        /// Resolved through the service locator on every access rather than cached in a field.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        public BookmarkEditCtrl(VMSchedulerAccountsBase vm, ModalPopup modalPopup, VMSchedulerSidebarBookmark item)
        {
            _vm = vm;
            _modalPopup = modalPopup;

            // The edited bookmark is always a fresh copy of the current configuration; the copy
            // flag is true only when no bookmark was passed in.
            IsNewBookmark = item is null;
            if (item is null)
            {
                _item = new VMSchedulerSidebarBookmark();
                _item.CopyFromCurrentConfiguration(vm, true);
            }
            else
            {
                _item = new VMSchedulerSidebarBookmark();
                _item.CopyFromCurrentConfiguration(vm, false);
            }

            // Set header text
            DescribeObjectResult result = _metadataProvider.GetDescribeObjectResult("bookmark__v", null);
            // Field initializers run before the constructor body, so the title formats are already
            // loaded here. The "name" token is replaced by the object label.
            var headerNew = MessageManager.ReplaceVaultTokensInMessage(TitleNewFormat, new Dictionary<string, string>() { { "name", result.Label } });
            var headerExisting = MessageManager.ReplaceVaultTokensInMessage(TitleExistingFormat, new Dictionary<string, string>() { { "name", result.Label } });
            Title = item is not null ? headerExisting : headerNew;

            // Set field labels
            BookmarkNameLabel = result.Label + " " + result.Fields.First(f => f.Name == "name__v").Label;
            DisplayCriteria = _item.SidebarDisplayConfiguration.FormattedName;
            SortCriteria = _item.SidebarSortCriteria.FormattedName;
            SortOrder = _item.SidebarSortCriteria.TranslatedSortOrder;
            foreach (var filter in _item.SidebarFilterItems)
                Filters.Add(filter + " " + filter.TablePropertyOperData);

            // All display values above are assigned before the component is initialized.
            this.InitializeComponent();
        }

        private bool IsNewBookmark { get; }
        private string Title { get; }
        private string BookmarkNameLabel { get; }

        // display criteria
        private string DisplayCriteria { get; }

        // sort criteria
        private string SortCriteria { get; }
        private string SortOrder { get; }

        // filter criteria
        public List<string> Filters { get; } = new();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Filled on Loaded because BookmarkNameTextBox only exists after InitializeComponent.
            BookmarkNameTextBox.Text = _item.Bookmark.name__v;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // update name
            _item.Bookmark.name__v = BookmarkNameTextBox.Text;

            // save bookmark
            _vm.DataBookmarks.SaveBookmark(_item, IsNewBookmark);

            // re-apply selected bookmark from Sidebar
            _vm.ApplySelectedBookmark(true);

            // close form
            _modalPopup.Close(ContentDialogResult.Primary);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _modalPopup.Close(ContentDialogResult.Secondary);
        }

        /// <summary>
        /// Each label comes from its message catalog, with the given English text as the fallback.
        /// </summary>
        private string TitleNewFormat = MessageManager.getMessageCatalogWithDefault("BOOKMARK_NEW_OFFLINE", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Save as New Bookmark");
        private string TitleExistingFormat = MessageManager.getMessageCatalogWithDefault("update_record__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Update Bookmark");
        private string DisplayLabel = MessageManager.getMessageCatalogWithDefault("DISPLAY_BY", MessageCatalogConstants.MSG_CAT_COMMON, "Display");
        private string SortLabel = MessageManager.getMessageCatalogWithDefault("SORT_BY", MessageCatalogConstants.MSG_CAT_COMMON, "Sort");
        private string FiltersLabel = MessageManager.getMessageCatalogWithDefault("filters__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Filters");
        private string SaveLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
        private string CancelLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
    }
}
