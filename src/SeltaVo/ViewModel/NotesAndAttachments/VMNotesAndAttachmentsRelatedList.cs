/*
 * Backs a related list of attachments. InitData loads records into both the bound Attachments
 * collection and a master copy, and SearchText filters from that master copy back into Attachments
 * while keeping RowsCount in step. Jump-list helpers take uppercase first letters from attachment
 * names. Editing opens a flyout and deleting opens a confirmation dialog. Saving or deleting turns
 * auto-sync merge off, writes through AttachmentAndContentDocumentUtil, triggers an auto send and
 * then restores the merge status reported for the current navigation. Photo-library and camera
 * commands report new attachments through AttachmentComplete, and deletions are reported through
 * AttachmentDeleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Base;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.ViewModel.NotesAndAttachments
{
    class VMNotesAndAttachmentsRelatedList : VMRelatedList
    {
        /// <summary>
        /// Resolved once, when the view model is constructed.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        /// <summary>
        /// Attachments exposes this collection and it holds the filtered view; _orignalAttachments
        /// keeps every loaded item so that a filter can be undone.
        /// </summary>
        private ObservableCollection<MAttachment> _attachments = new ObservableCollection<MAttachment>();
        private List<MAttachment> _orignalAttachments = new List<MAttachment>();

        private string _searchText = string.Empty;
        private int _rowsCount = 0;
        /// <summary>
        /// Created lazily the first time ItemClickCommand is read.
        /// </summary>
        private CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.ItemClickEventArgs> _ItemClickCommand;
        /// <summary>
        /// Set by OnEditAttachment and closed by the save and cancel handlers.
        /// </summary>
        protected TortenexFlyout _flyout;

        public string HeaderName
        {
            get
            {
                // Returns an empty string when there is no describe result for attachment__sys;
                // otherwise it returns that result's Label.
                if (_metadataProvider.GetDescribeObjectResult("attachment__sys", null) == null)
                {
                    return string.Empty;
                }
                else return _metadataProvider.GetDescribeObjectResult("attachment__sys", null)?.Label;
            }
        }

        public string LabelAddAttachment
        {
            get { return AttachmentAndContentDocumentUtil.GetAddAttachmentLabel(); }
        }

        public string LabelCancel
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }

        public string LabelSave
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save"); }
        }

        public string LabelDescription
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DESCRIPTION, MessageCatalogConstants.MSG_CAT_TABLET, "Description"); }
        }

        public string LabelFileExtension
        {
            // The colon is added after the lookup, so "File Type" becomes "File Type:".
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_FILE_TYPE, MessageCatalogConstants.MSG_CAT_COMMON, "File Type") + ":"; }
        }

        public string LabelDescriptionInline
        {
            get { return string.Format("{0}" + ":", LabelDescription); }
        }
        public string LabelLastModified
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_LAST_MODIFIED, MessageCatalogConstants.MSG_CAT_COMMON, "Last Modified") + ":"; }
        }

        public ObservableCollection<MAttachment> Attachments
        {
            get { return _attachments; }
        }

        public int RowsCount
        {
            get { return _rowsCount; }
            set
            {
                // Notifies only on a real change, so setting the same count again raises nothing.
                if (_rowsCount != value)
                {
                    _rowsCount = value;
                    RaisePropertyChanged("RowsCount");
                }
            }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.ItemClickEventArgs> ItemClickCommand
        { get { return _ItemClickCommand ?? (_ItemClickCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.ItemClickEventArgs>(OnItemClick)); } }

        async void OnItemClick(Microsoft.UI.Xaml.Controls.ItemClickEventArgs args)
        {
            // Clicked items that are not MAttachment are ignored.
            if (args != null && args.ClickedItem != null)
            {
                var attachment = (args.ClickedItem as MAttachment);
                if (attachment != null)
                {
                    await attachment.Launch();
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }

            set
            {
                // Assigning the same text again does not re-run the filter.
                if (_searchText != value)
                {
                    _searchText = value;
                    PerformSearchText(_searchText);
                }
            }

        }

        #region constructor
        public VMNotesAndAttachmentsRelatedList()
            : base()
        {
        }
        #endregion

        #region common init controls
        /// <summary>
        /// Re-read from the photo-attachment helper on every access.
        /// </summary>
        public bool AddAttachmentVisible
        {
            get
            {
                return Utils.PhotoAttachmentHelpers.IsPhotoAttachmentEnabled();
            }
        }

        public MAttachment SelectedAttachment { set; get; }

        /// <summary>
        /// Clears and refills both the bound list and the master copy. Any displayed search filter
        /// is therefore dropped, and RowsCount becomes the source count.
        /// </summary>
        public virtual void InitData(ObservableCollection<SObject> sObjects)
        {
            Attachments.Clear();
            _orignalAttachments.Clear();

            foreach (var o in sObjects)
            {
                Attachments.Add(o as MAttachment);
                _orignalAttachments.Add(o as MAttachment);
            }

            RowsCount = sObjects.Count;
        }

        public List<String> AttachmentGroupNames
        {
            get
            {
                // Example: the names "report", "Receipt" and "xray" give R and X. Empty names
                // yield "", which is removed after Distinct, and the remaining letters are sorted.
                return Attachments
                    .Select(x => GetJumpListValue(x.name__v))
                    .Distinct()
                    .Where(x => !string.IsNullOrEmpty(x))
                    .OrderBy<string, string>(x => x)
                    .ToList() ;
            }
        }

        /// <summary>
        /// Returns the first character in uppercase. Null or empty input, or any exception along
        /// the way, gives an empty string.
        /// </summary>
        public string GetJumpListValue(string name)
        {
            try
            {
                if (!string.IsNullOrEmpty(name))
                {
                    return name.Substring(0, 1).ToUpper();
                }
            }
            catch
            {
                // Returns empty string
            }
            return "";
        }

        /// <summary>
        /// Expects at least one attachment, because the first item is the fallback when no name's
        /// first letter compares greater than or equal to start. The scan stops at the first such
        /// item in list order, so with first letters A, C and D and start "B" it returns the C
        /// item.
        /// </summary>
        public MAttachment FindFirstMatchingItemInList(string start)
        {
            var match = Attachments[0];

            foreach (var att in Attachments)
            {
                if (StringUtils.GreaterThanOrEqual(att.name__v.ToUpper().Substring(0, 1), start))
                {
                    match = att;
                    break;
                }
            }

            return match;
        }


        private void PerformSearchText(string searchString)
        {
            //Skip invalid strings
            var matching = new List<MAttachment>();
            // Starts from a full copy, which is what a null or empty search leaves in place.
            foreach (var item in _orignalAttachments)
            {
                matching.Add(item);
            }
            if (!string.IsNullOrEmpty(searchString))
            {
                //Do not search below two characters, so that it won't return the entire list
                if (searchString.Length < 2 && !SeltaVo.AppConst.CjkRegex.IsMatch(searchString))
                {
                    return;
                }
                // Case-insensitive substring match on name__v, so "rep" matches "Site Report".
                matching = _orignalAttachments.Where(x => x.name__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            };


            // Rebuilds the bound collection in place, so anything bound to Attachments keeps the
            // same instance.
            Attachments.Clear();
            foreach (var item in matching)
            {
                Attachments.Add(item);
            }
            RowsCount = Attachments.Count();
        }

        #endregion

        #region edit attachments description
        private CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.Button> _editCommand;

        public CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.Button> EditCommand
        {
            get
            {
                return _editCommand
                    ?? (_editCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnEditAttachment));
            }


        }

        protected virtual void OnEditAttachment(Microsoft.UI.Xaml.Controls.Button btn)
        {
            // The button's Tag carries the attachment. The VEditDescription content uses this view
            // model as its DataContext, so SelectedAttachment is set before the flyout opens.
            this.SelectedAttachment = btn.Tag as MAttachment;
            this._flyout = new TortenexFlyout();
            this._flyout.VerticalScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode.Disabled;
            this._flyout.VerticalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Hidden;
            SeltaVo.View.Controls.Attachments.VEditDescription edit = new SeltaVo.View.Controls.Attachments.VEditDescription();
            edit.DataContext = this;
            this._flyout.Content = edit;
            this._flyout.PlacementTarget = btn;
            this._flyout.IsOpen = true;
        }

        private CommunityToolkit.Mvvm.Input.RelayCommand<string> _editDescriptionSaveCommand;

        public CommunityToolkit.Mvvm.Input.RelayCommand<string> EditDescriptionSaveCommand
        {
            get
            {
                return _editDescriptionSaveCommand ?? (_editDescriptionSaveCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<string>(OnSaveDescription));
            }
        }

        protected virtual void OnSaveDescription(string newDescription)
        {
            // With no selected attachment nothing is saved, but the flyout is still closed.
            if (this.SelectedAttachment != null)
            {
                // Merge is turned off around the write and the auto send, then set back to
                // whatever the current navigation reports.
                CommonServiceLocator.ServiceLocator.Current.GetInstance<Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);

                this.SelectedAttachment.Description = newDescription;
                AttachmentAndContentDocumentUtil.SaveAttachmentAndContentDocument(this.SelectedAttachment);

                Sync.RealTimeSyncUtils.TriggerAutoSend();
                CommonServiceLocator.ServiceLocator.Current.GetInstance<Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }
            this._flyout.IsOpen = false;
        }

        private CommunityToolkit.Mvvm.Input.RelayCommand _editDescriptionCancelCommand;

        public CommunityToolkit.Mvvm.Input.RelayCommand EditDescriptionCancelCommand
        {
            get
            {
                return _editDescriptionCancelCommand ?? (_editDescriptionCancelCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnCancel));
            }
        }

        protected virtual void OnCancel()
        {
            this._flyout.IsOpen = false;
        }

        #endregion

        #region delete attachment
        private CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.Button> _deleteCommand;

        public CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.Button> DeleteCommand
        {
            get
            {
                return _deleteCommand
                    ?? (_deleteCommand = new CommunityToolkit.Mvvm.Input.RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnDeleteAttachment));
            }
        }

        /// <summary>
        /// ConfirmDeleteAttachment is passed as the delete handler and looks for the attachment in
        /// the Tag of the button it receives as sender; the cancel action is null.
        /// </summary>
        protected async void OnDeleteAttachment(Microsoft.UI.Xaml.Controls.Button sender)
        {
            // Open the dialog to confirm the deletion of the attachment
            TortenexWarning dialog = new TortenexWarning(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"), MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), ConfirmDeleteAttachment, null);
            await dialog.Show(sender);

        }

        /// <summary>
        /// Does nothing if the sender is not a Button or its Tag is not an MAttachment.
        /// </summary>
        protected virtual void ConfirmDeleteAttachment(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Microsoft.UI.Xaml.Controls.Button btn = sender as Microsoft.UI.Xaml.Controls.Button;
            if (btn != null)
            {
                var attachment = btn.Tag as MAttachment;
                if (attachment != null)
                {
                    DeleteAttachment(attachment);
                }
            }
        }

        public void DeleteAttachment(MAttachment attachment)
        {
            // Attachments that report they cannot be deleted are left alone, and AttachmentDeleted
            // is not raised for them.
            if (!attachment.IsDeleteable())
            {
                return;
            }

            // Uses the same merge-off, write, auto-send and merge-restore order as saving a
            // description.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(false);
            AttachmentAndContentDocumentUtil.DeleteAttachmentAndContentDocument(attachment);

            Sync.RealTimeSyncUtils.TriggerAutoSend();

            CommonServiceLocator.ServiceLocator.Current.GetInstance<Sync.AutoSyncMerge.IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<Sync.AutoSyncMerge.IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

            // Raised only after the delete and the sync steps have run.
            this.AttachmentDeleted?.Invoke(attachment);
        }
        #endregion

        #region add/capture attachment

        /// <summary>
        /// Each read builds a new command whose action awaits the add; any resulting attachment
        /// reaches AttachmentComplete.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand Commandattachfromphotolibrary__v
        {
            get { return new CommunityToolkit.Mvvm.Input.RelayCommand(async () => { await AddFromPhotoLibrary(); }); }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand Commandattachfromcamera__v
        {
            get { return new CommunityToolkit.Mvvm.Input.RelayCommand(async () => { await AddFromCamera(); }); }
        }

        protected virtual async Task AddFromPhotoLibrary()
        {
            MAttachment attachment = null;
            try
            {
                // Exceptions are caught and leave attachment null, so no callback fires;
                // AddFromCamera behaves the same way.
                attachment = await Utils.AttachmentPhotoHelpers.AddPhotoLibraryAttachment(BaseDataContext.Model, true);
            }
            catch {}

            if (this.AttachmentComplete != null && attachment != null)
            {
                AttachmentComplete(attachment);
            }
        }

        protected virtual async Task AddFromCamera()
        {
            MAttachment attachment = null;
            try
            {
                attachment = await Utils.AttachmentPhotoHelpers.CapturePhotoAttachment(BaseDataContext.Model, true);
            }
            catch { }

            if (this.AttachmentComplete != null && attachment != null)
            {
                AttachmentComplete(attachment);
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Both callbacks are optional and are checked for null before they are invoked.
        /// </summary>
        public Action<MAttachment> AttachmentComplete { get; set; }

        public Action<MAttachment> AttachmentDeleted { get; set; }

        public string SearchWaterMark
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            }
        }
        #endregion
    }
}
