/*
 * Describes the presenter view: availability, single-screen and open state, opening from an
 * initial state and closing, and swapping screens. It also brings itself to front and hosts
 * popups, modals, errors and prompts. It exposes its window view model, the slideshow mirror
 * source, the next-slide viewer, and screen-swap progress as both a flag and an observable.
 */
using ClmPlayer.View.Controls;
using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;

namespace ClmPlayer.Utils;

public interface IPresenterView
{
    bool IsAvailable { get; }
    bool IsSingleScreen { get; }
    bool IsOpen { get; }
    bool AreSlideshowActionsDisabled { get; }

    IAttendeeSlideViewNavigation AttendeeViewSlideNavigation { get; }

    bool IsActive { get; set; }

    void BringToFront();

    /// <summary>
    /// Opening takes a ClmInitialPresenterViewState and reports the outcome as a bool.
    /// </summary>
    bool Open(ClmInitialPresenterViewState initialState);

    void Close();

    void SwapScreens();

    IVMPresenterWindow PresenterViewVM { get; }
    ISlideshowMirrorSource SlideshowMirrorSource { get; }
    VMClmContentViewer NextSlideClmContentViewerVM { get; }

    void OpenPopup(Popup contextMenu);

    Task<ExecResult> ShowModal(IModalVM modalVM);

    void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Large);

    /// <summary>
    /// ShowPrompt returns Task&lt;bool&gt;, while ShowError returns void and ShowModal returns
    /// Task&lt;ExecResult&gt;.
    /// </summary>
    Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Large);

    bool IsAnyPopupOpen { get; }
    /// <summary>
    /// windowCursorPos is an out parameter, so it is assigned on every normal return whatever the
    /// bool result.
    /// </summary>
    bool GetSourceCursorPos(out Point windowCursorPos);
    /// <summary>
    /// carryoverNormalViewWindowState defaults to null when omitted.
    /// </summary>
    void ManageSlideshowWindowState(bool isPresenterViewOpening, NormalViewWindowState carryoverNormalViewWindowState = null);
    bool IsVirtualCursorOpenOnSingleScreen { get; }
    /// <summary>
    /// IObservable&lt;bool&gt; lets subscribers follow changes that IsScreenSwapInProgress only
    /// reports as a current value.
    /// </summary>
    IObservable<bool> IsScreenSwapInProgressObservable { get; }
    public bool IsScreenSwapInProgress { get; }
    public PresenterViewCarryoverProperties CarryoverState { get; }
    void CleanUp();
}
