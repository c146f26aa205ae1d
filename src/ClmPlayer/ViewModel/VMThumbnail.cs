/*
 * Holds the display state of one slide thumbnail: the slide, its position, its description,
 * automation names and the visual flags that decide its border. The selection, hover, drop-target
 * and keyboard-focus flags each call updateBorder, which picks one of four brushes that the
 * constructor builds in advance. The image is loaded lazily on the first read of Thumb through
 * renderThumb, which asks getThumbnailPath for a file in the key message's media folder and uses a
 * placeholder bitmap when no path is found or loading throws. ShowHiddenOverlay is not set
 * directly but derived reactively from IsHidden and IsBeingDragged.
 */
using ClmPlayer.Utils;
using ClmPlayer.View.Converter;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ReactiveUI;
using System;
using System.IO;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.BC;
using Windows.UI;
using Application = Microsoft.UI.Xaml.Application;

namespace ClmPlayer.ViewModel
{
    public class VMThumbnail : VMBase
    {
        #region Fields
        /// <summary>
        /// Passed as the decode height to both the file loader and LoadPlaceholder, so every
        /// thumbnail bitmap is decoded at this pixel height.
        /// </summary>
        public const int THUMB_RENDER_HEIGHT = 110;
        /// <summary>
        /// Used by LoadPlaceholder as its image source, and by renderThumb as the render path when
        /// it is asked for the default image.
        /// </summary>
        public const string PLACEHOLDER_THUMB_PATH = "ms-appx:///CRMDesktopResources/Presentation/media_disabled4096x3072.png";

        /// <summary>
        /// Exposed to the view as fixed GridLength values through ThumbColumn0Width and
        /// ThumbColumn2Width.
        /// </summary>
        public const double THUMB_COLUMN_0_WIDTH = 42;
        public const double THUMB_COLUMN_2_WIDTH = 5;

        private SolidColorBrush _keyboardFocusBorderBrush;
        private Brush _selectedBorderBrush;
        private SolidColorBrush _unselectedBorderBrush;
        private SolidColorBrush _hoverBorderBrush;
        private IFileSystemService _fileSystemHelper;

        private const string _selectedBorderColor = "#005FB8";
        /// <summary>
        /// Fallback strings for GetThemeBrush, parsed into a Color when the matching theme resource
        /// is missing or is not a Color.
        /// </summary>
        private const string _hoverBorderColor = "#38000000";
        private const string _keyboardFocusBorderColor = "#004c93";
        /// <summary>
        /// Invoked only by PresentInFullScreen, which passes this thumbnail; with no handler set
        /// the call does nothing.
        /// </summary>
        public delegate void OnPresentInFullScreenDelegate(VMThumbnail slideThumbnailVM);

        public OnPresentInFullScreenDelegate OnPresentInFullScreen { get; set; }

        #endregion Fields

        #region Properties

        public LogicalPresentationSlide Slide
        {
            get => _slide;
            set
            {
                _slide = value;
                OnPropertyChanged(nameof(Slide));
            }
        }
        private LogicalPresentationSlide _slide;

        public bool IsHidden
        {
            get => _isHidden;
            internal set
            {
                SetProperty(ref _isHidden, value);
            }
        }
        private bool _isHidden;

        public bool IsBeingDragged
        {
            get => _isBeingDragged;
            internal set
            {
                SetProperty(ref _isBeingDragged, value);
            }
        }
        private bool _isBeingDragged;

        public bool ShowHiddenOverlay
        {
            get => _showHiddenOverlay;
            private set
            {
                SetProperty(ref _showHiddenOverlay, value);
            }
        }
        private bool _showHiddenOverlay;

        /// <summary>
        /// The first read renders the image and stores it through the setter, so a change
        /// notification is raised from inside the getter. After CleanUp sets it to null, the next
        /// read renders it again.
        /// </summary>
        public ImageSource Thumb
        {
            get
            {
                if (_thumb is null)
                {
                    Thumb = renderThumb();
                }
                return _thumb;
            }
            set
            {
                _thumb = value;
                OnPropertyChanged("Thumb");
            }
        }
        private ImageSource _thumb;

        public double ThumbHeight
        {
            get => _thumbHeight;
            set
            {
                _thumbHeight = value;
                OnPropertyChanged("ThumbHeight");
            }
        }
        private double _thumbHeight;

        public double ThumbWidth
        {
            get => _thumbWidth;
            set
            {
                _thumbWidth = value;
                OnPropertyChanged("ThumbWidth");
            }
        }
        private double _thumbWidth;

        public GridLength ThumbColumn0Width => new GridLength(THUMB_COLUMN_0_WIDTH);

        public GridLength ThumbColumn2Width => new GridLength(THUMB_COLUMN_2_WIDTH);

        public int SlideNumber
        {
            get => _slideNumber;
            set
            {
                _slideNumber = value;
                OnPropertyChanged("SlideNumber");
            }
        }
        private int _slideNumber;

        /// <summary>
        /// Zero-based position that also sets the one-based SlideNumber, so index 0 shows as slide
        /// 1. Setting SlideNumber directly does not change SlideIndex.
        /// </summary>
        public int SlideIndex
        {
            get => _slideIndex;
            set
            {
                _slideIndex = value;
                SlideNumber = value + 1;
                OnPropertyChanged("SlideIndex");
            }
        }
        private int _slideIndex;

        /// <summary>
        /// A null brush falls back to the transparent unselected brush, so the view never gets null
        /// from this property.
        /// </summary>
        public Brush BorderColor
        {
            get
            {
                if (_borderColor is null)
                {
                    BorderColor = _unselectedBorderBrush;
                }
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                OnPropertyChanged("BorderColor");
            }
        }
        private Brush _borderColor;

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        private string _description;

        public string FullDescription
        {
            get => _fullDescription;
            set
            {
                _fullDescription = value;
                OnPropertyChanged("FullDescription");
            }
        }
        private string _fullDescription;

        /// <summary>
        /// Unlike IsHovering and HasKeyboardFocus, this raises a notification and recomputes the
        /// border only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    updateBorder();
                }
            }
        }
        private bool _isSelected;

        public bool IsHovering
        {
            get => _isHovering;
            set
            {
                _isHovering = value;
                OnPropertyChanged("IsHovering");
                updateBorder();
            }
        }
        private bool _isHovering;


        public bool HasSubPresentation
        {
            get => _hasSubPresentation;
            set
            {
                _hasSubPresentation = value;
                OnPropertyChanged("HasSubPresentation");
            }
        }
        private bool _hasSubPresentation;

        public string AutomationName
        {
            get => _automationName;
            set
            {
                _automationName = value;
                OnPropertyChanged("AutomationName");
            }
        }
        private string _automationName;

        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                OnPropertyChanged("AutomationId");
            }
        }
        private string _automationId;

        /// <summary>
        /// Clearing this flag also resets DropIndicator to None, so no position marker is left over
        /// from an earlier drag.
        /// </summary>
        public bool DropTarget
        {
            get => _isDropTarget;
            internal set
            {
                _isDropTarget = value;
                OnPropertyChanged(nameof(DropTarget));

                if(!_isDropTarget)
                {
                    DropIndicator = DropIndicatorPosition.None;
                }

                updateBorder();
            }
        }
        private bool _isDropTarget;

        public DropIndicatorPosition DropIndicator
        {
            get => _dropIndicator;
            set 
            { 
                SetProperty(ref _dropIndicator, value); 
            }

        }
        private DropIndicatorPosition _dropIndicator;

        public bool HasKeyboardFocus
        {
            get => _hasKeyboardFocus;
            internal set
            {
                _hasKeyboardFocus = value;
                OnPropertyChanged(nameof(HasKeyboardFocus));
                updateBorder();
            }
        }
        private bool _hasKeyboardFocus;

        #endregion Properties
        #region Constructors

        /// <summary>
        /// All four brushes are built before any property is set, because updateBorder at the end
        /// of the constructor reads them.
        /// </summary>
        public VMThumbnail(LogicalPresentationSlide slide, int index, bool isSlideSorter)
        {
            // No color is set and opacity is zero, so the default border shows nothing.
            _unselectedBorderBrush = new SolidColorBrush { Opacity = 0 };
            _fileSystemHelper = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFileSystemService>();

            _selectedBorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.AccentFillColorDefaultBrush);
            _hoverBorderBrush = GetThemeBrush("SystemAccentDisabledColor", _hoverBorderColor);
            _keyboardFocusBorderBrush = GetThemeBrush("SystemKeyboardFocusBorderColor", _keyboardFocusBorderColor);

            Slide = slide;
            IsHidden = slide.IsHidden;
            SlideIndex = index;
            // Falls back to an empty string when the slide has no key message, so the length test
            // below never sees null.
            Description = slide.KeyMessage is not null ? slide.KeyMessage.Description : string.Empty;

            HasSubPresentation = !string.IsNullOrEmpty(slide.SubPresentationId);
            // Only descriptions of at least 28 characters are copied; a 30-character description
            // is kept in full, while a 10-character one leaves this null.
            FullDescription = !string.IsNullOrEmpty(Description) && Description.Length >= 28 ? Description : null;

            AutomationId = $"slide_thumbnail_{slide.Name}";
            AutomationName = $"Slide {slide.Name}";

            // The overlay shows only for a hidden slide that is not being dragged. A hidden slide
            // being dragged hides it, and it returns when the drag ends. The subscription is
            // passed to AddRxDisposable.
            AddRxDisposable(this.WhenAnyValue(
                    x => x.IsHidden,
                    x => x.IsBeingDragged,
                    (isHidden, isBeingDragged) => isHidden && !isBeingDragged)
                .BindTo(this, x => x.ShowHiddenOverlay));

            // All the flags are still false here, so this sets the initial border to the
            // transparent unselected brush.
            updateBorder();
        }
        #endregion Constructors

        #region  private methods

        /// <summary>
        /// Resolves a path unless it is told to use the placeholder, then loads the bitmap at
        /// THUMB_RENDER_HEIGHT. Any exception makes it call itself once more with the placeholder
        /// forced.
        /// </summary>
        private ImageSource renderThumb(bool useDefaultImg = false)
        {
            string renderPath = useDefaultImg ? PLACEHOLDER_THUMB_PATH : getThumbnailPath();

            ImageSource img = new BitmapImage(); ;
            try
            {
                BitmapImage bmpImage = new BitmapImage();

                // A missing thumbnail file comes back as a null or empty path, and then the
                // placeholder is shown instead.
                if (String.IsNullOrEmpty(renderPath) || useDefaultImg)
                {
                    bmpImage = LoadPlaceholder(THUMB_RENDER_HEIGHT);
                }
                else
                {
                    bmpImage = _fileSystemHelper.GetBitmapImageFromFile(renderPath, THUMB_RENDER_HEIGHT, true);
                }
                
                // If the loader returns null, the empty BitmapImage created above is returned
                // rather than null.
                if (bmpImage is not null)
                {
                    img = bmpImage;
                }

            }
            catch (Exception)
            {
                return renderThumb(true);
            }
            return img;
        }
        #endregion
        public static BitmapImage LoadPlaceholder(int decodeHeight = 0) =>
            new BitmapImage
            {
                DecodePixelHeight = decodeHeight,
                UriSource = new Uri(PLACEHOLDER_THUMB_PATH, UriKind.RelativeOrAbsolute),
            };

        /// <summary>
        /// Supports two folder layouts, chosen by whether the key message follows the standard
        /// naming rule. Any exception, including one from a missing slide after CleanUp, is
        /// swallowed and leads to null.
        /// </summary>
        private string getThumbnailPath()
        {
            try
            {
                string mediaFolderName = ClmUtils.GetKeyMsgMediaRootFolderPath(Slide.KeyMessage);
                if (!ClmUtils.IsKeyMsgUsingStandardNamingConvention(
                        Slide.KeyMessage))
                {
                    // A non-standard key message uses a single thumb.png directly in its media
                    // root folder.
                    String singleThumbPath = System.IO.Path.Combine(mediaFolderName, "thumb.png");
                    if (File.Exists(singleThumbPath))
                    {
                        return singleThumbPath;
                    }
                }
                else
                {
                    string keyMsgName = ClmUtils.GetKeyMsgMediaFolderName(Slide.KeyMessage);
                    if (Directory.Exists(mediaFolderName))
                    {
                        // Extensions are tried in the order of the configured list, and the first
                        // file that exists wins. For a folder name Intro this checks Intro-thumb
                        // with each extension in turn.
                        foreach (var extension in ConstantsClm.SupportedPictureFileExtensions)
                        {
                            string thumbPath = Path.Combine(mediaFolderName, $"{keyMsgName}-thumb.{extension}");
                            if (File.Exists(thumbPath))
                            {
                                return thumbPath;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Null means no file was found or the lookup failed, and renderThumb then shows the
            // placeholder.
            return null;
        }

        /// <summary>
        /// Priority runs from hover or drop target, to selected, to keyboard focus, to unselected.
        /// A selected thumbnail that is also hovered shows the hover brush, and it goes back to the
        /// selected brush when the hover ends.
        /// </summary>
        private void updateBorder()
        {
            if (IsHovering || DropTarget)
            {
                BorderColor = _hoverBorderBrush;
            }
            else if (IsSelected)
            {
                BorderColor = _selectedBorderBrush;
            }
            else if (HasKeyboardFocus)
            {
                BorderColor = _keyboardFocusBorderBrush;
            }
            else
            {
                BorderColor = _unselectedBorderBrush;
            }
        }

        /// <summary>
        /// Releases the image and slide references. A later Thumb read still works but resolves to
        /// the placeholder, because the path lookup fails without a slide.
        /// </summary>
        public void CleanUp()
        {
            Thumb = null;
            Slide = null;
        }

        internal void PresentInFullScreen()
        {
            OnPresentInFullScreen?.Invoke(this);
        }

        /// <summary>
        /// Uses the application resource only when it exists and is a Color. Otherwise it parses
        /// the fallback string with the same XAML converter.
        /// </summary>
        private static SolidColorBrush GetThemeBrush(string colorKey, string fallbackColor)
        {
            if (Application.Current.Resources.TryGetValue(colorKey, out object color) && color is Color)
            {
                return new SolidColorBrush((Color)XamlBindingHelper.ConvertValue(typeof(Color), color));
            }
            else
            {
                // Fallback colors if theme resources are not found
                return new SolidColorBrush((Color)XamlBindingHelper.ConvertValue(typeof(Color), fallbackColor) );  
            }
        }
    }
}
