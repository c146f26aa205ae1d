/*
 * Backs one presentation tile or row in the media library. It wraps a LogicalPresentation, turns
 * its download state into labels, flags and thumbnail data, decides which actions (open,
 * slideshow, download, share, favorite, labels, duplicate, edit, delete) the tile offers, and
 * scores the presentation against search text. Status changes enter through the Status setter,
 * which hands StatusChanged to the UI dispatcher helper; StatusChanged then sets IsDownloading,
 * IsDownloaded, IsError and the download-button flag, and the setters of IsDownloaded,
 * IsDownloadButtonEnabled, HasThumb and ThumbnailPath each rebuild ThumbnailData. Most loading is
 * lazy: the first read of HasThumb calls TriggerInitialStatusLoad, and until then
 * IsAllKeyMessagesDownloaded reports false. Search runs through ExecuteSearch, which fills
 * per-field regex match caches that GetSearchBoldedPieces later reads to bold matched text.
 */
using ClmPlayer.Utils;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData.Binding;
using Microsoft.UI.Dispatching;
using Prism.Events;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.Views.Converters;
using Tortenex.CrmDesktop.Views.Interfaces;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Utils;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Applications.Views.Controls;
using SeltaVo.Service;
using SeltaVo.Settings;
using Windows.System;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Controls;
using ZoomTestWPF.SupportingCode;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// One instance per presentation in the library. The owner wires the delegate and command
    /// properties (open, download, duplicate, delete, labels, selection) after construction, and
    /// the instance serves as its own IShareProperties when the presentation is sent.
    /// </summary>
    public class MediaLibraryClmPresentationViewModel : ViewModelBase, IMediaLibraryClmPresentationViewModel, IShareProperties
    {
        #region members
        /// <summary>
        /// Set by IsAllKeyMessagesFileStructureValid to the result of the PowerPoint validity
        /// check, so the icon shows only for content that passed that check.
        /// </summary>
        public bool ShowPowerPointIcon
        {
            get { return _ShowPowerPointIcon; }
            set { this.RaiseAndSetIfChangedTS(ref _ShowPowerPointIcon, value); }
        }

        /// <summary>
        /// Set to true for website presentations by StatusChanged and by
        /// IsAllKeyMessagesFileStructureValid; no code in this class sets it back to false.
        /// </summary>
        public bool ShowWebsiteIcon
        {
            get { return _showWebsiteIcon; }
            set { this.RaiseAndSetIfChangedTS(ref _showWebsiteIcon, value); }
        }

        /// <summary>
        /// Automation name and id are built from the presentation name in the full constructor,
        /// e.g. name "Cardio" gives id "download_button_presentation_Cardio" and name "Presentation
        /// Cardio Download Button".
        /// </summary>
        public string AutomationNameDownloadButton
        {
            get { return _automationNameDownloadButton; }
            set { this.RaiseAndSetIfChangedTS(ref _automationNameDownloadButton, value); }
        }

        public string AutomationIdDownloadButton
        {
            get { return _automationIdDownloadButton; }
            set { this.RaiseAndSetIfChangedTS(ref _automationIdDownloadButton, value); }
        }

        /// <summary>
        /// Replacing the presentation raises change notices for every property that reads straight
        /// from it, so bindings on PresId, Name, Product, Description and KeyWords refresh
        /// together. Its only other caller here is RefreshCustomPresentation, which also clears
        /// _allKeyMsgs itself after the swap.
        /// </summary>
        public LogicalPresentation Presentation
        {
            get => _Presentation;
            private set
            {
                this.RaiseAndSetIfChangedTS(ref _Presentation, value);
                this.RaisePropertyChangedTS(nameof(PresId));
                this.RaisePropertyChangedTS(nameof(Name));
                this.RaisePropertyChangedTS(nameof(Product));
                this.RaisePropertyChangedTS(nameof(Description));
                // The keyword cache is dropped before KeyWords is raised so that the next read
                // splits the new presentation's keyword string instead of returning the old list.
                _keyWords = null;
                this.RaisePropertyChangedTS(nameof(KeyWords));
            }
        }

        /// <summary>
        /// The status is the single input from which StatusChanged derives labels, download flags,
        /// thumbnail state and action visibility.
        /// </summary>
        public PresentationStatus Status
        {
            get { return _Status; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _Status, value);
                // StatusChanged is handed to the dispatcher helper at low priority on every
                // assignment, not only when the value changes, so assigning the current status (as
                // UpdateDownloadStatus does) still refreshes every derived flag.
                DispatcherHelper.ForceBeginInvokeOnUi(StatusChanged, Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);
            }
        }

        /// <summary>
        /// Becomes true once the download has either finished (Downloaded) or failed (Error or
        /// ContentDownloadError); StatusChanged uses it to decide whether the thumbnail is worth
        /// reloading.
        /// </summary>
        public bool HasDownloadStatusBeenUpdated
        {
            get { return _HasDownloadStatusBeenUpdated; }
            private set { this.RaiseAndSetIfChangedTS(ref _HasDownloadStatusBeenUpdated, value); }
        }

        public bool IsDownloading
        {
            get { return _IsDownloading; }
            set { this.RaiseAndSetIfChangedTS(ref _IsDownloading, value); }
        }

        /// <summary>
        /// Besides its own notice, a change here refreshes the approved-status bindings and
        /// rebuilds ThumbnailData; the IsDownloaded subscription made in TriggerInitialStatusLoad
        /// also re-runs UpdateAssemblePresentationsActions.
        /// </summary>
        public bool IsDownloaded
        {
            get { return _IsDownloaded; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _IsDownloaded, value);
                this.RaisePropertyChangedTS(nameof(ShowApprovedStatus));
                this.RaisePropertyChangedTS(nameof(ApprovedStatusValue));
                this.RaisePropertyChangedTS(nameof(ApprovedStatusLabel));
                SetThumbnailData();
            }
        }

        /// <summary>
        /// Guards TriggerInitialStatusLoad so the status, thumbnail and subscription setup runs
        /// once per instance.
        /// </summary>
        public bool HasInitialStatusLoadBeenTriggered
        {
            get { return _hasInitialStatusLoadBeenTriggered; }
            set { this.RaiseAndSetIfChangedTS(ref _hasInitialStatusLoadBeenTriggered, value); }
        }

        public string StatusLabel
        {
            get { return _StatusLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _StatusLabel, value); }
        }

        /// <summary>
        /// Reading HasThumb is what starts the per-tile work: the first binding read triggers the
        /// initial status load, so tiles that are never displayed never touch the file system.
        /// </summary>
        public bool HasThumb
        {
            get
            {
                if (!HasInitialStatusLoadBeenTriggered)
                {
                    TriggerInitialStatusLoad();
                }

                return _HasThumb;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _HasThumb, value);
                // SetThumbnailData reads HasThumb again; by then the load flag is already set, so
                // that read does not re-enter TriggerInitialStatusLoad.
                SetThumbnailData();
            }
        }

        /// <summary>
        /// Filled by UpdateThumbnail with the full path of the thumbnail image found on disk;
        /// SetThumbnailData blanks it out in ThumbnailData while the status is
        /// ContentDownloadError.
        /// </summary>
        public string ThumbnailPath
        {
            get { return _ThumbnailPath; }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _ThumbnailPath, value);
                SetThumbnailData();
            }
        }

        /// <summary>
        /// The tooltip texts are looked up in the message catalog on each read, with the English
        /// text as the fallback passed to GetMessageText.
        /// </summary>
        public string Favorite_ToolTip
        {
            get 
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_FAVORITE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Favorite");
            }
        }

        public string Unfavorite_ToolTip
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_UNFAVORITE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Unfavorite");
            }
        }

        public string AddLabel_ToolTip
        {
            get
            {
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_ADD_LABEL, MessageCatalogConstants.MSG_CAT_CLM, "Add Labels");
            }
        }

        /// <summary>
        /// Replaced as a whole new object by SetThumbnailData whenever one of its inputs changes,
        /// so bindings see a single property change rather than several.
        /// </summary>
        public ThumbnailData ThumbnailData
        {
            get { return _ThumbnailData; }
            set { this.RaiseAndSetIfChangedTS(ref _ThumbnailData, value); }
        }

        public MediaType MediaType
        {
            get { return _MediaType; }
            set { this.RaiseAndSetIfChangedTS(ref _MediaType, value); }
        }

        /// <summary>
        /// Chosen by StatusChanged from the current status and forced to false for website
        /// presentations.
        /// </summary>
        public bool IsDownloadButtonEnabled
        {
            get { return _IsDownloadButtonEnabled; }
            set 
            { 
                this.RaiseAndSetIfChangedTS(ref _IsDownloadButtonEnabled, value);
                SetThumbnailData();
            }
        }

        /// <summary>
        /// True for the two statuses listed in _errorStatusList, Error and ContentDownloadError.
        /// </summary>
        public bool IsError
        {
            get { return _IsError; }
            private set { this.RaiseAndSetIfChangedTS(ref _IsError, value); }
        }


        /// <summary>
        /// The command is created on first read and reused, so every binding shares one instance.
        /// </summary>
        public ICommand ToggleIsFavorite
        {
            get
            {
                _toggleIsFavorite ??= new RelayCommand(toggleFavorite);
                return _toggleIsFavorite;
            }
        }

        /// <summary>
        /// Opens the label dialog through the OpenAddLabels delegate; nothing happens if the owner
        /// has not set it.
        /// </summary>
        public ICommand OpenAddLablesCommand
        {
            get => _openAddLabelsCommand ?? (_openAddLabelsCommand = new RelayCommand(moreActionsAddLabelBtn));
        }

        /// <summary>
        /// Unlike most setters here, this one raises a change notice even when the value is
        /// unchanged.
        /// </summary>
        public bool IsTileViewMouseOver
        {
            get { return _isTileViewMouseOver; }
            set
            {
                _isTileViewMouseOver = value;
                this.RaisePropertyChangedTS(nameof(IsTileViewMouseOver));
            }
        }

        /// <summary>
        /// Selection is set by the open, edit and slideshow handlers and toggled by Ctrl-clicking
        /// the more button in multi-select mode.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.RaisePropertyChangedTS(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Not stored here: each read asks the favorites utility by PresId, and returns false when
        /// no utility is present. Because nothing tracks it, the toggle and favorite methods raise
        /// its change notice by hand, which is also what feeds the IsToggleFavoriteVisible
        /// subscription made in the constructor.
        /// </summary>
        public bool IsFavorite
        {
            get
            {
                return _favoritesUtils?.IsFavorite(this.PresId) ?? false;
            }
        }

        private int _notificationCount;

        /// <summary>
        /// How many of this presentation's key messages are still unread; the library sets it
        /// from the message service each time the messages change.
        /// </summary>
        public int NotificationCount
        {
            get { return _notificationCount; }
            set
            {
                if (_notificationCount != value)
                {
                    _notificationCount = value;
                    this.RaisePropertyChangedTS(nameof(NotificationCount));
                }
            }
        }

        /// <summary>
        /// Read from usage data on every access, keyed by both the presentation id and its mobile
        /// id.
        /// </summary>
        public DateTime? LastOpened
        {
            get { return _usageDataUtils.GetPresLastOpenedDateTime(this.PresId, this.Presentation?.MobileId); }
        }

        /// <summary>
        /// Formatting uses a CultureInfo built from the current UI culture's name; any exception,
        /// including a null presentation, yields an empty string instead.
        /// </summary>
        public string LastOpenedFormated
        {
            get
            {
                try
                {
                    return LocalizationHelper.DateToIOSSytleString(this.LastOpened, new CultureInfo(CultureInfo.CurrentUICulture.Name));
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// View models of the sub-presentations this presentation links to; the owner supplies the
        /// list, and only the short constructor starts it empty.
        /// </summary>
        public IList<MediaLibraryClmPresentationViewModel> SubPresentations
        {
            get { return _subPresentations; }
            set { _subPresentations = value; }
        }

        /// <summary>
        /// Shared-resource key messages of this presentation; both constructors start it as an
        /// empty list so the unions and All() calls below have something to iterate.
        /// </summary>
        public IList<LogicalKeyMessage> SharedResourceKeyMsgs
        {
            get { return _sharedResourceKeyMsgs; }
            set { _sharedResourceKeyMsgs = value; }
        }

        /// <summary>
        /// True when any slide names a sub-presentation id; false when there is no presentation or
        /// it has no slides.
        /// </summary>
        public bool HasSubPres
        {
            get
            {
                var slides = this.Slides;
                if (slides is null)
                    return false;

                return slides.Any(x => !string.IsNullOrEmpty(x.SubPresentationId));
            }
        }

        /// <summary>
        /// Callbacks into the owning library. Each is invoked with a null check, so an unset
        /// delegate makes the matching action do nothing.
        /// </summary>
        public OpenSelectedPresentationDelegate OpenSelectedPresentation { set; get; }
        public UpdateSelectedPresentationDelegate UpdateSelectedPresentation { set; get; }
        public Action UpdateSelectedPresentations { set; get; }
        public OpenAddLablesDelegate OpenAddLabels { set; get; }
        public DuplicatePresentationDelegate DuplicatePresentation { set; get; }
        public ICommand DeletePresentationCommand { set; get; }
        public DownloadPresentationDelegate DownloadPresentation { set; get; }

        /// <summary>
        /// Slides and KeyMessages pass straight through to the presentation and are null when there
        /// is none.
        /// </summary>
        public IList<LogicalPresentationSlide> Slides
        {
            get { return this.Presentation?.PresentationSlides; }
        }

        public IList<LogicalKeyMessage> KeyMessages
        {
            get { return this.Presentation?.KeyMessages; }
        }

        /// <summary>
        /// Built on first read by concatenating the KeyMessages of every sub-presentation view
        /// model, then cached in _subPresKeyMessages for later reads; it is an empty list when no
        /// slide references a sub-presentation or SubPresentations is null.
        /// </summary>
        public IList<LogicalKeyMessage> SubPresKeyMessages
        {
            get
            {
                if (_subPresKeyMessages == null)
                {
                    List<LogicalKeyMessage> subPresKeyMessages = new List<LogicalKeyMessage>();
                    if (this.HasSubPres && this.SubPresentations != null)
                    {
                        foreach (var kms in this.SubPresentations.Select(x => x.KeyMessages))
                        {
                            subPresKeyMessages = subPresKeyMessages.Concat(kms).ToList();
                        }
                    }

                    _subPresKeyMessages = subPresKeyMessages;
                }

                return _subPresKeyMessages;
            }
        }

        /// <summary>
        /// Unlike SubPresKeyMessages this list is rebuilt on every read; sub-presentations whose
        /// SharedResourceKeyMsgs is null are skipped.
        /// </summary>
        public IList<LogicalKeyMessage> SubPresSharedResourceKeyMessages
        {
            get
            {
                List<LogicalKeyMessage> subPresKeyMessages = new List<LogicalKeyMessage>();
                if (this.HasSubPres && this.SubPresentations != null)
                {
                    foreach (var kms in this.SubPresentations.Where(x => x.SharedResourceKeyMsgs != null))
                    {
                        subPresKeyMessages.AddRange(kms.SharedResourceKeyMsgs);
                    }
                }

                return subPresKeyMessages;
            }
        }

        /// <summary>
        /// Like Name, Product and Description below, this falls back to an empty string when there
        /// is no presentation.
        /// </summary>
        public string PresId
        {
            get { return this.Presentation?.Id ?? string.Empty; }
        }

        public string Name
        {
            get { return this.Presentation?.Name ?? string.Empty; }
        }

        /// <summary>
        /// Set to true by UpdateSearchResult; the change notice is raised on every assignment.
        /// </summary>
        public bool IsSearchResult
        {
            get => _isSearchResult;
            set
            {
                _isSearchResult = value;
                this.RaisePropertyChangedTS(nameof(IsSearchResult));
            }
        }

        public string Product
        {
            get { return this.Presentation?.ProductName ?? string.Empty; }
        }

        public string Description
        {
            get { return this.Presentation?.Description ?? string.Empty; }
        }

        /// <summary>
        /// Split on commas and trimmed on first read, then cached until the presentation is
        /// replaced. For "cardio, heart ,lipids" the list is ["cardio", "heart", "lipids"]; an
        /// empty piece, as in "a,,b", is kept as an empty string.
        /// </summary>
        public List<string> KeyWords
        {
            get
            {
                if (_keyWords == null)
                {
                    _keyWords = new List<string>();
                    if (!string.IsNullOrEmpty(this.Presentation?.Keywords))
                    {
                        foreach (var keyword in this.Presentation.Keywords.Split(new char[] { ',' }))
                        {
                            _keyWords.Add(keyword.Trim());
                        }
                    }
                }

                return _keyWords;
            }
        }

        /// <summary>
        /// Computed once and cached: name, product, description and keywords joined with single
        /// spaces, with empty values left out, e.g. "Cardio Heartex heart lipids".
        /// </summary>
        public string SearchValue
        {
            get
            {
                if (_searchValue == null)
                {
                    _searchValue = getSearchValue();
                }
                return _searchValue;
            }
        }
        
        /// <summary>
        /// The raw status value of the presentation, or an empty string when there is none.
        /// </summary>
        public string ApprovedStatusValue
        {
            get
            {
                if(this.Presentation == null)
                {
                    return string.Empty;
                }

                return this.Presentation.Status;
            }
        }
           
        public bool IsStatusColumnEnabled { get; set; }

        /// <summary>
        /// Only mirrors IsStatusColumnEnabled; the IsDownloaded setter raises its notice so the
        /// column can refresh with the download state.
        /// </summary>
        public bool ShowApprovedStatus
        {
            get { return IsStatusColumnEnabled; }
        }

        public bool IsHidden
        {
            get
            {
                // A view model with no presentation behind it counts as hidden.
                return this.Presentation == null;
            }
        }
        /// <summary>
        /// True only when the status string is exactly "approved__v" (ordinal comparison).
        /// </summary>
        public bool IsApproved
        {
            get
            {
                return this.Presentation?.Status == "approved__v";
            }
        }

        /// <summary>
        /// Looked up from the CLM config service on demand and cached once non-empty; while the
        /// cached label is empty and the status is set, each read tries the lookup again.
        /// </summary>
        public string ApprovedStatusLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_approvedStatusLabel) && !string.IsNullOrEmpty(this.ApprovedStatusValue))
                {
                    _approvedStatusLabel = ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationStatusLabel(this.Presentation?.Status) ?? string.Empty;
                }
                return _approvedStatusLabel;
            }
        }

        public string StartSlideshowLabel
        {
            get { return _startSlideshowLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _startSlideshowLabel, value); }
        }

        public string SendPresentationLabel
        {
            get { return _sendPresentationLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _sendPresentationLabel, value); }
        }

        public string DownloadButtonLabel
        {
            get { return _DownloadButtonLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _DownloadButtonLabel, value); }
        }

        public string LabelButtonLabel
        {
            get { return _LabelButtonLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _LabelButtonLabel, value); }
        }

        public string FavoriteButtonLabel
        {
            get { return _FavoriteButtonLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _FavoriteButtonLabel, value); }
        }

        public string UnFavoriteButtonLabel
        {
            get { return _UnFavoriteButtonLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _UnFavoriteButtonLabel, value); }
        }

        public string DuplicatePresentationLabel 
        { 
            get { return _duplicatePresentationLabel; } 
            set { this.RaiseAndSetIfChangedTS(ref _duplicatePresentationLabel, value); }
        }

        public string EditPresentationLabel 
        { 
            get { return _editPresentationLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _editPresentationLabel, value); }
        }

        public string OpenPresentationLabel
        {
            get { return _openPresentationLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _openPresentationLabel, value); }
        }

        /// <summary>
        /// Static, so every instance shares one delete label; each UpdateLabelText call overwrites
        /// it for all of them.
        /// </summary>
        public static string DeletePresentationLabel { get; set; }

        public bool IsDuplicatePresentationVisible
        {
            get { return _isDuplicatePresentationVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isDuplicatePresentationVisible, value); }
        }

        public bool IsEditPresentationVisible
        {
            get { return _isEditPresentationVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isEditPresentationVisible, value); }
        }

        public bool IsDeletePresentationVisible
        {
            get { return _isDeletePresentationVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isDeletePresentationVisible, value); }
        }

        public bool IsOpenPresentationVisible
        {
            get { return _isOpenPresentationVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isOpenPresentationVisible, value); }
        }

        public bool IsStartSlideshowVisible
        {
            get { return _isStartSlideshowVisible; }
            set { this.RaiseAndSetIfChangedTS(ref _isStartSlideshowVisible, value); }
        }

        public bool CanDragPresentation
        {
            get { return _canDragPresentation; }
            set { this.RaiseAndSetIfChangedTS(ref _canDragPresentation, value); }
        }

        /// <summary>
        /// Marks this presentation as selected in the owner and then calls the DownloadPresentation
        /// delegate.
        /// </summary>
        public ICommand DownloadPresentationCommand
        {
            get
            {
                _downloadPresentationCommand ??= new RelayCommand(downloadPres);
                return _downloadPresentationCommand;
            }
        }

        /// <summary>
        /// The command takes the element the "more" menu should be anchored to.
        /// </summary>
        public ICommand MoreCommand
        {
            get
            {
                _moreCommand ??= new RelayCommand<FrameworkElement>(showMorePopup);
                return _moreCommand;
            }
        }

        /// <summary>
        /// Needs both a directory id on the presentation and a directory__v table in the main
        /// database.
        /// </summary>
        public bool IsDirectoryEnabledForPres
        {
            get
            {
                return !string.IsNullOrEmpty(this.Presentation?.Directory) && _dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "directory__v");
            }
        }

        /// <summary>
        /// The directory record is fetched on first read; because null is also the "not loaded"
        /// marker, a failed lookup is retried on every later read.
        /// </summary>
        public directory__v PresentationDirectory
        {
            get
            {
                if (this.PresentationentationDirectory == null)
                {
                    this.PresentationentationDirectory = GetPresentationDir(this.Presentation?.Directory);
                }

                return this.PresentationentationDirectory;
            }
        }

        /// <summary>
        /// The search score written by ExecuteSearch; 0 means no match, 10000 marks a whole-field
        /// match, lower values come from word and substring hits.
        /// </summary>
        public double MatchPoints
        {
            get
            {
                return _MatchPoints;
            }
            private set { this.RaiseAndSetIfChangedTS(ref _MatchPoints, value); }
        }

        /// <summary>
        /// The date part of the last-modified timestamp is cached on first successful read;
        /// DateTime.MinValue is returned while the presentation has no timestamp.
        /// </summary>
        public DateTime PresLastModifiedDate
        {
            get
            {
                if ((this._presLastModifiedDate == null) && this.Presentation.LastModifiedDateTime.HasValue)
                    _presLastModifiedDate = this.Presentation.LastModifiedDateTime.Value.Date;

                if (this._presLastModifiedDate == null)
                    return DateTime.MinValue;
                else
                    return this._presLastModifiedDate.Value;
            }
        }

        /// <summary>
        /// Run by RefreshLastOpenedDate with this PresId; the owner supplies it.
        /// </summary>
        public ReactiveCommand<string, System.Reactive.Unit> RefreshSlideLastOpenedDate { get; set; }

        public bool IsEnhancedSearchTestingEnabled { get; set; }

        /// <summary>
        /// PowerPoint is checked before website, so content that passes both checks opens in
        /// PowerPoint; everything else uses the embedded player.
        /// </summary>
        public PlayerType OpenWith
        {
            get
            {
                PlayerType openMode = PlayerType.Embedded;
                if (_mediaTypeUtils.IsPowerPointPresentation(this))
                {
                    openMode = PlayerType.PPT;
                }
                else if (_mediaTypeUtils.IsWebsitePresentation(this))
                {
                    openMode = PlayerType.WebsitePresentation;
                }

                return openMode;
            }
        }

        /// <summary>
        /// Bound to the view's unload event; the handler currently performs no work.
        /// </summary>
        public ICommand OnUnloadedCommand => _onUnloadedCommand ?? (_onUnloadedCommand = new RelayCommand(OnUnloaded));

        /// <summary>
        /// Indicates if the key message is allowed with respect to the current call restrictions
        /// </summary>
        public bool IsAllowedByCall
        {
            // Without a call report service nothing is allowed. Training content is allowed only
            // outside call mode. Other content is allowed when the service allows all key
            // messages, or when every key message in the union of own, shared, sub-presentation
            // and sub-presentation shared lists passes IsKeyMessageAllowed; Union drops duplicates
            // first.
            get
            {
                var callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
                if (callReportService == null)
                    return false;

                if (IsTraining)
                {
                    return !callReportService.IsCallModeEnabled;
                }
                else
                {
                    return callReportService.AreAllKeyMessagesAllowed ||
                                       (KeyMessages.Union(SharedResourceKeyMsgs).Union(SubPresKeyMessages).Union(SubPresSharedResourceKeyMessages).All(callReportService.IsKeyMessageAllowed));
                }
            }
        }

        /// <summary>
        /// These commands are created on first read and reused; each marks the item selected before
        /// calling OpenSelectedPresentation with its own edit mode and present state.
        /// </summary>
        public ICommand OnDoubleClickCommand => _onDoubleClickCommand ?? (_onDoubleClickCommand = new RelayCommand(OnDoubleClick));

        public ICommand OnStartSlideshowCommand => _onStartSlideshowCommand ?? (_onStartSlideshowCommand = new RelayCommand(OnStartSlideshow));

        public ICommand EditPresentationCommand => _editPresentationCommand ?? (_editPresentationCommand = new RelayCommand(OnEditClick));

        /// <summary>
        /// IsCustom and IsTraining read the presentation directly and so require one to be set.
        /// </summary>
        public bool IsCustom => this.Presentation.IsCustom;

        /// <summary>
        /// Read from the engage link settings on every access; a missing value or anything
        /// bool.TryParse rejects counts as not allowed.
        /// </summary>
        public bool IsSendingOfCustomPresentationAllowed
        {
            get
            {
                bool allowedSending = false;

                var envSetting = ServiceLocator.Current.GetInstance<ISettingsService>();
                var allowedStr = envSetting.GetSetting("allow_sending_of_custom_presentation__v", "engage_link_settings__v");

                if (bool.TryParse(allowedStr, out bool allowedVal))
                {
                    allowedSending = allowedVal;
                }

                return allowedSending;
            }
        }

        /// <summary>
        /// Computed once and cached. Creation is refused when the CLM document model is enabled,
        /// when any of the listed clm_presentation__v field checks fails, or when the status field
        /// has no definition.
        /// </summary>
        public bool CanCreatePresentation
        {
            get
            {
                if (!_canCreatePresentation.HasValue)
                {
                    _canCreatePresentation = true;
                    if (ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() ||
                        !_metadata.CheckFLS("clm_presentation__v", "description__v", false) ||
                        !_metadata.CheckFLS("clm_presentation__v", "name__v", false) ||
                        !_metadata.CheckFLS("clm_presentation__v", "product__v", false) ||
                        !_metadata.CheckFLS("clm_presentation__v", "keywords__v", false) ||
                        _metadata.GetFieldDefn("clm_presentation__v", "clm_presentation_status__v", true) == null ||
                        !_metadata.CheckFLS("clm_presentation__v", "type__v", false) ||
                        !_metadata.CheckFLS("clm_presentation__v", "hidden__v", false) ||
                        !_metadata.CheckFLS("clm_presentation__v", "language__v", false))
                    {
                        _canCreatePresentation = false;
                    }
                }
                return _canCreatePresentation.Value;
            }
        }

        /// <summary>
        /// Same pattern as CanCreatePresentation: cached after the first read, false under the
        /// document model or when any listed clm_presentation_slide__v field check fails.
        /// </summary>
        public bool CanCreateSlide
        {
            get
            {
                if (!_canCreateSlide.HasValue)
                {
                    _canCreateSlide = true;
                    if (ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() ||
                        !_metadata.CheckFLS("clm_presentation_slide__v", "clm_presentation__v", false) ||
                        !_metadata.CheckFLS("clm_presentation_slide__v", "key_message__v", false) ||
                        !_metadata.CheckFLS("clm_presentation_slide__v", "display_order__v", false) ||
                        !_metadata.CheckFLS("clm_presentation_slide__v", "sub_presentation__v", false))
                    {
                        _canCreateSlide = false;
                    }
                }

                return _canCreateSlide.Value;
            }
        }

        /// <summary>
        /// Training presentations can never be sent. Custom ones need the custom-sending setting, a
        /// CDN path on every key message and both create permissions. Others need the document
        /// model off, ShareasEngageLink not false, and all four vault text fields plus the vault
        /// modified time present.
        /// </summary>
        public bool IsSendPresentationEnabled
        {
            get
            {
                if (_Presentation.IsTraining)
                {
                    return false;
                }
                else if (_Presentation.IsCustom)
                {
                    if (!(this.IsSendingOfCustomPresentationAllowed && !KeyMessages.Any(k => string.IsNullOrEmpty(k.CdnPath)) && CanCreatePresentation && CanCreateSlide))
                    {
                        return false;
                    }
                }
                else
                {
                    if (ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
                    {
                        return false;
                    }

                    if (_Presentation.ShareasEngageLink == false)
                    {
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(_Presentation.VaultDNS) ||
                        string.IsNullOrWhiteSpace(_Presentation.VaultDocId) ||
                        string.IsNullOrWhiteSpace(_Presentation.VaultExternalId) ||
                        string.IsNullOrWhiteSpace(_Presentation.VaultGUID) ||
                        _Presentation.VaultLastModifiedDateTime == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Built fresh on each read in the order own, sub-presentation, sub-presentation shared,
        /// then shared resources; duplicates are kept, unlike the Union in IsAllowedByCall.
        /// </summary>
        public IList<LogicalKeyMessage> AllKeyMessages
        {
            get
            {
                List<LogicalKeyMessage> result = new List<LogicalKeyMessage>();
                result.AddRange(KeyMessages);
                result.AddRange(SubPresKeyMessages);
                result.AddRange(SubPresSharedResourceKeyMessages);
                result.AddRange(SharedResourceKeyMsgs);
                return result;
            }
        }

        /// <summary>
        /// The view model is its own share payload: it sends as a presentation type, with empty
        /// link, call and user ids.
        /// </summary>
        public IShareProperties SendPresentationProps => this;

        public SendPresentationType SendType => SendPresentationType.Presentation;

        public string Link => string.Empty;

        public string CallId => string.Empty;

        public string UserId => string.Empty;
        #endregion members

        #region SendsPresentation & EditsPresentation
        /// <summary>
        /// The share entry needs three things at once: the item is selected, its content is
        /// downloaded and sending is enabled for this presentation.
        /// </summary>
        private bool IsSendPresentationButtonVisible()
        {
            // Only show Send/Share button if these are true
            if (this.IsSelected && this.IsDownloaded && this.IsSendPresentationEnabled)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Open, edit and slideshow all select the item first so the owner acts on it; they differ
        /// only in the mode arguments passed to OpenSelectedPresentation.
        /// </summary>
        private void OnDoubleClick()
        {
            IsSelected = true;
            this.OpenSelectedPresentation?.Invoke(this);
        }

        private void OnEditClick()
        {
            IsSelected = true;
            this.OpenSelectedPresentation?.Invoke(this, ClmPlayerEditMode.Edit);
        }

        private void OnStartSlideshow()
        {
            IsSelected = true;
            this.OpenSelectedPresentation?.Invoke(this, ClmPlayerEditMode.None, ClmPresentState.Present);
        }

        private void OnUnloaded()
        {
        }

        /// <summary>
        /// Scans the media root folder of the first key message and returns the full path of the
        /// first file whose extension is in the set for the given app, compared case-insensitively;
        /// an empty string when none matches. The presentation must have at least one key message,
        /// since First() is used.
        /// </summary>
        private string GetOfficeContentPath(PlayerType officeApp)
        {
            string filePath = string.Empty;
            string mediaDir = ClmUtils.GetKeyMsgMediaRootFolderPath(this.KeyMessages.First());
            HashSet<string> extensions = OfficeAppType2Ext(officeApp);

            var contents = _fileSystemService.GetFolderContents(mediaDir);

            foreach (var item in contents)
            {
                if (extensions.Contains(item.Extension, StringComparer.OrdinalIgnoreCase))
                {
                    filePath = item.FullName;
                    break;
                }
            }

            return filePath;
        }

        /// <summary>
        /// PPT, Word and Excel each map to their two extensions; any other player type gives an
        /// empty set, so GetOfficeContentPath then finds nothing.
        /// </summary>
        private HashSet<string> OfficeAppType2Ext(PlayerType officeApp)
        {
            var result = new HashSet<string>();

            switch (officeApp)
            {
                case PlayerType.PPT:
                    result.Add(".pptx");
                    result.Add(".ppt");
                    break;
                case PlayerType.Word:
                    result.Add(".docx");
                    result.Add(".doc");
                    break;
                case PlayerType.Excel:
                    result.Add(".xlsx");
                    result.Add(".xls");
                    break;
            }

            return result;
        }
        #endregion SendsPresentation & EditsPresentation

        public bool IsFavoritesEnabled => _favoritesUtils.IsFavoritesEnabled;

        public bool IsLabelsEnabled => _labelUtils.IsLabelsEnabled;

        /// <summary>
        /// Per-field data cache set by the owner; a replacement raises a change notice.
        /// </summary>
        public Dictionary<string, DynamicFieldData> DynamicDataCache
        {
            get
            {
                return _dynamicDataCache;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _dynamicDataCache, value);
            }
        }

        /// <summary>
        /// Together with IsFavorite this drives IsToggleFavoriteVisible through the subscription
        /// made in the full constructor.
        /// </summary>
        public bool IsRowHovered
        {
            get => _isRowHovered;
            set => this.RaiseAndSetIfChangedTS(ref _isRowHovered, value);
        }

        /// <summary>
        /// The toggle shows for favorites at all times and for other items only while the row is
        /// hovered, never for training content or when favorites are disabled.
        /// </summary>
        public bool IsToggleFavoriteVisible
        {
            get
            {
                if (IsFavoritesEnabled && (IsFavorite || IsRowHovered))
                    return !IsTraining;
                return false;
            }
        }

        public bool IsGridViewFavoriteEnabled => this.IsFavoritesEnabled && !IsTraining;

        public bool IsTraining => this.Presentation.IsTraining;

        public bool IsWebsitePresentation
        {
            get => _mediaTypeUtils?.IsWebsitePresentation(this) ?? false;
        }

        /// <summary>
        /// Requirements and download state are checked on every read; only after both pass is the
        /// PowerPoint detection run and cached, so an item read before download is evaluated again
        /// later.
        /// </summary>
        public bool IsPowerPointPresentation
        {
            get
            {
                if (_mediaTypeUtils?.HasMinPowerPointRequirements(this) != true || !this.IsDownloaded)
                    return false;

                if (_isPowerPointPresentation == null)
                {
                    _isPowerPointPresentation = _mediaTypeUtils.IsPowerPointPresentation(this);
                }

                return _isPowerPointPresentation.Value;
            }
        }

        #region Member Variables
        // Common Members
        List<PresentationStatus> _errorStatusList = new List<PresentationStatus>() { PresentationStatus.Error, PresentationStatus.ContentDownloadError };
        /// <summary>
        /// Slide count as a double, so the per-slide divisions in ExecuteSearch keep fractions,
        /// e.g. 3 matches over 4 slides gives 75 rather than 75 truncated from integer math.
        /// </summary>
        private double _totalSlides { get => this.Slides.Count; }
        /// <summary>
        /// Text runs for the name and product with matched parts bolded; rebuilt by
        /// UpdateSearchResult.
        /// </summary>
        public ObservableCollectionExtended<ITextRun> NameSearchBoldedTextRuns { get;} = new ObservableCollectionExtended<ITextRun>();
        public ObservableCollectionExtended<ITextRun> ProductSearchBoldedTextRuns { get; } = new ObservableCollectionExtended<ITextRun>();
        /// <summary>
        /// Resolved from the service locator on each access rather than stored.
        /// </summary>
        private IMediaLibraryRootVM MediaLibraryRootVM => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVM>();
        /// <summary>
        /// Guards the one-time build of _searchFieldValues inside ExecuteSearch.
        /// </summary>
        private object _isInitLock = new object();
        /// <summary>
        /// Match caches keyed by field and then by search word: _exactPhraseCache holds whole-field
        /// matches, _exactWordCache whitespace-bounded word matches and _partialCache plain
        /// substring matches, while _keyMsgMatchCache holds word and substring matches against the
        /// key message index text keyed by CacheType.
        /// </summary>
        private ConcurrentDictionary<SearchFieldName, ConcurrentDictionary<string, ClmSearchMatchCollection>> _exactPhraseCache = new ConcurrentDictionary<SearchFieldName, ConcurrentDictionary<string, ClmSearchMatchCollection>>();
        private ConcurrentDictionary<SearchFieldName, ConcurrentDictionary<string, ClmSearchMatchCollection>> _exactWordCache = new ConcurrentDictionary<SearchFieldName, ConcurrentDictionary<string, ClmSearchMatchCollection>>();
        private ConcurrentDictionary<CacheType, ConcurrentDictionary<string, ClmSearchMatchCollection>> _keyMsgMatchCache = new ConcurrentDictionary<CacheType, ConcurrentDictionary<string, ClmSearchMatchCollection>>();
        private ConcurrentDictionary<SearchFieldName, ConcurrentDictionary<string, ClmSearchMatchCollection>> _partialCache = new ConcurrentDictionary<SearchFieldName, ConcurrentDictionary<string, ClmSearchMatchCollection>>();
        /// <summary>
        /// Serializes rebuilding NameSearchBoldedTextRuns when several searches update the same
        /// item.
        /// </summary>
        private object _nameSearchLock = new object();
        /// <summary>
        /// Selects which match cache a lookup or insert goes to.
        /// </summary>
        private enum CacheType
        {
            ExactWord,
            Partial,
            ExactPhrase
        }

        /// <summary>
        /// Presentation fields searched separately, so each field keeps its own match list for
        /// bolding.
        /// </summary>
        public enum SearchFieldName
        {
            Name,
            Description,
            Keywords,
            Product
        }

        // VM Common Members
        private string _searchValue;
        /// <summary>
        /// Null means KeyWords has not been split yet; the Presentation setter resets it to null.
        /// </summary>
        private List<string> _keyWords;
        ISendPresentationParentContainer _sendPresentationParentContainer;
        private IList<MediaLibraryClmPresentationViewModel> _subPresentations;
        private IList<LogicalKeyMessage> _sharedResourceKeyMsgs;
        /// <summary>
        /// Cache behind SubPresKeyMessages; null until first read.
        /// </summary>
        private IList<LogicalKeyMessage> _subPresKeyMessages;
        private bool _isSearchResult;
        private string _searchText;
        private bool _isSelected;
        private IFileSystemService _fileSystemService;
        private IMessageService _messageService;
        private IDataBaseService _dataBaseService;
        private IMediaService _mediaService;
        private IKeyMessageDownloadStatusManager _keyMessageDownloadStatusManager;
        private readonly IFavoritesUtils _favoritesUtils;
        private readonly ILabelUtils _labelUtils;
        private readonly INewPresentationNaming _newPresNaming;
        private readonly IUsageDataUtils _usageDataUtils;
        private readonly IMetadataProvider _metadata;

        /// <summary>
        /// Cache behind ApprovedStatusLabel.
        /// </summary>
        private string _approvedStatusLabel;
        /// <summary>
        /// Set by SetIndex: the presentation index text followed by the key message index text;
        /// isMatch searches it for each word as a substring.
        /// </summary>
        private string _searchFieldValuesString;
        /// <summary>
        /// The key message part of the index alone; also the text searched by getExactWordMatches
        /// and getPartialMatches for key message hits.
        /// </summary>
        private string _searchKeyMsgValuesString;
        /// <summary>
        /// Set once init has built _searchFieldValues; read under _isInitLock.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Field text searched by the regex checks; the Keywords entry exists only when the
        /// presentation has keywords.
        /// </summary>
        private Dictionary<SearchFieldName, string> _searchFieldValues;
        private readonly ILogWrapper _logger;
        private readonly IMediaTypeUtils _mediaTypeUtils;
        private readonly ICustomPresentationService _customPresentationService;

        #endregion Member Variables

        /// <summary>
        /// The IsFavorite and IsRowHovered subscription from the full constructor; CleanUp disposes
        /// it.
        /// </summary>
        private IDisposable _isToggleFavoriteVisibleDisposable;

        private bool _ShowPowerPointIcon;
        private bool _showWebsiteIcon;
        private string _automationNameDownloadButton;
        private string _automationIdDownloadButton;

        private LogicalPresentation _Presentation;
        private PresentationStatus _Status;
        private bool _HasDownloadStatusBeenUpdated;
        private bool _IsDownloading;
        private bool _IsDownloaded;
        private bool _hasInitialStatusLoadBeenTriggered;
        private string _StatusLabel;
        private bool _HasThumb;
        private string _ThumbnailPath;
        private ThumbnailData _ThumbnailData;
        private MediaType _MediaType;
        private bool _IsDownloadButtonEnabled;
        private bool _IsError;
        private RelayCommand _toggleIsFavorite;
        private RelayCommand _openAddLabelsCommand;
        private bool _isTileViewMouseOver;
        bool _keymessageRead;
        private string _startSlideshowLabel;
        private string _sendPresentationLabel;
        private string _DownloadButtonLabel;
        private string _LabelButtonLabel;
        private string _FavoriteButtonLabel;
        private string _UnFavoriteButtonLabel;
        private string _duplicatePresentationLabel;
        private string _editPresentationLabel;
        private string _openPresentationLabel;
        private bool _isDuplicatePresentationVisible;
        private bool _isEditPresentationVisible;
        private bool _isDeletePresentationVisible;
        private bool _isOpenPresentationVisible;
        private bool _isStartSlideshowVisible;
        private bool _canDragPresentation;
        private RelayCommand _downloadPresentationCommand;
        private RelayCommand<FrameworkElement> _moreCommand;
        directory__v PresentationentationDirectory;
        private double _MatchPoints;
        /// <summary>
        /// Cache behind PresLastModifiedDate; null until a timestamp is found.
        /// </summary>
        private DateTime? _presLastModifiedDate = null;
        private RelayCommand _onUnloadedCommand;
        private RelayCommand _onDoubleClickCommand;
        private RelayCommand _editPresentationCommand;
        private RelayCommand _onStartSlideshowCommand;
        /// <summary>
        /// Null means not computed yet; CanCreatePresentation and CanCreateSlide fill these once.
        /// </summary>
        private bool? _canCreatePresentation;
        private bool? _canCreateSlide;
        private Dictionary<string, DynamicFieldData> _dynamicDataCache;
        private bool _isRowHovered;
        /// <summary>
        /// Cached PowerPoint detection result; stays null until the presentation meets the
        /// requirements and is downloaded.
        /// </summary>
        private bool? _isPowerPointPresentation;
        /// <summary>
        /// Time the Downloading label was last rebuilt, used to throttle rebuilds to one per two
        /// seconds.
        /// </summary>
        private DateTime? _lastDLlabelUpdate;
        /// <summary>
        /// Cache behind GetAllKeyMessages; RefreshCustomPresentation clears it.
        /// </summary>
        private IList<LogicalKeyMessage> _allKeyMsgs;

        #region Constructors

        /// <summary>
        /// Full constructor used by the library and by Clone: services come in as arguments, labels
        /// are filled, and call-mode events and the favorite-visibility stream are subscribed here.
        /// </summary>
        public MediaLibraryClmPresentationViewModel(LogicalPresentation pres,
            IFileSystemService fileSystemService,
            IMessageService messageService,
            IDataBaseService dataBaseService,
            IMediaService mediaService,
            IKeyMessageDownloadStatusManager keyMessageDownloadStatusManager,
            IFavoritesUtils favoritesUtils,
            IUsageDataUtils usageDataUtils,
            IMetadataProvider metadata,
            IMediaTypeUtils mediaTypeUtils,
            ILabelUtils labelUtils,
            INewPresentationNaming newPresNaming,
            ILogWrapper logger,
            ICustomPresentationService customPresentationService,
            ISendPresentationParentContainer sendPresentationParentContainer)
        {
            _Presentation = pres;

            _fileSystemService = fileSystemService;
            _messageService = messageService;
            _dataBaseService = dataBaseService;
            _mediaService = mediaService;
            _keyMessageDownloadStatusManager = keyMessageDownloadStatusManager;
            _favoritesUtils = favoritesUtils;
            _usageDataUtils = usageDataUtils;
            _metadata = metadata;
            _mediaTypeUtils = mediaTypeUtils;
            _labelUtils = labelUtils;
            _newPresNaming = newPresNaming;
            _logger = logger;
            _customPresentationService = customPresentationService;
            this._sendPresentationParentContainer = sendPresentationParentContainer;

            // The automation names read the presentation name, so pres must not be null when this
            // constructor runs.
            AutomationIdDownloadButton = "download_button_presentation_" + _Presentation.Name;
            AutomationNameDownloadButton = "Presentation " + _Presentation.Name + " Download Button";

            this.SharedResourceKeyMsgs = new List<LogicalKeyMessage>();
            UpdateLabelText();

            // Starting and ending call mode share one handler, since both change what
            // IsAllowedByCall and the action visibility return.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeStartedEvent>().Subscribe(OnCallModeChanged);
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallModeEndedEvent>().Subscribe(OnCallModeChanged);
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<CallRestrictProdUpdated>().Subscribe(OnCallRestrictProdChanged);


            // Whenever IsFavorite or IsRowHovered raises a change, IsToggleFavoriteVisible is
            // raised on the main thread scheduler so the toggle appears or hides.
            _isToggleFavoriteVisibleDisposable = this.WhenAnyValue(vm => vm.IsFavorite, vm => vm.IsRowHovered)
                                                     .ObserveOn(RxApp.MainThreadScheduler)
                                                     .Subscribe(_ =>
                                                     {
                                                         this.RaisePropertyChangedTS(nameof(IsToggleFavoriteVisible));
                                                     });
        }

        /// <summary>
        /// Short constructor: services are resolved from the service locator, both
        /// key-message-related lists start empty, and no labels, automation names or event
        /// subscriptions are set up.
        /// </summary>
        public MediaLibraryClmPresentationViewModel(LogicalPresentation pres)
        {
            _Presentation = pres;

            _fileSystemService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFileSystemService>();
            _messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>();
            _dataBaseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseService>();
            _mediaService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaService>();
            _keyMessageDownloadStatusManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<IKeyMessageDownloadStatusManager>();
            _favoritesUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<IFavoritesUtils>();
            _usageDataUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUsageDataUtils>();
            _metadata = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _mediaTypeUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaTypeUtils>();
            _labelUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILabelUtils>();
            // The naming service is the library view model when it implements
            // INewPresentationNaming, otherwise null; Clone needs it to be set.
            _newPresNaming = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryViewModel>() as INewPresentationNaming;
            _logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogWrapper>();
            _customPresentationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>();

            this.SubPresentations = new List<MediaLibraryClmPresentationViewModel>();
            this.SharedResourceKeyMsgs = new List<LogicalKeyMessage>();
        }

        /// <summary>
        /// One-time setup run on first display: computes download status and thumbnail, warms the
        /// PowerPoint detection cache and subscribes to find-mode and download changes.
        /// </summary>
        public void TriggerInitialStatusLoad()
        {
            if(!HasInitialStatusLoadBeenTriggered)
            {
                // The flag is set before any other work because IsAllKeyMessagesDownloaded returns
                // false until it is set, and because SetThumbnailData reads HasThumb, which would
                // otherwise call back into this method.
                HasInitialStatusLoadBeenTriggered = true;
                UpdateDownloadStatus();
                UpdateThumbnail();
                // The value is discarded; reading it fills _isPowerPointPresentation when the
                // content already qualifies.
                _ = IsPowerPointPresentation;

                // Switching either find-presentation mode on the root view model changes which
                // actions and drag behavior apply, so visibility is re-evaluated; both
                // subscriptions are released by CleanupRxDisposables in CleanUp.
                this.AddRxDisposable(MediaLibraryRootVM.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsPresentModeFindPresentationMode)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => OnFindPresentationModeChange()));

                this.AddRxDisposable(this.WhenAnyValue(x => x.IsDownloaded)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => UpdateAssemblePresentationsActions()));
            }
        }

        #endregion Constructors

        #region Event Handlers
        /// <summary>
        /// Call mode affects both key message permission and the duplicate/edit actions, so both
        /// are refreshed.
        /// </summary>
        void OnCallModeChanged(CallModeStatus obj)
        {
            this.RaisePropertyChangedTS(nameof(IsAllowedByCall));
            UpdateAssemblePresentationsActions();
        }

        /// <summary>
        /// A restricted-product change affects only key message permission.
        /// </summary>
        void OnCallRestrictProdChanged()
        {
            this.RaisePropertyChangedTS(nameof(IsAllowedByCall));
        }
        #endregion

        #region PropertyChanged Calls
        /// <summary>
        /// Derives every status-dependent flag from Status. It runs after each Status assignment,
        /// so the order here matters: IsDownloaded must be set before UpdateThumbnail and
        /// UpdateAssemblePresentationsActions read it.
        /// </summary>
        public void StatusChanged()
        {
            StatusLabel = this.GetStatusLabel(Status);
            IsDownloading = (Status == PresentationStatus.Downloading);
            IsDownloaded = (Status == PresentationStatus.Downloaded);

            IsError = _errorStatusList.Contains(Status);
            // True for a finished or failed download; only then is the thumbnail reloaded, because
            // a partial download cannot have a usable thumbnail.
            HasDownloadStatusBeenUpdated = IsError || IsDownloaded;

            if (HasDownloadStatusBeenUpdated)
            {
                UpdateThumbnail();
            }

            // The download button is off when there is nothing to start: content already
            // downloaded, a download running, a broken file structure, or RequiresDownload; it is
            // on for UpdatePending, Error and any other status, such as the default not-downloaded
            // state.
            switch (Status)
            {
                case PresentationStatus.Downloaded:
                case PresentationStatus.RequiresDownload:
                case PresentationStatus.Downloading:
                case PresentationStatus.ContentDownloadError:
                    IsDownloadButtonEnabled = false;
                    break;
                case PresentationStatus.UpdatePending:
                case PresentationStatus.Error:
                    IsDownloadButtonEnabled = true;
                    break;
                default:
                    IsDownloadButtonEnabled = true;
                    break;
            }

            // Website presentations have nothing to download; they always get a thumbnail flag and
            // the website icon regardless of status.
            if (ClmHelperService.IsWebsitePresentationSupported(this.KeyMessages))
            {
                IsDownloadButtonEnabled = false;
                HasThumb = true;
                ShowWebsiteIcon = true;
            }

            // Action visibility depends on IsDownloaded, so it is recomputed last.
            UpdateAssemblePresentationsActions();
        }

        /// <summary>
        /// If the media type is a picture/video/docmodel etc, should have one thumbnail and we use the first KM for that, regardless of display order
        /// </summary>
        private void UpdateThumbnail()
        {
            // Any exception leaves the thumbnail fields with whatever values were set before it.
            try
            {
                // Check if All KMs are downloaded before checking paths
                if (!IsAllKeyMessagesDownloaded())
                {
                    // No thumbnail is shown until every key message is downloaded, which also
                    // covers the period before the initial status load.
                    HasThumb = false;
                    return;
                }

                LogicalKeyMessage keyMsg = null;
                // The thumbnail comes from the key message on the slide with the lowest
                // DisplayOrder.
                var pslide = Slides?.OrderBy(x => x.DisplayOrder).FirstOrDefault();
                if (pslide != null && pslide.KeyMessage != null && KeyMessages != null)
                {
                    keyMsg = pslide.KeyMessage;
                    // A presentation with a broken file structure gets no thumbnail path.
                    if (Status == PresentationStatus.ContentDownloadError)
                    { 
                        ThumbnailPath = string.Empty;    
                    } 
                    else 
                    {
                        string mediaFolderPath = _mediaService.GetKeyMsgMediaRootFolderPath(keyMsg);
                        // Key messages that do not follow the standard naming look for thumb.png
                        // in the media root; standard ones look for "<folder name>-thumb.<ext>"
                        // for every supported picture extension, e.g. "km42-thumb.png". The
                        // extension loop does not stop at a hit, so when several files exist the
                        // last extension in the list wins.
                        if (!_mediaService.IsKeyMsgUsingStandardNamingConvention(keyMsg))
                        {
                            if (_fileSystemService.FileExists(Path.Combine(mediaFolderPath, "thumb.png")))
                            {
                                ThumbnailPath = Path.Combine(mediaFolderPath, "thumb.png");
                            }
                        }
                        else
                        {
                            string mediaFilenameBase = _mediaService.GetKeyMsgMediaFolderName(keyMsg);

                            if (Directory.Exists(mediaFolderPath))
                            {
                                foreach (string ext in ConstantsClm.SupportedPictureFileExtensions)
                                {
                                    if (System.IO.File.Exists(Path.Combine(mediaFolderPath, $"{mediaFilenameBase}-thumb.{ext}")))
                                    {
                                        ThumbnailPath = Path.Combine(mediaFolderPath, $"{mediaFilenameBase}-thumb.{ext}");
                                    }
                                }
                            }
                        }
                    }


                    // HasThumb follows the chosen key message's own downloaded flag, independent
                    // of whether a file was found.
                    HasThumb = keyMsg?.IsKeyMessageDownloaded ?? false;
                }
                else
                {
                    HasThumb = false;
                }

                // The media type is taken from the first key message in list order, not display
                // order.
                if (KeyMessages.Any())
                {
                    var dbUtils = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataBaseUtils>();
                    MediaType = ClmUtils.GetMediaType(KeyMessages.First(), _fileSystemService, ClmHelperService.IsWebsitePresentationSupported(this.KeyMessages));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts from the current label so that a throttled Downloading update returns the label
        /// unchanged.
        /// </summary>
        private string GetStatusLabel(PresentationStatus status)
        {
            string statusLabel = StatusLabel;

            switch (status)
            {
                case PresentationStatus.Downloaded:
                    statusLabel = _messageService.GetMessageText("PRESENTATION_DOWNLOADED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Downloaded");
                    break;
                case PresentationStatus.UpdatePending:
                    statusLabel = _messageService.GetMessageText("PRESENTATION_UPDATE_PENDING_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Update Pending");
                    break;
                case PresentationStatus.ContentDownloadError:
                    statusLabel = _messageService.GetMessageText("INCORRECT_CONTENT_STRUCTURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Incorrect file structure");               
                    break;
                case PresentationStatus.Downloading:
                    // Don't refresh the label too quickly because it triggers a big layout refresh and Downloading text flashes
                    if (_lastDLlabelUpdate.HasValue && (DateTime.Now - this._lastDLlabelUpdate.Value).TotalSeconds <= 2)
                    {
                        break;
                    }
                    // Counts own and sub-presentation key messages only, e.g. 3 of 7 own and 0 of
                    // 3 sub downloaded gives "Downloading 3 of 10 media files"; shared resource
                    // key messages are not counted.
                    int currentCount = this.KeyMessages.Count(x => x.IsKeyMessageDownloaded) + this.SubPresKeyMessages.Count(x => x.IsKeyMessageDownloaded);
                    statusLabel = String.Format(_messageService.GetMessageText("DOWNLOADING_MEDIA_PRESENTATIONS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Downloading {0} of {1} media files"), currentCount, this.KeyMessages.Count + this._subPresKeyMessages.Count);
                    _lastDLlabelUpdate = DateTime.Now;
                    break;
                // RequiresDownload shows the same "Update Pending" text as UpdatePending.
                case PresentationStatus.RequiresDownload:
                    statusLabel = _messageService.GetMessageText("PRESENTATION_UPDATE_PENDING_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Update Pending");
                    break;
                case PresentationStatus.Error:
                    statusLabel = _messageService.GetMessageText("CONTENT_DOWNLOAD_ERROR_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Content download error");
                    break;
                default:
                    statusLabel = _messageService.GetMessageText("PRESENTATION_DOWNLOAD_REQUIRED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Download Required");
                    break;
            }

            return statusLabel;
        }

        /// <summary>
        /// Rebuilds the bolded name and product runs from the match caches filled by ExecuteSearch,
        /// so it is meant to run after a search.
        /// </summary>
        public void UpdateSearchResult(string searchText)
        {
            IsSearchResult = true;
            _searchText = searchText;

            lock (_nameSearchLock)
            {
                try
                {
                    // Notifications are suspended so clearing and refilling produce one collection
                    // reset instead of many changes.
                    using (NameSearchBoldedTextRuns.SuspendNotifications())
                    {
                        NameSearchBoldedTextRuns.Clear();
                        // The score prefix is only requested for the name, and only when the
                        // search text has non-whitespace content.
                        NameSearchBoldedTextRuns.AddRange(GetSearchBoldedPieces(Name, SearchFieldName.Name, !string.IsNullOrWhiteSpace(_searchText)));
                    }

                    this.RaisePropertyChangedTS(nameof(NameSearchBoldedTextRuns));
                }
                catch (Exception e)
                {
                    _logger.Error("Error determining bolded text");
                    _logger.Error(e);
                }
            }

            using (ProductSearchBoldedTextRuns.SuspendNotifications())
            {
                ProductSearchBoldedTextRuns.Clear();
                // The product runs are built outside the name lock and never show the score
                // prefix.
                ProductSearchBoldedTextRuns.AddRange(GetSearchBoldedPieces(Product, SearchFieldName.Product, false));
            }

            this.RaisePropertyChangedTS(nameof(ProductSearchBoldedTextRuns));
        }

        /// <summary>
        /// Updates status if pres has finished download for the Media Library UX
        /// </summary>
        public void UpdateDownloadStatus(bool forceShowErrorAtEndIfNotFinishDownload = false)
        {
            // Website presentations skip the download check. Otherwise, incomplete downloads
            // become Error when forced, or keep their current status, which still re-runs
            // StatusChanged through the setter. Complete downloads become ContentDownloadError if
            // the file structure check fails, else Downloaded.
            if(!ClmHelperService.IsWebsitePresentationSupported(this.KeyMessages)
                && !IsAllKeyMessagesDownloaded())
            {
                if(forceShowErrorAtEndIfNotFinishDownload)
                {
                    Status = PresentationStatus.Error;
                }
                else
                {
                    Status = _Status;
                }
            }
            else if(!IsAllKeyMessagesFileStructureValid())
            {
                Status = PresentationStatus.ContentDownloadError;
            }
            else
            {
                Status = PresentationStatus.Downloaded;
            }

            // The label is also set directly here, because StatusChanged runs later through the
            // dispatcher helper.
            StatusLabel = GetStatusLabel(Status);
        }

        public void RefreshStatusLabel()
        {
            StatusLabel = GetStatusLabel(Status);
        }

        /// <summary>
        /// Checks to determine if the downloaded key messages are up to date.
        /// </summary>
        /// <returns>True if all key messages are up to date</returns>
        public bool IsAllKeyMessagesUpToDate()
        {
            // Only downloaded content is compared; no key messages or any other status counts as
            // up to date.
            if(this.KeyMessages == null || this.Status != PresentationStatus.Downloaded)
            {
                return true;
            }

            return this.GetAllKeyMessages().All(x => this.isKeyMessageUpToDate(x));
        }

        /// <summary>
        /// Built once from own, shared, sub-presentation and sub-presentation shared key messages
        /// in that order, and cached until RefreshCustomPresentation clears it.
        /// </summary>
        public IList<LogicalKeyMessage> GetAllKeyMessages()
        {
            if (this._allKeyMsgs == null)
            {
                this._allKeyMsgs = new List<LogicalKeyMessage>();
                if (this.KeyMessages != null)
                {
                    this._allKeyMsgs = this._allKeyMsgs.Concat(this.KeyMessages).ToList();
                }
                if (this.SharedResourceKeyMsgs != null)
                {
                    this._allKeyMsgs = this._allKeyMsgs.Concat(this.SharedResourceKeyMsgs).ToList();
                }
                this._allKeyMsgs = this._allKeyMsgs.Concat(this.SubPresKeyMessages).Concat(this.SubPresSharedResourceKeyMessages).ToList();
            }
            return this._allKeyMsgs;
        }

        /// <summary>
        /// A key message with no CRC, or whose crc.txt is missing or empty, counts as up to date;
        /// otherwise the CRCs are compared after lowercasing and trimming, so "AB12 " equals
        /// "ab12".
        /// </summary>
        private bool isKeyMessageUpToDate(LogicalKeyMessage keyMsg)
        {
            if(keyMsg == null || string.IsNullOrEmpty(keyMsg.MediaFileCrc))
            {
                return true;
            }

            var fileText = _fileSystemService.ReadFileContents(this.getKeyMsgCrcFilePath(keyMsg));
            if (string.IsNullOrEmpty(fileText))
            {
                return true;
            }

            return keyMsg.MediaFileCrc.ToLower().Trim().Equals(fileText.ToLower().Trim());
        }

        /// <summary>
        /// Gets all KeyMessages which need to be updated
        /// </summary>
        /// <returns>List of key messages needing updates</returns>
        public IEnumerable<KeyMessageDownloadInfo> GetKeyMessagesNeedingUpdate()
        {
            // Returns null when there are no key messages, whereas GetKeyMessageDownloadInfos
            // returns an empty list in that case.
            if (this.KeyMessages == null)
            {
                return null;
            }

            List<KeyMessageDownloadInfo> keyMessages = new List<KeyMessageDownloadInfo>();
            var presKeyMsgs = this.KeyMessages.Concat(this.SharedResourceKeyMsgs).ToList();
            // Each sub-presentation key message is paired with its owning view model so the
            // download info carries the sub-presentation's id rather than this one.
            var subKeyMsgs = this.SubPresentations.SelectMany(
                sub => sub.KeyMessages.Concat(sub.SharedResourceKeyMsgs),
                (sub, keyMessage) => new { sub, keyMessage });

            // The first Any checks only decide whether to collect; the filters below then read the
            // CRC files again for each key message.
            if (presKeyMsgs.Any(x => !isKeyMessageUpToDate(x)) || subKeyMsgs.Any(x => !isKeyMessageUpToDate(x.keyMessage)))
            {
                //Add presentation media
                keyMessages.AddRange(presKeyMsgs.Where(x => !isKeyMessageUpToDate(x)).Select(x => new KeyMessageDownloadInfo(this.PresId, x)));

                //Add sub presentation media
                keyMessages.AddRange(subKeyMsgs.Where(subKey => !isKeyMessageUpToDate(subKey.keyMessage)).Select(subKey => new KeyMessageDownloadInfo(subKey.sub.PresId, subKey.keyMessage)));
            }

            return keyMessages;
        }

        /// <summary>
        /// Lists every own, shared and sub-presentation key message not yet downloaded, each tagged
        /// with the id of the presentation it belongs to; empty when there are no key messages.
        /// </summary>
        public List<KeyMessageDownloadInfo> GetKeyMessageDownloadInfos()
        {
            if (this.KeyMessages == null)
            {
                return new List<KeyMessageDownloadInfo>();
            }

            List<KeyMessageDownloadInfo> keyMessages = new List<KeyMessageDownloadInfo>();
            keyMessages.AddRange(KeyMessages.Concat(SharedResourceKeyMsgs).Where(x => !this.IsKeyMessageDownloaded(x)).Select(x => new KeyMessageDownloadInfo(this.PresId, x)));
            keyMessages.AddRange(this.SubPresentations.SelectMany(sub => sub.KeyMessages.Concat(sub.SharedResourceKeyMsgs), (sub, keyMessage) => new { sub, keyMessage })
                                                      .Where(subKey => !this.IsKeyMessageDownloaded(subKey.keyMessage))
                                                      .Select(subKey => new KeyMessageDownloadInfo(subKey.sub.PresId, subKey.keyMessage)));
            return keyMessages;
        }

        /// <summary>
        /// Always false before the initial status load has been triggered. After that, own, shared
        /// and sub-presentation key messages must all be downloaded; sub-presentation shared
        /// resources are not checked.
        /// </summary>
        public bool IsAllKeyMessagesDownloaded()
        {
            bool isDownloaded = false;


            if (HasInitialStatusLoadBeenTriggered)
            {
                isDownloaded = KeyMessages.All(x => IsKeyMessageDownloaded(x))
                    && SharedResourceKeyMsgs.All(x => IsKeyMessageDownloaded(x))
                    && SubPresKeyMessages.All(x => IsKeyMessageDownloaded(x));
            }

            return isDownloaded;
        }

        /// <summary>
        /// The download manager decides using the key message and the path of its crc.txt.
        /// </summary>
        public bool IsKeyMessageDownloaded(LogicalKeyMessage keyMsg)
        {
            return _keyMessageDownloadStatusManager.IsKeyMessageDownloaded(keyMsg, getKeyMsgCrcFilePath(keyMsg));
        }

        /// <summary>
        /// Beyond checking, this sets the icon flags: PowerPoint content stores its validity in
        /// ShowPowerPointIcon and website content always shows the website icon. No key messages
        /// counts as valid; other content needs every key message to pass the manager's file
        /// structure check.
        /// </summary>
        public bool IsAllKeyMessagesFileStructureValid()
        {
            bool isValid = false;

            if (KeyMessages == null)
            {
                isValid = true;
            }
            else if (_mediaTypeUtils.IsPowerPointPresentation(this))
            {
                ShowPowerPointIcon = _mediaTypeUtils.IsValidPowerPointPresentation(this);
                isValid = ShowPowerPointIcon;
            }
            else if (_mediaTypeUtils.IsWebsitePresentation(this))
            {
                ShowWebsiteIcon = true;
                isValid = ShowWebsiteIcon;
            }
            else
            {
                isValid = KeyMessages.All(x => this._keyMessageDownloadStatusManager.IsKeyMessageFilestructureValid(x));
            }

            return isValid;
        }

        /// <summary>
        /// Each key message's CRC lives in a crc.txt inside the folder the download manager assigns
        /// to it.
        /// </summary>
        private string getKeyMsgCrcFilePath(LogicalKeyMessage keyMsg)
        {
            return _fileSystemService.BuildPath(new string[] { _keyMessageDownloadStatusManager.GetKeyMessageFolderPath(keyMsg), "crc.txt" });
        }

        #endregion PropertyChanged Calls

        #region Calls to VM8.Callbacks

        /// <summary>
        /// Selecting first makes the owner's selected presentation match the one being downloaded.
        /// </summary>
        private void downloadPres()
        {
            InvokeUpdateSelectedPresentation();
            this.DownloadPresentation?.Invoke(this);
        }

        private void InvokeUpdateSelectedPresentation()
        {
            UpdateSelectedPresentation?.Invoke(this);
        }

        private void InvokeUpdateSelectedPresentations()
        {
            UpdateSelectedPresentations?.Invoke();
        }
        #endregion Calls to VM8.Callbacks

        #region OnClick Events
        /// <summary>
        /// A separator is added before an item only when the menu does not already end in one,
        /// which prevents doubled separators when the previous item added one after itself.
        /// </summary>
        private void AddMoreActionButton(MenuFlyout flyout, string label, ICommand command, bool addSeparatorBefore = false, bool addSeparatorAfter = false)
        {
			if (addSeparatorBefore && !(flyout.Items.LastOrDefault() is MenuFlyoutSeparator))
				flyout.Items.Add(new MenuFlyoutSeparator());

            flyout.Items.Add(new MenuFlyoutItem() { Text = label, Command = command });

			if (addSeparatorAfter)
                flyout.Items.Add(new MenuFlyoutSeparator());
        }

        /// <summary>
        /// Builds the "more actions" menu afresh on each click, so visibility and labels reflect
        /// the current state.
        /// </summary>
        private void showMorePopup(FrameworkElement moreBtn)
        {
            //SANITY CHECK: Can't select multiple items and use the ctrl key at the same time.
            if (MediaLibraryRootVM?.MediaLibraryViewModel != null)
            { 
                // In multi-select mode a Ctrl-click on the button toggles this item's selection
                // and refreshes the owner's selection list instead of opening a menu.
                if (MediaLibraryRootVM.MediaLibraryViewModel.PresentationsSelectionMode == ItemsSelectionMode.Multi
                && (Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control) & Windows.UI.Core.CoreVirtualKeyStates.Down) == Windows.UI.Core.CoreVirtualKeyStates.Down)
                {
                    IsSelected = !IsSelected;
                    InvokeUpdateSelectedPresentations();
                    return;
                }
            }

            InvokeUpdateSelectedPresentation();
            var openContextMenu = new MenuFlyout();

            if (IsOpenPresentationVisible)
            {
                // PowerPoint and website presentations open through the slideshow command; other
                // content opens through the double-click path.
                if (OpenWith == PlayerType.PPT || OpenWith == PlayerType.WebsitePresentation)
                {
                    AddMoreActionButton(openContextMenu, this.OpenPresentationLabel, this.OnStartSlideshowCommand);
                }
                else
                {
                    AddMoreActionButton(openContextMenu, this.OpenPresentationLabel, this.OnDoubleClickCommand);
                }
            }

            if(IsStartSlideshowVisible)
            {
                // The separator after the slideshow entry is added only when at least one entry of
                // the middle group (share, favorite, download, labels, duplicate) will follow.
                AddMoreActionButton(openContextMenu, this.StartSlideshowLabel, this.OnStartSlideshowCommand, addSeparatorAfter: IsSendPresentationButtonVisible() || _favoritesUtils.IsFavoritesEnabled || IsDownloadButtonEnabled || _labelUtils.IsLabelsEnabled || IsDuplicatePresentationVisible);
            }

            if (IsDownloadButtonEnabled)
            {
                AddMoreActionButton(openContextMenu, this.DownloadButtonLabel, new RelayCommand(moreActionsDownloadBtn), addSeparatorAfter: true);
            }

            if (IsSendPresentationButtonVisible())
            {
                AddMoreActionButton(openContextMenu, this.SendPresentationLabel, new RelayCommand(moreActionsSendPresentationBtn));
            }
            
            // The favorite entry is labeled from the favorite state at the moment the menu opens,
            // and is not offered for training content.
            if (_favoritesUtils.IsFavoritesEnabled && !IsTraining)
            {
                var label = _favoritesUtils.IsFavorite(PresId) ? UnFavoriteButtonLabel : FavoriteButtonLabel;
                AddMoreActionButton(openContextMenu, label, new RelayCommand(moreActionsFavoriteBtn));
            }

            if (_labelUtils.IsLabelsEnabled)
            {
                AddMoreActionButton(openContextMenu, this.LabelButtonLabel, new RelayCommand(moreActionsAddLabelBtn));
            }


            if (IsDuplicatePresentationVisible)
            {
                AddMoreActionButton(openContextMenu, this.DuplicatePresentationLabel, new RelayCommand(moreActionsDuplicatePres));
            }

            if (IsEditPresentationVisible)
            {
                // Edit and delete each start their own group, so both request a separator before.
                AddMoreActionButton(openContextMenu, this.EditPresentationLabel, this.EditPresentationCommand, addSeparatorBefore: true);
            }

            if (IsDeletePresentationVisible)
            {
                AddMoreActionButton(openContextMenu, DeletePresentationLabel, this.DeletePresentationCommand, addSeparatorBefore: true);
            }

            // The menu closes itself when the pointer moves away from it.
            openContextMenu.ShowAt(moreBtn, new FlyoutShowOptions()
            {
                ShowMode = FlyoutShowMode.TransientWithDismissOnPointerMoveAway
            });
        }

        /// <summary>
        /// Sharing is handled by the library view model, which acts on its current selection.
        /// </summary>
        private void moreActionsSendPresentationBtn()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryViewModel>()?.OnSendPresentation();
        }

        private void moreActionsFavoriteBtn()
        {
            toggleFavorite();
            this.RaisePropertyChangedTS(nameof(IsFavorite));
        }

        private void moreActionsDownloadBtn() 
        {
            downloadPres();
        }
        private void moreActionsAddLabelBtn()
        {
            OpenAddLabels?.Invoke(this);
        }
        private void moreActionsDuplicatePres()
        {
            DuplicatePresentation?.Invoke(this);
        }

        #endregion OnClick Events

        #region Favorite Events
        /// <summary>
        /// Marks the item as selected before flipping its favorite state, then raises IsFavorite so
        /// the visibility subscription and bindings update.
        /// </summary>
        private void toggleFavorite()
        {
            InvokeUpdateSelectedPresentation();

            if (IsFavorite)
                _favoritesUtils?.UnFavorite(this.PresId);
            else
                _favoritesUtils?.AddFavorite(this.PresId);
            this.RaisePropertyChangedTS(nameof(IsFavorite));
        }

        /// <summary>
        /// FavoritePresentation and UnFavoritePresentation set a fixed state instead of toggling;
        /// unfavoriting also clears the tile hover flag.
        /// </summary>
        public void FavoritePresentation()
        {
            _favoritesUtils?.AddFavorite(this.PresId);
            this.RaisePropertyChangedTS(nameof(IsFavorite));
        }

        public void UnFavoritePresentation()
        {
            IsTileViewMouseOver = false;
            _favoritesUtils?.UnFavorite(this.PresId);
            this.RaisePropertyChangedTS(nameof(IsFavorite));
        }

        /// <summary>
        /// Raises IsFavorite after the state was changed elsewhere, clearing the tile hover flag
        /// first.
        /// </summary>
        public void NotifyFavoriteStatusChanged()
        {
            IsTileViewMouseOver = false;
            this.RaisePropertyChangedTS(nameof(IsFavorite));
        }
        #endregion

        #region SearchResult Methods
        /// <summary>
        /// The combined index holds the presentation text, a newline, then the key message text; a
        /// null key message text is stored as empty in the combined string but kept as null in
        /// _searchKeyMsgValuesString, which makes isMatch rebuild the index on its next call.
        /// </summary>
        public void SetIndex(string presDataIndex, string keyMsgData)
        {
            _searchFieldValuesString = presDataIndex + "\n" + (keyMsgData ?? string.Empty);
            _searchKeyMsgValuesString = keyMsgData;
        }

        /// <summary>
        /// Joins name, description and product with newlines, skipping nulls, then appends each
        /// non-blank keyword trimmed and followed by a newline; the final Trim drops the trailing
        /// newline.
        /// </summary>
        public string GetPresentationSearchIndexData()
        {
            if (this.Presentation == null)
                return string.Empty;

            StringBuilder index = new StringBuilder(string.Join("\n", (new List<string>()
            {
                this.Presentation.Name,
                this.Presentation.Description,
                this.Product
            }).Where((string x) => x != null)));

            if (!string.IsNullOrEmpty(this.Presentation.Keywords))
            {
                foreach (string keyword in this.Presentation.Keywords.Split(new char[] { ',' }).Where((string x) => !string.IsNullOrEmpty(x.Trim())))
                {
                    index.Append($"{keyword.Trim()}\n");
                }
            }

            return index.ToString().Trim();
        }

        /// <summary>
        /// Collects each key message's name, its description only when the described object has the
        /// configured description field, and its trimmed non-blank keywords when keywords exist.
        /// Under the document model keywords exist when keyword__v can be described; otherwise the
        /// key message object must have a keywords__v field. Nulls are dropped before joining with
        /// newlines.
        /// </summary>
        public string GetKeyMessageSearchIndexData(global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult keyMsgDesc)
        {
            if (this.KeyMessages != null && keyMsgDesc != null)
            {
                List<string> values = new List<string>();
                var clmConfig = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>();
                var descFieldName = clmConfig.GetKeyMessageDescriptionFieldName();
                var descriptionExists = keyMsgDesc.Fields.Any(x => x.Name.Equals(descFieldName));
                var keywordsFieldResult = clmConfig.IsClmDocumentModelEnabled() ? _metadata.GetDescribeObjectResult("keyword__v") : null;
                var keywordsExist = clmConfig.IsClmDocumentModelEnabled() ? keywordsFieldResult != null : keyMsgDesc.Fields.Any(x => x.Name.Equals("keywords__v"));

                foreach (var keyMsg in this.KeyMessages)
                {
                    values.Add(keyMsg.Name);

                    if (descriptionExists)
                    {
                        values.Add(keyMsg.Description);
                    }

                    if (keywordsExist && !string.IsNullOrEmpty((keyMsg.Keywords)))
                    {
                        values.AddRange(keyMsg.Keywords.Split(new char[] { ',' }).Where((string x) => !string.IsNullOrEmpty(x.Trim())).Select((string x) => x.Trim()));
                    }
                }

                return string.Join("\n", values.Where((string x) => x != null));
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the per-field text searched by the regex checks; keywords are joined with
        /// newlines so the Multiline anchors in getExactWordMatches treat each keyword as its own
        /// line.
        /// </summary>
        private void init()
        {
            _searchFieldValues = new Dictionary<SearchFieldName, string>() { { SearchFieldName.Name, this.Presentation.Name ?? string.Empty }, { SearchFieldName.Description, this.Presentation.Description ?? string.Empty }, { SearchFieldName.Product, this.Product ?? string.Empty } };
            if (!string.IsNullOrEmpty(this.Presentation.Keywords))
            {
                _searchFieldValues.Add(SearchFieldName.Keywords, string.Join("\n", this.Presentation.Keywords.Split(new char[] { ',' }).Where((string x) => !string.IsNullOrEmpty(x.Trim()))));
            }
        }

        /// <summary>
        /// The score is reset through the UI dispatcher helper, and an empty word list clears the
        /// exact-word cache and empties the key message caches.
        /// </summary>
        public void ClearSearchResult()
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() => MatchPoints = 0);
            updateCache(new List<string>());
        }

        /// <summary>
        /// Scoring order: caches are pruned to the current words, items with no substring hit at
        /// all exit with 0, a whole-field match scores 10000, otherwise whole-word and substring
        /// hits in fields and key messages add up.
        /// </summary>
        public void ExecuteSearch(string searchText, IEnumerable<string> splitSearchText)
        {
            MatchPoints = 0;
            updateCache(splitSearchText);
            // The cheap substring test in isMatch rejects most items before any regex runs; it
            // also builds the search index on first use.
            if (!isMatch(splitSearchText))
            {
                return;
            }

            //init if not done
            lock (_isInitLock)
            {
                if (!_isInitialized)
                {
                    init();
                    _isInitialized = true;
                }
            }

            //first check complete phrase 
            if (isExactMatch(searchText))
            {
                MatchPoints = 10000;
                // Word and substring caches are cleared but the phrase match just stored is kept,
                // because it is what getAllMatches needs to bold that field.
                ClearCache(true);

                // When the phrase matched a field other than the name, the words are still
                // highlighted in the name through SearchNameHighlights.
                if (!_exactPhraseCache.ContainsKey(SearchFieldName.Name))
                {
                    SearchNameHighlights(new HashSet<string>(splitSearchText));
                }

                return;
            }


            if (splitSearchText != null && splitSearchText.Count() > 0)
            {
                //check for exact phrase 
                int exactPhraseCount = 0;
                int exactMatchCount = 0;
                int partialMatchCount = 0;
                var remainingSearchTextList = new List<string>(splitSearchText);
                var searchTextList = new HashSet<string>();

                // Fills _exactWordCache for every word and field and the key message exact-word
                // cache; words already cached are not searched again.
                foreach (string text in splitSearchText)
                {
                    getExactWordMatches(text);
                }

                // Each field and word pair with a whole-word hit counts once. Words found this way
                // leave the remaining list so they are not also searched as substrings; words
                // found outside the name are queued for name highlighting, since name hits are
                // already in the exact-word cache.
                foreach (var exactMatchCacheItem in _exactWordCache)
                {
                    foreach (var item in exactMatchCacheItem.Value.Where((KeyValuePair<string, ClmSearchMatchCollection> x) => x.Value.Count > 0))
                    {
                        exactPhraseCount++;
                        if (remainingSearchTextList.Contains(item.Key))
                        {

                            remainingSearchTextList.Remove(item.Key);

                            if (exactMatchCacheItem.Key != SearchFieldName.Name)
                            {
                                searchTextList.Add(item.Key);
                            }
                        }
                    }
                }


                // Key message hits count every occurrence, not one per word.
                if (_keyMsgMatchCache.ContainsKey(CacheType.ExactWord))
                {
                    foreach (var item in _keyMsgMatchCache[CacheType.ExactWord].Where((KeyValuePair<string, ClmSearchMatchCollection> x) => x.Value.Count > 0))
                    {
                        exactMatchCount += item.Value.Count;
                        if (remainingSearchTextList.Contains(item.Key))
                        {
                            remainingSearchTextList.Remove(item.Key);
                            searchTextList.Add(item.Key);
                        }
                    }
                }

                // Worked example with 4 slides: "heart" found in description and keywords gives 2
                // x 100 = 200, and 3 key message hits add 3 x 100 / 4 = 75, for 275.
                if (exactPhraseCount > 0)
                {
                    MatchPoints = (exactPhraseCount * 100);
                }

                if (exactMatchCount > 0 && _totalSlides > 0)
                {
                    MatchPoints += Math.Round(exactMatchCount * 100 / _totalSlides, 2);
                }

                // Only words with no whole-word hit are tried as substrings, and these count a
                // tenth as much.
                if (remainingSearchTextList.Count > 0)
                {
                    var partialMatches = 0;
                    foreach (string text in remainingSearchTextList)
                    {
                        getPartialMatches(text);
                    }

                    // The partial cache was cleared by updateCache at the start, so this counts
                    // only pairs found for the remaining words of this search.
                    foreach (var partialMatchCacheItem in _partialCache)
                    {
                        foreach (var item in partialMatchCacheItem.Value.Where((KeyValuePair<string, ClmSearchMatchCollection> x) => x.Value.Count > 0))
                        {
                            partialMatches++;
                        }
                    }

                    if (_keyMsgMatchCache.ContainsKey(CacheType.Partial))
                    {
                        foreach (var item in _keyMsgMatchCache[CacheType.Partial].Where((KeyValuePair<string, ClmSearchMatchCollection> x) => x.Value.Count > 0))
                        {
                            partialMatchCount += item.Value.Count;
                        }
                    }

                    // Example: "card" found inside the name and product adds 2 x 10 = 20, and 2
                    // key message substring hits over 4 slides add 2 x 10 / 4 = 5.
                    if (partialMatches > 0)
                    {
                        MatchPoints += partialMatches * 10;
                    }

                    if (partialMatchCount > 0 && _totalSlides > 0)
                    {
                        MatchPoints += Math.Round(partialMatchCount * 10 / _totalSlides, 2);
                    }
                }

                SearchNameHighlights(searchTextList);
            }
        }

        /// <summary>
        /// Adds substring matches in the name for the given words so they show bold there; words
        /// already in the partial name cache are skipped, and nothing happens before init has built
        /// the field values.
        /// </summary>
        private void SearchNameHighlights(HashSet<string> searchTextList)
        {
            if (searchTextList.Count > 0 && _searchFieldValues.TryGetValue(SearchFieldName.Name, out var nameValue))
            {
                foreach (var text in searchTextList)
                {
                    var nameRegex = new Regex("(" + Regex.Escape(text) + ")", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    if (getCachedMatch(text, CacheType.Partial, SearchFieldName.Name) != null)
                        continue;
                    MatchCollection nameMatches = nameRegex.Matches(nameValue);
                    if (nameMatches.Count > 0)
                    {
                        addToCache(text, new ClmSearchMatchCollection(nameMatches), CacheType.Partial, SearchFieldName.Name);
                    }
                }
            }
        }

        /// <summary>
        /// The phrase cache can be kept so an exact phrase match survives while the other caches
        /// are emptied.
        /// </summary>
        public void ClearCache(bool dontClearExactPhrase = false)
        {
            _exactWordCache.Clear();
            _partialCache.Clear();
            _keyMsgMatchCache.Clear();

            if (!dontClearExactPhrase)
            {
                _exactPhraseCache.Clear();
            }
        }

        /// <summary>
        /// Answers whether any word could match at all. Cached exact-word hits that survived
        /// pruning answer yes at once; otherwise each word is looked up as a case-insensitive
        /// substring of the index text. Any exception is logged and counts as no match.
        /// </summary>
        private bool isMatch(IEnumerable<string> splitSearchText)
        {
            try
            {
                // The index is built on demand from the presentation and the key message describe
                // result the first time it is missing.
                if (_searchFieldValuesString == null || string.IsNullOrEmpty(_searchKeyMsgValuesString))
                {
                    this.SetIndex(this.GetPresentationSearchIndexData(), this.GetKeyMessageSearchIndexData(CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().GetKeyMessageDescribe()));
                }

                foreach (var item in _exactWordCache)
                {
                    if (item.Value.Any((KeyValuePair<string, ClmSearchMatchCollection> x) => x.Value.Count > 0))
                    {
                        return true;
                    }
                }

                if (_keyMsgMatchCache.ContainsKey(CacheType.ExactWord))
                {
                    if (_keyMsgMatchCache[CacheType.ExactWord].Any((KeyValuePair<string, ClmSearchMatchCollection> x) => x.Value.Count > 0))
                    {
                        return true;
                    }
                }

                return splitSearchText.Any((string x) => this._searchFieldValuesString.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0) || splitSearchText.Any((string x) => this._searchKeyMsgValuesString.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// A field matches when its whole value equals the trimmed search text, ignoring case and
        /// surrounding whitespace; e.g. " cardio care " matches a name "Cardio Care". Only the
        /// first matching field is cached.
        /// </summary>
        private bool isExactMatch(string searchText)
        {
            var exactMatchRegex = new Regex($"^\\s*{Regex.Escape(searchText.Trim())}\\s*$", RegexOptions.IgnoreCase);
            foreach (var searchField in _searchFieldValues)
            {
                MatchCollection exactMatches = exactMatchRegex.Matches(searchField.Value);
                if (exactMatches.Count > 0)
                {
                    addToCache(searchText, new ClmSearchMatchCollection(exactMatches), CacheType.ExactPhrase, searchField.Key);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A word matches when bounded by whitespace or by the start or end of a line, ignoring
        /// case: "heart" matches "Heart Health" and "my heart" but not "hearts".
        /// </summary>
        private void getExactWordMatches(string text)
        {
            var exactMatchRegex = new Regex(string.Format("(\\s{0}\\s)|(^{0}$)|(^{0}\\s)|(\\s{0}$)", Regex.Escape(text)), RegexOptions.IgnoreCase | RegexOptions.Multiline);
            foreach (var searchField in _searchFieldValues)
            {
                if (getCachedMatch(text, CacheType.ExactWord, searchField.Key) != null)
                    continue;

                MatchCollection exactMatches = exactMatchRegex.Matches(searchField.Value);
                if (exactMatches.Count > 0)
                {
                    addToCache(text, new ClmSearchMatchCollection(exactMatches), CacheType.ExactWord, searchField.Key);
                }
            }

            // Key message results are stored even when empty, so the key message text is searched
            // once per word while the entry stays cached.
            if (getKeyMsgCachedMatch(text, CacheType.ExactWord) == null)
            {
                addToKeyMsgCache(text, new ClmSearchMatchCollection(exactMatchRegex.Matches(_searchKeyMsgValuesString)), CacheType.ExactWord);
            }
        }

        /// <summary>
        /// Plain case-insensitive substring search, e.g. "card" matches inside "Cardio"; fields
        /// already cached for the word are skipped.
        /// </summary>
        private void getPartialMatches(string text)
        {
            var contextRegex = new Regex("(" + Regex.Escape(text) + ")", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            foreach (var searchField in _searchFieldValues)
            {
                if (getCachedMatch(text, CacheType.Partial, searchField.Key) != null)
                    continue;

                MatchCollection contextMatches = contextRegex.Matches(searchField.Value);
                if (contextMatches.Count > 0)
                {
                    addToCache(text, new ClmSearchMatchCollection(contextMatches), CacheType.Partial, searchField.Key);
                }
            }

            if (getKeyMsgCachedMatch(text, CacheType.Partial) == null)
            {
                addToKeyMsgCache(text, new ClmSearchMatchCollection(contextRegex.Matches(_searchKeyMsgValuesString)), CacheType.Partial);
            }
        }

        /// <summary>
        /// Prunes results of earlier searches. With fewer than two words the exact-word cache is
        /// cleared outright; otherwise only entries for words no longer searched are removed. Key
        /// message entries are pruned the same way, and partial and phrase caches are always
        /// cleared.
        /// </summary>
        private void updateCache(IEnumerable<string> splitSearchText)
        {
            if (splitSearchText.Count() < 2)
            {
                _exactWordCache.Clear();
            }
            else
            {
                foreach (var kvp in _exactWordCache)
                {
                    // Walking indexes downward from the count lets entries be removed without
                    // skipping the ones that follow.
                    for (int itemIndex = kvp.Value.Count; itemIndex > 0; --itemIndex)
                    {
                        if (!splitSearchText.Contains(kvp.Value.ElementAt(itemIndex - 1).Key))
                        {
                            kvp.Value.TryRemove(kvp.Value.ElementAt(itemIndex - 1).Key, out _);
                        }
                    }
                }
            }

            foreach (var kvp in _keyMsgMatchCache)
            {
                for (int itemIndex = kvp.Value.Count; itemIndex > 0; --itemIndex)
                {
                    if (!splitSearchText.Contains(kvp.Value.ElementAt(itemIndex - 1).Key))
                    {
                        kvp.Value.TryRemove(kvp.Value.ElementAt(itemIndex - 1).Key, out _);
                    }
                }
            }

            _partialCache.Clear();
            _exactPhraseCache.Clear();
        }

        /// <summary>
        /// The field cache is searched ignoring case, and a hit is returned only when exactly one
        /// cached key matches the text; the phrase cache is not consulted here.
        /// </summary>
        private ClmSearchMatchCollection getCachedMatch(string text, CacheType cacheType, SearchFieldName searchFieldName)
        {
            switch (cacheType)
            {
                case CacheType.ExactWord:
                    if (_exactWordCache.ContainsKey(searchFieldName))
                    {
                        var itemsFound = _exactWordCache[searchFieldName].Where((KeyValuePair<string, ClmSearchMatchCollection> x) => string.Compare(text, x.Key, true) == 0);
                        if (itemsFound.Count() == 1)
                        {
                            return itemsFound.FirstOrDefault().Value;
                        }
                    }
                    break;
                case CacheType.Partial:
                    if (_partialCache.ContainsKey(searchFieldName))
                    {
                        var itemsFound = _partialCache[searchFieldName].Where((KeyValuePair<string, ClmSearchMatchCollection> x) => string.Compare(text, x.Key, true) == 0);
                        if (itemsFound.Count() == 1)
                        {
                            return itemsFound.FirstOrDefault().Value;
                        }
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Unlike getCachedMatch, this lookup uses the dictionary's own key comparison on the text.
        /// </summary>
        private ClmSearchMatchCollection getKeyMsgCachedMatch(string text, CacheType cacheType)
        {

            if (!_keyMsgMatchCache.ContainsKey(cacheType) || !_keyMsgMatchCache[cacheType].ContainsKey(text))
            {
                return null;
            }

            return _keyMsgMatchCache[cacheType][text];
        }

        /// <summary>
        /// The inner dictionary for the cache type is created on demand; entries are only added
        /// when the presentation has key messages, and an existing entry for the text is left as it
        /// was.
        /// </summary>
        private void addToKeyMsgCache(string text, ClmSearchMatchCollection matches, CacheType cacheType)
        {
            try
            {
                if (!_keyMsgMatchCache.ContainsKey(cacheType))
                {
                    _keyMsgMatchCache.TryAdd(cacheType, new ConcurrentDictionary<string, ClmSearchMatchCollection>());
                }

                if (this.KeyMessages != null)
                {
                    _keyMsgMatchCache.TryGetValue(cacheType, out ConcurrentDictionary<string, ClmSearchMatchCollection> textMatches);
                    textMatches.TryAdd(text, matches);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Empty results are never stored in the field caches; inner dictionaries are created on
        /// demand and an existing entry for the same text is kept.
        /// </summary>
        private void addToCache(string text, ClmSearchMatchCollection matches, CacheType cacheType, SearchFieldName searchFieldName)
        {
            try
            {
                if (matches.Count == 0)
                {
                    return;
                }

                switch (cacheType)
                {
                    case CacheType.ExactWord:
                        if (!_exactWordCache.ContainsKey(searchFieldName))
                        {
                            _exactWordCache.TryAdd(searchFieldName, new ConcurrentDictionary<string, ClmSearchMatchCollection>());
                        }

                        if (_exactWordCache.TryGetValue(searchFieldName, out ConcurrentDictionary<string, ClmSearchMatchCollection> exactWordMatches) && exactWordMatches != null)
                        {
                            exactWordMatches.TryAdd(text, matches);
                        }
                        break;
                    case CacheType.Partial:
                        if (!_partialCache.ContainsKey(searchFieldName))
                        {
                            _partialCache.TryAdd(searchFieldName, new ConcurrentDictionary<string, ClmSearchMatchCollection>());
                        }

                        if (_partialCache.TryGetValue(searchFieldName, out ConcurrentDictionary<string, ClmSearchMatchCollection> partialMatches) && partialMatches != null)
                        {
                            partialMatches.TryAdd(text, matches);
                        }
                        break;
                    case CacheType.ExactPhrase:
                        if (!_exactPhraseCache.ContainsKey(searchFieldName))
                        {
                            _exactPhraseCache.TryAdd(searchFieldName, new ConcurrentDictionary<string, ClmSearchMatchCollection>());
                        }

                        if (_exactPhraseCache.TryGetValue(searchFieldName, out ConcurrentDictionary<string, ClmSearchMatchCollection> exactPhraseMatches) && exactPhraseMatches != null)
                        {
                            exactPhraseMatches.TryAdd(text, matches);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Gathers all cached matches for one field across the exact-word, partial and phrase
        /// caches, skipping empty entries; the result is unsorted.
        /// </summary>
        private List<ClmSearchMatch> getAllMatches(SearchFieldName searchFieldName)
        {
            var allItems = new List<ClmSearchMatch>();
            foreach (var kvp in _exactWordCache.Where(x => x.Key == searchFieldName).Concat(_partialCache.Where(x => x.Key == searchFieldName)).Concat(_exactPhraseCache.Where(x => x.Key == searchFieldName)))
            {
                foreach (var kvp2 in kvp.Value.Where(x => x.Value.Count > 0))
                {
                    allItems.AddRange(kvp2.Value.Matches);
                }
            }

            return allItems;
        }

        /// <summary>
        /// Splits the text into alternating regular and bold runs from the cached match positions,
        /// merging overlaps. Example for "Cardio Care" with matches (0,4) and (0,6): "Card" becomes
        /// bold, then the second overlaps and extends it, so the bold run is replaced by "Cardio",
        /// and " Care" follows as regular text.
        /// </summary>
        private List<ITextRun> GetSearchBoldedPieces(string text, SearchFieldName searchFieldName, bool showSearchWeight)
        {
            var textRuns = new List<ITextRun>();

            // In enhanced search testing the score and slide count are shown in gray ahead of the
            // name, e.g. "(275, 4) ".
            if(this.IsEnhancedSearchTestingEnabled && showSearchWeight)
            {
                textRuns.Add(new TextRun() { Text = $"({MatchPoints}, {_totalSlides}) ", FontWeight = TextRunFontWeight.Light, ForegroundColor = TextRunColor.Gray });
            }

            var allItems = this.getAllMatches(searchFieldName).OrderBy(x => x.Index);

            if (allItems.Count() > 0)
            {
                if (allItems.FirstOrDefault().Index > 0)
                {
                    textRuns.Add(new TextRun() { Text = text.Substring(0, allItems.FirstOrDefault().Index), FontWeight = TextRunFontWeight.Regular });
                }

                int lastMatch = -1;
                int lastMatchLength = -1;

                foreach (var clmMatch in allItems.OrderBy(x => x.Index))
                {
                    if (lastMatch < 0)
                    {
                        textRuns.Add(new TextRun() { Text = text.Substring(clmMatch.Index, clmMatch.Length), FontWeight = TextRunFontWeight.Bold });
                    }
                    else
                    {
                        if (clmMatch.Index <= (lastMatch + lastMatchLength))
                        {
                            // A match lying wholly inside the current bold run adds nothing and is
                            // skipped.
                            if (clmMatch.Index + clmMatch.Length < lastMatch + lastMatchLength)
                                continue;
                            //Need to remove previous textrun, as we need to merge boldface
                            textRuns.Remove(textRuns.Last());
                            textRuns.Add(new TextRun() { Text = text.Substring(lastMatch, clmMatch.Index + clmMatch.Length - lastMatch), FontWeight = TextRunFontWeight.Bold });
                            // The merged run keeps its original start, so only its length grows
                            // and lastMatch is left unchanged.
                            lastMatchLength = clmMatch.Index - lastMatch + clmMatch.Length;
                            continue;
                        }
                        else
                        {
                            textRuns.Add(new TextRun() { Text = text.Substring(lastMatch + lastMatchLength, clmMatch.Index - (lastMatch + lastMatchLength)), FontWeight = TextRunFontWeight.Regular });

                            textRuns.Add(new TextRun() { Text = text.Substring(clmMatch.Index, clmMatch.Length), FontWeight = TextRunFontWeight.Bold });
                        }
                    }

                    lastMatch = clmMatch.Index;
                    lastMatchLength = clmMatch.Length;
                }

                // Whatever text follows the last bold run is added as a regular run.
                if (lastMatch != -1 && text.Length > lastMatch + lastMatchLength)
                {
                    textRuns.Add(new TextRun() { Text = text.Substring(lastMatch + lastMatchLength, text.Length - (lastMatch + lastMatchLength)), FontWeight = TextRunFontWeight.Regular });
                }
            }
            else
            {
                textRuns.Add(new TextRun() { Text = text, FontWeight = TextRunFontWeight.Regular });
            }

            return textRuns;
        }
        #endregion SearchResult Methods

        /// <summary>
        /// Releases the favorite-visibility subscription and the subscriptions registered through
        /// AddRxDisposable; the field is nulled so a second call does nothing for it.
        /// </summary>
        public void CleanUp()
        {
            if(_isToggleFavoriteVisibleDisposable != null)
            {
                _isToggleFavoriteVisibleDisposable.Dispose();
                _isToggleFavoriteVisibleDisposable = null;
            }

            this.CleanupRxDisposables();
        }

        /// <summary>
        /// The owner's command refreshes usage data first, and the formatted date is then raised so
        /// it re-reads LastOpened.
        /// </summary>
        public void RefreshLastOpenedDate()
        {
            this.RefreshSlideLastOpenedDate?.ExecuteSafe(this.PresId);
            this.RaisePropertyChangedTS(nameof(LastOpenedFormated));
        }

        private string getSearchValue()
        {
            IEnumerable<string> searchValues = new List<string>() { this.Name, this.Product, this.Description };
            searchValues = searchValues.Concat(this.KeyWords);
            return string.Join(" ", searchValues.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Looks up a non-deleted directory record by id in the main database; single quotes in the
        /// id are doubled because the id is placed inside a quoted SQL string literal. Returns null
        /// when the id is empty, the table is missing or no row matches.
        /// </summary>
        private directory__v GetPresentationDir(string directoryId)
        {
            directory__v dir = null;

            if (!string.IsNullOrEmpty(directoryId)
                && _dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "directory__v"))
            {
                string safeDirectoryId = directoryId.Replace("'", "''");
                string dbQuery = $"SELECT * FROM directory__v WHERE id = '{safeDirectoryId}' AND IsDeleted = 'false'";
                var dirsResult = _dataBaseService.Query<directory__v>(_dataBaseService.MainDbConn, dbQuery);
                if (dirsResult != null)
                {
                    dir = dirsResult.FirstOrDefault();
                }
            }

            return dir;
        }

        /// <summary>
        /// Fills the localized texts of every label property from the message catalog, using the
        /// English defaults when a message is missing; the delete label is static and so is shared
        /// by all instances.
        /// </summary>
        public void UpdateLabelText()
        {
            this.SendPresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE, MessageCatalogConstants.MSG_CAT_COMMON, "Share");
            this.DownloadButtonLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DOWNLOAD, MessageCatalogConstants.MSG_CAT_CLM, "Download");
            this.LabelButtonLabel = _messageService.GetMessageText("CLM_ADD_LABELS", MessageCatalogConstants.MSG_CAT_CLM, "Add Labels");
            this.UnFavoriteButtonLabel = _messageService.GetMessageText("CLM_UNFAVORITE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Unfavorite");
            this.FavoriteButtonLabel = _messageService.GetMessageText("CLM_FAVORITE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Favorite");
            this.DuplicatePresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DUPLICATE_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Duplicate");
            this.EditPresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit");
            this.OpenPresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_OPEN, MessageCatalogConstants.MSG_CAT_CLM, "Open");
            DeletePresentationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DELETE, MessageCatalogConstants.MSG_CAT_CLM, "Delete");
            this.StartSlideshowLabel = _messageService.GetMessageText(MessageCatalogConstants.MSC_CLM_START_SLIDESHOW, MessageCatalogConstants.MSG_CAT_CLM, "Start Slideshow");
        }

        /// <summary>
        /// Recomputes action visibility from download state, call mode, find-presentation mode,
        /// training and website flags, and the custom presentation service. No service counts as
        /// not in call mode.
        /// </summary>
        public void UpdateAssemblePresentationsActions()
        {
            ICallReportService callReportSvc = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
            bool inCallMode = callReportSvc is null ? false : callReportSvc.IsCallModeEnabled;

            this.IsDuplicatePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled &&
                                                  (this.OpenWith != PlayerType.PPT) &&
                                                  this.IsDownloaded && !MediaLibraryRootVM.IsAnyFindPresentationMode && !inCallMode &&
                                                  !IsTraining && !IsWebsitePresentation;

            this.IsEditPresentationVisible = this.IsDownloaded && IsCustom && !MediaLibraryRootVM.IsAnyFindPresentationMode && !inCallMode && !IsTraining && !IsWebsitePresentation && _customPresentationService.GetIsPresentationEditable(this.Presentation);
            this.IsDeletePresentationVisible = IsCustom && !MediaLibraryRootVM.IsAnyFindPresentationMode && !IsTraining && !IsWebsitePresentation && _customPresentationService.GetIsPresentationDeletable(this.Presentation);
            // Opening needs downloaded content, except for website presentations which open
            // without a download.
            this.IsOpenPresentationVisible = IsDownloaded || IsWebsitePresentation;
            this.IsStartSlideshowVisible = IsDownloaded && !MediaLibraryRootVM.IsAnyFindPresentationMode && !IsWebsitePresentation && !IsPowerPointPresentation;
            // Dragging is only offered in a find-presentation mode, for downloaded content.
            this.CanDragPresentation = (IsDownloaded) && MediaLibraryRootVM.IsAnyFindPresentationMode;
        }

        /// <summary>
        /// Builds a new ThumbnailData from the current flags; during ContentDownloadError the path
        /// is passed as empty so no stale image shows.
        /// </summary>
        private void SetThumbnailData()
        {
            bool isWebsite = ClmHelperService.IsWebsitePresentationSupported(this.KeyMessages);
            string setThumbnail = this.Status != PresentationStatus.ContentDownloadError ? _ThumbnailPath : string.Empty;
            this.ThumbnailData = new ThumbnailData(IsDownloading, IsDownloadButtonEnabled, HasThumb, setThumbnail, isWebsite);
        }

        private void OnFindPresentationModeChange()
        {
            UpdateAssemblePresentationsActions();
        }

        /// <summary>
        /// For unit test only to check HasThumb
        /// </summary>
        public void UpdateThumbnailPathForUnitTest()
        {
            // Runs the same thumbnail lookup the status code uses.
            UpdateThumbnail();
        }

        #region SendPresentation Logic
        public void RefreshCustomPresentation()
        {
            // Refreshes using this presentation's own id; nothing happens when there is no
            // presentation.
            this.RefreshCustomPresentation(this._Presentation?.Id);
        }

        /// <summary>
        /// Refreshes this object's LogicalPresentation from the database.  This is helpful for the cases where this object represents a custom presentation that
        /// was created or modified via the ClmPlayerPresentation window.
        /// 
        /// It is an obscure case involving external invocation of assemble presentation and selection of the external_mode option.
        /// </summary>
        public void RefreshCustomPresentation(string presId)
        {
            //Fall out is not custom
            if (this._Presentation == null || this._Presentation.IsCustom == false || string.IsNullOrWhiteSpace(presId))
            {
                return;
            }

            // RefreshCustomPresentation.  Get a LogicalPresentation from the database.
            var serv = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>();
            // The service is resolved again from the service locator rather than taken from the
            // injected field.
            var logicalPres = serv.GetPresentation(presId);

            if (logicalPres is null)
            {
                return;
            }

            // The reloaded record is forced to the custom type before it replaces the current one.
            logicalPres.PresType = "custom__v";
            // Both assignments go through the setter, so bindings first see no presentation (empty
            // id and name) and then the reloaded one.
            this.Presentation = null;
            this.Presentation = logicalPres;

            // The key message cache is cleared so GetAllKeyMessages rebuilds from the reloaded
            // presentation.
            _allKeyMsgs = null;
            // VM's _keyMessages property gets updated as a result of the some calls inside ClmPlayerPresentation.
            // It's one of the lazy loading properties of the LogicalPresentation object which we want to update.
            var kms = this.KeyMessages.Count();
        }
        /// <summary>
        /// Produces a new custom presentation from this one: a fresh mobile id is used as both Id
        /// and MobileId, the display name is carried over, and the name becomes the localized "{0}
        /// copy" text made unique, e.g. "Cardio copy". The new view model reuses the same services
        /// and callbacks, and receives the same SubPresentations and SharedResourceKeyMsgs list
        /// instances rather than copies.
        /// </summary>
        public void Clone(out IMediaLibraryClmPresentationViewModel vmClonePres)
        {
            var clonedPres = this.Presentation.Clone(false);
            clonedPres.Id = SeltaVo.Model.SObject.GetNewMobileID();
            clonedPres.MobileId = clonedPres.Id;
            clonedPres.ExternalDisplayName = this.Presentation.ExternalDisplayName;
            string copyText = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_COPY_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "{0} copy");
            clonedPres.Name = _newPresNaming.GetUniqueName(string.Format(copyText, this.Name));
            clonedPres.PresType = "custom__v";
            vmClonePres = new MediaLibraryClmPresentationViewModel(clonedPres, _fileSystemService, _messageService, _dataBaseService
                , _mediaService, _keyMessageDownloadStatusManager, _favoritesUtils, _usageDataUtils, _metadata, _mediaTypeUtils, _labelUtils, _newPresNaming, _logger, _customPresentationService, _sendPresentationParentContainer)
            {
                DownloadPresentation = this.DownloadPresentation,
                OpenAddLabels = this.OpenAddLabels,
                SubPresentations = this.SubPresentations,
                SharedResourceKeyMsgs = this.SharedResourceKeyMsgs,
                OpenSelectedPresentation = this.OpenSelectedPresentation,
                IsStatusColumnEnabled = this.IsStatusColumnEnabled,
                DuplicatePresentation = this.DuplicatePresentation,
                DeletePresentationCommand = this.DeletePresentationCommand,
                UpdateSelectedPresentation = this.UpdateSelectedPresentation,
                UpdateSelectedPresentations = this.UpdateSelectedPresentations,
            };
        }
        
        #endregion SendPresentation Logic

        /// <summary>
        /// Callback signatures the owner implements; open takes optional edit mode and present
        /// state so the double-click, edit and slideshow commands can share one delegate.
        /// </summary>
        public delegate void DownloadPresentationDelegate(MediaLibraryClmPresentationViewModel pres);
        public delegate void DuplicatePresentationDelegate(MediaLibraryClmPresentationViewModel pres);
        public delegate void OpenAddLablesDelegate(MediaLibraryClmPresentationViewModel pres);
        public delegate void OpenSelectedPresentationDelegate(MediaLibraryClmPresentationViewModel pres, ClmPlayerEditMode clmPlayerEditMode = ClmPlayerEditMode.None, ClmPresentState clmPresentState = default);
        public delegate void SendPresentationDelegate();
        public delegate void UpdateSelectedPresentationDelegate(MediaLibraryClmPresentationViewModel pres);
    }
}
