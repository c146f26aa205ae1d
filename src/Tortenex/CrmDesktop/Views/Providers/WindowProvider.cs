/*
 * Keeps a registry of the app's windows keyed by each detail's WindowDetailId, holding every
 * window through a weak reference so a collected window can later be dropped, and builds and shows
 * WinUI content dialogs over those windows. Registration, lookup, hiding, activation and snapshot
 * restore all work on two dictionaries under one lock object, and a cleanup pass after each
 * registration or removal deletes entries whose window is gone. Prompts take one of two paths:
 * shown directly with ContentDialog.ShowAsync on a XamlRoot, or hosted in a separate DialogWindow
 * that is registered as a Dialog window, awaited, then closed and unregistered. Both paths share
 * the field that tracks the active dialog. Most of the named prompts build a UserPromptInfo from
 * catalogued or localized text and pass it to ShowDialogAsync.
 */
using System.Runtime.CompilerServices;
using Tortenex.CrmDesktop.Common.Attributes;
using Tortenex.CrmDesktop.Common.Enums;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Ui.WindowsFunctions;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Utils;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Interfaces;
using WinRT;
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core.VMCommon;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Utils;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Metadata;
using Tortenex.CrmDesktop.Common.Constants.Data;
using Tortenex.CrmDesktop.Common.Interfaces.Core.DataManager;
using Tortenex.CrmDesktop.Common.Utilities.DisplayTrigger;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core.ContentModule.VMModels;
using Tortenex.CrmDesktop.Views.Extensions;

namespace Tortenex.CrmDesktop.Views.Providers
{
    /// <summary>
    /// Acts as window registry, window service and dialog service at once; all three interfaces
    /// share the same dictionaries, root type and active-dialog field.
    /// </summary>
    public class WindowProvider :
        ReactiveUI.ReactiveObject,
        ICrmWindowProvider,
        IWindowService,
        IDialogService
    {
        /// <summary>
        /// Written into every created dialog's ContentDialogMinHeight resource, so a dialog with a
        /// short message still gets at least this height.
        /// </summary>
        private const int MinimumDialogHeight = 130;
        /// <summary>
        /// Raised with Interlocked on each snapshot; RestoreVisibleSnapshot acts only for the
        /// latest id, so an older id returns false once a newer snapshot has replaced the list.
        /// </summary>
        private int _VisibleSnapshotId;
        public string ProductName { get; set; }
        /// <summary>
        /// Operation of the last optional-update dialog, kept so CloseOptionalUpdateDialog can
        /// cancel it; ShowOptionalUpdateDialog requests that cancel before storing a new one.
        /// </summary>
        IAsyncOperation<ContentDialogResult> _optionUpdateOperation;

        /// <summary>
        /// Button styles read from application resources by CreateContentDialog; they stay null
        /// when the resource is absent or is not a Style.
        /// </summary>
        Style _appBlueButtonStyle;
        Style _appRedButtonStyle;
        /// <summary>
        /// Set after the first CreateContentDialog call whether or not the styles were found, so
        /// the lookup happens once per provider.
        /// </summary>
        private bool _hasLookedUpStyle;

        /// <summary>
        /// The dialog currently up on either path; read by IsShowingModal and
        /// HasActiveContentDialog, and cleared by the dialog's Closing handler, by
        /// HideActiveContentDialog, or when a hosted prompt finishes.
        /// </summary>
        private ContentDialog _activeDialog;

        #region Helper Properties

        private IMessageService MessageService { get; }
        private ILocalizationService LocalizationService { get; }
        private ILogWrapper Logger { get; }

        /// <summary>
        /// Operation returned by the last ShowAsync in ShowContentDialogAsync; the no-wait branch
        /// there cancels or closes it according to its status.
        /// </summary>
        IAsyncOperation<ContentDialogResult> _contentDialogInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Details and windows live in two dictionaries under the same id; Register adds to both
        /// and Remove deletes from both.
        /// </summary>
        private Dictionary<int, WindowDetail> WindowDetails { get; } = new();
        /// <summary>
        /// Weak references let a registered window be garbage-collected; CleanReferences then
        /// removes its id from both dictionaries.
        /// </summary>
        private Dictionary<int, WeakReference<WindowBase>> Windows { get; } = new();

        /// <summary>
        /// Details of the windows that were visible at the last TakeSnapshotOfVisibleWindows;
        /// cleared and refilled on each snapshot.
        /// </summary>
        private readonly List<WindowDetail> _VisibleSnapshot = new();
        /// <summary>
        /// Guards the dictionaries, the snapshot list and _activeDialog where taken; Monitor locks
        /// are reentrant, so the nested calls below that lock again on the same thread do not
        /// deadlock.
        /// </summary>
        private readonly object _LockObj = new();
        /// <summary>
        /// The type that AppWindowType.Root resolves to in TryGetWindow; Login until SetRootZone
        /// changes it.
        /// </summary>
        private AppWindowType _rootType = AppWindowType.Login;
        private readonly DialogSizeCalculator _dialogSizeCalculator = new();

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Creates a new UI service.
        /// </summary>
        public WindowProvider(ILogWrapper logger, IMessageService messageService)
        {
            // Logger and message service are injected and null-checked, while the localization
            // service comes from the global service locator, so it must be registered there before
            // this provider is created.
            Logger = logger.ThrowIfNull();
            MessageService = messageService.ThrowIfNull();
            LocalizationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILocalizationService>();
        }
        #endregion // Constructors

        #region Windows

        /// <summary>
        /// Non-singleton registration with no flow; CreatePromptWindow uses it for each hosted
        /// prompt window.
        /// </summary>
        public IWindowDetail Register(AppWindowType appWindowType, WindowBase window)
        {
            return Register(appWindowType, window, false);
        }

        /// <summary>
        /// Registers a window to a given window type
        /// If the window is a singleton, any previous instance of a window for that type
        /// is removed from the system.
        /// </summary>
        public IWindowDetail Register(AppWindowType appWindowType, WindowBase window, bool isSingleton, AppWindowFlow appWindowFlow = AppWindowFlow.None)
        {
            // The new detail's WindowDetailId becomes the key in both dictionaries.
            WindowDetail result = new WindowDetail(appWindowType, isSingleton, appWindowFlow);
            lock (_LockObj)
            {
                // if it's a singleton...
                if (isSingleton)
                {
                    // find an existing instance to the same type and remove it from the system
                    var oldWindow = WindowDetails.Values.FirstOrDefault(x => x.IsSingleton && x.AppWindowType == appWindowType);
                    // Only an earlier entry that was also registered as a singleton of the same
                    // type is replaced; non-singleton windows of that type stay registered.
                    if (oldWindow != null)
                    {
                        // Removes only the old entries from both dictionaries; the old window
                        // object itself is not closed or hidden here.
                        Remove(oldWindow);
                    }
                }

                // add the new window detail object
                WindowDetails.Add(result.WindowDetailId, result);
                // Dictionary.Add throws on an existing key, so each WindowDetailId must not
                // already be registered.
                Windows.Add(result.WindowDetailId, new WeakReference<WindowBase>(window));

                // clean out any windows that have expired.
                CleanReferences();
            }

            return result;
        }
        public WindowOperationResult ShowExclusively(AppWindowType appWindowType, bool bringToFront = true)
        {
            // With several windows of this type, the first detail in dictionary order wins; with
            // none, -1 is passed and the id overload returns Failed unless some detail has id -1.
            var windowId = WindowDetails.Values.FirstOrDefault(x => x.AppWindowType == appWindowType)?.WindowDetailId;
            return ShowExclusively(windowId ?? -1, bringToFront);
        }

        public WindowOperationResult ShowExclusively(int windowDetailId, bool bringToFront = true)
        {
            var result = WindowOperationResult.Failed;
            if (WindowDetails.ContainsKey(windowDetailId))
            {
                // The hides are handed to the dispatcher helper, while FullyActivate below runs on
                // the calling thread.
                HideAllWindowsExcept(windowDetailId);
                // Returns Failed when the window has been collected even though its detail is
                // still registered.
                result = FullyActivate(windowDetailId, bringToFront: bringToFront);
            }

            return result;
        }

        /// <summary>
        /// Brings the root application window to the front.
        /// </summary>
        public WindowOperationResult BringRootToFront()
        {
            // Passes _rootType itself; TryGetWindow would map Root to the same type.
            return BringToFront(_rootType);
        }

        /// <summary>
        /// Bring a window for app window type to the front.
        /// </summary>
        /// <param name="appWindowType">Type of the app window.</param>
        public WindowOperationResult BringToFront(AppWindowType appWindowType, bool fromExternal = false)
        {
            var result = WindowOperationResult.Failed;
            if (TryGetWindow(appWindowType, out var win))
            {
                // fromExternal only chooses which of the window's two bring-to-front methods is
                // called; Failed is returned when no live window of the type exists.
                if (fromExternal)
                {
                    win.BringToFrontFromExternal();
                }
                else
                {
                    win.BringToFront();
                }
                result = WindowOperationResult.Completed;
            }
            return result;
        }

        /// <summary>
        /// Bring a window for app window type to the front.
        /// </summary>
        /// <param name="windowDetail">details of the window.</param>
        private WindowOperationResult BringToFront(IWindowDetail windowDetail)
        {
            var result = WindowOperationResult.Failed;
            if (TryGetWindow(windowDetail, out var win))
            {
                win.BringToFront();
                result = WindowOperationResult.Completed;
            }
            return result;
        }

        /// <summary>
        /// Show the window by application window type
        /// </summary>
        /// <param name="appWindowType">Type of the application window.</param>
        public WindowOperationResult Show(AppWindowType appWindowType)
        {
            var result = WindowOperationResult.Failed;
            if (TryGetWindow(appWindowType, out var win))
            {
                // Activation is handed to the dispatcher helper, so Completed means the window was
                // found, not that it is already active.
                DispatcherHelper.CheckBeginInvokeOnUi(win.Activate);
                result = WindowOperationResult.Completed;
            }
            return result;
        }

        /// <summary>
        /// Hide the window by windows application type
        /// </summary>
        /// <param name="appWindowType">type of window</param>
        public WindowOperationResult Hide(AppWindowType appWindowType)
        {
            var result = WindowOperationResult.Failed;
            if(TryGetWindow(appWindowType, out var window))
            {
                // As in Show, Completed only means the window was found and the hide was handed to
                // the dispatcher helper.
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    window.Hide();
                });
                result = WindowOperationResult.Completed;
            }
            return result;
        }

        /// <summary>
        /// Removes a window from the system (if it exists)
        /// </summary>
        private WindowOperationResult Remove(int windowDetailId)
        {
            var result = WindowOperationResult.Failed;
            lock(_LockObj)
            {
                // An unknown id yields Failed; a known one is passed to the detail overload, which
                // takes the same lock again.
                if(WindowDetails.ContainsKey(windowDetailId))
                {
                    result = Remove(WindowDetails[windowDetailId]);
                }
            }
            return result;
        }

        /// <summary>
        /// Removes a window from the system (if it exists)
        /// </summary>
        private WindowOperationResult Remove(IWindowDetail windowDetail)
        {
            var result = WindowOperationResult.Failed;
            lock (_LockObj)
            {
               // Each dictionary is checked on its own, so Completed is returned if either one
               // held the id.
               if(Windows.ContainsKey(windowDetail.WindowDetailId))
               {
                   Windows.Remove(windowDetail.WindowDetailId);
                   result = WindowOperationResult.Completed;
               }

               if (WindowDetails.ContainsKey(windowDetail.WindowDetailId))
               {
                   WindowDetails.Remove(windowDetail.WindowDetailId);
                   result = WindowOperationResult.Completed;
               }
             
               // CleanReferences may call Remove(int) for other collected windows; the reentrant
               // lock allows it, and this id is already gone so it is not processed again.
               CleanReferences();
            }
            return result;
        }

        /// <summary>
        /// Hides all windows, excluding ones that are provided as parameters.
        /// </summary>
        private void HideAllWindowsExcept(params int[] exceptionIds)
        {
            IEnumerable<WindowBase> windows = null;
            // Windows are gathered into a list under the lock and hidden after the lock is
            // released, so the UI work never runs while the lock is held.
            lock (_LockObj)
            {
                // get all the window ids that are NOT in the excpetion id list
                windows = GetAllWindows(exceptionIds: exceptionIds);
            }

            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                //hide all of these windows.
                foreach (var win in windows)
                {
                    win.Hide();
                }
            });
        }

        /// <summary>
        /// Gets all windows from the windows list, except the ones provided.
        /// </summary>
        private List<WindowBase> GetAllWindows(params int[] exceptionIds)
        {
            List<WindowBase> result = new List<WindowBase>();

            lock (_LockObj)
            {
                // get all the window ids that are NOT in the excpetion id list
                var ids = this.Windows.Keys.Except(exceptionIds);

                // Every key not among exceptionIds, so an empty list means all registered windows;
                // collected windows are skipped here but not removed.
                foreach (var id in ids)
                {
                    if(Windows[id].TryGetTarget(out var targetWindow))
                    {
                        result.Add(targetWindow);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Calls the activate and brings it to the front.
        /// </summary>
        private WindowOperationResult FullyActivate(int windowDetailId, AppZone appZone = AppZone.PopUp, bool bringToFront = true)
        {
            var result = WindowOperationResult.Failed;
            // The detail check runs outside the lock and the window check inside it; Activate and
            // BringToFront are called directly on the calling thread, unlike Show, which
            // dispatches.
            if (WindowDetails.ContainsKey(windowDetailId))
            {
                lock (_LockObj)
                {
                    if (Windows.ContainsKey(windowDetailId) && Windows[windowDetailId].TryGetTarget(out var win))
                    {
                        win.Activate();
                        if (bringToFront)
                        {
                            win.BringToFront();
                        }
                        result = WindowOperationResult.Completed;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clears out any windows that has had their references lost.
        /// </summary>
        private void CleanReferences()
        {
            lock (_LockObj)
            {
                // Keys are copied first because Remove changes the dictionary, and changing it
                // while enumerating its live key collection would throw.
                var windowIds = Windows.Keys.ToList();
                foreach (var id in windowIds)
                {
                    // An entry is dropped only when its weak reference yields no window;
                    // TryGetValue skips ids that a nested Remove has already deleted during this
                    // loop.
                    if (Windows.TryGetValue(id, out var weakRef) && !weakRef.TryGetTarget(out var target))
                    {
                        Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the root window for the application.
        /// </summary>
        public void SetRootZone(AppWindowType appWindowType)
        {
            // Changes only which registered type Root resolves to; no window is shown or moved.
            _rootType = appWindowType;
        }

        /// <summary>
        /// Tries to get a specific window by appWindowType provided.
        /// </summary>
        private bool TryGetWindow(AppWindowType appWindowType, out WindowBase window)
        {
            // Root (and its names Primary and Main) is the window SetRootZone set as the root.
            if (appWindowType == AppWindowType.Root)
            {
                appWindowType = _rootType;
            }
            var result = false;
            lock (_LockObj)
            {
                // first get the winddow detail that matches the appwindow type
                var windowDetail = WindowDetails.Values.FirstOrDefault(x => x.AppWindowType == appWindowType);
                // When no detail has this type, windowDetail is null and the overload below
                // returns false.
                result = TryGetWindow(windowDetail, out window);
            }
            return result;
        }

        private bool TryGetWindow(IWindowDetail windowDetail, out WindowBase window)
        {
            var result = false;
            lock (_LockObj)
            {
                // True only when the detail is non-null, its id is still registered and the window
                // is still alive; in every other case window is set to null.
                if (windowDetail != null && this.Windows.ContainsKey(windowDetail.WindowDetailId) && this.Windows[windowDetail.WindowDetailId].TryGetTarget(out window))
                {
                    result = true;
                }
                else
                {
                    window = null;
                }
            }
            return result;
        }

        private WindowBase GetWindow(AppWindowType appWindowType)
        {
            // The bool result is ignored, so a failed lookup returns null.
            TryGetWindow(appWindowType, out var window);
            return window;
        }

        private WindowBase GetWindow(IWindowDetail windowDetail)
        {
            TryGetWindow(windowDetail, out var window);
            return window;
        }

        /// <summary>
        /// Hides all the windows currently in the system.
        /// </summary>
        public void HideAllWindows()
        {
            // With no exception ids, every registered live window is hidden, the root included.
            HideAllWindowsExcept();
        }

        /// <summary>
        /// Take a snapshot of the visible windows in the system
        /// </summary>
        public int TakeSnapshotOfVisibleWindows()
        {
            // Incremented before the lock; a later snapshot overwrites the list, and this id
            // becomes stale.
            int windowSnapshotId = Interlocked.Increment(ref _VisibleSnapshotId);
            lock(_LockObj)
            {
                _VisibleSnapshot.Clear();
                foreach (var window in WindowDetails.Values)
                {
                    // Only windows that are still alive and report Visible are recorded; details
                    // are stored rather than windows, so the restore looks each one up again.
                    if(TryGetWindow(window, out var win))
                    {
                        if (win.Visible)
                        {
                            _VisibleSnapshot.Add(window);
                        }
                    }

                }
            }
            return windowSnapshotId;
        }

        /// <summary>
        /// Restores the visible snapshot of the windows in the system.
        /// </summary>
        public bool RestoreVisibleSnapshot(int snapshotId)
        {
            bool result = false;
            lock (_LockObj)
            {
                // A stale id activates nothing and returns false. For the current id, windows
                // removed or collected since the snapshot are skipped, yet the result is still
                // true.
                if(_VisibleSnapshotId == snapshotId)
                {
                    foreach( var windowDetail in _VisibleSnapshot )
                    {
                        if(TryGetWindow(windowDetail, out var win))
                        {
                            // Only snapshot windows are activated, on the calling thread and
                            // inside the lock; windows outside the snapshot are left as they are.
                            win.Activate();
                        }
                    }
                    result = true;
                }
            }
            return result;
        }

        private WindowBase GetRootWindow(AppWindowType rootType = AppWindowType.Root)
        {
            // The default Root resolves to _rootType; null when no live window of that type is
            // registered.
            var result = TryGetWindow(rootType, out var window);
            return result ? window : null;
        }

        private bool IsShowingModal()
        {
            lock (_LockObj)
            {
                // A modal counts as showing while _activeDialog is set by either dialog path.
                return _activeDialog is not null;
            }
        }

        public IList<WindowBase> GetWindowsOfType(Type windowType)
        {
            var results = new List<WindowBase>();
            // Compares the exact runtime type, so subclasses of windowType do not match; collected
            // windows are skipped.
            foreach (var item in Windows.Values)
            {
                WindowBase win = null;
                if (item.TryGetTarget(out win) && win.GetType() == windowType)
                {
                    results.Add(win);
                }
            }
            return results;
        }
        #endregion

        #region Dialog and MessageBox
        public async Task<ContentDialogResult> ShowErrorMessage(string message, WindowBase parentWindow)
        {
            // Title and button text come from the common message catalog, each key passed with a
            // default text; the prompt is hosted in a DialogWindow owned by parentWindow.
            return await ShowUserPromptWindow(new UserPromptInfo(MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error"),
                message,
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK")), parentWindow);
        }

        public async Task<ContentDialogResult> ShowErrorMessage(string message)
        {
            // Same prompt, owned by the window of type _rootType through the public
            // ShowUserPromptWindow overload.
            return await ShowUserPromptWindow(new UserPromptInfo(MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error"),
                message,
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK")));
        }

        /// <summary>
        /// Shows a prompt dialog in the root window.
        /// </summary>
        public async Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, bool userAction = false, IObservable<bool> closeOnObservable = null)
        {
            // Shows on the root window's XamlRoot directly rather than in a separate DialogWindow.
            return await ShowDialogManual(userPromptInfo, userAction, closeOnObservable);
        }

        public async Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, DialogSize dialogSize = DialogSize.Medium)
        {
            // The supplied XamlRoot hosts the dialog, and dialogSize sets both its minimum and
            // maximum width.
            return await ShowDialogManual(userPromptInfo, xamlRoot, dialogSize: dialogSize);
        }

        public async Task<ContentDialogResult> ShowDialogAsync(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, IObservable<bool> closeOnObservable)
        {
            return await ShowDialogManual(userPromptInfo, xamlRoot, closeOnObservable);
        }

        public void HideActiveContentDialog()
        {
            lock (_LockObj)
            {
                // Does nothing when no dialog is active; otherwise hides the tracked dialog and
                // forgets it.
                _activeDialog?.Hide();
                _activeDialog = null;
            }
        }
        public bool HasActiveContentDialog()
        {
            return _activeDialog is not null;
        }

        private IAsyncOperation<ContentDialogResult> ShowDialogManual(UserPromptInfo userPromptInfo, bool userAction = false, IObservable<bool> closeOnObservable = null)
        {
            // Built like every other dialog, then attached to the root window's XamlRoot.
            ContentDialog dialog = CreateContentDialog(userPromptInfo);

            // show it in the root window
            var root = GetRootWindow();
            // When userAction is false, the root window is brought forward before the dialog
            // appears; when it is true, the root is left where it is.
            if(!userAction)
            {
                root.BringToFront();
            }
            dialog.XamlRoot = root.XamlRoot;

            // Passing true makes ShowContentDialogAsync hide any dialog still tracked as active
            // before this one is shown.
            return ShowContentDialogAsync(dialog, true, closeOnObservable);
        }

        private IAsyncOperation<ContentDialogResult> ShowDialogManual(UserPromptInfo userPromptInfo, XamlRoot xamlRoot, IObservable<bool> closeOnObservable = null, DialogSize dialogSize = DialogSize.Medium)
        {
            ContentDialog dialog = CreateContentDialog(userPromptInfo);

            dialog.XamlRoot = xamlRoot;

            // set the maximum and minimum width
            var width = _dialogSizeCalculator.GetSize(dialogSize).Width;
            // Both resources take the width that DialogSizeCalculator gives for dialogSize, which
            // pins the dialog to exactly that width.
            dialog.Resources["ContentDialogMaxWidth"] = width;
            dialog.Resources["ContentDialogMinWidth"] = width;

            return ShowContentDialogAsync(dialog, true, closeOnObservable);
        }

        private ContentDialog CreateContentDialog(UserPromptInfo userPromptInfo)
        {
            // Resources are read only on the first call; the pattern match also rejects any
            // resource under that key that is not a Style.
            if (!_hasLookedUpStyle && Application.Current.Resources.TryGetValue("AppBlueButton", out var btnStyle1) && btnStyle1 is Style wb1)
            {
                _appBlueButtonStyle = wb1;
            }

            if (!_hasLookedUpStyle && Application.Current.Resources.TryGetValue("AppRedButton", out var btnStyle2) && btnStyle2 is Style wb2)
            {
                _appRedButtonStyle = wb2;
            }

            // Set even when a lookup failed, so a missing style stays missing for the life of this
            // provider.
            _hasLookedUpStyle = true;

            var dialog = new ContentDialog()
            {
                Title = userPromptInfo.Title,
                CloseButtonText = userPromptInfo.CloseButtonText,
            };

            // Set in the dialog's own resources, so the minimum height applies to this dialog
            // only.
            dialog.Resources["ContentDialogMinHeight"] = MinimumDialogHeight;

            // Message and CustomContent are exclusive: setting both throws, an empty message
            // counts as unset, and with neither set the dialog has no content.
            if (!string.IsNullOrEmpty(userPromptInfo.Message) && userPromptInfo.CustomContent != null)
            {
                throw new InvalidOperationException("Either Message or CustomContent should be provided, but not both.");
            }
            else if (!string.IsNullOrEmpty(userPromptInfo.Message))
            {
                dialog.Content = userPromptInfo.Message;
            }
            else if (userPromptInfo.CustomContent != null)
            {
                dialog.Content = userPromptInfo.CustomContent;
            }

            // Each command is copied only when present, and its parameter goes with it.
            if (userPromptInfo.CloseButtonCommand != null)
            {
                dialog.CloseButtonCommand = userPromptInfo.CloseButtonCommand;
                dialog.CloseButtonCommandParameter = userPromptInfo.CloseButtonCommandParameter;
            }

            dialog.IsPrimaryButtonEnabled = userPromptInfo.IsPrimaryButtonEnabled;
            if (dialog.IsPrimaryButtonEnabled)
            {
                // The primary text falls back to the catalogued OK text when none is given; the
                // secondary button gets no default text.
                dialog.PrimaryButtonText =
                    userPromptInfo.PrimaryButtonText ?? MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");

                if (userPromptInfo.PrimaryButtonCommand != null)
                {
                    dialog.PrimaryButtonCommand = userPromptInfo.PrimaryButtonCommand;
                    dialog.PrimaryButtonCommandParameter = userPromptInfo.PrimaryButtonCommandParamter;
                }
            }

            dialog.IsSecondaryButtonEnabled = userPromptInfo.IsSecondaryButtonEnabled;
            if (dialog.IsSecondaryButtonEnabled)
            {
                dialog.SecondaryButtonText = userPromptInfo.SecondaryButtonText;

                if (userPromptInfo.SecondaryButtonCommand != null)
                {
                    dialog.SecondaryButtonCommand = userPromptInfo.SecondaryButtonCommand;
                    dialog.SecondaryButtonCommandParameter = userPromptInfo.SecondaryButtonCommandParamter;
                }
            }

            // All button styling is skipped when the blue style was not found. With a primary
            // button, that button gets the red or blue style according to IsPrimaryButtonRed;
            // without one, the close button is styled blue.
            if (_appBlueButtonStyle != null)
            {
                if (dialog.IsPrimaryButtonEnabled)
                {
                    dialog.PrimaryButtonStyle = userPromptInfo.IsPrimaryButtonRed ? _appRedButtonStyle : _appBlueButtonStyle;
                }
                else
                {
                    dialog.CloseButtonStyle = _appBlueButtonStyle;
                }
            }

            return dialog;
        }

        /// <summary>
        /// Shows a User prompt window.
        /// </summary>
        public Task<ContentDialogResult> ShowUserPromptWindow(UserPromptInfo userPromptInfo, DialogSize dialogSize = DialogSize.Medium, Func<Task> waitingAction = null)
        {
            // Hosts the prompt in a DialogWindow owned by the root window; waitingAction becomes
            // the task whose completion closes the prompt.
            return ShowUserPromptWindow(userPromptInfo, GetRootWindow(_rootType), dialogSize, waitingAction);
        }

        public Task<ContentDialogResult> ShowUserPromptWindowDeprecated(UserPromptInfo userPromptInfo, Microsoft.UI.Xaml.Window parentWindow, DialogSize dialogSize = DialogSize.Medium)
        {
            // A parentWindow that is not a WindowBase becomes null and is passed on as the owner.
            return ShowUserPromptWindow(userPromptInfo, parentWindow as WindowBase, dialogSize);
        }

        private async Task<ContentDialogResult> ShowUserPromptWindow(UserPromptInfo userPromptInfo, WindowBase parentWindow, DialogSize dialogSize = DialogSize.Medium, Func<Task> closeOnObservable = null)
        {
            // Stays None if the registered prompt window cannot be retrieved as a DialogWindow.
            var result = ContentDialogResult.None;

            var contentDialog = CreateContentDialog(userPromptInfo);

            // The owner is brought forward before the prompt opens and again after it closes, so
            // it is in front once the prompt is gone.
            parentWindow?.BringToFront();

            IWindowDetail promptWindowDetail  = CreatePromptWindow(parentWindow, contentDialog, dialogSize, closeOnObservable);

            // A parent whose DataContext implements IMediaLibraryRootVMCommon has IsShowingPrompt
            // set while the prompt is up; it is reset only on the branch where the prompt was
            // actually shown.
            var mediaLibraryWindow = parentWindow?.DataContext as IMediaLibraryRootVMCommon;
            if (mediaLibraryWindow != null)
                mediaLibraryWindow.IsShowingPrompt = true;

            lock (_LockObj)
            {
                // Recording the hosted dialog as active lets HideActiveContentDialog and
                // IsShowingModal see it too.
                _activeDialog = contentDialog;
            }

            var promptWindow = GetWindow(promptWindowDetail);
            if (promptWindow is DialogWindow dialogWindow)
            {
                // The window is shown before the dialog is placed in it; once the await returns
                // the chosen button, the window is closed and unregistered.
                dialogWindow.Show();

                result = await dialogWindow.ShowContentDialog(contentDialog); // shows the modal
                dialogWindow.Close();
                Remove(promptWindowDetail);

                if (mediaLibraryWindow != null)
                    mediaLibraryWindow.IsShowingPrompt = false;
            }

            lock (_LockObj)
            {
                // Cleared only if this dialog is still the one tracked, so a dialog shown in the
                // meantime through the other path stays tracked.
                if (_activeDialog == contentDialog)
                {
                    _activeDialog = null;
                }
            }

            parentWindow?.BringToFront();
            return result;
        }

        private IWindowDetail CreatePromptWindow(WindowBase owner, ContentDialog contentDialog, DialogSize dialogSize = DialogSize.Medium, Func<Task> closeOnObservable = null)
        {
            // Each prompt gets its own DialogWindow, sized from dialogSize, centred over its owner
            // and registered as a non-singleton Dialog, so several can exist at once.
            var retVal = new DialogWindow(owner);
            retVal.SetSize(dialogSize);
            retVal.CenterOwner(owner);

            var windowDetail = Register(AppWindowType.Dialog, retVal);

            if (closeOnObservable != null)
            {
                // The wait runs on the thread pool; when the supplied task ends, the close, the
                // close command and the unregistering are marshalled back to the UI thread.
                Task.Run(async () =>
                {
                    try
                    {
                        await closeOnObservable();
                        await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                        {
                            retVal.Close();
                            // The close command runs with a null parameter, not with
                            // CloseButtonCommandParameter.
                            contentDialog?.CloseButtonCommand?.Execute(null);
                            // Uses Remove(int); if the prompt has already finished and removed
                            // itself, this returns Failed and changes nothing.
                            Remove(windowDetail.WindowDetailId);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Exceptions that reach this catch are logged and not rethrown, because
                        // nothing awaits this task.
                        Logger.Error(ex);
                    }
                });
            }

            return windowDetail;
        }
        #endregion

        #region Source Specific Dialogs

        public void ShowOpenErrorDialog(CreateEditErrorType errorType, string parameter)
        {
            // Resolves an IMessageService from the service locator instead of using the injected
            // one.
            IMessageService messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>();

            string title = string.Empty;
            string message = string.Empty;

            string OKLabel = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");

            // MissingData and Locked format parameter into both title and message;
            // InsufficientAccess ignores it, and any other value leaves both empty. Example with
            // the default texts: MissingData with "Call" gives the title "Call Not Found".
            switch (errorType)
            {
                case CreateEditErrorType.MissingData:
                    string messageTitle = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_MISSING_DATA,
                        MessageCatalogConstants.MSG_CAT_COMMON, "{0} Not Found");
                    title = String.Format(messageTitle, parameter);

                    string messageText = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_MISSING_DATA_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_COMMON, "The {0} you requested is not available. The app is syncing with the online database to ensure you have the most recent data. Please try again in a few minutes.");
                    message = String.Format(messageText, parameter);
                    break;
                case CreateEditErrorType.Locked:
                    string errorTitle = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_LOCKED_CALL,
                        MessageCatalogConstants.MSG_CAT_COMMON, "{0} Locked");
                    title = String.Format(errorTitle, parameter);

                    string lockMessageText = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_LOCKED_CALL_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_COMMON, "The {0} you requested is locked. The app is syncing with the online database to ensure you have the most recent data. If you unlocked the {0}, please try again in a few minutes.");
                    message = String.Format(lockMessageText, parameter);
                    break;
                case CreateEditErrorType.InsufficientAccess:
                    title = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_INSUFFICIENT_PRIVILEGES,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Insufficient Access");
                    message = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_INSUFFICIENT_PRIVILEGES,
                        MessageCatalogConstants.MSG_CAT_COMMON, "You do not have the level of access necessary to perform the operation you requested. Please contact the owner of the record or your administrator if access is necessary.");
                    break;
            }
            // The prompt is started from the UI thread and not awaited, so its result is
            // discarded.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                _ = ShowUserPromptWindow(new UserPromptInfo(title, message, OKLabel), DialogSize.Auto);
            });
        }
        #endregion // Source Specific Dialogs

        #region ContentDialog Prompting

        private IAsyncOperation<ContentDialogResult> ShowContentDialogAsync(ContentDialog dialog, bool awaitPreviousDialog, IObservable<bool> closeOnObservable = null)
        {
            var dialogWindowRoot = dialog.XamlRoot;

            // Every caller in this class passes awaitPreviousDialog as true, which hides and
            // forgets the tracked dialog at once; the else branch instead acts on the stored
            // ShowAsync operation according to its status.
            if (_activeDialog != null)
            {
                if (awaitPreviousDialog)
                {
                    _activeDialog.Hide();
                    _activeDialog = null;
                }
                else
                {
                    switch (_contentDialogInfo.Status)
                    {
                        case AsyncStatus.Canceled:
                        case AsyncStatus.Error:
                            break;
                        case AsyncStatus.Started:
                            _contentDialogInfo.Cancel();
                            break;
                        case AsyncStatus.Completed:
                            _contentDialogInfo.Close();
                            break;
                        default:
                            break;
                    }
                }
            }
            // Set before ShowAsync, so the new dialog is tracked from the start.
            _activeDialog = dialog;

            IDisposable closeOnObservableSubscription = null;
            if (closeOnObservable != null)
            {
                // Any value from the observable, true or false, hides the dialog on the UI thread
                // and runs its close command with a null parameter.
                closeOnObservableSubscription = closeOnObservable.Subscribe(async _ =>
                {
                    try
                    {
                        await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                        {
                            dialog.Hide();
                            dialog?.CloseButtonCommand?.Execute(null);
                        });
                    }
                    catch (Exception error)
                    {
                        Console.WriteLine(error);
                        throw;
                    }
                });
            }

            TypedEventHandler<ContentDialog, ContentDialogClosingEventArgs> closingHandler = null;
            // Declared before it is assigned so that the lambda can unsubscribe itself; on closing
            // it disposes the observable subscription, detaches itself and clears the
            // active-dialog field.
            closingHandler = (sender, args) =>
            {
                closeOnObservableSubscription?.Dispose();
                if (sender != null)
                {
                    dialog.Closing -= closingHandler;
                    _activeDialog = null;
                }
            };

            dialog.Closing += closingHandler;

            // The ShowAsync operation is both stored and returned; awaiting it gives the pressed
            // button, or None when the dialog is hidden by code.
            _contentDialogInfo = dialog.ShowAsync();
            return _contentDialogInfo;
        }
        #endregion

        #region Optional Updates Prompt

        public async Task<ContentDialogResult> ShowOptionalUpdateDialog()
        {
            // Any earlier optional-update dialog is asked to cancel before a new one is shown.
            CloseOptionalUpdateDialog();
            
            // Shown directly on the root window, which is brought forward first, with texts from
            // the localization service.
            _optionUpdateOperation = ShowDialogManual(new UserPromptInfo(  
                LocalizationService.GetLocalizedText(LocalizedMessageType.UPDATE_APP_AVAILABLE_TITLE),
                LocalizationService.GetLocalizedText(LocalizedMessageType.upgrade_app_message__v),
                LocalizationService.GetLocalizedText(LocalizedMessageType.UPDATE_APP_LATER),
                LocalizationService.GetLocalizedText(LocalizedMessageType.OK)));

            return await _optionUpdateOperation;
        }
        
        public void CloseOptionalUpdateDialog()
        {
            // The cancel is dispatched to the UI thread; when no optional-update dialog has been
            // shown, the null check makes it a no-op.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                _optionUpdateOperation?.Cancel();
            });
        }

        public async Task<ContentDialogResult> ShowRequiredUpdateDialog()
        {
            // Shown on the root window and hides any other dialog tracked as active; only one
            // button text is given.
            return await ShowDialogAsync(new UserPromptInfo(
                LocalizationService.GetLocalizedText(LocalizedMessageType.UPDATE_APP_REQUIRED_TITLE),
                LocalizationService.GetLocalizedText(LocalizedMessageType.UPDATE_APP_REQUIRED_MESSAGE),
                LocalizationService.GetLocalizedText(LocalizedMessageType.OK)));
        }
        #endregion

        #region AuthBrowser

        public async Task<(bool success, Uri returnUri)> ShowAuthBrowserAsync(Uri authUri)
        {
            // The Login window, if registered and alive, is shown and passed as the owner of the
            // auth browser, then brought back to the front once the browser returns.
            var signInWindow = TryGetWindow(AppWindowType.Login, out var win) ? win : null;
            signInWindow?.Show();

            var authBrowserWindow = new AuthBrowserWindow(signInWindow);
            var result = await authBrowserWindow.ShowAuthWebPageAsync(authUri);
            signInWindow?.BringToFront();
            return result;
        }

        // The dialog service names the URL the browser ended on responseUrl; it is the same result.
        async Task<(bool success, Uri responseUrl)> IDialogService.ShowAuthBrowserAsync(Uri authUri)
        {
            return await ShowAuthBrowserAsync(authUri);
        }
        #endregion

        #region Start New Call
        /// <summary>
        /// Lost the internet when Start New Call
        /// </summary>
        public async Task<ContentDialogResult> ShowLostNetwork()
        {
            // Single-button prompt on the root window; title and message keys come from the
            // MSG_CAT_CLM category, the button label from the common one.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CONNECTION_LOST,
                 MessageCatalogConstants.MSG_CAT_CLM, "Connection Lost"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CONNECT_TRY_AGAIN,
                 MessageCatalogConstants.MSG_CAT_CLM, "Your internet connection was lost. Connect and try again."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }
        #endregion // Start New Call

        #region Real Time Search
        /// <summary>
        /// Free text search requires the internet
        /// </summary>
        public async Task<ContentDialogResult> ShowInternetRequired()
        {
            // The same single-button layout with offline texts from the MSG_CAT_CLM category.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_OFFLINE,
                 MessageCatalogConstants.MSG_CAT_CLM, "Offline"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_REQUIRES_INTERNET,
                 MessageCatalogConstants.MSG_CAT_CLM, "This action requires an internet connection. "),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }

        /// <summary>
        /// Advanced Search Failed
        /// </summary>
        public async Task<ContentDialogResult> ShowAdvancedSearchUnavailable()
        {
            // Shares its title key with the two prompts below; only the message key differs.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_FAILED,
                MessageCatalogConstants.MSG_CAT_CLM, "Advanced Text Search Failed"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_UNAVAILABLE,
                MessageCatalogConstants.MSG_CAT_CLM, "Service is currently unavailable. Try again later."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }

        /// <summary>
        /// Search criteria is not supported.
        /// </summary>
        public async Task<ContentDialogResult> ShowAdvancedSearchInvalid()
        {
            // Same title key as ShowAdvancedSearchUnavailable, with the invalid-criteria message.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_FAILED,
                 MessageCatalogConstants.MSG_CAT_CLM, "Advanced Text Search Failed"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_INVALID,
                 MessageCatalogConstants.MSG_CAT_CLM, "Search criteria is not supported. Try another search."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }

        /// <summary>
        /// There are no search result because the filtered data is not complete.
        /// </summary>
        public async Task<ContentDialogResult> ShowAdvancedSearchFilteredResultsError()
        {
            // Same title key again, with the filtered-results message.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_FAILED,
                 MessageCatalogConstants.MSG_CAT_CLM, "Advanced Text Search Failed"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADVANCED_TEXT_SEARCH_FILTERED_RESULTS,
                 MessageCatalogConstants.MSG_CAT_CLM, "No results. Please type more search words."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }
        #endregion //Real Time Search

        #region Manage Call
        /// <summary>
        /// shows that the call was not synced
        /// </summary>
        public async Task<ContentDialogResult> ShowCallFailed()
        {
            // Single-button prompt reporting a call that failed to start, using MSG_CAT_CLM keys.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CALL_SYNC_FAILED,
                 MessageCatalogConstants.MSG_CAT_CLM, "Call Failed"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CALL_SYNC_FAILED_ALERT,
                MessageCatalogConstants.MSG_CAT_CLM, "Call failed to initiate. Try starting the call again or contacting your system admin."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }
        #endregion // Manage Call

        #region Lock Call
        /// <summary>
        /// Uses the MSG_CAT_ENGAGE category and a Close label instead of OK.
        /// </summary>
        public async Task<ContentDialogResult> ShowCallLocked()
        {
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_MEETING_LOCKED,
                 MessageCatalogConstants.MSG_CAT_ENGAGE, "The meeting has been locked"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CANNOT_JOIN_LOCKED_MEETING,
                MessageCatalogConstants.MSG_CAT_ENGAGE, "You cannot join this meeting now because the host locked it."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Close")));
        }
        #endregion // Lock Call

        #region Call Already Open
        /// <summary>
        /// Single-button prompt built from common-category keys.
        /// </summary>
        public async Task<ContentDialogResult> ShowCallAlreadyOpen()
        {
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.CALL_ALREADY_OPEN_TITLE,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Call Already Open"),
                MessageService.GetMessageText(MessageCatalogConstants.CALL_ALREADY_OPEN_TEXT,
                 MessageCatalogConstants.MSG_CAT_COMMON, "This call is already open in the desktop app. Please perform the action on the desktop app."),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK,
                 MessageCatalogConstants.MSG_CAT_COMMON, "Ok")));
        }
        #endregion // Call Already Open

        public async Task<ContentDialogResult> ShowStartNewCall()
        {
            // Two-button prompt; the raw dialog result is returned, and the caller decides which
            // button means go ahead.
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_START_NEW_CALL,
                MessageCatalogConstants.MSG_CAT_CLM, "Start New Call"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_START_SECOND_CALL_ALERT,
                MessageCatalogConstants.MSG_CAT_CLM, "Any media presented has been captured. Do you want to end the current call and start the new call?"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_CLM_START_NEW_CALL,
                MessageCatalogConstants.MSG_CAT_CLM, "Start New Call")));
        }

        /// <summary>
        /// Same shape as ShowStartNewCall, but built from common-category keys with a
        /// save-and-start label.
        /// </summary>
        public async Task<ContentDialogResult> ShowStartNewCallReport()
        {
            
            return await ShowDialogAsync(new UserPromptInfo(
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_START_NEW_CALL,
                MessageCatalogConstants.MSG_CAT_COMMON, "Start New Call"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ALERT_START_NEW_CALL_MESSAGE,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Do you want to save the current call and open a new call?"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                MessageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE_AND_START_NEW,
                MessageCatalogConstants.MSG_CAT_COMMON, "Save and Start New ")));
        }
        #region ProgressControl

        public UserPromptInfo GetUserPromptInfoWithProgressControl(ProgressControlType progressControlType, string title, string message, string closeButtonText, string primaryButtonText, RelayCommand closeButtonCommand, RelayCommand primaryButtonCommand, bool showPrimaryButton = true, object? messageDataContext = null, DialogSize dialogSize = DialogSize.Medium)
        {
            // The calculator's width caps the message text so that it wraps inside the dialog.
            var formSize = _dialogSizeCalculator.GetSize(dialogSize);

            // Row 0 (star) holds the message and row 1 (auto) the progress control, so the
            // indicator sits below the text.
            var ctrlGrid = new Grid();
            ctrlGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            ctrlGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            var txt = new TextBlock()
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = formSize.Width,
                HorizontalTextAlignment = TextAlignment.Left,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // With a data context, the static Text is replaced by a binding to that object's Text
            // property, so the message can change while the dialog is open.
            if (messageDataContext != null)
            {
                txt.DataContext = messageDataContext;
                Binding binding = new Binding();
                binding.Path = new PropertyPath("Text");
                txt.SetBinding(TextBlock.TextProperty, binding);
            }

            ctrlGrid.Children.Add(txt);
            Grid.SetRow(txt, 0);

            // Any progressControlType other than these two gives the message alone.
            if (progressControlType == ProgressControlType.Loadingring)
            {
                var progressRing = new ProgressRing()
                {
                    IsIndeterminate = true,
                    IsActive = true,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(4),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                // The call is not awaited; the ring is switched off now and switched on again
                // about 300 ms later, while building the prompt goes on.
                ProgressRingInContentDialogBugWorkaround(progressRing);
                ctrlGrid.Children.Add(progressRing);
                Grid.SetRow(progressRing, 1);
            }
            else if (progressControlType == ProgressControlType.Progressline)
            {
                var progressBar = new ProgressBar()
                {
                    IsIndeterminate = true,
                    Margin = new Thickness(4),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 94, 183))
                };

                ctrlGrid.Children.Add(progressBar);
                Grid.SetRow(progressBar, 1);
            }

            // Message is null because the grid goes in CustomContent, which CreateContentDialog
            // requires to be exclusive with Message; the primary button appears only when
            // showPrimaryButton is true.
            return new UserPromptInfo(title, null, closeButtonText, closeButtonCommand, true, isPrimaryButtonEnabled: showPrimaryButton, primaryButtonText, primaryButtonCommand, true)
            {
                CustomContent = ctrlGrid
            };
        }

        /// <summary>
        /// Turns the ring off, waits 300 ms, then turns it back on in the reverse order of
        /// properties.
        /// </summary>
        private async Task ProgressRingInContentDialogBugWorkaround(ProgressRing progressRing)
        {
            progressRing.IsIndeterminate = false;
            progressRing.IsActive = false;
            await Task.Delay(TimeSpan.FromMilliseconds(300));
            progressRing.IsActive = true;
            progressRing.IsIndeterminate = true;
        }

        #endregion // ProgressControl

        public async Task<bool> ShowSwitchUserDialog(ParsedAppArgumentCollection parsedAppArgs)
        {
            var result = await ShowDialogAsync(
                    new UserPromptInfo(LocalizationService.GetLocalizedText(LocalizedMessageType.SIGNED_IN_DIFFERENT_USER),
                    LocalizationService.GetLocalizedText(LocalizedMessageType.ENSURE_SAME_CREDENTIALS),
                    LocalizationService.GetLocalizedText(LocalizedMessageType.Cancel),
                    LocalizationService.GetLocalizedText(LocalizedMessageType.SIGN_IN_AGAIN)));

            // Primary restarts the app through the login view model with the parsed arguments and
            // returns true; any other result, None included, returns false.
            if (result == ContentDialogResult.Primary)
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogInVM>().RestartWithParams(parsedAppArgs);
                return true;
            }
            
            return false;
        }
    }
}
