using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using AutoMapper;

using SeltaVo.Repository;
using SeltaVo.Utils;
using System.Collections.Generic;

namespace SeltaVo.Model
{
    [DataContract]
    public class MCLMPresentationSlide : SObject
    {
        public bool UsingAlternateNamingConvention;

        /// <summary>
        ///     Indicates whether the slide needs to retrieve the media type from the content-type.xml file for engagements.
        /// </summary>
        public bool NeedToResetMediaType;

        private string _key_message__v;
        private string _clm_presentation__v;
        private MKeyMessage _keyMsg;
        private string _mandatory_slides__v;
        private string _mediaContentType_vod__c;
        private bool _isSubPresentationSlide;
        private bool _hasBeenViewed;
        public string ViewingCallId;
        private string _subPresentationId;
        private MCLMPresentation _subPresentation;
        private DirectoryInfo _clmPresFolder;
        private bool _selected;
        private ImageSource _thumbnail;
        private string _fullSlidePath;
        private string _presentationFolderName;
        /// <summary>
        /// Starts valid, so a slide is treated as well-formed until marked otherwise.
        /// </summary>
        private bool _isValidFileStructure_vod__c = true;

        public MCLMPresentationSlide()
        {
            SObjName = "clm_presentation_slide__v";
        }

        public string CLMPresentationId { get; set; }

        /// <summary>
        ///     This value is used to help determine the doTranscribeResult in CLM WebView2.
        /// </summary>
        public bool IsTraining { get; set; }

        /// <summary>
        ///     This FlipView item is used in SlideNotesView.
        /// </summary>
        public FlipViewItem SlideFlipviewItem { get; set; }

        public string TempMediaPath { get; set; }

        /// <summary>
        ///     This is a layer above the key_message__v that is used to obtain the localized title for the CLM presentation slide.
        /// </summary>
        public string Title { get; set; }

        public string Product { get; set; }

        public int display_order__v { get; set; }

        public string sub_presentation__v { get; set; }

        public string key_message__v
        {
            get => _key_message__v;
            set => _key_message__v = value;
        }

        public string clm_presentation__v
        {
            get => _clm_presentation__v;
            set => _clm_presentation__v = value;
        }

        public MKeyMessage KeyMessage
        {
            get => _keyMsg;
            set => _keyMsg = value;
        }

        public string mandatory_slides__v
        {
            get => _mandatory_slides__v;
            set => _mandatory_slides__v = value;
        }

        public bool IsValidFileStructure_vod__c
        {
            get => _isValidFileStructure_vod__c;
            set => _isValidFileStructure_vod__c = value;
        }

        public string MediaContentType_vod__c
        {
            get => _mediaContentType_vod__c;
            set => _mediaContentType_vod__c = value;
        }

        public bool IsDownloaded()
        {
            // A slide counts as downloaded only when it has a media file name and a valid file
            // structure; KeyMessage must not be null here.
            if (string.IsNullOrEmpty(KeyMessage.media_file_name__v) ||
                Convert.ToBoolean(IsValidFileStructure_vod__c) == false)
                return false;

            return true;
        }

        /// <summary>
        ///     This value is used to help determine whether the slide can be selected as a check box in the
        ///     engagement email or questionnaire preview.
        /// </summary>
        public bool IsSubPresentationSlide
        {
            get => _isSubPresentationSlide;
            set => _isSubPresentationSlide = value;
        }

        public bool HasBeenViewed
        {
            get => _hasBeenViewed;
            set => _hasBeenViewed = value;
        }

        /// <summary>
        ///     This value is only used for loading in the PDF sub-Presentation.
        /// </summary>
        public string SubPresentationId
        {
            get => _subPresentationId;
            set => _subPresentationId = value;
        }

        /// <summary>
        ///     This value is only used for loading in the PDF sub-Presentation.
        /// </summary>
        public MCLMPresentation SubPresentation
        {
            get => _subPresentation;
            set => _subPresentation = value;
        }

        public DirectoryInfo ClmPresFolder
        {
            get => _clmPresFolder;
            set => _clmPresFolder = value;
        }

        /// <summary>
        /// Exact, case-sensitive match on the media content type.
        /// </summary>
        public bool IsPowerPoint => "pptx".Equals(MediaContentType_vod__c);

        /// <summary>
        ///     This is for MSwipe-type presentations only. Indicates whether the current slide
        ///     is selected for multi-send email.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // Changes here raise no property notification, so bound views do not refresh on
                // their own.
                if (_selected != value) _selected = value;
            }
        }

        public ImageSource Thumbnail
        {
            get
            {
                // The first read blocks the caller until the thumbnail loads; if loading fails or
                // there is no media file, every later read tries again.
                if (_thumbnail == null) AsyncHelpers.RunSync(LoadThumbnail);
                return _thumbnail;
            }
            set
            {
                if (_thumbnail != value)
                {
                    _thumbnail = value;
                    RaisePropertyChanged(nameof(Thumbnail));
                }
            }
        }

        public string FullSlidePath
        {
            get => _fullSlidePath;
            set
            {
                if (_fullSlidePath != value)
                {
                    _fullSlidePath = value;
                    RaisePropertyChanged(nameof(FullSlidePath));
                }
            }
        }

        public string PresentationFolderName
        {
            get => _presentationFolderName;
            set
            {
                if (_presentationFolderName != value)
                {
                    _presentationFolderName = value;
                    RaisePropertyChanged(nameof(PresentationFolderName));
                }
            }
        }

        public MCLMPresentation GetPresentation()
        {
            // Uses the cached parent reference first, then loads only id, name__v and version__v
            // by CLMPresentationId and caches the result.
            var parent = GetParent("clm_presentation__vr");
            if (parent == null)
            {
                parent = DataServiceUtils.GetObjectFromId("clm_presentation__v", CLMPresentationId,
                    new HashSet<string> { "id", "name__v", "version__v" });
                if (parent != null)
                    References["clm_presentation__vr"] = parent;
            }

            if (parent == null)
                return null;

            // A parent of another type yields null.
            return parent as MCLMPresentation;
        }
        /// <summary>
        ///     Loads the thumbnail in Document Access.
        /// </summary>
        public async Task LoadThumbnail()
        {
            // Slides without a key message or media file keep a null thumbnail.
            if (KeyMessage == null || string.IsNullOrEmpty(KeyMessage.media_file_name__v))
                return;

            try
            {
                KeyMessage.SetMediaThumbFilePath();

                var thumbFile = new FileInfo(KeyMessage.MediaThumbFilePath);

                if (thumbFile != null)
                {
                    var thumb = new BitmapImage
                    {
                        DecodePixelHeight = 210
                    };
                    // The file stream is handed to the bitmap and not disposed here.
                    thumb.SetSource(thumbFile.OpenRead().AsRandomAccessStream());
                    Thumbnail = thumb;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
