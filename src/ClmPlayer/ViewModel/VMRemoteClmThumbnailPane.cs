#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Versioning;
using GalaSoft.MvvmLight.Command;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Infrastructure;
using MelneDor.Common.Applications.Services;
using ClmPlayer.Metadata;

#endregion

namespace ClmPlayer.ViewModel;

/// <summary>
/// Thumbnail pane state: the slide list, the clicked selection, and a separate keyboard focus that
/// arrow keys move without changing the selection.
/// </summary>
public class VMRemoteClmThumbnailPane : ReactiveObject
{
  private double          _thumbPaneWidth              = ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH;
  private bool            _thumbnailPanelEnabled       = true;
  private bool            _isPreviewPaneVisible        = true;
  private double          _scrollBarThumbWidth         = ConstantsClm.SCROLLBAR_COLLAPSED_WIDTH;
  private ListView        _thumbListView;
  private List<IDisposable> _rxDisposables = [];

  private ObservableCollection<VMThumbnail> _thumbnails;
  private VMThumbnail                       _selectedThumbnail;
  private VMThumbnail                       _keyboardSelectedThumbnail;
  private IEventAggregator                  _eventAggregator;
  private VMRemoteClmPlayer                 _vmClmPlayer;
  private IMessageService                   _messageService;
  private ICustomPresentationService        _customPresentationService;
  private LogicalPresentation               _pres;

  public VMRemoteClmThumbnailPane(
    IEventAggregator           eventAggregator,
    VMRemoteClmPlayer          vmClmPlayer,
    IMessageService            messageService,
    ICustomPresentationService customPresentationService) {
    _eventAggregator = eventAggregator;
    _vmClmPlayer = vmClmPlayer;
    _messageService = messageService;
    _customPresentationService = customPresentationService;

    CreateCommands();

    // Whenever the selection changes, keyboard focus is moved back onto the selected thumbnail.
    AddRxDisposable(
      this.WhenAnyValue(vm => vm.SelectedThumbnail)
       .ObserveOn(RxApp.MainThreadScheduler)
       .Subscribe(UpdateKeyboardSelectedThumbnail));

    AddRxDisposable(
      this.WhenAnyValue(vm => vm.KeyboardSelectedThumbnail)
       .Buffer(2, 1)
       .Select(x => (x[0], x[1])) // .Buffer returns IList<T> which can't be deconstructed so need to call Select to convert to (x.Item1, x.Item2)
       .Subscribe(x => {
                    if (x.Item1 != null) {
                      x.Item1.HasKeyboardFocus = false;
                    }

                    if (x.Item2 != null) {
                      x.Item2.HasKeyboardFocus = true;
                    }
                  }));

    UpdateZeroDataState();
  }

  private void UpdateKeyboardSelectedThumbnail(VMThumbnail vMThumbnail) {
    KeyboardSelectedThumbnail = vMThumbnail;
  }

  private void ResetKeyboardSelectedThumbnail() {
    UpdateKeyboardSelectedThumbnail(SelectedThumbnail);
  }

  public ListView ThumbListView {
    get => _thumbListView;
    set {
      _thumbListView = value;
      this.RaisePropertyChanged();
    }
  }

  /// <summary>
  /// Sets the thumbnail panel enabled/disabled.
  /// This differs from the usual IsEnabled because ListBoxItems are enabled individually.
  /// </summary>
  public bool ThumbnailPanelEnabled {
    get { return _thumbnailPanelEnabled; }
    set {
      _thumbnailPanelEnabled = value;
      this.RaisePropertyChanged();
    }
  }

  public bool IsPreviewPaneVisible {
    get { return _isPreviewPaneVisible; }
    set {
      _isPreviewPaneVisible = value;
      this.RaisePropertyChanged();
    }
  }

  public ObservableCollection<VMThumbnail> Thumbnails {
    get { return _thumbnails ?? (_thumbnails = new ObservableCollection<VMThumbnail>()); }
    set {
      _thumbnails = value;
      this.RaisePropertyChanged();
    }
  }

  public VMThumbnail? SelectedThumbnail {
    get { return _selectedThumbnail; }
    set {
      if (_selectedThumbnail != value) {
        _selectedThumbnail = value;
        this.RaisePropertyChanged();
        OnSelectedThumbnailValueChanged();
      }
    }
  }

  private void OnSelectedThumbnailValueChanged() {
    // Notifications are suppressed while a SkipThumbnailSelectionChangedNotification scope is
    // open, as in Init, UpdateSelected and OnThumbnailClick.
    if (!SkipThumbnailSelectionChangedNotification.isSet()) {
      InvokeThumbnailSelectionChanged();
    }
  }

  public VMThumbnail? KeyboardSelectedThumbnail {
    get => _keyboardSelectedThumbnail;
    internal set {
      _keyboardSelectedThumbnail = value;
      this.RaisePropertyChanged();
    }
  }

  private void InvokeThumbnailSelectionChanged() {
    if (SkipThumbnailSelectionChangedNotification.isSet()) {
      return;
    }

    // Opens its own skip scope so that selection changes caused by handlers of the event do not
    // raise it again.
    using (new SkipThumbnailSelectionChangedNotification()) {
      var parent = _vmClmPlayer?.ParentWindow;
      if (parent == null) {
        return;
      }

      // Raised at low UI priority through the parent window; with no parent window nothing is
      // raised.
      parent.ForceOnUILow(() => ThumbnailSelectionChanged?.Invoke(null, null));
    }
  }

  public double ScrollBarThumbWidth {
    get { return _scrollBarThumbWidth; }
    set {
      _scrollBarThumbWidth = value;
      this.RaisePropertyChanged();
    }
  }

  public double ThumbPaneWidth { get => _thumbPaneWidth; }

  public VMRemoteClmPlayer VMClmPlayer {
    get { return _vmClmPlayer; }
  }

  public LogicalPresentation Pres {
    get { return _pres; }
    set { this.RaiseAndSetIfChangedTS(ref _pres, value); }
  }

  public bool AllowMultiSelection {
    // currently we don't support multiple slide editing for CLM Live.
    get { return false; }
  }

  /// <summary>
  /// Throws if called before Init has set Pres.
  /// </summary>
  public string PresentationId {
    get { return Pres.Id; }
  }

  /// <summary>
  /// Event for when the selected thumbnail has changed
  /// </summary>
  public RoutedEventHandler ThumbnailSelectionChanged;

  /// <summary>
  /// Event for when slide refreshing is needed
  /// </summary>
  public RoutedEventHandler RefreshSlide;

  /// <summary>
  /// Initializes the VM's Pres with the incoming presentation and creates the VMThumbnail objects for each slide.
  /// </summary>
  /// <param name="pres">The LogicalPresentation object</param>
  /// <param name="selectedIndex">The index of the slide to be initially selected</param>
  public void Init(LogicalPresentation pres, int selectedIndex) {
    Pres = pres;
    using (new SkipThumbnailSelectionChangedNotification()) {
      InitSlides();
    }
    UpdateSelected(selectedIndex);
  }

  /// <summary>
  /// Recreates the list of thumbnails and triggers a reload of the visual representations which are displayed in the CLM thumbnail pane.
  /// </summary>
  /// <param name="initSubPres">A flag to trigger the initialization of all Subpresentations</param>
  private void InitSlides(bool initSubPres = false) {
    Thumbnails.Clear();

    int i = 0;
    // SlideIndex is the position in ExistingPresentationSlides, and UpdateSelected and the focus
    // methods rely on it matching the position in Thumbnails.
    foreach (var slide in Pres.ExistingPresentationSlides) {
      Thumbnails.Add(new VMThumbnail(slide, i, false) {
                                                 IsSelected = false,
                                               });
      i++;
    }

    if (initSubPres) {
      _vmClmPlayer.InitSubPres();
    }

    UpdateThumbWidth(_thumbPaneWidth);

    PreloadThumbnails();

    UpdateZeroDataState();
  }

  private void UpdateZeroDataState() { }

  private void PreloadThumbnails() { }

  /// <summary>
  /// Sets the selected slide to the selected index
  /// </summary>
  /// <param name="selectedIndex">Index to set selected slide to</param>
  public void UpdateSelected(int selectedIndex) {
    using (new SkipThumbnailSelectionChangedNotification()) {
      // Do nothing if no thumbnails
      if (Thumbnails.Count == 0) {
        return;
      }

      // Sanitize index - select first slide on invalid index
      if (selectedIndex < 0 || selectedIndex >= Thumbnails.Count) {
        selectedIndex = 0;
      }

      // Mark selected slide(s) in view model
      foreach (VMThumbnail vmThumbnail in Thumbnails) {
        vmThumbnail.IsSelected = selectedIndex == vmThumbnail.SlideIndex;
      }

      // Scrolls only when the selection actually changes.
      if (SelectedThumbnail != Thumbnails[selectedIndex]) {
        SelectedThumbnail = Thumbnails[selectedIndex];
        ScrollThumbIntoView(SelectedThumbnail);
      }
    }
  }

  public void FocusNextSlide() {
    // Do nothing if no thumbnails
    if (Thumbnails.Count == 0) {
      return;
    }

    // Starts from the focused thumbnail, falling back to the selection; stays put at the last
    // slide.
    int index = Thumbnails.FirstOrDefault(x => x.HasKeyboardFocus)?.SlideIndex ?? SelectedThumbnail.SlideIndex;

    // Sanitize index - focus last slide on out of range unless invalid index
    if (Thumbnails.Count - 1 >= index + 1) {
      KeyboardSelectedThumbnail = Thumbnails[index + 1];
    }

    ScrollThumbIntoView(KeyboardSelectedThumbnail);
  }

  public void FocusPreviousSlide() {
    // Do nothing if no thumbnails
    if (Thumbnails.Count == 0) {
      return;
    }

    // Starts from the focused thumbnail, falling back to the selection; stays put at the first
    // slide.
    int index = Thumbnails.FirstOrDefault(x => x.HasKeyboardFocus)?.SlideIndex ?? SelectedThumbnail.SlideIndex;

    // Sanitize index - focus last slide on out of range unless invalid index
    if (index > 0) {
      KeyboardSelectedThumbnail = Thumbnails[index - 1];
    }

    ScrollThumbIntoView(KeyboardSelectedThumbnail);
  }

  /// <summary>
  /// Scrolls the thumbnail window so that the slide in the named slide panel slot is in view.
  /// </summary>
  /// <param name="item">The VMThumbnail object</param>
  public void ScrollThumbIntoView(object item) {
    if (item is VMThumbnail thumbnail) {
      if (ThumbListView == null) {
        return;
      }

      // Looks the item up by slide id so the instance held by the list is the one scrolled to.
      VMThumbnail? vm = Thumbnails?.FirstOrDefault(t => t.Slide.Id == thumbnail.Slide.Id);
      ThumbListView.ScrollIntoView(vm);
    }
  }

  /// <summary>
  /// Updates the thumbnail width and height to fit into the appropriate panned based on a passed in thumbnail width.
  /// The ThumbPaneWidth member variable is updated to match that value only if the value passed in is wider than the default panel width.
  /// </summary>
  /// <param name="thumbPaneWidth"></param>
  public void UpdateThumbWidth(double thumbPaneWidth) {
    int originalWidth = 159;
    int originalHeight = 120;

    // 236 is the default pane width, so the stored width only ever grows; the thumbnails are still
    // resized for narrower values.
    if (thumbPaneWidth >= ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH) {
      _thumbPaneWidth = thumbPaneWidth;
    }
    // When the width is negative, the 159 × 120 defaults are used.
    if (thumbPaneWidth >= 0) {
      double ratio = (double)originalHeight / originalWidth;

      // Subtract extra size for border (see XAML for border sizes) and find the actual thumbnail
      // width based on the width of the enclosing grid
      originalWidth = (int)(thumbPaneWidth
                            - VMThumbnail.THUMB_COLUMN_0_WIDTH
                            - VMThumbnail.THUMB_COLUMN_2_WIDTH - 30);
      // Now that width has been recalculated, set the height according to the ratio
      originalHeight = (int)(originalWidth * ratio);
    }

    foreach (VMThumbnail thumbnail in Thumbnails) {
      thumbnail.ThumbHeight = originalHeight;
      thumbnail.ThumbWidth = originalWidth;
    }
  }

  /// <summary>
  /// Handles the event on slide click
  /// </summary>
  /// <param name="vmThumbnail">The View Model thumbnail to handle click</param>
  public void OnThumbnailClick(VMThumbnail? vmThumbnail) {
    // Refreshes the slide if the same one is clicked twice.
    if (vmThumbnail.IsSelected) {
      RefreshSlide?.Invoke(null, null);
    } else {
      // The setter's notification is suppressed and then raised once, explicitly, after the
      // assignment.
      using (new SkipThumbnailSelectionChangedNotification()) {
        SelectedThumbnail = vmThumbnail;
      }
      OnSelectedThumbnailValueChanged();
    }
  }

  /// <summary>
  /// Drops commands and subscriptions first, so that clearing the selection and the list below does
  /// not set off the reactive handlers.
  /// </summary>
  internal void CleanUp() {
    CreateCommands(false);

    CleanupRxDisposables();

    _thumbListView = null;
    _selectedThumbnail?.CleanUp();
    _selectedThumbnail = null;
    _keyboardSelectedThumbnail?.CleanUp();
    _keyboardSelectedThumbnail = null;

    foreach (var thumbnail in Thumbnails) {
      thumbnail?.CleanUp();
    }

    Thumbnails.Clear();
    _vmClmPlayer = null;
  }

  // Slide editing functions
  public RelayCommand DeleteSlidesCommand {
    get;
    private set;
  }

  public RelayCommand CutSlidesCommand {
    get;
    private set;
  }

  public RelayCommand CopySlidesCommand {
    get;
    private set;
  }

  public RelayCommand PasteSlidesCommand {
    get;
    private set;
  }

  public RelayCommand SelectAllSlidesCommand {
    get;
    private set;
  }

  private void CreateCommands(bool isCreate = true) { }

  protected void AddRxDisposable(IDisposable disposable) {
    _rxDisposables.Add(disposable);
  }

  protected void CleanupRxDisposables() {
    _rxDisposables.ForEach(x => {
                             x.Dispose();
                             x = null;
                           });
    _rxDisposables.Clear();
  }
}
