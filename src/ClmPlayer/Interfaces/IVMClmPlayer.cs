/*
 * Specifies the player view model a window binds to. It covers the current presentation and an
 * edit rollback copy, window size limits and view state, and flags for present, edit,
 * find-presentation, toolbar and title editing. It also covers modal and popup visibility and the
 * presenter-view, navigation and content-viewer objects it hands out. Operations cover activating,
 * presenting, closing with an unsaved-changes check, blurring, sharing and data refresh. Events
 * let listeners react to find-presentation requests, the end of present mode, navigation actions
 * and selector flyouts closing.
 */
using ClmPlayer.View.Controls;
using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media;
using GalaSoft.MvvmLight.Command;
using Tortenex.CrmDesktop.Common.Interfaces;
using ClmPlayer.Utils;

namespace ClmPlayer.Interfaces;

public interface IVMClmPlayer
{
    #region methods
    public void CleanUp();
    #endregion methods

    #region properties
    public LogicalPresentation Pres { get; }
    public LogicalPresentation EditRollbackPres { get; }

    public Tortenex.CrmDesktop.Common.Features.ClmSlideViewMode ClmSlideViewMode { get; }
    public ClmPresentState PresentMode { get; }
    /// <summary>
    /// Settable by callers, unlike PresentMode and ClmSlideViewMode above.
    /// </summary>
    public ClmPlayerWindowState CurrentViewState { get; set; }
    public string Title { get; }

    public double MinWidth { get; }
    public double MinHeight { get; }
    public double MaxHeight { get; }

    public ResizeMode ResizeMode { get; }
    public ClmBorderStyles BorderStyle { get; }
    public bool IsMaximizeButtonEnabled { get; }

    public SharingInEngageStatus SharingThisPresStatus { get; }

    public bool IsPresenting { get; }

    public void CheckActionToolbarState();
    public void ScrollToSelection();

    public bool IsSlideSorterMode { get; }
    public bool AreReactionsAvailable { get; }
    public bool IsMediaUnavailable { get; }

    public bool IsNew { get; }
    public bool HasChanges { get; }

    public bool IsClosePartOfTheFlow { get; set; }
    public bool IsCloseConfirmed { get; }

    public bool IsSlideshowWindowed { get; }

    public bool IsFindPresentationMode { get; set; }
    public bool IsPresentModeFindPresentationMode { get; set; }
    /// <summary>
    /// Get-only, while the two find-presentation flags above can be set from outside.
    /// </summary>
    public bool IsAnyFindPresentationMode { get; }

    public bool IsToolbarOpen { get; set; }
    public bool IsToolbarDisabled { get; set; }
    public bool IsSlideTrayOpen { get; set; }
    public bool InitialSlideSorterMode { get; set; }

    public event RoutedEventHandler OnFindPresentationEvent;
    public event RoutedEventHandler OnFindCurrentPresentationEvent;
    public event RoutedEventHandler OnBeforePresentModeEndEvent;
    /// <summary>
    /// Raised with BeforeProcessNaviActionEventArgs rather than RoutedEventArgs, unlike the three
    /// events above.
    /// </summary>
    public event EventHandler<BeforeProcessNaviActionEventArgs> OnBeforeProcessNaviActionEvent;

    /// <summary>
    /// Both flyout events pass an IList as their argument rather than a custom EventArgs type.
    /// </summary>
    public event EventHandler<IList> CloseProductSelectorFlyoutRequested;
    public event EventHandler<IList> CloseKeywordSelectorFlyoutRequested;

    /// <summary>
    /// fromExternal defaults to false when callers omit it.
    /// </summary>
    public void Activate(bool fromExternal = false);
    public void ShowMediaLibrary();
    /// <summary>
    /// preventMediaLibraryNavigation defaults to false here and in BeforeWindowClosing, so both
    /// calls share the same optional flag.
    /// </summary>
    public void CloseClmPlayer(bool preventMediaLibraryNavigation = false);
    /// <summary>
    /// Asynchronous with a bool result; showCancel defaults to true, while isSaveOptional has no
    /// default and must always be passed.
    /// </summary>
    public Task<bool> CheckForUnsavedChanges(bool isSaveOptional, bool showCancel = true);
    /// <summary>
    /// Takes the sender of the closing event as object and returns a bool to the caller.
    /// </summary>
    public bool BeforeWindowClosing(object sender, bool preventMediaLibraryNavigation = false);

    public void InitSubPres();
    /// <summary>
    /// The Default values keep the current windowed and presenter-view states unless a
    /// caller overrides them.
    /// </summary>
    public Task Present(bool presentInEngage = false, ClmInitialWindowedState newWindowedState = ClmInitialWindowedState.Default, ClmInitialPresenterViewState presenterViewStateOverride = ClmInitialPresenterViewState.Default);
    /// <summary>
    /// Takes the VMThumbnail of a slide instead of the optional flags that Present accepts.
    /// </summary>
    public Task PresentInFullScreen(VMThumbnail slideThumbnailVM);

    public void UpdateWindowState(WindowState windowState);
    public void ClearCLMPlayerBlur(ClmBlurType blurType);
    /// <summary>
    /// isRefreshPresentationEnabled defaults to true; ClearCLMPlayerBlur takes the same ClmBlurType
    /// parameter.
    /// </summary>
    public void DisableCLMPlayerForBlur(ClmBlurType blurType, bool isRefreshPresentationEnabled = true);

    /// <summary>
    /// Shared key messages must be a List, but both presentation sets are IEnumerable, so any
    /// sequence can be supplied for those.
    /// </summary>
    public void UpdateData(List<LogicalKeyMessage> sharedResourceKeyMsgs, IEnumerable<LogicalPresentation> subPresentations, IEnumerable<LogicalPresentation> allPresentations);

    public IKeyMessageTracker GetKeyMessageTracker();

    public WindowBase ParentWindow { get; }
    public WindowBase ReferencingWindow { get; set; } // window that the Media Library needs to refer to after CLM Player closes, to return to that window.
    public VMBottomNavBar VMBottomNavBar { get; }

    public VMClmContentViewer VmClmContentViewer { get; }

    public IEnumerable<LogicalPresentation> AllPresentations { get; set; }

    /// <summary>
    /// Receives the new sharing flag together with a window id passed as IntPtr.
    /// </summary>
    public void OnScreenSharingChanged(bool isSharingScreen, IntPtr windowId);
    public Task<bool> PrepareForRemoteMeetingShare();
    /// <summary>
    /// Returns an ImageSource asynchronously, a type XAML image elements accept directly.
    /// </summary>
    public Task<ImageSource> GetCurrentClmContentCapture();

    #endregion

    public IPresenterView PresenterView { get; }
    public IPresentModeNavigationControls NaviControls { get; }
    /// <summary>
    /// RelayCommand here comes from GalaSoft.MvvmLight.Command, a different type from the
    /// CommunityToolkit RelayCommand used by IVmOverlay.
    /// </summary>
    public RelayCommand ShowAddLabelsWindowCommand { get; }

    public IModalVM ModalVM { get; }
    public bool IsShowingModal { get; }
    public bool IsShowingPrompt { get; }
    public bool IsShowingModalOrPrompt { get; }

    public bool IsTitleEditingInProgress { get; set; }
    public bool IsCustomPresentationNameInvalidPromptOpen { get; }

    /// <summary>
    /// Get-only flags; the only settable title-editing member is IsTitleEditingInProgress.
    /// </summary>
    public bool FinalizeTitleEditingChanges { get; }

    public bool StartTitleEditing { get; }

    public void EnsureFullScreenPopupClosed();
    /// <summary>
    /// PauseViewingSlide is synchronous while ResumeViewingSlide returns a Task, so callers must
    /// await the resume to observe its completion.
    /// </summary>
    public void PauseViewingSlide();
    public Task ResumeViewingSlide();
    public ClmPlayerEditMode EditMode { get; }
    public bool IsNewOrEditMode { get; }
    public bool IsFullScreenPopupOpen { get; }
    public bool NotReadyToPresent { get; }
    public ClmPlayerWindowState LastNormalOrWindowedViewState { get; set; }
    public ClmPlayerWindowState InitialNormalOrWindowedViewState { get; set; }
    public void UpdateReactionsAvailability();
    public void RecordSlideSnapshot();
    /// <summary>
    /// dialogSize defaults to DialogSize.Large, the same default as IPresenterView.ShowError.
    /// </summary>
    public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Large);

    public bool IsShowingAnyPopupInPresentMode { get; }
    public bool IsShowingAnyPopupInPresenterView { get; }
    public bool IsShowingAnyPopupInPresentModeOrPresenterView { get; }
    public bool IsShowingAnyPopup { get; }
}
