/*
 * Switches the CLM player between its normal view and present mode. Present and presentModeClicked
 * are the entry points. Present gives up if a popup is open in present mode or unsaved changes are
 * not resolved; it may start call mode through _callReportService and then calls SetPresentState.
 * SetPresentState sets PresentMode first. It then applies the slideshow windowed setting, syncs
 * the thumbnail selection and calls UpdatePresentState, which sets header, menu, bottom bar and
 * window state from the state chosen by
 * GetInitialWindowStateWhenSwitchingBetweenPresentAndNormalModes. Last, it opens or closes the
 * presenter view. A hidden presentation that does not end up presenting is closed.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.ActionCommands;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Features;
using DisplayFunctions;
using Tortenex.CrmDesktop.Common.Enums.Preview;
using MelneDor.Common.Wrappers;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Models.Events;
using Tortenex.CrmDesktop.Views.Utils;
using ClmPlayer.Manager;
using ClmPlayer.Utils;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Microsoft.UI.Xaml.Media;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities.EventUtils;
using WinUIEx;
using ClmPlayer.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Controls;
using ClmPlayer.View.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using System.Collections.Concurrent;
using MelneDor.Common.Applications.Services.DataModels.Sfdc.Clm;
using Microsoft.UI.Xaml.Controls;
using ClmPlayer.Uno;
using MelneDor.Common.Applications.Interfaces.Repos;
using ClmPlayer.Model;
using ClmPlayer.Model.EngageBaseApps.Meeting;
using MelneDor.Common.Applications.Models.Analytics;
using Tortenex.CrmDesktop.Common.Interfaces.Msal;
using Tortenex.CrmDesktop.Common.Enums.Http;
using ClmPlayer.Utils.SplitPanel;
using System.Linq;
using ClmPlayer.View.Pages;
using ClmPlayer.Model.Traits;
using ConstantsClm = ClmPlayer.Metadata.ConstantsClm;
using Microsoft.UI.Xaml.Markup;


namespace ClmPlayer.ViewModel
{
	public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost
	{
        /// <summary>
        /// Returns without changing state when NotReadyToPresent is set, when a popup is open in
        /// present mode, or when the unsaved-changes check returns false. Call mode and
        /// SetPresentState are reached only when media is available.
        /// </summary>
        public async Task Present(bool presentInEngage = false, ClmInitialWindowedState newWindowedState = ClmInitialWindowedState.Default, ClmInitialPresenterViewState presenterViewStateOverride = ClmInitialPresenterViewState.Default)
        {
            // The try/finally makes the hidden-presentation cleanup below run on every exit path,
            // including the early returns, a cancelled call mode and exceptions.
            try
            {
                #region Block presenting on COA

                if (NotReadyToPresent)
                {
                    return;
                }

                var clmPlayerServiceCommon = ServiceLocator.Current.GetInstance<IClmPlayerServiceCommon>();

                if (clmPlayerServiceCommon.CheckIfAnyPopupIsOpenInPresentMode(true))
                {
                    // do not use cancelation EventUtility here because the presentation could have been started from a different presentation
                    // if the current presentation was in Preview mode we don't want to close it
                    if (IsPresentModePending && !IsPresenting)
                    {
                        // The pending flag must be cleared before UpdatePresentState, because that
                        // method skips its normal-mode branch while IsPresentModePending is true;
                        // with the flag cleared, the header, main menu and bottom bar return to
                        // normal mode.
                        IsPresentModePending = false;
                        UpdatePresentState();
                    }

                    // stop showing find presentation
                    return;
                }
                #endregion Block presenting on COA

                // A false result from the unsaved-changes check aborts presenting. The finally
                // block can still close a hidden presentation.
                if (!await CheckForUnsavedChanges(false, true))
                {
                    return;
                }

                // When media is unavailable nothing inside runs, so PresentMode keeps its value
                // and the finally block decides whether to close a hidden presentation.
                if (!IsMediaUnavailable)
                {
                    bool cancelPresentMode = false;

                    // Start Call Mode from here only if Call Mode (Engage app) is not already running
                    // Don't attempt to start Call Mode if we're in DetailedProductView (there's no Product sufficiently detailed to present)
                    var appStateProvider = ServiceLocator.Current.GetInstance<IAppStateProvider>();
                    
                    // Call mode is started only when it is not already enabled, the presentation
                    // is not a training one, and the app state is not Parent, DetailedProductView
                    // or MediaLibrary. A training presentation therefore skips this and goes
                    // straight to SetPresentState with an Open presenter view.
                    if (!_callReportService.IsCallModeEnabled && !Pres.IsTraining &&
                        appStateProvider.AppState != AppState.Parent && 
                        appStateProvider.AppState != AppState.DetailedProductView &&
                        appStateProvider.AppState != AppState.MediaLibrary)
                    {
                        // Any result not listed in the switch leaves cancelPresentMode false, so
                        // present mode would still start.
                        var startCallModelResult = await _callReportService.StartCallMode(null);

                        switch (startCallModelResult)
                        {
                            // Success leaves cancelPresentMode false, so present mode starts;
                            // either failure cancels it.
                            case StartCallModeResult.Success:
                                cancelPresentMode = false;
                                break;

                            case StartCallModeResult.MediaLibraryNotCurrentlySelectedFail:
                                // The returned bool is ignored. Present mode is cancelled even if
                                // the user chooses to switch, and the call only serves to show the
                                // modal and possibly bring the media library window forward.
                                await CheckIfMediaLibraryPageSelected();
                                cancelPresentMode = true;
                                break;

                            case StartCallModeResult.GeneralFail:
                                cancelPresentMode = true;
                                break;
                        }
                    }

                    if (!cancelPresentMode)
                    {
                        // Set presenter view state to docked state for Training Mode presentations 
                        if (Pres.IsTraining)
                        {
                            // For training presentations this replaces whatever override the
                            // caller passed.
                            presenterViewStateOverride = ClmInitialPresenterViewState.Open;
                        }
                        SetPresentState(ClmPresentState.Present, presentInEngage, newWindowedState, presenterViewStateOverride);
                    }
                }
            }
            finally
            {
                // PresentMode is read after all the work above, so any path that did not reach
                // Present (block, cancel, failure) closes a hidden presentation instead of leaving
                // it open.
                if (PresentMode != ClmPresentState.Present)
                {
                    if (Pres != null && Pres.IsHidden)
                    {
                        // Close the currently open hidden presentation
                        CloseClmPlayer();
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether or not the current call mode is in the media library page
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckIfMediaLibraryPageSelected()
        {
            // If the media library page is already current, this returns true and no modal is
            // shown.
            if (ServiceLocator.Current.GetInstance<INavigationServiceBase>().IsCurrentPageMediaLibrary)
            {
                return true;
            }

            var activateMediaLibraryModalVM = new Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM();

            // Awaiting the modal means SelectedResponse is read only after the user has answered.
            await ShowModal(activateMediaLibraryModalVM);

            switch (activateMediaLibraryModalVM.SelectedResponse)
            {
                case Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.SelectedResponse.SwitchToMedialLibrary:
                    // Switching brings the media library window to the front and then falls
                    // through to the final return false, so the method still reports false.
                    ServiceLocator.Current.GetInstance<IWindowService>().BringToFront(AppWindowType.MediaLibrary, false);
                    break;

                case Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.SelectedResponse.Cancel:
                    return false;

                default:
                    return false;
            }

            // True is therefore returned only when the media library page was already selected
            // before the call.
            return false;
        }

		/// <summary>
		/// The CanPreview check runs on a thread-pool thread. The unsaved-changes check and the
		/// state change are then marshalled onto the UI thread, because they touch UI-bound state.
		/// </summary>
		private void presentModeClicked(object sender, RoutedEventArgs e)
		{
            Task.Run(async () =>
            {
                if (!CanPreview)
                {
                    return;
                }

                await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
                {
                    if (!await CheckForUnsavedChanges(false, true))
                    {
                        return;
                    }

                    ClmInitialPresenterViewState presStateOverride = ClmInitialPresenterViewState.Default;

                    // Set presenter view state to docked state for Training Mode presentations 
                    if (Pres.IsTraining)
                    {
                        presStateOverride = ClmInitialPresenterViewState.Open;
                    }

                    // Toggles the mode: Normal becomes Present, and any other PresentMode value
                    // becomes Normal. Training presentations again force the presenter view Open.
                    SetPresentState(PresentMode == ClmPresentState.Normal ? ClmPresentState.Present : ClmPresentState.Normal, false, ClmInitialWindowedState.Default, presStateOverride);
                    // Preview mode on the call report service is started after the state change,
                    // whichever direction the toggle went.
                    await _callReportService?.StartPreviewMode();
                });
            });
		}

        public bool CanPreview
        {
            // True only while call mode is off, so the click handler does nothing during a call.
            get { return !_callReportService.IsCallModeEnabled; }
        }

        public bool IsSlideshowWindowed
        {
            get
            {
                // Reports false whenever not presenting, even if the backing field is true; the
                // stored value is kept and shows again once presenting resumes.
                return _isSlideshowWindowed && IsPresenting;
            }
            set
            {
                SetProperty(ref _isSlideshowWindowed, value);
                OnPropertyChanged();
            }
        }

        public bool IsMainMenuVisible
        {
            get
            {
                return isMainMenuVisible;
            }
            set
            {
                SetProperty(ref isMainMenuVisible, value);
            }
        }

        /// <summary>
        /// Central mode transition. PresentMode is assigned before the window, navigation and
        /// presenter-view steps, because each of them reads IsPresenting. The content viewer is
        /// hidden while these steps run and shown again in finally.
        /// </summary>
        private void SetPresentState(ClmPresentState presentState, bool presentInEngage = false, ClmInitialWindowedState newWindowedState = ClmInitialWindowedState.Default, ClmInitialPresenterViewState presenterViewStateOverride = ClmInitialPresenterViewState.Default)
        {
			bool doClose = false;

            try
            {
                // special case
                // assume we're exiting presentation because the user already viewed all the slides during view mode
                if (IsPresenting && presentState == ClmPresentState.Normal && Pres != null && Pres.IsHidden)
                {
                    doClose = true;
                }

                // Presenting
                if (presentState == ClmPresentState.Present)
                {
                    // Cannot enter present mode while editing existing or new pres
                    if (IsNewOrEditMode)
                    {
                        // Returning here still runs finally, which makes the content viewer
                        // visible again; doClose is false because the requested state is Present.
                        return;
                    }
                    
                    // new present mode request from previous presentation
                    if (IsAnyFindPresentationMode)
                    {
                        // The present request is consumed here and never reaches the state change.
                        // In present-mode find-presentation, the finder is closed and this
                        // presentation is sent to its current content index.
                        if (IsPresentModeFindPresentationMode)
                        {
                            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().Publish();
                            _eventAggregator.GetEvent<GoToSlideEvent>().Publish(new GoToSlideRequest(Pres.Id, VmClmContentViewer.ContentIndex, string.Empty, false));
                        }
                        return;
                    }
                }
                else if (presentState == ClmPresentState.Normal && presentState != PresentMode)
                {
                    // Leaving present mode resets a PreviewMode memory to the initial state, so
                    // the later window-state choice does not return to preview.
                    if (LastNormalOrWindowedViewState == ClmPlayerWindowState.PreviewMode)
                    {
                        LastNormalOrWindowedViewState = InitialNormalOrWindowedViewState;
                    }

                    // Raised before PresentMode changes, so handlers still see the presenting
                    // state.
                    OnBeforePresentModeEndEvent?.Invoke(this, null);
                } 
                
                // The pending flag survives only a switch to Normal. For example, pending true
                // with a Present request becomes false, while pending true with a Normal request
                // stays true.
                IsPresentModePending = IsPresentModePending && presentState == ClmPresentState.Normal;

                VmClmContentViewer.IsClmContentViewerVisible = false;
                
                PresentMode = presentState;

				// By this point IsPresenting reflects the new PresentMode, so the slideshow window
				// is managed for the target state, using any carried-over normal window state.
				PresenterView.ManageSlideshowWindowState(IsPresenting, _carryoverPresenterViewState?.NormalViewWindowState);

				// Must run before UpdatePresentState, which reads IsSlideshowWindowed for menu
				// visibility and for the window state it applies.
				SetWindowedMode(newWindowedState);

                // Keeps the thumbnail pane's selection in step with the content viewer's index. It
                // is updated only when they differ.
                if (VMThumbnailPane.ThumbListView != null && VMThumbnailPane.ThumbListView.SelectedIndex != _vMClmContentViewer.ContentIndex)
                {
                    _vMThumbnailPane.UpdateSelected(_vMClmContentViewer.ContentIndex);
                }
                
                UpdatePresentState();

                if (IsPresenting)
                {
                    // Activation is queued at low priority on the parent window's UI thread, not
                    // run inline.
                    ParentWindow?.ForceOnUILow(() => Activate(false));

                    if (presentInEngage)
                    {
                        // SharePresInZoom receives the presentation Id only when the caller asked
                        // to present in Engage.
                        SharePresInZoom?.Invoke(Pres.Id);
                    }
                    OpenPresenterView(presenterViewStateOverride);
                }
                else
                {
                    // When leaving present mode, the toolbar is closed, an open presenter view is
                    // closed on the UI thread, and the thumbnail list is scrolled to the current
                    // selection.
                    IsToolbarOpen = false;

                    if (_presenterView != null && _presenterView.IsOpen)
                    {
						_parentWindow?.ForceOnUILow(() =>
						{
						_presenterView?.Close();
						});
                    }

                    ScrollToSelection();
				}
            }
			catch (Exception)
			{
				// Exceptions are swallowed, leaving whatever part of the transition had completed.
				// The finally block still restores content viewer visibility and performs a
				// pending close.
				return;
			}
			finally
			{
				if (doClose)
				{
					ParentWindow?.ForceOnUILow(() => CloseClmPlayer(false));
				}
				VmClmContentViewer.IsClmContentViewerVisible = true;
			}
        }


		/// Overriden to provide display title to Windows Task Manager
		public override string GetTitle()
		{
			return this.PresName;
		}

        /// <summary>
        /// Picks the open state in this order: an explicit override, then a non-Default
        /// carried-over OpenState, then Default. The carried-over value is reset after use, so it
        /// applies to one opening only.
        /// </summary>
        private void OpenPresenterView(ClmInitialPresenterViewState presenterViewStateOverride = ClmInitialPresenterViewState.Default)
        {
            ClmInitialPresenterViewState openState = ClmInitialPresenterViewState.Default;
            if (presenterViewStateOverride != ClmInitialPresenterViewState.Default)
            {
                openState = presenterViewStateOverride;
            }
            else if (_carryoverPresenterViewState is { OpenState: not ClmInitialPresenterViewState.Default })
            {
                openState = _carryoverPresenterViewState.OpenState;
                _carryoverPresenterViewState.OpenState = ClmInitialPresenterViewState.Default;
            }

            _presenterView.Open(openState);
        }
        
		private void SetWindowedMode(ClmInitialWindowedState newWindowedState)
		{
            var appSettingsService = ServiceLocator.Current.GetInstance<IAppSettingsService>();
            
			IsSlideshowWindowed = appSettingsService.AppSettingsProvider.IsStartSlideshowWindowed;
			if (IsPresenting)
			{
				// Precedence is newWindowedState, then _initialWindowedState, then the app setting
				// already assigned above. Once either is non-Default, _initialWindowedState is
				// reset, so it affects only the first present entry. For example, with the setting
				// true and newWindowedState Windowed, the result stays true; any other non-Default
				// value gives false.
				if (_initialWindowedState != ClmInitialWindowedState.Default || newWindowedState != ClmInitialWindowedState.Default)
				{
					if (newWindowedState != ClmInitialWindowedState.Default)
					{
						IsSlideshowWindowed = newWindowedState == ClmInitialWindowedState.Windowed;
					}
					else if (_initialWindowedState != ClmInitialWindowedState.Default)
					{
						IsSlideshowWindowed = _initialWindowedState == ClmInitialWindowedState.Windowed;
					}
					_initialWindowedState = ClmInitialWindowedState.Default;
				}
			}
		}

		/// <summary>
		/// The presenting branch hides the header and shows the main menu only for full-screen
		/// slideshows. The normal branch is skipped while present mode is pending, but the property
		/// change and the state-changed event are still raised.
		/// </summary>
		private void UpdatePresentState(bool updateContentViewer = true)
		{
			if (IsPresenting)
			{
				ShowPresentModeNavigation();

				IsHeaderVisible = false;

				IsMainMenuVisible = !IsSlideshowWindowed;

				// In present mode the window-state update is queued on the UI thread; the normal
				// branch below calls it directly.
				_parentWindow?.ForceOnUILow(() => updateWindowState(GetInitialWindowStateWhenSwitchingBetweenPresentAndNormalModes()));

				if (updateContentViewer)
				{
					// Passing false leaves the content viewer's PresentMode untouched in present
					// mode. The normal branch always updates it.
					_vMClmContentViewer.PresentMode = PresentMode;
				}
			}
			else if (!IsPresentModePending)
			{
				_vMClmContentViewer.PresentMode = PresentMode;
				updateWindowState(this.GetInitialWindowStateWhenSwitchingBetweenPresentAndNormalModes());
				
				IsHeaderVisible = true;

				IsMainMenuVisible = true;

				ShowNormalModeNavigation();
			}

			RaisePropertyChanged("IsPreviewPaneVisible");

			PublishClmPlayerPresentStateChangedEvent();
		}

		/// <summary>
		/// Maps the current view state to the window state for the switch. Presenting a fixed-size
		/// presentation gives FullScreen; presenting full screen gives PreviewMode. Windowed
		/// presenting and leaving present mode share one mapping: Normal gives Normal, PreviewMode
		/// gives LastNormalOrWindowedViewState, and anything else gives FullScreen.
		/// </summary>
		private ClmPlayerWindowState GetInitialWindowStateWhenSwitchingBetweenPresentAndNormalModes()
		{
			ClmPlayerWindowState initialWindowState;
			if (this.IsPresenting)
			{
				if (_Pres.IsFixedSize)
				{
					// fixed size presentations can only present in full screen
                    initialWindowState = ClmPlayerWindowState.FullScreen;
				}
				else if (IsSlideshowWindowed)
				{
					// entering present mode windowed - use previous presentation state
					if (this.CurrentViewState == ClmPlayerWindowState.Normal)
					{
						// when entering presentation normal window, use last state
						initialWindowState = ClmPlayerWindowState.Normal;
					}
					else if (this.CurrentViewState == ClmPlayerWindowState.PreviewMode)
					{
						// entering presentation in windowed mode - use last normal state
						initialWindowState = this.LastNormalOrWindowedViewState;
					}
					else
					{
						// Reached when windowed presenting starts from a view state other than
						// Normal or PreviewMode.
						initialWindowState = ClmPlayerWindowState.FullScreen;
					}
				}
				else
				{
					// entering presentation full screen - use previous presentation state
					initialWindowState =  ClmPlayerWindowState.PreviewMode;
				}
			}
			else
			{
				// entering catalog - use previous catalog state
				if (this.CurrentViewState == ClmPlayerWindowState.Normal)
				{
					// When leaving presentation in Normal window state,
					// reopen CLM Player in Normal WindowState.
					// The CatalogWindowState state will be ignored.
					initialWindowState = ClmPlayerWindowState.Normal;
				}
				else if (this.CurrentViewState == ClmPlayerWindowState.PreviewMode)
				{
					// When leaving presentation in full screen,
					// ignore the LastZoomState/CarryoverWindowState
					initialWindowState = this.LastNormalOrWindowedViewState;
				}
				else
				{
					// When leaving catalog in FullScreen window state,
					// ignore the LastZoomState/CarryoverWindowState
					initialWindowState = ClmPlayerWindowState.FullScreen;
				}
			}
			
			return initialWindowState;
		}
		
		//  Recreate the slideshow background color mask.
		// It needs to be called last, after all the other window layout operations have been completed.
        private void UpdateFixedSizeSlideshowMatting()
        {
            // A background window is opened only for a fixed-size presentation shown full screen
            // while presenting; in any other case an existing one is closed.
            OpenFixedSizeBackgroundWindow(this._Pres.IsFixedSize && !IsSlideshowWindowed && IsPresenting);
        }

        private void OpenFixedSizeBackgroundWindow(bool openWindow)
        {
            if (openWindow)
            {
                // if there's already a background window close it first
                OpenFixedSizeBackgroundWindow(false);

                _backgroundWindow = new View.Windows.PresentBackgroundWindow(_presentModeNaviControls, this)
                { WindowState = WindowState.FullScreen };
                // Placed at the parent window's top-left position, keeping its own width and
                // height.
                _backgroundWindow.MoveAndResize(ParentWindow.AppWindow.Position.X, ParentWindow.AppWindow.Position.Y, _backgroundWindow.Width, _backgroundWindow.Height);
                _backgroundWindow.Show();

                // The parent becomes owned by the background window so it stays above it. Activate
                // then returns focus to the parent.
                ParentWindow.Owner = _backgroundWindow.WindowHandle;
                ParentWindow.Activate();
            }
            else
            {
                if (_backgroundWindow != null)
                {
					// Ownership is cleared before the background window closes, so the parent no
					// longer references a closed owner.
					ParentWindow.Owner = IntPtr.Zero;
                    _backgroundWindow.Close();
                    _backgroundWindow = null;
                }
            }
        }

        private void GetNonClientWindowArea(out double hDelta, out double wDelta)
        {
            // Layout is forced first so the ActualHeight and ActualWidth values read below are
            // current.
            _parentWindow.Content.UpdateLayout();
            if (VmClmContentViewer != null && VmClmContentViewer.ContentViewerPresenter != null)
            {
                // The deltas are the window size minus the content presenter size. For example, a
                // window 800 high around a presenter 760 high gives hDelta 40. Both are 0 when
                // there is no presenter.
                hDelta = _parentWindow.Height - VmClmContentViewer.ContentViewerPresenter.ActualHeight;
                wDelta = _parentWindow.Width - VmClmContentViewer.ContentViewerPresenter.ActualWidth;
                return;
            }

            hDelta = 0;
            wDelta = 0;
        }

        private Rect GetCurrentScreenBounds(bool adjustForDpiScaling, bool excludeTaskbar)
        {
            // WorkingArea leaves out the taskbar; Bounds covers the whole screen.
            Windows.Foundation.Rect screenSize = excludeTaskbar ? _screenUtils.GetScreen().WorkingArea : _screenUtils.GetScreen().Bounds;
            if (adjustForDpiScaling)
            {
                DpiScale scale = Display.GetWindowDPIScale(_parentWindow.WindowHandle);
                // Each value is divided by the window's DPI scale and truncated to an int. For
                // example, a width of 3840 at scale 2 becomes 1920.
                return new Rect((int)(screenSize.Left / scale.DpiScaleX), (int)(screenSize.Top / scale.DpiScaleY), (int)((screenSize.Width) / scale.DpiScaleX), (int)(screenSize.Height / scale.DpiScaleY));
            }
            return new Rect(screenSize);
        }

        public void ScrollToSelection()
        {
            if (VMThumbnailPane.ThumbListView != null)
            {
                // The scroll is queued on the UI thread and uses the pane's current selected
                // thumbnail.
                _parentWindow?.ForceOnUILow(() => VMThumbnailPane?.ScrollThumbIntoView(VMThumbnailPane.SelectedThumbnail));
            }
        }

        private void ShowNormalModeNavigation()
        {
            ShowBottomNavBar = true;
            BottomNavBarHeight = ConstantsClm.BOTTOM_NAV_BAR_HEIGHT;
        }

        private void ShowPresentModeNavigation()
        {
            // With isPresKioskMode false, the bottom bar is shown and its height is set to 0. The
            // windowed and normal height constants are used only in the other branch.
            bool isPresKioskMode = false;
            ShowBottomNavBar = !isPresKioskMode;
            BottomNavBarHeight = isPresKioskMode
                ? (IsSlideshowWindowed ? ConstantsClm.BOTTOM_NAV_BAR_HEIGHT_WINDOWED_SLIDESHOW : ConstantsClm.BOTTOM_NAV_BAR_HEIGHT)
                : 0;
        }
    }
}
