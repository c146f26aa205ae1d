namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

/// <summary>
/// This represents the media library root view model.
/// </summary>
public interface IMediaLibraryRootVMCommon : IModalHost
{
    /// <summary>
    /// Returns true if a modal is currently being displayed
    /// </summary>
    bool IsShowingModal { get; }

    /// <summary>
    /// Gets or sets a value indicating whether [IsShowingPrompt].
    /// </summary>
    /// <value>
    /// <c>true</c> if [IsShowingPrompt]; otherwise, <c>false</c>.
    /// </value>
    bool IsShowingPrompt { get; set; }

    /// <summary>
    /// Gets a value indicating whether [IsShowingModalOrPrompt].
    /// </summary>
    /// <value>
    /// <c>true</c> if [IsShowingModalOrPrompt]; otherwise, <c>false</c>.
    /// </value>
	bool IsShowingModalOrPrompt { get; }

    /// <summary>
    /// Checks for and handles  the account selection modal. .
    /// </summary>
    /// <param name="doSwitch">if set to <c>true</c> [do switch].</param>
    /// <returns></returns>
    bool CheckIfShowingAccountSelector(bool doSwitch);

    /// <summary>
    /// Determines whether [Is Account Selector Related Modal].
    /// </summary>
    /// <param name="modalVM">The vm.</param>
    /// <returns>
    ///   <c>true</c> if [IsAccountSelectorRelatedModal]; otherwise, <c>false</c>.
    /// </returns>
    bool IsAccountSelectorRelatedModal(IModalVM modalVM);

    /// <summary>
    /// Raises the all items notification.
    /// </summary>
    void RaiseAllItemsNotification();

    /// <summary>
    /// Navigates to media library.
    /// </summary>
    /// <param name="bringWindowToFront">True to bring window to front</param>
    void NavigateToMediaLibrary(bool bringWindowToFront = false);

    /// <summary>
    /// Indicates whether the window is currently in find presentation mode or not
    /// </summary>
    bool IsFindPresentationMode { get; set; }

    /// <summary>
    /// Indicates whether the window is currently in full screen present mode find presentation mode or not
    /// </summary>
    bool IsPresentModeFindPresentationMode { get; set; }

    /// <summary>
    /// True when either find-presentation mode is on.
    /// </summary>
    bool IsAnyFindPresentationMode => IsFindPresentationMode || IsPresentModeFindPresentationMode;

    /// <summary>
    /// Indicates whether the filter component panel is visible on the Media Library
    /// </summary>
    bool IsFiltersPanelVisible { get; set; }

    /// <summary>
    /// Opens a presentation at the given key message in normal mode.
    /// </summary>
    void OpenPresentationInNormalMode(string presId, string keyMessageId);

    /// <summary>
    /// Opens a presentation at the given key message in full-screen present mode.
    /// </summary>
    void OpenPresentationInPresentMode(string presId, string keyMessageId);

    /// <summary>
    /// Closes full-screen popups; the bool reports the outcome.
    /// </summary>
    bool CloseFullScreenPopups();

    /// <summary>
    /// When screenshots are in progress in the window host, we need to disable main window popups so they don't appear in screenshots
    /// </summary>
    bool AreMainWindowPopupsDisabled { get; set; }
}
