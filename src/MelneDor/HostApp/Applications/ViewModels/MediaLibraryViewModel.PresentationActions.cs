/*
 * Handles presentation-level actions in the media library: revalidating citations across
 * conversations, building and refreshing the navigation tabs, creating, duplicating, naming and
 * deleting custom presentations, opening a requested slide, and reacting to download controller
 * events. New and duplicate requests go through DuplicatePresentation and LaunchNewPresentation,
 * which either build a fresh custom record or clone an existing view model, and then hand it to
 * _clmPlayerService. Deletion confirms with a dialog, deletes through the custom presentation
 * service and then reloads through UpdatePresentations and RefreshPresentationsFromDB. Download
 * callbacks update presentation statuses, including parents that contain the finished
 * presentation, and then publish DownloadFinishedEvent. The methods share Conversations,
 * NavigationViewModes, Presentations, _allPresentations and the _downloadController state.
 */
using SeltaVo.Service;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Windows.ApplicationModel.Resources;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.Services;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Models;
using SeltaVo.Utilities;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Context;
using MelneDor.Common.Applications.Utilities;
using MelneDor.HostApp.Applications.Models;
using MelneDor.Common.Applications.Serivces.Events;
using MelneDor.Common.Applications.Services.Events;
using MelneDor.Common.Applications.Managers;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync.Download;
using MelneDor.Common.Core.Utilities;
using SeltaVo.IoC;
using Tortenex.CrmDesktop.ViewModels;
using System;
using System.Management;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ClmPlayer.Interfaces;
using ClmPlayer.Settings;
using ClmPlayer.UI;
using ClmPlayer.UI.Components.KeyMessages;
using ClmPlayer.UI.Components.Legends;
using ClmPlayer.UI.Components.Slides.Annotation;
using ClmPlayer.UI.Components.Slides.Chart.Delegates;
using ClmPlayer.UI.UserControls;
using CommunityToolkit.WinUI.UI.Controls;
using CommunityToolkit.WinUI.Notifications.RawNotifications;
using DataModelsShared.Enums;
using Prism.Events;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Features.AI.Connection;
using Tortenex.CrmDesktop.Common.Features.AI.Conversation;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.AISearch;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Features;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.AiSearch;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Models.Events;
using Tortenex.CrmDesktop.Common.Models.Source;
using Tortenex.CrmDesktop.Common.Models.Source.Events;
using Tortenex.CrmDesktop.Common.Services;
using Tortenex.CrmDesktop.Common.UI;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Models.AI;
using Tortenex.CrmDesktop.ViewModels.UserControls;
using Tortenex.CrmDesktop.Views.UserControls;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Managers;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Serivces.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Events;
using MelneDor.Common.Applications.Utilities;
using MelneDor.Common.Constants;
using MelneDor.Common.Core.Utilities;
using MelneDor.Common.Services.Event;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Commands;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Helpers;
using MelneDor.HostApp.Applications.Managers;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Media;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Utilities;
using SeltaVo.HostApp.Models;
using SeltaVo.HostApp.Services;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Query;
using SeltaVo.Service;
using SeltaVo.Service.Interfaces;
using SeltaVo.Service.Providers;
using SeltaVo.Settings;
using SeltaVo.Setup;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync.Download;
using SeltaVo.Utilities;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Offline;
using Tortenex.CrmDesktop.ValroNor.Models;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Helpers;
using Tortenex.CrmDesktop.Views.Utilities;
using Tortenex.CrmDesktop.Views.Utilities.KeyMessages;
using Tortenex.CrmDesktop.Wrappers;
using Tortenex.CrmDesktop.Wrappers.Assemblies;
using Tortenex.CrmDesktop.Wrappers.ZoomSdk.Assembly;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public partial class MediaLibraryViewModel : BindableBaseThreadSafe, IMediaLibraryViewModel, IMediaLibraryViewModelCommon, ISendPresentationParentContainer, INewPresentationNaming, IMediaUpdateTrigger, IMediaLibraryPresentationProvider
    {
        /// <summary>
        /// The call mode status argument is not used; any call mode change only triggers citation
        /// revalidation across all conversations.
        /// </summary>
        private void CallModeChanged(CallModeStatus obj)
        {
            ValidateCitations();
        }

        /// <summary>
        /// The selected conversation is updated first, then every other one; the reference
        /// comparison keeps the selected conversation from being updated twice, and the
        /// null-conditional call skips null entries in Conversations.
        /// </summary>
        private void UpdateCitationInfo()
        {
            if (SelectedConversation != null)
            {
                SelectedConversation.UpdateCitationInfo();
            }
            foreach (ConversationViewModel conversationViewModel in Conversations)
            {
                if (conversationViewModel != SelectedConversation)
                {
                    conversationViewModel?.UpdateCitationInfo();
                }
            }
        }
        
        /// <summary>
        /// Same order as UpdateCitationInfo: the selected conversation is validated first, then the
        /// rest, with the selected one skipped by reference and null entries ignored.
        /// </summary>
        private void ValidateCitations()
        {
            if (SelectedConversation != null)
            {
                SelectedConversation.ValidateCitations();
            }
            foreach (ConversationViewModel conversationViewModel in Conversations)
            {
                if (conversationViewModel != SelectedConversation)
                {
                    conversationViewModel?.ValidateCitations();
                }
            }
        }

        private void OnFindPresentationModesChanged()
        {
            // When MediaLibraryTopBarVM is null, the search runs with a null text instead of
            // throwing.
            Search.ExecuteSafe(MediaLibraryTopBarVM?.StandardSearchText); //this will refresh the presentations lists when in find presentation mode (presentation browser)
        }

        private void RefreshPresentationsFromDB()
        {
            // The cache is cleared before Presentations is read, so the read on the next line
            // comes after the reset.
            clearPresentationCache();
            _ = Presentations?.Count; // This is done to force presentations to reload.
        }

        private void UpdateNoSearchResults()
        {
            // Only raises the notification; the value of IsNoSearchResults is worked out by its
            // own getter.
            RaisePropertyChanged(nameof(IsNoSearchResults));
        }

        private void UpdateNavigationModes()
        {
            // Returns before any tab is built while no user identifier is available, so
            // NavigationViewModes can still be empty after this call.
            if (CommonServiceLocator.ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>().UserIdentifier.IsNothing(true))
            {
                return;
            }
            string mediaTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_IPAD_MEDIA, MessageCatalogConstants.MSG_CAT_IPAD, "Media");
            // The plural presentation label is derived from the localized media title by the
            // config service, not read from its own catalog entry.
            string presentationsTitle = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().GetPresentationLabelPlural(mediaTitle);
            string mediaAIMessage = SeltaVo.Localization.CrmAIMessageManager.MediaAIMessage;
            string mediaTabTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_MY_PRESENTATIONS, MessageCatalogConstants.MSG_CAT_CLM, "My Presentations");
            string favoritesTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_FAVORITES, MessageCatalogConstants.MSG_CAT_CLM, "Favorites");
            string recentsTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_RECENTS, MessageCatalogConstants.MSG_CAT_CLM, "Recents");
            string trainingTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_TRAINING, MessageCatalogConstants.MSG_CAT_CLM, "Training");
            string websitesTitle = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_WEBSITES, MessageCatalogConstants.MSG_CAT_CLM, "Websites");
            // Stored on the view model so that the build branch, the update branch and bindings
            // all see the same value in this pass.
            IsWebsitePresentationsEnabled = CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsWebsitePresentationsEnabled();
            
            // First build: seven options are added in a fixed order, and the update branch below
            // relies on index 0 being Media AI and index 1 being the presentations tab as
            // fallbacks.
            if (NavigationViewModes.Count == 0)
            {
                NavigationViewModes.Add(new NavigationModeOption(mediaAIMessage, NavigationPaneViewModes.MediaAi));
                NavigationViewModes.Add(new NavigationModeOption(presentationsTitle, NavigationPaneViewModes.CLMPresentations));
                // The third argument carries the same flag that the update branch later assigns to
                // IsVisible for this tab; options built without it are the tabs the update loop
                // never hides.
                NavigationViewModes.Add(new NavigationModeOption(mediaTabTitle, NavigationPaneViewModes.MyPresentations, _customPresentationService.IsAssemblePresentationsEnabled)); //custom/asseble presentations feature flag

                NavigationViewModes.Add(new NavigationModeOption(websitesTitle, NavigationPaneViewModes.WebsitePresentations, IsWebsitePresentationsEnabled));
                NavigationViewModes.Add(new NavigationModeOption(favoritesTitle, NavigationPaneViewModes.Favorites, IsFavoritesEnabled));
                NavigationViewModes.Add(new NavigationModeOption(recentsTitle, NavigationPaneViewModes.Recent));
                NavigationViewModes.Add(new NavigationModeOption(trainingTitle, NavigationPaneViewModes.Training, IsTrainingEnabled));
                // The first tab is Media AI when that feature is enabled, otherwise the
                // presentations tab.
                if (_mediaAgentService.IsMediaAiEnabled)
                {
                    SelectedNavigationViewMode = NavigationViewModes[0];
                }
                else
                {
                    // Writing the backing field bypasses the property setter; the two
                    // RaisePropertyChanged calls after the if/else notify bindings in both cases.
                    _selectedNavigationViewMode = NavigationViewModes[1];
                }
                RaisePropertyChanged(nameof(SelectedNavigationViewMode));
                RaisePropertyChanged(nameof(IsMediaAgentTabSelected));
            }
            else
            {
                // Capture the current selection if any, then update. Media Agent is default if enabled, else use Presentations
                NavigationModeOption currentSelection = NavigationViewModes.FirstOrDefault(x => x.Mode == NavigationPaneViewModes.CLMPresentations) ?? NavigationViewModes[1];
                // Fallback target for a selection whose tab was turned off: Media AI when it is
                // enabled, otherwise the presentations tab.
                if (_mediaAgentService.IsMediaAiEnabled)
                {
                    currentSelection = NavigationViewModes.FirstOrDefault(x => x.Mode == NavigationPaneViewModes.MediaAi) ?? NavigationViewModes[0];
                }

                // Each check below moves the selection only when the selected tab's feature flag
                // is now off; for example, with Training selected, IsTrainingEnabled false and
                // Media AI on, the selection moves to the Media AI option.
                if (SelectedNavigationViewMode.Mode == NavigationPaneViewModes.Favorites  && !IsFavoritesEnabled)
                {
                    SelectedNavigationViewMode = currentSelection;
                }
                if(SelectedNavigationViewMode.Mode == NavigationPaneViewModes.Training && !IsTrainingEnabled)
                {
                    SelectedNavigationViewMode = currentSelection; //technically we do need to update the selection
                }
                if(SelectedNavigationViewMode.Mode == NavigationPaneViewModes.WebsitePresentations && !IsWebsitePresentationsEnabled)
                {
                    SelectedNavigationViewMode = currentSelection; //technically we do need to update the selection
                }
                if (SelectedNavigationViewMode.Mode == NavigationPaneViewModes.MediaAi && !_mediaAgentService.IsMediaAiEnabled)
                {
                    SelectedNavigationViewMode = currentSelection;
                }

                // Titles are reassigned on every option so changed message text shows up;
                // visibility is reset only for flag-controlled tabs, so the presentations and
                // Recent tabs keep whatever visibility they already have.
                foreach (NavigationModeOption navItem in NavigationViewModes)
                {
                    switch (navItem.Mode)
                    {
                    case NavigationPaneViewModes.MediaAi:
                        navItem.IsVisible = _mediaAgentService.IsMediaAiEnabled;
                        navItem.Title = mediaAIMessage;
                        break;
                    case NavigationPaneViewModes.CLMPresentations:
                        navItem.Title = presentationsTitle;
                        break;
                    case NavigationPaneViewModes.MyPresentations:
                        navItem.IsVisible = _customPresentationService.IsAssemblePresentationsEnabled;
                        navItem.Title = mediaTabTitle;
                        break;
                    case NavigationPaneViewModes.Favorites:
                        navItem.IsVisible = IsFavoritesEnabled;
                        navItem.Title = favoritesTitle;
                        break;
                    case NavigationPaneViewModes.Recent:
                        navItem.Title = recentsTitle;
                        break;
                    case NavigationPaneViewModes.Training:
                        navItem.IsVisible = IsTrainingEnabled;
                        navItem.Title = trainingTitle;
                        break;
                    case NavigationPaneViewModes.WebsitePresentations:
                        navItem.IsVisible = IsWebsitePresentationsEnabled;
                        navItem.Title = websitesTitle;
                        break;
                    }
                }
            }
        }

        //called directly from custom presentation after saving
        public void UpdatePresentations(IMediaLibraryClmPresentationViewModel updatedCustomPresVM)
        {
            // Null or non-custom presentations cause no reload; only a saved custom presentation
            // triggers the database refresh.
            if (updatedCustomPresVM != null && updatedCustomPresVM.IsCustom)
            {
                RefreshPresentationsFromDB();
            }
        }

        /// <summary>
        /// A staged save returns without work; any other outcome, including null parameters,
        /// recounts labels for the candidate presentations, and the search reruns only when a save
        /// actually happened.
        /// </summary>
        private void OnAddLabelComplete(AddLabelsCompletedEventParams eventParams)
        {
            // true add - valid save states are - Originating = Cancel or save
            if (eventParams != null && eventParams.SaveMode == SaveMode.Staged)
            {
                return;
            }
            // Converting to a set collapses duplicate presentation IDs before the label counts are
            // recomputed.
            HashSet<string> pressIdList = _presentationCandidatesForLabels.Select(x => x.PresId).ToHashSet();
            _mediaLibraryFiltersViewModel.UpdateLabelCounts(pressIdList);
            if (eventParams?.SaveOccurred == true)
            {
                Search.ExecuteSafe();
            }
        }

        private void OnNewPresentationEvent()
        {
            // Passing null makes LaunchNewPresentation build a blank custom presentation instead
            // of cloning one.
            LaunchNewPresentation(null);
        }

        /// <summary>
        /// Handed to each presentation view model as its DuplicatePresentation callback; a null
        /// argument is ignored and the lookup uses Presentation.Id.
        /// </summary>
        public void duplicatePresentation(IMediaLibraryClmPresentationViewModel pres)
        {
            if (pres == null)
            {
                return;
            }
            DuplicatePresentation(pres.Presentation.Id);
        }

        private void DuplicatePresentation(string presId)
        {
            // Checks run in order: the assemble-presentations flag, then a blank ID, then a lookup
            // in the current Presentations list; any failure returns silently.
            if (!_customPresentationService.IsAssemblePresentationsEnabled)
            {
                return; //feature flag violation
            }
            if (string.IsNullOrWhiteSpace(presId))
            {
                return;
            }

            //find the corresponding presentation that needs to be duplicated
            IMediaLibraryClmPresentationViewModel presToCopyVM = Presentations.FirstOrDefault(p => p.Presentation.Id.Equals(presId)); 
            // An ID that is not in the currently listed Presentations is not duplicated, even if
            // the presentation exists elsewhere.
            if (presToCopyVM == null)
            {   
                //could not find the specified pres to duplicate
                return; 
            }
            LaunchNewPresentation(presToCopyVM);
        }

        /// <summary>
        /// Builds or clones a presentation view model and opens it in the player; nothing happens
        /// while the single-window player is presenting.
        /// </summary>
        private void LaunchNewPresentation(IMediaLibraryClmPresentationViewModel vmSourcePres)
        {
            IMediaLibraryClmPresentationViewModel pres;
            ClmPlayerInfo clmPlayerInfo = _clmPlayerService.SingleWindowCurrentlyOpenClmPlayerInfo;

            // The type pattern means only an IVMClmPlayer in Present state blocks the launch; an
            // empty info or a player of another type does not.
            if (clmPlayerInfo != null && !clmPlayerInfo.IsEmpty && clmPlayerInfo.ClmPlayer is IVMClmPlayer vmClmPlayer && vmClmPlayer.PresentMode == ClmPresentState.Present)
            {
                return;
            }

            // if null create new custom presentation, else clone the passed in presentation (duplication)
            if (vmSourcePres == null)
            {
                LogicalPresentation logicalPres;
                // With the document model enabled, the new record is a "documents" object marked
                // as a custom presentation binder; otherwise it is a clm_presentation__v record.
                if (CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
                {
                    var presDocument = (MDocument) SObjectBuilder.CreateNewInstance("documents", null);
                    presDocument.type__v = "presentation__v";
                    presDocument.lifecycle__v = "custom_presentation__v";
                    presDocument.binder__v = true;
                    logicalPres = new LogicalPresentation(presDocument);
                }
                else
                {
                    logicalPres = new LogicalPresentation((MCLMPresentation)SObjectBuilder.CreateNewInstance("clm_presentation__v", null));
                }

                // The localized "Untitled" text is made unique, giving for example "Untitled",
                // then "Untitled 2" and "Untitled 3" as earlier names become taken.
                logicalPres.Name = GetUniqueName(_messageService.GetMessageText(MessageCatalogConstants.MSG_UNTITLED, MessageCatalogConstants.MSG_CAT_CLM, "Untitled"));
                logicalPres.PresType = "custom__v";
                // The mobile ID is set to the ID of the newly created record.
                logicalPres.MobileId = logicalPres.Id;
                // The callbacks wire the new view model back to this one so it can download, add
                // labels, open, duplicate and delete itself like listed presentations; this view
                // model is passed twice to the constructor.
                pres = new MediaLibraryClmPresentationViewModel(logicalPres, _fileSystemService, _messageService, _dataBaseService, _mediaService, _keyMessageDownloadStatusManager, _favoritesUtils, _usageDataUtils, _metadata, _mediaTypeUtils, _labelUtils, this, _logger, _customPresentationService, this)
                {
                    DownloadPresentation = downloadPres,
                    OpenAddLabels = openAddLabels,
                    SubPresentations = new List<MediaLibraryClmPresentationViewModel>(),
                    SharedResourceKeyMsgs = new List<LogicalKeyMessage>(),
                    OpenSelectedPresentation = this.OpenSelectedPresentation,
                    IsStatusColumnEnabled = this.IsStatusColumnEnabled,
                    DuplicatePresentation = this.duplicatePresentation,
                    DeletePresentationCommand = this.DeletePresentationCommand
                };
            }
            else
            {
                // Cloning fills pres through the out parameter; with the document model enabled,
                // an MDocument backing object gets the same three custom-binder fields as a new
                // record, and any other backing object is kept as cloned.
                vmSourcePres.Clone(out pres);
                if (CommonServiceLocator.ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled())
                {
                    if (pres?.Presentation?.BackingObject is MDocument presDocument)
                    {
                        presDocument.type__v = "presentation__v";
                        presDocument.lifecycle__v = "custom_presentation__v";
                        presDocument.binder__v = true;
                    }
                }
            }

            // pres can be null only when Clone yields null, and in that case no player is
            // launched.
            if (pres != null)
            {
                _clmPlayerService.LaunchClmPlayer(pres, _allPresentations, _sharedSourceKeyMessages, true);
            }
        }
        /// <summary>
        /// An 80-character limit that GetUniqueName uses when trimming names and suffixes.
        /// </summary>
        public int NameMaxLength
        {
            get
            {
                return 80;
            }
        }

        /// <summary>
        /// Tries the trimmed base name, then numbered names, until the name matches no loaded
        /// presentation, compared case-insensitively, and the player service also reports it as
        /// unique.
        /// </summary>
        public string GetUniqueName(string startingName)
        {

            int appendix = 0;
            // The lambda changes the captured counter: the first time it sees 1 it bumps it to 2,
            // so numbering skips " 1"; the base is trimmed by the suffix length to keep the total
            // within 80, for example 78 characters plus " 3".
            Func<string> UniqueName = () => { if (appendix == 0) return TrimToLen(startingName, NameMaxLength); else { if (appendix == 1) appendix++; var suffix = $" {appendix}"; return TrimToLen(startingName, NameMaxLength - suffix.Length) + suffix; } };
            // Trace with "Untitled" and "Untitled 2" taken: counter 0 fails; counter 1 becomes 2
            // inside the lambda and "Untitled 2" fails; counter 3 gives "Untitled 3", which passes
            // and is returned.
            while (_presentations.Any(x => x.Name.Equals(UniqueName(), StringComparison.OrdinalIgnoreCase)) || !_clmPlayerService.IsUniqueName(UniqueName()))
            {
                appendix++;
            }
            return UniqueName();
        }

        /// <summary>
        /// Shortens a name to nameMaxLength characters, keeping the final word where possible by
        /// cutting the characters just before the last space.
        /// </summary>
        private string TrimToLen(string name, int nameMaxLength)
        {
            int excessLength = name.Length - nameMaxLength;
            if (excessLength > 0)
            {
                int lastSpaceIndex = name.LastIndexOf(' ');

                // Example: an 85-character name with max 80 has an excess of 5; with the last
                // space at index 70, 71 > 5, so indices 65 to 69 are removed and the space and
                // last word are kept, giving 80 characters.
                if (lastSpaceIndex + 1 > excessLength)
                {
                    name = name.Remove(lastSpaceIndex - excessLength, excessLength);
                }
                else
                {
                    // When there is no space (index -1) or the last space is too close to the
                    // start to cut before it, the name is simply cut to the first nameMaxLength
                    // characters.
                    name = name.Substring(0, nameMaxLength);
                }
            }

            return name;
        }

        private void OnDuplicatePresentation()
        {
            // Only the first selected presentation is duplicated; this path passes its PresId to
            // the ID-based overload.
            if (SelectedPresentations.Count > 0)
            {
                DuplicatePresentation(SelectedPresentations.First().PresId);
            }
        }


        private void DeletePresentation(string presId)
        {
            // Looks up by PresId in the current Presentations list and does nothing when the ID is
            // not found.
            IMediaLibraryClmPresentationViewModel pres = Presentations.FirstOrDefault(x => x.PresId.Equals(presId));
            if (pres != null)
            {
                DeletePresentation(pres);
            }
        }

        private void OnDeletePresentation()
        {
            // Like duplicate and edit, only the first selected presentation is acted on.
            if (SelectedPresentations.Count > 0)
            {
                DeletePresentation(SelectedPresentations.First());
            }
        }

        private void OnEditPresentation()
        {
            if (SelectedPresentations.Count > 0)
            {
                var presentation = SelectedPresentations.First();
                // Editing is delegated to the presentation's own command with no parameter.
                presentation.EditPresentationCommand.Execute(null);
            }
        }

        /// <summary>
        /// Only custom presentations can be deleted; the user must confirm with the Delete button,
        /// and the presentation is removed only if the service reports success.
        /// </summary>
        private async Task DeletePresentation(IMediaLibraryClmPresentationViewModel presVM)
        {
            if (presVM == null || !presVM.IsCustom)
            {
                return;
            }

            string dialogMessage = string.Format(_messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CONFIRM_DELETE_PRESENTATION, MessageCatalogConstants.MSG_CAT_CLM, "Are you sure you want to delete \"{0}\"?"), presVM.Name);
            string dialogInformationalMessage = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANT_UNDO_DELETION, MessageCatalogConstants.MSG_CAT_CLM, "This item will be deleted immediately. You can't undo this action.");
            // The service is resolved before the dialog but used only after the user confirms.
            var service = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICustomPresentationService>();
            string cancelButtonText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            string deleteButtonText = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DELETE, MessageCatalogConstants.MSG_CAT_CLM, "Delete");

            ContentDialogResult result = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(new UserPromptInfo(dialogMessage, dialogInformationalMessage, cancelButtonText, deleteButtonText), false);
            // Cancel, or a dialog closed any other way, returns without deleting.
            if (result != ContentDialogResult.Primary)
            {
                return;
            }
            if (service.DeleteCustomPresentation(presVM.PresId))
            {
                // After a successful delete, the presentation is refreshed, the list is reloaded
                // through UpdatePresentations, and any player showing it is closed or disabled, in
                // that order.
                presVM.RefreshCustomPresentation();  //forces SF list to refresh 
                UpdatePresentations(presVM); //remove-notification re-sorting is handled automatically via SF
                _clmPlayerService.CloseOrDisableClmPlayer(presVM);
            }
        }

        /// <summary>
        /// Opens a requested slide: the target is searched in _allPresentations rather than the
        /// filtered list, and requests for unknown presentations or ones not allowed in the current
        /// call are dropped.
        /// </summary>
        private async void OnGoToSlideRequest(GoToSlideRequest obj)
        {
            IMediaLibraryClmPresentationViewModel selectedPresentation = _allPresentations.FirstOrDefault(p => p.PresId == obj.PresentationId);
            if (selectedPresentation is null || !selectedPresentation.IsAllowedByCall)
            {
                return;
            }

            // A hidden, undownloaded presentation with key messages gets its download status
            // rechecked first, so the IsDownloaded test below sees the current state.
            if (selectedPresentation.Presentation.IsHidden && !selectedPresentation.IsDownloaded && selectedPresentation.KeyMessages.Any())
            {
                // if a presentation were hidden, the download pres might not be downloaded
                selectedPresentation.UpdateDownloadStatus();
            }

            if (selectedPresentation.IsDownloaded)
            {
                // Check if shared
                bool isShared = _clmPlayerService.IsSharing(obj.OriginatingPresentationId);

                // Remote and local launches get the same start index, Present state and
                // originating ID; the local launch also switches off both find-presentation modes
                // and opens without edit mode.
                if (obj.IsRemoteClm)
                {
                    await LaunchRemoteClmPlayer(selectedPresentation,
                        new GoToSlideParameters(obj.StartIndex,
                            isShared,
                            ClmPresentState.Present,
                            obj.OriginatingPresentationId,
                            false));
                }
                else
                {
                    _clmPlayerService.LaunchClmPlayer(selectedPresentation,
                        _allPresentations,
                        _sharedSourceKeyMessages,
                        new GoToSlideParameters(obj.StartIndex,
                            isShared,
                            ClmPresentState.Present,
                            obj.OriginatingPresentationId,
                            false)
                        {
                            IsFindPresentationMode = false,
                            IsPresentModeFindPresentationMode = false
                        },
                        ClmPlayerEditMode.None);
                }
            }
            else if (!selectedPresentation.IsDownloaded && !selectedPresentation.IsError && !selectedPresentation.IsWebsitePresentation)
            {
                // Only presentations that are not in error and not websites are offered for
                // download; the others are ignored here.
                PromptUserToDownload(selectedPresentation);
            }
        }

        /// <summary>
        /// Asks whether to download a presentation that is not downloaded and starts the download
        /// only if the user picks the Download button; a null presentation shows an empty name.
        /// </summary>
        private async Task PromptUserToDownload(IMediaLibraryClmPresentationViewModel selectedPresentation)
        {
            string dialogMessage = string.Format(_messageService.GetMessageText("TARGET_PRESENTATION_NOT_DOWNLOADED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Target Presentation: {0} has not been downloaded"), selectedPresentation?.Name ?? string.Empty);
            string dialogTitle = _messageService.GetMessageText("DOWNLOAD_REQUIRED", MessageCatalogConstants.MSG_CAT_CLM, "Download Required");
            string downloadButtonText = _messageService.GetMessageText("DOWNLOAD", MessageCatalogConstants.MSG_CAT_CLM, "Download");
            string cancelButtonText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            IDialogService service = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>();

            ContentDialogResult result = default;
            
            // The dialog is shown through the UI dispatcher helper; the result is captured in the
            // closure and read only after that call completes.
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () => {
                result = await service.ShowDialogAsync(new UserPromptInfo(dialogTitle, dialogMessage, cancelButtonText, downloadButtonText), false);
            });
            if (result == ContentDialogResult.Primary)
            {
                downloadPres(selectedPresentation);
            }
        }

        private void OnCallModeChanged()
        {
            // The call mode flag is refreshed before the search and tab update, so both see the
            // new mode.
            IsCallModeEnabled = _callReportService.IsCallModeEnabled;
            RaisePropertyChanged(nameof(SelectedPresentation));

            Search.ExecuteSafe();
            // Tabs are updated after the search so a tab hidden by the new mode falls back as
            // UpdateNavigationModes decides.
            UpdateNavigationModes(); //if the navigation modes are obstructed by the call mode, then the pres list would be obstructed and it would revert back to uncalledwith options right away, this liens up the navigation tabs with the presentations shown.

            //this will also force the update the vault AI search if it was active
            var searchText = MediaLibraryTopBarVM.SearchText;
            // The advanced search is rerun only when the current text passes IsValidSearchText and
            // advanced search is active.
            if (IsValidSearchText(searchText) && MediaLibraryTopBarVM.IsSearchAdvanced)
            {
                SearchRequested(searchText);
            }
        }

        private void OnDownloadAllRequest()
        {
            // Runs on a thread-pool task; ToList takes a snapshot of the current presentations
            // before the downloads start.
            _ = Task.Run(() =>
            {
                if (Presentations.Count > 0)
                {
                    downloadPresentations(Presentations.ToList(), true);
                }
            });
        }

        /// <summary>
        /// After cancellation, statuses left as downloading or downloaded are reconciled, then the
        /// syncing flag is read back from the controller.
        /// </summary>
        private void _downloadController_CancelComplete(object sender, EventArgs e)
        {
            CheckAndUpdateOrphanedDownloads();
            IsMediaSyncing = _downloadController.IsActive();
        }

        /// <summary>
        /// Stops the internet check timer, reconciles leftover statuses, clears the download-all
        /// flag and progress, updates the background UI and top bar on the UI thread, and reads the
        /// syncing flag last.
        /// </summary>
        private async void _downloadController_AllDownloadsComplete(object sender, EventArgs e)
        {
            //Stop timer between all downloads completed
            stopMediaInternetChecktimer();
            CheckAndUpdateOrphanedDownloads();
            _isDownloadAll = false;
            DispatcherHelper.CheckBeginInvokeOnUi(UpdateBackgroundUI);
            DownloadingStatusText = string.Empty;
            PercentComplete = 0;
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(UpdateTopBar);
            IsMediaSyncing = _downloadController.IsActive();
        }

        /// <summary>
        /// Reads whether the current navigation allows an auto-sync merge and passes that result to
        /// the merge manager.
        /// </summary>
        private void ReevaluateMergeGateAfterMediaSync()
        {
            bool navIsAllowed = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus();
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(navIsAllowed);
        }

        /// <summary>
        /// Presentations still marked downloading or downloaded, for example after the app closed
        /// mid-download, are re-evaluated with the error flag set to false.
        /// </summary>
        private void CheckAndUpdateOrphanedDownloads()
        {
            //check on any Downloading or Downloaded
            // handle edge case of app closed during a download - present pre-filled bar that won't go away and couldn't be re-launched
            IEnumerable<string> presIds = Presentations.Where(x => x.Status == PresentationStatus.Downloaded || x.Status == PresentationStatus.Downloading).Select(x => x.PresId);
            UpdatePresentationsDownloadStatus(presIds, false);
        }

        /// <summary>
        /// Progress and the syncing flag are updated before the lookup, so they change even when
        /// the finished presentation is not in the current list.
        /// </summary>
        private void _downloadController_DownloadFinished(object sender, DownloadFinishedEventArgs e)
        {
            List<string> presIds = new List<string> { e.KeyMessageDownloadInfo.PresentationId };
            IMediaLibraryClmPresentationViewModel pres = Presentations.FirstOrDefault(x => x.PresId == e.KeyMessageDownloadInfo.PresentationId);
            updateDownloadProgress();

            _logger.Info("updateDownloadProgress Complete");
            IsMediaSyncing = _downloadController.IsActive();
            
            if (pres == null)
            {
                return;
            }

            // Stops when the presentation is in error, or when its media failed to download and
            // its key messages are not a supported website presentation.
            if (pres.IsError || (pres.Status == PresentationStatus.ErrorDownloadingMedia && !ClmHelperService.IsWebsitePresentationSupported(pres.KeyMessages)))
            {
                return;
            }

            if (pres.Status == PresentationStatus.Downloading)
            {
                pres.Status = PresentationStatus.Downloaded;
            }

            // Parents whose sub-presentations include the finished one are also updated; for
            // example, finishing X inside parents A and B gives the ID list X, A, B.
            var subPresentation = Presentations.Where(x => x.SubPresentations.Any(y => y.PresId == e.KeyMessageDownloadInfo.PresentationId)).ToList();
            _logger.Info($"Found {subPresentation.Count} Sub presentations");

            foreach (var item in subPresentation)
            {
                presIds.Add(item.PresId);
                if (item.Status == PresentationStatus.Downloading)
                {
                    item.Status = PresentationStatus.Downloaded;
                }
            }
            // All collected IDs get their download status updated with the event's error flag
            // before DownloadFinishedEvent is published with the same IDs and the finished key
            // message ID.
            UpdatePresentationsDownloadStatus(presIds, e.HasError);
            _logger.Info("UpdatePresentationsDownloadStatus Complete");
            _eventAggregator.GetEvent<DownloadFinishedEvent>().Publish(new DownloadFinishedRequest(presIds, e.KeyMessageDownloadInfo.KeyMessageId));
            _logger.Info("DownloadFinishedEvent Complete");
        }
    }
}
