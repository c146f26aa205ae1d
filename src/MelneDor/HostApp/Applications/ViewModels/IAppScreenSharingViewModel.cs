/*
 * View model for choosing an application window to share. It lists candidate windows and tracks
 * the selected one with its handle and title. It also holds sound and video-optimize toggles with
 * their labels and commands. Finally, it controls its own window, its spinner and whether the
 * window list is visible.
 */
using System;
using System.Windows.Input;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IAppScreenSharingViewModel {

        System.Collections.ObjectModel.ObservableCollection<IApplicationWindowItemViewModel> ApplicationWindows { get; }
        ICommand StartSharingCommand { get; set; }
        IApplicationWindowItemViewModel SelectedApplicationWindow { get; }
        bool IsShareSoundEnabled { get; }
        bool IsOptimizeVideoEnabled { get; }
        IntPtr WindowId { get;}
        string WindowTitle { get; }
        string WindowHeader { get; set; }
        bool IsSpinning { get; }
        ICommand LoadedCommand { get; set; }
        ICommand ClosedCommand { get; set; }
        string ShareSoundLabel { get; }
        string OptimizeVideoLabel { get; }
        void Show();
        void Close();
        bool BringToFront();
        void ShowSpinnerProgress();
        void HideSpinnerProgress();
        void HideApplicationsWindow();
        void ShowApplicationsWindow();
        void Hide();
        /// <summary>
        /// Lets outside code replace the current selection with a given window item.
        /// </summary>
        void RefreshSelectedWindow(IApplicationWindowItemViewModel selectedWindow);
        ICommand ShareSoundEnabledToggle { get; }
        ICommand OptimizeVideoEnabledToggle { get; }
    }
}
