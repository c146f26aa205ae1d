/*
 * Handles slide navigation, window state and closing for the CLM player view model.
 * ProcessNaviAction routes each incoming action, such as next or previous slide, slide tray, zoom,
 * exit or mouse move, to a guarded handler, and most handlers first check a matching is…Enabled
 * predicate. Window changes go through updateWindowState, then UpdateWindowStateEx, then
 * SetWindowState, with the screen utilities doing the actual restore, maximize or full screen.
 * Closing has two phases: BeforeWindowClosing may block the close or open a confirmation, and
 * CleanUp tears down child view models and event subscriptions. Slide, thumbnail and bottom-bar
 * state are kept in step by updateSelectedSlide.
 */
using ClmPlayer.Interfaces;
using ClmPlayer.Macintosh.ViewModel;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using CommunityToolkit.WinUI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Prism.Commands;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using MelneDor.Common;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Features;
using Tortenex.CrmDesktop.Common.Settings;
using Tortenex.CrmDesktop.Common.Utilities;
using static Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.WinHandles;
using Tortenex.CrmDesktop.ViewModels.Providers;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Theme;
using Microsoft.Web.WebView2.Core;

namespace ClmPlayer.ViewModel
{
    public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost
    {
        #region Implementation of INavigationActionTarget
        /// <summary>
        /// Returns true when the action was consumed, including when a subscriber cancelled it or
        /// its enabled check failed. Returns false when the player is not presenting and the action
        /// is not next or previous slide, when the action is unknown, or when an exception was
        /// logged.
        /// </summary>
        public bool ProcessNaviAction(Actions eAction)
        {
            try
            {
                // Subscribers to OnBeforeProcessNaviActionEvent can set isCancelled. A cancelled
                // action is reported as handled, so the caller does no further processing.
                BeforeProcessNaviActionEventArgs e = new BeforeProcessNaviActionEventArgs { eAction = eAction };
                OnBeforeProcessNaviActionEvent?.Invoke(this, e);
                if (e.isCancelled)
                {
                    return true;
                }

                // Outside Present mode only slide stepping passes. For example, ZoomIn in Normal
                // mode returns false here and the caller may handle it elsewhere.
                if (PresentMode != ClmPresentState.Present && eAction != Actions.NextSlide && eAction != Actions.PreviousSlide)
                {
                    return false;
                }

                switch (eAction)
                {
                    case Actions.ContextMenu:
                        // The context menu work is queued onto the UI through the parent window.
                        // With no parent window nothing runs, yet the action still returns true.
                        _parentWindow?.ForceOnUILow(() =>
                        {
                            ShowPresentModeNavigation();
                            if (CanOpenNaviPopup())
                            {
                                OpenNaviPopup();
                            }
                        });
                        break;
                    case Actions.Exit:
                        // If slide tray, or another menu, is open, close it instead of closing the Presentation.
                        if (_thumbPopup != null && _thumbPopup.IsOpen)
                        {
                            CloseSlideTray();
                            CloseNaviPopup();
                            return true;
                        }

                        // Reached only when the slide tray popup is closed, so Exit ends the
                        // presentation.
                        OnDoneSelected();
                        break;
                    case Actions.PreviousSlide:
                        // Each navigation case runs its handler only when the matching enabled
                        // predicate passes. A disabled action falls through to break and is still
                        // reported as handled.
                        if (isPrevSlideEnabled())
                        {
                            OnPreviousSlide();
                        }
                        break;
                    case Actions.NextSlide:
                        if (isNextSlideEnabled())
                        {
                            OnNextSlide();
                        }
                        break;
                    case Actions.SlideTray:
                        if (isSlideTrayEnabled())
                        {
                            OnSlideTray();
                        }
                        break;
                    case Actions.FocusPreviousSlide:
                        if (isFocusPreviousSlideEnabled())
                        {
                            OnFocusPreviousSlide();
                        }
                        break;
                    case Actions.FocusNextSlide:
                        if (isFocusNextSlideEnabled())
                        {
                            OnFocusNextSlide();
                        }
                        break;
                    case Actions.FocusedSlide:
                        if (isFocusedSlideEnabled())
                        {
                            OnFocusedSlide();
                        }
                        break;
                    case Actions.MouseMove:
                        // Mouse movement only raises WebView2MouseMove with null arguments so
                        // listeners can refresh the action toolbar.
                        CheckActionToolbarState();
                        break;
                    case Actions.ZoomIn:
                        // All three zoom actions share ApplyZoomAction, which ignores them unless
                        // zoom is currently enabled.
                        ApplyZoomAction(ZoomAction.ZoomIn);
                        break;
                    case Actions.ZoomOut:
                        ApplyZoomAction(ZoomAction.ZoomOut);
                        break;
                    case Actions.ResetZoom:
                        ApplyZoomAction(ZoomAction.Reset);
                        break;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure in a handler is logged and turned into an unhandled (false) result
                // instead of propagating.
                Logger.WriteException(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Zoom is allowed only for HTML media whose ZoomUtils exists and reports zoom enabled. The
        /// &amp;&amp; order means IsZoomEnabled is read only after the null check passes.
        /// </summary>
        private bool IsZoomEnabled()
        {
            return VmClmContentViewer.CLMContent.GetMediaType() == MEDIA_TYPE.Html &&
                   VmClmContentViewer.ZoomUtils != null &&
                   VmClmContentViewer.ZoomUtils.IsZoomEnabled;
        }

        private void ApplyZoomAction(ZoomAction zoomAction)
        {
            if (IsZoomEnabled())
            {
                VmClmContentViewer.SlideZoomIn(zoomAction);
            }
        }

        public void CheckActionToolbarState()
        {
            WebView2MouseMove?.Invoke(this, null);
        }
        #endregion

        /// <summary>
        /// Returns 0 when there is no parent window, so callers get a zero handle rather than an
        /// exception.
        /// </summary>
        private nint getClmPlayerWindowId()
        {
            nint windowId = 0;
            if (_parentWindow != null)
            {
                windowId = _parentWindow.WindowHandle;
            }
            return windowId;
        }

        public void WindowPositionChanged()
        {
            _screenUtils.UpdateScreen();
        }

        /// <summary>
        /// Recomputes window chrome from CurrentViewState and PresentMode. Fixed-size presenting
        /// gets a static border when windowed (none otherwise), minimize-only resizing and no
        /// maximize button. Otherwise, a Normal view gets a resizing border, and resizing is
        /// allowed only when both the view state and the present mode are Normal. For example, a
        /// Maximized window in Normal present mode gets no border, CanMinimize and an enabled
        /// maximize button.
        /// </summary>
        private void updateAfterViewStateChanged(bool notifyParent)
        {
            updateMaxWindowHeight();
            if (VMBottomNavBar is not null)
            {
                VMBottomNavBar.IsFullScreen = CurrentViewState == ClmPlayerWindowState.FullScreen;
            }
            if (_Pres.IsFixedSize && IsPresenting)
            {
                BorderStyle = IsSlideshowWindowed
                    ? ClmBorderStyles.Static
                    : ClmBorderStyles.None;
                ResizeMode = Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanMinimize;
                IsMaximizeButtonEnabled = false;
            }
            else
            {
                BorderStyle = CurrentViewState == ClmPlayerWindowState.Normal
                    ? ClmBorderStyles.Resizing
                    : ClmBorderStyles.None;
                ResizeMode = CurrentViewState == ClmPlayerWindowState.Normal && PresentMode == ClmPresentState.Normal
                    ? Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanResize
                    : Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanMinimize;
                IsMaximizeButtonEnabled = true;
            }
            // The view state is remembered only when not presenting or when the slideshow is
            // windowed, so a full-screen slideshow never becomes the remembered state.
            if (PresentMode == ClmPresentState.Normal || IsSlideshowWindowed)
            {
                LastNormalOrWindowedViewState = CurrentViewState;
            }
            // In the single-window layout the window state is applied only here and only when
            // notifyParent is set. In the multi-window layout, UpdateWindowStateEx applies it
            // instead.
            if (IClmWindowingLayout.IsSingleWindow && notifyParent)
            {
                SetWindowState(CurrentViewState);
            }
        }

        private void updateMaxWindowHeight()
        {
            // we no longer need to do this here - we don't account for anything we are docking (like sizer), so we might as well allow the Window to take the whole available Work Area
            MaxHeight = double.PositiveInfinity;
        }

        /// <summary>
        /// Changes the slide view mode only outside Present mode, and returns whether it did. The
        /// thumbnail pane zero-data refresh, the bottom bar update (which receives the requested
        /// mode even when it was refused) and the property notifications run either way.
        /// </summary>
        internal bool RequestClmSlideViewMode(ClmSlideViewMode clmSlideViewMode)
        {
            bool ret = false;
            if (PresentMode != ClmPresentState.Present)
            {
                ClmSlideViewMode = clmSlideViewMode;
                ScrollToSelection();
                ret = true;
            }

            _vMThumbnailPane?.UpdateZeroDataState();

            _vMBottomNavBar?.UpdateSlideViewMode(clmSlideViewMode);

            RaiseUIPropertyChanges();

            return ret;
        }

        /// <summary>
        /// Notifies bindings for derived properties by string name. The strings must match the
        /// property names exactly, or the bound UI will not refresh.
        /// </summary>
        private void RaiseUIPropertyChanges()
        {
            OnPropertyChanged("PresentMode");
            OnPropertyChanged("IsSlideSorterMode");
            OnPropertyChanged("IsPresenting");
            OnPropertyChanged("IsPreviewPaneVisible");
            OnPropertyChanged("ThumbnailPaneGridSplitterShown");
            OnPropertyChanged("ThumbnailPaneGridSplitterWidth");
            OnPropertyChanged("ThumbnailPaneWidth");
            OnPropertyChanged("ThumbnailPaneMinWidth");
            OnPropertyChanged("ThumbnailPaneMaxWidth");
            OnPropertyChanged("CanShowSlideNotes");
            OnPropertyChanged("HasSlideNotes");
        }

        /// <summary>
        /// Focus is queued on the content viewer's dispatcher queue and wrapped in TryActionAsync.
        /// It only happens while presenting with a loaded player page.
        /// </summary>
        private void FocusClmContentWindow()
        {
            if (IsPresenting && ClmPlayerPage != null)
                ClmPlayerPage.ClmContentViewer.DispatcherQueue.EnqueueAsync(() => DispatcherUtils.TryActionAsync(async () =>
                {
                    ClmPlayerPage.ClmContentViewer.Focus(FocusState.Programmatic);
                }));
        }

        /// <summary>
        /// The fixed 1024 x 768 slide canvas that updateWindowState sizes the window around when
        /// presenting fixed-size content.
        /// </summary>
        private double PresFixedSizeHeight { get { return 768; } }
        private double PresFixedSizeWidth { get { return 1024; } }

        /// <summary>
        /// Fixed-size presenting drops the minimum size, switches to a Normal window, then centres
        /// a window sized to the canvas plus non-client area, scaled by DPI. For example, with
        /// non-client height 32, width 16 and a DPI scale of 1.25, the window is (768+32)*1.25=1000
        /// high and (1024+16)*1.25=1300 wide. On a 1920 x 1080 screen at the origin, that places it
        /// at left 310 and top 40.
        /// </summary>
        private void updateWindowState(ClmPlayerWindowState viewState)
        {
            if (_Pres.IsFixedSize && IsPresenting)
            {
                MinHeight = 0;
                MinWidth = 0;

                // For fixed size slides just use a normal window
                UpdateWindowStateEx(ClmPlayerWindowState.Normal);

                // Post the eventual size setting as a Dispatcher message
                SynchronizationContext.Current.Post((state) =>
                {
                    // These values are read when the posted callback runs, not when it is posted.
                    // SynchronizationContext.Current must be non-null on the calling thread for
                    // the Post to work.
                    DisplayFunctions.DpiScale dpi = DisplayFunctions.Display.GetWindowDPIScale(_parentWindow.WindowHandle);
                    GetNonClientWindowArea(out double nonClientHeight, out double nonClientWidth);
                    MelneDor.Common.Wrappers.Rect screenRect = GetCurrentScreenBounds(false, false);
                    double height = (PresFixedSizeHeight + nonClientHeight) * dpi.DpiScaleY;
                    double width = (PresFixedSizeWidth + nonClientWidth) * dpi.DpiScaleX;
                    _parentWindow.AppWindow.MoveAndResize(new Windows.Graphics.RectInt32((int)(screenRect.Left + (screenRect.Width - width) / 2),
                        (int)(screenRect.Top + (screenRect.Height - height) / 2),
                        (int)width,
                        (int)height));
                }, null);
            }
            else if (IsSlideshowWindowed)
            {
                // The windowed-slideshow branch and the final branch do the same thing: restore
                // normal-mode minimum sizes and apply the requested state.
                MinHeight = NormalModeMinHeight;
                MinWidth = NormalModeMinWidth;
                UpdateWindowStateEx(viewState);
            }
            else
            {
                MinHeight = NormalModeMinHeight;
                MinWidth = NormalModeMinWidth;
                UpdateWindowStateEx(viewState);
            }

            // Matting is refreshed on every path, after the state change has been requested.
            UpdateFixedSizeSlideshowMatting();
        }
        /// <summary>
        /// For a fixed-size windowed slideshow, any non-Normal request is ignored and
        /// CurrentViewState stays unchanged. Otherwise the state is stored, and in the multi-window
        /// layout with screen utilities present it is applied to the window immediately.
        /// </summary>
        public void UpdateWindowStateEx(ClmPlayerWindowState viewState)
        {
            if (Pres.IsFixedSize && IsSlideshowWindowed && viewState != ClmPlayerWindowState.Normal)
            {
                // Fixed size keep current view state always windowed.
                return;
            }

            CurrentViewState = viewState;

            if (!IClmWindowingLayout.IsSingleWindow && _screenUtils != null)
            {
                SetWindowState(viewState);
            }
        }
        /// <summary>
        /// Does nothing without screen utilities. Each known state clears the shadow border and
        /// calls the matching screen utility, and any other state value is ignored.
        /// </summary>
        private void SetWindowState(ClmPlayerWindowState viewState)
        {
            if (_screenUtils == null)
            {
                return;
            }

            switch (viewState)
            {
                case ClmPlayerWindowState.Normal:
                    ShadowBorderThickness = 0;
                    _screenUtils.RestoreWindow();
                    break;
                case ClmPlayerWindowState.Maximized:
                    ShadowBorderThickness = 0;
                    _screenUtils.MaximizeWindow();
                    break;
                case ClmPlayerWindowState.FullScreen:
                    ShadowBorderThickness = 0;
                    _screenUtils.FullScreen();
                    break;
            }
        }

        /// <summary>
        /// Publishes the window handle with NOT_PRESENT_MODE so listeners know the player closed. A
        /// null window publishes nothing, and publish failures are only logged.
        /// </summary>
        private void PublishClmPlayerClosedEvent(WindowBase window)
        {
            try
            {
                if (window != null)
                {
                    nint associatedWindowHandle = window.WindowHandle;
                    _eventAggregator.GetEvent<ClmPlayerClosedEvent>().Publish(
                        new ClmPlayerWindowInfo(associatedWindowHandle, CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Find-presentation modes publish nothing. Otherwise the state maps as follows: Normal
        /// gives NOT_PRESENT_MODE, a windowed slideshow gives PRESENT_MODE_WINDOWED and any other
        /// presenting gives PRESENT_MODE. The event carries the presentation id.
        /// </summary>
        private void PublishClmPlayerPresentStateChangedEvent()
        {
            try
            {
                if (IsAnyFindPresentationMode)
                {
                    // We do not want Find Slides to be treated as actual presenting.  Thus we do not publish any events.
                    return;
                }
                if (_parentWindow != null)
                {
                    nint associatedWindowHandle = _parentWindow.WindowHandle;
                    var windowState = PresentMode == ClmPresentState.Normal
                        ? CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE
                        : (IsSlideshowWindowed ? CLM_PLAYER_WINDOW_STATE.PRESENT_MODE_WINDOWED : CLM_PLAYER_WINDOW_STATE.PRESENT_MODE);
                    _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Publish(
                        new ClmPlayerWindowInfo(associatedWindowHandle, windowState)
                        {
                            PresentationId = Pres.Id
                        });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// Discards edits after the close confirmation. Label changes are thrown away. A new
        /// presentation closes the player outright with the close already confirmed, while an
        /// existing one returns to no edit mode and completes any pending close. The finally block
        /// refreshes Title even if one of these steps throws.
        /// </summary>
        public void CancelEditModeDoNotSave()
        {
            try
            {
                this.IsCloseConfirmationOpen = false;
                CancelLabelsDoNotSave();
                if (IsNew)
                {
                    this.IsCloseConfirmed = true;
                    this.CloseClmPlayer();
                }
                else
                {
                    this.EditMode = ClmPlayerEditMode.None;
                    CloseClmPlayerIfPending();
                }
            }
            finally
            {
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Applies only in the multi-window layout with a close pending. Setting IsCloseConfirmed
        /// first makes the queued CloseClmPlayer pass BeforeWindowClosing without prompting again.
        /// </summary>
        private void CloseClmPlayerIfPending()
        {
            if (!IClmWindowingLayout.IsSingleWindow && IsClosePending)
            {
                ParentWindow?.ForceOnUILow(() =>
                    {
                        IsCloseConfirmed = true;
                        CloseClmPlayer();
                    }
                );
            }
        }

        /// <summary>
        /// The user chose to keep editing, so the pending close is cleared and a later edit-mode
        /// cancel will not close the player.
        /// </summary>
        public void OnDoNotCancelEditMode()
        {
            this.IsCloseConfirmationOpen = false;
            this.IsClosePending = false;
        }

        public void StorePropertiesAction()
        {
            ClosePropertiesDialog(true);
        }

        public void CancelProperties()
        {
            ClosePropertiesDialog(false);
        }

        /// <summary>
        /// Clears cached labels and runs the CancelAddLabels ReactiveCommand. Subscribe is required
        /// because a ReactiveCommand's Execute observable does nothing until subscribed.
        /// </summary>
        private void CancelLabelsDoNotSave()
        {
            _labelUtils.ClearCache();
            AddLabelVM.CancelAddLabels.Execute().Subscribe();
        }

        public void MoreActionsCmdAction()
        {
            OpenNaviPopup();
        }

        public void CloseClmPlayer(bool preventMediaLibraryNavigation = false)
        {
            try
            {
                // Closes the host window only when BeforeWindowClosing returns true and the layout
                // is not single-window. In the single-window layout, the event published by
                // BeforeWindowClosing is the whole effect.
                WindowBase hostWindow = _parentWindow;
                if (BeforeWindowClosing(_parentWindow, preventMediaLibraryNavigation) && !Tortenex.CrmDesktop.Universal.Interfaces.IClmWindowingLayout.IsSingleWindow)
                {
                    hostWindow?.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        public void InitSharedResources(List<LogicalKeyMessage> sharedResourceKeyMsgs)
        {
            SharedResourceKeyMsgs = sharedResourceKeyMsgs;
        }

        public void InitSubPres(IEnumerable<LogicalPresentation> subPresentations)
        {
            SubPresentations = subPresentations;
        }

        public IKeyMessageTracker GetKeyMessageTracker()
        {
            return _keyMessageTracker;
        }

        public void InitPresentations(IEnumerable<LogicalPresentation> allPresentations)
        {
            AllPresentations = allPresentations;
        }

        public bool BeforeWindowClosing(object sender, bool preventMediaLibraryNavigation = false)
        {
            bool cancel = false;

            // Setting the flag true and then false invokes its setter once with true before
            // closing proceeds, and leaves the flag cleared.
            FinalizeTitleEditingChanges = true;
            FinalizeTitleEditingChanges = false;

            // An unconfirmed close is refused while a popup is shown (unless media is
            // unavailable), while a presenter-view popup or the presenter view is open, or while
            // the window is full screen. For example, an unconfirmed close in full screen returns
            // false here.
            if (!IsCloseConfirmed)
            {
                if (IsShowingAnyPopup && !IsMediaUnavailable)
                {
                    // Do not close when any popup is being shown, unless it is a media error.
                    return false;
                }
                else if (IsShowingAnyPopupInPresenterView || PresenterView?.IsOpen == true || CurrentViewState == ClmPlayerWindowState.FullScreen)
                {
                    // Do not close when any popup is being shown.
                    return false;
                }
            }

            // Unsaved changes turn the close into a pending one and open the confirmation. The
            // method then returns false, and the user's choice continues through
            // CancelEditModeDoNotSave or OnDoNotCancelEditMode.
            if (!IsCloseConfirmed && Pres?.IsChanged == true && !IsMediaUnavailable)
            {
                IsClosePending = true;

                IsCloseConfirmationOpen = true;
            }
            else
            {
                // Once confirmed, later calls skip every block above. The user-triggered event is
                // raised only when this close is not part of a larger flow, and the close-and-save
                // event carries the find-mode flags.
                this.IsCloseConfirmed = true;

                if (!IsClosePartOfTheFlow)
                {
                    // If the CLM is within another container, it will need to know the close action is coming directly from the user, so it can handle it accordingly
                    SendPresentationParentContainer_UserTriggeredClosingEvent?.Invoke(this, EventArgs.Empty);
                }

                _eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Publish(
                            new ClmPlayerCloseAndSaveParams(Pres.Id, false)
                            {
                                IsPreventMediaLibraryNavigation = preventMediaLibraryNavigation,
                                IsFindPresentationMode = this.IsFindPresentationMode,
                                IsPresentModeFindPresentationMode = this.IsPresentModeFindPresentationMode
                            });

                cancel = true;
            }

            // True means the close-and-save event was published, and CloseClmPlayer uses it to
            // decide whether to close the window.
            return cancel;
        }

        /// <summary>
        /// Tears the player down in order: presenter view and navigation controls, Rx and
        /// aggregator subscriptions, child view models, then window references. Any exception is
        /// logged, and the remaining steps are skipped.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                _isCleaningUp = true;

                Logger.Info("Closing Clm Player");

                // Remove fixed size background without attempt to reset window state
                OpenFixedSizeBackgroundWindow(false);

                // The presenter view is closed before its own CleanUp runs, then the reference is
                // dropped.
                _presenterView?.Close();
                _presenterView?.CleanUp();
                _presenterView = null;

                _presentModeNaviControls?.CleanUp();
                _presentModeNaviControls = null;

                CleanupRxDisposables();
                _eventAggregator.GetEvent<SlidesChangedEvent>().Unsubscribe(OnSlidesChangedEvent);
                _eventAggregator.GetEvent<ZoomSharingStatusChangedEvent>().Unsubscribe(OnZoomSharingStatusChanged);
                _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Unsubscribe(OnAddLabelsComplete);
                _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>()?.Unsubscribe(UpdateMenus);
                _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Unsubscribe(OnPresentStateChanged);

                AddLabelVM.CleanUp();
                NewSlide = null;
                CloseSlideTray();
                CloseNaviPopup();

                // Handlers are detached before each child is cleaned up and nulled, so a child
                // cannot call back into this view model during or after its teardown.
                if (VMThumbnailPane != null)
                {
                    VMThumbnailPane.ThumbnailSelectionChanged -= thumbnailSelectionChanged;
                    VMThumbnailPane.RefreshSlide -= refresh;
                    VMThumbnailPane.CleanUp();
                    VMThumbnailPane = null;
                }
                if (_vMBottomNavBar != null)
                {
                    _vMBottomNavBar.Cleanup();
                    _vMBottomNavBar = null;
                }
                if (_vMClmContentViewer != null)
                {
                    _vMClmContentViewer.SlideChanged -= slideSelectionChanged;
                    _vMClmContentViewer.CleanUp();
                    _vMClmContentViewer = null;
                }
                if (VmSlideNotes != null)
                {
                    VmSlideNotes.CleanUp();
                    VmSlideNotes = null;
                }

                // This must run before _parentWindow is nulled below, because the closed event
                // needs its handle; after that, nothing would be published.
                PublishClmPlayerClosedEvent(_parentWindow);

                CreateCommands(false);

                PrepPresFunction = null;
                PrepSubPresFunction = null;
                SharePresInZoom = null;

                // This is the same list instance passed to InitSharedResources, so clearing it
                // also empties the caller's list.
                if (SharedResourceKeyMsgs != null)
                {
                    SharedResourceKeyMsgs.Clear();
                    SharedResourceKeyMsgs = null;
                }

                Languages?.Clear();
                Products?.Clear();
                Keywords?.Clear();
                MultiSelectProducts?.Clear();
                // The window that opened the player is shown again before the reference is
                // dropped.
                ReferencingWindow?.Show();
                _referencingWindow = null;
                _parentWindow = null;

                // Screen utilities are disposed last. SetWindowState and UpdateWindowStateEx then
                // become no-ops because they check for null.
                _screenUtils?.Dispose();
                _screenUtils = null;
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
        }

        private void backButtonAction()
        {
            Logger.Info("Back button pressed. Closing Clm Player");
            CloseClmPlayer();
        }

        private void maximizeButtonAction()
        {
            // Toggles between Maximized and Normal. From FullScreen the result is Maximized,
            // because only Maximized maps to Normal.
            if (CurrentViewState == ClmPlayerWindowState.Maximized)
            {
                updateWindowState(ClmPlayerWindowState.Normal);
            }
            else
            {
                updateWindowState(ClmPlayerWindowState.Maximized);
            }
        }

        private void minimizeButtonAction()
        {
            if (_parentWindow != null)
            {
                _parentWindow.WindowState = WindowState.Restored;
                _parentWindow.WindowState = WindowState.Minimized;
            }
        }

        private void nextSlideClicked(object s, RoutedEventArgs e)
        {
            // During an attendee-view drill, the step goes to the drilled presentation's
            // navigation instead of the content viewer.
            if (isNextSlideEnabled())
            {
                // Check if we are in Attendee View and middle of a drill.
                if (PresenterView.AreSlideshowActionsDisabled)
                {
                    // We are in the middle of a drill so pass presentation commands to that presentation.
                    PresenterView.AttendeeViewSlideNavigation.GoNextSlide();
                }
                else
                {
                    _vMClmContentViewer.GoToNextSlide();
                }
            }
        }

        /// <summary>
        /// During a drill, the attendee navigation alone decides. Otherwise it requires a viewer,
        /// either a next slide or sub-presentation mode, navigation not disabled and no popup
        /// showing. Sub-presentation mode allows next even when the viewer reports no next slide.
        /// </summary>
        private bool isNextSlideEnabled()
        {
            if (PresenterView.AreSlideshowActionsDisabled)
            {
                return PresenterView.AttendeeViewSlideNavigation.IsNextSlideEnabled;
            }
            return _vMClmContentViewer != null
                && (_vMClmContentViewer.IsNextEnabled || _isSubPres)
                && !_vMClmContentViewer.IsNavigationDisabled
                && !IsShowingAnyPopup;
        }

        private void prevSlideClicked(object s, RoutedEventArgs e)
        {
            if (isPrevSlideEnabled())
            {
                // Check if we are in Attendee View and middle of a drill.
                if (PresenterView.AreSlideshowActionsDisabled)
                {
                    // We are in the middle of a drill so pass presentation commands to that presentation.
                    PresenterView.AttendeeViewSlideNavigation.GoPrevSlide();
                }
                else
                {
                    _vMClmContentViewer.GoToPrevSlide();
                }
            }
        }

        /// <summary>
        /// Same rules as next, except there is no sub-presentation exception, and a missing viewer
        /// yields false through the null-conditional.
        /// </summary>
        private bool isPrevSlideEnabled()
        {
            if (PresenterView.AreSlideshowActionsDisabled)
            {
                return PresenterView.AttendeeViewSlideNavigation.IsPrevSlideEnabled;
            }
            return _vMClmContentViewer?.IsPrevEnabled == true
                && !_vMClmContentViewer.IsNavigationDisabled
                && !IsShowingAnyPopup;
        }

        private bool isLastSlideEnabled()
        {
            return !IsSlideTrayOpen && _vMClmContentViewer.IsLastEnabled;
        }

        /// <summary>
        /// The checks run in order: training decks, sharing this presentation's screen and entry
        /// points other than StartMeeting all disable it. Only then does it need call mode enabled
        /// and a non-empty call id.
        /// </summary>
        private bool isPresentInEngageEnabled()
        {
            if (Pres.IsTraining)
            {
                return false;
            }

            if (IsSharingThisPresScreen)
            {
                return false;
            }

            if (!IsValidPresentInEngageEntryPoint())
            {
                return false;
            }

            // It is valid if there is a call record.  
            // It is actually enabled if there is a call Id.
            return _callReportService?.IsCallModeEnabled == true && !String.IsNullOrEmpty(_callReportService?.CallId);
        }

        /// <summary>
        /// Determines whether the current entry point is valid for Present in Engage.
        /// </summary>
        /// <returns>True if the entry point is <see cref="EngageLogEntryPoint.StartMeeting"/>. If false, <see cref="isPresentInEngageEnabled"/> will always return false.</returns>
        public static bool IsValidPresentInEngageEntryPoint()
        {
            return RunTimeInfo.EngageLogEntryPointStart == EngageLogEntryPoint.StartMeeting;
        }

        private void fullScreenClicked(object s, RoutedEventArgs e)
        {
            // Leaving full screen returns to _prevViewState; otherwise it enters full screen.
            if (CurrentViewState == ClmPlayerWindowState.FullScreen)
            {
                updateWindowState(_prevViewState);
            }
            else
            {
                updateWindowState(ClmPlayerWindowState.FullScreen);
            }
        }

        private void thumbnailSelectionChanged(object s, RoutedEventArgs e)
        {
            // Nested calls made while this handler runs return immediately. Disposing the guard at
            // the end of the using block clears it again.
            if (SkipThumbnailSelectionChangedNotification.isSet())
            {
                return;
            }
            using (new SkipThumbnailSelectionChangedNotification())  // use dispose to "unset" the lock
            {
                if (_vMClmContentViewer != null)
                {
                    if (VMThumbnailPane != null && VMThumbnailPane.SelectedThumbnail != null)
                    {
                        // Both flags are true only when presenting outside call mode. For example,
                        // presenting with no active call passes true for both virtual-product and
                        // sub-presentation handling.
                        bool handleSubPresentation = !_callReportService.IsCallModeEnabled && IsPresenting;
                        bool handleVirtualProduct = !_callReportService.IsCallModeEnabled && IsPresenting;

                        _vMClmContentViewer.GoToSlide(VMThumbnailPane.SelectedThumbnail.SlideIndex, new SubPresentationParams(handleVirtualProduct, false, handleSubPresentation));
                        CloseSlideTray();
                    }
                    else
                    {
                        // With no thumbnails left the viewer content is reset. Either way, the nav
                        // bar, thumbnail pane and notes are then synced to the viewer's index.
                        if (_vMThumbnailPane.Thumbnails.Count == 0)
                        {
                            _vMClmContentViewer.ResetContent();
                        }

                        updateSelectedSlide();
                    }
                }
            }
        }

        // Handler for Refresh state by ThumbnailPane when sub pres is empty.
        private void refresh(object s, RoutedEventArgs e)
        {
            // Outside that app state, a viewer with a sub-presentation re-runs the selection
            // handler first. The current slide is refreshed and the tray closed in every case.
            if (ServiceLocator.Current.GetInstance<IAppStateProvider>().AppState != AppState.SkypeForBusiness_Call)
            {
                if (_vMClmContentViewer?.CLMContent?.HasSubPresentation == true)
                {
                    thumbnailSelectionChanged(s, e);
                }
            }
            _vMClmContentViewer.RefreshCurrentSlide();
            CloseSlideTray();
        }

        private void slideSelectionChanged(object s, RoutedEventArgs e)
        {
            updateSelectedSlide();
        }

        private void presentationChanged(LogicalPresentation pres, bool isSubPres)
        {
            // Without a viewer the starting index is used, so the thumbnail pane is initialized
            // and selected at the same slide the viewer will open.
            int slideIndex = _vMClmContentViewer?.ContentIndex ?? _startingIndex;
            VMThumbnailPane.Init(pres, slideIndex);
            _vMThumbnailPane.UpdateSelected(slideIndex);

            VMBottomNavBar.Init(pres, false);

            // Set member var _isSubPres before the nav arrows are updated.
            _isSubPres = isSubPres;
            Title = pres?.Name;

            VMBottomNavBar.UpdateNavigationArrows(_isSubPres);
        }

        /// <summary>
        /// Brings the bottom bar, thumbnail selection and slide notes into line with the viewer's
        /// ContentIndex, then queues focus on the content.
        /// </summary>
        private void updateSelectedSlide()
        {
            _vMBottomNavBar.UpdateNav(_vMClmContentViewer.ContentIndex, _isSubPres);
            _vMThumbnailPane.UpdateSelected(_vMClmContentViewer.ContentIndex);
            this.VmSlideNotes.ShowSlideNotes(_vMClmContentViewer?.CurrentKeyMessage?.SlideNotes);

            FocusClmContentWindow();
        }

        /// <summary>
        /// Tray focus movement is only possible while presenting with the slide tray open, and the
        /// same rule applies to the next two predicates.
        /// </summary>
        private bool isFocusNextSlideEnabled()
        {
            return IsPresenting && IsSlideTrayOpen;
        }

        private bool isFocusPreviousSlideEnabled()
        {
            return IsPresenting && IsSlideTrayOpen;
        }

        private bool isFocusedSlideEnabled()
        {
            return IsPresenting && IsSlideTrayOpen;
        }

        /// <summary>
        /// The tray needs presenting, available media, no popup and no drill in progress in
        /// attendee view.
        /// </summary>
        private bool isSlideTrayEnabled()
        {
            return IsPresenting && !IsMediaUnavailable && !IsShowingAnyPopup && !PresenterView.AreSlideshowActionsDisabled;
        }

        /// <summary>
        /// Plain presenting, present-in-Engage and presenter view all go through Present. Only
        /// presenter view also forces the presenter view to start open.
        /// </summary>
        private void PresentStart()
        {
            Present(false);
        }

        private void PresentInEngageStart()
        {
            Present(true);
        }

        private void PresenterViewStart()
        {
            Present(true, presenterViewStateOverride: ClmInitialPresenterViewState.Open);
        }
    }
}
