/*
 * Drives the slide-navigation, reaction and "more actions" buttons of the player. It keeps their
 * enabled flags and the "X of Y" position text in sync with the player and content-viewer view
 * models through Rx subscriptions. Button commands are forwarded to the player view model or to
 * the presenter window's slide tray. The constructor fills in the current state once and then
 * subscribes to changes. Cleanup releases the subscriptions and drops both view-model references.
 */
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using ClmPlayer.Properties;
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Input;
using MelneDor.Common.Applications.Infrastructure;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Settings;

namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// Bindable state and commands for the slide-action bar. Nothing is cached from the content
    /// viewer; it is read again on each update.
    /// </summary>
    public class VMSlideActions : ViewModelBase, IVMSlideActions
    {
        #region Member Variables

        /// <summary>
        /// Source of reaction and more-actions state and target of the forwarded commands; set to
        /// null by Cleanup.
        /// </summary>
        private VMClmPlayer _clmPlayerVM;
        /// <summary>
        /// Supplies the slide tray that decides whether previous/next is possible and performs the
        /// move.
        /// </summary>
        private IVMPresenterWindow _presenterWindowVM;
        private IMessageService _messageService;

        #region More Actions        

        private RelayCommand _moreActionsCmd = null;
        private bool _isMoreActionsEnabled = false;

        #endregion

        #region Previous Slide

        private bool _isPreviousSlideEnabled = false;
        private RelayCommand _previousSlideCmd = null;

        #endregion

        #region Next Slide

        private bool _isNextSlideEnabled = false;
        private RelayCommand _nextSlideCmd = null;

        #endregion

        #region Reactions

        private RelayCommand _positiveReactionCmd = null;
        private bool _areReactionEnabled = false;
        private RelayCommand _neutralReactionCmd = null;
        private RelayCommand _negativeReactionCmd = null;

        #endregion

        #region Slide position        

        /// <summary>
        /// Holds the localized "X of Y" or "No Slides" text; the constructor replaces the empty
        /// value at once.
        /// </summary>
        private string _slidePosition = string.Empty;

        #endregion

        #endregion

        #region Constructor and Public Methods
        /// <summary>
        /// Both arguments must be non-null: ClmContentViewerVM and UpdateSlideSelection dereference
        /// them without checks.
        /// </summary>
        public VMSlideActions(VMClmPlayer clmPlayerVM, IVMPresenterWindow presenterWindowVM)
        {
            _clmPlayerVM = clmPlayerVM;
            _presenterWindowVM = presenterWindowVM;

            // Grab instance of just created Message Service
            _messageService = ServiceLocator.Current.GetInstance<IMessageService>();

            // Update slide selection when there is content array updated
            UpdateSlideSelection();

            // Observe for MoreActions Changes
            AddRxDisposable(_clmPlayerVM.WhenAnyValue(x => x.IsMoreActionsEnabled).Subscribe(_ =>
            {
                // WhenAnyValue also emits the current value on subscription, so this flag is in
                // sync from the start.
                IsMoreActionsEnabled = _clmPlayerVM.IsMoreActionsEnabled;
            }));

            // Observe for navigation disabled value changes
            // Subscribe to IsNavigationDisabled property changes and update slide Tray values when property changes
            AddRxDisposable(ClmContentViewerVM.WhenAnyValue(x => x.IsNavigationDisabled).ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                // Recomputes previous/next state, position text and reaction availability on the
                // UI thread.
                UpdateSlideSelection();
            }));

            // Observe for reaction changes
            AddRxDisposable(_clmPlayerVM.WhenAnyValue(x => x.AreReactionsAvailable)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(x =>
            {
                // Driven by the player's availability, which UpdateSlideSelection asks the player
                // to recompute.
                AreReactionsEnabled = x;
            }));
        }

        #endregion

        #region More Actions Region
        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public ICommand MoreActionsCmd => _moreActionsCmd ?? (_moreActionsCmd = new RelayCommand(MoreActions));

        void MoreActions()
        {
            // Delegates to the player's own command; after Cleanup the null check turns this into
            // a no-op.
            _clmPlayerVM?.MoreActionsCmd.Execute(null/*sender to match execute method signature*/);
        }

        public bool IsMoreActionsEnabled
        {
            get
            {
                return _isMoreActionsEnabled;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isMoreActionsEnabled, value);
            }
        }

        #endregion

        #region Previous Slide Button Region

        public bool IsPreviousSlideEnabled
        {
            get
            {
                return _isPreviousSlideEnabled;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isPreviousSlideEnabled, value);
            }
        }
        public ICommand PreviousSlideCmd => _previousSlideCmd ?? (_previousSlideCmd = new RelayCommand(PreviousSlideAction));

        void PreviousSlideAction()
        {
            // The slide tray moves the slide; the enabled flags are refreshed separately through
            // UpdateSlideSelection.
            _presenterWindowVM?.SlideTrayVM.GoPrevSlide();
        }

        #endregion

        #region Next Slide Button Region
        public bool IsNextSlideEnabled
        {
            get
            {
                return _isNextSlideEnabled;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isNextSlideEnabled, value);
            }
        }
        public ICommand NextSlideCmd => _nextSlideCmd ?? (_nextSlideCmd = new RelayCommand(NextSlideAction));

        void NextSlideAction()
        {
            _presenterWindowVM?.SlideTrayVM.GoNextSlide();
        }
        #endregion

        #region Reaction

        public ICommand PositiveReactionCmd => _positiveReactionCmd ?? (_positiveReactionCmd = new RelayCommand(PositiveReaction));

        void PositiveReaction()
        {
            _clmPlayerVM?.ReactionPositiveCmd.Execute(null/*sender to match execute method signature*/);
        }

        public bool AreReactionsEnabled
        {
            get
            {
                return _areReactionEnabled;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _areReactionEnabled, value);
            }
        }

        public ICommand NeutralReactionCmd => _neutralReactionCmd ?? (_neutralReactionCmd = new RelayCommand(NeutralReaction));

        void NeutralReaction()
        {
            _clmPlayerVM?.ReactionNeutralCmd.Execute(null/*sender to match execute method signature*/);
        }

        public ICommand NegativeReactionCmd => _negativeReactionCmd ?? (_negativeReactionCmd = new RelayCommand(NegativeReaction));

        void NegativeReaction()
        {
            _clmPlayerVM?.ReactionNegativeCmd.Execute(null/*sender to match execute method signature*/);
        }

        #endregion

        #region Slide Position

        public string SlidePosition
        {
            get
            {
                return _slidePosition;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref _slidePosition, value);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Dereferences _clmPlayerVM directly, so it is only valid before Cleanup.
        /// </summary>
        private VMClmContentViewer ClmContentViewerVM => _clmPlayerVM.VmClmContentViewer; 

        public void UpdateSlideXofY()
        {
            // The "No Slides" text is the default and is kept when the content list is empty.
            string slidePositionString = _messageService.GetMessageText("NO_SLIDES", MessageCatalogConstants.MSG_CAT_CLM, "No Slides");
            if (ClmContentViewerVM.ContentItems.Count > 0)
            {
                string slideOverTotalFormatText = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_X_OF_Y, MessageCatalogConstants.MSG_CAT_CLM, "{0} of {1}");
                // ContentIndex is zero-based; index 2 of 10 items gives "3 of 10" with the default
                // format.
                slidePositionString = string.Format(slideOverTotalFormatText, ClmContentViewerVM.ContentIndex + 1, ClmContentViewerVM.ContentItems.Count);
            }
            SlidePosition = slidePositionString;
        }

        public void UpdateSlideSelection()
        {
            // Both flags fall back to false when the presenter window has no slide tray.
            IsPreviousSlideEnabled = _presenterWindowVM.SlideTrayVM != null && _presenterWindowVM.SlideTrayVM.IsPrevSlideEnabled;
            IsNextSlideEnabled = _presenterWindowVM.SlideTrayVM != null && _presenterWindowVM.SlideTrayVM.IsNextSlideEnabled;
            UpdateSlideXofY();

            // Makes the player recompute reaction availability, which flows back into
            // AreReactionsEnabled through the subscription.
            _clmPlayerVM?.UpdateReactionsAvailability();
        }

        public void Cleanup()
        {
            // Subscriptions are disposed before the references are nulled, so no later
            // notification reaches the cleared fields.
            CleanupRxDisposables();
            _presenterWindowVM = null;
            _clmPlayerVM = null;
        }
        #endregion
    }
}
