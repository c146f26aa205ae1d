/*
 * Base view model for one slide of a CLM key message, combining the key message, the slide, the
 * file-system service and the present mode. Slide-derived values fall back to an empty string or
 * false when the slide or its fields are null. Labels come from the message manager or the
 * catalog. The virtual hooks for path, activation, zoom, rotation, media type and capture do
 * nothing or return neutral values here, so each subclass overrides only what it supports. The
 * active flag changes only through Activate and DeActivate.
 */
using ClmPlayer.Browser;
using ClmPlayer.Metadata;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using Windows.Foundation;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using CommonServiceLocator;
using SeltaVo.Settings;
using MessageManager = ClmPlayer.Utils.MessageManager;
using System.Diagnostics.CodeAnalysis;

namespace ClmPlayer.ViewModel
{
    public class VmContentItem : VMBase
    {
        #region Fields
        private LogicalPresentationSlide _slide;
        private bool _isActive;
        private bool _isPlaceholder;
        protected IFileSystemService _fileSystemHelper;
        protected ClmPresentState _presentMode;
        private IMessageService _messageService;
        private IVMNoSlidesZeroDataStateControl _noSlidesZeroDataStateVM;
        #endregion Fields

        #region Constructors
        [SuppressMessage("Critical Code Smell", "S2971:\"IEnumerables\" should be simplified", Justification = "Known, tech debt")]
        public VmContentItem(LogicalKeyMessage keyMsg, LogicalPresentationSlide slide, IFileSystemService fileSystemHelper, ClmPresentState presentMode)
        {
            KeyMessage = keyMsg;
            _slide = slide;
            _fileSystemHelper = fileSystemHelper;
            _presentMode = presentMode;
            // Resolved from the service locator rather than passed in, so it must be registered
            // before any content item is built.
            _messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>();
            
            // Every item gets its own zero-data-state view model, which CleanUp later releases.
            NoSlidesZeroDataStateVM = new VMNoSlidesZeroDataStateControl();

            // InitPath is virtual and called from the base constructor, so a subclass override
            // runs before the subclass constructor body. It can rely on the fields the base has
            // set just above, such as _fileSystemHelper and KeyMessage, but not on anything the
            // subclass constructor assigns.
            InitPath();
        }

        #endregion Constructors

        #region Properties

        #region public
        public MelneDor.Common.Applications.Models.LogicalKeyMessage KeyMessage { get; set; }
        public string SlideId
        {
            get
            {
                // A missing slide or a null Id both give an empty string, so callers never receive
                // null.
                if (_slide?.Id == null)
                {
                    return "";
                }
                return _slide.Id;
            }
        }

        public bool IsHidden
        {
            get
            {
                // A missing slide counts as not hidden.
                return _slide?.IsHidden ?? false;
            }
        }

        public string Sub_Presentation_vod__c
        {
            get
            {
                // Same null-to-empty rule as SlideId; HasSubPresentation depends on it.
                if (_slide?.SubPresentationId == null)
                {
                    return "";
                }
                return _slide.SubPresentationId;
            }
        }
        /// <summary>
        /// Whether the content item is active or not
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
        }
        public string ContentNotSupportedErrorMsg
        {
            get { return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_MediaNotSupported, "Content type not supported"); }
        }

        public bool IsViewed { get; set; }

        public ImageSource ImageSrc { get; set; }

        public FrameworkElement Browser { get; set; }

        /// <summary>
        /// Only code in this assembly can set this flag.
        /// </summary>
        public bool IsEmptyNoSlides { get; internal set; }

        public IVMNoSlidesZeroDataStateControl NoSlidesZeroDataStateVM
        {
            get { return _noSlidesZeroDataStateVM; }
            set
            {
                // SetProperty raises change notification, so the view sees the value cleared in
                // CleanUp.
                this.SetProperty(ref _noSlidesZeroDataStateVM, value);
            }
        }
        public string ContentNoSlidesMsg
        {
            get { return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_SLIDES,MessageCatalogConstants.MSG_CAT_CLM, "No Slides");}
        }
        public string ContactHostErrorMsg
        {
            get { return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_ContactHostError, "Please contact the host"); }
        }
        public string NotContentMsg
        {
            get { return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_SelectSlideToShareEngage, "Please select a slide on the left to begin sharing"); }
        }

        public IZoom ZoomUtils { get; set; }

        public ClmPresentState PresentMode
        {
            get { return _presentMode; }
        }

        public bool IsPlaceholder
        {
            get { return _isPlaceholder; }
            set { _isPlaceholder = value; }
        }

        public bool HasSubPresentation
        {
            // For example, a null SubPresentationId becomes "" and gives false, while "SP1" gives
            // true.
            get { return (!string.IsNullOrEmpty(Sub_Presentation_vod__c)); }
        }

        #endregion public

        #endregion Properties

        #region initialization

        public virtual void Init(ClmPlayerWebBrowser clmPlayerWebBrowser)
        {
        }

        #endregion  initialization

        #region public

        /// <summary>
        /// The base only clears the active flag. Overrides decide what to release and whether to
        /// use nextItem.
        /// </summary>
        public virtual void DeActivate(VmContentItem nextItem = null)
        {
            _isActive = false;
        }

        /// <summary>
        /// Has no await, so it finishes synchronously. Overrides may be declared without async, as
        /// the image item does.
        /// </summary>
        public virtual async void Activate()
        {
            _isActive = true;
        }

        public virtual void Refresh()
        {

        }

        public string GetKeyMsgPath()
        {
            // Path of the key message's media root folder, which subclasses combine with file
            // names.
            return ClmUtils.GetKeyMsgMediaRootFolderPath(KeyMessage);
        }

        /// <summary>
        /// The base leaves the path unresolved; each media subclass finds its own file.
        /// </summary>
        public virtual void InitPath()
        {

        }

        public virtual string GetMediaTypeSting()
        {
            return string.Empty;
        }

        public virtual MEDIA_TYPE GetMediaType()
        {
            // Unknown is the value for items whose subclass does not declare a media type.
            return MEDIA_TYPE.Unknown;
        }

        public virtual void DisableContent()
        {
        }

        public virtual void ApplyZoomAction(ZoomAction zoomAction, IPresenterView presenterView)
        {
        }

        public virtual void InitZoomAndPan(IZoomAndPan zoomAndPanCtrl)
        {
        }

        public virtual void InitZoom(IZoom zoomUtils)
        {

        }

        public virtual void Rotate(RotateAction rotateAction)
        {

        }

        /// <summary>
        /// Neutral rotation for content that cannot rotate; the image item overrides it.
        /// </summary>
        public virtual RotationState Rotation
        {
            get { return RotationState.None; }
        }

        public virtual void InitRotation(RotationState rotation)
        {

        }

        /// <summary>
        /// The null-conditional call lets CleanUp run more than once without throwing.
        /// </summary>
        public virtual void CleanUp()
        {
            NoSlidesZeroDataStateVM?.CleanUp();
            NoSlidesZeroDataStateVM = null;
        }

        public virtual async Task<ImageSource> CaptureContent()
        {
            // The base returns no image; a subclass that can render a snapshot overrides this.
            return null;
        }
        #endregion
    }
}
