using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media.Imaging;

namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// The desktop's windows as the screen sharing sees them (Win32Wrapper).
    /// </summary>
    public interface IWin32Wrapper
    {
        /// <summary>
        /// Handle of the top-level window with exactly this title, or 0 when there is none.
        /// </summary>
        int FindWindowIdByTitle(string title);

        /// <summary>
        /// The visible top-level application windows, in the desktop's z-order. Windows whose handles are in
        /// presentationWindowIds (the app's own CLM player windows) are listed as long as they are visible, even
        /// where the other rules would leave them out.
        /// </summary>
        List<ApplicationWindow> GetApplicationWindows(ICollection<IntPtr> presentationWindowIds);

        /// <summary>
        /// A picture of the window's current content, or null when it cannot be taken.
        /// </summary>
        BitmapSource PrintWindow(IntPtr windowId);

        /// <summary>
        /// The running Windows' major version (10 for Windows 10 and 11).
        /// </summary>
        int GetWindowsMajorVersion();
    }
}
