/*
 * Holds the labels and commands for the bookmark area of the filter pane. The constructor calls
 * Init, which turns bookmarks on only when the bookmark object and the target list object both
 * have describe results and the target list object is creatable. Only in that case are the
 * bookmark and button labels filled; otherwise they stay null. The Save As command opens a dialog
 * through ShowBookmarkSaveAsDiag and the cancel command closes it.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.MCCP
{
    public class VMMCCPFilter : TortenexObservableObject
    {
        /// <summary>
        /// Each command field stays null until its property is first read, which creates the
        /// command and keeps it for later reads.
        /// </summary>
        private RelayCommand _bookmarkSaveCommand;
        private RelayCommand _showBookmarkSaveAsDiagCommand;
        private RelayCommand _bookmarkSaveAsCommand;
        private RelayCommand _bookmarkDeleteCommand;
        private RelayCommand _bookmarkSaveAsDiagCancelCommand;
        /// <summary>
        /// Resolved from the service locator when the object is constructed, before Init uses it in
        /// the constructor.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private bool _showBookmarkSaveAsDiag;

        public VMMCCPFilter()
        {
            Init();
        }

        //Display labels
        public string FilterHeader { get { return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_TABLET_FILTER, Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Filter"); } }
        /// <summary>
        /// Read from the common catalog on every access, whether or not bookmarks are shown.
        /// </summary>
        public string ChannelAllLabel { get { return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_ALL, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "All"); } }
        /// <summary>
        /// These labels and ShowBookmark are set only by Init; their setters raise no change
        /// notification, so their values are fixed after construction.
        /// </summary>
        public string BookmarkLabel { get; private set; }
        public string Bookmark_NewText { get; private set; }
        public string SaveButtonLabel { get; private set; }
        public string SaveAsButtonLabel { get; private set; }
        public string DeleteButtonLabel { get; private set; }
        public string CancelButtonLabel { get; private set; }
        public bool ShowBookmark { get; private set; }
        public RelayCommand BookmarkSaveCommand
        {
            get
            {
                if (_bookmarkSaveCommand == null)
                {
                    _bookmarkSaveCommand = new RelayCommand(OnBookmarkSaveCommand);
                }
                return _bookmarkSaveCommand;
            }
        }

        private void OnBookmarkSaveCommand()
        {

        }

        public RelayCommand ShowBookmarkSaveAsDiagCommand
        {
            get
            {
                if (_showBookmarkSaveAsDiagCommand == null)
                {
                    _showBookmarkSaveAsDiagCommand = new RelayCommand(OnShowBookmarkSaveAsDiagCommand);
                }
                return _showBookmarkSaveAsDiagCommand;
            }
        }

        /// <summary>
        /// Opens the Save As dialog; BookmarkSaveAsDiagCancelCommand closes it again.
        /// </summary>
        private void OnShowBookmarkSaveAsDiagCommand()
        {
            ShowBookmarkSaveAsDiag = true;
        }

        public RelayCommand BookmarkSaveAsCommand
        {
            get
            {
                if (_bookmarkSaveAsCommand == null)
                {
                    _bookmarkSaveAsCommand = new RelayCommand(OnBookmarkSaveAsCommand);
                }
                return _bookmarkSaveAsCommand;
            }
        }

        private void OnBookmarkSaveAsCommand()
        {

        }

        public RelayCommand BookmarkDeleteCommand
        {
            get
            {
                if (_bookmarkDeleteCommand == null)
                {
                    _bookmarkDeleteCommand = new RelayCommand(OnBookmarkDeleteCommand);
                }
                return _bookmarkDeleteCommand;
            }
        }

        private void OnBookmarkDeleteCommand()
        {

        }

        public RelayCommand BookmarkSaveAsDiagCancelCommand
        {
            get
            {
                if (_bookmarkSaveAsDiagCancelCommand == null)
                {
                    _bookmarkSaveAsDiagCancelCommand = new RelayCommand(OnBookmarkSaveAsDiagCancelCommand);
                }
                return _bookmarkSaveAsDiagCancelCommand;
            }
        }

        private void OnBookmarkSaveAsDiagCancelCommand()
        {
            ShowBookmarkSaveAsDiag = false;
        }

        public bool ShowBookmarkSaveAsDiag
        {
            get => _showBookmarkSaveAsDiag;
            // The setter raises a change notification on every assignment, even when the value is
            // unchanged.
            set
            {
                _showBookmarkSaveAsDiag = value;
                RaisePropertyChanged("ShowBookmarkSaveAsDiag");
            }
        }

        private void Init()
        {
            DescribeObjectResult bookmarkResult = _metadataProvider.GetDescribeObjectResult("bookmark__v");
            var mccpDescribeResult = _metadataProvider.GetDescribeObjectResult("MCCP_TargetList_vod__C");
            // All three conditions must hold; for example, with a bookmark describe result but a
            // target list object that is not creatable, ShowBookmark is false and every bookmark
            // label remains null.
            if (bookmarkResult != null && mccpDescribeResult != null && mccpDescribeResult.Creatable)
            {
                BookmarkLabel = bookmarkResult.Label;
                Bookmark_NewText = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_BOOKMARK_NEW, Settings.MessageCatalogConstants.MSG_CAT_CALENDAR, "New");
                SaveButtonLabel = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_SAVE, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Save");
                SaveAsButtonLabel = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_SAVEAS, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Save As");
                DeleteButtonLabel = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_DELETE, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
                CancelButtonLabel = Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
                ShowBookmark = true;
            }
            else
            {
                ShowBookmark = false;
            }
        }
    }
}
