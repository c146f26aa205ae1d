/*
 * Creates photo attachments for a parent record, either from a new camera capture or from an image
 * the user picks from the Pictures library. The camera path reads the photo_quality__v setting,
 * captures a file, writes the current GPS position into the image metadata when a location is
 * available, then hands the file to createNewAttachment. The library path goes straight to
 * createNewAttachment. createNewAttachment checks photo_quality__v again, Base64-encodes the file
 * into a new MAttachment and adds it to the parent's "Attachments" child list. When asked to, it
 * also saves the attachment and starts an automatic send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Localization;
using SeltaVo.ViewModel;
using SeltaVo.Sync;
using Windows.Storage.Streams;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Windows.Graphics.Imaging;
using Windows.Graphics.Display;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Utils
{
    public class AttachmentPhotoHelpers
    {
        /// <summary>
        /// Captures a photo with the camera, tags it with the current location and attaches it to the parent
        /// </summary>
        /// <param name="parent">parent object of attachment</param>
        /// <param name="SavePhoto"></param>
        /// <returns>MAttachment</returns>
        public static async Task<MAttachment> CapturePhotoAttachment(SObject parent, bool SavePhoto = false)
        {
            // A quality of 0 turns photo capture off, and the method returns null before the
            // camera opens. Settings 1 to 3 pick increasing maximum resolutions, and any other
            // value falls back to SmallVga.
            var photoQuality = TortenexSettings.GetIntegerWithDefault("photo_quality__v");
            var cameraCaptureUI = new CustomCameraCaptureUI();
            switch (photoQuality)
            {
                case 0:
                    {
                        return null;
                    }
                case 1:
                    {
                        cameraCaptureUI.MaxResolution = Windows.Media.Capture.CameraCaptureUIMaxPhotoResolution.SmallVga;
                        break;
                    }
                case 2:
                    {
                        cameraCaptureUI.MaxResolution = Windows.Media.Capture.CameraCaptureUIMaxPhotoResolution.MediumXga;
                        break;
                    }
                case 3:
                    {
                        cameraCaptureUI.MaxResolution = Windows.Media.Capture.CameraCaptureUIMaxPhotoResolution.HighestAvailable;
                        break;
                    }
                default:
                    {
                        cameraCaptureUI.MaxResolution = Windows.Media.Capture.CameraCaptureUIMaxPhotoResolution.SmallVga;
                        break;
                    }
            }

            // Location services start before the camera opens, so a position fix can be gathered
            // while the user takes the photo.
            GeolocatorUtils.startLocationServices();

            try
            {
                MAttachment newObj;
                // sf is null when the user cancels the camera, and in that case the method ends by
                // returning null.
                var sf = await cameraCaptureUI.CaptureFileAsync(Windows.Media.Capture.CameraCaptureUIMode.Photo);
                await GeolocatorUtils.getLocationUpdate();

                // Geotagging runs only when location services report ready and a photo exists;
                // otherwise the photo is attached without GPS metadata.
                if (GeolocatorUtils.IsLocationServiceRead && sf != null)
                {
                    //Workaround to save camera file with location data
                    IRandomAccessStream stream = await sf.OpenAsync(FileAccessMode.ReadWrite);
                    try
                    {
                        // The captured file is decoded and transcoded into an in-memory stream,
                        // because the encoder needs a separate output stream to write the new
                        // properties into.
                        var decoder = await BitmapDecoder.CreateAsync(stream);
                        try
                        {
                            using (InMemoryRandomAccessStream memStream = new InMemoryRandomAccessStream())
                            {
                                BitmapEncoder encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateForTranscodingAsync(memStream, decoder);

                                if (GeolocatorUtils.LocationServiceLongitude != null && GeolocatorUtils.LocationServiceLatitude != null)
                                {
                                    // Degrees are split into whole degrees, whole minutes and
                                    // scaled seconds, and each is stored as a numerator over a
                                    // denominator. For example, longitude -122.4194 gives ref W,
                                    // d=122, minutes 25.164, m=25, s=trunc(0.164×600000)=98400, so
                                    // the stored seconds are 98400/10000 = 9.84.
                                    decimal fDegree = (decimal)GeolocatorUtils.LocationServiceLongitude;
                                    string strLongitudeRef = string.Empty;
                                    if (fDegree < 0)
                                        strLongitudeRef = "W";
                                    else
                                        strLongitudeRef = "E";
                                    decimal fLongNoAbs = Math.Abs(fDegree);
                                    decimal d = decimal.Truncate(fLongNoAbs);
                                    decimal fMinutes = (fLongNoAbs - d) * 60;
                                    decimal m = decimal.Truncate(fMinutes);
                                    // The ×600000 factor pairs with the 10000 denominator, so
                                    // longitude seconds keep four decimal places.
                                    decimal s = decimal.Truncate((fMinutes - m) * 600000);

                                    Windows.Graphics.Imaging.BitmapPropertySet propertySet = new Windows.Graphics.Imaging.BitmapPropertySet();
                                    propertySet.Add("System.GPS.LongitudeNumerator", new Windows.Graphics.Imaging.BitmapTypedValue(new int[] { (int)d, (int)m, (int)s }, Windows.Foundation.PropertyType.UInt32Array));
                                    propertySet.Add("System.GPS.LongitudeDenominator", new Windows.Graphics.Imaging.BitmapTypedValue(new int[] { 1, 1, 10000 }, Windows.Foundation.PropertyType.UInt32Array));

                                    propertySet.Add("System.GPS.LongitudeRef", new Windows.Graphics.Imaging.BitmapTypedValue(strLongitudeRef, Windows.Foundation.PropertyType.String));
                                    string strLatitudeRef = string.Empty;
                                    fDegree = (decimal)GeolocatorUtils.LocationServiceLatitude;
                                    if (fDegree < 0)
                                        strLatitudeRef = "S";
                                    else
                                        strLatitudeRef = "N";
                                    decimal fLatNoAbs = Math.Abs(fDegree);
                                    decimal LatD = decimal.Truncate(fLatNoAbs);
                                    decimal LatfMinutes = (fLatNoAbs - LatD) * 60;
                                    decimal LatM = decimal.Truncate(LatfMinutes);
                                    // Latitude uses ×60000 over a denominator of 1000, which keeps
                                    // three decimal places. For example, 37.7749 gives N, LatD=37,
                                    // minutes 46.494, LatM=46, LatS=29640, so the stored seconds
                                    // are 29.64.
                                    decimal LatS = decimal.Truncate((LatfMinutes - LatM) * 60000);

                                    propertySet.Add("System.GPS.LatitudeNumerator", new Windows.Graphics.Imaging.BitmapTypedValue(new int[] { (int)LatD, (int)LatM, (int)LatS }, Windows.Foundation.PropertyType.UInt32Array));
                                    propertySet.Add("System.GPS.LatitudeDenominator", new Windows.Graphics.Imaging.BitmapTypedValue(new int[] { 1, 1, 1000 }, Windows.Foundation.PropertyType.UInt32Array));
                                    propertySet.Add("System.GPS.LatitudeRef", new Windows.Graphics.Imaging.BitmapTypedValue(strLatitudeRef, Windows.Foundation.PropertyType.String));

                                    await encoder.BitmapProperties.SetPropertiesAsync(propertySet);
                                    await encoder.FlushAsync();
                                    // The memory stream is rewound after the flush so the copy
                                    // reads the re-encoded image from its start.
                                    memStream.Seek(0);

                                    using (Stream dataStream = memStream.AsStream())
                                    {
                                        using (Stream toStream = stream.AsStream())
                                        {
                                            // The tagged image overwrites the captured file from
                                            // offset 0, so createNewAttachment later reads the
                                            // geotagged version from the same StorageFile.
                                            toStream.Position = 0;
                                            await dataStream.CopyToAsync(toStream);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                    finally
                    {
                        // The read/write stream is released here, before createNewAttachment opens
                        // the same file again.
                        stream.Dispose();
                        stream = null;
                    }
                }

                //Create Attachment
                if (sf != null)
                {
                    // savePhoto is passed through, and when it is true the attachment is saved and
                    // sent inside createNewAttachment.
                    newObj = await createNewAttachment(sf, parent, SavePhoto);

                    try
                    {
                        // The captured file is removed once its bytes live in the attachment. A
                        // failed delete is ignored so that the attachment is still returned.
                        await sf.DeleteAsync();
                    }
                    catch { }

                    return newObj;
                }
                sf = null;
            } catch { }
            return null;
        }

        public static async Task<MAttachment> AddPhotoLibraryAttachment(SObject parent, bool SavePhoto = false)
        {
            var openPicker = InitializeWithWindow(new FileOpenPicker());
            openPicker.ViewMode = PickerViewMode.Thumbnail;
            openPicker.SuggestedStartLocation = PickerLocationId.PicturesLibrary;
            // The commit button label comes from the message catalog, with "Attach" as the default
            // text.
            openPicker.CommitButtonText = MessageManager.getMessageCatalogWithDefault("ATTACH", MessageCatalogConstants.MSG_CAT_IPAD, "Attach");

            // Filter to include a sample subset of file types
            openPicker.FileTypeFilter.Add(".jpg");
            openPicker.FileTypeFilter.Add(".jpeg");
            openPicker.FileTypeFilter.Add(".png");
            openPicker.FileTypeFilter.Add(".bmp");
            openPicker.FileTypeFilter.Add(".gif");
            openPicker.FileTypeFilter.Add(".tif");
            openPicker.FileTypeFilter.Add(".tiff");

            // Open the picker for the user to pick a file
            var sf = await openPicker.PickSingleFileAsync();
            // A cancelled picker yields null, and a zero-byte file is also rejected with null, so
            // no empty attachment is created.
            if (sf != null)
            {
                var file = await sf.GetBasicPropertiesAsync();
                if (file != null && file.Size > 0)
                {
                    return await createNewAttachment(sf, parent, SavePhoto);
                }
            }
            return null;
        }

        /// <summary>
        /// Desktop WinRT pickers must be tied to the app's window handle before they are shown, or
        /// opening them fails.
        /// </summary>
        private static FileOpenPicker InitializeWithWindow(FileOpenPicker obj)
        {
            // Associate the picker object with an application Window.
            WinRT.Interop.InitializeWithWindow.Initialize(obj, App.WindowHandle);

            return obj;
        }

        /// <summary>
        /// Only when the flag is true, files larger than 36700160 bytes (35 × 1024 × 1024) are
        /// refused after a warning dialog, and the method returns false. Otherwise it returns true
        /// without reading any file properties.
        /// </summary>
        private static async Task<bool> ValidateStorageFile(bool sfFileUploadSupported, StorageFile sf)
        {
            if(sfFileUploadSupported)
            {
                //validate file size must be less than 35MB
                var file = await sf.GetBasicPropertiesAsync();
                if(file.Size > 36700160)
                {
                    var title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_FILE_TOO_LARGE, MessageCatalogConstants.MSG_CAT_COMMON, "File Too Large");
                    var errorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UPLOAD_FILE_SIZE_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "File data exceeded the maximum size limit of 35 MB.");
                    var ok = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");
                    await new View.Controls.TortenexWarning(title, errorMessage, ok, string.Empty, null, null, null).Show();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the new attachment.
        /// </summary>
        /// <param name="sf">The SF.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="savePhoto">if set to <c>true</c> [save photo].</param>
        /// <returns></returns>
        private static async Task<SeltaVo.Model.MAttachment> createNewAttachment(StorageFile sf, SObject parent, bool savePhoto)
        {
            // The quality setting is checked here as well, so library picks are also refused when
            // photo capture is turned off.
            var photoQuality = TortenexSettings.GetIntegerWithDefault("photo_quality__v");
            if (photoQuality == 0)
                return null;

            //validate file
            if (!await ValidateStorageFile(false, sf))
            {
                return null;
            }

            //Create Attachment
            var newObj = SObjectBuilder.CreateNewInstance("attachment__sys") as MAttachment;
            newObj.ParentId = parent.id;
            // The name joins the database's current time, the parent's object name and the file
            // extension. FileType already includes its leading dot, for example ".jpg".
            newObj.name__v = LocalizationUtils.getDBNow() + " " + parent.SObjName + sf.FileType;
            newObj.format__sys = sf.ContentType;
            //create the object with the byte stream directly - more memory efficient
            (var stringData, var bodyLength) = await MAttachment.RenderFileInBase64String(sf);
            // An empty encoding or a non-positive length means the file could not be read, and no
            // attachment is added to the parent.
            if (String.IsNullOrEmpty(stringData) || bodyLength <= 0)
            {
                return null;
            }
            newObj.Body = stringData;
            newObj.BodyLength = bodyLength;
            newObj.ParentObject = parent.SObjName;
            // The current login user and local time are stamped as modifier data, because these
            // values do not come back from the server for a locally created attachment.
            newObj.References["modified_by__v"] = MUser.LoginUser;
            newObj.modified_date__v = DateTime.Now;

            //----------not return from SFDC---------
            if (parent.Children.ContainsKey("Attachments") && (parent.Children["Attachments"] != null))
            {
                parent.Children["Attachments"].Add(newObj);
            }
            else
            {
                parent.Children["Attachments"] = new List<SObject>();
                parent.Children["Attachments"].Add(newObj);
            }

            // Saving and the automatic send happen only on request. Otherwise the caller gets an
            // attachment that exists only in the parent's in-memory children.
            if (savePhoto)
            {
                AttachmentAndContentDocumentUtil.DoAttachmentAndContentDocumentSave(newObj);
                RealTimeSyncUtils.TriggerAutoSend();
            }

            return newObj;
        }

        /// <summary>
        /// Get byte from file
        /// </summary>
        /// <param name="storageFile">Storage File</param>
        /// <returns>Byte array</returns>
        public static async Task<byte[]> GetByteFromFile(StorageFile storageFile)
        {
            var stream = await storageFile.OpenReadAsync();
            using (var reader = new DataReader(stream))
            {
                // The buffer is sized from the stream's length, and the whole file is loaded in
                // one LoadAsync call before the bytes are copied out.
                var fileBytes = new byte[stream.Size];
                await reader.LoadAsync((uint)stream.Size);
                reader.ReadBytes(fileBytes);
                return fileBytes;
            }
        }
    }
}
