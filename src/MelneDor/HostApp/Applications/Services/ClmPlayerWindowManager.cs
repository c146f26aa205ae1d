/*
 * Tracks open player windows by native window handle together with each window's present-mode
 * state. The entries are kept up to date by three Prism events, which are subscribed in the
 * constructor and unsubscribed in Dispose. An open event adds a handle as NOT_PRESENT_MODE, a
 * state change updates only handles already known, and a close event removes the handle. Every
 * access to the dictionary takes the same lock, so event handlers and callers can run on different
 * threads. CloseAll resolves each handle to a WPF window and closes the player found in that
 * window's view model.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.HostApp.Applications.Interfaces;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;


namespace MelneDor.HostApp.Applications.Services;

public class ClmPlayerWindowManager : IClmPlayerWindowManager, IDisposable
{
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Maps each window handle to the last present-mode state reported for it.
    /// </summary>
    private Dictionary<nint, CLM_PLAYER_WINDOW_STATE> _windows = new();
    private object _LockObj = new();

    public ClmPlayerWindowManager(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
        _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Subscribe(OnClmPlayerOpened);
        _eventAggregator.GetEvent<ClmPlayerClosedEvent>().Subscribe(OnClmPlayerClosed);
        _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Subscribe(OnClmPlayerPresentStateChanged);
    }

    /// <summary>
    /// A close event for a handle that was never tracked does nothing.
    /// </summary>
    private void OnClmPlayerClosed(ClmPlayerWindowInfo windowInfo)
    {
        lock (_LockObj)
        {
            if (_windows.ContainsKey(windowInfo.WindowId))
            {
                _windows.Remove(windowInfo.WindowId);
            }
        }
    }

    private void OnClmPlayerOpened(ClmPlayerWindowInfo windowInfo)
    {
        lock (_LockObj)
        {
            // A repeated open event keeps the existing state instead of resetting it to not presenting.
            if (!_windows.ContainsKey(windowInfo.WindowId))
            {
                _windows.Add(windowInfo.WindowId, CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE);
            }
        }
    }

    /// <summary>
    /// A state change for a handle that had no open event is dropped; it does not create an entry.
    /// </summary>
    private void OnClmPlayerPresentStateChanged(ClmPlayerWindowInfo windowInfo)
    {
        lock (_LockObj)
        {
            if (_windows.ContainsKey(windowInfo.WindowId))
            {
                _windows[windowInfo.WindowId] = windowInfo.PresentMode;
            }
        }
    }

    /// <summary>
    /// Builds a new set under the lock, so the caller can iterate it while events keep changing the
    /// dictionary.
    /// </summary>
    public HashSet<nint>? GetAllOpenedClmPlayerWindows()
    {
        lock (_LockObj)
        {
            return _windows?.Select(t => t.Key).ToHashSet();
        }
    }

    /// <summary>
    /// The entries are cleared first. After the three unsubscribes, later open, close and state
    /// events no longer reach this instance.
    /// </summary>
    public void Dispose()
    {
        lock (_LockObj)
        {
            _windows.Clear();
        }
        _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Unsubscribe(OnClmPlayerOpened);
        _eventAggregator.GetEvent<ClmPlayerClosedEvent>().Unsubscribe(OnClmPlayerClosed);
        _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Unsubscribe(OnClmPlayerPresentStateChanged);
    }

    /// <summary>
    /// Unknown window handles report NOT_PRESENT_MODE, the same as a tracked window that is not presenting.
    /// </summary>
    public CLM_PLAYER_WINDOW_STATE IsClmPlayerWindowInPresentMode(nint windowId)
    {
        // Keeps the default when the handle is unknown, so an untracked window reads the same as
        // one that is not presenting.
        CLM_PLAYER_WINDOW_STATE ret = CLM_PLAYER_WINDOW_STATE.NOT_PRESENT_MODE;
        lock (_LockObj)
        {
            if (_windows.ContainsKey(windowId))
            {
                ret = _windows[windowId];
            }
        }
        return ret;
    }

    /// <summary>
    /// With restoreWindow false, each player's ReferencingWindow is cleared before the player is
    /// closed. Failures are swallowed both per window and for the whole loop, and the method
    /// returns nothing either way.
    /// </summary>
    public void CloseAll(bool restoreWindow = false)
    {
        lock (_LockObj)
        {
            try
            {
                // Iterates over a copy of the keys. If closing a player publishes the closed event
                // on this thread, the lock is re-entrant, so OnClmPlayerClosed can remove a key
                // while the loop runs; the copy keeps the enumeration valid.
                foreach (var windowId in _windows.Keys.ToList())
                {
                    try
                    {
                        // HwndSource.FromHwnd returns null for a handle with no WPF source. The
                        // resulting exception is caught by the inner catch, and the loop moves on
                        // to the next handle.
                        var window = System.Windows.Interop.HwndSource.FromHwnd(windowId).RootVisual as System.Windows.Window;
                        if (window is not null)
                        {
                            // Only windows whose DataContext is a VMClmPlayerMainWindow with a
                            // container holding a ClmPlayerVM are closed; all other windows are
                            // left alone.
                            if (window.DataContext is ViewModels.VMClmPlayerMainWindow vm && vm.ClmPlayerContainerPageVM is { ClmPlayerVM: { } clm })
                            {
                                if (!restoreWindow)
                                {
                                    clm.ReferencingWindow = null;
                                }
                                clm.CloseClmPlayer();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                return;
            }
        }

    }
}
