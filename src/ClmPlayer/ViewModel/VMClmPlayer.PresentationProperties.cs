/*
 * Holds the bindable state of the presentation player view model: localized menu and dialog
 * labels, flags for the overlays shown over the player, the presentation's metadata selections,
 * and slide-notes detection. Most labels are looked up again on every read, through the message
 * service, the thumbnail pane view model or configuration services located at call time. The Save,
 * Close-confirmation and Properties overlay setters each raise HideWebViewControl and copy their
 * value into IsFullScreenPopupOpen, so the view can hide the web content while a dialog is up. The
 * product and keyword multi-select setters enforce MaxMultiSelectItems. UpdateHasSlideNotesAsync
 * runs ComputeHasSlideNotes on a pooled thread and applies the result on the UI thread only if the
 * content is unchanged.
 */
using ClmPlayer.Interfaces;
using ClmPlayer.Model;
using ClmPlayer.Services;
using ClmPlayer.Utils;
using ClmPlayer.View.Content;
using ClmPlayer.View.Controls;
using ClmPlayer.View.Dialogs;
using ClmPlayer.ViewModel.Dialogs;
using CommunityToolkit.Common;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Features.CrmWebView;
using Tortenex.CrmDesktop.Common.FSA;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.DisplayFunctions;
using Tortenex.CrmDesktop.UserDefinedTypes;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;
using Tortenex.CrmDesktop.ViewModels.Controls.MeetingEngage;
using Tortenex.CrmDesktop.ViewModels.Events;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Extensions;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Extensions;
using MelneDor.Common.Utils;
using SeltaVo.CLM;
using SeltaVo.FTND.Models;
using SeltaVo.Managers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Services;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ValroNor;
using Microsoft.UI.Windowing;
using Windows.Storage;
using CommonServiceLocator;
using WinRT.Interop;
using Microsoft.UI.Xaml;

namespace ClmPlayer.ViewModel;

public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer,
    IModalHost
{
    #region Menu controls

    public bool IsEditMenuVisible
    {
        get => _isEditMenuVisible;
        set => SetProperty(ref _isEditMenuVisible, value);
    }

    public bool IsSavePresentationVisible
    {
        get => isSavePresentationVisible;
        set => SetProperty(ref isSavePresentationVisible, value);
    }

    public bool IsDuplicatePresentationVisible
    {
        get => isDuplicatePresentationVisible;
        set => SetProperty(ref isDuplicatePresentationVisible, value);
    }

    public bool IsRenamePresentationVisible
    {
        get => isRenamePresentationVisible;
        set => SetProperty(ref isRenamePresentationVisible, value);
    }

    /// <summary>
    /// Computed on every read from the label utilities; there is no backing field, so the value
    /// reflects their current state.
    /// </summary>
    public bool IsLabelsEnabled => _labelUtils.IsLabelsEnabled;

    /// <summary>
    /// Each label getter calls the message service on every read with a message key, a category and
    /// a literal that serves as the default text, so nothing is cached here.
    /// </summary>
    public string FileMenuHeaderLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_FILE_CLM,
        MessageCatalogConstants.MSG_CAT_CLM, "File");

    /// <summary>
    /// Typed as object rather than string, but it returns the same message-service text as the
    /// other labels.
    /// </summary>
    public object EditMenuHeaderLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_EDIT,
        MessageCatalogConstants.MSG_CAT_COMMON, "Edit");

    public string NewPresentationLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NEW_PRESENTATION,
                MessageCatalogConstants.MSG_CAT_CLM, "New Presentation");

    public string SavePresentationLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE,
        MessageCatalogConstants.MSG_CAT_COMMON, "Save");

    public string DuplicatePresentationLabel =>
        _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DUPLICATE_PRESENTATION,
                       MessageCatalogConstants.MSG_CAT_CLM, "Duplicate");

    public string RenamePresentationLabel =>
        _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_RENAME_PRESENTATION,
                       MessageCatalogConstants.MSG_CAT_CLM, "Rename");

    public string DeletePresentationLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_DELETE,
                   MessageCatalogConstants.MSG_CAT_CLM, "Delete Presentation");

    public string PropertiesLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PROPERTIES,
                   MessageCatalogConstants.MSG_CAT_CLM, "Properties");

    /// <summary>
    /// The slide editing labels are taken from the thumbnail pane view model so both places show
    /// identical text.
    /// </summary>
    public string DeleteSlidesLabel => _vMThumbnailPane.DeleteSlidesLabel;

    public string CutSlidesLabel => _vMThumbnailPane.CutSlidesLabel;

    public string CopySlidesLabel => _vMThumbnailPane.CopySlidesLabel;

    public string PasteSlidesLabel => _vMThumbnailPane.PasteSlidesLabel;

    public string SelectAllSlidesLabel => _vMThumbnailPane.SelectAllSlidesLabel;

    /// <summary>
    /// Resolves the configuration service through the service locator on each read, so a service
    /// registration must exist before the view binds this label.
    /// </summary>
    public string ProductLabel => ServiceLocator.Current.GetInstance<IClmConfigService>().ProductLabel;

    public string LanguageLabel => ServiceLocator.Current.GetInstance<IClmConfigService>().LanguageLabel;

    public string DescriptionLabel => ServiceLocator.Current.GetInstance<IClmConfigService>().DescriptionLabel;

    public string KeywordsLabel => ServiceLocator.Current.GetInstance<IClmConfigService>().KeywordsLabel;

    public string LabelsLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LABELS,
                MessageCatalogConstants.MSG_CAT_CLM, "Labels");

    public string CloseLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE,
                   MessageCatalogConstants.MSG_CAT_COMMON, "Close");

    public string ShareLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE,
                   MessageCatalogConstants.MSG_CAT_COMMON, "Share");

    /// <summary>
    /// Reads the training watermark text setting from the settings group and cuts it to at most
    /// WATERMARK_MESSAGE_MAX_LENGTH characters before display.
    /// </summary>
    public string WatermarkLabel => ServiceLocator.Current.GetInstance<ISettingsService>().GetTextSetting("watermark_training__v", "tortenex_settings__v").Truncate(WATERMARK_MESSAGE_MAX_LENGTH);

    public string SlideNotesLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SLIDE_NOTES,
        MessageCatalogConstants.MSG_CAT_CLM, "Show Slide Notes");

    public string NotesLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NOTES,
        MessageCatalogConstants.MSG_CAT_CLM, "Notes");

    public string NormalLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NORMAL,
        MessageCatalogConstants.MSG_CAT_CLM, "Normal");

    public string SlideSorterLabel => _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SLIDE_SORTER,
        MessageCatalogConstants.MSG_CAT_CLM, "Slide Sorter");

    #endregion Menu controls

    #region Window / Controls State

    /// <summary>
    /// Always raises a change, even when the value is the same. The three overlay setters below
    /// write into it, so it holds whatever the most recent of them wrote, not a combination of all
    /// three.
    /// </summary>
    public bool IsFullScreenPopupOpen
    {
        get => _isFullScreenPopupOpen;
        set
        {
            _isFullScreenPopupOpen = value;
            OnPropertyChanged(nameof(IsFullScreenPopupOpen));
        }
    }

    public bool NotReadyToPresent
    {
        get => _notReadyToPresent;
        set => SetProperty(ref _notReadyToPresent, value);
    }


    /// <summary>
    /// True when any of seven overlays is open. Only IsSavePresentationOpen,
    /// IsCloseConfirmationOpen and IsShowingProperties raise its change in their setters.
    /// SendPresentationVM is dereferenced without a null check, so it must be set before this is
    /// read; reading AddLabelVM creates that view model on first use.
    /// </summary>
    public bool HideWebViewControl => IsSavePresentationOpen || IsCloseConfirmationOpen || IsShowingProperties || SendPresentationVM.IsAccountSelectorOpen || SendPresentationVM.IsSharePresentationOpen || SendPresentationVM.IsQRCodeOpen || AddLabelVM.IsAddLabelsOpen;

    /// <summary>
    /// Order matters: the field is stored first, so when HideWebViewControl is re-read by the
    /// binding it already sees the new flag. Only then is IsFullScreenPopupOpen updated.
    /// </summary>
    public bool IsSavePresentationOpen
    {
        get => _isSavePresentationOpen;
        set
        {
            _isSavePresentationOpen = value;

            OnPropertyChanged(nameof(IsSavePresentationOpen));
            OnPropertyChanged(nameof(HideWebViewControl));
            IsFullScreenPopupOpen = value;
        }
    }

    /// <summary>
    /// The setter is private, so only this class can replace the save dialog view model; each
    /// replacement is announced.
    /// </summary>
    public VMSavePresentationControl SavePresentationVM
    {
        get => _SavePresentationVM;
        private set
        {
            _SavePresentationVM = value;
            OnPropertyChanged(nameof(SavePresentationVM));
        }
    }

    /// <summary>
    /// Same pattern as IsSavePresentationOpen: store, notify itself and HideWebViewControl, then
    /// copy into IsFullScreenPopupOpen.
    /// </summary>
    public bool IsCloseConfirmationOpen
    {
        get => _IsCloseConfirmationOpen;
        set
        {
            _IsCloseConfirmationOpen = value;
            OnPropertyChanged(nameof(IsCloseConfirmationOpen));
            OnPropertyChanged(nameof(HideWebViewControl));
            IsFullScreenPopupOpen = value;
        }
    }

    /// <summary>
    /// Plain state flag for the close flow; it notifies on every set and has no side effects.
    /// </summary>
    public bool IsClosePending
    {
        get => _IsClosePending;
        set
        {
            _IsClosePending = value;
            OnPropertyChanged(nameof(IsClosePending));
        }
    }

    public bool IsShowingProperties
    {
        get => _IsShowingProperties;
        set
        {
            _IsShowingProperties = value;
            OnPropertyChanged(nameof(IsShowingProperties));
            OnPropertyChanged(nameof(HideWebViewControl));
            IsFullScreenPopupOpen = value;
        }
    }

    public bool IsCloseConfirmed
    {
        get => _IsCloseConfirmed;
        set
        {
            _IsCloseConfirmed = value;
            OnPropertyChanged(nameof(IsCloseConfirmed));
        }
    }

    /// <summary>
    /// Auto-property with no change notification, so bindings will not see updates to it.
    /// </summary>
    public bool IsClosePartOfTheFlow
    {
        get; set;
    }

    /// <summary>
    /// The close dialog texts are settable so the caller can fill them before opening the
    /// confirmation; each set notifies.
    /// </summary>
    public string CloseConfirmationTitle
    {
        get => _CloseConfirmationTitle;
        set
        {
            _CloseConfirmationTitle = value;
            OnPropertyChanged(nameof(CloseConfirmationTitle));
        }
    }

    public string CloseConfirmationMessage
    {
        get => _CloseConfirmationMessage;
        set
        {
            _CloseConfirmationMessage = value;
            OnPropertyChanged(nameof(CloseConfirmationMessage));
        }
    }

    public string SaveLabel
    {
        get => _SaveLabel;
        set
        {
            _SaveLabel = value;
            OnPropertyChanged(nameof(SaveLabel));
        }
    }

    public string DoneLabel
    {
        get => _DoneLabel;
        set
        {
            _DoneLabel = value;
            OnPropertyChanged(nameof(DoneLabel));
        }
    }

    public string CancelLabel
    {
        get => _CancelLabel;
        set
        {
            _CancelLabel = value;
            OnPropertyChanged(nameof(CancelLabel));
        }
    }

    public string DontSaveLabel
    {
        get => _DontSaveLabel;
        set
        {
            _DontSaveLabel = value;
            OnPropertyChanged(nameof(DontSaveLabel));
        }
    }

    #endregion Window / Controls State

    #region Pres Properties

    /// <summary>
    /// Free-text metadata shown in the properties view; each set notifies unconditionally.
    /// </summary>
    public string MetaDescription
    {
        get => _MetaDescription;
        set
        {
            _MetaDescription = value;
            OnPropertyChanged(nameof(MetaDescription));
        }
    }

    public string MetaKeywords
    {
        get => _MetaKeywords;
        set
        {
            _MetaKeywords = value;
            OnPropertyChanged(nameof(MetaKeywords));
        }
    }

    public string MetaLabels
    {
        get => _MetaLabels;
        set
        {
            _MetaLabels = value;
            OnPropertyChanged(nameof(MetaLabels));
        }
    }

    public string FindPresentationLabel
    {
        get => _findPresentationLabel;
        set => SetProperty(ref _findPresentationLabel, value);
    }

    /// <summary>
    /// These three read straight from Pres and return null when no presentation is loaded; no
    /// change is raised here when Pres changes.
    /// </summary>
    public string PresName => Pres?.Name;

    public string ProductId => Pres?.GetPrimaryProductId();

    public string Language => Pres?.Language_vod__c;

    public string PresProductName
    {
        get => _presProductName;
        set => SetProperty(ref _presProductName, value);
    }

    /// <summary>
    /// Recomputed from Pres on every read through GetAllSelectedLabels.
    /// </summary>
    public string AllSelectedLabels
    {
        get
        {
            return GetAllSelectedLabels(Pres);
        }
    }

    public bool IsNew => EditMode == ClmPlayerEditMode.New;

    public event EventHandler<IList> CloseProductSelectorFlyoutRequested;

    /// <summary>
    /// Keeps the IsSelected marker in step with the selection. Setting B while A is selected clears
    /// A.IsSelected and then sets B.IsSelected. Setting null clears the old item and marks nothing.
    /// </summary>
    public SeltaVo.Model.MProduct SelectedProduct
    {
        get => _SelectedProduct;
        set
        {
            if(_SelectedProduct != null)
            {
                _SelectedProduct.IsSelected = false;
            }
            _SelectedProduct = value;
            if (_SelectedProduct != null)
            {
                _SelectedProduct.IsSelected = true;
            }
            OnPropertyChanged(nameof(SelectedProduct));
        }
    }

    public event EventHandler<IList> CloseKeywordSelectorFlyoutRequested;

    /// <summary>
    /// The getter creates an empty list on first read, so bindings never get null. After a null is
    /// set, the next read replaces it with a fresh empty list.
    /// </summary>
    public IList SelectedProducts
    {
        get
        {
            if (_selectedProducts == null)
            {
                _selectedProducts = new List<SeltaVo.Model.MProduct>();
            }
            return _selectedProducts;
        }
        set
        {
            // Over-limit path: if the cap is 3 and 4 products arrive, the first 3 are stored.
            // OfType drops items that are not MProduct, so the stored list can be shorter than the
            // cap.
            if (value != null && value.Count > MaxMultiSelectItems)
            {
                var trimmedList = value.OfType<SeltaVo.Model.MProduct>().Take(MaxMultiSelectItems).ToList();
                SetProperty(ref _selectedProducts, trimmedList);

                // Close the Product Selector flyout
                CloseProductSelectorFlyoutRequested?.Invoke(this, trimmedList);

                // The error dialog is queued through the parent window so it runs after the flyout
                // is closed. It is skipped when there is no parent window, but the trimmed list is
                // still kept.
                ParentWindow?.ForceOnUILow(() =>
                {
                    ShowError(
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error"),
                        SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MAXIMUM_SELECTED_ITEMS, MessageCatalogConstants.MSG_CAT_COMMON, MessageCatalogConstants.DEF_COMMON_MAXIMUM_SELECTED_ITEMS, MaxMultiSelectItems.ToString()),
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"),
                        DialogSize.Medium
                        );
                });
                // Returning here keeps the oversized list from being stored by the normal path
                // below.
                return;
            }
            // Within-limit or null values are stored as given.
            SetProperty(ref _selectedProducts, value);
        }
    }

    public bool IsDocumentModelProductEditable
    {
        get => _isDocumentModelProductEditable;
        set => SetProperty(ref _isDocumentModelProductEditable, value);
    }

    public bool IsLegacyProductEditable
    {
        get => _isLegacyProductEditable;
        set => SetProperty(ref _isLegacyProductEditable, value);
    }

    /// <summary>
    /// Mirrors SelectedProducts for keywords: lazy empty list on read, same cap, same trimming, the
    /// keyword flyout close event and the same error dialog.
    /// </summary>
    public IList SelectedKeywords
    {
        get
        {
            if (_selectedKeywords == null)
            {
                _selectedKeywords = new List<SeltaVo.Model.MKeyword>();
            }
            return _selectedKeywords;
        }
        set
        {
            if (value != null && value.Count > MaxMultiSelectItems)
            {
                var trimmedList = value.OfType<SeltaVo.Model.MKeyword>().Take(MaxMultiSelectItems).ToList();
                SetProperty(ref _selectedKeywords, trimmedList);

                // Close the Keyword Selector flyout
                CloseKeywordSelectorFlyoutRequested?.Invoke(this, trimmedList);

                ParentWindow?.ForceOnUILow(() =>
                {
                    ShowError(
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error"),
                        SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_MAXIMUM_SELECTED_ITEMS, MessageCatalogConstants.MSG_CAT_COMMON, MessageCatalogConstants.DEF_COMMON_MAXIMUM_SELECTED_ITEMS, MaxMultiSelectItems.ToString()),
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"),
                        DialogSize.Medium
                        );
                });
                return;
            }
            SetProperty(ref _selectedKeywords, value);
        }
    }

    public bool IsDocumentModelKeywordEditable
    {
        get => _isDocumentModelKeywordEditable;
        set => SetProperty(ref _isDocumentModelKeywordEditable, value);
    }

    public bool IsLegacyKeywordEditable
    {
        get => _isLegacyKeywordEditable;
        set => SetProperty(ref _isLegacyKeywordEditable, value);
    }

    /// <summary>
    /// Same selection-marker handling as SelectedProduct. It also raises SelectedLanguageLabel,
    /// because that label is derived from this value.
    /// </summary>
    public SeltaVo.Service.MPicklistEntry SelectedLanguage
    {
        get => _SelectedLanguage;
        set
        {
            if(_SelectedLanguage != null)
            {
                _SelectedLanguage.IsSelected = false;
            }
            _SelectedLanguage = value;
            if (_SelectedLanguage != null)
            {
                _SelectedLanguage.IsSelected = true;
            }
            OnPropertyChanged(nameof(SelectedLanguage));
            OnPropertyChanged(nameof(SelectedLanguageLabel));
        }
    }

    /// <summary>
    /// Shows empty text both for no selection and for the picklist's "none" entry, so that entry
    /// never shows its own label.
    /// </summary>
    public string SelectedLanguageLabel => SelectedLanguage == null || SelectedLanguage == SeltaVo.Service.MPicklistEntry.PicklistEntryNone ? string.Empty : SelectedLanguage.Label;

    public VmSlideNotes VmSlideNotes
    {
        get => _vmSlideNotes;
        set => SetProperty(ref _vmSlideNotes, value);
    }

    /// <summary>
    /// Private flag with no change notification; it is visible only inside this class.
    /// </summary>
    private bool HavePropertiesChanged { get; set; }

    /// <summary>
    /// Requires a loaded presentation that is both custom and changed, and save must be available.
    /// A null Pres fails the pattern and yields false.
    /// </summary>
    public bool HasChanges => Pres is { IsCustom: true, IsChanged: true } && IsSavePresentationAvailable;

    #endregion Pres Properties

    public VMClmPlayer.SharePresInZoomDelegate SharePresInZoom { get; set; }

    /// <summary>
    /// Calls RaiseUIPropertyChanges instead of notifying only this property, so dependents such as
    /// CanShowSlideNotes are refreshed as well.
    /// </summary>
    public bool HasSlideNotes
    {
        get => _hasSlideNotes;
        set
        {
            _hasSlideNotes = value;
            RaiseUIPropertyChanges();
        }
    }

    /// <summary>
    /// Notes can be shown only while presenting and only when at least one slide has notes.
    /// </summary>
    public bool CanShowSlideNotes => HasSlideNotes && PresentMode == ClmPresentState.Present;

    /// <summary>
    /// Static and free of view-model state, so it can run off the UI thread. It collects the
    /// distinct backing documents and batch-loads persisted notes once for their distinct non-empty
    /// version ids. It fills each document's notes cache, using an empty string when the version id
    /// is empty or has no stored entry. Only after that does it test whether any item has non-empty
    /// SlideNotes. Two items sharing one document cause one cache write. contentItems must not be
    /// null and is enumerated more than once.
    /// </summary>
    public static bool ComputeHasSlideNotes(IEnumerable<VmContentItem> contentItems)
    {
        var documents = contentItems.Select(x => x.KeyMessage?.DocumentBackingObject)
            .Where(document => document != null)
            .Distinct()
            .ToList();

        // Batch-load the persisted slide notes for every document up front so
        // each document can fall back to the persisted content.
        var persistedBySlideDocumentVersion = RepoSlideNotes.GetBySlideDocumentVersions(
            documents.Select(document => document.version_id)
                .Where(versionId => !string.IsNullOrEmpty(versionId))
                .Distinct()
                .ToList());

        foreach (var document in documents)
        {
            document.SetHqSlideNotesCache(!string.IsNullOrEmpty(document.version_id) &&
                persistedBySlideDocumentVersion.TryGetValue(document.version_id, out var persistedContent)
                    ? persistedContent
                    : string.Empty);
        }

        return contentItems.Any(x => !string.IsNullOrEmpty(x.KeyMessage?.SlideNotes));
    }

    /// <summary>
    /// async void, so callers cannot await it. Any exception is caught and logged here instead of
    /// escaping to the dispatcher.
    /// </summary>
    private async void UpdateHasSlideNotesAsync(bool openPanelIfHasNotes)
    {
        try
        {
            // The collection reference is captured before computing so it can be compared
            // afterwards; with no viewer or no items nothing changes.
            var contentItems = VmClmContentViewer?.ContentItems;
            if (contentItems == null)
            {
                return;
            }

            // Heavy recompute off the UI thread on a pooled thread.
            var hasSlideNotes = await Task.Run(() => ComputeHasSlideNotes(contentItems));

            // The result is applied on the UI thread because HasSlideNotes raises UI
            // notifications.
            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
            {
                // Drop the update if the presentation was closed or re-opened while we computed.
                if (!ReferenceEquals(contentItems, VmClmContentViewer?.ContentItems))
                {
                    return;
                }

                HasSlideNotes = hasSlideNotes;

                // Only opens the notes panel when notes exist and the caller asked for it; it
                // never closes the panel.
                if (HasSlideNotes && openPanelIfHasNotes)
                {
                    VMBottomNavBar.AreSlideNotesOpen = true;
                }
            });
        }
        catch (Exception ex)
        {
            Logger.WriteException(ex);
        }
    }

    #region APIs

    /// <summary>
    /// Created lazily on first read and then reused.
    /// </summary>
    public Tortenex.CrmDesktop.ViewModels.Controls.Labels.CreateLabelVM CreateLabelVM
    {
        get
        {
            if (_createLabelVm == null)
            {
                _createLabelVm = new Tortenex.CrmDesktop.ViewModels.Controls.Labels.CreateLabelVM(_messageService, ServiceLocator.Current.GetInstance<ILabelUtils>(), _eventAggregator);
            }
            return _createLabelVm;
        }
    }

    /// <summary>
    /// Lazily created and handed CreateLabelVM, so both label view models share one create-label
    /// instance.
    /// </summary>
    public Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM AddLabelVM
    {
        get
        {
            if (_addLabelVm == null)
            {
                _addLabelVm = new Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM(_messageService, CreateLabelVM, _eventAggregator);
            }
            return _addLabelVm;
        }
    }

    #region Send Presentation

    /// <summary>
    /// Visibility and enabled state of the send button are kept separately, so the button can be
    /// shown but disabled.
    /// </summary>
    public bool IsSendPresentationButtonVisible { get => _isSendPresentationButtonVisible; set => SetProperty(ref _isSendPresentationButtonVisible, value); }
    public bool IsSendPresentationButtonEnabled { get => _isSendPresentationButtonEnabled; set => SetProperty(ref _isSendPresentationButtonEnabled, value); }

    public bool IsSendPresentationOpen
    {
        get => _isSendPresentationOpen;
        set => SetProperty(ref _isSendPresentationOpen, value);
    }

    /// <summary>
    /// Replaceable at runtime. HideWebViewControl reads its selector, share and QR code flags.
    /// </summary>
    public ISendPresentationVM SendPresentationVM
    {
        get { return _sendPresentationVM; }
        set { SetProperty(ref _sendPresentationVM, value); }
    }

    public RelayCommand SendPresentationCommand { get; private set; }

    #endregion Send Presentation

    /// <summary>
    /// Path of the presentation thumbnail image, set from outside and bound by the view.
    /// </summary>
    public string PresThumnailPath
    {
        get { return _presThumnailPath; }
        set { SetProperty(ref _presThumnailPath, value); }
    }

    #endregion APIs

    /// <summary>
    /// Reads the navigation-bar hide-content setting on every access, with false as the default.
    /// </summary>
    private bool isClmNavBarHideContent => Utils.SettingsManager.GetBooleanSetting("clm_nav_bar_hide_content__v", "tortenex_settings__v", false);

}
