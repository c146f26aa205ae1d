/*
 * Opens the media library window and releases its view models. The root view model comes lazily
 * from an injected factory and is kept for the service's lifetime. The first Show builds and wires
 * it, and later calls only refresh the top bar on the UI thread and show the window again. On the
 * first show, a meeting workflow adds a spinner pass and refreshes the permission error and
 * download-all button on the shared media library view model. Dispose cleans up that shared view
 * model, and the root one if it was built.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services.Util;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.Views.Interfaces;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using static Tortenex.CrmDesktop.ViewModels.Features.Legacy;
using Tortenex.CrmDesktop.Views.Features;


namespace MelneDor.HostApp.Applications.Controllers {
    public class MediaLibraryService : IMediaLibraryService, IDisposable {
        /// <summary>
        /// Set at the start of every Show call, even one where the factory yields null, and never
        /// cleared.
        /// </summary>
        public bool HasShownMediaLibrary { get; private set; }

        readonly ILogWrapper _logger;
        readonly Func<IMediaLibraryRootVM> _screenSharingViewModelFunc;
        readonly IMetadataProvider _metadata;
        readonly ISyncManager _syncManager;
        /// <summary>
        /// Null until the first Show whose factory call returns a value. From then on, a non-null
        /// value sends Show down the reopen path.
        /// </summary>
        IMediaLibraryRootVM _mediaLibraryRootVM;
        readonly IMediaLibraryViewModel _mediaLibraryVM;
        readonly ICrmWindowProvider _windowProvider;
        bool _isIgnoreActivation;

        /// <summary>
        /// Four dependencies are checked with explicit ArgumentNullException throws. The media
        /// library view model and window provider go through ThrowIfNull instead.
        /// </summary>
        public MediaLibraryService(ILogWrapper logger, Func<IMediaLibraryRootVM> screenSharingViewModelFunc, IMediaLibraryViewModel mediaLibraryVM, IMetadataProvider metadata, ISyncManager syncManager, ICrmWindowProvider windowProvider) {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (screenSharingViewModelFunc == null) throw new ArgumentNullException(nameof(screenSharingViewModelFunc));
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));
            if (syncManager == null) throw new ArgumentNullException(nameof(syncManager));
            _logger = logger;
            _screenSharingViewModelFunc = screenSharingViewModelFunc;
            _metadata = metadata;
            _syncManager = syncManager;

            _mediaLibraryVM = mediaLibraryVM.ThrowIfNull();
            _windowProvider = windowProvider.ThrowIfNull();
            _isIgnoreActivation = false;
        }

        public async Task Show(bool startMeetingWorkflow, bool joinMeetingWorkflow) {
            HasShownMediaLibrary = true;

            // Reopen path: Init is skipped when the top bar is null, UpdateTopBar runs through the
            // UI dispatcher helper, and the window is shown without rerunning the factory or the
            // meeting steps.
            if (_mediaLibraryRootVM != null) {
                _mediaLibraryRootVM.MediaLibraryTopBarViewModel?.Init();
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(_mediaLibraryVM.UpdateTopBar);
                _windowProvider.Show(AppWindowType.MediaLibrary);
                return;
            }

            _logger.Info("Screen sharing window is being opened.");
            _mediaLibraryRootVM = _screenSharingViewModelFunc();

            // A null result is logged and Show returns without opening the window. The field stays
            // null, so the next call invokes the factory again.
            if (_mediaLibraryRootVM == null) {
                _logger.Error("ScreenSharingViewMode is NULL from _screenSharingViewModelFunc");
                return;
            }

            // Gives the top bar the media library view model's UpdateDataViewMode so both use the
            // same one. This is skipped when the root has no media library view model.
            if (_mediaLibraryRootVM.MediaLibraryViewModel != null) {
                _mediaLibraryRootVM.MediaLibraryTopBarViewModel.UpdateDataViewMode = _mediaLibraryRootVM.MediaLibraryViewModel.UpdateDataViewMode;
            }
            _windowProvider.Show(AppWindowType.MediaLibrary);

            if (startMeetingWorkflow || joinMeetingWorkflow) {
                await DispatcherHelper.CheckBeginInvokeOnUiAsync(() => {
                    _mediaLibraryRootVM.ShowSpinnerProgress();
                });

                if (_mediaLibraryRootVM != null) {
                    await DispatcherHelper.CheckBeginInvokeOnUiAsync(() => {
                        _mediaLibraryRootVM.HideSpinnerProgress();
                    });

                    if (!_mediaLibraryVM.HasReadPermissionsOnVaultFields()) {
                        _mediaLibraryVM.NoPermissionsError = true;
                    }
                    // The button state is true only when there is at least one presentation and
                    // every one is fully downloaded. For example, three presentations with one
                    // missing a key message give false, and an empty list also gives false even
                    // though All alone would return true.
                    _mediaLibraryVM.MediaLibraryTopBarVM.UpdateDownloadAllButton(_mediaLibraryVM.Presentations.Count > 0 && _mediaLibraryVM.Presentations.All(x => x.IsAllKeyMessagesDownloaded()));
                }
            }
        }

        /// <summary>
        /// Releases the injected media library view model unconditionally, and the root view model
        /// only if Show created one.
        /// </summary>
        public void Dispose() {
            _logger.Info("MediaLibraryService being disposed.");
            _mediaLibraryVM.CleanUp();
            if (_mediaLibraryRootVM != null) {
                _mediaLibraryRootVM.CleanUp();
            }
        }
    }
}
