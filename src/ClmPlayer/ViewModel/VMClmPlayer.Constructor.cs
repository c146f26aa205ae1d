/*
 * Builds the player view model for one presentation. It stores the services passed in and resolves
 * the rest through the service locator, then creates the child view models for send presentation,
 * presenter view, present-mode navigation and slide notes, and fills the product, keyword and
 * language pickers. Next it calls init and CreateCommands, subscribes to aggregator events, and
 * wires ReactiveUI pipelines that derive editability, popup, readiness and button-visibility flags
 * from other properties. Several flags feed one another in chains, so later pipelines read values
 * that earlier ones produce. Each subscription is handed to AddRxDisposable.
 */
using ClmPlayer.Controls;
using ClmPlayer.Exceptions;
using ClmPlayer.Interfaces;
using ClmPlayer.Serialization;
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using CommonServiceLocator;
using CommunityToolkit.WinUI.Controls.Primitives;
using DynamicData;
using DynamicData.Binding;
using EDetailAuthor;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Prism.Events;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reactive.Linq;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Core;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Helpers;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Events;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.ValroNor.Interfaces.DTO;
using Tortenex.CrmDesktop.ValroNor.Interfaces.DTO.SiteHealth;
using Tortenex.CrmDesktop.ValroNor.Interfaces.DTO.Sync;
using Tortenex.CrmDesktop.ValroNor.Interfaces.DTO.Tortenex;
using Tortenex.CrmDesktop.ValroNor.Interfaces.Service;
using Tortenex.CrmDesktop.ValroNor.Service;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.WinHandles.WinHandleUtils;
using SeltaVo;
using SeltaVo.AppService.Models;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.SyncCLM.Api;
using Windows.Foundation;
using Windows.System;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Features;
using Vanara.PInvoke;
using Tortenex.CrmDesktop.Common.Helpers.FileHelper;
using MelneDor.Common;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.ValroNor.Service.Labels;
using Tortenex.CrmDesktop.ValroNor.Interfaces.Service.Labels;
using SeltaVo.Model.Labels;
using ClmPlayer.ComponentModel;
using ClmPlayer.Metadata;
using CommunityToolkit.WinUI.Extensions;

namespace ClmPlayer.ViewModel
{
    public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost
    {
        #region View Init Members
        /// <summary>
        /// Initial window layout: the window can be resized, has no height cap, and takes its
        /// minimum size from the normal-mode constants.
        /// </summary>
        private ResizeMode _resizeMode = ResizeMode.CanResize;
        private double _maxHeight = double.PositiveInfinity;
        private double _minHeight = NormalModeMinHeight;
        private double _minWidth = NormalModeMinWidth;
        private double _thumbnailPaneWidth = ConstantsClm.THUMBNAIL_PANE_DEFAULT_WIDTH;
        private double _bottomNavBarHeight = ConstantsClm.BOTTOM_NAV_BAR_HEIGHT;
        private double _windowTitleBarHeight = ConstantsClm.WINDOW_TITLEBAR_HEIGHT;
        private readonly SlideHistoryManager _slideHistory = new();
        /// <summary>
        /// Starts at the legacy limit until the TitleMaxLength binding set up in the constructor
        /// emits for the current Pres.
        /// </summary>
        private int _titleMaxLength = LegacyTitleMaxLength;

        #endregion
        /// <summary>
        /// ObservableCollectionExtended supplies the AddRange used to fill Languages in a single
        /// call.
        /// </summary>
        public ObservableCollectionExtended<MProduct> Products { get; } = new ObservableCollectionExtended<MProduct>();
        public ObservableCollectionExtended<MProduct> MultiSelectProducts { get; } = new ObservableCollectionExtended<MProduct>();
        public ObservableCollectionExtended<MKeyword> Keywords { get; } = new ObservableCollectionExtended<MKeyword>();
        public ObservableCollectionExtended<MPicklistEntry> Languages { get; } = new ObservableCollectionExtended<MPicklistEntry>();
        private List<string> _allowedProductTypes = new List<string> { "detail__v",
                                                                       "detail_topic__v" };
        private bool _isRefreshPresentationEnabled = true;
        private double _popupItemLeftRightMargin = 10;
        private bool isMaximizeButtonEnabled = true;

        public VMClmPlayer(
            IEventAggregator eventAggregator,
            LogicalPresentation pres,
            bool isPresenting,
            int startingIndex,
            ClmPresentState presentState,
            WindowBase? parentWindow,
            ClmInitialWindowedState windowedState,
            PresenterViewCarryoverProperties presenterViewState,
            ClmPlayerEditMode initialEditMode,
            bool isFindPresentationMode,
            bool isPresentModeFindPresentationMode,
            IMessageService messageService,
            ICrmWindowProvider windowProvider,
            ICustomPresentationService customPresentationService,
            IShareProperties sendPresentationProps,
            IEnumerable<LogicalPresentation>? subPresentations = null,
            bool isClmTestingFeaturesEnabled = false,
            Func<LogicalPresentation, LogicalPresentation>? prepPresFunc = null,
            Func<LogicalPresentation, IEnumerable<LogicalPresentation>>? prepSubPresFunc = null,
            bool fromReload = false,
            bool ignoreAutoLaunchSetting = false)
        {
            AllPresentations = new List<LogicalPresentation>();
            SharedResourceKeyMsgs = new List<LogicalKeyMessage>();
            _eventAggregator = eventAggregator;
            _messageService = messageService;
            _windowProvider = windowProvider;
            // Either find-presentation mode detaches the player from its parent, so ParentWindow
            // is null even when a window was passed in.
            ParentWindow = (isFindPresentationMode || isPresentModeFindPresentationMode) ? null : parentWindow;
            _customPresentationService = customPresentationService;
            _presentModeNaviControls = new PresentModeNavigationControls(this, ServiceLocator.Current.GetInstance<ILogWrapper>());
            VmSlideNotes = new VmSlideNotes(_messageService, true);
            Pres = pres;
            // Hidden-slide state is loaded into Pres as soon as Pres is assigned, before products,
            // keywords, init and the subscriptions below read it.
            ServiceLocator.Current.GetInstance<IClmHiddenSlideService>().LoadHiddenState(Pres);
            SubPresentations = subPresentations;
            PrepPresFunction = prepPresFunc;
            PrepSubPresFunction = prepSubPresFunc;
            _labelUtils = ServiceLocator.Current.GetInstance<ILabelUtils>();
            // Notifies bindings of IsLabelsEnabled once _labelUtils is assigned.
            RaisePropertyChanged(nameof(IsLabelsEnabled));

            PresThumnailPath = sendPresentationProps.ThumbnailPath;

            _sendPresentationProps = sendPresentationProps;

            // In the single-window layout every player shares the ISendPresentationVM from the
            // service locator. Otherwise each player builds its own SendPresentationVM and passes
            // itself as the parent container.
            if (IClmWindowingLayout.IsSingleWindow)
            {
                SendPresentationVM = ServiceLocator.Current.GetInstance<ISendPresentationVM>();
            }
            else
            { 
                SendPresentationVM = new SendPresentationVM(
                    messageService,
                    ServiceLocator.Current.GetInstance<ISettingsService>(),
                    ServiceLocator.Current.GetInstance<ILogWrapper>(),
                    ServiceLocator.Current.GetInstance<IFileSystemService>(),
                    this);
            }

            _startingIndex = startingIndex;

            _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            _dataBaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();
            _callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
            _presenterView = new PresenterView(this, eventAggregator, ServiceLocator.Current.GetInstance<IAppSettingsService>(), Logger);
            _isClmTestingFeaturesEnabled = isClmTestingFeaturesEnabled;

            // UpdateProducts must fill Products before this lookup. If the primary product id
            // matches no loaded product, for example an id not in the list, SelectedProduct falls
            // back to MProduct.ProductNone.
            UpdateProducts();
            var selectedProduct = Products.FirstOrDefault(x => x.id == pres.GetPrimaryProductId()) ?? MProduct.ProductNone;
            SelectedProduct = selectedProduct;

            UpdateKeywords();

            // Language setup
            Languages.AddRange(ServiceLocator.Current.GetInstance<IClmConfigService>().GetClmLanguagePicklistEntries());
            // FindLanguageEntry looks the stored language up among Languages, so the AddRange
            // above has to run first.
            SelectedLanguage = FindLanguageEntry(pres.Language_vod__c);

            _keyMessageTracker = ServiceLocator.Current.GetInstance<IKeyMessageTracker>();
            _keyMessageTracker.PresentationType = PlayerType.Embedded;

            // A Present starting state is only recorded as pending here. The player itself starts
            // from whatever state the rest of setup gives it.
            IsPresentModePending = presentState == ClmPresentState.Present;
            _fromReload = fromReload;
            _ignoreAutoLaunchSetting = ignoreAutoLaunchSetting;

            _initialWindowedState = windowedState;
            _carryoverPresenterViewState = presenterViewState;
            InitialEditMode = initialEditMode;
            IsFindPresentationMode = isFindPresentationMode;
            IsPresentModeFindPresentationMode = isPresentModeFindPresentationMode;
            // init and CreateCommands(true) run only after every field above is set. The
            // subscriptions below read _vMThumbnailPane, VMBottomNavBar and _presenterView after
            // these calls.
            init();
            CreateCommands(true);

            _eventAggregator.GetEvent<SlidesChangedEvent>().Subscribe(OnSlidesChangedEvent);
            // Unsubscribing before subscribing removes an earlier registration of the same
            // handler, so UpdateMenus is not called twice for one event.
            _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>()?.Unsubscribe(UpdateMenus);
            _eventAggregator.GetEvent<CustomPresentationCacheClearedEvent>().Subscribe(UpdateMenus);
            _eventAggregator.GetEvent<ZoomSharingStatusChangedEvent>()
                                    .Subscribe(OnZoomSharingStatusChanged);
            // Same unsubscribe-then-subscribe pattern, which keeps OnAddLabelsComplete registered
            // once.
            _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Unsubscribe(OnAddLabelsComplete);
            _eventAggregator.GetEvent<AddLabelsCompletedEvent>().Subscribe(OnAddLabelsComplete);
            _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>()
                                    .Subscribe(OnPresentStateChanged);
            // Runs once now so the menus reflect the initial state without waiting for a
            // cache-cleared event.
            UpdateMenus();

            // The property pattern yields false when Pres is null.
            IsWatermarkVisible = Pres is { IsTraining: true };

            // WhenAnyValue emits the current value on subscription, so RefreshLabels runs once
            // right away and again, on the main thread, after each MessageUpdateCount change.
            AddRxDisposable(_messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler)
                                             .Subscribe(_ =>
            {
                RefreshLabels();
            }));
            // Skip(1) drops the single emission made at subscription so that HavePropertiesChanged
            // is set only by later edits. The initial values and the setup writes made before this
            // subscription are not meant to mark the presentation as changed. If setup writes are
            // added after this subscription, a freshly opened presentation will report unsaved
            // property changes.
            AddRxDisposable(this.WhenAnyValue(vm => vm.SelectedProduct,
                                                vm => vm.MetaDescription,
                                                vm => vm.MetaKeywords,
                                                vm => vm.SelectedLanguage,
                                                vm => vm.SelectedProducts,
                                                vm => vm.SelectedKeywords)
                                                .Skip(1)
                                                .Subscribe(_ =>
            {
                HavePropertiesChanged = true;
            }));
            // These four bindings split editing between document-model and legacy presentations.
            // With Pres null, "pres?.IsLegacyPresentation == false" is false while "?? true" is
            // true. So a null Pres counts as legacy: the legacy flags follow IsPropertiesReadOnly
            // and the document-model flags stay false.
            AddRxDisposable(
                this.WhenAnyValue(x => x.Pres, x => x.IsPropertiesReadOnly, (pres, isPropertiesReadOnly) => !isPropertiesReadOnly && pres?.IsLegacyPresentation == false)
                        .BindTo(this, x => x.IsDocumentModelProductEditable));

            AddRxDisposable(
                this.WhenAnyValue(x => x.Pres, x => x.IsPropertiesReadOnly, (pres, isPropertiesReadOnly) => !isPropertiesReadOnly && (pres?.IsLegacyPresentation ?? true))
                        .BindTo(this, x => x.IsLegacyProductEditable));

            AddRxDisposable(
                this.WhenAnyValue(x => x.Pres, x => x.IsPropertiesReadOnly, (pres, isPropertiesReadOnly) => !isPropertiesReadOnly && pres?.IsLegacyPresentation == false)
                        .BindTo(this, x => x.IsDocumentModelKeywordEditable));

            AddRxDisposable(
                this.WhenAnyValue(x => x.Pres, x => x.IsPropertiesReadOnly, (pres, isPropertiesReadOnly) => !isPropertiesReadOnly && (pres?.IsLegacyPresentation ?? true))
                        .BindTo(this, x => x.IsLegacyKeywordEditable));

            // The title limit follows Pres: DocumentModelTitleMaxLength for a non-null, non-legacy
            // presentation, and LegacyTitleMaxLength otherwise, including when Pres is null.
            AddRxDisposable(
                this.WhenAnyValue(x => x.Pres, (pres) => pres?.IsLegacyPresentation == false ? DocumentModelTitleMaxLength : LegacyTitleMaxLength)
                        .BindTo(this, x => x.TitleMaxLength));
            // Either the slide tray or the navigation notes being open counts as the tray being
            // open. OnSlideTrayClosed runs only when both are false, and one of the two handlers
            // also runs immediately on subscription.
            AddRxDisposable(this.WhenAnyValue(
                                vm => vm.IsSlideTrayOpen,
                                vm => vm.IsShowingNaviNotes)
                        .Subscribe(x =>
                        {
                            if (x.Item1 || x.Item2) OnSlideTrayOpened();
                            else OnSlideTrayClosed();
                        }));
            // The Where filter refreshes the toolbar buttons only when the toolbar opens, not when
            // it closes.
            AddRxDisposable(this.WhenAnyValue(vm => vm.IsToolbarOpen)
                                .Where(IsToolbarOpen => IsToolbarOpen)
                                .Subscribe(_ => UpdateToolBarButtons()));

            // Changing the selected thumbnail can change which toolbar buttons apply, so the
            // buttons are refreshed.
            AddRxDisposable(_vMThumbnailPane.WhenAnyValue(vm => vm.SelectedThumbnail)
                                .Subscribe(_ => UpdateToolBarButtons()));

            AddRxDisposable(this.WhenAnyValue(vm => vm.HasSlideNotes)
                                .BindTo(this.VMBottomNavBar, navBar => navBar.HasSlideNotes));

            // Skip(1) drops the nav bar's initial ClmSlideViewMode, so only later changes are
            // forwarded to RequestClmSlideViewMode.
            this.AddRxDisposable(
                VMBottomNavBar.WhenAnyValue(vm => vm.ClmSlideViewMode)
                    .Skip(1)
                    .Subscribe(x => RequestClmSlideViewMode(x)));

            // One-way bindings push the nav bar's zoom factor and this view model's preview-pane
            // visibility into the thumbnail pane.
            this.AddRxDisposable(VMBottomNavBar.WhenAnyValue(vm => vm.ThumbnailZoomFactor)
                    .BindTo(VMThumbnailPane, pane => pane.ThumbnailZoomFactor));

            this.AddRxDisposable(this.WhenAnyValue(vm => vm.IsPreviewPaneVisible).BindTo(this.VMThumbnailPane, pane => pane.IsPreviewPaneVisible));

            // Any change to PresentMode or ClmSlideViewMode re-raises the UI property
            // notifications that depend on them.
            this.AddRxDisposable(this.WhenAnyValue(vm => vm.PresentMode, vm => vm.ClmSlideViewMode)
                                     .Subscribe(_ => RaiseUIPropertyChanges()));

            AddRxDisposable(this.WhenAnyValue(vm => vm.IsPresentModeFindPresentationMode)
                                .BindTo(VMBottomNavBar, x => x.IsPresentModeFindPresentationMode));

            // Edit Mode Subscribes to the _player's state, but updates the buttons and other
            // UI elements within the Player
            AddRxDisposable(this.WhenAnyValue(x => x.EditMode)
                                .Subscribe(x => VMBottomNavBar.IsPlayerEditMode = x != ClmPlayerEditMode.None));
            // This second EditMode subscription is marshalled to the main thread for
            // OnEditModeChanged. The nav bar flag above is set on whatever thread changes
            // EditMode.
            AddRxDisposable(this.WhenAnyValue(x => x.EditMode)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(x => OnEditModeChanged()));

            // Reactions show in the toolbar only while the toolbar is open and reactions are
            // available.
            this.AddRxDisposable(
                this.WhenAnyValue(
                        vm => vm.IsToolbarOpen,
                        vm => vm.AreReactionsAvailable)
                    .Subscribe(x => AreToolbarReactionsAvailable = (x.Item1 && x.Item2)));

            // OnPresenterViewOpen runs for every IsOpen value, including false, and also once on
            // subscription.
            AddRxDisposable(_presenterView.WhenAnyValue(x => x.IsOpen)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(x => OnPresenterViewOpen()));
            // The back button is hidden while creating or editing. Otherwise it shows in the
            // single-window layout or in either find-presentation mode. The title text box is made
            // visible on every emission.
            AddRxDisposable(this.WhenAnyValue(x => x.IsNewOrEditMode)
                                .Subscribe(isNewOrEditMode =>
                                {
                                    IsGoBackButtonVisible = !isNewOrEditMode && (IClmWindowingLayout.IsSingleWindow || IsAnyFindPresentationMode);
                                    IsTitleTextBoxVisible = true;
                                }));

            // OnCallModeChanged is called on the main thread whenever call mode is switched on the
            // call report service.
            AddRxDisposable(_callReportService.WhenAnyValue(x => x.IsCallModeEnabled)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(_ => OnCallModeChanged()));
            // IsShowingModalOrPrompt is true while either a modal or a prompt is shown. Pipelines
            // further down read it.
            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingModal, x => x.IsShowingPrompt)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe(_ => IsShowingModalOrPrompt = IsShowingPrompt || IsShowingModal));
            AddRxDisposable(this.WhenAnyValue(x => x.IsMediaUnavailable)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateMenus()));
            // The property chain resubscribes when Pres is replaced, so the button follows the
            // current presentation's IsSendPresentationEnabled.
            AddRxDisposable(this.WhenAnyValue(x => x.Pres.IsSendPresentationEnabled)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isSendPresentationEnabled => IsSendPresentationButtonEnabled = isSendPresentationEnabled));

            // Visible only when the button is enabled, the player is in Normal state and not in
            // new or edit mode. Example: enabled but in Present state gives hidden.
            AddRxDisposable(this.WhenAnyValue(x => x.IsSendPresentationButtonEnabled, x => x.PresentMode, x => x.IsNewOrEditMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => IsSendPresentationButtonVisible = (x.Item1 && x.Item2 == ClmPresentState.Normal && !x.Item3)));

            // The non-short-circuit | gives the same result as ||: any of the four being true
            // makes NotReadyToPresent true.
            AddRxDisposable(this.WhenAnyValue(x => x.IsFindPresentationMode, x => x.IsFullScreenPopupOpen, x => x.IsShowingModalOrPrompt, x => x.IsNewOrEditMode, (x1, x2, x3, x4) => x1 | x2 | x3 | x4)
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Subscribe(x => NotReadyToPresent = x));
            // IsCustomPresentationNameInvalidPromptOpen is added to the modal/prompt and
            // full-screen popup flags to form IsShowingAnyPopup.
            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingModalOrPrompt,
                                              x => x.IsFullScreenPopupOpen,
                                              x => x.IsCustomPresentationNameInvalidPromptOpen,
                                              (isShowingModalOrPrompt, isFullScreenPopupOpen, isCustomPresentationNameInvalidPromptOpen) => isShowingModalOrPrompt | isFullScreenPopupOpen | isCustomPresentationNameInvalidPromptOpen)
                   .BindTo(this, x => x.IsShowingAnyPopup));

            // The flag is true only while a popup is shown and PresentMode is Present. For
            // example, a modal in Normal state gives false.
            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingAnyPopup, x => x.PresentMode, (isShowingAnyPopup, presentMode) => isShowingAnyPopup && presentMode == ClmPresentState.Present)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, x => x.IsShowingAnyPopupInPresentMode));
            
            // Toolbar buttons are refreshed on the main thread each time IsShowingAnyPopup
            // changes.
            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingAnyPopup)
                   .ObserveOn(RxApp.MainThreadScheduler)
                   .Subscribe(_ => UpdateToolBarButtons()));

            // This reads the PresenterView property, not the _presenterView field, to mirror the
            // presenter view's popup state into this view model.
            AddRxDisposable(PresenterView.WhenAnyValue(x => x.IsAnyPopupOpen)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, x => x.IsShowingAnyPopupInPresenterView));
            // Last step of the popup chain (modal/prompt, then any popup, then present-mode
            // popup): true when a popup is open in present mode or in the presenter view.
            AddRxDisposable(this.WhenAnyValue(x => x.IsShowingAnyPopupInPresentMode, x => x.IsShowingAnyPopupInPresenterView, (isShowingAnyPopupInPresentMode, isShowingAnyPopupInPresenterView) => isShowingAnyPopupInPresentMode | isShowingAnyPopupInPresenterView)
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, x => x.IsShowingAnyPopupInPresentModeOrPresenterView));
        }
    }
}
