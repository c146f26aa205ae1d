/*
 * Shows a user's profile photo and lets the user take, pick, re-crop or remove it through a
 * user-detail view model. On load it gets photo bytes from the view model, preferring a preloaded
 * task over a fresh file load, applies the stored crop string and shows the result, falling back
 * to a URL image or an empty picture. New or edited photos go through a crop dialog; on
 * confirmation the full original is re-encoded as JPEG under a 10 MB cap and saved with the crop
 * string, and the local preview is rebuilt. SetView and RefreshPhotoDisplay run after each change
 * so button visibility and the picture follow the view model's state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using SeltaVo.ViewModel.UserDetail;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.Settings;
using SeltaVo.View.Controls.UserDetail;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using System;

namespace SeltaVo.View.Controls
{
    public sealed partial class UserPhotoEditControl : UserControl
    {
        /// <summary>
        /// Cropped preview built from local photo bytes; while non-null it outranks the URL in
        /// RefreshPhotoDisplay, so it is reset to null on load and on delete.
        /// </summary>
        private BitmapImage _localPhotoImage = null;
        /// <summary>
        /// 10 × 1024 × 1024 bytes; a JPEG still larger than this at the lowest quality tried is
        /// rejected rather than saved.
        /// </summary>
        private const int MaxFileSizeInBytes = 10485760; // 10 MB maximum

        /// <summary>
        /// Must be assigned before Loaded fires, since InitializePhotoAsync reads it; with a null
        /// VM the photo stays empty and the crop, edit and delete paths return without saving.
        /// </summary>
        public VMUserDetail VM { get; set; }

        /// <summary>
        /// The change callback pushes each new value into the label, including values set by
        /// bindings; the default is null.
        /// </summary>
        public static readonly DependencyProperty PhotoLabelProperty =
            DependencyProperty.Register(
                nameof(PhotoLabel),
                typeof(string),
                typeof(UserPhotoEditControl),
                new PropertyMetadata(null, (d, _) => ((UserPhotoEditControl)d).SetPhotoLabel()));

        public string PhotoLabel
        {
            get => (string)GetValue(PhotoLabelProperty);
            set => SetValue(PhotoLabelProperty, value);
        }

        private void SetPhotoLabel()
        {
            // A null, empty or whitespace-only label falls back to "Photo".
            photoLabel.Text = !string.IsNullOrWhiteSpace(PhotoLabel) ? PhotoLabel : "Photo";
        }

        public UserPhotoEditControl()
        {
            InitializeComponent();
            // Needed once here because the change callback fires only when the value changes, so
            // the default null would otherwise leave the label text unset.
            SetPhotoLabel();

            // Captions come from the message catalog, with the English text used when the catalog
            // has no entry.
            EditPhotoButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVED_EMAIL_EDIT_PHOTO, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Edit Photo");
            CapturePhotoButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_TAKE_A_PHOTO, MessageCatalogConstants.MSG_CAT_COMMON, "Take a Photo");
            PhotoLibraryButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CHOOSE_PHOTO_FROM_LIBRARY, MessageCatalogConstants.MSG_CAT_COMMON, "Choose from Library");
            DeletePhotoButton.Content = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REMOVE_PHOTO, MessageCatalogConstants.MSG_CAT_COMMON, "Remove Photo");

            // Automation names mirror the captions so screen readers announce the same text; the
            // string casts hold because Content was just set to strings.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(EditPhotoButton, (string)EditPhotoButton.Content);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(CapturePhotoButton, (string)CapturePhotoButton.Content);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(PhotoLibraryButton, (string)PhotoLibraryButton.Content);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(DeletePhotoButton, (string)DeletePhotoButton.Content);
        }

        /// <summary>
        /// As an async void handler it catches and logs everything, since an exception escaping
        /// here would not be observed by any caller.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await InitializePhotoAsync();
            }
            catch (Exception ex)
            {
                Logger.WriteException("UserControl_Loaded", ex);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches both handlers, so after the first unload this instance no longer runs
            // InitializePhotoAsync on a later Loaded.
            this.Loaded -= UserControl_Loaded;
            this.Unloaded -= UserControl_Unloaded;
        }

        /// <summary>
        /// SetView runs before any await so the buttons match the VM at once; the local image is
        /// cleared first so a failed or absent load never leaves an older photo showing.
        /// </summary>
        private async Task InitializePhotoAsync()
        {
            SetView();

            userPhoto.DisplayName = VM?.UserLastName;

            _localPhotoImage = null;

            if (VM?.HasPhotoFile == true)
            {

                // A preloaded task lets the bytes be fetched before the control appears; only
                // without one is the file read here.
                var photoBytes = (VM.PreloadedPhotoTask != null)
                    ? await VM.PreloadedPhotoTask
                    : await VM.LoadPhotoFileAsync();

                if (photoBytes != null)
                {
                    // A null or unparsable crop string yields the uncropped image, and a failed
                    // decode yields null, which leaves the URL or empty picture in place.
                    _localPhotoImage = await CropToBitmapImageAsync(photoBytes, VM?.CropProperties);
                }
            }

            RefreshPhotoDisplay();
        }


        private void SetView()
        {
            if (VM == null) return;

            buttonPanel.Visibility = VM.IsPhotoEditable ? Visibility.Visible : Visibility.Collapsed;
            EditPhotoButton.Visibility = VM.HasPhotoFile ? Visibility.Visible : Visibility.Collapsed;
            // Edit needs the stored original bytes, so it shows only with a local file; Remove
            // also shows for a URL-only photo.
            DeletePhotoButton.Visibility = (VM.HasPhotoFile || !string.IsNullOrEmpty(VM.DbcPhotoUrl)) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RefreshPhotoDisplay()
        {
            // Priority: Local File > DBC URL > Default (initials)
            if (_localPhotoImage != null)
            {
                userPhoto.ProfilePicture = _localPhotoImage;
            }
            else if (!string.IsNullOrEmpty(VM?.DbcPhotoUrl))
            {
                // A malformed URL makes the Uri constructor throw; the exception propagates to the
                // calling click or Loaded handler, which logs it.
                userPhoto.ProfilePicture = new BitmapImage(new Uri(VM.DbcPhotoUrl));
            }
            else
            {
                userPhoto.ProfilePicture = null;
            }
        }

        private async void CapturePhotoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await CapturePhotoAsync();
            }
            catch (Exception ex)
            {
                Logger.WriteException("CapturePhotoButton_Click", ex);
            }
        }

        private async Task CapturePhotoAsync()
        {
            var cameraCaptureUI = new CustomCameraCaptureUI();
            var file = await cameraCaptureUI.CaptureFileAsync(Windows.Media.Capture.CameraCaptureUIMode.Photo);

            // A cancelled capture returns a null file and leaves the current photo untouched.
            if (file == null) return; // Cancelled

            await OpenCropDialogForFileAsync(file);
        }

        private async void PhotoLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await PickPhotoFromLibraryAsync();
            }
            catch (Exception ex)
            {
                Logger.WriteException("PhotoLibraryButton_Click", ex);
            }
        }

        private async Task PickPhotoFromLibraryAsync()
        {
            var picker = new FileOpenPicker();
            // A desktop-hosted picker has to be tied to the app window handle before it can be
            // shown.
            InitializeWithWindow.Initialize(picker, App.WindowHandle);

            picker.ViewMode = PickerViewMode.Thumbnail;
            picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;
            picker.CommitButtonText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ATTACH, MessageCatalogConstants.MSG_CAT_IPAD, "Attach");

            // Only these extensions can be picked; the file is read as raw bytes and decoded later
            // by the crop dialog and the JPEG encoder.
            picker.FileTypeFilter.Add(".jpg");
            picker.FileTypeFilter.Add(".jpeg");
            picker.FileTypeFilter.Add(".png");
            picker.FileTypeFilter.Add(".bmp");
            picker.FileTypeFilter.Add(".gif");
            picker.FileTypeFilter.Add(".tif");
            picker.FileTypeFilter.Add(".tiff");

            var file = await picker.PickSingleFileAsync();

            if (file == null) return; // Cancelled

            await OpenCropDialogForFileAsync(file);
        }

        private async void EditPhotoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await EditExistingPhotoAsync();
            }
            catch (Exception ex)
            {
                Logger.WriteException("EditPhotoButton_Click", ex);
            }
        }

        private async Task EditExistingPhotoAsync()
        {
            // The saved file holds the full uncropped image and the crop is kept separately, so
            // editing reopens the whole photo with the previous selection preloaded; missing or
            // empty bytes open nothing.
            if (VM == null) return;

            var originalImageBytes = await VM.LoadPhotoFileAsync();
            if (originalImageBytes == null || originalImageBytes.Length == 0) return;

            await OpenCropDialogForBytesAsync(originalImageBytes, VM.CropProperties);
        }

        private async void DeletePhotoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await DeletePhotoAsync();
            }
            catch (Exception ex)
            {
                Logger.WriteException("DeletePhotoButton_Click", ex);
            }
        }

        private async Task DeletePhotoAsync()
        {
            if (VM == null) return;

            TortenexContentDialog contentDialog = new TortenexContentDialog(
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REMOVE_PHOTO_CONFIRMATION_TITLE, MessageCatalogConstants.MSG_CAT_COMMON, "Remove Photo"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REMOVE_PHOTO_CONFIRMATION_DIALOG, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure you want to remove your photo?"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_REMOVE, MessageCatalogConstants.MSG_CAT_COMMON, "Remove"),
                null,
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"));

            var result = await contentDialog.Show();

            // Any result other than the primary button, including dismissing the dialog, cancels
            // the removal.
            if (result != ContentDialogResult.Primary) return;

            // The view model's fields are cleared and saved before local state is reset, so the
            // refreshed view reflects the saved state.
            VM.ClearPhotoFields();
            VM.Save(true, true);

            _localPhotoImage = null;
            SetView();
            RefreshPhotoDisplay();
        }

        private async Task OpenCropDialogForFileAsync(StorageFile file)
        {
            var fileBuffer = await FileIO.ReadBufferAsync(file);
            var bytes = fileBuffer.ToArray();

            // A new photo carries no crop string, so the dialog starts from its own default
            // selection.
            await OpenCropDialogForBytesAsync(bytes, null);
        }

        /// <summary>
        /// Decoding applies EXIF orientation, so the JPEG and the returned width and height
        /// describe the image as it appears upright; those dimensions are passed on as the base
        /// size for the crop string. Alpha is ignored since JPEG has none.
        /// </summary>
        private static async Task<(byte[] bytes, uint width, uint height)> ToJpegBytesAsync(byte[] imageBytes)
        {
            using var inputStream = new MemoryStream(imageBytes);

            // First, decode without any transforms to get the original dimensions
            var decoder = await BitmapDecoder.CreateAsync(inputStream.AsRandomAccessStream());

            // Get the pixel data at the original size
            var pixelData = await decoder.GetPixelDataAsync(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Ignore,
                new BitmapTransform(),
                ExifOrientationMode.RespectExifOrientation,
                ColorManagementMode.DoNotColorManage);

            // The detached BGRA buffer, width × height × 4 bytes, is reused unchanged for every
            // quality attempt.
            var pixels = pixelData.DetachPixelData();
            // Oriented sizes are required because the pixel data was rotated; for a photo tagged
            // as turned 90°, width and height are swapped against the raw PixelWidth and
            // PixelHeight.
            uint width = decoder.OrientedPixelWidth;
            uint height = decoder.OrientedPixelHeight;

            byte[] jpegBytes = null;
            // Qualities are tried from highest to lowest and the first result within the cap wins;
            // for example, encodings of 14 MB at 0.9, 11 MB at 0.8 and 9 MB at 0.7 return the 0.7
            // one, while a result over 10 MB even at 0.5 returns null bytes with the dimensions.
            double[] qualities = [0.9, 0.8, 0.7, 0.6, 0.5];

            foreach (double quality in qualities)
            {
                jpegBytes = await EncodeJpegAsync(pixels, width, height, decoder.DpiX, decoder.DpiY, quality);

                if (jpegBytes.Length <= MaxFileSizeInBytes)
                    break;
            }

            return (
                jpegBytes.Length <= MaxFileSizeInBytes ? jpegBytes : null,
                width,
                height
            );
        }

        /// <summary>
        /// Produces one JPEG at the given quality; the property is typed Single, so the double is
        /// narrowed to float, and the value lies between 0 and 1.
        /// </summary>
        private static async Task<byte[]> EncodeJpegAsync(
            byte[] pixels, uint width, uint height,
            double dpiX, double dpiY,
            double quality)
        {
            using var outputStream = new MemoryStream();

            var properties = new BitmapPropertySet
            {
                { "ImageQuality", new BitmapTypedValue((float)quality, Windows.Foundation.PropertyType.Single) }
            };

            var encoder = await BitmapEncoder.CreateAsync(
                BitmapEncoder.JpegEncoderId,
                outputStream.AsRandomAccessStream(),
                properties);

            encoder.SetPixelData(
                    BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Ignore,
                width,             // ← always the real image width
                height,            // ← always the real image height
                    dpiX,
                    dpiY,
                    pixels);

            // The encoded bytes reach the stream only after the flush, so ToArray must follow it.
            await encoder.FlushAsync();

            return outputStream.ToArray();
        }

        /// <summary>
        /// Nothing changes unless the dialog ends with the primary button; then the full original
        /// is encoded, saved together with the crop string, stored on the VM and rendered as the
        /// new preview, in that order.
        /// </summary>
        private async Task OpenCropDialogForBytesAsync(byte[] originalBytes, string existingCropProperties)
        {
            if (VM == null) return;

            var cropDialog = new PhotoCropDialog();

            await cropDialog.LoadImageAsync(originalBytes, existingCropProperties);

            var result = await cropDialog.ShowAsync();

            if (result == ContentDialogResult.Primary)
            {
                // Convert original full-res image (not preview) to JPEG
                var (jpegBytes, cropBaseWidth, cropBaseHeight) = await ToJpegBytesAsync(originalBytes);

                if (jpegBytes == null)
                {
                    // When no quality fits under the cap, the failure is logged and the current
                    // photo, crop and view stay as they were.
                    VM.LogPhotoCompressionFailure();
                    return;
                }

                await VM.SavePhotoFileAsync(jpegBytes, cropBaseWidth, cropBaseHeight, cropDialog.CropProperties);
                VM.CropProperties = cropDialog.CropProperties;

                // The preview is rebuilt from the saved JPEG with the same crop, matching what
                // InitializePhotoAsync shows on the next load.
                _localPhotoImage = await CropToBitmapImageAsync(jpegBytes, cropDialog.CropProperties);
                SetView();
                RefreshPhotoDisplay();
            }
        }

        /// <summary>
        /// For example, "(10, 20, 300, 300)" trims to "10, 20, 300, 300" and splits into four parts
        /// that parse invariantly to x 10, y 20, width 300 and height 300; a part count other than
        /// four, a negative value or a decimal falls back to the uncropped image.
        /// </summary>
        private static async Task<BitmapImage> CropToBitmapImageAsync(byte[] bytes, string cropProperties)
        {
            if (string.IsNullOrEmpty(cropProperties))
                return await BytesToBitmapImageAsync(bytes);

            // Parse cropProperties: "(x, y, width, height)"
            var parts = cropProperties.Trim('(', ')').Split(',');
            if (parts.Length != 4 ||
                !uint.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uint x) ||
                !uint.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uint y) ||
                !uint.TryParse(parts[2].Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uint width) ||
                !uint.TryParse(parts[3].Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out uint height))
            {
                // Invalid crop properties, just show uncropped
                return await BytesToBitmapImageAsync(bytes);
            }

            try
            {
                using var inputStream = new MemoryStream(bytes);
                var decoder = await BitmapDecoder.CreateAsync(inputStream.AsRandomAccessStream());

                // The crop is applied during decoding, so the pixel buffer is exactly width ×
                // height, which is why those values are passed to SetPixelData below.
                var transform = new BitmapTransform
                {
                    Bounds = new BitmapBounds
                    {
                        X = x,
                        Y = y,
                        Width = width,
                        Height = height
                    }
                };

                var pixelData = await decoder.GetPixelDataAsync(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Ignore,
                    transform,
                    ExifOrientationMode.RespectExifOrientation,
                    ColorManagementMode.DoNotColorManage);

                var pixels = pixelData.DetachPixelData();

                using var outputStream = new MemoryStream();
                var properties = new BitmapPropertySet
                {
                    { "ImageQuality", new BitmapTypedValue(0.9f, Windows.Foundation.PropertyType.Single) }
                };

                // BitmapImage only accepts encoded data, so the cropped pixels are encoded again
                // as JPEG at fixed quality 0.9 purely for display.
                var encoder = await BitmapEncoder.CreateAsync(
                    BitmapEncoder.JpegEncoderId,
                    outputStream.AsRandomAccessStream(),
                    properties);

                encoder.SetPixelData(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Ignore,
                    width,
                    height,
                    decoder.DpiX,
                    decoder.DpiY,
                    pixels);

                await encoder.FlushAsync();

                // IMPORTANT: Copy bytes to a new byte array BEFORE disposing outputStream
                var croppedBytes = outputStream.ToArray();

                // Create a new stream from the copied bytes
                using var croppedStream = new MemoryStream(croppedBytes);

                var croppedImage = new BitmapImage();
                await croppedImage.SetSourceAsync(croppedStream.AsRandomAccessStream());
                return croppedImage;
            }
            catch
            {
                // If cropping fails, return uncropped
                return await BytesToBitmapImageAsync(bytes);
            }
        }

        /// <summary>
        /// Returns null when the bytes cannot be decoded, which RefreshPhotoDisplay treats as
        /// having no local image.
        /// </summary>
        private static async Task<BitmapImage> BytesToBitmapImageAsync(byte[] bytes)
        {
            try
            {
                // Create a new stream and copy the bytes
                using var stream = new MemoryStream(bytes);
                var image = new BitmapImage();
                await image.SetSourceAsync(stream.AsRandomAccessStream());
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
