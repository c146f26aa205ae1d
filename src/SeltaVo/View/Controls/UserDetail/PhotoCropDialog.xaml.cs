/*
 * Wraps PhotoCropControl in a dialog. The caller loads the image through LoadImageAsync and shows
 * the dialog. When Save is pressed, the control's crop string is copied to CropProperties; on
 * cancel, CropProperties keeps its previous value.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.UserDetail
{
    public sealed partial class PhotoCropDialog : ContentDialog
    {
        public string? CropProperties { get; private set; }

        public PhotoCropDialog()
        {
            this.InitializeComponent();

            // A WinUI ContentDialog needs a XamlRoot before it can be shown.
            XamlRoot = App.XamlRoot;

            // Each call passes a string literal as the default text.
            Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_EDIT_PHOTO, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Edit Photo");
            PrimaryButtonText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            CloseButtonText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        }

        public async Task LoadImageAsync(byte[] imageBytes, string? existingCropProperties = null)
        {
            await cropControl.LoadImageAsync(imageBytes, existingCropProperties);
        }

        private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The crop is read at click time, so CropProperties reflects the box as the dialog
            // closes.
            CropProperties = cropControl.GetCropProperties();
        }
    }
}
