/*
 * Adds an icon for a window to the Windows notification area and handles its mouse messages by
 * subclassing that window. Initialize must run first: it adds the icon with WM_SYSTRAY as its
 * callback message, registers TaskbarCreated and installs WindowSubClass. SetIcon and re-adding do
 * nothing unless subclassing succeeded. A left click runs the bring-to-front command. A right
 * click or context-menu notification shows a popup built from the sorted options when
 * AllowContextMenu is true. Every Shell_NotifyIcon call shares one NotifyIconData, so fields set
 * earlier are sent again later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.WindowsFunctions;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using static Tortenex.CrmDesktop.WindowsFunctions.Delegates;
using Windows.Graphics;

namespace Tortenex.CrmDesktop.Services.Core
{
    public class WindowsTrayService : IWindowsTrayService
    {
        #region Constants
        public bool AllowContextMenu { get; set; }

        private const string TaskbarCreatedMessageName = "TaskbarCreated";
        private const int IMAGE_ICON = 0x1;
        private const int LR_LOADFROMFILE = 0x10;
        private const int WM_SYSTRAY = 0x800;
        private const int WM_CONTEXTMENU = 0x7B;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_RBUTTONUP = 0x205;
        private const int MF_STRING = 0x0;
        private const int MF_SEPARATOR = 0x800;
        private const int TPM_RIGHTBUTTON = 0x2;
        private const int TPM_RETURNCMD = 0x100;
        #endregion
        #region Delegates
        /// <summary>
        /// Held in a field so the delegate given to native SetWindowSubclass stays reachable and is
        /// not garbage collected.
        /// </summary>
        private SubClassProc SubClassDelegate;
        #endregion

        #region Constructor
        public WindowsTrayService(ILogWrapper logWrapper)
        {
            _logWrapper = logWrapper.ThrowIfNull();            
        }
        #endregion

        #region Properties
        private IntPtr _windowHandle = IntPtr.Zero;
        private readonly NotifyIconData _notifyIconData = new NotifyIconData();
        private readonly List<WindowsTrayOption> _options = new List<WindowsTrayOption>();
        private ILogWrapper _logWrapper;
        private ICommand _bringToFrontCmd = null;
        private bool _isInitialized = false;
        /// <summary>
        /// Stays zero until Initialize registers the message. WindowSubClass tests for non-zero, so
        /// no message matches before then.
        /// </summary>
        private uint _taskbarCreatedMessage = 0;
        #endregion

        #region Public Methods
        public bool Initialize(IntPtr windowHandle, string iconPath, ICommand bringToFrontCmd)
        {
            try
            {
                _windowHandle = windowHandle;
                _bringToFrontCmd = bringToFrontCmd;
                SubClassDelegate = new SubClassProc(WindowSubClass);
                // With a zero handle nothing is added or subclassed, and Initialize returns false.
                if (_windowHandle != IntPtr.Zero)
                {
                    // Loads the file as a 32 by 32 icon. A failed load gives a zero handle, and
                    // CreateTrayIcon then leaves NIF_ICON unset.
                    var icon = User32.LoadImage(IntPtr.Zero, iconPath, IMAGE_ICON, 32, 32, LR_LOADFROMFILE);
                    CreateTrayIcon(_windowHandle, Common.Features.Universal.AppTitle, icon, IntPtr.Zero, NIM.NIM_ADD, NIIF.NIIF_NONE);
                    // The shell broadcasts TaskbarCreated when the taskbar is recreated.
                    // WindowSubClass reacts to it by re-adding the icon.
                    _taskbarCreatedMessage = User32.RegisterWindowMessage(TaskbarCreatedMessageName);
                    // Success depends only on subclassing, even though the icon was already added
                    // above.
                    _isInitialized = Comctl32.SetWindowSubclass(_windowHandle, SubClassDelegate, 0, 0);
                }
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
            }
            return _isInitialized;
        }

        public bool SetIcon(string iconPath)
        {
            bool retVal = false;
            try
            {
                if (_isInitialized)
                {
                    var icon = User32.LoadImage(IntPtr.Zero, iconPath, IMAGE_ICON, 32, 32, LR_LOADFROMFILE);
                    // Only hIcon changes. The flags and other fields from CreateTrayIcon are sent
                    // again with NIM_MODIFY.
                    _notifyIconData.hIcon = icon;
                    retVal = Shell32.Shell_NotifyIcon(NIM.NIM_MODIFY, _notifyIconData);
                }
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
            }
            return retVal;
        }

        public void SetAvailableOptions(IList<WindowsTrayOption> windowsTrayOptions)
        {
            // If the list is null, this throws after the old options have been cleared.
            _options.Clear();
            // Sorted by Index. Menu item ids are later the 1-based position in this sorted list,
            // not the Index value.
            _options.AddRange(windowsTrayOptions.OrderBy(x => x.Index));
        }

        public void Cleanup()
        {
            // A zero handle makes ReAddTrayIcon skip re-adding on a later TaskbarCreated. The
            // subclass is not removed here.
            _windowHandle = IntPtr.Zero;
            Shell32.Shell_NotifyIcon(NIM.NIM_DELETE, _notifyIconData);
        }
        #endregion

        #region Private Methods
        private void ReAddTrayIcon()
        {
            try
            {
                if (_isInitialized && _windowHandle != IntPtr.Zero)
                {
                    // Re-sends the saved data: the icon is added back after the shell lost it,
                    // then version 4 behaviour is set again.
                    Shell32.Shell_NotifyIcon(NIM.NIM_ADD, _notifyIconData);
                    Shell32.Shell_NotifyIcon(NIM.NIM_SETVERSION, _notifyIconData);
                }
            }
            catch (Exception e)
            {
                _logWrapper.Error(e);
            }
        }

        private bool CreateTrayIcon(IntPtr hWnd, string sMessage, IntPtr hIcon, IntPtr hBalloonIcon, NIM nMessage, NIIF dwInfoFlags, string sInfo = null, string sTitle = null, int nTimeOut = 0)
        {
            // The shell identifies this icon on every later modify or delete by the fixed id 1
            // together with hWnd.
            _notifyIconData.uID = 1;
            _notifyIconData.hWnd = hWnd;
            _notifyIconData.uFlags = NIF.NIF_MESSAGE | NIF.NIF_INFO;
            _notifyIconData.uCallbackMessage = WM_SYSTRAY;
            if (sMessage != null && sMessage != "")
            {
                _notifyIconData.szTip = sMessage;
                _notifyIconData.uFlags |= NIF.NIF_TIP;
            }
            if (hIcon != IntPtr.Zero)
            {
                _notifyIconData.hIcon = hIcon;
                _notifyIconData.uFlags |= NIF.NIF_ICON;
            }
            // With NIIF_USER the balloon uses a custom icon, so both icon handles are stored and
            // NIF_ICON is forced.
            if ((dwInfoFlags & NIIF.NIIF_USER) != 0)
            {
                _notifyIconData.hIcon = hIcon;
                _notifyIconData.hBalloonIcon = hBalloonIcon;
                _notifyIconData.uFlags |= NIF.NIF_ICON;
            }
            _notifyIconData.dwInfoFlags = dwInfoFlags;
            // Balloon text is set only with info flags plus both strings. Otherwise it is cleared,
            // so old text is not reshown.
            if (dwInfoFlags != NIIF.NIIF_NONE && sInfo != null && sTitle != null)
            {
                _notifyIconData.szInfo = sInfo;
                _notifyIconData.szInfoTitle = sTitle;
            }
            else
            {
                _notifyIconData.szInfo = null;
                _notifyIconData.szInfoTitle = null;
            }
            // Version 4 makes the callback's lParam low word carry the mouse or notification
            // message, which WindowSubClass reads.
            _notifyIconData.uVersion = 4;

            if (nMessage == NIM.NIM_ADD)
            {
                Shell32.Shell_NotifyIcon(NIM.NIM_SETVERSION, _notifyIconData);
            }
            return Shell32.Shell_NotifyIcon(nMessage, _notifyIconData);
        }

        private int WindowSubClass(IntPtr handle, uint uMsg, IntPtr wParam, IntPtr lParam, IntPtr uIdSubclass, uint dwRefData)
        {
            PointInt32 mousepos = default;
            // Checked ahead of WM_SYSTRAY so the icon returns after the taskbar is rebuilt. The
            // message still goes to the default procedure.
            if (_taskbarCreatedMessage != 0 && uMsg == _taskbarCreatedMessage) 
            {
                ReAddTrayIcon();
                return Comctl32.DefSubclassProc(handle, uMsg, wParam, lParam);
            }

            if (uMsg == WM_SYSTRAY)
            {
                // Compares the low word of lParam against the click and menu messages.
                if (LOWORD((int)lParam) == WM_LBUTTONUP)
                {
                    if (_bringToFrontCmd != null)
                    {
                        _bringToFrontCmd.Execute(null);
                    }
                }
                else if ((LOWORD((int)lParam) == WM_CONTEXTMENU || LOWORD((int)lParam) == WM_RBUTTONUP) && AllowContextMenu)
                {
                    User32.GetCursorPos(ref mousepos);
                    IntPtr hPopMenu = User32.CreatePopupMenu();
                    for (int i = 0; i < _options.Count; i++)
                    {
                        // Ids start at 1 because TrackPopupMenu with TPM_RETURNCMD returns 0 when
                        // the menu is dismissed without a choice.
                        var option = i + 1;
                        var windowsTrayOption = _options[i];
                        // An option with neither a label nor a command becomes a separator.
                        if (windowsTrayOption.Label == null && windowsTrayOption.Command == null)
                        {
                            User32.AppendMenu(hPopMenu, MF_SEPARATOR, option, null);
                        }
                        else
                        {
                            User32.AppendMenu(hPopMenu, MF_STRING, option, windowsTrayOption.Label);
                            // An option with no command is disabled. One whose command cannot run
                            // right now is grayed.
                            if (windowsTrayOption.Command == null || !windowsTrayOption.Command.CanExecute(null))
                            {
                                Vanara.PInvoke.User32.EnableMenuItem((Vanara.PInvoke.HMENU)hPopMenu, (uint)option, windowsTrayOption.Command == null ? Vanara.PInvoke.User32.MenuFlags.MF_DISABLED : Vanara.PInvoke.User32.MenuFlags.MF_GRAYED);
                            }
                        }
                    }
                    // Bringing the window forward first and posting an empty message afterward let
                    // the menu close when the user clicks elsewhere.
                    Vanara.PInvoke.User32.SetForegroundWindow((Vanara.PInvoke.HWND)handle);
                    uint selection = User32.TrackPopupMenu(hPopMenu, TPM_RETURNCMD | TPM_RIGHTBUTTON, mousepos.X, mousepos.Y, 0, handle, IntPtr.Zero);
                    Vanara.PInvoke.User32.PostMessage((Vanara.PInvoke.HWND)handle, 0, IntPtr.Zero, IntPtr.Zero);
                    // Accepts only ids 1 to Count. With 3 options a return of 2 runs the command
                    // of _options[1], and 0 runs nothing.
                    if (selection >= 0x1 && selection < _options.Count + 1)
                    {
                        _options[(int)selection-1].Command?.Execute(null);
                    }
                }
            }
            // Every message, handled or not, continues to the default subclass procedure.
            return Comctl32.DefSubclassProc(handle, uMsg, wParam, lParam);
        }
        private int HIWORD(int n) => (n >> 16) & 0xffff;

        /// <summary>
        /// Keeps the low 16 bits, so 0x00010202 gives 0x202, the left-button-up message.
        /// </summary>
        private int LOWORD(int n) => n & 0xffff;
        #endregion
    }
}
