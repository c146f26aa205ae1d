/*
 * Shows a user's photo with a caption beneath it. When the control loads, it reads photo bytes
 * from the view model in VM, either from a preloaded task or from the photo file. If a
 * "(x,y,width,height)" crop string is present, it crops the image and re-encodes it as JPEG before
 * putting it on userPhoto. The Photo property instead sets the picture straight from a URI string,
 * and PhotoLabel sets the caption. Both paths write userPhoto.ProfilePicture, so whichever runs
 * last decides what is shown.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System.IO;
using SeltaVo.Service;
using SeltaVo.ViewModel.UserDetail;
using SeltaVo.View.Controls;
using Windows.Graphics.Imaging;

namespace SeltaVo.View.Controls;

/// <summary>
/// User control to display photo control
/// </summary>
public sealed partial class UserPhotoDisplayControl : UserControl
{
    /// <summary>
    /// The callback runs SetPhoto each time the value changes, replacing whatever picture the load
    /// path set.
    /// </summary>
    public static readonly DependencyProperty PhotoProperty = DependencyProperty.Register(
        "Photo", typeof(string), typeof(UserPhotoDisplayControl), new PropertyMetadata(default(string), (d, _) => { ((UserPhotoDisplayControl)d).SetPhoto(); }));
    /// <summary>
    /// Each change re-runs SetPhotoLabel so the caption follows the bound value.
    /// </summary>
    public static readonly DependencyProperty PhotoLabelProperty = DependencyProperty.Register(
        "PhotoLabel", typeof(string), typeof(UserPhotoDisplayControl), new PropertyMetadata(default(string), (d, _) => { ((UserPhotoDisplayControl)d).SetPhotoLabel(); }));
    /// <summary>
    /// Read only during LoadLocalPhotoAsync, so it must be assigned before the Loaded event fires
    /// to have any effect.
    /// </summary>
    public VMUserDetail VM { get; set; }

    public UserPhotoDisplayControl()
    {
        this.InitializeComponent();
        // Called here so the caption reads "Photo" before any PhotoLabel value arrives.
        SetPhotoLabel();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // With both handlers removed, a control that is unloaded and then loaded again does not
        // reload its photo.
        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
    }

    /// <summary>
    /// As an async void handler returns no Task for a caller to observe, failures from loading,
    /// decoding or a faulted preload task are caught and logged here.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await LoadLocalPhotoAsync();
        }
        catch (Exception ex)
        {
            Logger.WriteException("UserPhotoDisplayControl_OnLoaded", ex);
        }
    }

    /// <summary>
    /// Loads the photo from the local photo file asynchronously.
    /// </summary>
    private async Task LoadLocalPhotoAsync()
    {
        // Set before the photo check so the name still shows when there is no photo file or no VM.
        userPhoto.DisplayName = VM?.UserLastName;

        if (VM?.HasPhotoFile != true)
        {
            return;
        }

        // Use preloaded photo if available, otherwise load from the photo file
        var photoBytes = VM.PreloadedPhotoTask != null
            ? await VM.PreloadedPhotoTask
            : await VM.LoadPhotoFileAsync();

        // With no bytes, the picture is left as it was.
        if (photoBytes == null)
        {
            return;
        }

        userPhoto.ProfilePicture = await CropToBitmapImageAsync(photoBytes, VM?.CropProperties);
    }

    public string Photo
    {
        get => (string)GetValue(PhotoProperty);
        set => SetValue(PhotoProperty, value);
    }
    public string PhotoLabel
    {
        get => (string)GetValue(PhotoLabelProperty);
        set => SetValue(PhotoLabelProperty, value);
    }

    /// <summary>
    /// Parses a crop string in "(x,y,width,height)" format and returns a cropped <see cref="BitmapImage"/>.
    /// Falls back to an uncropped image if parsing fails or cropProperties is null.
    /// </summary>
    private static async Task<BitmapImage> CropToBitmapImageAsync(byte[] bytes, string cropProperties)
    {
        // Fall back to full image if crop data is absent
        if (!string.IsNullOrEmpty(cropProperties))
        {
            try
            {
                // For example, "(10, 20, 100, 50)" loses its parentheses, splits into four parts
                // and parses to cx=10, cy=20, cw=100, ch=50. A part count other than four, or any
                // part that is not a non-negative integer, skips cropping.
                var parts = cropProperties.Trim('(', ')').Split(',');
                if (parts.Length == 4 &&
                    uint.TryParse(parts[0].Trim(), System.Globalization.NumberStyles.Integer,
                                  System.Globalization.CultureInfo.InvariantCulture, out var cx) &&
                    uint.TryParse(parts[1].Trim(), System.Globalization.NumberStyles.Integer,
                                  System.Globalization.CultureInfo.InvariantCulture, out var cy) &&
                    uint.TryParse(parts[2].Trim(), System.Globalization.NumberStyles.Integer,
                                  System.Globalization.CultureInfo.InvariantCulture, out var cw) &&
                    uint.TryParse(parts[3].Trim(), System.Globalization.NumberStyles.Integer,
                                  System.Globalization.CultureInfo.InvariantCulture, out var ch))
                {
                    // Decode the source image
                    using var srcStream = new MemoryStream(bytes);
                    var decoder = await BitmapDecoder.CreateAsync(srcStream.AsRandomAccessStream());

                    // The bounds limit the decoded pixels to the crop rectangle; any exception in
                    // the decode or encode steps is swallowed below, and the full image is used
                    // instead.
                    var transform = new BitmapTransform
                    {
                        Bounds = new BitmapBounds { X = cx, Y = cy, Width = cw, Height = ch }
                    };

                    var pixelData = await decoder.GetPixelDataAsync(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Ignore,
                        transform,
                        ExifOrientationMode.RespectExifOrientation,
                        ColorManagementMode.DoNotColorManage);

                    // In Bgra8 this holds cw*ch*4 bytes, for example 100*50*4 = 20000, matching
                    // the width and height given to SetPixelData.
                    var croppedBytes = pixelData.DetachPixelData();

                    using var croppedOutStream = new MemoryStream();
                    // Encoded as JPEG at quality 0.9, with alpha ignored as in the decode step.
                    var encoder = await BitmapEncoder.CreateAsync(
                        BitmapEncoder.JpegEncoderId,
                        croppedOutStream.AsRandomAccessStream(),
                        new BitmapPropertySet { { "ImageQuality", new BitmapTypedValue(0.9f, Windows.Foundation.PropertyType.Single) } });

                    encoder.SetPixelData(
                        BitmapPixelFormat.Bgra8,
                        BitmapAlphaMode.Ignore,
                        cw,
                        ch,
                        decoder.DpiX,
                        decoder.DpiY,
                        croppedBytes);

                    // The encoded data is in croppedOutStream only after this flush, so it must
                    // finish before ToArray.
                    await encoder.FlushAsync();

                    // A fresh stream over the bytes lets the BitmapImage read from position zero,
                    // not from the end where writing stopped.
                    using var resultStream = new MemoryStream(croppedOutStream.ToArray());
                    var cropped = new BitmapImage();
                    await cropped.SetSourceAsync(resultStream.AsRandomAccessStream());
                    return cropped;
                }
            }
            catch
            {
                // Fall through to uncropped image
            }
        }

        // Reached when there is no crop string, it fails to parse, or cropping throws.
        using var memStream = new MemoryStream(bytes);
        var image = new BitmapImage();
        await image.SetSourceAsync(memStream.AsRandomAccessStream());
        return image;
    }

    private void SetPhotoLabel()
    {
        // A null, empty or whitespace label falls back to "Photo".
        photoLabel.Text = !string.IsNullOrWhiteSpace(PhotoLabel) ? PhotoLabel : "Photo";
    }

    private void SetPhoto()
    {
        if (!string.IsNullOrEmpty(Photo))
        {
            // Photo must be an absolute URI string, since new Uri(string) throws on a relative
            // one.
            userPhoto.ProfilePicture = new BitmapImage(new Uri(Photo));
        }
        else
        {
            // A null or empty Photo clears the picture, including one set by the load path.
            userPhoto.ProfilePicture = null;
        }

    }
}
