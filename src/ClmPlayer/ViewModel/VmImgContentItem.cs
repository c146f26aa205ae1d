/*
 * Content item for an image slide. At construction InitPath resolves the first valid image file,
 * or a preview image when the key message's media type is not Img. The bitmap is loaded on
 * Activate and Refresh, and released on DeActivate and CleanUp. Rotation is stored in _rotation
 * while the item is inactive and delegated to the zoom-and-pan control while it is active.
 * DeActivate copies the control's rotation back and InitZoomAndPan pushes the stored value into a
 * new control, so rotation survives switching between slides.
 */
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using MelneDor.Common.Applications.Models;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace ClmPlayer.ViewModel
{
    public class VmImgContentItem : VmContentItem
    {
        #region Fields
        private string _path;
        private ImageSource _imageSrc;
        private IZoomAndPan _zoomAndPan;
        private RotationState _rotation = RotationState.None;

        #endregion Fields

        #region Constructors
        public VmImgContentItem(MelneDor.Common.Applications.Models.LogicalKeyMessage keyMsg, 
            MelneDor.Common.Applications.Models.LogicalPresentationSlide slide, 
            IFileSystemService fileSystemHelper, 
            ClmPresentState presentMode) : 
            base(keyMsg, slide, fileSystemHelper, presentMode)
        {
            // The base constructor has already assigned this field and already called InitPath,
            // which depends on it.
            _fileSystemHelper = fileSystemHelper;
        }

        #endregion Constructors

        #region Properties
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Hides rather than overrides the base ImageSrc, so code holding a VmContentItem reference
        /// reads the base auto-property, not this notifying one.
        /// </summary>
        public new ImageSource ImageSrc
        {
            get { return _imageSrc; }
            set
            {
                _imageSrc = value;
                OnPropertyChanged("ImageSrc");
            }
        }

        public override RotationState Rotation
        {
            get
            {
                // For example, while active with a control whose rotation is 90 degrees, 90 is
                // returned. Once deactivated, _rotation, which DeActivate set from that control,
                // is returned instead.
                return (IsActive && _zoomAndPan != null) ? _zoomAndPan.Rotation : _rotation;
            }
        }

        #endregion Properties

        #region initialization

        public override void InitPath()
        {
            string path = string.Empty;
            try
            {
                // An Img key message uses its own image file names; any other media type uses
                // preview image names, so non-image content can still be shown as a picture.
                List<string> imageList = ClmUtils.GetMediaType(KeyMessage, _fileSystemHelper, KeyMessage.IsWebsitePresentationSupported) == MediaType.Img
                    ? ClmUtils.GetValidImageFilenames(KeyMessage)
                    : ClmUtils.GetValidPreviewImgFilenames(KeyMessage);
                
                path = ClmUtils.GetFirstValidPath(KeyMessage, imageList);
            }
            catch (Exception ex)
            {
                // Any failure leaves the path empty, and loadImg then shows the placeholder
                // instead of throwing.
                Logger.WriteException(ex);
            }
            _path = path;
        }

        public override void InitRotation(RotationState rotation)
        {
            base.InitRotation(rotation);
            _rotation = rotation;
        }

        #endregion  initialization

        #region public

        public override void Activate()
        {
            base.Activate();
            loadImg();
        }

        public override void DeActivate(VmContentItem nextItem = null)
        {
            if (_zoomAndPan != null)
            {
                // The control's rotation is saved before the item becomes inactive, so the
                // Rotation getter and the next InitZoomAndPan use it.
                _rotation = _zoomAndPan.Rotation;
            }
            // base.DeActivate is called without nextItem.
            base.DeActivate();
            // Releases the bitmap while the slide is not shown; Activate and Refresh load it
            // again.
            ImageSrc = null;
        }

        public override void Refresh()
        {
            base.Refresh();
            loadImg();
        }

        private void loadImg()
        {
            try
            {
                // An empty path, left by InitPath when no file matched, shows placeholder 0
                // instead of failing.
                if(string.IsNullOrEmpty(Path))
                {
                    //Placeholder image if no valid path is provided
                    this.ImageSrc = VMThumbnail.LoadPlaceholder(0);
                }
                else 
                {
                    ImageSrc = _fileSystemHelper.GetBitmapImageFromFile(Path, 0, false);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public override string GetMediaTypeSting()
        {
            return "Image"; 
        }

        public override MEDIA_TYPE GetMediaType()
        {
            return MEDIA_TYPE.Image; 
        }

        public override void ApplyZoomAction(ZoomAction zoomAction, IPresenterView presenterView)
        {
            // Zooms around the current pointer position, or around (0,0) when no pointer point is
            // known.
            _zoomAndPan?.ApplyZoomAction(zoomAction, presenterView, _zoomAndPan.CurrentPointerPoint != null ? _zoomAndPan.CurrentPointerPoint.Position : new Windows.Foundation.Point());
        }

        public override void Rotate(RotateAction rotateAction)
        {
            _zoomAndPan?.Rotate(rotateAction);
        }

        public override void InitZoomAndPan(IZoomAndPan zoomAndPanCtrl)
        {
            base.InitZoomAndPan(zoomAndPanCtrl);
            _zoomAndPan = zoomAndPanCtrl;

            if (_zoomAndPan != null)
            {
                // Zoom is enabled only in Present mode and only when DisableActions does not
                // contain "zoom__v", matched case-insensitively. For example, Present mode with
                // DisableActions "ZOOM__V" gives false, and Present mode with a null
                // DisableActions gives true.
                _zoomAndPan.IsZoomAndPanEnabled = _presentMode == ClmPresentState.Present && (KeyMessage.DisableActions == null || !KeyMessage.DisableActions.Contains("zoom__v", StringComparison.OrdinalIgnoreCase));
                _zoomAndPan.IsRotationEnabled = _presentMode == ClmPresentState.Present;
                // Zoom starts fresh for every control, while the stored rotation is reapplied
                // after the reset.
                _zoomAndPan.ResetZoom();
                _zoomAndPan.Rotation = _rotation;
            }
        }

        /// <summary>
        /// The bitmap and control are released before the base clears the zero-data-state view
        /// model.
        /// </summary>
        public override void CleanUp()
        {
            ImageSrc = null;
            _zoomAndPan?.CleanUp();
            _zoomAndPan = null;
            base.CleanUp();
        }
        #endregion  public
    }
}
