/*
 * Presents one slide thumbnail in the presenter view. It holds the slide and its presentation and
 * asks the viewed-sub-presentation tracker to set the required, greyed and disabled flags for the
 * thumbnail's state. It picks the border from hover, drop-target, selection and keyboard focus,
 * finds the thumbnail image on first read, and derives layout heights from the thumbnail height.
 * The constructor subscribes to description, selection and message-catalog changes so the derived
 * values stay current. CleanUp releases those subscriptions and clears the slide.
 */
using System;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using CommonServiceLocator;
using System.Windows;
using MelneDor.Common.Applications.Metadata;
using SeltaVo.Settings;
using ClmPlayer.Utils;
using System.IO;
using ReactiveUI;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// Position of a sub-presentation slide within its group. Only UpdateSubPresGrouping sets it,
    /// and it stays None for any thumbnail not in the SubPresSlide state.
    /// </summary>
    public enum SubPresSlideGrouping
    {
        None,
        FirstInGroup,
        LastInGroup,
        MiddleOfGroup
    }

    /// <summary>
    /// View model for one presenter thumbnail, setting its border, required and greyed marks, and
    /// its place in a sub-presentation group.
    /// </summary>
    public class VMPresenterViewThumbnail : VMBase
    {
        IFileSystemService _fileSystemHelper;
        IMessageService _messageService;
        /// <summary>
        /// Answers whether a sub-presentation or key message has been viewed and which presentation
        /// is current; every branch of UpdateProperties reads it.
        /// </summary>
        IViewedSubpresentations _viewedSubPresTracker;

        /// <summary>
        /// The constructor assigns this field directly rather than through ThumbnailState, so no
        /// change notification is raised during construction.
        /// </summary>
        private PresenterViewThumbnailState _state;

        /// <summary>
        /// The default index of -1 keeps the grouping at None and makes SlideNumber 0. Slide and
        /// Pres must be assigned before UpdateProperties and UpdateSubPresGrouping run, because
        /// both read them.
        /// </summary>
        public VMPresenterViewThumbnail(IViewedSubpresentations viewedSubPresTracker, IMessageService messageService, PresenterViewThumbnailState state,
            LogicalPresentation pres, LogicalPresentationSlide slide = null, int index = -1, Func<bool> isSlideViewed = null)
        {
            // This service comes from the global service locator, while the tracker and message
            // service are passed in by the caller.
            _fileSystemHelper = ServiceLocator.Current.GetInstance<IFileSystemService>();
            _messageService = messageService;
            _viewedSubPresTracker = viewedSubPresTracker;

            _state = state;
            _pres = pres;
            _isSlideViewed = isSlideViewed;

            if(slide == null)
            {
                // With no slide given, the first slide of the presentation is used; if the
                // presentation has no slides, Slide is null and the next line throws.
                slide = pres.ExistingPresentationSlides.FirstOrDefault();
            }

            Slide = slide;
            // IsHidden is copied once here; a later change to the slide's hidden flag is not
            // picked up.
            IsHidden = Slide.IsHidden;
            SlideIndex = index;

            // Grouping is worked out once here, from the index and slide count at construction;
            // later changes to SlideIndex do not recompute it.
            UpdateProperties();
            UpdateSubPresGrouping();

            // WhenAnyValue also emits the current value when it subscribes, so FullDescription is
            // set from the description that UpdateProperties has just written, on the main-thread
            // scheduler.
            AddRxDisposable(this.WhenAnyValue(x => x.Description)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Only descriptions of 28 characters or more get a FullDescription, so shorter
                    // ones have no full-text copy.
                    if(!String.IsNullOrEmpty(Description) && Description.Length >= 28)
                    {
                        FullDescription = Description;
                    }
                    else
                    {
                        FullDescription = null;
                    }
                }));

            // Every change of selection reruns UpdateProperties with overrideIsEnabled set to the
            // new value, so a selected slide is never disabled or greyed.
            AddRxDisposable(this.WhenAnyValue(x => x.IsSelected)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateProperties(IsSelected)));

            // Worked out once from the constructor's slide; assigning Slide later does not refresh
            // it.
            HasSubPresentation = !String.IsNullOrEmpty(Slide.SubPresentationId);

            // The label is refreshed whenever the message catalog's update count changes, so it
            // follows language changes.
            AddRxDisposable(_messageService.WhenAnyValue(x => x.MessageUpdateCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // WhenAnyValue emits the current update count on subscribe, so this also sets
                    // the label for the first time; until then RequiredLabel is null.
                    UpdateLabelText();
                }));

            // Builds the automation id and name from the slide's name, so two thumbnails of slides
            // with the same name share an id.
            AutomationId = "slide_thumbnail_" + slide.Name;
            AutomationName = "Slide " + slide.Name;

            // Every border flag is still false here, so this yields Unselected, but it raises the
            // BorderColor change notification for the initial binding.
            updateBorder();
        }

        /// <summary>
        /// Worked example with four slides: index 0 gives FirstInGroup, 3 gives LastInGroup, and 1
        /// or 2 give MiddleOfGroup. An index past the end, such as 5, also falls through to
        /// MiddleOfGroup.
        /// </summary>
        private void UpdateSubPresGrouping()
        {
            SubPresSlideGrouping = SubPresSlideGrouping.None;

            // Grouping applies only to sub-presentation slides with a valid index in a
            // presentation of two or more slides; a single slide stays None.
            if(ThumbnailState == PresenterViewThumbnailState.SubPresSlide && Slide != null && Pres.ExistingPresentationSlides.Count > 1 && SlideIndex >= 0)
            {
                if(SlideIndex == 0)
                {
                    SubPresSlideGrouping = SubPresSlideGrouping.FirstInGroup;
                }
                else if(SlideIndex == Pres.ExistingPresentationSlides.Count - 1)
                {
                    SubPresSlideGrouping = SubPresSlideGrouping.LastInGroup;
                }
                else
                {
                    SubPresSlideGrouping = SubPresSlideGrouping.MiddleOfGroup;
                }
            }
        }

        /// <summary>
        /// Description is reset from the slide's key message on every call before the
        /// state-specific branch may replace it. States outside the three cases keep their previous
        /// flags. overrideIsEnabled only affects the SubPresSlide and MainPresSlide branches.
        /// </summary>
        public void UpdateProperties(bool overrideIsEnabled = false)
        {
            Description = Slide.KeyMessage != null ? Slide.KeyMessage.Description : string.Empty;

            switch(ThumbnailState)
            {
                case PresenterViewThumbnailState.GroupedSubPresSlide:
                case PresenterViewThumbnailState.GroupedSubPresSingleSlide:
                    // Grouped states show the sub-presentation as one tile, so required and greyed
                    // follow the viewed state of the whole sub-presentation.
                    bool groupedSubPresViewed = _viewedSubPresTracker.IsSubPresViewed(Pres.Id);

                    // The grouped states never touch IsDisabled and ignore overrideIsEnabled, so a
                    // grouped tile keeps whatever disabled value it already had.
                    IsRequired = !groupedSubPresViewed;
                    IsGrayedOut = groupedSubPresViewed;
                    Description = Pres.Name;
                    break;
                case PresenterViewThumbnailState.SubPresSlide:
                    bool subPresViewed = _viewedSubPresTracker.IsSubPresViewed(Pres.Id);
                    // A supplied viewed check takes priority over the tracker's per-key-message
                    // record.
                    bool slideViewed = _isSlideViewed != null ? _isSlideViewed() : (Slide.KeyMessage != null && _viewedSubPresTracker.IsKeyMsgViewed(Slide.KeyMessage.KeyMessageId));

                    // Required depends only on whether this slide was viewed, not on whether its
                    // sub-presentation as a whole has been viewed.
                    IsRequired = !slideViewed;

                    if(overrideIsEnabled)
                    {
                        IsDisabled = false;
                        IsGrayedOut = false;
                    }
                    else
                    {    
                        // An unselected slide stays disabled until its sub-presentation has been
                        // viewed; disabled or already-viewed slides are greyed out.
                        IsDisabled = !IsSelected && !subPresViewed;
                        IsGrayedOut = IsDisabled || slideViewed;
                    }                    

                    // In a sub-presentation with only one slide, the presentation name replaces
                    // the key message description.
                    if(Pres.ExistingPresentationSlides.Count == 1)
                    {
                        Description = Pres.Name;
                    }
                    break;
                case PresenterViewThumbnailState.MainPresSlide:
                    if(overrideIsEnabled)
                    {
                        IsDisabled = false;
                        IsGrayedOut = false;
                    }
                    else if(!String.IsNullOrWhiteSpace(Slide.SubPresentationId) && !_viewedSubPresTracker.IsSubPresViewed(Slide.SubPresentationId))
                    {
                        // A main slide that links to an unviewed sub-presentation is always greyed
                        // out. It is disabled only while that sub-presentation is the tracker's
                        // current presentation; with no current presentation it stays enabled.
                        IsDisabled = _viewedSubPresTracker.CurrentPres != null && _viewedSubPresTracker.CurrentPres.Id == Slide.SubPresentationId;

                        IsGrayedOut = true;
                    }
                    else
                    {
                        IsDisabled = false;
                        IsGrayedOut = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// "Required" is passed as the fallback text for the catalog lookup of this message.
        /// </summary>
        private void UpdateLabelText()
        {
            RequiredLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_REQUIRED, MessageCatalogConstants.MSG_CAT_CLM, "Required");
        }

        /// <summary>
        /// Setting the state does not rerun UpdateProperties or UpdateSubPresGrouping, so the flags
        /// and grouping keep their old values until UpdateProperties is called again.
        /// </summary>
        public PresenterViewThumbnailState ThumbnailState
        {
            get { return _state; }
            set
            {
                SetProperty<PresenterViewThumbnailState>(ref _state, value, nameof(ThumbnailState));
            }
        }

        private SubPresSlideGrouping _subPresSlideGrouping;
        public SubPresSlideGrouping SubPresSlideGrouping
        {
            get { return _subPresSlideGrouping; }
            private set
            {
                SetProperty<SubPresSlideGrouping>(ref _subPresSlideGrouping, value, nameof(SubPresSlideGrouping));
            }
        }

        /// <summary>
        /// Starts at 20 and has a private setter, so in this class it only feeds the
        /// WrapPanelHeight calculation.
        /// </summary>
        private double _thumbMargin = 20;
        public double ThumbMargin
        {
            get { return _thumbMargin; }
            private set
            {
                SetProperty<double>(ref _thumbMargin, value, nameof(ThumbMargin));
            }
        }

        /// <summary>
        /// This and SubPresGroupHeight are recomputed only in the ThumbHeight setter, so they stay
        /// 0 until a height is assigned.
        /// </summary>
        private double _wrapPanelHeight;
        public double WrapPanelHeight
        {
            get { return _wrapPanelHeight; }
            private set
            {
                SetProperty<double>(ref _wrapPanelHeight, value, nameof(WrapPanelHeight));
            }
        }

        private double _subPresGroupHeight;
        /// <summary>
        /// Height of border around all slides from a Subpresentation
        /// </summary>
        public double SubPresGroupHeight
        {
            get { return _subPresGroupHeight; }
            private set
            {
                SetProperty<double>(ref _subPresGroupHeight, value, nameof(SubPresGroupHeight));
            }
        }

        private bool _isRequired;
        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                SetProperty<bool>(ref _isRequired, value, nameof(IsRequired));
            }
        }

        private bool _isGrayedOut;
        public bool IsGrayedOut
        {
            get { return _isGrayedOut; }
            set
            {
                SetProperty<bool>(ref _isGrayedOut, value, nameof(IsGrayedOut));
            }
        }

        private bool _isDisabled;
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                SetProperty<bool>(ref _isDisabled, value, nameof(IsDisabled));
            }
        }

        private string _requiredLabel;
        public string RequiredLabel
        {
            get { return _requiredLabel; }
            set
            {
                SetProperty<string>(ref _requiredLabel, value, nameof(RequiredLabel));
            }
        }

        /// <summary>
        /// Replacing the slide raises only its own notification; Description, the flags,
        /// HasSubPresentation and the cached Thumb all keep their old values.
        /// </summary>
        private LogicalPresentationSlide _slide;
        public LogicalPresentationSlide Slide
        {
            get { return _slide; }
            set { _slide = value; OnPropertyChanged(nameof(Slide)); }
        }

        /// <summary>
        /// Read-only, set only in the constructor, and used for the slide count in grouping and for
        /// viewed lookups by presentation id.
        /// </summary>
        private LogicalPresentation _pres;
        public LogicalPresentation Pres
        {
            get { return _pres; }
        }

        /// <summary>
        /// Optional viewed check supplied by the caller; when null, UpdateProperties falls back to
        /// the tracker's key message record.
        /// </summary>
        private Func<bool> _isSlideViewed;

        private bool _isHidden = false;
        public bool IsHidden
        {
            get { return _isHidden; }
            internal set
            {
                SetProperty<bool>(ref _isHidden, value, nameof(IsHidden));
            }
        }

        /// <summary>
        /// Holds the cached thumbnail path; CleanUp clears it.
        /// </summary>
        private String _thumb = null;
        public String Thumb
        {
            get
            {
                if (String.IsNullOrEmpty(_thumb))
                {
                    // The path is looked up on first read and cached; a null result is looked up
                    // again on every later read.
                    Thumb = this.getThumbnailPath();
                }
                
                return _thumb;
            }
            set
            {
                _thumb = value;
                OnPropertyChanged(nameof(Thumb));
            }
        }

        private double _thumbHeight;
        public double ThumbHeight
        {
            get
            {
                return _thumbHeight;
            }
            set
            {
                _thumbHeight = value;
                OnPropertyChanged(nameof(ThumbHeight));
                // Worked example: a height of 100 with margin 20 and border 3 gives a wrap panel
                // of 150 and a group border of 144.
                WrapPanelHeight = ThumbHeight + ThumbMargin * 2.5;
                SubPresGroupHeight = WrapPanelHeight - (2 * BorderThickness);
            }
        }

        private double _thumbWidth;
        public double ThumbWidth
        {
            get
            {
                return _thumbWidth;
            }
            set
            {
                _thumbWidth = value;
                OnPropertyChanged(nameof(ThumbWidth));
            }
        }

        /// <summary>
        /// Fixed widths: 42 for the first column and a 5-pixel GridLength for the third.
        /// </summary>
        public double ThumbColumn0Width
        {
            get
            {
                return 42;
            }
        }

        public GridLength ThumbColumn2Width
        {
            get
            {
                return new GridLength(5);
            }
        }

        private int _slideNumber;
        public int SlideNumber
        {
            get
            {
                return _slideNumber;
            }
            set
            {
                _slideNumber = value;
                OnPropertyChanged(nameof(SlideNumber));
            }
        }

        /// <summary>
        /// The setter raises SlideNumber's notification before SlideIndex's, and it does not
        /// recompute the grouping.
        /// </summary>
        private int _slideIndex;
        public int SlideIndex
        {
            get { return _slideIndex; }
            set
            {
                _slideIndex = value;
                // SlideNumber is kept one-based, so index 0 shows as slide 1.
                SlideNumber = (value + 1);
                OnPropertyChanged(nameof(SlideIndex));
            }
        }

        /// <summary>
        /// Starts as Unselected; within this class only updateBorder writes it.
        /// </summary>
        private PresenterViewThumbBorder _borderColor = PresenterViewThumbBorder.Unselected;
        public PresenterViewThumbBorder BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        /// <summary>
        /// Fixed at 3 and subtracted twice from WrapPanelHeight to get SubPresGroupHeight.
        /// </summary>
        public double BorderThickness
        {
            get
            {
                return 3;
            }
        }

        private String _description;
        public String Description 
        { 
            get { return _description; } 
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private String _fullDescription;
        public String FullDescription
        {
            get { return _fullDescription; }
            set
            {
                _fullDescription = value;
                OnPropertyChanged(nameof(FullDescription));
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Only a real change raises the notification, so the IsSelected subscription does
                // not loop.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    updateBorder();
                }
            }
        }

        /// <summary>
        /// Unlike IsSelected, this setter raises its notification and recomputes the border on
        /// every assignment, even when the value is unchanged; the same holds for DropTarget and
        /// HasKeyboardFocus.
        /// </summary>
        private bool _isHovering;
        public bool IsHovering
        {
            get
            {
                return _isHovering;
            }
            set
            {
                _isHovering = value;
                OnPropertyChanged(nameof(IsHovering));
                updateBorder();
            }
        }

        private bool _hasSubPresentation;
        public bool HasSubPresentation
        {
            get
            {
                return _hasSubPresentation;
            }
            set
            {
                _hasSubPresentation = value;
                OnPropertyChanged(nameof(HasSubPresentation));
            }
        }

        private String _automationName;
        public String AutomationName
        {
            get { return _automationName; }
            set { _automationName = value; OnPropertyChanged(nameof(AutomationName)); }
        }

        private String _automationId;
        public String AutomationId
        {
            get { return _automationId; }
            set { _automationId = value; OnPropertyChanged(nameof(AutomationId)); }
        }

        private bool _isDropTarget;
        public bool DropTarget
        {
            get
            {
                return _isDropTarget;
            }
            internal set
            {
                _isDropTarget = value;
                OnPropertyChanged(nameof(DropTarget));
                updateBorder();
            }
        }

        private bool _hasKeyboardFocus;
        public bool HasKeyboardFocus
        {
            get
            {
                return _hasKeyboardFocus;
            }
            internal set
            {
                _hasKeyboardFocus = value;
                OnPropertyChanged(nameof(HasKeyboardFocus));
                updateBorder();
            }
        }
        
        /// <summary>
        /// Resolves the thumbnail image file for the slide's key message. It returns null when
        /// nothing matches, when the media folder is missing in the standard-naming branch, or when
        /// any step throws.
        /// </summary>
        private String getThumbnailPath()
        {
            try
            {
                string mediaFolderPath = ClmUtils.GetKeyMsgMediaRootFolderPath(Slide.KeyMessage);
                // A key message without the standard naming looks only for thumb.png; a standard
                // one tries "<folder>-thumb.<ext>" for each supported extension in order and takes
                // the first that exists.
                if (!ClmUtils.IsKeyMsgUsingStandardNamingConvention(Slide.KeyMessage))
                {
                    if (File.Exists(Path.Combine(mediaFolderPath, "thumb.png")))
                        return Path.Combine(mediaFolderPath, "thumb.png");
                }
                else
                {
                    // Worked example: a media folder named intro and the extension jpg give the
                    // candidate file intro-thumb.jpg in that folder.
                    string folderName = ClmUtils.GetKeyMsgMediaFolderName(Slide.KeyMessage);
                    if (Directory.Exists(mediaFolderPath))
                    {
                        foreach (string ext in ConstantsClm.SupportedPictureFileExtensions)
                        {
                            if (File.Exists(Path.Combine(mediaFolderPath, string.Format("{0}-thumb.{1}", folderName, ext))))
                            {
                                return Path.Combine(mediaFolderPath, string.Format("{0}-thumb.{1}", folderName, ext));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Eat all exceptions for now
            }

            // This is also the result after CleanUp, because reading Slide.KeyMessage on a null
            // Slide throws inside the try and is caught.
            return null;
        }

        /// <summary>
        /// Called from the constructor and from the IsSelected, IsHovering, DropTarget and
        /// HasKeyboardFocus setters. For example, hovering over a selected thumbnail shows
        /// KeyboardFocus, while a selected thumbnail that also has keyboard focus shows Selected.
        /// </summary>
        private void updateBorder()
        {
            // Hovering and drop-target use the focus border and take priority over selection;
            // keyboard focus comes only after selection.
            if (IsHovering || DropTarget)
            {
                BorderColor = PresenterViewThumbBorder.KeyboardFocus;
            }
            else if (IsSelected)
            {
                BorderColor = PresenterViewThumbBorder.Selected;
            }
            else if (HasKeyboardFocus)
            {
                BorderColor = PresenterViewThumbBorder.KeyboardFocus;
            }
            else
            {
                BorderColor = PresenterViewThumbBorder.Unselected;
            }
        }

        /// <summary>
        /// The thumbnail is not usable after this, because Slide becomes null and the subscriptions
        /// are disposed.
        /// </summary>
        public void CleanUp()
        {
            // Clearing Thumb raises a change notification. Any later read of Thumb searches again
            // but gets null, because Slide is null by then. The subscriptions are disposed last.
            Thumb = null;
            Slide = null;
            CleanupRxDisposables();
        }
    }
}
