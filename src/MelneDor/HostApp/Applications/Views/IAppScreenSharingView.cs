/*
 * Screen-sharing window contract: show, close, hide or raise it, toggle desktop windows, expose
 * its native handle and visibility, and take its view model.
 */
using System;

namespace MelneDor.HostApp.Applications.Views
{
    public interface IAppScreenSharingView
    {
        void Show();
        void Close();
        void BringToFront();
        void HideWindow();
        void hideDesktopWindows();
        void showDesktopWindows();
        IntPtr WindowId { get; }
        void SetDataContext(ViewModels.IAppScreenSharingViewModel vm);
        public bool GetVisible { get;  }
    }

}
