/*
 * Builds and shows the slideshow's navigation popup, then runs the actions its items start.
 * OpenNaviPopup assembles a light-dismiss Popup item by item, based on media type, presenter view
 * state, windowing layout, call mode and settings. It then hands the popup to the presenter view,
 * or places it near the cursor on the transparent more-action window. _thumbPopup holds the single
 * current popup, and CloseNaviPopup is the one place that detaches it. The menu actions lead into
 * account selection, attendee selection, save-for-later and the done flow, and each of these shows
 * its modals through ShowModal or through the media library root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.ViewManagement;
using ClmPlayer.DataModel;
using ClmPlayer.DataModel.Commands;
using ClmPlayer.Helpers.ClmUtils;
using ClmPlayer.Interfaces;
using ClmPlayer.Utils;
using ClmPlayer.View;
using ClmPlayer.View.Controls;
using ClmPlayer.Metadata;
using ClmPlayer.Modal;
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using NLog;
using MelneDor.Common;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.Views.Windows;
using Tortenex.CrmDesktop.WinHandles;
using WinUIEx;

namespace ClmPlayer.ViewModel;

public partial class VMClmPlayer : VMBase, INavigationActionTarget, ISavePresentationCore, ISendPresentationParentContainer, ISlideshowMirrorSource, IVMClmPlayer, IModalHost
{

    #region Navi Popup Methods

    /// <summary>
    /// Rebuilds the whole menu on every open, so the enabled flags reflect the player state at that
    /// moment; to refresh them, the popup has to be reopened.
    /// </summary>
    private void OpenNaviPopup()
    {
        // Drops any earlier popup first, so its handlers are detached before the _thumbPopup
        // reference is overwritten.
        CloseNaviPopup();
        // Light dismiss closes the popup on an outside click and raises Closed. Turning off
        // root-bounds constraint lets the popup extend beyond its XamlRoot.
        _thumbPopup = new Popup()
        {
            IsLightDismissEnabled = true,
            ShouldConstrainToRootBounds = false
        };
        // Closed leads back to CloseNaviPopup, so a light dismiss clears _thumbPopup in the same
        // way an explicit close does.
        _thumbPopup.Closed += OnNaviPopupClosed;

        string MSG_CAT_CLM = SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM;
        // One value drives the border's corner radius, its padding and the spacing passed to each
        // separator.
        int margin = 6;

        Grid grid = new()
        {
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            MinWidth = 266,
            MinHeight = 44
        };
        // The border carries the visible frame; ConvertValue parses the hex string into a
        // Windows.UI.Color for the border brush.
        Border border = new()
        {
            BorderBrush = new SolidColorBrush((Windows.UI.Color)Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(Windows.UI.Color), "#CCCCCC")),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(margin),
            Background = new SolidColorBrush(Microsoft.UI.Colors.White),
            Padding = new Thickness(margin),
            Child = grid
        };
        // Navigation items are always present and only their enabled state varies. Every
        // GetMessageText call passes a catalog key, a category and a fallback caption.
        AddPopupBitmapItem(grid, OnNextSlide, isNextSlideEnabled(), _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_NEXT_SLIDE, MSG_CAT_CLM, "Next Slide"), "win_glyph_arrow_forward.png");
        AddPopupBitmapItem(grid, OnPreviousSlide, isPrevSlideEnabled(), _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_PREVIOUS_SLIDE, MSG_CAT_CLM, "Previous Slide"), "win_glyph_arrow_back.png");
        AddPopupItem(grid, OnLastSlide, isLastSlideEnabled(), _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_LAST_VIEWED_SLIDE, MSG_CAT_CLM, "Last Viewed"));
        AddSeparatorItem(grid, margin);

        // The media type chooses which zoom or rotation group, if any, follows; media that is
        // neither image nor HTML gets neither group.
        MEDIA_TYPE mediaType = VmClmContentViewer.CLMContent.GetMediaType();

        // The image path needs ZoomAndPanCtrl. Zoom and rotation are gated separately, and each
        // group closes with its own separator.
        if (mediaType == MEDIA_TYPE.Image && VmClmContentViewer.ZoomAndPanCtrl != null)
        {
            var zp = VmClmContentViewer.ZoomAndPanCtrl;
            if (zp.IsZoomAndPanEnabled)
            {
                // Each entry calls SlideZoomIn with a different ZoomAction; the trailing argument
                // carries the keyboard shortcut text, and the control's availability flags set the
                // enabled state.
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideZoomIn(ZoomAction.Reset), zp.IsZoomResetAvailable,
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ZOOM_ACTUAL_SIZE, MSG_CAT_CLM, "Actual Size"),
                    "Ctrl 0");
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideZoomIn(ZoomAction.ZoomIn), zp.IsZoomInAvailable,
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ZOOM_IN, MSG_CAT_CLM, "Zoom In"),
                    "Ctrl +");
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideZoomIn(ZoomAction.ZoomOut), zp.IsZoomOutAvailable,
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ZOOM_OUT, MSG_CAT_CLM, "Zoom Out"),
                    "Ctrl -");

                AddSeparatorItem(grid, margin);
            }

            // Rotation does not depend on zoom, so an image can show rotation items without any
            // zoom items.
            if (zp.IsRotationEnabled)
            {
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideRotate(RotateAction.Left), zp.IsRotateActionAvailable(RotateAction.Left),
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ROTATE_LEFT, MSG_CAT_CLM, "Rotate Left"),
                    "Ctrl+L");
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideRotate(RotateAction.Right), zp.IsRotateActionAvailable(RotateAction.Right),
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ROTATE_RIGHT, MSG_CAT_CLM, "Rotate Right"),
                    "Ctrl+R");

                AddSeparatorItem(grid, margin);
            }
        }
        else if (mediaType == MEDIA_TYPE.Html)
        {
            // HTML slides take their zoom state from ZoomUtils instead of the pan control. If
            // ZoomUtils is null, no zoom items appear, and HTML never gets rotation items.
            bool supportsZoom = VmClmContentViewer.ZoomUtils != null && VmClmContentViewer.ZoomUtils.IsZoomEnabled;
            if (supportsZoom)
            {
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideZoomIn(ZoomAction.Reset), VmClmContentViewer.ZoomUtils.IsZoomResetAvailable,
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ZOOM_ACTUAL_SIZE, MSG_CAT_CLM, "Actual Size"),
                    "Ctrl 0");
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideZoomIn(ZoomAction.ZoomIn), VmClmContentViewer.ZoomUtils.IsZoomInAvailable,
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ZOOM_IN, MSG_CAT_CLM, "Zoom In"),
                    "Ctrl +");
                AddPopupTextItem(grid, () => VmClmContentViewer.SlideZoomIn(ZoomAction.ZoomOut), VmClmContentViewer.ZoomUtils.IsZoomOutAvailable,
                    _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_ZOOM_OUT, MSG_CAT_CLM, "Zoom Out"),
                    "Ctrl -");

                AddSeparatorItem(grid, margin);
            }
        }

        // While the presenter view is open, the slide tray entries are left out, because the
        // presenter view hosts the popup itself.
        if (!_presenterView.IsOpen)
        {
            AddPopupTextItem(grid, OnSlideTray, true, _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_SHOW_SLIDES, MSG_CAT_CLM, "Show Slides"), "Ctrl+S");
            // The extra Slides entry appears only in the single-window layout outside training,
            // and it shares the Ctrl+S shortcut text with Show Slides.
            if (IClmWindowingLayout.IsSingleWindow && !Pres.IsTraining)
            {
                AddPopupTextItem(grid, OpenCurrentSlides, true, _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_SLIDES, MSG_CAT_CLM, "Slides"), "Ctrl+S");
            }
        }

        if (HasSlideNotes)
        {
            // Enable only if there's a note for the current slide.
            bool notesEnabled = !string.IsNullOrEmpty(_vMClmContentViewer?.CurrentKeyMessage?.SlideNotes);
            // The item toggles IsShowingNaviNotes, and CanOpenNaviPopup checks that flag.
            AddPopupItem(grid, () => IsShowingNaviNotes = !IsShowingNaviNotes, notesEnabled, SlideNotesLabel);
        }

        // Adds a separator only when the slide tray or notes group could have added items. For
        // example, with the presenter view open and no slide notes, no separator is added, which
        // avoids two separators in a row.
        if (!_presenterView.IsOpen || HasSlideNotes)
        {
            AddSeparatorItem(grid, margin);
        }

        // This action raises SharePresInZoom with the presentation id; nothing happens if no
        // handler is attached.
        if (isPresentInEngageEnabled())
        {
            AddPopupItem(grid, OnPresentInEngage, true, _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_PRESENT_IN_ENGAGE, MSG_CAT_CLM, "Present in Engage"));
            AddSeparatorItem(grid, margin);
        }

        // Hidden in training or when slideshow actions are disabled. Otherwise it is shown but
        // stays disabled until the presenter view is available.
        if (!PresenterView.AreSlideshowActionsDisabled && !Pres.IsTraining)
        {
            AddPopupTextItem(grid, OnReturnToPresenterView, PresenterView.IsAvailable,
                _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_USE_PRESENTER_VIEW, MSG_CAT_CLM, "Use Presenter View"));
        }

        AddPopupTextItem(grid, OnWindowedToggle, true, GetWindowedToggleCaption());
        AddSeparatorItem(grid, margin);


        // Call-mode items. Single-window with no parent call and no active save-for-later gets
        // Save For Later (if allowed) and Select Account (if the setting is on). A group parent
        // call whose child calls are all unselected gets Select Attendees. The multi-window layout
        // only ever adds Select Account, under the same conditions.
        if (_callReportService.IsCallModeEnabled && !Pres.IsTraining)
        {
            if (IClmWindowingLayout.IsSingleWindow)
            {
                if (_callReportService.ParentCall == null && !_callReportService.IsSave4LaterCallActive)
                {
                    if (_callReportService.IsSave4LaterAllowed)
                    {
                        AddPopupTextItem(grid, OnSaveForLater, true, _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_SAVE_FOR_LATER, MSG_CAT_CLM, "Save For Later"));
                    }
                    // The preview-mode setting is read fresh on each open and defaults to false.
                    if (ServiceLocator.Current.GetInstance<ISettingsService>().GetBooleanWithDefault("clm_select_account_preview_mode__v", false, "tortenex_settings__v"))
                    {
                        AddPopupTextItem(grid, OnAccountSelect, true,
                            _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_SELECT_ACCOUNT, MSG_CAT_CLM, "Select Account"));
                    }
                }
                // The attendee prompt is offered only while no child call has been marked by an
                // earlier attendee selection.
                if (_callReportService.ParentCall != null && _callReportService.ParentCall.zvod_unique_group_activities__v && _callReportService.ChildCalls.Count > 0)
                {
                    if (_callReportService.ChildCalls.All(x => !x.IsClmSelectedCall))
                    {
                        AddPopupTextItem(grid, OnAttendeeSelect, true, _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_SELECT_ATTENDEES,
                            MSG_CAT_CLM, "Select Attendees"));
                    }
                }
            }
            else if (_callReportService.ParentCall == null && !_callReportService.IsSave4LaterCallActive && ServiceLocator.Current.GetInstance<ISettingsService>().GetBooleanWithDefault("clm_select_account_preview_mode__v", false, "tortenex_settings__v"))
            {
                AddPopupTextItem(grid, OnAccountSelect, true, _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_SELECT_ACCOUNT, MSG_CAT_CLM, "Select Account"));
            }
        }

        // Only video content gets the loop entry, and it calls EnableLoop on that video item.
        VmContentItem content2 = VmClmContentViewer.CLMContent;
        if (content2 is VmVideoContentItem videoItem)
        {
            AddPopupItem(grid, () => videoItem.EnableLoop(), true, _messageService.GetMessageText(ConstantsClm.MSG_VideoLoop, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CORE2, "Loop Video"));
        }

        // The closing item always shows Esc. Its caption is Done from the common catalog in the
        // single-window layout, and End Slideshow otherwise.
        AddPopupTextItem(grid, OnDoneSelected, true,
            IClmWindowingLayout.IsSingleWindow ? _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DONE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Done") : _messageService.GetMessageText("END_SHOW", MSG_CAT_CLM, "End Slideshow"), "Esc");

        // The child is attached only after every item is added; otherwise the popup would show
        // only part of the menu.
        _thumbPopup.Child = border;
        // When the presenter view owns the popup, it decides how to show it. Otherwise positioning
        // waits for Loaded, because the child's ActualSize is known only after layout.
        if (_presenterView.IsOpen)
        {
            _presenterView.OpenPopup(_thumbPopup);
        }
        else
        {
            _thumbPopup.XamlRoot = MoreActionTransparentWindow.XamlRoot;
            _thumbPopup.Loaded += OnNaviPopupLoaded;
            _thumbPopup.IsOpen = true;
        }
    }

    private void OnNaviPopupLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is Popup popup)
        {
            PositionPopup(popup, MoreActionTransparentWindow);
        }
    }

    /// <summary>
    /// Places the popup at the cursor, or at ptVirtualCursor when one is given, in client
    /// coordinates of parentWindow. It pulls the popup back if its bottom-right corner would pass
    /// the edge of the display under that point.
    /// </summary>
    public static void PositionPopup(Popup popup, Window parentWindow, Win32Wrapper.Win32Point? ptVirtualCursor = null)
    {
        Win32Wrapper.Win32Point ptCursor = new();
        Win32Wrapper.GetCursorPos(ref ptCursor);
        if (ptVirtualCursor != null)
        {
            ptCursor = ptVirtualCursor.Value;
        }
        nint handle = parentWindow.GetWindowHandle();
        // The display is looked up from the window under the cursor rather than from parentWindow,
        // so the clamp follows whichever monitor the cursor is on.
        nint parentHandle = Win32Wrapper.WindowFromPoint(ptCursor);

        DisplayFunctions.DpiScale scale = DisplayFunctions.Display.GetWindowDPIScale(handle);
        // ActualSize is in device-independent units; multiplying by the DPI scale gives physical
        // pixels, matching the Win32 coordinates. For example, at scale 1.5 a 266 by 44 popup
        // becomes 399 by 66.
        var retSize = popup.Child.ActualSize;
        retSize.X *= (float) scale.DpiScaleX;
        retSize.Y *= (float) scale.DpiScaleY;

        double dX = 0;
        double dY = 0;

        // From here on, ptCursor holds client coordinates of parentWindow instead of screen
        // coordinates.
        Win32Wrapper.ScreenToClient(handle, ref ptCursor);
        dX = ptCursor.X;
        dY = ptCursor.Y;

        // That will make sure about display detection if popup will fall on right border and move it to left to display on current display
        Win32Wrapper.Win32Point ptLeftTop = new Win32Wrapper.Win32Point {X = (int) (dX), Y= (int) (dY)};
        // The corner is computed in client space and converted back to screen space so it can be
        // compared with the display bounds.
        Win32Wrapper.Win32Point ptRightBottom = new Win32Wrapper.Win32Point { X = (int) (dX + retSize.X), Y = (int) (dY + retSize.Y) };
        DisplayFunctions.DisplayInfo currentDisplayInfo = DisplayFunctions.Display.FindFromWindowHandle(parentHandle);
        // Without display info, no clamping is done and the popup sits exactly at the cursor.
        if (currentDisplayInfo != null)
        {
            Win32Wrapper.ClientToScreen(handle, ref ptRightBottom);
            if (ptRightBottom.X > currentDisplayInfo.Bounds.Right)
            {
                // Shifts left by the overflow plus a 10 pixel gap. For example, a right edge at
                // 2099 on a display ending at 1920 moves dX left by 189.
                dX -= (ptRightBottom.X - currentDisplayInfo.Bounds.Right + 10);
            }
            if (ptRightBottom.Y > currentDisplayInfo.Bounds.Bottom)
            {
                dY -= (ptRightBottom.Y - currentDisplayInfo.Bounds.Bottom + 10);
            }
        }

        // Dividing by the DPI scale turns physical pixels back into the device-independent offsets
        // that Popup expects. For example, 1511 at scale 1.5 gives about 1007.
        popup.HorizontalOffset = dX / scale.DpiScaleX;
        popup.VerticalOffset = dY / scale.DpiScaleY;
    }

    private void OnReturnToPresenterView()
    {
        // Zoom is reset before switching, so the presenter view opens at actual size.
        ApplyZoomAction(ZoomAction.Reset);
        PresenterView.Open(ClmInitialPresenterViewState.Default);
    }

    private void OnNaviPopupClosed(object sender, object o)
    {
        // Ignores Closed from any popup that is no longer the current one.
        if (sender == _thumbPopup)
        {
            CloseNaviPopup();
        }
    }

    private bool CanOpenNaviPopup()
    {
        // Can't open if another popup is already open
        return !IsSlideTrayOpen && !IsShowingNaviNotes && !IsShowingAnyPopup && _thumbPopup?.IsOpen != true;
    }

    private void OnLastSlide()
    {
        // Enablement is checked again at click time, because it was only captured when the menu
        // was built.
        if (isLastSlideEnabled())
        {
            _vMClmContentViewer.GoToLastSlide();
        }
    }

    private void OnPresentInEngage()
    {
        SharePresInZoom?.Invoke(Pres.Id);
    }

    private void CloseNaviPopup()
    {
        if (_thumbPopup != null)
        {
            // Handlers are removed before IsOpen is set to false, so the Closed event this raises
            // does not re-enter through OnNaviPopupClosed.
            _thumbPopup.Closed -= OnNaviPopupClosed;
            _thumbPopup.Loaded -= OnNaviPopupLoaded;
            _thumbPopup.IsOpen = false;
            _thumbPopup = null;
        }
    }

    
    private void OnSaveForLater()
    {
        // Starts save-for-later with the presentation id (null when Pres is null), then runs the
        // done flow without awaiting it.
        _callReportService.StartSaveForLater(Pres?.Id);
        PerformDone();
    }

    private void OnAccountSelect()
    {
        SelectAccountAndRecType();
    }

    private void OnAttendeeSelect()
    {
        ExecuteSelectAttendees();
    }
    /// <summary>
    /// Restricted products are updated only when the attendee modal ends in success.
    /// </summary>
    private async Task ExecuteSelectAttendees()
    {
        if (await SelectAttendees())
        {
            await _callReportService.UpdateRestrictedProducts();
        }
    }

    /// <summary>
    /// Collects key message ids from the call's key messages, using the slide document id or the
    /// key message id depending on the document model setting. It adds the ids of the viewer's
    /// content items, then resolves them to logical key messages for the selector.
    /// </summary>
    private async Task<AccountSelectorModalVM> CreateAccountSelectorModalVM(bool selectAttendees)
    {
        AccountSelectorModalVM selectorVm = new AccountSelectorModalVM(this);

        List<string> messageIds = _callReportService.CallKeyMessages.Select(x =>
            !ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled() ? x.Item1.key_message__v : x.Item1.slide_document__v).ToList();
        messageIds.AddRange(_vMClmContentViewer.ContentItems.Select(x => x.KeyMessage.KeyMessageId));
        List<LogicalKeyMessage> keyMessages = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetKeyMessages(messageIds);

        if (selectAttendees)
        {
            // Always filter the current account selected
            HashSet<string> currentAccounts = _callReportService.ChildCalls.Select(x => x.account__v).Where(x => x.IsSomething()).ToHashSet();
            // In attendee mode the selector switches to multi-select with attendee labels and
            // leaves out accounts already on a child call.
            selectorVm.AccountVM.FilterAccounts(currentAccounts);
            selectorVm.AccountVM.IsMultiSelect = true;
            selectorVm.AccountVM.AccountLabelSelection = AccountLabelSelection.Attendee;
        }
        
        await selectorVm.Init(keyMessages);

        return selectorVm;
    }

    /// <summary>
    /// Shows the selector through the media library root directly, not through ShowModal. On
    /// success it marks every child call whose account was picked, and returns true even if none
    /// matched.
    /// </summary>
    private async Task<bool> SelectAttendees()
    {
        IMediaLibraryRootVMCommon commonRoot = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
        AccountSelectorModalVM selectorVm = await CreateAccountSelectorModalVM(true);
        if (await commonRoot.ShowModal(selectorVm) == ExecResult.Success)
        {
            var selectedAccounts = selectorVm.AccountVM.SelectedAccounts.Select(x => x.Id).ToHashSet();
            foreach (var call in _callReportService.ChildCalls)
            {
                if (selectedAccounts.Contains(call.account__v))
                {
                    call.IsClmSelectedCall = true;
                }
            }

            return true;
        }
        return false;
    }

    
    /// <summary>
    /// Routes the modal to the first available host: the open presenter view, then the media
    /// library root in the single-window layout, otherwise this view model's own ModalVM slot.
    /// </summary>
    public async Task<ExecResult> ShowModal(IModalVM modalVM)
    {
        var result = ExecResult.NoOp;
        // If the presenter view is open, show the modal there
        if (PresenterView?.IsOpen == true)
        {
            result = await PresenterView.ShowModal(modalVM);
        }
        else if (IClmWindowingLayout.IsSingleWindow)
        {
            result = await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>().ShowModal(modalVM);
        }
        else
        {
            // ModalVM and IsShowingModal are set before StartModal so the view can show the modal
            // while it runs; CloseModal then finishes it with the same result.
            ModalVM = modalVM;
            IsShowingModal = true;
            result = await modalVM.StartModal();
            await CloseModal(result);
        }
        return result;
    }

    public async Task CloseModal(ExecResult execResult)
    {
        // Does nothing when no modal is held, so a second call has no effect.
        if (ModalVM != null)
        {
            await ModalVM.FinishModal(execResult);
            IsShowingModal = false;
            ModalVM = null;
        }
    }

    /// <summary>
    /// Returns false, creating nothing, when an account selector is already showing, or when the
    /// account modal or the record type modal does not end in success.
    /// </summary>
    private async Task<bool> SelectAccountAndRecType()
    {
        IMediaLibraryRootVMCommon commonRoot = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
        if (commonRoot.CheckIfShowingAccountSelector(true))
        {
            return false;
        }

        AccountSelectorModalVM selectorVm = await CreateAccountSelectorModalVM(false);

        if (await ShowModal(selectorVm) != ExecResult.Success)
        {
            return false;
        }

        var selectedAcct = selectorVm.AccountVM.SelectedAccount.Account;
        var param = new Dictionary<string, object>();
        param.Add("account__v", selectedAcct.Id);

        var callObjectType = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        // The default call record type comes from the metadata for the selected account's object
        // type. With the multichannel setting on, the user can replace it.
        string selectedCallRecId = callObjectType.GetDefaultCallObjectTypeId(selectedAcct.ObjectTypeId);
        
        if (TortenexSettings.GetBooleanWithDefault("select_clm_call_record_type__v", false, "multichannel_settings__v"))
        {
            var objTypeVM = ServiceLocator.Current.GetInstance<IClmObjectTypeSelectorVm>();
            objTypeVM.InitVm(selectedAcct.Id, selectedAcct.ObjectTypeId, selectedCallRecId);
            
            if (await ShowModal(objTypeVM) == ExecResult.Success)
            {
                selectedCallRecId = objTypeVM.SelectedObjectType.id;
            }
            else
            {
                return false;
            }
        }
        
        // The child-account check may change param before the call report is created and media is
        // launched.
        await _callReportService.CheckChildAccountAndUpdateParams(selectedAcct.Id, param, this);
        await ServiceLocator.Current.GetInstance<IHpcrService>().CreateCallReportAndLaunchMedia(selectedCallRecId, param);
        return true;
    }

    private void OnDoneSelected()
    {
        // Done is ignored while any popup is showing in present mode or in the presenter view.
        if (IsShowingAnyPopupInPresentModeOrPresenterView) return;
        PerformDone();
    }

    /// <summary>
    /// In single-window call mode outside training, PerformDone may first ask the user to choose an
    /// account, save for later or select attendees; a cancel at any of these prompts stops the
    /// flow. It then leaves present mode and ends call mode. In other modes it ends preview mode if
    /// active, then leaves present mode.
    /// </summary>
    private async Task PerformDone()
    {
        if (IClmWindowingLayout.IsSingleWindow && _callReportService.IsCallModeEnabled)
        {
            if (!Pres.IsTraining)
            {
                if (_callReportService.ParentCall == null && !_callReportService.IsSave4LaterCallActive && ServiceLocator.Current.GetInstance<ISettingsService>().GetBooleanWithDefault("clm_select_account_preview_mode__v", false, "tortenex_settings__v"))
                {
                    // The done selection modal runs through ShowModal. Cancel stops the flow,
                    // SelectAccount must succeed before the flow goes on, and SaveForLater calls
                    // OnSaveForLater, which begins its own PerformDone.
                    VMDoneSelectionModal doneSelectionVM = new VMDoneSelectionModal();
                    await ShowModal(doneSelectionVM);

                    if (doneSelectionVM.SelectedResponse == SelectedResponse.Cancel)
                    {
                        return;
                    }
                    if (doneSelectionVM.SelectedResponse == SelectedResponse.SelectAccount)
                    {
                        if (!await SelectAccountAndRecType())
                        {
                            return;
                        }
                    }
                    else if (doneSelectionVM.SelectedResponse == SelectedResponse.SaveForLater)
                    {
                        OnSaveForLater();
                    }
                }
                else if (_callReportService.ParentCall != null && _callReportService.ParentCall.zvod_unique_group_activities__v && _callReportService.ChildCalls.Count > 0)
                {
                    // A group call with no attendee marked yet must go through attendee selection
                    // before it can end.
                    if (_callReportService.ChildCalls.All(x => !x.IsClmSelectedCall))
                    {
                        if (!await SelectAttendees())
                        {
                            return;
                        }
                    }
                }
            }

            // Present mode is left before call mode ends.
            OnEndPresentMode(true, true);
            _callReportService.EndCallMode();
        }
        else
        {
            if (_callReportService.IsPreviewMode)
            {
                await _callReportService.EndPreviewMode();
            }
            OnEndPresentMode(defocusWebView: true, activateParentWindow: true );

        }
    }

    /// <summary>
    /// Focusing the parent window takes focus away from the web view. Bringing the referencing
    /// window forward before the parent window leaves the parent window on top.
    /// </summary>
    private void OnEndPresentMode(bool defocusWebView = true, bool activateParentWindow = true)
    {
        
        if (defocusWebView)
        {
            _parentWindow?.Focus();
            
        }
        SetPresentState(ClmPresentState.Normal, false);

        if (activateParentWindow)
        {
            _referencingWindow?.BringToFront();
            _parentWindow?.BringToFront();
        }

    }

    /// <summary>
    /// Both reaction flags raise property change notification through SetProperty when their value
    /// changes.
    /// </summary>
    public bool AreReactionsAvailable
    {
        get { return _areReactionsAvailable; }
        set { SetProperty(ref _areReactionsAvailable, value); }
    }

    public bool AreToolbarReactionsAvailable
    {
        get { return _areToolbarReactionsAvailable; }
        set { SetProperty(ref _areToolbarReactionsAvailable, value); }
    }

    #endregion
}
