/*
 * Handles the CLM player's presentation-level commands. Reaction handlers set the key message
 * tracker's current reaction, and other handlers move between slides and open or close the slide
 * tray. Popup menu rows are built in code, and a "blur" state is shown when media is unavailable.
 * The flow that saves, renames, duplicates or deletes a custom presentation is here too.
 * DisableCLMPlayerForBlur sets IsMediaUnavailable and MediaUnavailableType, and ClearCLMPlayerBlur
 * undoes them only for the matching type; both end in UpdateMenus, which recomputes every menu
 * flag the commands check. Saving runs SavePresentation, then RenamePresentation,
 * IsValidPresentationName and SaveToDB, and the awaited save dialog reports back through
 * _modalSaveTCS.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media;
using ClmPlayer.Converters;
using ClmPlayer.Interfaces;
using ClmPlayer.Labels;
using ClmPlayer.Services;
using ClmPlayer.TransitionExperience;
using ClmPlayer.Utils;
using ClmPlayer.ContentViewers;
using ClmPlayer.View.Controls;
using ClmPlayer.Metadata;
using Tortenex.CrmDesktop.Common;
using MelneDor.Common.Applications.Models.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Video;
using MelneDor.Common.Wrappers.TortenexDevice;
using MelneDor.Common.VelreVo;
using MelneDor.PresentationControllers.VmPresentation;
using TortenexModel = SeltaVo.Model;
using SeltaVo.Model;
using SeltaVo.Model.OutcomeSurveys;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.ValroNor.Data;
using SeltaVo.Common.Events;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.ClmHelpService;
using MelneDor.Common.Video;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.ViewModels.Navi;
using MelneDor.Common.VelreVo.Data;
using Windows.Foundation;
using ClmPlayer.Services.TimedEvaluation;
using MelneDor.Common.Applications.OnlineLimits;

namespace ClmPlayer.ViewModel
{
    public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost
    {
        /// <summary>
        /// Returns true only when all of these hold: the current content is a VmContentItem, its
        /// key message has no custom reaction, and the reaction field passes the FLS check. Then
        /// one more must hold: call mode is on, save-for-later is allowed, or the preview-mode
        /// setting parses as true. A missing or non-boolean setting fails TryParse and counts as
        /// false.
        /// </summary>
        bool GetStandardReactionsAvailability()
        {
            if ((VmClmContentViewer?.CLMContent is VmContentItem content) && string.IsNullOrWhiteSpace(content.KeyMessage.CustomReaction) && _metadata.CheckFLS("call2_key_message__v", "reaction__v", true))
            {
                if (_callReportService.IsCallModeEnabled)
                {
                    return true;
                }
                else if (_callReportService.IsSave4LaterAllowed ||
                    (bool.TryParse(ServiceLocator.Current.GetInstance<ISettingsService>().GetSetting("clm_select_account_preview_mode__v", "tortenex_settings__v"), out bool isPreview)
                    && isPreview))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Each reaction handler only overwrites the tracker's CurrentReaction, so the last
        /// reaction picked replaces any earlier one.
        /// </summary>
        void OnReactionNegative() =>
            KeyMessageTracker.CurrentReaction = ClmPlayer.Utils.CallKeyMessageReaction.Negative;

        void OnReactionNeutral() =>
            KeyMessageTracker.CurrentReaction = ClmPlayer.Utils.CallKeyMessageReaction.Neutral;

        void OnReactionPositive() =>
            KeyMessageTracker.CurrentReaction = ClmPlayer.Utils.CallKeyMessageReaction.Positive;

        public event RoutedEventHandler OnBeforePresentModeEndEvent;
        public event RoutedEventHandler OnFindPresentationEvent;
        public event RoutedEventHandler OnFindCurrentPresentationEvent;
        public event EventHandler<BeforeProcessNaviActionEventArgs> OnBeforeProcessNaviActionEvent;

        /// <summary>
        /// Raised with this as sender and null arguments, so subscribers can't rely on the event
        /// args.
        /// </summary>
        void OnFindPresentation()
        {
            OnFindPresentationEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Closes the current web item's overlay before advancing, so the overlay isn't left open
        /// across the slide change; OnPreviousSlide does the same.
        /// </summary>
        void OnNextSlide()
        {
            CloseOverlay();
            nextSlideClicked(null, null);
        }

        void OnSlideTray()
        {
            OpenSlideTray();
        }

        void OpenCurrentSlides()
        {
            OnFindCurrentPresentationEvent?.Invoke(this, null);
        }

        /// <summary>
        /// The nav-bar blur is removed only when isClmNavBarHideContent is set, and
        /// ClearCLMPlayerBlur ignores it unless it is the active blur type.
        /// </summary>
        void OnSlideTrayClosed()
        {
            if (isClmNavBarHideContent)
            {
                ClearCLMPlayerBlur(ClmBlurType.CLM_NAV_BAR_HIDE_CONTENT);
            }
        }

        /// <summary>
        /// Closes the navigation popup first so it doesn't sit over the opening tray, then blurs
        /// the content when the nav-bar hide option is on.
        /// </summary>
        void OnSlideTrayOpened()
        {
            CloseNaviPopup();
            if (isClmNavBarHideContent)
            {
                DisableCLMPlayerForBlur(ClmBlurType.CLM_NAV_BAR_HIDE_CONTENT);
            }
        }

        void OnFocusNextSlide()
        {
            _vMThumbnailPane.FocusNextSlide();
        }

        void OnFocusPreviousSlide()
        {
            _vMThumbnailPane.FocusPreviousSlide();
        }

        /// <summary>
        /// Does nothing unless the content viewer, thumbnail pane and keyboard-selected thumbnail
        /// all exist. If that thumbnail is already the selected slide, it only refreshes it;
        /// otherwise it jumps to its SlideIndex. The tray closes in both cases.
        /// </summary>
        void OnFocusedSlide()
        {
            if (_vMClmContentViewer != null && VMThumbnailPane != null && VMThumbnailPane.KeyboardSelectedThumbnail != null)
            {
                if (VMThumbnailPane.KeyboardSelectedThumbnail.IsSelected)
                {
                    VMThumbnailPane.RefreshSlide?.Invoke(null, null);
                }
                else
                {
                    _vMClmContentViewer.GoToSlide(VMThumbnailPane.KeyboardSelectedThumbnail.SlideIndex);
                }
                CloseSlideTray();
            }

        }

        void OpenSlideTray()
        {
            IsSlideTrayOpen = true;
        }

        /// <summary>
        /// Clears the nav-bar blur before hiding the tray, doing the same work as
        /// OnSlideTrayClosed.
        /// </summary>
        void CloseSlideTray()
        {
            if (isClmNavBarHideContent)
            {
                ClearCLMPlayerBlur(ClmBlurType.CLM_NAV_BAR_HIDE_CONTENT);
            }
            IsSlideTrayOpen = false;
        }

        /// <summary>
        /// Only web content items carry an overlay; any other content, or a missing overlay, yields
        /// false.
        /// </summary>
        public bool IsOverlayOpen => (_vMClmContentViewer.CLMContent as IVmWebContentItem)?.OverlayVm?.IsOverlayOpen ?? false;

        void CloseOverlay()
        {
            (_vMClmContentViewer.CLMContent as IVmWebContentItem)?.OverlayVm?.DeActivate();
        }

        void OnPreviousSlide()
        {
            CloseOverlay();
            prevSlideClicked(null, null);
        }

        /// <summary>
        /// The row is 1 + 2 * 4 = 9 pixels tall. The negative left and right margins of menuPadding
        /// stretch the line out past the menu's inner padding.
        /// </summary>
        void AddSeparatorItem(Grid grid, int menuPadding)
        {
            const int separatorVerticalPadding = 4;
            const int separatorHeight = 1;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(separatorHeight + 2 * separatorVerticalPadding) });

            var separator = new Border
            {
                BorderBrush = new SolidColorBrush((Windows.UI.Color)Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(Windows.UI.Color), "#CCCCCC")),
                BorderThickness = new Thickness(separatorHeight),
                Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                Margin = new Thickness(-menuPadding, separatorVerticalPadding, -menuPadding, separatorVerticalPadding)
            };
            // Using Children.Count as the row index works because each Add* helper appends exactly
            // one row definition and one child, so the count equals the new row's index.
            Grid.SetRow(separator, grid.Children.Count);
            grid.Children.Add(separator);
        }

        /// <summary>
        /// The shortcut text sits right-aligned in the item's trailing column and is dimmed to 0.62
        /// opacity when enabled or 0.50 when disabled.
        /// </summary>
        void AddPopupTextItem(Grid grid, Action command, bool isEnabled, string text, string shortcut = null)
        {
            var textBlock = new TextBlock
            {
                Text = shortcut,
                FontFamily = new FontFamily("Helvetica"),
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, _popupItemLeftRightMargin, 0),
                Opacity = isEnabled ? 0.62 : 0.50
            };

            AddPopupItem(grid, command, isEnabled, text, textBlock);
        }

        /// <summary>
        /// The bitmap variant shows the image at full opacity when enabled and half opacity when
        /// disabled.
        /// </summary>
        void AddPopupBitmapItem(Grid grid, Action command, bool isEnabled, string text, string imageName)
        {
            var image = new Image
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Stretch = Stretch.None,
                Margin = new Thickness(0, 0, _popupItemLeftRightMargin, 0),
                Opacity = isEnabled ? 1 : 0.50
            };

            // With a blank imageName the image gets no source, so the row shows only its label.
            GetPopupBitmap(image, imageName, isEnabled);

            AddPopupItem(grid, command, isEnabled, text, image);
        }

        /// <summary>
        /// Each item is a 36-pixel row holding a stretched Button. The button's content is a
        /// two-column grid: a star column for the label and an auto column for the optional
        /// trailing element. The button's command passes the item's Action to
        /// ContextMenuItemAction.
        /// </summary>
        void AddPopupItem(Grid grid, Action command, bool isEnabled, string text, FrameworkElement uiElement = null)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });
            var textGrid = new Grid
            {
                Style = Application.Current.Resources["ButtonGridBaseStyle"] as Style,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });

            var textBlock = new TextBlock
            {
                Text = text,
                Style = Application.Current.Resources[isEnabled ? "LinkTextBlockStyle" : "DisabledLinkTextBlockStyle"] as Style,
                Foreground = isEnabled ? new SolidColorBrush(Microsoft.UI.Colors.Black)
                                        : new SolidColorBrush(Microsoft.UI.Colors.DarkGray),
                Margin = new Thickness(_popupItemLeftRightMargin, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                FontSize = 14,
                FontFamily = new FontFamily("Helvetica"),
                FontWeight = Microsoft.UI.Text.FontWeights.Normal
            };
            Grid.SetColumn(textBlock, 0);
            textGrid.Children.Add(textBlock);
            if (uiElement != null)
            {
                Grid.SetColumn(uiElement, 1);
                textGrid.Children.Add(uiElement);
            }
            else
            {
                // With no trailing element, the label spans both columns so it can use the full
                // width.
                textBlock.SetValue(Grid.ColumnSpanProperty, 2);
            }

            var button = new Button
            {
                Style = Application.Current.Resources["ButtonBaseStyle"] as Style,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Command = new RelayCommand<Action>(ContextMenuItemAction),
                CommandParameter = command,
                IsEnabled = isEnabled,
                Content = textGrid
            };
            Grid.SetRow(button, grid.Children.Count);
            grid.Children.Add(button);
        }

        /// <summary>
        /// Closes the popup before running the chosen action. Afterwards it reactivates the parent
        /// window, except when the slide tray or navi notes are showing or the window handle is 0.
        /// Any exception from Activate is swallowed so a failed focus change doesn't break the menu
        /// action.
        /// </summary>
        void ContextMenuItemAction(Action command)
        {
            CloseNaviPopup();
            command.Invoke();

            if (!IsSlideTrayOpen && !IsShowingNaviNotes && ParentWindow?.WindowHandle != 0)
            {
                try
                {
                    ParentWindow?.Activate();
                }
                catch { }
            }
        }

        static void GetPopupBitmap(Image image, string imageName, bool isEnabled)
        {
            if (String.IsNullOrWhiteSpace(imageName))
            {
                return;
            }
            var bitmapImage = new BitmapImage();
            // The image name is appended to the app-package asset path under the ms-appx scheme.
            bitmapImage.UriSource = new Uri($"ms-appx:///CRMDesktopResources/ClmPlayer/Assets/{imageName}", UriKind.RelativeOrAbsolute);
            image.Source = bitmapImage;
        }

        public void DisableCLMPlayerForBlur(ClmBlurType blurType, bool isRefreshPresentationEnabled = true)
        {
            // Don't freeze an in-progress editor. Defer the blur until
            // edit mode ends.
            if (blurType == ClmBlurType.MEDIA_HAS_BEEN_UPDATED && EditMode != ClmPlayerEditMode.None)
            {
                // SaveToDB resets this pending value to null after a successful save.
                _pendingEditModeBlur = (blurType, isRefreshPresentationEnabled);
                return;
            }

            // The present-mode button is disabled for every blur type that reaches this point.
            if (VMBottomNavBar != null)
            {
                VMBottomNavBar.PresentModeButtonEnabled = false;
            }
            // NONE and the nav-bar hide blur leave the thumbnail panel and send-presentation
            // enabled; every other type disables both.
            switch (blurType)
            {
                case ClmBlurType.NONE:
                    break;
                case ClmBlurType.CLM_NAV_BAR_HIDE_CONTENT:
                    break;
                default:
                    if (VMThumbnailPane != null)
                    {
                        VMThumbnailPane.ThumbnailPanelEnabled = false;
                    }
                    if (_Pres != null)
                    {
                        _Pres.IsSendPresentationEnabled = false;
                    }
                    break;
            }

            // The type is recorded so that ClearCLMPlayerBlur can later clear only this same type.
            IsMediaUnavailable = true;
            MediaUnavailableType = blurType;
            IsRefreshPresentationEnabled = isRefreshPresentationEnabled;

            VmClmContentViewer?.DisableContent();

            // Picks the overlay text by blur type; types not listed here keep whatever text was
            // set before. For PRESENTATION_UNAVAILABLE, call mode with a parent call gets the
            // call-specific message; any other case gets the media-session message.
            switch (blurType)
            {
                case ClmBlurType.PRESENTATION_UNAVAILABLE:
                    UnavailableMediaText = _callReportService.IsCallModeEnabled && _callReportService.ParentCall != null ?
                            _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_PRESENTATION_UNAVAILABLE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "This presentation is not available for this call") :
                            _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CORE2_PRES_NOT_AVAILABLE_IN_MEDIA_SESSION, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CORE2, "This presentation is not available for this media session");
                    UnavailableMediaText2 = string.Empty;
                    break;
                case ClmBlurType.MEDIA_UNAVAILABLE_INTERACTION:
                    UnavailableMediaText = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_MEDIA_UNAVAILABLE_INTERACTION, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "This media no longer available.");
                    UnavailableMediaText2 = string.Empty;
                    break;
                case ClmBlurType.MEDIA_HAS_BEEN_UPDATED:
                    UnavailableMediaText = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_MEDIA_HAS_BEEN_UPDATED, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Media has been updated");
                    UnavailableMediaText2 = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_REFRESH_TO_SEE_CHANGES, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Refresh to see changes.");
                    break;
                case ClmBlurType.CLM_NAV_BAR_HIDE_CONTENT:
                    UnavailableMediaText = string.Empty;
                    UnavailableMediaText2 = string.Empty;
                    break;
            }
            UpdateMenus();
        }

        /// <summary>
        /// Acts only when the given type matches the active blur. For example, closing the tray
        /// with CLM_NAV_BAR_HIDE_CONTENT while MEDIA_HAS_BEEN_UPDATED is active changes nothing.
        /// </summary>
        public void ClearCLMPlayerBlur(ClmBlurType blurType)
        {
            if (blurType == MediaUnavailableType)
            {
                if (VMBottomNavBar != null)
                {
                    VMBottomNavBar.PresentModeButtonEnabled = true;
                }
                if (VMThumbnailPane != null)
                {
                    VMThumbnailPane.ThumbnailPanelEnabled = true;
                }
                IsMediaUnavailable = false;
                MediaUnavailableType = ClmBlurType.NONE;
                UpdateMenus();
            }
        }

        /// <summary>
        /// Both pause and resume are no-ops while there is no content viewer.
        /// </summary>
        public void PauseViewingSlide()
        {
            if (_vMClmContentViewer == null)
            {
                return;
            }
            _vMClmContentViewer.PauseViewingSlide();
        }

        public async System.Threading.Tasks.Task ResumeViewingSlide()
        {
            if (_vMClmContentViewer == null)
            {
                return;
            }
            await _vMClmContentViewer.ResumeViewingSlide();
        }

        /// <summary>
        /// Reacts only to slide changes in the presentation currently loaded. It marks that
        /// presentation as changed, then refreshes the menus and the slide-notes state.
        /// </summary>
        void OnSlidesChangedEvent(string presId)
        {
            if (Pres?.Id == presId)
            {
                Pres.IsChanged = true;
                UpdateMenus();
                UpdateHasSlideNotesAsync(false);
            }
        }

        /// <summary>
        /// Recomputes every menu flag from the assembly setting, the current presentation, the
        /// new/edit state and the thumbnail pane. Training presentations hide save, rename,
        /// duplicate and the edit menu. Example: a custom, non-training, already-saved presentation
        /// with 3 slides and assembly enabled can be renamed and duplicated. Its save stays
        /// unavailable until IsNewOrEditMode is true.
        /// </summary>
        void UpdateMenus()
        {
            IsPropertiesButtonVisible = !IsMediaUnavailable;
            IsNewPresentationButtonVisible = _customPresentationService.IsAssemblePresentationsEnabled;
            IsSavePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled && Pres != null && !Pres.IsTraining;
            IsSavePresentationAvailable = _customPresentationService.IsAssemblePresentationsEnabled &&
                Pres != null &&
                Pres.ExistingPresentationSlides.Count > 0 &&
                Pres.IsCustom &&
                IsNewOrEditMode &&
                Pres.IsTraining != true;
            IsRenamePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled && Pres != null && !Pres.IsTraining;
            IsRenamePresentationAvailable = _customPresentationService.IsAssemblePresentationsEnabled &&
                IsNew == false &&
                Pres != null &&
                Pres.ExistingPresentationSlides.Count > 0 &&
                Pres.IsCustom &&
                Pres.IsTraining != true;
            IsDuplicatePresentationVisible = _customPresentationService.IsAssemblePresentationsEnabled && Pres != null && !Pres.IsTraining;
            IsDuplicatePresentationAvailable = _customPresentationService.IsAssemblePresentationsEnabled && IsNew == false &&
                        Pres != null && Pres.ExistingPresentationSlides.Count > 0 && Pres.IsTraining != true;
            IsDeletePresentationAvailable = IsNew == false && Pres != null && Pres.IsCustom &&
                             _customPresentationService.GetIsPresentationDeletable(Pres);
            IsPropertiesReadOnly = !IsNewOrEditMode;
            // The lifted comparison yields false when the pane or its thumbnail list is null.
            IsPropertiesAvailable = VMThumbnailPane?.Thumbnails?.Count > 0;
            IsEditMenuVisible = _customPresentationService.IsAssemblePresentationsEnabled && !IsMediaUnavailable && Pres != null && !Pres.IsTraining;
            UpdateEditModeButtonVisibility();
            // The slide clipboard flags are copied straight from the thumbnail pane, which must
            // already be set at this point.
            IsCutSlidesAvailable = _vMThumbnailPane.IsCutSlidesAvailable;
            IsCopySlidesAvailable = _vMThumbnailPane.IsCopySlidesAvailable;
            IsPasteSlidesAvailable = _vMThumbnailPane.IsPasteSlidesAvailable;
            IsPasteSlidesVisible = _vMThumbnailPane.IsPasteSlidesVisible;
            IsSelectAllSlidesAvailable = _vMThumbnailPane.IsSelectAllSlidesAvailable;
            IsDeleteSlidesAvailable = _vMThumbnailPane.IsDeleteSlidesAvailable;
            OnPropertyChanged(nameof(IsUndoRedoVisible));
        }

        /// <summary>
        /// Every label comes from the message catalog, with an English fallback. The
        /// close-confirmation message has PresName formatted into it, which is why rename and save
        /// call this again afterwards.
        /// </summary>
        void RefreshLabels()
        {
            RefreshPresentationButtonLabel = _messageService.GetMessageText("REFRESH_MEDIA", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Refresh");

            CloseConfirmationTitle = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_SAVE_CHANGES, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Save Changes?");
            CloseConfirmationMessage = string.Format(_messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_CONFIRM_SAVE_CHANGES, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Do you want to save changes to \"{0}\"?"), PresName);
            SaveLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_SAVE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            DoneLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DONE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Done");
            DontSaveLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_DONT_SAVE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Don't Save");
            CancelLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

            FindPresentationLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_FIND_PRESENTATION, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Find Presentation");
        }

        public void DeleteSlides()
        {
            VMThumbnailPane.DeleteSlidesCommand.Execute(null);
        }

        /// <summary>
        /// Publishes the delete request only for a saved custom presentation; the actual deletion
        /// is left to the event's subscribers.
        /// </summary>
        void OnDeletePresentationCommand()
        {
            if (Pres != null && Pres.IsCustom && IsNew == false)
            {
                _eventAggregator.GetEvent<DeletePresentationEvent>().Publish(Pres.Id);
            }
        }

        /// <summary>
        /// Duplicate and rename are gated by the flags UpdateMenus last computed, not by a fresh
        /// check.
        /// </summary>
        void OnDuplicatePresentationCommand()
        {
            if (!IsDuplicatePresentationAvailable)
            {
                return;
            }
            _eventAggregator.GetEvent<DuplicatePresentationEvent>().Publish(Pres.Id);
        }

        void OnRenamePresentationCommand()
        {
            if (!IsRenamePresentationAvailable)
            {
                return;
            }

            OpenSaveDialog(false);
        }

        /// <summary>
        /// If the save doesn't happen, the pending close is dropped so the player stays open.
        /// </summary>
        void OnSavePresentationCommand()
        {
            if (!SavePresentation())
            {
                IsClosePending = false;
            }
        }

        /// <summary>
        /// Closes the confirmation prompt first. It returns false when saving isn't available or
        /// the staged _newName fails validation. Otherwise it writes to the store, refreshes the
        /// labels, and finishes a close that was waiting on the save. It still returns true when
        /// SaveToDB skips writing because the player is not in edit mode.
        /// </summary>
        bool SavePresentation()
        {
            IsCloseConfirmationOpen = false;
            if (!IsSavePresentationAvailable)
            {
                return false;
            }
            if (!RenamePresentation(_newName))
            {
                return false;
            }
            SaveToDB();
            RefreshLabels();
            CloseClmPlayerIfPending();
            return true;
        }

        /// <summary>
        /// Builds a fresh dialog view model on each call, with this player as its owner, and then
        /// opens the dialog.
        /// </summary>
        void OpenSaveDialog(bool showProperties, bool showDontSaveOption = false, bool showCancel = false)
        {
            SavePresentationVM = new VMSavePresentationControl(this, _messageService, _metadata, showProperties, showDontSaveOption, true);
            IsSavePresentationOpen = true;
        }

        /// <summary>
        /// Whoever finishes the dialog completes the pending result. SaveAndTakeActionIfPending
        /// completes it with true; Cancel and a failed name check complete it with false. The
        /// source is reset to null afterwards so later non-modal saves don't touch it.
        /// </summary>
        async Task<bool> OpenSaveDialogModal(bool showProperties, bool showDontSaveOption = false, bool showCancel = true)
        {
            _modalSaveTCS = new TaskCompletionSource<bool>();
            OpenSaveDialog(showProperties, showDontSaveOption, showCancel);
            var result = await _modalSaveTCS.Task;
            _modalSaveTCS = null;
            return result;
        }

        /// <summary>
        /// A blank name or a non-custom presentation fails without a prompt. A name that isn't
        /// unique shows the error prompt. Both failures complete any pending modal save with false.
        /// </summary>
        bool IsValidPresentationName(string presName)
        {
            if (string.IsNullOrWhiteSpace(presName) || !Pres.IsCustom)
            {
                _modalSaveTCS?.SetResult(false);
                return false;
            }

            var customPresentationService = ServiceLocator.Current.GetInstance<ICustomPresentationService>();
            if (!customPresentationService.IsCustomPresentationNameUnique(presName))
            {
                ShowCustomPresentationNameInvalidPrompt();
                _modalSaveTCS?.SetResult(false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the grey-out and prompt flags while the error is shown. The finally block clears
        /// them even if showing the message fails, and then nudges title editing back on.
        /// </summary>
        async Task ShowCustomPresentationNameInvalidPrompt()
        {
            try
            {
                IsCustomPresentationNameInvalidPromptOpen = true;
                IsShowingGenericGreyOut = true;
                await _windowProvider.ShowErrorMessage(_messageService.GetMessageText("PRESENTATION_NAME_UNIQUE", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Custom Presentation name must be unique."), _parentWindow);
            }
            finally
            {
                IsCustomPresentationNameInvalidPromptOpen = false;
                IsShowingGenericGreyOut = false;
                StartTitleEditing = true;
                StartTitleEditing = false; // without this setter to handle there's a chance the setter isn't ran before CustomPresentationNameInvalid value is changed which would cause UI to appear stuck
            }
        }

        /// <summary>
        /// Only stages the new name and marks the presentation as changed. A blank or unchanged
        /// name is ignored, and Pres.Name itself is set later by RenamePresentation during the
        /// save.
        /// </summary>
        public void UpdatePresentationName(string newName)
        {
            if (!string.IsNullOrWhiteSpace(newName) && !string.Equals(_newName, newName))
            {
                _newName = newName;
                _Pres.IsChanged = true;
            }
        }

        /// <summary>
        /// A blank or unchanged name counts as success without validation. For example, if
        /// Pres.Name is already "Deck A", passing "Deck A" returns true at once.
        /// </summary>
        public bool RenamePresentation(string presName)
        {
            if (string.IsNullOrWhiteSpace(presName) || Pres.Name == presName)
            {
                return true;
            }
            if (!IsValidPresentationName(presName))
            {
                return false;
            }
            Pres.IsChanged = true;
            Pres.Name = presName;
            Title = Pres.Name;
            RefreshLabels();
            return true;
        }

        /// <summary>
        /// Called when the save dialog is confirmed. It validates the name, closes the dialog, and
        /// applies the name and language. The product is applied only when it has a non-empty id.
        /// Then it completes any pending modal save with true.
        /// </summary>
        public bool SaveAndTakeActionIfPending(string presName, MProduct product, string language)
        {
            if (!IsValidPresentationName(presName))
            {
                return false;
            }
            IsSavePresentationOpen = false;
            Pres.IsChanged = true;
            Pres.Name = presName;
            if (!string.IsNullOrEmpty(product?.id))
            {
                Pres.SetProduct(product);
            }
            Pres.Language_vod__c = language;
            Title = Pres.Name;
            RefreshLabels();
            _modalSaveTCS?.SetResult(true);
            return true;
        }

        /// <summary>
        /// Does nothing outside edit mode. The third argument tells the service whether this is an
        /// edit of an existing presentation rather than a new one.
        /// </summary>
        void SaveToDB()
        {
            if (EditMode == ClmPlayerEditMode.None)
            {
                return;
            }

            var customPresSvc = ServiceLocator.Current.GetInstance<ICustomPresentationService>();
            var saved = customPresSvc.SaveCustomPresentation(Pres, false, EditMode == ClmPlayerEditMode.Edit);
            // The staged hidden-slide and label state is committed only after a successful save.
            // On failure, the presentation stays changed and edit mode is kept.
            if (saved)
            {
                // Commit any hidden-slide state staged this session.
                ServiceLocator.Current.GetInstance<IClmHiddenSlideService>().FlushStagedHiddenSlides(Pres);
                // Commit any label state staged this edit session.
                _labelUtils.FlushStagedLabels(Pres);
                Pres.IsChanged = false;
                VMBottomNavBar.PresentationWasSaved();
                _pendingEditModeBlur = null;
                // Leaving edit mode here means a second save call returns early until editing
                // starts again.
                EditMode = ClmPlayerEditMode.None;
                _eventAggregator.GetEvent<PresentationSavedEvent>().Publish(Pres.Id);
            }
        }

        /// <summary>
        /// Clears the pending close before calling CloseIfConfirmed, so the player closes exactly
        /// when isCloseConfirmed is true. Any pending modal save completes with false.
        /// </summary>
        public void Cancel(bool isCloseConfirmed)
        {
            IsCloseConfirmed = isCloseConfirmed;
            IsSavePresentationOpen = false;
            IsClosePending = false;
            _modalSaveTCS?.SetResult(false);
            CloseIfConfirmed();
        }

        void CloseIfConfirmed()
        {
            if (!IsClosePending && IsCloseConfirmed)
            {
                CloseClmPlayer(false);
            }
        }

        /// <summary>
        /// CopySlides(true) performs a cut and CopySlides(false) a plain copy. The clipboard
        /// commands do nothing without a thumbnail pane.
        /// </summary>
        public void CutSlides()
        {
            VMThumbnailPane?.CopySlides(true);
        }

        public void CopySlides()
        {
            VMThumbnailPane?.CopySlides(false);
        }

        public void PasteSlides()
        {
            VMThumbnailPane?.PasteSlides();
        }

        public void SelectAllSlides()
        {
            VMThumbnailPane?.SelectAllSlides();
        }
    }
}
