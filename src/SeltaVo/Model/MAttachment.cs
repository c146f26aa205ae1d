/*
 * Models one attachment record on top of SObject, giving access to its stored file, its display
 * metadata and its image thumbnails. The sys-named properties read and write the existing SObject
 * members (Name, id, ParentId and so on), so a record can be filled through either naming scheme.
 * The static dictionaries map the other names to the sys names. Content name, extension and path
 * are worked out lazily through service-located providers and cached in fields: ContentPath
 * depends on ContentName, and ContentName depends on attachment_id__sys and format__sys. Images
 * come from the base64 Body when it is present, otherwise from the file in the content folder, and
 * thumbnail building sets AttachmentImage, which raises a change notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Microsoft.UI.Xaml.Media.Imaging;
using SRW = System.Runtime.InteropServices.WindowsRuntime;
using CommonServiceLocator;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    /// <summary>
    /// Most setters raise property change only when the value really changes, so bindings are not
    /// refreshed by a repeated assignment of the same value.
    /// </summary>
    public class MAttachment : SObject
    {
        /// <summary>
        /// Caches the provider-built content name; InitContentName fills it only while it is null,
        /// so assigning it directly overrides the provider.
        /// </summary>
        public string _contentName;
        private string _contentPath;
        /// <summary>
        /// Cache for ContentExtension. After the first read it is never null, because the getter
        /// stores InitContentExtension's result, which is at worst an empty string.
        /// </summary>
        private string _contentExternsion;
        private string _description;
        private string _body;
        /// <summary>
        /// Size in bytes, exposed as size__sys and formatted by BodyLengthWithUnit.
        /// </summary>
        private int _bodyLength;
        private string _downloadId;

        private bool _isDeleteBlocked;
        private bool _isEditBlocked;
        private BitmapImage _attachmentImage;
        /// <summary>
        /// True while BuildAttachmentImageThumbNail runs, so overlapping calls return early instead
        /// of decoding the same image twice.
        /// </summary>
        private bool _isThumbnailLoading;

        /// <summary>
        /// Not backed by any SObject member; its name is one of the extra fields returned by
        /// GetAllAttachmentSysFields.
        /// </summary>
        public string md5checksum__sys { get; set; } = string.Empty;

        /// <summary>
        /// Keys are the names used elsewhere on the record and values are the sys property names
        /// below. WhenAttachmentSysGetAssociatedFieldName looks up keys here, and
        /// GetAllAttachmentSysFields starts from its values.
        /// </summary>
        public static readonly Dictionary<string, string> MappingSfdcNameToSysName =
                new Dictionary<string, string>
                {
                    { "id", "attachment_id__sys" },
                    { "name__v", "file_name__sys" },
                    { "ParentId", "object_record_id__sys" },
                    { "ParentObject", "object_name__sys" },
                    { "modified_by__v", "modified_by__sys" },
                    { "created_by__v", "created_by__sys" },
                    { "modified_date__v", "modified_date__sys" },
                    { "created_date__v", "created_date__sys" },
                    { "BodyLength", "size__sys" },
                    { "ContentType", "format__sys" }
                };

        /// <summary>
        /// Same pairs as MappingSfdcNameToSysName, except BodyLength and ContentType, so size and
        /// format are not part of this mapping.
        /// </summary>
        public static readonly Dictionary<string, string> MappingSfdcNameToSysNameForMerge =
        new Dictionary<string, string>
        {
            { "id", "attachment_id__sys" },
            { "name__v", "file_name__sys" },
            { "ParentId", "object_record_id__sys" },
            { "ParentObject", "object_name__sys" },
            { "modified_by__v", "modified_by__sys" },
            { "created_by__v", "created_by__sys" },
            { "modified_date__v", "modified_date__sys" },
            { "created_date__v", "created_date__sys" }
        };

        #region |  Constructors  |

        /// <summary>
        /// 1024 × 1024 = 1048576 bytes; BodyLengthWithUnit switches from KB to MB at this size.
        /// </summary>
        const double _mb = 1024 * 1024;
        // Cap the on-screen thumbnail at ~140 px so a full-size base64 or disk
        // image isn't decoded eagerly.
        private const int ThumbnailDecodeWidth = 140;

        public MAttachment()
        {
            // Marks the instance as an attachment__sys record for the SObject base.
            SObjName = "attachment__sys";
        }

        /// <summary>
        /// Resolved when the object is built, so the service locator must already be set up before
        /// any MAttachment is created, including ones built by mapping or queries.
        /// </summary>
        private readonly ICommonFolderPathProvider _commonFolderPathProvider = ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();

        #endregion

        #region |  Public Properties  |

        public virtual string ContentType
        {
            get; set;
        }

        /// <summary>
        /// Has no setter, so the name always comes from InitContentName, or from a direct write to
        /// the public field.
        /// </summary>
        public virtual string ContentName
        {
            get
            {
                InitContentName();
                return _contentName;
            }
        }
        public string ParentId
        {
            get; set;
        }
        public string ParentObject
        {
            get; set;
        }

        /// <summary>
        /// Built once from the content folder and ContentName. Later changes to id or format do not
        /// update it.
        /// </summary>
        public string ContentPath
        {
            get
            {
                InitContentPath();
                return _contentPath;
            }
        }

        /// <summary>
        /// Computed once; e.g. a format the provider maps to ".jpeg" is stored as ".jpg".
        /// </summary>
        public string ContentExtension
        {
            get
            {
                if (_contentExternsion == null)
                {
                    _contentExternsion = InitContentExtension();
                }

                return _contentExternsion;
            }
        }

        public string ProductName
        {
            get; set;
        }

        /// <summary>
        /// Description Property
        /// </summary>
        public virtual string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged(nameof(Description));
                }
            }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                if (_body != value)
                {
                    _body = value;
                    RaisePropertyChanged(nameof(Body));
                }
            }
        }

        public virtual int BodyLength
        {
            get { return _bodyLength; }
            set
            {
                if (_bodyLength != value)
                {
                    _bodyLength = value;
                    RaisePropertyChanged(nameof(BodyLength));
                }
            }
        }

        public string DownloadId
        {
            // Falls back to the record id when no separate download id was set or it was set to an
            // empty string.
            get { return (_downloadId == null || _downloadId == string.Empty) ? id : _downloadId; }
            set
            {
                if (_downloadId != value)
                {
                    _downloadId = value;
                    RaisePropertyChanged(nameof(DownloadId));
                }
            }
        }

        /// <summary>
        /// Recomputed on every read, with a provider lookup each time, so binding to it repeatedly
        /// repeats that work.
        /// </summary>
        public bool DownloadNeeded
        {
            get
            {
                var fileContent = GetFileContent();

                // the file name can get whether the file has been downloaded in the new implementation.
                try
                {
                    // A non-empty file name under the content folder means a local copy exists.
                    // Any exception from that check is ignored and the body check below decides
                    // instead.
                    if (!string.IsNullOrEmpty(fileContent.FileNameUnderContentFolder()))
                    {
                        return false;
                    }
                }
                catch { }

                // get body content - if not empty , then no download is needed.
                var content = fileContent.DocumentContentAsByteArray();
                // No local file and no body bytes means the content must still be downloaded.
                if (content == null || content.Length == 0)
                    return true;
                return false;
            }
        }

        #endregion

        #region |  Attachment Specific Properties  |
        /// <summary>
        /// The sys-named properties below store nothing of their own; each one reads and writes an
        /// existing member.
        /// </summary>
        public string file_name__sys
        {
            get { return Name; }

            set { Name = value; }
        }

        public string attachment_id__sys
        {
            get { return id; }

            set { id = value; }
        }

        public string format__sys
        {
            get { return ContentType; }

            set { ContentType = value; }
        }


        public string created_by__sys
        {
            get { return created_by__v; }

            set { created_by__v = value; }
        }

        public string modified_by__sys
        {
            get { return modified_by__v; }

            set { modified_by__v = value; }
        }

        public DateTime created_date__sys
        {
            get { return created_date__v; }

            set { created_date__v = value; }
        }

        public DateTime? modified_date__sys
        {
            get { return modified_date__v; }

            set { modified_date__v = value; }
        }

        public string object_record_id__sys
        {
            get { return ParentId; }

            set { ParentId = value; }
        }

        public string object_name__sys
        {
            get { return ParentObject; }

            set { ParentObject = value; }
        }

        /// <summary>
        /// Goes through BodyLength, so setting it also raises the BodyLength change notification.
        /// </summary>
        public int size__sys
        {
            get { return BodyLength; }

            set { BodyLength = value; }
        }

        public string description__sys
        {
            get { return Description; }

            set { Description = value; }
        }

        /// <summary>
        /// Plain auto-properties with no SObject counterpart; both names are in
        /// GetAllAttachmentSysFields.
        /// </summary>
        public int attachment_version__sys
        {
            get; set;
        }

        public bool latest_version__sys
        {
            get; set;
        }

        #endregion

        /// <summary>
        /// Asks the provider for a template on each call; DownloadNeeded depends on it.
        /// </summary>
        public IFileContentTemplate GetFileContent()
        {
            return ServiceLocator.Current.GetInstance<IFileContentTemplateProvider>().GetFileContent(this);
        }

        /// <summary>
        /// Prefers name__v; otherwise uses the "Title" value when it is a string, and an empty
        /// string in all other cases.
        /// </summary>
        public string NameOrTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(name__v))
                {
                    return name__v;
                }
                else
                {
                    return GetValue("Title") as string ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Return true if we should disable delete button
        /// </summary>
        public bool IsDeleteBlocked
        {
            get { return _isDeleteBlocked; }

            set
            {
                if (_isDeleteBlocked != value)
                {
                    _isDeleteBlocked = value;
                    RaisePropertyChanged(nameof(IsDeleteBlocked));
                }
            }
        }

        /// <summary>
        /// Return true if we should disable edit button
        /// </summary>
        public bool IsEditBlocked
        {
            get { return _isEditBlocked; }

            set
            {
                if (_isEditBlocked != value)
                {
                    _isEditBlocked = value;
                    RaisePropertyChanged(nameof(IsEditBlocked));
                }
            }
        }

        /// <summary>
        /// Editability and deletability follow only the two blocked flags. CanRecordBeEditted and
        /// CanRecordBeDeleted return true whatever parent is passed.
        /// </summary>
        public override bool IsDeleteable()
        {
            return !IsDeleteBlocked;
        }

        public override bool IsEditable()
        {
            return !IsEditBlocked;
        }

        /// <summary>
        /// Same provider call as InitContentName, but the result is not cached.
        /// </summary>
        public virtual string getSignatureImageContentName()
        {
            return ServiceLocator.Current.GetInstance<IContentNameProvider>().GetContentName(attachment_id__sys, format__sys);
        }

        public virtual bool CanRecordBeEditted(SObject ParentObj)
        {
            return true;
        }

        public virtual bool CanRecordBeDeleted(SObject ParentObj)
        {
            return true;
        }

        protected virtual void InitContentName()
        {
            if (_contentName == null)
            {
                _contentName = ServiceLocator.Current.GetInstance<IContentNameProvider>().GetContentName(attachment_id__sys, format__sys);
            }
        }

        /// <summary>
        /// Any ArgumentException from the provider is logged and leaves the extension null, so the
        /// caller stores an empty string. Other exceptions propagate to the ContentExtension
        /// getter.
        /// </summary>
        protected virtual string InitContentExtension()
        {
            try
            {
                _contentExternsion = ServiceLocator.Current.GetInstance<IContentNameProvider>().GetContentExtension(format__sys);
                // The comparison ignores case, so ".JPEG" also becomes ".jpg". This keeps a single
                // spelling for IsImageFileExtension and FileTypeIcon.
                if (_contentExternsion?.ToLower() == ".jpeg")
                {
                    _contentExternsion = ".jpg";
                }
            }
            catch (ArgumentException ex)
            {
                Logger.Error("InitContentExtension", ex.Message);
            }

            return _contentExternsion ?? string.Empty;
        }

        private void InitContentPath()
        {
            if (_contentPath == null)
            {
                // Joins the content folder with ContentName, then converts the result to its 8.3
                // short form through the extension method. Reading ContentName here fills that
                // cache as well.
                _contentPath = Path.Combine(_commonFolderPathProvider.ContentFolder, ContentName).ToShortPath_8point3_Name();
            }
        }

        public bool IsTxtFileExtension()
        {
            // Throws NullReferenceException only if an override of InitContentExtension returns
            // null; the base version returns an empty string instead.
            return ContentExtension.ToLower() == ".txt";
        }

        /// <summary>
        /// Returns true at once if Body is already set. Otherwise it loads Body from the local data
        /// service and reports whether a non-empty value was found. Loading sets the Body property,
        /// which raises its change notification.
        /// </summary>
        public virtual bool HasBody()
        {
            bool hasBody = false;
            if (string.IsNullOrEmpty(Body))
            {
                // Each single quote is doubled to stay inside the quoted literals below, e.g. ab'c
                // becomes ab''c.
                var escapedId = id?.Replace("'", "''");
                IDataService ds = DataServiceFactory.GetInstance("attachment__sys");
                ds.ObjectName = "attachment__sys";
                // One value is matched against three id columns, so the record is found by its
                // server id, its mobile id or its attachment id.
                ds.WhereClause = $"id = '{escapedId}' or mobile_id__v = '{escapedId}' or attachment_id__sys = '{escapedId}'";
                ds.SelectFields = new HashSet<string> { "Body" };
                ds.Execute(true);
                // Only a single match fills Body. With zero or several matches Body stays empty
                // and the method returns false.
                if (ds.GetSObjects().Count == 1)
                {
                    Body = (ds.GetSObjects()[0] as MAttachment).Body;
                    if (!string.IsNullOrEmpty(Body))
                    {
                        hasBody = true;
                    }
                }
            }
            else
            {
                return true;
            }
            return hasBody;
        }

        /// <summary>
        /// Decodes the whole image at full size. A missing or invalid base64 Body, or any decode
        /// error, is swallowed and gives null.
        /// </summary>
        public BitmapImage buildBitmapImageFromBase64()
        {
            try
            {
                using (var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream())
                {
                    using (var dataWriter = new Windows.Storage.Streams.DataWriter(stream.GetOutputStreamAt(0)))
                    {
                        dataWriter.WriteBytes(Convert.FromBase64String(Body));
                        // Blocks the calling thread until the bytes are stored, so the image
                        // source is set only after the whole buffer is written.
                        dataWriter.StoreAsync().AsTask().GetAwaiter().GetResult();
                    }

                    var image = new BitmapImage();
                    image.SetSource(stream);
                    return image;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns null for non-image extensions and when there is neither a Body nor a downloaded
        /// file. Unlike the thumbnail path, it decodes at full resolution.
        /// </summary>
        public BitmapImage FullImage
        {
            get
            {
                if (IsImageFileExtension())
                {
                    if (String.IsNullOrEmpty(Body))
                    {
                        if (UserContentUtils.ContentFileExists(ContentName))
                        {
                            return new BitmapImage(new Uri(ContentPath));
                        }
                    }
                    else
                    {
                        return buildBitmapImageFromBase64();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns false for AttachmentImage, so assigning a thumbnail is not reported as a user
        /// change by this override. All other names go to the base.
        /// </summary>
        protected override bool UserChangedProperty(string name)
        {
            if ("AttachmentImage".IsSameAs(name))
                return false;
            return base.UserChangedProperty(name);
        }

        public BitmapImage AttachmentImage
        {
            get
            {
                return _attachmentImage;
            }
            set
            {
                if (_attachmentImage != value)
                {
                    _attachmentImage = value;
                    RaisePropertyChanged(nameof(AttachmentImage));
                }
            }
        }

        /// <summary>
        /// Does nothing when a build is running or a thumbnail already exists. Otherwise images are
        /// decoded from Body or the local file, and other files get a shell thumbnail.
        /// </summary>
        public virtual async Task BuildAttachmentImageThumbNail()
        {
            // Already loading or thumbnail has been loaded, return directly
            if (_isThumbnailLoading || AttachmentImage != null)
            {
                return;
            }

            // Set before the first await, so a second call made while this one is suspended
            // returns at the guard above.
            _isThumbnailLoading = true;
            try
            {
                if (IsImageFileExtension())
                {
                    if (String.IsNullOrEmpty(Body))
                    {
                        // Fills Body from the data store if possible. The result is ignored
                        // because buildImageThumbNail checks Body again and falls back to the
                        // local file.
                        HasBody();
                    }

                    BitmapImage temp = await buildImageThumbNail();
                    if (temp != null)
                    {
                        AttachmentImage = temp;
                    }
                }
                else
                {
                    // use ms builtin for non picture
                    var iA = await buildImageThumbNailNonPicture();
                    if (iA != null)
                    {
                        BitmapImage bi = new BitmapImage();
                        // The shell thumbnail stream is copied into the bitmap first and disposed
                        // afterwards, so the source is read before the stream is released.
                        await bi.SetSourceAsync(iA.AsRandomAccessStream());
                        await iA.DisposeAsync();

                        AttachmentImage = bi;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure AttachmentImage stays null, and the flag is cleared below, so a later
                // call tries again.
                Logger.Error("BuildAttachmentImageThumbNail", ex.Message);
            }
            finally
            {
                _isThumbnailLoading = false;
            }
        }

        public string LastModifiedUserName
        {
            get
            {
                string userName = string.Empty;
                // Empty unless the References map holds a modified_by__v entry; the name then
                // comes from that referenced record.
                if (References != null && References.ContainsKey("modified_by__v"))
                {
                    userName = References["modified_by__v"].name__v;
                }
                return userName;
            }
        }

        public string TypeText
        {
            get
            {
                // Localized "Type" label, with the plain word as default when the catalog has no
                // entry.
                return MessageManager.getMessageCatalogWithDefault("TYPE", MessageCatalogConstants.MSG_CAT_COMMON, "Type");
            }
        }

        /// <summary>
        /// E.g. 1536 bytes is below 1048576, so it gives 1536 / 1024 = 1.5 shown in fixed-point as
        /// KB; 3145728 bytes gives 3 shown as MB. The "f" format uses the decimal count of
        /// LocalizationUtils.Culture.
        /// </summary>
        public string BodyLengthWithUnit
        {
            get
            {
                double size;
                if (BodyLength < _mb)
                {
                    size = BodyLength / 1024d;
                    return string.Format("{0} KB", size.ToString("f", LocalizationUtils.Culture));
                }
                double sizeInMb = BodyLength / _mb;
                return string.Format("{0} MB", sizeInMb.ToString("f", LocalizationUtils.Culture));
            }
        }

        public string FileTypeAndSizeText
        {
            get
            {
                // E.g. ".pdf" with 1536 bytes gives "pdf (1.50 KB)" when the culture uses two
                // decimals.
                return ContentExtension.TrimStart('.') + " (" + BodyLengthWithUnit + ")";
            }
        }

        public Uri FileTypeIconOrDownload
        {
            get
            {
                // Shows the file-type icon once content is local, and a download icon otherwise.
                // Each read runs the DownloadNeeded checks.
                if (!DownloadNeeded)
                {
                    return FileTypeIcon;
                }
                return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-download.svg");
            }
        }

        public Uri FileTypeIcon
        {
            get
            {
                // Null for an empty extension, which also keeps Substring(1) below from failing on
                // an empty string.
                if (string.IsNullOrEmpty(ContentExtension))
                {
                    return null;
                }
                Uri icon;
                // Drops the leading dot and lowercases, e.g. ".DOCX" becomes "docx". Any extension
                // not matched below gets the unknown icon.
                string extension = ContentExtension.Substring(1).ToLower();
                if (extension == "doc" || extension == "docx")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-doc.svg");
                }
                else if (extension == "xls" || extension == "xlsx" || extension == "csv")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-excel.svg");
                }
                else if (extension == "svg" || extension == "png" || extension == "gif")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-generic-image.svg");
                }
                else if (extension == "mp4" || extension == "mov")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-generic-movie.svg");
                }
                else if (extension == "log")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-generic-text.svg");
                }
                else if (extension == "jpg" || extension == "jpeg")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-jpg.svg");
                }
                else if (extension == "pdf")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-pdf.svg");
                }
                else if (extension == "ppt" || extension == "pptx")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-powerpoint.svg");
                }
                else if (extension == "txt")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-text.svg");
                }
                else if (extension == "url")
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-url.svg");
                }
                else
                {
                    icon = new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-document-unknown.svg");
                }
                return icon;
            }
        }

        /// <summary>
        /// Returns null when content is not local. Otherwise it gets the local file path from the
        /// retrieve template and asks Windows for a thumbnail at ThumbnailDecodeWidth. The caller
        /// owns and disposes the returned stream.
        /// </summary>
        private async Task<Stream> buildImageThumbNailNonPicture()
        {
            if (DownloadNeeded)
            {
                return null;
            }
            var si = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IFileContentTemplateProvider>().GetRetrieveFileContent(this).GetFileWithContent();
            // An empty or null path means there is no file to ask the shell for, so no thumbnail
            // is made.
            if (!string.IsNullOrEmpty(si))
            {
                StorageFile storageFile = await StorageFile.GetFileFromPathAsync(si);
                var item = await storageFile.GetThumbnailAsync(ThumbnailMode.SingleItem, ThumbnailDecodeWidth, ThumbnailOptions.ResizeThumbnail);
                return item.AsStream();
            }
            return null;
        }

        /// <summary>
        /// Uses the downloaded file when Body is empty, and decodes Body otherwise. Both paths
        /// decode only to ThumbnailDecodeWidth logical pixels. Returns null when there is neither a
        /// body nor a file.
        /// </summary>
        private async Task<BitmapImage> buildImageThumbNail()
        {
            if (String.IsNullOrEmpty(Body))
            {
                if (UserContentUtils.ContentFileExists(ContentName))
                {
                    return new BitmapImage()
                    {
                        DecodePixelType = Microsoft.UI.Xaml.Media.Imaging.DecodePixelType.Logical,
                        DecodePixelWidth = ThumbnailDecodeWidth,
                        UriSource = new Uri(ContentPath)
                    };
                }
            }
            else
            {
                // Decoding the base64 image body can be expensive: move it off the
                // UI thread so opening a document with many images doesn't block,
                // and only decode the thumbnail size (not the full image).
                var bytes = await Task.Run(() => Convert.FromBase64String(Body));
                // Decode size is set before the source, so the decoder produces only a
                // 140-pixel-wide image.
                BitmapImage retVal = new BitmapImage()
                {
                    DecodePixelType = Microsoft.UI.Xaml.Media.Imaging.DecodePixelType.Logical,
                    DecodePixelWidth = ThumbnailDecodeWidth
                };
                var ims = new Windows.Storage.Streams.InMemoryRandomAccessStream();
                try
                {
                    using (var dataWriter = new Windows.Storage.Streams.DataWriter(ims.GetOutputStreamAt(0)))
                    {
                        dataWriter.WriteBytes(bytes);
                        await dataWriter.StoreAsync();
                        await dataWriter.FlushAsync();
                        // Detaching keeps the writer's disposal from closing ims before the bitmap
                        // has read it.
                        dataWriter.DetachStream();
                    }

                    // Rewinds so the decoder reads from the first byte of the written data.
                    ims.Seek(0);
                    await retVal.SetSourceAsync(ims);
                }
                finally
                {
                    // Runs only after SetSourceAsync has completed, or after a failure, so the
                    // stream is never released while it is still being read.
                    ims.Dispose();
                }
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Uppercasing makes the check case-insensitive, e.g. ".png" matches ".PNG".
        /// </summary>
        public bool IsImageFileExtension()
        {
            switch (ContentExtension.ToUpper())
            {
                // image can be multiple files
                case ".JPG":
                case ".PNG":
                case ".BMP":
                case ".GIF":
                case ".TIF":
                case ".JPEG":
                case ".TIFF":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Deletes the downloaded file when its last write time is older than the record's modified
        /// date, so the next access sees DownloadNeeded and fetches fresh content. Text files,
        /// records without a modified date and an empty path are skipped.
        /// </summary>
        public virtual void RemoveOutdatedContent()
        {
            if (string.IsNullOrEmpty(ContentPath) || IsTxtFileExtension() || !modified_date__v.HasValue)
            {
                return;
            }

            try
            {
                if (File.Exists(ContentPath))
                {
                    var fileInfo = new FileInfo(ContentPath);
                    if (fileInfo != null && fileInfo.Exists)
                    {
                        // Compares raw ticks: the file time is in UTC, and modified_date__v is
                        // used as stored, with no conversion.
                        if (fileInfo.LastWriteTimeUtc.Ticks < modified_date__v.Value.Ticks)
                        {
                            DeleteContentFile();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the cached file at ContentPath if it exists; errors are caught and not rethrown.
        /// </summary>
        private void DeleteContentFile()
        {
            try
            {
                // Need to double check if the content file exists or not.
                // If not, per product's requirement, return directly without doing anything.
                if (File.Exists(ContentPath))
                {
                    File.Delete(ContentPath);
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        /// <summary>
        /// True when either action is allowed, so the more button is hidden only when both edit and
        /// delete are blocked.
        /// </summary>
        public bool IsAbleToShowMoreBtn
        {
            get
            {
                return IsDeleteable() || IsEditable();
            }
        }

        /// <summary>
        /// Reads a picked file completely into memory and returns its base64 text with the byte
        /// count. A null file, a short read or any exception gives (null, -1).
        /// </summary>
        public static async Task<(string, int)> RenderFileInBase64String(StorageFile inputFile)
        {
            var errRet = (default(string), -1);
            if (inputFile == null)
            {
                return errRet;
            }
            // get byteArr and bytes.length
            try
            {
                using var fs = await inputFile.OpenStreamForReadAsync();
                if (fs != null)
                {
                    // The length is cast to int, so the whole file has to fit into a single byte
                    // array.
                    var size = (int)fs.Length;
                    var bytes = new byte[size];
                    fs.Seek(0, SeekOrigin.Begin);
                    var numBytesToRead = await fs.ReadAsync(bytes, 0, size);
                    // Only one ReadAsync call is made, so a read that returns fewer bytes than the
                    // length counts as failure rather than being retried.
                    if (numBytesToRead == size)
                    {
                        return (Convert.ToBase64String(bytes), bytes.Length);
                    }
                    else
                    {
                        // An unexpected error occurred.
                        return errRet;
                    }
                }
                else
                {
                    return errRet;
                }
            }
            catch (Exception)
            {
                return errRet;
            }
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it freely. size__sys and
        /// format__sys are already among the dictionary values, so adding them again puts each in
        /// the list twice.
        /// </summary>
        public static List<string> GetAllAttachmentSysFields()
        {
            List<string> attachmentFields = MappingSfdcNameToSysName.Values.ToList();
            attachmentFields.Add("description__sys");
            attachmentFields.Add("size__sys");
            attachmentFields.Add("latest_version__sys");
            attachmentFields.Add("md5checksum__sys");
            attachmentFields.Add("attachment_version__sys");
            attachmentFields.Add("format__sys");
            return attachmentFields;
        }

        /// <summary>
        /// Translates a field name only for attachment__sys. E.g. ("attachment__sys", "name__v")
        /// gives "file_name__sys", while any other object or an unmapped name is returned
        /// unchanged. Both the object name and the key match case-sensitively.
        /// </summary>
        public static String WhenAttachmentSysGetAssociatedFieldName(String objectName, String fieldName)
        {
            String sfdcFieldName;
            if (objectName == "attachment__sys"
                && MappingSfdcNameToSysName.TryGetValue(fieldName, out sfdcFieldName))
            {
                return sfdcFieldName;
            }

            return fieldName;
        }

    }
}
