/*
 * Tracks open CLM player windows by handle. It returns the set of open handles, reports a window's
 * present-mode state, and closes them all, optionally restoring them.
 */
using System;
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.Interfaces {
    public interface IClmPlayerWindowManager : IDisposable {
        HashSet<IntPtr> GetAllOpenedClmPlayerWindows();
        CLM_PLAYER_WINDOW_STATE IsClmPlayerWindowInPresentMode(IntPtr windowId);
        void CloseAll(bool restoreWindow = false);
    }
}
