/*
 * Builds the attachments related list. It creates a themed Grid, sorts the source and marks each
 * attachment's edit and delete blocking against the parent record. It then passes the collection
 * to the notes-and-attachments view model and hosts a VAttachments view over it. The view model's
 * completion and deletion callbacks point back here, so each added or removed attachment updates
 * _sourceColl, the row count text and the view model data in that order. RowsCount reads the
 * filtered source until the Grid has children, then _sourceColl.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.ViewModel.NotesAndAttachments;
using SeltaVo.Utils;

namespace SeltaVo.View.Controls.Attachments
{
    public class AttachmentViewRelatedList : TortenexRelatedList
    {
        public override FrameworkElement buildRelatedListUI()
        {
            _rlControl = new Grid();
            _rlControl.Background = Microsoft.UI.Xaml.Application.Current.Resources["ColorC"] as Microsoft.UI.Xaml.Media.SolidColorBrush;

            // The sort column comes from the describe control for the current view mode, but its
            // order is reset to ascending on every build.
            CurrentSortColumn = DescribeControl.GetSortColumn(IsFullListView);
            CurrentSortColumn.Ascending = true;

            BindItemsSource();

            var VMRL = DataContext as VMNotesAndAttachmentsRelatedList;
            foreach (var o in _sourceColl)
            {
                var attach = o as MAttachment;
                if (attach != null)
                {
                    // The blocking flags are set before InitData, so the view model receives
                    // attachments already marked for edit and delete.
                    UpdateAttachmentEditAndDelete(attach);
                }
            }

            VMRL.InitData(_sourceColl);

            // These delegates let the view model report new and removed attachments back to this
            // list, which keeps _sourceColl and the row count in step.
            VMRL.AttachmentComplete = this.AttachmentCompleted;
            VMRL.AttachmentDeleted = this.AttachmentDeleted;

            VAttachments attachments = new VAttachments(this);
            attachments.DataContext = VMRL;
            _rlControl.Children.Add(attachments);

            return _rlControl;
        }

        internal override void BindItemsSource()
        {
            // Without a DataContext nothing is sorted and the row count text is left unchanged.
            if (DataContext != null)
            {
                Sort(CurrentSortColumn);
                this.UpdateRowCountText();
            }
        }

        /// <summary>
        /// Whether the photo library button is shown.
        /// </summary>
        /// <returns>true if file photo attachments are enabled.</returns>
        internal virtual bool ShowPhotoLibraryButton()
        {
            return PhotoAttachmentHelpers.IsFilePhotoAttachEnabled();
        }

        /// <summary>
        /// Whether the add attachment button is shown.
        /// </summary>
        /// <returns>true if photo attachments are enabled and the parent record is editable.</returns>
        internal virtual bool ShowAddAttachmentButton()
        {
            return PhotoAttachmentHelpers.IsPhotoAttachmentEnabled() && DataContext.BaseDataContext.IsEditable();
        }

        /// <summary>
        /// Adds a completed attachment to the list.
        /// </summary>
        /// <param name="mattachment"></param>
        protected virtual void AttachmentCompleted(MAttachment mattachment)
        {
            var VMRL = DataContext as VMNotesAndAttachmentsRelatedList;
            if (VMRL != null)
            {
                UpdateAttachmentEditAndDelete(mattachment);

                // The new attachment's flags are set before it joins the collection, and InitData
                // runs afterward, so the view model sees the full updated list.
                _sourceColl.Add(mattachment);
                this.UpdateRowCountText();
                VMRL.InitData(_sourceColl);
            }
        }

        public void UpdateAttachmentEditAndDelete(MAttachment attach)
        {
            var attCanBeDel = attach.CanRecordBeDeleted(DataContext.BaseDataContext.Model);
            var attCanBeEdt = attach.CanRecordBeEditted(DataContext.BaseDataContext.Model);

            // Edit is blocked if any one check fails. For example, an attachment that can itself
            // be edited is still blocked when its parent record is not editable from the related
            // list. Delete also depends on that parent editability check.
            attach.IsEditBlocked = (!attCanBeEdt || !IsEditablefromRL(attach) || !IsEditablefromRL(DataContext.BaseDataContext.Model));
            attach.IsDeleteBlocked = (!attCanBeDel || !IsDeleteablefromRL(attach) || !IsEditablefromRL(DataContext.BaseDataContext.Model));
        }

        /// <summary>
        /// Removes a deleted attachment from the list.
        /// </summary>
        /// <param name="mattachment"></param>
        protected virtual void AttachmentDeleted(MAttachment mattachment)
        {
            var VMRL = DataContext as VMNotesAndAttachmentsRelatedList;
            if (VMRL != null)
            {
                _sourceColl.Remove(mattachment);
                this.UpdateRowCountText();
                VMRL.InitData(_sourceColl);
            }
        }

        public override int RowsCount
        {
            get
            {
                // Before the Grid has children, the count comes from the filtered source. It is 0
                // if the describe control has no name or either context is missing. Afterward it
                // is _sourceColl's count.
                if (_rlControl.Children.Count == 0)
                {
                    var count = 0;
                    if (this.DescribeControl != null && !string.IsNullOrEmpty(this.DescribeControl.Name)
                        && DataContext != null && DataContext.BaseDataContext != null)
                    {
                        var source = this.FilteredSource;
                        if (source != null)
                        {
                            count = source.Count;
                        }
                    }
                    return count;
                }
                else
                {
                    return _sourceColl.Count;
                }
            }
        }
    }
}
