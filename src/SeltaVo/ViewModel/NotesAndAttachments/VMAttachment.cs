using SeltaVo.Model;
using SeltaVo.Localization;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.ViewModel.Jobaid;
using SeltaVo.ViewModel.InventoryMonitor;
using SeltaVo.Settings;
using CommonServiceLocator;
using SeltaVo.Sync.AutoSyncMerge;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;
using SeltaVo.Sync;


namespace SeltaVo.ViewModel.NotesAndAttachments
{
    /// <summary>
    /// Wraps one MAttachment for display, with the flags that decide whether its parent record
    /// allows editing or deleting it.
    /// </summary>
    public class VMAttachment : TortenexObservableObject, System.IComparable<VMAttachment>
    {
        #region Private Variables

        private MAttachment _attachment;
        private bool _blockEdit = false;
        private bool _blockDelete = false;
        private bool _blockRemoveFromRecord = false; //always true

        private VMBase _parentVMForAttachment; //will always be the parent VM
        private bool _isReadOnly;

        #endregion Private Variables

        #region Constructors

        public VMAttachment()
        {
            // At design time a placeholder attachment and parent are built so the designer can
            // show the view.
            if (Windows.ApplicationModel.DesignMode.DesignModeEnabled)
            {
                //if in designer mode, must intialize with VMInvMon and MAttachment - fake values to allow designer to show files
                VMInvMon viewModel = new();
                MAttachment mAttachment = new();
                this.Initialize(mAttachment, viewModel);
            }
        }

        public VMBase ParentVMForAttachment
        {
            get
            {
                return _parentVMForAttachment;
            }

            set
            {
                if (_parentVMForAttachment != value)
                {
                    _parentVMForAttachment = value;
                }
            }
        }


        /// <summary>
        /// Creates a new instance of the <see cref="VMAttachment"/> class.
        /// </summary>
        /// <param name="attachment">The model MAttachment that is being represented</param>
        /// <param name="parent">The view model which contains a collection of attachments, as well as the model/source record the attachment will attach to.</param>
        public VMAttachment(MAttachment attachment, VMBase parent)
        {
            this.Initialize(attachment, parent);
        }

        private void Initialize(MAttachment attachment, VMBase parent)
        {
            this._parentVMForAttachment = parent;
            this._attachment = attachment;
            // The model's thumbnail changes are passed on as this class's AttachmentImage and
            // IsAttachmentImageAvailable; Cleanup unhooks the handler.
            _attachment.PropertyChanged += Attachment_PropertyChanged;

            //set flags for View-control
            this._blockEdit = !(attachment.CanRecordBeEditted(parent.Model));
            this._blockDelete = !(attachment.CanRecordBeDeleted(parent.Model));
            this._blockRemoveFromRecord = true; //always true
        }

        private void Attachment_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AttachmentImage" && sender is MAttachment)
            {
                RaisePropertyChanged("AttachmentImage");
                RaisePropertyChanged("IsAttachmentImageAvailable");
            }
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Returns the underlying MAttachment
        /// </summary>
        public MAttachment Attachment
        {
            get { return _attachment; }
        }

        /// <summary>
        /// Returns the placeholder text for the description textbox
        /// </summary>
        public string PlaceHolderText
        {
            get { return TabletMessageManager.DescriptionMessage; }
        }

        public string Description
        {
            get { return _attachment.Description; }
            set
            {
                if (_attachment.Description != value)
                {
                    _attachment.Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    RaisePropertyChanged("IsReadOnly");

                    // Update deletability and editability as we are only checking for readonly here
                    RaisePropertyChanged("BlockDelete");
                    RaisePropertyChanged("BlockEdit");
                }
            }
        }

        /// <summary>
        /// Will return true if the attachment is read only or cannot be deleted.
        /// </summary>
        public bool BlockDelete
        {
            get
            {
                // && binds tighter than ||, so this is IsReadOnly || (_blockDelete &&
                // _blockRemoveFromRecord).
                return (this.IsReadOnly || this._blockDelete && this._blockRemoveFromRecord);
            }
        }

        public bool BlockEdit
        {
            get
            {
                return this.IsReadOnly || this._blockEdit;
            }
        }

        public string DeleteButtonText
        {
            get
            {
                // prior to VMWrapper for MessageManager3.Common class, View-side control referenced that common code
                // unfortunately, this messes up the design view.  this forces BlockDelete to popup loading the design assembly
                // this fakes the values until we change how we handle (or don't handle like this) getting translated message
                if (Windows.ApplicationModel.DesignMode.DesignModeEnabled)
                {
                    return "Delete";
                }

                return MessageManager.getMessageCatalogWithDefault("DELETE", MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
            }
        }

        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage AttachmentImage
        {
            get
            {
                return _attachment.AttachmentImage;
            }

        }

        /// <summary>
        /// Async loader for thumbnail
        /// </summary>
        public async Task LoadThumbnailAsync()
        {
            // Does nothing once a thumbnail exists, so calling it again does not rebuild the
            // image.
            if( _attachment.AttachmentImage != null )
            {
                return;
            }

            await _attachment.BuildAttachmentImageThumbNail();
        }


        public bool IsAttachmentImageAvailable
        {
            get
            {
                return _attachment.AttachmentImage != null;
            }
        }

        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage FullImage
        {
            get
            {
                return _attachment.FullImage;
            }
        }


        #endregion Public Properties

        #region Commands

        public RelayCommand CommandDelete
        {
            get
            {
                // A new command is returned on every read.
                return new RelayCommand(DeleteAttachment);
            }
        }

        public RelayCommand CommandShowAttachment
        {
            get
            {
                return new RelayCommand(ShowAttachment);
            }
        }

        #endregion Commands

        #region Public Methods

        private void DeleteAttachment()
        {
            // Only allow the delete when we've clicked this as an option
            if (this._parentVMForAttachment == null)
            {
                return;
            }

            // only do this for attachments that we add through this tablet, otherwise, let autoMergeManager
            // act on deleted attachments
            if (!_attachment.IsNew_vod)
            {
                // Check to see if we are currently in an automerge when we delete the attachment
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);

                // should not be able to delete synchronized TV Call Proof -
                // we do not allow sharing of KeyMessage between reps or HQ for TV
                if (!this._blockDelete)
                {
                    AttachmentAndContentDocumentUtil.DeleteAttachmentAndContentDocument(this._attachment);
                }

                // Pull after attachment delete is needed for attachments on the call summary that are unmerged from an
                // automerge
                RealTimeSyncUtils.TriggerAutoSend();

                // Reset the merge status if we're still relevant
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            }

            // Remove this instance from the collection
            if (_parentVMForAttachment.PhotoAttachments.Contains(this))
            {
                _parentVMForAttachment.PhotoAttachments.Remove(this);
            }

            if (_parentVMForAttachment.Attachments.Contains(this))
            {
                _parentVMForAttachment.Attachments.Remove(this);
            }

            // After this the parent is null and the model handler is gone, so the instance must
            // not be used again.
            Cleanup();
        }

        private void ShowAttachment()
        {
            MAttachmentExtensions.Launch(_attachment);
        }

        #endregion Public Methods

        #region IDisposable Support

        /// <summary>
        /// Main Cleanup (not part of standard DISPOSE pattern at all,
        /// this a just clean up of this instance. since we don't have a 
        /// destructor, you have to call <c>Cleanup()</c> .
        /// </summary>
        public override void Cleanup()
        {
            if (_attachment != null)
            {
                _attachment.PropertyChanged -= Attachment_PropertyChanged;
            }
            base.Cleanup();
            this._parentVMForAttachment = null;
        }
        #endregion IDisposable Support

        public int CompareTo(VMAttachment? other)
        {
            if (other == null)
            {
                // A null comparand sorts after this one; otherwise names are compared with the
                // current culture.
                return -1;
            }
            return string.Compare(Attachment.name__v, other.Attachment.name__v);
        }
    }
}
