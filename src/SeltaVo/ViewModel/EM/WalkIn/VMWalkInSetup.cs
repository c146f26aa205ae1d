/*
 * Backs the setup step before walk-in sign-in: it chooses the event name to show and can save an
 * edited display name back to the medical event. The constructor seeds EditEventName through
 * PrepareEventName, and edits to it also notify IsContinueEnabled. Whether the display-name field
 * exists and is editable is read from the medical_event__v describe metadata on every access
 * through the metadata provider. SaveData always copies the name into the shared data batch and
 * writes it to the event only when that field is present and editable. The brand picture list is
 * built lazily and starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.EM.WalkIn;
using Windows.Storage.Streams;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.EM.WalkIn
{
    public class VMWalkInSetup : TortenexObservableObject
    {
        private WalkInDataBatch _dataBatch;
        private List<BitmapImage> _brandPics;
        private BitmapImage _selectedImage;
        /// <summary>
        /// Field initialisers run before the constructor body, so the provider is already set when
        /// the constructor calls PrepareEventName.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMWalkInSetup(WalkInDataBatch dataBatch)
        {
            _dataBatch = dataBatch;
            EditEventName = PrepareEventName(_dataBatch.medicalEvent);
        }

        /// <summary>
        /// The display-name field counts as readable when it appears in the describe result; a
        /// missing describe gives false.
        /// </summary>
        public bool HasDisplayNameReadPermission
        {
            get
            {
                var objectDescribe = _metadataProvider.GetDescribeObjectResult("medical_event__v", null);
                if (objectDescribe == null)
                    return false;

                return objectDescribe.Fields.Any(x => x.Name == "event_display_name__v");
            }
        }
        /// <summary>
        /// Uses the metadata label of the display-name field and falls back to a fixed English
        /// label when the describe or the field is missing.
        /// </summary>
        public string EventDisplayNameLabel
        {
            get
            {
                var objectDescribe = _metadataProvider.GetDescribeObjectResult("medical_event__v", null);
                if (objectDescribe != null)
                {
                    var fieldMetadata = objectDescribe.Fields
                        .FirstOrDefault(x => x.Name == "event_display_name__v");
                    if (fieldMetadata != null)
                        return fieldMetadata.Label;
                }

                return "Event Display Name";
            }
        }

        public string WelcomeImageLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("WELCOME_IMAGE",
                            MessageCatalogConstants.MSG_TABLET_MEDICAL_EVENTS, "Welcome Image");
            }
        }

        public string CancelLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                            MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }
        public string ContinueLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CONTINUE,
                            MessageCatalogConstants.MSG_CAT_TABLET, "Continue");
            }
        }
        public string TitleLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("SIGN_IN_SETUP",
                            MessageCatalogConstants.MSG_CAT_EM, "Sign In Setup");
            }
        }
        public string NextLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("NEXT",
                            MessageCatalogConstants.MSG_CAT_VIEW, "Next");
            }
        }

        private string _editEventName = string.Empty;
        public string EditEventName
        {
            get { return _editEventName; }
            // Notifies only on a real change, and also notifies IsContinueEnabled because that
            // value depends on the name.
            set
            {
                if (_editEventName != value)
                {
                    _editEventName = value;
                    RaisePropertyChanged("EditEventName");
                    RaisePropertyChanged("IsContinueEnabled");
                }
            }
        }

        /// <summary>
        /// The first read builds the list through PrepareBrandPictures, and later reads return the
        /// same instance.
        /// </summary>
        public List<BitmapImage> BrandPictures
        {
            get
            {
                if (_brandPics == null)
                {
                    PrepareBrandPictures();
                }
                return _brandPics;
            }
        }

        /// <summary>
        /// A read-only name never blocks Continue; an editable name must be non-empty, e.g.
        /// clearing the text box disables Continue.
        /// </summary>
        public bool IsContinueEnabled
        {
            get
            {
                if (IsEditNameReadOnly)
                {
                    return true;
                }
                else
                {
                    return !string.IsNullOrEmpty(EditEventName);
                }
            }
        }

        /// <summary>
        /// Treated as read-only when the describe is missing, the field is absent or the field is
        /// not Editable. A missing describe therefore gives read-only here but no permission in
        /// HasDisplayNameReadPermission.
        /// </summary>
        public bool IsEditNameReadOnly
        {
            get
            {
                var objectDescribe = _metadataProvider.GetDescribeObjectResult("medical_event__v", null);
                if (objectDescribe == null) return true;
                var fieldMetadata = objectDescribe.Fields
                    .FirstOrDefault(x => x.Name == "event_display_name__v");

                return fieldMetadata == null || !fieldMetadata.Editable;
            }
        }

        public BitmapImage SelectedBitmapImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                if (_selectedImage != value)
                {
                    _selectedImage = value;
                    RaisePropertyChanged("SelectedBitmapImage");
                }
            }
        }

        /// <summary>
        /// The getter derives the value from the list, needing more than one picture; the setter
        /// ignores its value and only raises the change.
        /// </summary>
        public bool IsMoreBrandIcons
        {
            get
            {
                return _brandPics != null && _brandPics.Count > 1;
            }
            set
            {
                RaisePropertyChanged("IsMoreBrandIcons");
            }
        }

        public void PrepareBrandPictures()
        {
            // The list is created empty, so IsMoreBrandIcons ends up false and no image is
            // selected.
            _brandPics = new List<BitmapImage>();

            IsMoreBrandIcons = (_brandPics.Count > 0);

            if (_brandPics.Count > 0)
            {
                SelectedBitmapImage = _brandPics[0];
            }
        }

        /// <summary>
        /// The batch gets the name even when the event is not updated. The event is saved only when
        /// the field exists and is editable, and SelectFields limits the save to the display-name
        /// field.
        /// </summary>
        public void SaveData()
        {
            _dataBatch.EventDisplayName = EditEventName;
            if (!HasDisplayNameReadPermission)
                return;
            if (!IsEditNameReadOnly)
            {
                _dataBatch.medicalEvent.event_display_name__v = EditEventName;

                var dataService = new Repository.DataService();
                dataService.ObjectName = _dataBatch.medicalEvent.SObjName;
                dataService.SelectFields = new HashSet<string> { "event_display_name__v" };
                dataService.Save(_dataBatch.medicalEvent);
            }
        }

        public async Task GetLatestAttendeesByMiniSync()
        {
        }

        /// <summary>
        /// Decodes the base64 text into an in-memory stream and loads it into a new bitmap; an
        /// empty body or any exception during decoding or loading returns null. StoreAsync is
        /// waited on synchronously so the bytes are in the stream before SetSource reads it.
        /// </summary>
        private BitmapImage buildBitmapImageFromBase64(string body)
        {
            if (string.IsNullOrEmpty(body))
                return null;

            try
            {
                using (var memoryStream = new InMemoryRandomAccessStream())
                {
                    using (DataWriter writer = new DataWriter(memoryStream.GetOutputStreamAt(0)))
                    {
                        writer.WriteBytes(Convert.FromBase64String(body));
                        // Write the buffered data to the output stream.
                        writer.StoreAsync().AsTask().GetAwaiter().GetResult();
                    }
                    // Create the image and set its source to the memory-based stream
                    var imgBmp = new BitmapImage();
                    imgBmp.SetSource(memoryStream);
                    return imgBmp;
                }
            }
            catch { return null; }
        }

        private string PrepareEventName(MMedicalEvent medEvent)
        {
            // A null event gives an empty name; the display-name lookup below skips a null
            // event.
            var eventName = medEvent != null ? medEvent.name__v : string.Empty;
            // Without the display-name field the plain event name is used.
            if (!HasDisplayNameReadPermission)
                return eventName;

            // A non-empty display name wins over the event name, e.g. name__v "Dinner Talk" with
            // display name "Talk" gives "Talk", and an empty display name falls back to "Dinner
            // Talk".
            var eventDisplayName = medEvent?.GetValue("event_display_name__v") as string;
            if (!string.IsNullOrEmpty(eventDisplayName))
                return eventDisplayName;

            return eventName;
        }
    }
}
