/*
 * Shows a modal popup in which the user picks the call record type for an account, and decides
 * statically whether that choice is offered at all. The constructor stores the account, the parent
 * popup and list view, the cancel policy and the optional callbacks. It then builds the popup, a
 * parameter dictionary for RecordTypeSelector, the selector itself, and a titled card over a
 * dimmed backdrop, and opens it. The selector receives the popup, both confirmation callbacks and
 * the flag asking for the call location selector when enabled. Close also clears the parent list
 * view's selection, and the popup's Closed event detaches the handlers.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Settings;
using SeltaVo.ViewModel.CLM;
using SeltaVo.Model;
using SeltaVo.ViewModel.RecordType;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.CLM
{
    public class CLMRecordTypeSelector
    {
        public delegate void ConfirmationCancelAction();
        /// <summary>
        /// Callback type carrying the selected account, the call record type id and a call location
        /// account; given to the selector both as a property and in the parameter dictionary.
        /// </summary>
        public delegate void ConfirmationConfirmAction(MAccount selectedAccount, string recordTypeId, MAccount callLocation);

        #region Constants

        public const double MAX_WIDTH = 550;
        public const double MAX_SCREEN_HEIGHT = 0.85;
        public const int POPUP_TOP_MARGIN = 25;
        #endregion

        #region Local Variables

        private Popup _popup;
        private Dictionary<string, object> _recordTypeSelectorParams;
        private MAccount _acct;
        private VMCLM _vmCLM;
        private Popup _parentPopup;
        private ListView _parentListView;

        private Grid _contentGrid;
        private RecordTypeSelector _recTypeSelector;
        private Border _backgroundBorder;

        private Button _cancelBtn;

        /// <summary>
        /// Controls light dismiss, whether the cancel button is placed in the header, and whether
        /// backdrop taps close the popup.
        /// </summary>
        private bool _isCancelAllowed;
        /// <summary>
        /// Forwarded to the selector as ShowCallLocationSelectorIfEnabled; this class does not
        /// otherwise read it.
        /// </summary>
        private bool _showCallLocationSelectorIfEnabled;
        /// <summary>
        /// Sent to the selector as Default_Location_Account only when non-empty.
        /// </summary>
        private string _parentAccountId;
        private ConfirmationConfirmAction _confirmationDialogConfirmAction;
        /// <summary>
        /// Typed as the call location selector's delegate and forwarded to RecordTypeSelector as
        /// CallLocationConfirmationDialogConfirmAction.
        /// </summary>
        private CLMCallLocationSelector.ConfirmationConfirmAction _callLocationConfirmationDialogConfirmAction;
        #endregion

        /// <summary>
        /// Building and opening happen inside the constructor, so the popup is visible when it
        /// returns. vmClm, parentPopup and parentListView may be null; they are then left out of
        /// the selector's parameters.
        /// </summary>
        public CLMRecordTypeSelector(
            MAccount account,
            VMCLM vmClm,
            Popup parentPopup,
            ListView parentListView,
            bool isCancelAllowed,
            ConfirmationConfirmAction confirmAction = null,
            CLMCallLocationSelector.ConfirmationConfirmAction callLocationConfirmAction = null,
            bool showCallLocationSelectorIfEnabled = false,
            string parentAccountId = null)
        {
            _acct = account;
            _vmCLM = vmClm;
            _parentPopup = parentPopup;
            _parentListView = parentListView;
            _isCancelAllowed = isCancelAllowed;
            _showCallLocationSelectorIfEnabled = showCallLocationSelectorIfEnabled;
            _parentAccountId = parentAccountId;
            
            if (confirmAction != null)
            {
                _confirmationDialogConfirmAction = confirmAction;
            }

            if (callLocationConfirmAction != null)
            {
                _callLocationConfirmationDialogConfirmAction = callLocationConfirmAction;
            }

            init();
        }

        private void init()
        {
            // The popup and parameter dictionary must exist before RecordTypeSelector is
            // constructed because it receives both, and the selector must exist before
            // buildContent adds it to the card's second row.
            buildPopup();
            buildRecordTypeSelectorParams();
            _recTypeSelector = new RecordTypeSelector(_popup, _recordTypeSelectorParams)
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            // The static VMCLM.RecordTypeSelected handler is the selection callback regardless of
            // the vmClm argument.
            _recTypeSelector.OnRecordTypeSelected = VMCLM.RecordTypeSelected;
            // The callbacks are set here as properties in addition to being placed in the
            // parameter dictionary.
            if (_confirmationDialogConfirmAction != null)
            {
                _recTypeSelector.ConfirmationDialogConfirmAction = _confirmationDialogConfirmAction;
            }
            if (_callLocationConfirmationDialogConfirmAction != null)
            {
                _recTypeSelector.CallLocationConfirmationDialogConfirmAction = _callLocationConfirmationDialogConfirmAction;
            }
            buildContent();
            Open();
        }

        private void buildPopup()
        {
            // Sized to the window at construction; no window size handler is attached, so the size
            // is not updated afterwards.
            _popup = new Popup
            {
                XamlRoot = App.XamlRoot,
                IsLightDismissEnabled = _isCancelAllowed,
                Width = App.Window.Bounds.Width,
                Height = App.Window.Bounds.Height
            };
            _popup.Closed += popup_Closed;
            _popup.Opened += popup_Opened;
        }

        private void buildRecordTypeSelectorParams()
        {
            // SObjName fixes the listed record types to those of call2__v; SObjName, CLMAccount
            // and ShowCallLocationSelectorIfEnabled are always present, the other keys only for
            // non-null or non-empty values.
            _recordTypeSelectorParams = new Dictionary<string, object>();
            _recordTypeSelectorParams.Add("SObjName", "call2__v");
            _recordTypeSelectorParams.Add("CLMAccount", _acct);
            _recordTypeSelectorParams.Add("ShowCallLocationSelectorIfEnabled", _showCallLocationSelectorIfEnabled);

            if (_vmCLM != null)
            {
                _recordTypeSelectorParams.Add("VMCLM", _vmCLM);
            }
            if (_parentPopup != null)
            {
                _recordTypeSelectorParams.Add("ParentPopup", _parentPopup);
            }
            if (_parentListView != null)
            {
                _recordTypeSelectorParams.Add("ParentListView", _parentListView);
            }
            if (_confirmationDialogConfirmAction != null)
            {
                _recordTypeSelectorParams.Add("ConfirmationDialogConfirmAction", _confirmationDialogConfirmAction);
            }
            if (_callLocationConfirmationDialogConfirmAction != null)
            {
                _recordTypeSelectorParams.Add("CallLocationConfirmationDialogConfirmAction", _callLocationConfirmationDialogConfirmAction);
            }
            if (!string.IsNullOrEmpty (_parentAccountId))
            {
                _recordTypeSelectorParams.Add("Default_Location_Account", _parentAccountId);
            }
        }

        private void buildContent()
        {
            // The card height is the smaller of 728 pixels and 90% of the window height: a
            // 700-pixel window gives 630, a 1000-pixel window gives 728. Width stays between 500
            // and 800 pixels.
            _contentGrid = new Grid
	          {
                MaxWidth = 800,
                MinWidth = 500,
                Height = Math.Min(728, 0.9 * App.Window.Bounds.Height),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                CornerRadius = new CornerRadius(4, 4, 4, 4)
            };

            // Auto header row above a star row, so the selector fills whatever height the card has
            // left after the header.
            var row1Def = new RowDefinition{ Height = GridLength.Auto };
            var row2Def = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };

            var cancelBtnText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel", new string[0]);
            _cancelBtn = new Button
            {
                Content = cancelBtnText,
                Margin = new Thickness(16, 0, 16, 0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            AutomationProperties.SetName(_cancelBtn, cancelBtnText);
            AutomationProperties.SetItemType(_cancelBtn, "TortenexTextButton");
            _cancelBtn.Click += cancelBtn_Click;

            // 44-pixel header with a half-pixel bottom line in the LineGrey resource brush.
            var grid1 = new Grid
            {
                Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                Height = 44,
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush
            };
            // Two equal star columns around an Auto column keep the title centered across the full
            // header width whether or not the cancel button occupies the left column.
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Long titles are cut with an ellipsis at the width of the middle column.
            var title = new TextBlock
            {
                Text = MessageManager.getMessageCatalogWithDefault("SELECT_CALL_RECORD_TYPE", MessageCatalogConstants.MSG_CAT_CLM, "Select Call Record Type", new string[0]),
                Style = Application.Current.Resources["FlyoutTitle"] as Style,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            // When cancelling is not allowed the button is built and its Click handler attached,
            // but it is never added to the visual tree, so it cannot be clicked.
            if (_isCancelAllowed)
            {
                grid1.Children.Add(_cancelBtn);
            }

            Grid.SetColumn(_cancelBtn, 0);
            grid1.Children.Add(title);
            Grid.SetColumn(title, 1);

            _contentGrid.RowDefinitions.Add(row1Def);
            _contentGrid.RowDefinitions.Add(row2Def);
            _contentGrid.Children.Add(grid1);
            _contentGrid.Children.Add(_recTypeSelector);
            Grid.SetRow(grid1, 0);
            Grid.SetRow(_recTypeSelector, 1);

            // Semi-transparent black backdrop sized to the window at construction; it hosts the
            // card and receives taps outside it.
            _backgroundBorder = new Border
            {
                Width = App.Window.Bounds.Width,
                Height = App.Window.Bounds.Height,
                Background = new SolidColorBrush(Microsoft.UI.Colors.Black) { Opacity = 0.4 },
                Child = _contentGrid
            };
            _backgroundBorder.Tapped += backgroundBorder_Tapped;
            _popup.Child = _backgroundBorder;
        }

        /// <summary>
        /// Clears the parent list's selection so it no longer shows a selected row; any exception
        /// from the list is swallowed.
        /// </summary>
        private void deselectAccount()
        {
            try
            {
                if (_parentListView != null)
                {
                    _parentListView.SelectedIndex = -1;
                }
            }
            catch { }
        }

        public void Open()
        {
            if (_popup != null)
            {
                _popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Deselection runs on every Close, from the cancel button or a backdrop tap, even when the
        /// popup is null; setting IsOpen to false raises Closed, which runs cleanUp.
        /// </summary>
        public void Close()
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
            deselectAccount();
        }

        /// <summary>
        /// Detaches the handlers this instance attached; any exception while detaching is
        /// swallowed.
        /// </summary>
        private void cleanUp()
        {
            try
            {
                if (_backgroundBorder != null)
                {
                    _backgroundBorder.Tapped -= backgroundBorder_Tapped;
                }

                if (_popup != null)
                {
                    _popup.Closed -= popup_Closed;
                    _popup.Opened -= popup_Opened;
                }

                if (_cancelBtn != null)
                {
                    _cancelBtn.Click -= cancelBtn_Click;
                }
            }
            catch { }
        }

        /// <summary>
        /// True only when select_clm_call_record_type__v in multichannel_settings__v is on and more
        /// than one record type is allowed; with one type there is nothing to pick. The record type
        /// lookup runs only when the setting is on.
        /// </summary>
        public static bool IsRecordTypeSelectorEnabled(string acctRecTypeId)
        {
            if (TortenexSettings.GetBooleanWithDefault("select_clm_call_record_type__v", false, "multichannel_settings__v"))
            {
                var recTypes = getAllowedRecordTypes(acctRecTypeId);
                return recTypes != null && recTypes.Count > 1;
            }
            return false;
        }

        /// <summary>
        /// Without an account record type id, null or empty, the call2__v record types come from a
        /// VMRecordType built with an empty parameter dictionary and the ActiveUserSsoProvider
        /// filter. Otherwise the metadata provider from the service locator supplies the call
        /// object types allowed for that account record type, each cast to MObjectType and gathered
        /// into a new list.
        /// </summary>
        private static IList<MObjectType> getAllowedRecordTypes(string acctRecTypeId)
        {
            if (string.IsNullOrEmpty(acctRecTypeId))
            {
                var vmRecordType = new VMRecordType(new Dictionary<string, object>());
                vmRecordType.InitRecordTypes("call2__v", ObjectTypeFilter.ActiveUserSsoProvider);
                return vmRecordType.ObjectTypes;
            }

            return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>()
                    .GetAllowedCallObjectTypes(acctRecTypeId)
                    .Select(objectType => (MObjectType)objectType)
                    .ToList();
        }

        private void popup_Closed(object sender, object e)
        {
            cleanUp();
        }

        private async void popup_Opened(object sender, object e)
        {
        }

        /// <summary>
        /// Reachable only when the button was added to the header, which requires _isCancelAllowed.
        /// </summary>
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only a tap whose original source is a Border closes the popup, so a tap on the backdrop
        /// itself closes it while a tap on the title text does not.
        /// </summary>
        private void backgroundBorder_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (_isCancelAllowed && e.OriginalSource is Border)
            {
                Close();
            }
        }
    }
}
