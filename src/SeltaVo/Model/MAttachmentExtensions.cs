/*
 * Extension methods that open an attachment for the user. Image attachments are shown in an in-app
 * popup over the window. The content is downloaded first only when there is neither an attachment
 * image nor a body. Other attachments are resolved to a local file through RetrieveFileContent and
 * handed to FileAssociationLaunch. Both paths raise DownloadNeeded and FileTypeIconOrDownload
 * afterwards, so bindings re-read them after a possible download. getContentBytesFromFile reads
 * the local content file and downloads it once if it is absent.
 */
using CommunityToolkit.WinUI.Animations;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Utils;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;

namespace SeltaVo.Model
{
    public static class MAttachmentExtensions
    {
        /// <summary>
        /// For images, the result comes from ShowAttachment, which is false only when a needed
        /// download fails. For other files, the result is false when no path is returned, otherwise
        /// it is whatever the launcher reports.
        /// </summary>
        public static async Task<bool> Launch(this MAttachment attachment)
        {
            if (attachment.IsImageFileExtension())
            {
                bool success = await ShowAttachment(attachment);
                attachment.RaisePropertyChanged("DownloadNeeded");
                attachment.RaisePropertyChanged("FileTypeIconOrDownload");
                return success;
            }

            var fileWithContent = new RetrieveFileContent(attachment);
            string filePath = await fileWithContent.GetFileWithContent();
            // The thumbnail is built after the content is fetched, even when the path turns out
            // empty.
            await attachment.BuildAttachmentImageThumbNail();
            bool retValue = false;
            // A null or empty path skips the launch, so retValue stays false.
            if (string.IsNullOrEmpty(filePath) == false)
            {
                retValue = await FileAssociationLaunch.Launch(filePath);
            }

            attachment.RaisePropertyChanged("DownloadNeeded");
            attachment.RaisePropertyChanged("FileTypeIconOrDownload");
            return retValue;
        }
        /// <summary>
        /// Existence is checked by ContentName, but the file is opened by ContentPath. The Download
        /// result is ignored; only the second existence check decides between reading bytes and
        /// returning null.
        /// </summary>
        public static async Task<byte[]> getContentBytesFromFile(this MAttachment attachment)
        {
            if (UserContentUtils.ContentFileExists(attachment.ContentName))
            {
                var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(attachment.ContentPath);
                return await Utils.AttachmentPhotoHelpers.GetByteFromFile(file);
            }
            else
            {
                var contentDownload = new ContentDownload(attachment);
                await contentDownload.Download();

                if (UserContentUtils.ContentFileExists(attachment.ContentName))
                {
                    var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(attachment.ContentPath);
                    return await Utils.AttachmentPhotoHelpers.GetByteFromFile(file);
                }
                else
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// The popup holds a half-opaque black backdrop the size of the window, with the image
        /// centred on it. For example, an 800-high, 1000-wide window gives an image 640 high with
        /// at most 800 width. It returns false, without opening anything, only if a required
        /// download fails.
        /// </summary>
        private static async Task<bool> ShowAttachment(MAttachment attachment)
        {
            var popup = new Popup()
            {
                XamlRoot = App.XamlRoot
            };

            // Create something to click on that won't be too slow to load.
            var ImageBorder = new Border();
            ImageBorder.Width = App.Window.Bounds.Width;
            ImageBorder.Height = App.Window.Bounds.Height;
            ImageBorder.Background = ColorUtils.ColorBlack;
            ImageBorder.Opacity = .5;

            var zoomImage = new Image();

            // A download is needed only when there is no built image and no inline body.
            if (attachment.AttachmentImage == null && !attachment.HasBody())
            {
                var contentDownload = new ContentDownload(attachment);
                if (!await contentDownload.Download())
                    return false;

                await attachment.BuildAttachmentImageThumbNail();
            }

            zoomImage.Source = attachment.FullImage;
            zoomImage.Height = App.Window.Bounds.Height * .8;
            zoomImage.MaxWidth = App.Window.Bounds.Width * .8;
            zoomImage.Stretch = Stretch.Uniform;
            zoomImage.HorizontalAlignment = HorizontalAlignment.Center;
            zoomImage.VerticalAlignment = VerticalAlignment.Center;

            var ItemsGrid = new Grid();
            ItemsGrid.Children.Add(ImageBorder);
            ItemsGrid.Children.Add(zoomImage);

            // A press anywhere on the grid, on the backdrop or the image, closes the popup.
            ItemsGrid.PointerPressed += (s, e) =>
            {
                popup.IsOpen = false;
            };

            popup.Child = ItemsGrid;

            popup.IsOpen = true;

            return true;
        }
    }
}
