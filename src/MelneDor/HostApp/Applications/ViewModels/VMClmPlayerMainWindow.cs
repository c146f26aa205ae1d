/*
 * Window view model for the CLM player that holds the container page view model, pauses and
 * resumes slide viewing as the window loses or gains activation, and drops its references on
 * cleanup.
 */
using System.Windows.Input;
using ClmPlayer.ViewModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Popups;
using WinRT.Interop;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using System.Windows.Media;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class VMClmPlayerMainWindow : VMBase
    {
        private IClmPlayerContainerPageVM _clmPlayerContainerPageVM;

        public IClmPlayerContainerPageVM ClmPlayerContainerPageVM
        {
            get { return _clmPlayerContainerPageVM; }
            set { SetProperty(ref _clmPlayerContainerPageVM, value); }
        }

        /// <summary>
        /// Built on first read from a packaged app URI and cached; CleanUp clears it, so a later
        /// read builds it again.
        /// </summary>
        private System.Windows.Media.ImageSource _icon;
        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                if (_icon == null)
                    _icon =
                        new ImageSourceConverter().ConvertFromString("ms-appx:///CRMDesktopResources/ClmPlayer/Assets/Application.ico") as System.Windows.Media.ImageSource;
                return _icon;
            }
        }



        public VMClmPlayerMainWindow(IClmPlayerContainerPageVM vmClmPlayerContainerPage)
        {
                ClmPlayerContainerPageVM = vmClmPlayerContainerPage;
        }

        /// <summary>
        /// Each read builds a new command, and nothing happens while no player view model is
        /// attached.
        /// </summary>
        public ICommand ActivatedCommand => new RelayCommand(OnActivated);

        public ICommand DeactivatedCommand => new RelayCommand(OnDeactivated);

        internal bool BeforeWindowClosing(object sender)
        {
            // Passes the sender and false to the player view model's own closing check and returns
            // its answer.
            var bValue = this.ClmPlayerContainerPageVM?.ClmPlayerVM?.BeforeWindowClosing(sender, false);
            return (bool)bValue;
        }

        private void OnActivated()
        {
            ClmPlayerContainerPageVM?.ClmPlayerVM?.ResumeViewingSlide();
        }

        private void OnDeactivated()
        {
            ClmPlayerContainerPageVM?.ClmPlayerVM?.PauseViewingSlide();
        }

        /// <summary>
        /// Clean up references assoicated with CLM player.
        /// </summary>
        public void CleanUp()
        {
            // The container cleans up the player before the reference is dropped; clearing the
            // property goes through SetProperty, so bindings see the null.
            ClmPlayerContainerPageVM?.CleanUpClmPlayer();
            ClmPlayerContainerPageVM = null;
            _icon = null;
        }
    }
}
