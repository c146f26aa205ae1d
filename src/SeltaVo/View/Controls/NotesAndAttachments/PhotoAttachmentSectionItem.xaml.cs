/*
 * Code-behind for one photo attachment entry whose DataContext is expected to be a VMAttachment.
 * The thumbnail loads when the control loads, and again whenever the DataContext changes after
 * that. Delete first shows a confirmation warning, and only its confirm callback runs the view
 * model's delete command. Showing the attachment forwards straight to its command.
 */
using Windows.Foundation;
using Windows.Storage.Streams;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel;
using SeltaVo.Service;
using SeltaVo.Localization;
using SeltaVoBase;
using SeltaVo.Settings;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.System;
using SeltaVo.Utils;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage;
using SeltaVo.ViewModel.NotesAndAttachments;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.View.Controls.NotesAndAttachments
{
    public sealed partial class PhotoAttachmentSectionItem : UserControl
    {
        /// <summary>
        /// Evaluated on each access, so it follows DataContext changes. It is null when the context
        /// is not a VMAttachment, which each handler tolerates through the null-conditional calls.
        /// </summary>
        private VMAttachment _vm => DataContext as VMAttachment;
        public PhotoAttachmentSectionItem()
        {
            InitializeComponent();
        }


        private void PhotoAttachmentSectionItem_Loaded(object sender, RoutedEventArgs e)
        {
            _vm?.LoadThumbnailAsync();
        }

        private void DeleteButton_Clicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // confirm_Delete is passed as the confirming callback and null as the cancel one, so
            // cancelling deletes nothing.
            new TortenexWarning(
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                this.confirm_Delete, null).Show(sender);
        }
        private void confirm_Delete(object sender, RoutedEventArgs e)
        {
            _vm?.CommandDelete?.Execute(null);
        }
          

        private void ShowAttachmentClick(object sender, RoutedEventArgs routedEventArgs)
        {
            _vm?.CommandShowAttachment?.Execute(null);
        }

        private void PhotoAttachmentSectionItem_OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            // Before Loaded, the Loaded handler will fetch the thumbnail, so this guard avoids a
            // duplicate load; once loaded, a new DataContext needs its own thumbnail.
            if (IsLoaded)
            {
                _vm?.LoadThumbnailAsync();
            }
        }
    }
}
