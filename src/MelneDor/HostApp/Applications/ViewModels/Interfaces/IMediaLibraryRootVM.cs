/*
 * Contract for the root of the media library window, which also acts as an IModalHost. It provides
 * labels, a spinner with show and hide calls, navigation items and a bottom bar. It also exposes
 * child view models for the top bar, the library and the current CLM player container page.
 * Callers drive it through InitBottomNavBarItems, OnWindowActivated, NavigateToMediaLibrary and
 * the async EndCallMode, and CleanUp tears it down.
 */
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Messages;
using MelneDor.Common.Interfaces.Button;
using SeltaVo.Navigation;
using SeltaVo.ViewModel;
using SeltaVo.SeltaVoBase;

namespace MelneDor.HostApp.Applications.ViewModels.Interfaces
{
    public interface IMediaLibraryRootVM:IMediaLibraryRootVMCommon, IModalHost
    {
        bool IsSpinning { get;}
        string MediaLabel { get;}
        string FileLabel { get; }
        string SyncLabel { get; }
        string LogOutLabel { get; }
        string UpdateNowLabel{ get;}
        MediaLibraryNavVM ModalContextNavVm { get; }
        IBottomAppBarNavSupport VmBottomBar { get; }
        /// <summary>
        /// These three commands have setters, so they can be assigned after the view model is
        /// constructed.
        /// </summary>
        ICommand StartSharingCommand { get; set; }
        ICommand LoadedCommand { get; set; }
        ICommand ClosedCommand { get; set; }
        string WindowTitle { get; }
        bool IsNavigatedToModalPage { get; }
        
        List<INavVM> AllNavItems { get; }
        IMediaLibraryTopBarViewModel MediaLibraryTopBarViewModel { get; }
        IMediaLibraryViewModel MediaLibraryViewModel { get; }

        void ShowSpinnerProgress();
        void HideSpinnerProgress();

        void CleanUp();

        void InitBottomNavBarItems();
        bool InitializationComplete { get; set; }
        bool IsMainNavigationPaneVisible { get; }
        IClmPlayerContainerPageVM CurrentClmPlayerContainerPageVM { get; }
        bool IsMainNavigationPaneOpen { get; set; }
        void OnWindowActivated(bool isActive);
        void NavigateToMediaLibrary(IMediaLibraryClmPresentationViewModel presSelect);
        /// <summary>
        /// Returns a Task, so callers must await it to know when call mode has finished ending.
        /// </summary>
        System.Threading.Tasks.Task EndCallMode();
    }
}
