/*
 * Supplies the label text for the empty-slides state. The message service is resolved through the
 * service locator, and a subscription to its update counter recomputes the label whenever catalog
 * texts reload. Setting the custom edit label recomputes it at once. Both paths go through
 * RefreshLabels, which picks the custom text when IsSomething() holds for it and the catalog text
 * otherwise. CleanUp disposes the subscription.
 */
using System;
using CommonServiceLocator;
using ReactiveUI;
using System.Reactive.Linq;
using MelneDor.Common.Applications.Infrastructure;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// Label model for the empty-slides state; a custom edit label, when present, replaces the
    /// catalog "No Slides" text.
    /// </summary>
    public class VMNoSlidesZeroDataStateControl : VMBase, IVMNoSlidesZeroDataStateControl
    {
        private IMessageService _messageService;

        private string _contentNoSlidesLabel = string.Empty;
        private string _customPresentationEditNoDataLabel = string.Empty;
        private bool _isNoSlidesState;

        public VMNoSlidesZeroDataStateControl()
        {
            // Resolved once at construction and kept, so an IMessageService must already be
            // registered when this view model is created.
            _messageService = ServiceLocator.Current.GetInstance<IMessageService>();

            // Initial subscription fires immediately, so ContentNoSlidesLabel is filled at
            // construction from the catalog text.
            AddRxDisposable(
                _messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => RefreshLabels())
           );
        }

        private void RefreshLabels()
        {
            // Also recomputed whenever CustomPresentationEditNoSlidesLabel is set.
            ContentNoSlidesLabel = CustomPresentationEditNoSlidesLabel.IsSomething() ? CustomPresentationEditNoSlidesLabel : _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_SLIDES, MessageCatalogConstants.MSG_CAT_CLM, "No Slides");
        }

        public void CleanUp()
        {
            // After this, catalog reloads stop refreshing the label, but setting the custom label
            // still recomputes it.
            CleanupRxDisposables();
        }

        public string ContentNoSlidesLabel
        {

            get { return _contentNoSlidesLabel;  }
            set
            {
                this.SetProperty(ref _contentNoSlidesLabel, value);
            }

        }

        public string CustomPresentationEditNoSlidesLabel
        {

            get { return _customPresentationEditNoDataLabel; }
            set
            {
                this.SetProperty(ref _customPresentationEditNoDataLabel, value);
                // Runs after the new value is stored, so RefreshLabels reads it; it runs even when
                // SetProperty saw no change.
                RefreshLabels();
            }

        }

        public bool IsNoSlidesState
        {
            get { return _isNoSlidesState; }
            set
            {
                this.SetProperty(ref _isNoSlidesState, value);
            }
        }
    }
}
