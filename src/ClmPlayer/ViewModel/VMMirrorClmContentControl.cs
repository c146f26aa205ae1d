/*
 * Holds the state of the mirrored attendee view of a slideshow: pointer, mirroring and minimized
 * flags, the host window, the mirrored control and a sharing status derived for display. The
 * constructor wires three subscriptions observed on the main-thread scheduler. Changes to
 * IsMirroringActive or to the source's SharingThisPresStatus recompute IsSharingInEngage, and
 * message-catalog updates refresh the attendee-view label. Cleanup unhooks the mirrored control's
 * events, drops its references and disposes the subscriptions.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using ClmPlayer.View.Windows;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.Common.Applications.Infrastructure;

namespace ClmPlayer.ViewModel
{
    public class VMMirrorClmContentControl : ViewModelBase, IVMMirrorClmContentControl
    {
        #region Man

        private bool _isPointerOpen;
        private bool _isMirroringActive;
        private bool _isSlideshowWindowMinimized;
        private ISlideshowMirrorSource _slideshowMirrorSource;
        private IPresenterView _presenterView;
        private IMessageService _messageService;
        private IEventAggregator _eventAggregator;

        public VMMirrorClmContentControl(ISlideshowMirrorSource slideshowMirrorSource, IPresenterView presenterView, IMessageService messageService, IEventAggregator eventAggregator)
        {
            // Property of the view gets used before the window creation...
            _isPointerOpen = true;

            _slideshowMirrorSource = slideshowMirrorSource;
            _presenterView = presenterView;

            _messageService = messageService;
            _eventAggregator = eventAggregator;


            // WhenAnyValue emits the current value on subscribe, so OnScreenSharingChanged also
            // runs once right after construction on the main thread, giving IsSharingInEngage its
            // first value.
            AddRxDisposable(
                this.WhenAnyValue(x => x.IsMirroringActive).ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => OnScreenSharingChanged())
            );


            // The initial emission fills AttendeeViewMinimizedLabel right away. Each later change
            // of MessageUpdateCount reads the text again, so the label follows catalog updates.
            AddRxDisposable(
                _messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => UpdateLabelText())
            );

            // A status change on the mirror source goes through the same handler as a local
            // mirroring change, so both inputs produce a single combined status.
            AddRxDisposable(
                _slideshowMirrorSource.WhenAnyValue(x => x.SharingThisPresStatus).ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => OnScreenSharingChanged())
            );
        }

        #endregion Man


        #region Methods, Public

        /// <summary>
        /// Cleanup expects MirrorClmContentControl to be set, because it is dereferenced without a
        /// null check. Its events are unhooked before the reference is cleared, and the
        /// subscriptions are disposed last.
        /// </summary>
        public void Cleanup()
        {
            MirrorClmContentControl.UnHookMirrorEvents();
            MirrorClmContentControl = null;
            _slideshowMirrorSource = null;

            HostWindow = null;
            
            CleanupRxDisposables();
        }

        /// <summary>
        /// Only drops the presenter reference; PresenterView returns null afterwards.
        /// </summary>
        public void ClearPresenter()
        {
            _presenterView = null;
        }


        private void OnScreenSharingChanged()
        {
            // When mirroring is inactive, the result is always SharingPaused: a source status
            // other than paused is overridden here, and a paused status is copied by the else
            // branch. When mirroring is active, the source status is copied as is.
            if ((false == IsMirroringActive) && (_slideshowMirrorSource.SharingThisPresStatus != SharingInEngageStatus.SharingPaused))
            {
                // presentation was active, but then suspended voluntarily in Engage
                IsSharingInEngage = SharingInEngageStatus.SharingPaused;
            }
            else
            {
                IsSharingInEngage = _slideshowMirrorSource.SharingThisPresStatus;
            }
        }

        #endregion Methods, Public


        #region Methods, private

        private void UpdateLabelText()
        {
            // The text is read with the fully qualified catalog constants and falls back to the
            // English sentence when no catalog entry is found.
            AttendeeViewMinimizedLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ATTENDEE_VIEW_MINIMIZED_WARNING, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Attendee View is inactive, click here to activate.");
        }

        #endregion Methods, private

        #region Properties, Public

        public bool IsPointerOpen
        {
            get { return _isPointerOpen; }
            set { this.RaiseAndSetIfChangedTS(ref _isPointerOpen, value); }
        }

        public bool IsMirroringActive
        {
            get { return _isMirroringActive; }
            set { this.RaiseAndSetIfChangedTS(ref _isMirroringActive, value); }
        }

        public bool IsSlideshowWindowMinimized
        {
            get { return _isSlideshowWindowMinimized; }
            set { this.RaiseAndSetIfChangedTS(ref _isSlideshowWindowMinimized, value); }
        }

        public IHostWindow HostWindow { get; set; }

        public ISlideshowMirrorSource SlideshowMirrorSource
        {
            get { return _slideshowMirrorSource; }
        }

        private IMirrorClmContentControl _mirrorClmContentControl;
        public IMirrorClmContentControl MirrorClmContentControl
        {
            get { return _mirrorClmContentControl; }
            set { this.RaiseAndSetIfChangedTS(ref _mirrorClmContentControl, value); }
        }

        public IPresenterView PresenterView
        {
            get { return _presenterView; }
        }

        private string _attendeeViewMinimizedLabel;
        public string AttendeeViewMinimizedLabel
        {
            get { return _attendeeViewMinimizedLabel; }
            set { this.RaiseAndSetIfChangedTS(ref _attendeeViewMinimizedLabel, value); }
        }

       private SharingInEngageStatus _isSharingEngage;
        public SharingInEngageStatus IsSharingInEngage
        {
            get { return _isSharingEngage; }
            set { this.RaiseAndSetIfChangedTS(ref _isSharingEngage, value); }
        }


        #endregion Properties, Public
    }
}
