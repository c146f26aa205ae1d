/*
 * Declares the tray menu view model. It exposes ReactiveUI commands for media download, updating,
 * log-out, the banner, ending a call, quitting and bringing the root window forward. Labels for
 * each entry sit alongside flags for call mode and update availability. Activated and
 * RefreshOptions let the view drive its lifecycle and refresh.
 */
using System.Reactive;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Core
{
    public interface ITrayMenuVM
    {
        ReactiveCommand<Unit, Unit> DownloadAllMediaCmd { get; }
        ReactiveCommand<Unit, Unit> UpdateNowCmd { get; }
        /// <summary>
        /// Unlike every other command in this interface, LogOutCmd has a setter, so another object
        /// can assign the command the tray menu runs.
        /// </summary>
        ReactiveCommand<Unit, bool> LogOutCmd { get; set; }
        ReactiveCommand<Unit, Unit> ToggleBannerCmd { get; }
        ReactiveCommand<Unit, ExecResult> EndCallCmd { get;}
        ReactiveCommand<Unit, Unit> QuitCmd { get; }

        string DownloadAllMediaLabel { get; }
        string SyncLabel { get; }
        string UpdateNowLabel { get; }
        string LogOutLabel { get; }
        string AccountNameLabel { get; }
        string CallNameLabel { get; }
        string ToggleBannerLabel { get; }
        string QuitLabel { get; }
        string VersionLabel { get; }

        [Reactive]
        string EndCallLabel { get; }

        bool IsCallModeActive { get; }
        bool CanUpdateNow { get; }
        bool IsUpdateNowShowing { get; }
        ReactiveCommand<Unit, WindowOperationResult> BringRootWindowToFrontCmd { get; }

        /// <summary>
        /// Takes a ReactiveUI CompositeDisposable; whatever an implementation adds to it is
        /// disposed together when that disposable is disposed.
        /// </summary>
        void Activated(CompositeDisposable disposable);
        void RefreshOptions();
    }
}
