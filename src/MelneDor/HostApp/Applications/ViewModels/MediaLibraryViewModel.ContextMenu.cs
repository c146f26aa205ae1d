/*
 * Builds the media library's right-click menu from the current selection, and also hosts the
 * send-presentation panel, user prompts, several bindable labels and open-by-id helpers.
 * UpdateContextMenuVisibility turns SelectedPresentation, SelectedPresentations and the windowing
 * mode into a set of visibility flags. InitContextMenu recomputes those flags first, then empties
 * and refills the supplied MenuFlyout in a fixed order, adding separators only where needed. The
 * two OpenPresentation methods look up a presentation by id and slide, then either launch the
 * player directly or navigate and publish a GoToSlideEvent. CloseFullScreenPopups cancels at most
 * one open label popup per call and reports whether it did.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using Splat;
using System.Data;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Models.ViewModels;
using Tortenex.CrmDesktop.DisplayFunctions.Features;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.Universal.Models;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Navigation;
using Tortenex.CrmDesktop.ViewModels.Interfaces.PresentationCollection;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Tortenex.CrmDesktop.ViewModels.Models.Events;
using Tortenex.CrmDesktop.ViewModels.Resources;
using Tortenex.CrmDesktop.ViewModels.Services;
using Tortenex.CrmDesktop.Views.Components;
using Tortenex.CrmDesktop.Views.Converters;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Services.Core;
using Tortenex.CrmDesktop.ValroNor;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces.ClmPlayer;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Database;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Wrappers.ZoomSdk;
using MelneDor.HostApp.Applications.Handlers;
using MelneDor.HostApp.Applications.Interfaces.Controls;
using MelneDor.HostApp.Applications.Models;
using SeltaVo.AI;
using SeltaVo.FileSystem;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVoCommon;
using SeltaVoData.VMOD;
using Prism.Events;
using Windows.Storage.Pickers;
using Windows.Storage;
using MelneDor.HostApp.Applications.Services.Core.WindowsApp.ClmPlayer;
using ClmPlayer.Applications.Features.Services;
using System.Reactive;
using ClmPlayer.Applications.Features.Models.PowerPoint;
using ClmPlayer.Applications.Features.ViewModels;
using MelneDor.HostApp.Applications.Features.Models;
using MelneDor.Common.Applications.Features.Models;
using MelneDor.Common.Applications.Models.Media;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Models.PresentationCollection;
using MelneDor.HostApp.Applications.ViewModels.MediaLibrary;
using MelneDor.Common.Applications.Features.Services.Apptentive;
using Tortenex.CrmDesktop.ViewModels.Services.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Features.AI.PresentWithTortenexAi;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
    {
        #region ContextMenuMethods
        /// <summary>
        /// Recomputes every context-menu flag from the current selection. Items that act on one
        /// presentation need IsSingleValidPresentationSelected and then defer to that
        /// presentation's own flag; only Open, Download and Send can apply to a multi-selection.
        /// </summary>
        private void UpdateContextMenuVisibility()
        {
            if (IClmWindowingLayout.IsSingleWindow)
            {
                //only check the one selected presentation
                IsOpenPresentationVisible = IsSingleValidPresentationSelected && SelectedPresentation.IsOpenPresentationVisible;
            }
            else
            {
                //if any are true, set to true
                IsOpenPresentationVisible = SelectedPresentations != null && SelectedPresentations.Any(x => x.IsOpenPresentationVisible);
            }

            IsDuplicatePresentationVisible = IsSingleValidPresentationSelected && SelectedPresentation.IsDuplicatePresentationVisible;
            IsDeletePresentationVisible = IsSingleValidPresentationSelected && SelectedPresentation.IsDeletePresentationVisible;
            IsEditPresentationVisible = IsSingleValidPresentationSelected && SelectedPresentation.IsEditPresentationVisible;

            // Visible as soon as any selected presentation is not downloaded. For example, with
            // three selected and one not downloaded, Download shows; with a null selection list it
            // is hidden.
            IsDownloadPresentationsVisible = SelectedPresentations != null && SelectedPresentations.Any(x => x.IsDownloaded == false);

            IsSendPresentationVisible = IsSendPresentationButtonVisible();

            IsStartSlideshowVisible = IsSingleValidPresentationSelected && SelectedPresentation.IsStartSlideshowVisible;

            // Runs last so the favorites item follows the same selection that the other flags were
            // computed from.
            SetFavoriteContextItem();
        }

        /// <summary>
        /// A null list makes the Count comparison null == 1, which is false, so no single-item
        /// action shows without a list.
        /// </summary>
        private bool IsSingleValidPresentationSelected => SelectedPresentations?.Count == 1 && SelectedPresentation != null;

        /// <summary>
        /// Make the decision to show the Send Presentation menu option or not.
        /// 
        /// If only 1 presentation is selected:
        ///     show Send Presentation if pres is downloaded && IsSendPresentationEnabled
        ///     
        /// Otherwise:
        ///     show Send Presentation only if ALL are downloaded && IsSendPresentationEnabled
        ///     and the approved email share is available for them
        /// </summary>
        private bool IsSendPresentationButtonVisible()
        {
            // A null entry counts as not shareable, so one null presentation in a multi-selection
            // makes All fail.
            static bool IsPresentationShareable(IMediaLibraryClmPresentationViewModel pres) =>
                pres is not null && pres.IsDownloaded && pres.IsSendPresentationEnabled;

            // The single-selection path never asks the share service, so one downloaded
            // presentation with sending enabled is enough.
            bool isSinglePresentation = SelectedPresentations?.Count == 1 && IsPresentationShareable(SelectedPresentation);

            // The multi-selection path needs every item shareable and the share service to approve
            // the whole set. Enumerable.All returns true for an empty list, so for an empty
            // selection the result is whatever IsApprovedEmailShareAvailable returns for an empty
            // sequence.
            bool allApprovedPres = SelectedPresentations is not null && SelectedPresentations.All(IsPresentationShareable) &&
                                    _sharePresentationDataService.IsApprovedEmailShareAvailable(SelectedPresentations.Select(x => x.Presentation));

            return isSinglePresentation || allApprovedPres;
        }

        /// <summary>
        /// With no selected presentation, SelectedPresentation?.IsTraining is null and null ==
        /// false is false, so the item is disabled. Training presentations also disable it.
        /// </summary>
        public void SetFavoriteContextItem()
        {
            //if faves are enabled, and the selected pres is set to a type with favorite enabled, then show faves in the context menu
            IsFavoritesContextItemEnabled = IsFavoritesEnabled && SelectedPresentation?.IsTraining == false;
        }

        /// <summary>
        /// Rebuilds the flyout from scratch each time it is called, so the menu always matches the
        /// selection at the moment it opens.
        /// </summary>
        public void InitContextMenu(MenuFlyout flyout)
        {
            // Must run before any item is added, because every CheckAndAdd call below reads the
            // flags it sets.
            UpdateContextMenuVisibility();

            // The same flyout is reused, so old items are removed first to keep entries from
            // doubling on each open.
            flyout.Items.Clear();

            // If this is a presentation that can't be sent, allow user to open it via the send button
            var mediaButtonCommand = (SelectedPresentation?.IsPowerPointPresentation == true || SelectedPresentation?.IsWebsitePresentation == true)
                ? StartSlideshowCommand
                : Share;

            // Open in or Present
            CheckAndAddMenuFlyoutItem(IsOpenPresentationVisible, flyout, OpenPresentationsButtonLabel, mediaButtonCommand);

            // Start Slideshow
            CheckAndAddMenuFlyoutItem(IsStartSlideshowVisible, flyout, StartSlideshowLabel, StartSlideshowCommand);

            // Download
            CheckAndAddMenuFlyoutItem(IsDownloadPresentationsVisible, flyout, DownloadPresentationsButtonLabel, DownloadPresentationsCommand);

            //Add Seperator if needed
            CheckAndAddMenuSeperatorItem(
                (IsOpenPresentationVisible || IsDownloadPresentationsVisible) &&
                (IsSendPresentationVisible || IsFavoritesContextItemEnabled || IsLabelsEnabled || IsDuplicatePresentationVisible || IsEditPresentationVisible || 
                IsDeletePresentationVisible), flyout);

            // Send Presentation, Favorite, Labels, Duplicate
            CheckAndAddMenuFlyoutItem(IsSendPresentationVisible, flyout, SendPresentationLabel, SendPresentationCommand);
            CheckAndAddMenuFlyoutItem(IsFavoritesContextItemEnabled, flyout, ToggleIsFavoriteButtonLabel, ToggleIsFavoriteCommand);
            CheckAndAddMenuFlyoutItem(IsLabelsEnabled, flyout, AddLabelsButtonLabel, AddLabelsCommand);
            // Duplicate, Edit and Delete only appear for a single valid selection, so for a
            // multi-selection this group ends with Send, Favorite and Labels.
            CheckAndAddMenuFlyoutItem(IsDuplicatePresentationVisible, flyout, DuplicatePresentationLabel, DuplicatePresentationCommand);

            // Edit
            CheckAndAddMenuSeperatorItem(IsEditPresentationVisible, flyout);
            // The separator added just above is skipped when the flyout already ends in one, so
            // Edit never sits below two stacked separators.
            CheckAndAddMenuFlyoutItem(IsEditPresentationVisible, flyout, EditLabel, EditPresentationCommand);

            // Delete
            CheckAndAddMenuSeperatorItem(IsDeletePresentationVisible, flyout);
            // Delete is always added last, after its own separator, so it stays apart from the
            // other actions.
            CheckAndAddMenuFlyoutItem(IsDeletePresentationVisible, flyout, DeletePresentationLabel, DeletePresentationCommand);
        }

        /// <summary>
        /// Adds a single menu item only when addItem is true. Every call in this file leaves
        /// isEnabled at its default of true, so items that are added are always enabled.
        /// </summary>
        private void CheckAndAddMenuFlyoutItem(bool addItem, MenuFlyout flyout, string label, ICommand command, bool isEnabled = true)
        {
            if (addItem)
            {
                flyout.Items.Add(new MenuFlyoutItem { Text = label, Command = command, IsEnabled = isEnabled });
            }
        }

        /// <summary>
        /// Prevents two separators in a row by checking the last item. On an empty flyout
        /// LastOrDefault returns null, which is not a separator, so a separator can become the
        /// first entry when Edit or Delete is the first visible item.
        /// </summary>
        private void CheckAndAddMenuSeperatorItem(bool addItem, MenuFlyout flyout)
        {
            if (addItem && flyout.Items.LastOrDefault() is not MenuFlyoutSeparator)
            {
                flyout.Items.Add(new MenuFlyoutSeparator());
            }
        }
        #endregion ContextMenuMethods

        // unit test helper methods
        public void SetPresentationsForUnitTest(List<IMediaLibraryClmPresentationViewModel> presentations)
        {
            // Atomically sets the load flag to 0, then swaps in the given list as the presentation
            // source.
            Interlocked.Exchange(ref _shouldLoadPresentations, 0);
            _presentations = presentations;
        }

        public void SetAllPresentationsForUnitTest(List<IMediaLibraryClmPresentationViewModel> presentations)
        {
            _allPresentations = presentations;
        }

        // unit test helper methods
        public void DownloadAllNeededPresentationUpdatesForUnitTest(List<IMediaLibraryClmPresentationViewModel> presentationsRequiringAutoDownload = null)
        {
            // A null argument is replaced with an empty list, so the private download method is
            // never given null.
            downloadAllNeededPresentationUpdates(presentationsRequiringAutoDownload ?? new List<IMediaLibraryClmPresentationViewModel>());
        }

        #region ISendPresentationParentContainer
        /// <summary>
        /// Declared to satisfy ISendPresentationParentContainer; nothing in this file raises it.
        /// </summary>
        public event EventHandler SendPresentationParentContainer_UserTriggeredClosingEvent;

        private ISendPresentationVM _sendPresentationVM;
        public ISendPresentationVM SendPresentationVM
        {
            get
            {
                // Created lazily on first read. Assigning through the setter rather than the field
                // raises a change notification for bindings.
                if (_sendPresentationVM == null)
                {
                    // In single-window mode the shared instance comes from the service locator;
                    // otherwise a new instance is built with this view model as its parent
                    // container.
                    SendPresentationVM = IClmWindowingLayout.IsSingleWindow ?
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<ISendPresentationVM>() :
                        new SendPresentationVM(_messageService, _settingsService, _logger, _fileSystemService, this); //the presenter doesn't support multiple tasks, so create a new instance per window to prevent state conflicts
                }

                return _sendPresentationVM;
            }

            set => SetProperty(ref _sendPresentationVM, value);
        }

        public void OnSendPresentation()
        {
            // Does nothing when there is no visual-order selection; otherwise it shares the
            // selection's send properties in the order shown on screen, with null as the second
            // argument.
            if (SelectedPresentationsVisualOrder != null)
            {
                SendPresentationVM.Share(SelectedPresentationsVisualOrder.Select(x => x.SendPresentationProps), null);
            }
        }

        /// <summary>
        /// Both flags are set to the same value, so the full-screen popup state follows the send
        /// panel being open or closed.
        /// </summary>
        public void OnSendPresentationOpen(bool isOpen)
        {
            IsFullScreenPopupOpen = isOpen;
            IsSendPresentationOpen = isOpen;
        }
        #endregion ISendPresentationParentContainer

        public double TileViewMinimumItemWidth { get => _tileViewMinimumItemWidth; set => SetProperty(ref _tileViewMinimumItemWidth, value); }
     
        public double TileViewMinimumWidth { get => _tileViewMinimumWidth; set => SetProperty(ref _tileViewMinimumWidth, value); }

        /// <summary>
        /// The prompt is shown without awaiting it, so this method returns before the user
        /// dismisses the dialog.
        /// </summary>
        public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Small)
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<ICrmWindowProvider>().ShowUserPromptWindow(new UserPromptInfo(title, message, okButton), dialogSize);
        }

        /// <summary>
        /// UserPromptInfo receives cancelButton before okButton here, the reverse of how ShowError
        /// passes its single button. Only a Primary result yields true; any other result, including
        /// Secondary or None, yields false.
        /// </summary>
        public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Small)
        {
            ContentDialogResult result = await CommonServiceLocator.ServiceLocator.Current.GetInstance<ICrmWindowProvider>().ShowUserPromptWindow(new UserPromptInfo(title, message, cancelButton, okButton), dialogSize);

            return result == ContentDialogResult.Primary;
        }

        public string FindPresentationCloseLabel
        {
            get => _findPresentationCloseLabel;
            set => SetProperty(ref _findPresentationCloseLabel, value);
        }

        public string WhatWouldYouLikeLabel
        {
            get => _whatWouldYouLikeLabel;
            set => SetProperty(ref _whatWouldYouLikeLabel, value);
        }

        public string FindResearchLabel
        {
            get => _findResearchLabel;
            set => SetProperty(ref _findResearchLabel, value);
        }

        public string AskTortenexAILabel
        {
            get => _askTortenexAILabel;
            set => SetProperty(ref _askTortenexAILabel, value);
        }

        public string RecentConversationLabel
        {
            get => _recentConversationLabel;
            set => SetProperty(ref _recentConversationLabel, value);
        }

        public ICommand FindPresentationCloseButtonCommand
        {
            get
            {
                // Created on first read with ??= and then cached, so bindings always get the same
                // command instance.
                return _findPresentationCloseButtonCommand ??= new RelayCommand(
                    execute: () =>
                    {
                        OnFindPresentationClose();
                    });
            }
        }

        public ItemsSelectionMode PresentationsSelectionMode
        {
            get => _presentationsSelectionMode;
            set => SetProperty(ref _presentationsSelectionMode, value);
        }

        private void OnFindPresentationClose()
        {
            // Publishes a payload-less event; subscribers decide how to close find-presentation
            // mode.
            _eventAggregator.GetEvent<PresentModeFindPresentationCloseEvent>().Publish();
        }

        /// <summary>
        /// Opens a presentation at a given slide in normal mode. A blank id or an id that is not in
        /// Presentations returns silently. The id match ignores case and searches the full list,
        /// not just the filtered one.
        /// </summary>
        public void OpenPresentationInNormalMode(string presId, string keyMessageId)
        {
            if (string.IsNullOrWhiteSpace(presId))
            {
                return;
            }

            IMediaLibraryClmPresentationViewModel presentation = Presentations.FirstOrDefault(x => string.Equals(x.PresId, presId, StringComparison.OrdinalIgnoreCase));

            if (presentation == null)
            {
                return;
            }

            // Now set the selected presentation to the requested presId (if it exists in the search filter), otherwise launchClmPlayer will be passed an empty presentation
            if (SearchedAndFilteredPresentations.Contains(presentation))
            {
                SelectedPresentation = presentation;
            }

            int index = 0;
            // Slide lookup also ignores case. For slides [A, B, C], keyMessageId "b" gives index
            // 1; no match, such as "x", leaves index at 0, so the player starts on the first
            // slide.
            var logicalPresentationSlide = presentation.Slides.FirstOrDefault(x => string.Equals(x.KeyMessage.KeyMessageId, keyMessageId, StringComparison.OrdinalIgnoreCase));
            if (logicalPresentationSlide != null)
            {
                index = presentation.Slides.IndexOf(logicalPresentationSlide);
            }

            // Carries the current find-presentation flags into the player so it opens in the same
            // mode the library is in.
            launchClmPlayer(presentation,
                            new GoToSlideParameters { IsFindPresentationMode = IsFindPresentationMode,
                                                      IsPresentModeFindPresentationMode = IsPresentModeFindPresentationMode,
                                                      StartIndex = index,
                                                      PresentState = ClmPresentState.Normal });
        }

        /// <summary>
        /// Same lookup and slide resolution as the normal-mode method, but instead of launching the
        /// player it navigates to the media library and requests the slide by event.
        /// </summary>
        public void OpenPresentationInPresentMode(string presId, string keyMessageId)
        {
            if (string.IsNullOrWhiteSpace(presId))
            {
                return;
            }

            IMediaLibraryClmPresentationViewModel presentation = Presentations.FirstOrDefault(x => string.Equals(x.PresId, presId, StringComparison.OrdinalIgnoreCase));

            if (presentation == null)
            {
                return;
            }

            // Now set the selected presentation to the requested presId (if it exists in the search filter)
            if (SearchedAndFilteredPresentations.Contains(presentation))
            {
                SelectedPresentation = presentation;
            }

            int index = 0;
            var logicalPresentationSlide = presentation.Slides.FirstOrDefault(x => string.Equals(x.KeyMessage.KeyMessageId, keyMessageId, StringComparison.OrdinalIgnoreCase));
            if (logicalPresentationSlide != null)
            {
                index = presentation.Slides.IndexOf(logicalPresentationSlide);
            }

            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().NavigateToMediaLibrary(true);
            // Uses presentation.PresId instead of the presId argument, so the event carries the
            // stored id rather than the caller's casing.
            _eventAggregator.GetEvent<GoToSlideEvent>().Publish(new GoToSlideRequest(presentation.PresId, index, string.Empty, false));
        }

        /// <summary>
        /// Checks in a fixed order: create-label, add-label, then the filters' edit-labels popup.
        /// Only the first open one is cancelled and true is returned; a caller must call again to
        /// close the next. It returns false when none is open.
        /// </summary>
        public bool CloseFullScreenPopups()
        {
            if (CreateLabelVM is not null && CreateLabelVM.IsCreateLabelsOpen)
            {
                CreateLabelVM.CancelCommand.Execute(null);
                return true;
            }
            
            if (AddLabelVM is not null && AddLabelVM.IsAddLabelsOpen)
            {
                // CancelAddLabels is a ReactiveUI command, and its Execute returns an observable
                // that does nothing until subscribed, so the Subscribe call is what actually runs
                // the cancel.
                AddLabelVM.CancelAddLabels.Execute().Subscribe();
                return true;
            }

            if (MediaLibraryTopBarVM is not null)
            {
                // A null FiltersVm is treated as a closed popup through the ?? false fallback.
                if (MediaLibraryTopBarVM.FiltersVm?.IsEditLabelsPopupOpen ?? false)
                {
                    MediaLibraryTopBarVM.FiltersVm.CancelEditCommand.Execute(null);
                    return true;
                }
            }

            return false;
        }
    }
}
