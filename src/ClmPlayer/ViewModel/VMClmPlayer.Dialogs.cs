/*
 * Holds the player view model's dialog, prompt and popup logic, plus the bindable flags that track
 * which overlays are open. CheckForUnsavedChanges is the shared gate: sending, presenting remotely
 * and preparing a remote meeting share all call it first, and they stop when it returns false.
 * ShowError and ShowPrompt pick one of three hosts in turn: the open presenter view, a dialog on
 * the window's XamlRoot, or the older window prompt. The properties dialog copies Pres metadata
 * into selection properties when it opens. ClosePropertiesDialog writes them back only when asked
 * to, and both paths clear that state through ResetPropertyMetadata. The screen-sharing status is
 * worked out from sharing-status events together with IsSharingThisPresScreen.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using ClmPlayer.Browser;
using ClmPlayer.Enums;
using ClmPlayer.Interfaces;
using ClmPlayer.MessageHandler;
using ClmPlayer.Utils;
using ClmPlayer.View;
using ClmPlayer.View.Controls;
using ClmPlayer.View.Controls.SlideSorter;
using ClmPlayer.Draw;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Controls.Search;
using Tortenex.CrmDesktop.ViewModels.Controls.SearchDropdown;
using Tortenex.CrmDesktop.ViewModels.Controls.SearchDropdown.Templates;
using Tortenex.CrmDesktop.ViewModels.Events;
using Tortenex.CrmDesktop.ViewModels.Factories.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Factories.MediaLibrary.Helpers;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Models.UiStates;
using MelneDor.Common.Applications.Properties;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo.Attributes;
using SeltaVo.Data;
using SeltaVo.Model;
using SeltaVo.Model.Repository;
using SeltaVo.Services.UI;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using MessageCatalogConstants = SeltaVo.Settings.MessageCatalogConstants;

namespace ClmPlayer.ViewModel
{
    public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost
    {
        // Presenter View
        public IPresenterView PresenterView
        {
            // Read-only access to the presenter view. ShowError and ShowPrompt send their dialogs
            // here instead of the main window while it reports IsOpen.
            get { return _presenterView; }
        }

        public bool IsMaximizeButtonEnabled
        {
            get { return isMaximizeButtonEnabled; }
            set { SetProperty(ref isMaximizeButtonEnabled, value); }
        }
        
        //Whether the player window is in the middle of changing its size
        public bool IsChangingSize { get; private set; } = false;

        public ClmBorderStyles BorderStyle
        {
            get { return _borderStyle; }
            set { SetProperty(ref _borderStyle, value); }
        }

        public ClmPlayer.View.ClmPlayerPage ClmPlayerPage
        {
            get { return _clmPlayerPage; }
            set { SetProperty(ref _clmPlayerPage, value); }
        }

        /// <summary>
        /// Exposes ParentWindow under the name the mirror-source contract uses, so both names refer
        /// to the same window.
        /// </summary>
        public WindowBase SlideshowWindow
        {
            get { return ParentWindow; }
        }

        /// <summary>
        /// Returns this instance, so callers that only hold the interface reach the same object.
        /// </summary>
        public INavigationActionTarget NavigationActionTarget
        {
            get { return this; }
        }

        public VMClmPlayer ClmPlayerVM
        {
            get { return this; }
        }

        /// <summary>
        /// Null while no presentation is loaded, because of the null-conditional on Pres.
        /// </summary>
        public string SlideshowMirrorId
        {
            get { return Pres?.Id; }
        }

        /// <summary>
        /// True only in the Present state; every other ClmPresentState reads as false.
        /// </summary>
        public bool IsPresenting
        {
            get { return PresentMode == ClmPresentState.Present; }
        }

        public SharingInEngageStatus SharingThisPresStatus
        {
            get { return _sharingThisPresStatus; }
            set { SetProperty(ref _sharingThisPresStatus, value); }
        }

        /// <summary>
        /// The extra notification fires only when SetProperty reports a change.
        /// IsAnyFindPresentationMode has no backing field, so bindings learn about it only through
        /// this setter and the one below.
        /// </summary>
        public bool IsFindPresentationMode
        {
            get => _isFindPresentationMode;
            set
            {
                if (SetProperty(ref _isFindPresentationMode, value))
                    OnPropertyChanged(nameof(IsAnyFindPresentationMode));
            }
        }

        public bool IsPresentModeFindPresentationMode
        {
            get => _isPresentModeFindPresentationMode;
            set
            {
                if (SetProperty(ref _isPresentModeFindPresentationMode, value))
                    OnPropertyChanged(nameof(IsAnyFindPresentationMode)); 
            }
        }

        /// <summary>
        /// Computed on every read from the two flags, e.g. false/true gives true, and only
        /// false/false gives false.
        /// </summary>
        public bool IsAnyFindPresentationMode => IsFindPresentationMode || IsPresentModeFindPresentationMode;
        public bool InitialSlideSorterMode {get; set;}

        public IModalVM ModalVM
        {
            get { return _modalVM; }
            set { SetProperty(ref _modalVM, value); }
        }

        public bool IsShowingModal
        {
            get { return _isShowingModal; }
            set { SetProperty(ref _isShowingModal, value); }
        }

        public bool IsShowingPrompt
        {
            get { return _isShowingPrompt; }
            set
            {
                SetProperty(ref _isShowingPrompt, value);
            }
        }

        public bool IsShowingModalOrPrompt
        {
            get { return _isShowingModalOrPrompt; }
            set
            {
                SetProperty(ref _isShowingModalOrPrompt, value);
            }
        }

        public bool IsShowingGenericGreyOut
        {
            get { return _isShowingGenericGreyOut; }
            set
            {
                SetProperty(ref _isShowingGenericGreyOut, value);
            }
        }

        /// <summary>
        /// CheckForUnsavedChanges reads this flag and refuses to open its prompt while it is set,
        /// so dialogs do not stack.
        /// </summary>
        public bool IsShowingAnyPopup
        {
            get { return _isShowingAnyPopup; }
            set
            {
                SetProperty(ref _isShowingAnyPopup, value);
            }
        }

        public bool IsShowingAnyPopupInPresentMode
        {
            get { return _isShowingAnyPopupInPresentMode; }
            set
            {
                SetProperty(ref _isShowingAnyPopupInPresentMode, value);
            }
        }

        public bool IsShowingAnyPopupInPresenterView
        {
            get { return _isShowingAnyPopupInPresenterView; }
            set
            {
                SetProperty(ref _isShowingAnyPopupInPresenterView, value);
            }
        }

        public bool IsShowingAnyPopupInPresentModeOrPresenterView
        {
            get { return _isShowingAnyPopupInPresentModeOrPresenterView; }
            set { SetProperty(ref _isShowingAnyPopupInPresentModeOrPresenterView, value); }
        }

        public bool IsTitleEditingInProgress
        {
            get { return _isTitleEditingInProgress; }
            set { SetProperty(ref _isTitleEditingInProgress, value); }
        }

        public bool FinalizeTitleEditingChanges
        {
            get { return _finalizeTitleEditingChanges; }
            set { SetProperty(ref _finalizeTitleEditingChanges, value); }
        }

        public bool StartTitleEditing
        {
            get { return _startTitleEditing; }
            set { SetProperty(ref _startTitleEditing, value); }
        }

        /// <summary>
        /// While this prompt is open, the finally block in CheckForUnsavedChanges leaves the
        /// generic grey-out in place instead of clearing it.
        /// </summary>
        public bool IsCustomPresentationNameInvalidPromptOpen
        {
            get { return _isCustomPresentationNameInvalidPromptOpen; }
            set
            {
                SetProperty(ref _isCustomPresentationNameInvalidPromptOpen, value);
            }
        }

        // Pop up window hwnds to mirror id map
        public ConcurrentDictionary<IntPtr, IntPtr> BrowserPopupsHwnd2MirrorId
        {
            // Null when there is no content viewer or when its browser is not a
            // WebView2WebBrowser, so callers must handle a null map.
            get { return (_vMClmContentViewer?.WebBrowser as WebView2WebBrowser)?.BrowserPopupsHwnd2MirrorId; }
        }

        public delegate void SharePresInZoomDelegate(string presId);

        public event EventHandler SendPresentationParentContainer_UserTriggeredClosingEvent;

        /// <summary>
        /// Passes the event arguments through so the status follows the actual transition reported
        /// by the SDK.
        /// </summary>
        private void OnZoomSharingStatusChanged(ZoomSharingStatusChangedArguments zoomSharingStatus)
        {
            UpdateEngageSharingStatus(zoomSharingStatus);
        }

        /// <summary>
        /// The status is NotSharing unless IsSharingThisPresScreen is true. With that flag set and
        /// null arguments, the result is Sharing. Otherwise the arguments decide: Send_Begin or
        /// Resume give Sharing, Send_End gives NotSharing, Pause gives SharingPaused, and any
        /// status not listed keeps NotSharing. For example, a Sharing_Pause event while this
        /// presentation is shared sets SharingPaused.
        /// </summary>
        private void UpdateEngageSharingStatus(ZoomSharingStatusChangedArguments zoomSharingStatus = null)
        {
            SharingInEngageStatus status = SharingInEngageStatus.NotSharing;

            if (IsSharingThisPresScreen)
            {
                if (zoomSharingStatus != null)
                {
                    switch (zoomSharingStatus.Status)
                    {
                        case ZOOM_SDK_WRAP.SharingStatus.Sharing_Self_Send_Begin:
                        case ZOOM_SDK_WRAP.SharingStatus.Sharing_Resume:
                            status = SharingInEngageStatus.Sharing;
                            break;

                        case ZOOM_SDK_WRAP.SharingStatus.Sharing_Self_Send_End:
                            status = SharingInEngageStatus.NotSharing;
                            break;

                        case ZOOM_SDK_WRAP.SharingStatus.Sharing_Pause:
                            status = SharingInEngageStatus.SharingPaused;
                            break;
                    }
                }
                else
                {
                    //we don't get a SDK event in this case (while already sharing, for example),
                    // so we assume sharing
                    status = SharingInEngageStatus.Sharing;
                }
            }

            SharingThisPresStatus = status;
        }

        /// <summary>
        /// Returns true when the caller may go on. With no changes, or outside new/edit mode, it
        /// returns true at once without prompting. When isSaveOptional is false, the user may only
        /// save or cancel. When it is true, a discard choice is offered, and showCancel decides
        /// whether a separate Cancel button is added. The switch below treats Primary as save and
        /// Secondary as discard.
        /// </summary>
        public async Task<bool> CheckForUnsavedChanges(bool isSaveOptional, bool showCancel = true)
        {
            if (!HasChanges || !IsNewOrEditMode)
                return true;

            try
            {
                Activate(false);
                // Returning false here makes the caller abort rather than place a second dialog
                // over an existing popup.
                if (IsShowingAnyPopup)
                    return false;

                // The grey-out shows while the prompt is up and is cleared in the finally block,
                // whatever result or exception ends the method.
                IsShowingGenericGreyOut = true;
                ContentDialogResult result;
                string title = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SAVE_CHANGES,
                    MessageCatalogConstants.MSG_CAT_CLM, "Save Changes?");
                // The localized message has one placeholder, which receives PresName, e.g. "Do you
                // want to save changes to \"Q3 Deck\"?".
                string message = string.Format(_messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CONFIRM_SAVE_CHANGES,
                    MessageCatalogConstants.MSG_CAT_CLM, "Do you want to save changes to \"{0}\"?"), PresName);
                string saveText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Save");

                if (isSaveOptional)
                {
                    UserPromptInfo promptInfo;
                    if (showCancel)
                    {
                        string cancelText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                            MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
                        string dontSaveText = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DONT_SAVE,
                            MessageCatalogConstants.MSG_CAT_CLM, "Don't Save");
                        // This is the three-button layout: Cancel, Save and Don't Save, with
                        // Cancel ending in the default branch, which returns false.
                        promptInfo = new UserPromptInfo(title, message, cancelText, null, null, true,
                            saveText, null, null, true, dontSaveText, null, null);
                    }
                    else
                    {
                        string dontSaveText = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DONT_SAVE,
                            MessageCatalogConstants.MSG_CAT_CLM, "Don't Save");
                        // Here "Don't Save" takes the cancel slot, so choosing it gives neither
                        // Primary nor Secondary and ends in the default branch, which discards.
                        promptInfo = new UserPromptInfo(title, message, dontSaveText, saveText, null, null);
                    }

                    result = await _windowProvider.ShowUserPromptWindowDeprecated(promptInfo, _parentWindow, DialogSize.Default);
                }
                else
                {
                    // In the mandatory-save layout there is no discard button, so a Secondary
                    // result is rejected below.
                    string cancelText = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
                    result = await _windowProvider.ShowUserPromptWindowDeprecated(
                        new UserPromptInfo(title, message, cancelText, saveText, null, null), _parentWindow, DialogSize.Default);
                }

                switch (result)
                {
                    case ContentDialogResult.Primary:
                        // The save needs a successful rename to _newName first. When the rename
                        // fails, nothing is saved and the caller is told to stop.
                        if (!RenamePresentation(_newName))
                            return false;
                        SaveToDB();
                        return true;

                    case ContentDialogResult.Secondary:
                        if (!isSaveOptional)
                            return false;
                        // Clears the change flag without saving, so the caller can go on as if
                        // nothing had been edited.
                        Pres.IsChanged = false;
                        return true;

                    default:
                        // Without a cancel button, the close slot holds "Don't Save".
                        if (isSaveOptional && !showCancel)
                        {
                            Pres.IsChanged = false;
                            return true;
                        }
                        return false;
                }
            }
            finally
            {
                // Runs on every exit path, including the early popup check and exceptions thrown
                // by the prompt or the save.
                if (!IsCustomPresentationNameInvalidPromptOpen)
                    IsShowingGenericGreyOut = false;
            }
        }

        /// <summary>
        /// With no edit mode active, labels are applied directly to the stored presentation through
        /// its id. In an edit mode they are staged on the Pres object, to be kept with the rest of
        /// the unsaved edits. The HideWebViewControl notification makes bindings re-read that flag
        /// now that a popup is open.
        /// </summary>
        public void ShowAddLabelsWindow()
        {
            if (EditMode == ClmPlayerEditMode.None)
                AddLabelVM.OpenAddLabels(new List<string> { Pres.Id });
            else
                AddLabelVM.OpenStagedAddLabels(Pres);

            OnPropertyChanged(nameof(HideWebViewControl));
        }

        public void ShowMediaLibrary()
        {
            // The media library view model is resolved from the service locator on each call, not
            // held as a field.
            ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().NavigateToMediaLibrary(true);
        }

        public void SendPresentationAction()
        {
            // Synchronous entry point that starts OnSendPresentation.
            OnSendPresentation();
        }

        public async Task OnSendPresentation()
        {
            // Custom presentations must be saved before they are shared: isSaveOptional is false,
            // so cancelling or a failed rename stops the share. Other presentations skip the
            // check.
            if (_Pres.IsCustom && !await CheckForUnsavedChanges(false))
                return;

            SendPresentationVM.Share(_sendPresentationProps, null);
        }

        /// <summary>
        /// Both flags follow the popup's open state, so closing it also clears the full-screen
        /// popup flag.
        /// </summary>
        public void OnSendPresentationOpen(bool isOpen)
        {
            OnPropertyChanged(nameof(HideWebViewControl));
            IsFullScreenPopupOpen = isOpen;
            IsSendPresentationOpen = isOpen;
        }

        public void OnAddLabelsComplete(AddLabelsCompletedEventParams eventParams)
        {
            OnPropertyChanged(nameof(HideWebViewControl));
            RefreshLabelsValues();
        }

        /// <summary>
        /// Works out the label text once and pushes it to both the save dialog, when one exists,
        /// and MetaLabels.
        /// </summary>
        private void RefreshLabelsValues()
        {
            string labels = GetAllSelectedLabels(Pres);
            if (SavePresentationVM != null)
                SavePresentationVM.LabelsValue = labels;
            MetaLabels = labels;
        }

        /// <summary>
        /// Staged labels win whenever the list is non-null, even when it is empty, which yields "".
        /// They are sorted with current-culture rules, e.g. {"b", "A"} gives "A, b". Otherwise the
        /// stored labels are looked up by id and mobile id, and duplicates are dropped through the
        /// HashSet, e.g. X, X, Y gives "X, Y" in the set's enumeration order.
        /// </summary>
        private string GetAllSelectedLabels(LogicalPresentation presentation)
        {
            if (presentation.StagedLabelNames != null)
                return string.Join(", ", presentation.StagedLabelNames.OrderBy(l => l, StringComparer.CurrentCulture));

            var labelUtils = ServiceLocator.Current.GetInstance<ILabelUtils>();
            var labelNames = new HashSet<string>();
            foreach (ClmPresentationLabel label in labelUtils.GetPresentationLabels(presentation.Id, presentation.MobileId))
                labelNames.Add(label.Name);

            return string.Join(", ", labelNames);
        }

        /// <summary>
        /// Hosts are tried in order: an open presenter view, a dialog on the parent window's
        /// XamlRoot, then the older window prompt. The method returns without waiting for the
        /// dialog to be dismissed.
        /// </summary>
        public void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Default)
        {
            if (PresenterView != null && PresenterView.IsOpen)
            {
                PresenterView.ShowError(title, message, okButton, dialogSize);
                return;
            }

            XamlRoot xamlRoot = ParentWindow?.Content?.XamlRoot;
            if (xamlRoot != null)
            {
                _windowProvider.ShowDialogAsync(new UserPromptInfo(title, message, okButton), xamlRoot, dialogSize);
                return;
            }

            _windowProvider.ShowUserPromptWindowDeprecated(new UserPromptInfo(title, message, okButton), ParentWindow, dialogSize);
        }

        /// <summary>
        /// Returns true only for a Primary result. okButton fills the primary slot and cancelButton
        /// the close slot, so closing or cancelling gives false. The same host order as ShowError
        /// applies.
        /// </summary>
        public async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Default)
        {
            if (PresenterView != null && PresenterView.IsOpen)
                return await PresenterView.ShowPrompt(title, message, okButton, cancelButton, DialogSize.Default);

            XamlRoot xamlRoot = ParentWindow?.Content?.XamlRoot;
            if (xamlRoot != null)
            {
                return await _windowProvider.ShowDialogAsync(
                    new UserPromptInfo(title, message, cancelButton, okButton, null, null), xamlRoot, dialogSize) == ContentDialogResult.Primary;
            }

            return await _windowProvider.ShowUserPromptWindowDeprecated(
                new UserPromptInfo(title, message, cancelButton, okButton, null, null), ParentWindow, dialogSize) == ContentDialogResult.Primary;
        }

        /// <summary>
        /// Three steps run in order: unsaved changes must be saved (or the user cancels), the
        /// network must be reachable, and then the open request is published through the event
        /// aggregator.
        /// </summary>
        private async void StartPresentRemotely()
        {
            if (!await CheckForUnsavedChanges(false))
                return;

            // Comparing with != true treats a missing network wrapper the same as having no
            // network.
            if (ServiceLocator.Current.GetInstance<INetworkWrapper>()?.IsNetworkAvailable() != true)
            {
                ShowError(_messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_INTERNET_CONNECTION_TITLE,
                    MessageCatalogConstants.MSG_CAT_CLM, "No Internet Connection"),
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NO_INTERNET_CONNECTION_MESSAGE,
                        MessageCatalogConstants.MSG_CAT_CLM, "Make sure your device is connected to the internet."),
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON,
                        "OK"));
                return;
            }

            // The content index falls back to 0 (the first slide) when no content viewer exists.
            // Pres.Id fills both id arguments.
            _eventAggregator.GetEvent<OpenPresentRemotelyEvent>().Publish(
                new PresentRemotelyRequest(
                    Pres.Id,
                    VmClmContentViewer?.ContentIndex ?? 0,
                    Pres.Id,
                    SendPresentationVM));
        }

        /// <summary>
        /// The flag and the product name are set before the null check on Pres, so the dialog opens
        /// even without a presentation and then shows the "none" product name.
        /// </summary>
        private void ShowPropertiesDialog()
        {
            IsShowingProperties = true;
            string productName = Pres?.ProductName;
            PresProductName = string.IsNullOrEmpty(productName) ? MProduct.ProductNone.name__v : productName;
            ResetPropertyMetadata();

            if (Pres == null)
                return;

            UpdateProducts();
            string primaryProductId = Pres.GetPrimaryProductId();
            // When the primary product id is not in Products, FirstOrDefault leaves
            // SelectedProduct null rather than ProductNone.
            if (!string.IsNullOrWhiteSpace(primaryProductId))
                SelectedProduct = Products.FirstOrDefault(x => x.id == primaryProductId);
            else
                SelectedProduct = MProduct.ProductNone;

            // Non-legacy presentations use multi-select products and keyword picklists. Legacy
            // ones keep a single product and free-text keywords.
            if (!Pres.IsLegacyPresentation)
            {
                List<string> selectedProductIds = Pres.GetProductIds();
                SelectedProducts = MultiSelectProducts.Where(x => selectedProductIds.Contains(x.id)).ToList();

                UpdateKeywords();
                List<string> selectedKeywordIds = Pres.GetKeywordIds();
                SelectedKeywords = Keywords.Where(x => selectedKeywordIds.Contains(x.id)).ToList();
                // Builds the display text from the selected keyword names joined by commas, e.g.
                // "Alpha, Beta".
                MetaKeywords = string.Join(", ", SelectedKeywords.OfType<MKeyword>().Select(x => x.name__v));
            }
            else
            {
                MetaKeywords = Pres.Keywords;
            }

            SelectedLanguage = FindLanguageEntry(Pres.Language_vod__c);
            MetaDescription = Pres.Description;
            MetaLabels = GetAllSelectedLabels(Pres);
            // Cleared last, so the values loaded above count as the starting point, not as edits.
            HavePropertiesChanged = false;
        }

        /// <summary>
        /// When storeMetadata is false (or Pres is null) this acts as a cancel: all selections are
        /// dropped without touching Pres. Either way the metadata is reset, the dialog flag is
        /// cleared and the slide counter is refreshed.
        /// </summary>
        private void ClosePropertiesDialog(bool storeMetadata = false)
        {
            if (storeMetadata && Pres != null)
            {
                if (!Pres.IsLegacyPresentation)
                {
                    Pres.SetProduct(SelectedProducts?.OfType<MProduct>());
                    Pres.SetKeywords(SelectedKeywords?.OfType<MKeyword>());
                }
                else
                {
                    if (SelectedProduct != null)
                        Pres.SetProduct(!ReferenceEquals(SelectedProduct, MProduct.ProductNone) ? SelectedProduct : null);
                    Pres.Keywords = MetaKeywords;
                }

                Pres.Language_vod__c = SelectedLanguage?.Value;
                Pres.Description = MetaDescription;
                // The OR keeps any earlier change, so closing an untouched dialog never clears
                // IsChanged.
                Pres.IsChanged = Pres.IsChanged || HavePropertiesChanged;
            }

            ResetPropertyMetadata();
            IsShowingProperties = false;
            VMBottomNavBar.UpdateSlideXofY(false);
        }

        /// <summary>
        /// A blank value gives PicklistEntryNone. Otherwise the first entry with a non-empty value
        /// is chosen when it matches exactly or the language-code helper accepts it. When no entry
        /// qualifies, the result is also PicklistEntryNone rather than null.
        /// </summary>
        private MPicklistEntry FindLanguageEntry(string languageValue)
        {
            if (string.IsNullOrWhiteSpace(languageValue))
                return MPicklistEntry.PicklistEntryNone;

            return Languages.FirstOrDefault(x => !string.IsNullOrEmpty(x.Value)
                       && (x.Value == languageValue
                           || LanguageCodeHelpers.DoesLanguagePicklistValueMatchUserLanguage(x.Value, languageValue)))
                   ?? MPicklistEntry.PicklistEntryNone;
        }

        /// <summary>
        /// Also clears HavePropertiesChanged, so a reopened dialog starts with nothing marked as
        /// edited.
        /// </summary>
        private void ResetPropertyMetadata()
        {
            SelectedLanguage = null;
            SelectedProduct = null;
            SelectedProducts = null;
            SelectedKeywords = null;
            MetaDescription = null;
            MetaKeywords = null;
            MetaLabels = null;
            HavePropertiesChanged = false;
        }

        /// <summary>
        /// The caption names the mode the toggle will switch to: a windowed slideshow offers "Use
        /// Slide Show View", and a full-screen one offers "Use Window View".
        /// </summary>
        private string GetWindowedToggleCaption()
        {
            if (IsSlideshowWindowed)
                return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_USE_SLIDE_SHOW_VIEW,
                    MessageCatalogConstants.MSG_CAT_CLM, "Use Slide Show View");

            return _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_USE_WINDOW_VIEW,
                MessageCatalogConstants.MSG_CAT_CLM, "Use Window View");
        }

        private void OnWindowedToggle()
        {
            // The zoom is reset even when not presenting. Only the Present state flips the
            // windowed flag and reapplies the present state.
            ApplyZoomAction(ZoomAction.Reset);
            if (PresentMode != ClmPresentState.Present)
                return;

            IsSlideshowWindowed = !IsSlideshowWindowed;
            UpdatePresentState(false);
        }

        /// <summary>
        /// The check and the state change run on the UI thread. The closure writes result, which
        /// stays true when the player is already presenting. Otherwise presenting starts windowed
        /// without the presenter view, but only after unsaved changes are resolved. A cancel gives
        /// false.
        /// </summary>
        public async Task<bool> PrepareForRemoteMeetingShare()
        {
            bool result = true;
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
            {
                if (PresentMode != ClmPresentState.Present)
                {
                    if (await CheckForUnsavedChanges(false))
                        SetPresentState(ClmPresentState.Present, false, ClmInitialWindowedState.Windowed, ClmInitialPresenterViewState.DoNotOpen);
                    else
                        result = false;
                }
            });
            return result;
        }

        /// <summary>
        /// Does nothing outside Present. Full screen reapplies the present state, and windowed only
        /// returns the window to its normal state.
        /// </summary>
        public void EnsureFullscreen(bool fullscreen)
        {
            if (PresentMode != ClmPresentState.Present)
                return;

            IsSlideshowWindowed = !fullscreen;
            if (fullscreen)
            {
                UpdatePresentState(false);
                return;
            }

            updateWindowState(ClmPlayerWindowState.Normal);
        }

        public void EndPresentMode()
        {
            OnDoneSelected();
        }

        public void EnsureFocus()
        {
            // Moves keyboard focus to the window content. Nothing happens when there is no window
            // or no content.
            ParentWindow?.Content?.Focus(FocusState.Keyboard);
        }

        /// <summary>
        /// Ignored in find or new/edit modes, for a null thumbnail, and outside the Normal state.
        /// Otherwise it jumps to the thumbnail's slide before starting a full-screen presentation
        /// without the presenter view.
        /// </summary>
        public async Task PresentInFullScreen(VMThumbnail slideThumbnailVM)
        {
            if (IsFindPresentationMode || IsNewOrEditMode)
                return;
            if (slideThumbnailVM == null || PresentMode != ClmPresentState.Normal)
                return;

            VmClmContentViewer?.GoToSlide(slideThumbnailVM.SlideIndex);
            await Present(false, ClmInitialWindowedState.Fullscreen, ClmInitialPresenterViewState.DoNotOpen);
        }

        public async Task<ImageSource> GetCurrentClmContentCapture()
        {
            // Yields null when there is no viewer, no content or no capture task, and awaits the
            // capture only when one exists.
            var capture = VmClmContentViewer?.CLMContent?.CaptureContent();
            return capture != null ? await capture : null;
        }

        /// <summary>
        /// Closes each open full-screen popup. Open labels are cancelled without saving and the
        /// properties dialog is cancelled, so pending edits in either are discarded.
        /// </summary>
        public void EnsureFullScreenPopupClosed()
        {
            //Close Send to Engage popup if open
            IsFullScreenPopupOpen = false;

            //Close Add Labels popup if open
            if (AddLabelVM != null && AddLabelVM.IsAddLabelsOpen)
            {
                CancelLabelsDoNotSave();
            }

            //Close Properties popup if open
            if (IsShowingProperties)
            {
                CancelProperties();
            }
        }

    }
}
